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
    /// Class containing properties specific to Contaminants SelbeVioSetting page
    /// </summary>
    public class ContaminantsViewModel : SettingsViewModelBase
    {
        #region OAPH

        /// <summary>
        /// ObservableAsPropertyHelper (OAPH) used for the <see cref="ShowCalibrationPeriod"/> property. Exposed via <see cref="ShowCalibrationPeriod"/>
        /// </summary>
        private ObservableAsPropertyHelper<bool> showCalibrationPeriod;

        /// <summary>
        /// ObservableAsPropertyHelper (OAPH) used for the <see cref="ShowRecoverySpeed"/> property. Exposed via <see cref="ShowRecoverySpeed"/>
        /// </summary>
        private ObservableAsPropertyHelper<bool> showRecoverySpeed;

        /// <summary>
        /// ObservableAsPropertyHelper (OAPH) used for the <see cref="ShowItem"/> property. Exposed via <see cref="ShowItem"/>
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> showItem;

        #endregion OAPH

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
        /// Contaminants View Model Constructor for WPF Designer Support
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public ContaminantsViewModel() : this(new DeviceSupports(true), Observable.Return(ConfigurationViewMode.All), new SelbeVioSettings() )
        {
            
        }

        /// <summary>
        /// Constructor for the ContaminantsViewModel
        /// </summary>
        /// <param name="ds">Device supports</param>
        /// <param name="cm">Configuration Mode</param>
        /// <param name="settings">SelbeVioSettings</param>
        public ContaminantsViewModel(DeviceSupports ds, IObservable<ConfigurationViewMode> cm, SelbeVioSettings settings) : base(settings)
        {
            Group = SettingsGroup.SelbeVio;
            // The title is looked up by resource key, so the page name follows the current UI
            // language.
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("Contaminants");
            Icon = PackIconKind.Car;

            // Visible only in General or All view mode, and only when the device supports
            // calibration period. CombineLatest emits nothing until both cm and the support flag
            // have emitted, so until then the OAPH keeps its initial false and the option stays
            // hidden.
            var showCalPeriod = cm
                .CombineLatest(ds.WhenAnyValue(x => x.CalibrationPeriod),
                    (m, s) => ((m == ConfigurationViewMode.General) || (m == ConfigurationViewMode.All)) && s);

            // Same rule for recovery speed. Each pipeline built on cm subscribes to it separately,
            // so cm must give its current mode to every new subscriber, or the flags stay false
            // until the mode next changes.
            var showRecoverySpeed = cm
                .CombineLatest(ds.WhenAnyValue(x => x.RecoverySpeed),
                    (m, s) => ((m == ConfigurationViewMode.General) || (m == ConfigurationViewMode.All)) && s);


            //ObservableAsPropertyHelper (OAPH) used for the ShowCalibrationPeriod property
            showCalibrationPeriod = showCalPeriod
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowCalibrationPeriod, out showCalibrationPeriod)
                .DisposeWith(disposables);

            //ObservableAsPropertyHelper (OAPH) used for the ShowRecoverySpeed property
            this.showRecoverySpeed = showRecoverySpeed
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.ShowRecoverySpeed, out this.showRecoverySpeed)
                .DisposeWith(disposables);

            //ObservableAsPropertyHelper (OAPH) used for the ShowItem property
            showItem = showCalPeriod
                .CombineLatest(showRecoverySpeed, (s1, s2) => s1 | s2)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ShowItem, out showItem)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Determines if the "Calibration Period" setting should be seen
        /// </summary>
        public bool ShowCalibrationPeriod => showCalibrationPeriod.Value;

        /// <summary>
        /// Determines if the "Recovery Speed" setting should be seen
        /// </summary>
        public bool ShowRecoverySpeed => showRecoverySpeed.Value;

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
                    // Disposing the composite ends every subscription and OAPH built in the
                    // constructor. It is only touched on the disposing path, never from a
                    // finalizer.
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        #endregion
    }
}
