using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.ViewModels;
using Splat;
using System.ComponentModel;
using System.Reactive.Concurrency;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Resources;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    /// <summary>
    /// Class containing properties specific to Filter Shadow SelbeVioSetting page
    /// </summary>
    public class FilterShadowViewModel : SettingsViewModelBase
    {
        #region OAPH

        /// <summary>
        /// ObservableAsPropertyHelper (OAPH) used for the <see cref="ShowSeparationThreshold"/> property. Exposed via <see cref="ShowSeparationThreshold"/>
        /// </summary>
        private ObservableAsPropertyHelper<bool> showSeparationThreshold;

        /// <summary>
        /// ObservableAsPropertyHelper (OAPH) used for the <see cref="ShowMinMaxShadow"/> property. Exposed via <see cref="ShowMinMaxShadow"/>
        /// </summary>
        private ObservableAsPropertyHelper<bool> showMinMaxShadow;

        /// <summary>
        /// ObservableAsPropertyHelper (OAPH) used for the <see cref="ShowItem"/> property. Exposed via <see cref="ShowItem"/>
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> showItem;

        #endregion OAPH

        #region Fields

        /// <summary>
        /// MinimumShadow is kept in 2..94 and MaximumShadow in 20..95. The minimum's upper bound is
        /// one below the maximum's, so pushing the maximum to minimum + 1 (94 + 1 = 95) never
        /// leaves the maximum's range.
        /// </summary>
        private static readonly byte FILTER_SHADOW_MINIMUM_RANGE_MIN = 2;
        private static readonly byte FILTER_SHADOW_MINIMUM_RANGE_MAX = 94;
        private static readonly byte FILTER_SHADOW_MAXIMUM_RANGE_MIN = 20;
        private static readonly byte FILTER_SHADOW_MAXIMUM_RANGE_MAX = 95;

        #endregion Fields

        #region Disposables

        /// <summary>
        /// Handles registering disposables to be disposed in the <see cref="Dispose(bool)"/> method
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Disposed Flag
        /// </summary>
        private bool disposed;

        #endregion Disposables

        /// <summary>
        /// Filter Shadow View Model Constructor for WPF Designer Support
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public FilterShadowViewModel() : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.All), new SelbeVioSettings() )
        {
            
        }

        /// <summary>
        /// Constructor for the FilterShadowViewModel
        /// </summary>
        /// <param name="ds">Device supports</param>
        /// <param name="cm">Configuration Mode</param>
        /// <param name="settings">SelbeVioSettings</param>
        public FilterShadowViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings) : base(settings)
        {
            Group = SettingsGroup.SelbeVio;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("Shadow");
            Icon = PackIconKind.WaterPump;

            // WhenAnyValue emits the current value on subscribe, so the limits are enforced once
            // at construction as well as on every later change. ObserveOn keeps the writes back
            // into the settings on the UI thread.
            SelbeVioSettings.WhenAnyValue(s => s.MaximumShadow)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                {
                    // Keeps the minimum strictly below the maximum: setting the maximum to 30
                    // while the minimum is 40 lowers the minimum to 29, and a minimum already
                    // lower is left alone. The subtraction is done in int and cast back to byte.
                    SelbeVioSettings.MinimumShadow = Math.Min((byte)(a - 1), SelbeVioSettings.MinimumShadow);
                    // The minimum is adjusted against the unclamped maximum. With a maximum of 10
                    // and a minimum of 15, the minimum first becomes 9, then the maximum is raised
                    // to 20.
                    if (SelbeVioSettings.MaximumShadow < MaximumShadowRangeMin)
                    {
                        SelbeVioSettings.MaximumShadow = MaximumShadowRangeMin;
                    }
                    else if (SelbeVioSettings.MaximumShadow > MaximumShadowRangeMax)
                    {
                        SelbeVioSettings.MaximumShadow = MaximumShadowRangeMax;
                    }
                })
                .DisposeWith(disposables);

            // Mirror of the rule above from the minimum's side. The two subscriptions can trigger
            // each other when one adjustment moves the other value.
            SelbeVioSettings.WhenAnyValue(s => s.MinimumShadow)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                {
                    // Setting the minimum to 50 while the maximum is 40 raises the maximum to 51;
                    // a maximum already higher stays.
                    SelbeVioSettings.MaximumShadow = Math.Max((byte)(a + 1), SelbeVioSettings.MaximumShadow);
                    // Clamping happens after the maximum was pushed, so a minimum of 100 first
                    // raises the maximum to 101 before the minimum is lowered to 94.
                    if (SelbeVioSettings.MinimumShadow < MinimumShadowRangeMin)
                    {
                        SelbeVioSettings.MinimumShadow = MinimumShadowRangeMin;
                    }
                    else if (SelbeVioSettings.MinimumShadow > MinimumShadowRangeMax)
                    {
                        SelbeVioSettings.MinimumShadow = MinimumShadowRangeMax;
                    }
                })
                .DisposeWith(disposables);

            // Visible only in General or All view mode, and only when the device supports
            // separation threshold. It stays false until both sources have emitted.
            var showSeparationThreshold = cm
                .CombineLatest(ds.WhenAnyValue(x => x.SeparationThreshold),
                    (m, s) => ((m == ConfigurationViewMode.General) || (m == ConfigurationViewMode.All)) && s);


            // These read the device's support flags for minimum and maximum shadow, not the user's
            // MinimumShadow and MaximumShadow settings.
            var minAreaObservable = ds.WhenAnyValue(x => x.MinimumShadow);
            var maxAreaObservable = ds.WhenAnyValue(x => x.MaximumShadow);

            //ObservableAsPropertyHelper (OAPH) used for the ShowSeparationThreshold property
            this.showSeparationThreshold = showSeparationThreshold
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowSeparationThreshold, out this.showSeparationThreshold)
                .DisposeWith(disposables);

            //ObservableAsPropertyHelper (OAPH) used for the ShowMinMaxShadow property
            this.showMinMaxShadow = minAreaObservable
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowMinMaxShadow, out this.showMinMaxShadow)
                .DisposeWith(disposables);

            //ObservableAsPropertyHelper (OAPH) used for the ShowMinMaxShadow property
            this.showMinMaxShadow = minAreaObservable
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowMinMaxShadow, out this.showMinMaxShadow)
                .DisposeWith(disposables);


            //ObservableAsPropertyHelper (OAPH) used for the ShowItem property
            showItem = showSeparationThreshold
                .CombineLatest(
                    minAreaObservable,
                    maxAreaObservable,
                    (s1, s2, s3) => s1 || s2 | s3)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ShowItem, out showItem)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Exposed so the view can bind to the allowed limits; the clamping in the constructor
        /// reads these same values.
        /// </summary>
        public byte MaximumShadowRangeMin => FILTER_SHADOW_MAXIMUM_RANGE_MIN;
        public byte MaximumShadowRangeMax => FILTER_SHADOW_MAXIMUM_RANGE_MAX;


        public byte MinimumShadowRangeMin => FILTER_SHADOW_MINIMUM_RANGE_MIN;
        public byte MinimumShadowRangeMax => FILTER_SHADOW_MINIMUM_RANGE_MAX;

        /// <summary>
        /// Determines if the "Separation Threshold" setting should be seen
        /// </summary>
        public bool ShowSeparationThreshold => showSeparationThreshold.Value;

        /// <summary>
        /// Determines if the "Minimum/Maximum Shadow" settings should be seen
        /// </summary>
        public bool ShowMinMaxShadow => showMinMaxShadow.Value;

        /// <summary>
        /// Determines if this page should be seen
        /// </summary>
        public override bool ShowItem => showItem.Value;



        #region Disposable Support

        /// <summary>
        /// Disposes of Rx subscription and OAPH's
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // After the first call, repeated Dispose calls do nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    // Ends every subscription and OAPH registered in the constructor, including
                    // the two clamping subscriptions.
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        #endregion

    }
}
