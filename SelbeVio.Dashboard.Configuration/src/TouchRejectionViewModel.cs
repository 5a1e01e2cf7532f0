/*
 * Keeps the touch-rejection minimum and maximum diameter settings consistent and within fixed
 * limits, and decides whether the touch-rejection item is shown. Two subscriptions on the shared
 * settings object each watch one diameter. A new maximum pulls the minimum below it, a new minimum
 * pushes the maximum above it, and each then clamps its own value to its range. Three
 * device-support flags become read-only properties updated on the UI thread, and their logical OR
 * becomes ShowItem. Every subscription goes into one CompositeDisposable that Dispose releases.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;
using MaterialDesignThemes.Wpf;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    using System;
    using System.Reactive.Disposables;

    using Diagnostics;

    public class TouchRejectionViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Clamping limits: the minimum diameter is kept in 0 to 25 and the maximum diameter in 0
        /// to 115.
        /// </summary>
        private static readonly double TOUCH_REJECT_MINIMUM_DIAMETER_RANGE_MIN = 0;

        private static readonly double TOUCH_REJECT_MINIMUM_DIAMETER_RANGE_MAX = 25;

        private static readonly double TOUCH_REJECT_MAXIMUM_DIAMETER_RANGE_MIN = 0;

        private static readonly double TOUCH_REJECT_MAXIMUM_DIAMETER_RANGE_MAX = 115;

        /// <summary>
        /// Instance properties repeat the static limits so that bindings can read them from the
        /// view model.
        /// </summary>
        public double TouchRejectMaximumDiameterRangeMin => TOUCH_REJECT_MAXIMUM_DIAMETER_RANGE_MIN;

        public double TouchRejectMaximumDiameterRangeMax => TOUCH_REJECT_MAXIMUM_DIAMETER_RANGE_MAX;

        public double TouchRejectMinimumDiameterRangeMin => TOUCH_REJECT_MINIMUM_DIAMETER_RANGE_MIN;

        public double TouchRejectMinimumDiameterRangeMax => TOUCH_REJECT_MINIMUM_DIAMETER_RANGE_MAX;

        public TouchRejectionViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings)
            : base(settings)
        {
            Group = SettingsGroup.Utility;

            Name = LocalizationProviderHelper.GetLocalizedValue<string>("TouchRejection");
            Icon = PackIconKind.HandLeft;

            // When the maximum changes to a, the minimum is lowered to at most a - 1, and then the
            // maximum itself is clamped to 0..115. For example, with a minimum of 12, setting the
            // maximum to 10 gives a minimum of 9. Setting the maximum to 130 leaves a minimum of
            // 12 untouched, since 12 is below 129, and then clamps the maximum to 115.
            this.SelbeVioSettings
                    .WhenAnyValue(s => s.TouchRejectMaximumDiameter)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(a => { this.SelbeVioSettings.TouchRejectMinimumDiameter = Math.Min(a - 1, this.SelbeVioSettings.TouchRejectMinimumDiameter); if( this.SelbeVioSettings.TouchRejectMaximumDiameter < TouchRejectMaximumDiameterRangeMin ) { this.SelbeVioSettings.TouchRejectMaximumDiameter = TouchRejectMaximumDiameterRangeMin; } else if( this.SelbeVioSettings.TouchRejectMaximumDiameter > TouchRejectMaximumDiameterRangeMax ) { this.SelbeVioSettings.TouchRejectMaximumDiameter = TouchRejectMaximumDiameterRangeMax; } } )
                    .DisposeWith(disposables);
            // This mirrors the rule above for the minimum: the maximum is raised to at least a +
            // 1, and then the minimum is clamped to 0..25. For example, with a maximum of 20,
            // setting the minimum to 24 gives a maximum of 25. Setting the minimum to 30 makes the
            // maximum at least 31 before the minimum is clamped to 25, so the pair stays ordered.
            this.SelbeVioSettings
                    .WhenAnyValue(s => s.TouchRejectMinimumDiameter)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(a => { this.SelbeVioSettings.TouchRejectMaximumDiameter = Math.Max(a + 1, this.SelbeVioSettings.TouchRejectMaximumDiameter); if( this.SelbeVioSettings.TouchRejectMinimumDiameter < TouchRejectMinimumDiameterRangeMin ) { this.SelbeVioSettings.TouchRejectMinimumDiameter = TouchRejectMinimumDiameterRangeMin; } else if( this.SelbeVioSettings.TouchRejectMinimumDiameter > TouchRejectMinimumDiameterRangeMax ) { this.SelbeVioSettings.TouchRejectMinimumDiameter = TouchRejectMinimumDiameterRangeMax; } } )
                    .DisposeWith(disposables);

            // WhenAnyValue emits the current value on subscription, so each stream starts with the
            // device's present support flag. Each stream is subscribed both by its own ToProperty
            // and by CombineLatest below.
            var tre = ds.WhenAnyValue(x => x.TouchRejectEnable);
            var trmina = ds.WhenAnyValue(x => x.TouchRejectMinimumArea);
            var trmaxa = ds.WhenAnyValue(x => x.TouchRejectMaximumArea);

            tre.ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ShowTouchRejectEnable, out this.showTouchRejectEnable).DisposeWith(disposables);
            trmina.ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ShowTouchRejectMinimumArea, out this.showTouchRejectMinimumArea).DisposeWith(disposables);
            trmaxa.ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ShowTouchRejectMaximumArea, out this.showTouchRejectMaximumArea).DisposeWith(disposables);

            // CombineLatest waits until all three streams have produced a value and then
            // recomputes on every change. The item is shown when the device supports any one of
            // the three features.
            Observable
                        .CombineLatest(tre, trmina, trmaxa, (s1, s2, s3) => s1 || s2 || s3)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .ToProperty(this, x => x.ShowItem, out this.showItem)
                        .DisposeWith(disposables);
        }

        /// <summary>
        /// A parameterless path for designers that chains to the main constructor, with touch
        /// rejection enabled in a fresh settings object.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public TouchRejectionViewModel() : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.ErgoPerhipheral), new SelbeVioSettings { TouchRejectEnable = true }) { }

        public bool ShowTouchRejectEnable => showTouchRejectEnable.Value;

        public bool ShowTouchRejectMinimumArea => showTouchRejectMinimumArea.Value;

        public bool ShowTouchRejectMaximumArea => showTouchRejectMaximumArea.Value;

        public override bool ShowItem => showItem.Value;

        private readonly CompositeDisposable disposables = new System.Reactive.Disposables.CompositeDisposable();

        private ObservableAsPropertyHelper<bool> showTouchRejectEnable;

        private ObservableAsPropertyHelper<bool> showTouchRejectMinimumArea;

        private ObservableAsPropertyHelper<bool> showTouchRejectMaximumArea;

        private ObservableAsPropertyHelper<bool> showItem;

        private bool disposed;

        /// <summary>
        /// The disposed flag makes repeated calls harmless. The subscriptions and property helpers
        /// are released only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.disposables.Dispose();
                }

                this.disposed = true;
            }
        }
    }
}
