/*
 * Builds the settings page for stylus and eraser shadow areas and the stylus-up threshold, and
 * keeps those values in range while they are edited. Reactive subscriptions on the shared settings
 * object clamp each value and keep every minimum area strictly below its maximum. Other streams
 * combine the view mode with per-device support flags to decide which controls, and the page
 * itself, are shown. Every subscription is gathered into one disposable set that is released on
 * Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;
using MaterialDesignThemes.Wpf;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    /// <summary>
    /// Settings page for shadow areas. It writes corrections back into the settings object from the
    /// base class, so changing a setting elsewhere can trigger these corrections too.
    /// </summary>
    public class StylusShadowViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Allowed ranges. Each minimum-area cap (94) is one below its maximum-area cap (95), so a
        /// minimum can always sit below its maximum.
        /// </summary>
        private static readonly ushort STYLUS_SHADOW_MINIMUM_RANGE_MIN               =   2;
        private static readonly ushort STYLUS_SHADOW_MINIMUM_RANGE_MAX               =  94;
        private static readonly ushort STYLUS_SHADOW_MAXIMUM_RANGE_MIN               =  20;
        private static readonly ushort STYLUS_SHADOW_MAXIMUM_RANGE_MAX               =  95;
        private static readonly ushort ERASER_SHADOW_MINIMUM_RANGE_MIN               =   2;
        private static readonly ushort ERASER_SHADOW_MINIMUM_RANGE_MAX               =  94;
        private static readonly ushort ERASER_SHADOW_MAXIMUM_RANGE_MIN               =  20;
        private static readonly ushort ERASER_SHADOW_MAXIMUM_RANGE_MAX               =  95;
        private static readonly byte   STYLUS_UP_THRESHOLD_RANGE_MIN                 =   0;
        private static readonly byte   STYLUS_UP_THRESHOLD_RANGE_MAX                 = 100;

        /// <summary>
        /// Design-time constructor. It uses a fixed Tablet view mode, so the visibility streams
        /// take their Tablet branch.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public StylusShadowViewModel() : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.Tablet), new SelbeVioSettings())
        {
        }
        /// <summary>
        /// Holds every subscription and property helper made in the constructor, and is released
        /// together in Dispose.
        /// </summary>
        readonly CompositeDisposable disposables = new CompositeDisposable();
        public StylusShadowViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings) : base(settings)
        {
            Group = SettingsGroup.DrawingProperties;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("Shadow");
            Icon = (PackIconKind)1174;

            // WhenAnyValue emits the current value as soon as it is subscribed, so each of these
            // four handlers also runs once at construction. Because of ObserveOn, they run later
            // on the UI thread rather than inside the property setter.
            SelbeVioSettings
                .WhenAnyValue(s => s.StylusShadowMaximumArea)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                {
                    // Pulls the minimum down to one below the new maximum if needed. For example,
                    // maximum 50 with minimum 60 gives min(49, 60) = 49. That write fires the
                    // minimum handler, where max(50, 50) leaves the maximum unchanged.
                    SelbeVioSettings.StylusShadowMinimumArea = Math.Min((ushort)(a - 1), SelbeVioSettings.StylusShadowMinimumArea);
                    // Clamps the maximum into 20..95. It reads the setting again rather than using
                    // a, so the value checked is the current one.
                    if (SelbeVioSettings.StylusShadowMaximumArea < StylusShadowMaximumAreaMin)
                    {
                        SelbeVioSettings.StylusShadowMaximumArea = StylusShadowMaximumAreaMin;
                    }
                    else if (SelbeVioSettings.StylusShadowMaximumArea > StylusShadowMaximumAreaMax)
                    {
                        SelbeVioSettings.StylusShadowMaximumArea = StylusShadowMaximumAreaMax;
                    }
                })
                .DisposeWith(disposables);

            SelbeVioSettings
                .WhenAnyValue(s => s.StylusShadowMinimumArea)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                {
                    // Pushes the maximum up to one above the new minimum if needed. For example,
                    // minimum 80 with maximum 70 gives max(81, 70) = 81, and the maximum handler
                    // then keeps the minimum at min(80, 80) = 80.
                    SelbeVioSettings.StylusShadowMaximumArea = Math.Max((ushort)(a + 1), SelbeVioSettings.StylusShadowMaximumArea);
                    // Clamps the minimum into 2..94.
                    if (SelbeVioSettings.StylusShadowMinimumArea < StylusShadowMinimumAreaMin)
                    {
                        SelbeVioSettings.StylusShadowMinimumArea = StylusShadowMinimumAreaMin;
                    }
                    else if (SelbeVioSettings.StylusShadowMinimumArea > StylusShadowMinimumAreaMax)
                    {
                        SelbeVioSettings.StylusShadowMinimumArea = StylusShadowMinimumAreaMax;
                    }
                })
                .DisposeWith(disposables);

            SelbeVioSettings
                .WhenAnyValue(s => s.EraserShadowMaximumArea)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                {
                    // Eraser counterpart of the stylus maximum handler: it keeps the eraser
                    // minimum below the maximum, then clamps the maximum into 20..95.
                    SelbeVioSettings.EraserShadowMinimumArea = Math.Min((ushort)(a - 1), SelbeVioSettings.EraserShadowMinimumArea);
                    if (SelbeVioSettings.EraserShadowMaximumArea < EraserShadowMaximumAreaMin)
                    {
                        SelbeVioSettings.EraserShadowMaximumArea = EraserShadowMaximumAreaMin;
                    }
                    else if (SelbeVioSettings.EraserShadowMaximumArea > EraserShadowMaximumAreaMax)
                    {
                        SelbeVioSettings.EraserShadowMaximumArea = EraserShadowMaximumAreaMax;
                    }
                })
                .DisposeWith(disposables);

            SelbeVioSettings
                .WhenAnyValue(s => s.EraserShadowMinimumArea)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                {
                    // Eraser counterpart of the stylus minimum handler: it raises the maximum
                    // above the minimum, then clamps the minimum into 2..94.
                    SelbeVioSettings.EraserShadowMaximumArea = Math.Max((ushort)(a + 1), SelbeVioSettings.EraserShadowMaximumArea);
                    if (SelbeVioSettings.EraserShadowMinimumArea < EraserShadowMinimumAreaMin)
                    {
                        SelbeVioSettings.EraserShadowMinimumArea = EraserShadowMinimumAreaMin;
                    }
                    else if (SelbeVioSettings.EraserShadowMinimumArea > EraserShadowMinimumAreaMax)
                    {
                        SelbeVioSettings.EraserShadowMinimumArea = EraserShadowMinimumAreaMax;
                    }
                })
                .DisposeWith(disposables);

            // Each stream is true only when the view mode is Tablet or OnlyLarge and the matching
            // device support flag is true. CombineLatest emits nothing until both the mode and the
            // flag have produced a value.
            var c = cm.CombineLatest(ds.WhenAnyValue(x => x.StylusShadowMinimumArea), (m, s) => (m == ConfigurationViewMode.Tablet || m == ConfigurationViewMode.OnlyLarge) && s);
            var d = cm.CombineLatest(ds.WhenAnyValue(x => x.StylusShadowMaximumArea), (m, s) => (m == ConfigurationViewMode.Tablet || m == ConfigurationViewMode.OnlyLarge) && s);
            var e = cm.CombineLatest(ds.WhenAnyValue(x => x.EraserShadowMinimumArea), (m, s) => (m == ConfigurationViewMode.Tablet || m == ConfigurationViewMode.OnlyLarge) && s);
            var g = cm.CombineLatest(ds.WhenAnyValue(x => x.EraserShadowMaximumArea), (m, s) => (m == ConfigurationViewMode.Tablet || m == ConfigurationViewMode.OnlyLarge) && s);
            var h = cm.CombineLatest(ds.WhenAnyValue(x => x.StylusUpThreshold)       , (m, s) => (m == ConfigurationViewMode.Tablet || m == ConfigurationViewMode.OnlyLarge) && s);

            // These bind the visibility properties. The stylus and eraser area properties are each
            // fed by both the minimum-support and maximum-support streams.
            c.ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ShowStylusShadowMinMaxArea   , out showStylusShadowMinMaxArea).DisposeWith(disposables);
            d.ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ShowStylusShadowMinMaxArea   , out showStylusShadowMinMaxArea   ).DisposeWith(disposables);
            e.ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ShowEraserShadowMinMaxArea   , out showEraserShadowMinMaxArea  ).DisposeWith(disposables);
            g.ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ShowEraserShadowMinMaxArea   , out showEraserShadowMinMaxArea  ).DisposeWith(disposables);
            h.ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ShowStylusUpThreshold        , out showStylusUpThreshold      ).DisposeWith(disposables);

            // The whole page is shown when any of the five feature streams is true. It emits only
            // after all five have produced a value.
            c.CombineLatest(d, e, g, h, (s1, s2, s3, s4, s5) => s1 || s2 || s3 || s4 || s5)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ShowItem, out showItem)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Range bounds exposed for binding. The constructor's clamping handlers also read them.
        /// </summary>
        public ushort StylusShadowMaximumAreaMin => STYLUS_SHADOW_MAXIMUM_RANGE_MIN;
        public ushort StylusShadowMaximumAreaMax => STYLUS_SHADOW_MAXIMUM_RANGE_MAX;
        public ushort StylusShadowMinimumAreaMin => STYLUS_SHADOW_MINIMUM_RANGE_MIN;
        public ushort StylusShadowMinimumAreaMax => STYLUS_SHADOW_MINIMUM_RANGE_MAX;
        public ushort EraserShadowMaximumAreaMin => ERASER_SHADOW_MAXIMUM_RANGE_MIN;
        public ushort EraserShadowMaximumAreaMax => ERASER_SHADOW_MAXIMUM_RANGE_MAX;
        public ushort EraserShadowMinimumAreaMin => ERASER_SHADOW_MINIMUM_RANGE_MIN;
        public ushort EraserShadowMinimumAreaMax => ERASER_SHADOW_MINIMUM_RANGE_MAX;
        public  byte   StylusUpThresholdMin      => STYLUS_UP_THRESHOLD_RANGE_MIN;
        public  byte   StylusUpThresholdMax      => STYLUS_UP_THRESHOLD_RANGE_MAX;

        /// <summary>
        /// Assigned through the out parameters of ToProperty in the constructor.
        /// </summary>
        private ObservableAsPropertyHelper<bool> showStylusShadowMinMaxArea;
        private ObservableAsPropertyHelper<bool> showEraserShadowMinMaxArea;
        private ObservableAsPropertyHelper<bool> showStylusUpThreshold;
        private ObservableAsPropertyHelper<bool> showItem;

        /// <summary>
        /// These read the latest value pushed by the matching stream on the UI thread.
        /// </summary>
        public bool ShowStylusShadowMinMaxArea => showStylusShadowMinMaxArea.Value;
        public bool ShowEraserShadowMinMaxArea => showEraserShadowMinMaxArea.Value;
        public bool ShowStylusUpThreshold => showStylusUpThreshold.Value;

        /// <summary>
        /// Overrides the base page visibility with the combined any-feature stream.
        /// </summary>
        public override bool ShowItem => showItem.Value;

        /// <summary>
        /// Stops repeated Dispose calls from disposing the subscriptions twice.
        /// </summary>
        private bool disposed = false;

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Subscriptions are released only on an explicit dispose. A call with disposing
                // false just marks the object as disposed.
                if (disposing)
                {
                    disposables.Dispose();
                }

                disposed = true;
            }
        }
    }
}
