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
    /// Class containing properties specific to Liquid SelbeVioSetting page
    /// </summary>
    public class LiquidViewModel : SettingsViewModelBase
    {
        #region OAPH

        /// <summary>
        /// ObservableAsPropertyHelper (OAPH) used for the <see cref="ShowWaterRejectMode"/> property. Exposed via <see cref="ShowWaterRejectMode"/>
        /// </summary>
        private ObservableAsPropertyHelper<bool> showWaterRejectMode;

        /// <summary>
        /// ObservableAsPropertyHelper (OAPH) used for the <see cref="ShowWaterRejectAmount"/> property. Exposed via <see cref="ShowWaterRejectAmount"/>
        /// </summary>
        private ObservableAsPropertyHelper<bool> showWaterRejectAmount;

        /// <summary>
        /// ObservableAsPropertyHelper (OAPH) used for the <see cref="ShowWaterShadowMinimumArea"/> property. Exposed via <see cref="ShowWaterShadowMinimumArea"/>
        /// </summary>
        private ObservableAsPropertyHelper<bool> showWaterShadowMinimumArea;

        /// <summary>
        /// ObservableAsPropertyHelper (OAPH) used for the <see cref="ShowWaterShadowMaximumArea"/> property. Exposed via <see cref="ShowWaterShadowMaximumArea"/>
        /// </summary>
        private ObservableAsPropertyHelper<bool> showWaterShadowMaximumArea;

        /// <summary>
        /// ObservableAsPropertyHelper (OAPH) used for the <see cref="ShowItem"/> property. Exposed via <see cref="ShowItem"/>
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> showItem;

        #endregion OAPH

        #region Fields

        /// <summary>
        /// WaterShadowMinimumArea is kept in 2..94 and WaterShadowMaximumArea in 20..95. The
        /// minimum's upper bound is one below the maximum's, so minimum + 1 (94 + 1 = 95) stays
        /// inside the maximum's range.
        /// </summary>
        private static readonly ushort WATER_SHADOW_MINIMUM_RANGE_MIN = 2;
        private static readonly ushort WATER_SHADOW_MINIMUM_RANGE_MAX = 94;
        private static readonly ushort WATER_SHADOW_MAXIMUM_RANGE_MIN = 20;
        private static readonly ushort WATER_SHADOW_MAXIMUM_RANGE_MAX = 95;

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
        /// Liquid View Model Constructor for WPF Designer Support
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public LiquidViewModel() : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.All), new SelbeVioSettings() {WaterRejectMode = WaterRejectMode.ShadowOrWater} )
        {
            
        }

        /// <summary>
        /// Constructor for the LiquidViewModel
        /// </summary>
        /// <param name="ds">Device supports</param>
        /// <param name="cm">Configuration Mode</param>
        /// <param name="settings">SelbeVioSettings</param>
        public LiquidViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings) : base(settings)
        {
            Group = SettingsGroup.SelbeVio;
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("Liquid");
            Icon = PackIconKind.WaterPump;

            // WhenAnyValue emits the current area on subscribe, so the limits are enforced at
            // construction as well as on later changes. ObserveOn keeps the writes to the settings
            // on the UI thread.
            SelbeVioSettings.WhenAnyValue(s => s.WaterShadowMaximumArea)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                {
                    // Keeps the minimum area strictly below the maximum: a maximum of 30 with a
                    // minimum of 40 lowers the minimum to 29, and a minimum already lower stays.
                    // The subtraction is done in int and cast back to ushort.
                    SelbeVioSettings.WaterShadowMinimumArea = Math.Min((ushort)(a - 1), SelbeVioSettings.WaterShadowMinimumArea);
                    // The minimum is adjusted against the unclamped maximum. With a maximum of 10
                    // and a minimum of 15, the minimum first becomes 9, then the maximum is raised
                    // to 20.
                    if (SelbeVioSettings.WaterShadowMaximumArea < WaterShadowMaximumAreaMin)
                    {
                        SelbeVioSettings.WaterShadowMaximumArea = WaterShadowMaximumAreaMin;
                    }
                    else if (SelbeVioSettings.WaterShadowMaximumArea > WaterShadowMaximumAreaMax)
                    {
                        SelbeVioSettings.WaterShadowMaximumArea = WaterShadowMaximumAreaMax;
                    }
                })
                .DisposeWith(disposables);

            // Mirror of the rule above from the minimum's side. The two subscriptions can trigger
            // each other when one adjustment moves the other area.
            SelbeVioSettings.WhenAnyValue(s => s.WaterShadowMinimumArea)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(a =>
                {
                    // A minimum of 50 with a maximum of 40 raises the maximum to 51; a maximum
                    // already higher is left alone.
                    SelbeVioSettings.WaterShadowMaximumArea = Math.Max((ushort)(a + 1), SelbeVioSettings.WaterShadowMaximumArea);
                    // Clamping happens after the maximum was pushed, so a minimum of 100 first
                    // raises the maximum to 101 before the minimum is lowered to 94.
                    if (SelbeVioSettings.WaterShadowMinimumArea < WaterShadowMinimumAreaMin)
                    {
                        SelbeVioSettings.WaterShadowMinimumArea = WaterShadowMinimumAreaMin;
                    }
                    else if (SelbeVioSettings.WaterShadowMinimumArea > WaterShadowMinimumAreaMax)
                    {
                        SelbeVioSettings.WaterShadowMinimumArea = WaterShadowMinimumAreaMax;
                    }
                })
                .DisposeWith(disposables);

            // Each liquid option is visible only in General or All view mode, and only when the
            // device supports it. CombineLatest waits for both cm and the support flag, so each
            // flag is false until both have emitted.
            var showWaterRejectMode = cm
                .CombineLatest(ds.WhenAnyValue(x => x.WaterRejectMode),
                    (m, s) => ((m == ConfigurationViewMode.General) || (m == ConfigurationViewMode.All)) && s);

            var showWaterRejectAmount = cm
                .CombineLatest(ds.WhenAnyValue(x => x.WaterRejectAmount),
                    (m, s) => ((m == ConfigurationViewMode.General) || (m == ConfigurationViewMode.All)) && s);

            var showWaterShadowMinimumArea = cm
                .CombineLatest(ds.WhenAnyValue(x => x.WaterShadowMinimumArea),
                    (m, s) => ((m == ConfigurationViewMode.General) || (m == ConfigurationViewMode.All)) && s);

            var showWaterShadowMaximumArea = cm
                .CombineLatest(ds.WhenAnyValue(x => x.WaterShadowMaximumArea),
                    (m, s) => ((m == ConfigurationViewMode.General) || (m == ConfigurationViewMode.All)) && s);

            //ObservableAsPropertyHelper (OAPH) used for the ShowWaterRejectMode property
            this.showWaterRejectMode = showWaterRejectMode
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowWaterRejectMode, out this.showWaterRejectMode)
                .DisposeWith(disposables);

            //ObservableAsPropertyHelper (OAPH) used for the ShowWaterRejectAmount property
            this.showWaterRejectAmount = showWaterRejectAmount
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowWaterRejectAmount, out this.showWaterRejectAmount)
                .DisposeWith(disposables);

            //ObservableAsPropertyHelper (OAPH) used for the ShowWaterShadowMinimumArea property
            this.showWaterShadowMinimumArea = showWaterShadowMinimumArea
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowWaterShadowMinimumArea, out this.showWaterShadowMinimumArea)
                .DisposeWith(disposables);

            //ObservableAsPropertyHelper (OAPH) used for the ShowWaterShadowMaximumArea property
            this.showWaterShadowMaximumArea = showWaterShadowMaximumArea
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowWaterShadowMaximumArea, out this.showWaterShadowMaximumArea)
                .DisposeWith(disposables);

            //ObservableAsPropertyHelper (OAPH) used for the ShowItem property
            this.showItem = showWaterRejectMode
                .CombineLatest(showWaterRejectAmount,
                    showWaterShadowMinimumArea,
                    showWaterShadowMaximumArea,
                    (s1, s2, s3, s4) => s1 | s2 | s3 | s4)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ShowItem, out showItem)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Exposed so the view can bind to the allowed limits; the clamping in the constructor
        /// reads these same values.
        /// </summary>
        public ushort WaterShadowMaximumAreaMin => WATER_SHADOW_MAXIMUM_RANGE_MIN;
        public ushort WaterShadowMaximumAreaMax => WATER_SHADOW_MAXIMUM_RANGE_MAX;


        public ushort WaterShadowMinimumAreaMin => WATER_SHADOW_MINIMUM_RANGE_MIN;
        public ushort WaterShadowMinimumAreaMax => WATER_SHADOW_MINIMUM_RANGE_MAX;

        /// <summary>
        /// Determines if the "Water Reject Mode" setting should be seen
        /// </summary>
        public bool ShowWaterRejectMode => showWaterRejectMode.Value;

        /// <summary>
        /// Determines if the "Water Reject Amount" setting should be seen
        /// </summary>
        public bool ShowWaterRejectAmount => showWaterRejectAmount.Value;

        /// <summary>
        /// Determines if the "Water Shadow Minimum Area" setting should be seen
        /// </summary>
        public bool ShowWaterShadowMinimumArea => showWaterShadowMinimumArea.Value;

        /// <summary>
        /// Determines if the "Water Shadow Maximum Area" setting should be seen
        /// </summary>
        public bool ShowWaterShadowMaximumArea => showWaterShadowMaximumArea.Value;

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
                    // Ends every subscription and OAPH registered in the constructor. It is only
                    // touched on the disposing path, never from a finalizer.
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        #endregion

    }
}
