using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

using MaterialDesignThemes.Wpf;

using ReactiveUI;

using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.Settings;
using SelbeVio.Dashboard.Core.ViewModels;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Services;
using SelbeVio.Upgrade;

using Splat;

namespace SelbeVio.Dashboard.Configuration.ViewModels
{
    /// <summary>
    /// Dashboard configuration view model for all device configuration settings
    /// </summary>
    public class ConfigurationViewModel : ReactiveObject, IEnableLogger, IDisposable
    {
        #region -- Members --
        private SelbeVioSettingsLoad load;
        private SelbeVioSettingsApply apply;
        private SelbeVioSettingsReset reset;
        private ReactiveList<SettingsViewModelBase> viewList;
        private readonly DashboardSettings settings;
        private ConfigurationViewMode configurationMode = ConfigurationViewMode.Advanced;
        private SettingsViewModelBase currentSettingsView;
        private SelbeVioSettings selbeVioSettings;
        /// <summary>
        /// This starts true and stays true until the first device notification has been fully
        /// handled.
        /// </summary>
        private bool loadingInitialConfiguration = true;
        private bool skipLoad;
        private bool disposed;
        /// <summary>
        /// This owns the actions, page view models, commands and subscriptions. Disposing it stops
        /// device and mode notifications.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        #endregion

        #region -- Properties --
        /// <summary>
        /// Gets the tab name
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the tab icon
        /// </summary>
        public PackIcon Icon { get; private set; }

        /// <summary>
        /// Gets the default media path
        /// </summary>
        public string DefaultMediaPath { get; private set; } = string.Empty;

        /// <summary>
        /// Gets current device supports
        /// </summary>
        public DeviceSupports Supports { get; private set; }

        /// <summary>
        /// Gets all of the configuration views
        /// </summary>
        public IReactiveDerivedList<SettingsViewModelBase> Views { get; private set; }

        /// <summary>
        /// Gets or sets whether to display simple / advanced features (hides advanced settings and tabs)
        /// </summary>
        public ConfigurationViewMode ConfigurationMode
        {
            get => configurationMode;
            set => this.RaiseAndSetIfChanged(ref configurationMode, value);
        }

        /// <summary>
        /// View model of the current setting selected
        /// </summary>
        public SettingsViewModelBase CurrentSettingsView
        {
            get => currentSettingsView;
            set => this.RaiseAndSetIfChanged(ref currentSettingsView, value);
        }

        /// <summary>
        /// Gets or sets the selbevio settings (device settings wrapper)
        /// </summary>
        public SelbeVioSettings SelbeVioSettings
        {
            get => selbeVioSettings;
            set => this.RaiseAndSetIfChanged(ref selbeVioSettings, value);
        }

        /// <summary>
        /// Gets or sets whether our initial configuration is still loading
        /// </summary>
        public bool LoadingInitialConfiguration
        {
            get => loadingInitialConfiguration;
            set => this.RaiseAndSetIfChanged(ref loadingInitialConfiguration, value);
        }

        /// <summary>
        /// Gets or sets whether to skip loading the configuration (for firmware upgrades)
        /// </summary>
        public bool SkipLoad
        {
            get => skipLoad;
            set => this.RaiseAndSetIfChanged(ref skipLoad, value);
        }

        /// <summary>
        /// Command for applying settings
        /// </summary>
        public ReactiveCommand<Unit, Unit> ApplySettings { get; protected set; }

        /// <summary>
        /// Command for loading settings
        /// </summary>
        public ReactiveCommand<Unit, Unit> LoadSettings { get; protected set; }

        /// <summary>
        /// Command for resetting settings
        /// </summary>
        public ReactiveCommand<Unit, Unit> ResetSettings { get; protected set; }

        /// <summary>
        /// Command for toggling the configuration mode (display all configurable settings)
        /// </summary>
        public ReactiveCommand<Unit, Unit> ToggleConfigurationMode { get; protected set; }
        #endregion

        #region -- Constructor --
        /// <summary>
        /// Configuration view model constructor
        /// </summary>
        /// <param name="service">Selbevio service</param>
        /// <param name="dfu">DFU for upgrading device</param>
        /// <param name="selection">Current device selection</param>
        /// <param name="monitor">Device monitor to for get / set confgiutation</param>
        /// <param name="screenUnit">Converter ot ensure we can use correct DPI settings</param>
        /// <param name="settings">Application settings</param>
        /// <param name="dashboard">Dashboard settings</param>
        /// <param name="hostWnd">Interface to treat wpf window as a host native element</param>
        /// <param name="commonDlg">Interface for file dialogs</param>
        public ConfigurationViewModel(ISelbeVioService service, ISelbeVioDeviceDFU dfu, ISelbeVioSelection selection,
            IReactiveDeviceMonitor monitor, IScreenUnitConverter screenUnit, SelbeVioSettings settings, DashboardSettings dashboard,
            IHostWindowService hostWnd, ICommonDialogService commonDlg)
        {
            // General settings
            DisplayName = LocalizationProviderHelper.GetLocalizedValue<string>("Configuration");
            Icon = new PackIcon { Kind = PackIconKind.Tune };
            this.settings = dashboard;
            selbeVioSettings = settings;

            // Device support flags (update after receiving the device)
            Supports = new DeviceSupports(false);

            // Configuration actions
            load = new SelbeVioSettingsLoad(service, selection, commonDlg).DisposeWith(disposables);
            // The RunningObservable of each action feeds both the command guard and the
            // Transformations page.
            apply = new SelbeVioSettingsApply(service, selection, commonDlg).DisposeWith(disposables);
            reset = new SelbeVioSettingsReset(service, selection, commonDlg).DisposeWith(disposables);

            // Simple / Advanced mode
            ConfigurationMode = dashboard.Configuration.ViewMode;
            // Every page receives this observable. WhenAnyValue emits the current mode on
            // subscription, so each subscriber also sees the value set just above.
            var confMode = this.WhenAnyValue(vm => vm.ConfigurationMode);

            // --------------------------------------
            // All configurable settings view models
            // --------------------------------------
            var USBBootDelay = new USBBootDelayViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var PowerOptions = new PowerOptionsViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var DataPipes = new DataPipesViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var IRFrequency = new IRFrequencyViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var Motion = new MotionViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var Charms = new CharmsViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var Contaminants = new ContaminantsViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var Confidence = new ConfidenceViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var FilterShadow = new FilterShadowViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var Liquid = new LiquidViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var Apple = new AppleSettingsViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var RegionMask = new RegionMaskViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var ScreenRotation = new ScreenRotationViewModel(Supports, confMode, settings).DisposeWith(disposables);
            // Transformations receives the running states of load, apply, reset and upgrade. Its
            // Calibrating value in turn disables the commands.
            var Transformations = new TransformationsViewModel(Supports, confMode, settings, selection, commonDlg,
                load.RunningObservable, apply.RunningObservable, reset.RunningObservable, dfu.UpgradeRunningObservable).DisposeWith(disposables);
            var MouseOptions = new MouseOptionsViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var TouchRejection = new TouchRejectionViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var Deadband = new DeadbandViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var Hover = new HoverViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var NewTouchDelay = new NewTouchDelayViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var PortConfiguration = new PortConfigurationViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var VirtualButtons = new VirtualButtonsViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var ControlTransfers = new ControlTransfersViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var StylusSettings = new StylusSettingsViewModel(Supports, confMode, settings, monitor, screenUnit, hostWnd, commonDlg).DisposeWith(disposables);
            var StylusShadow = new StylusShadowViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var PalmRejection = new PalmRejectionViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var PeekMemory = new PeekMemoryViewModel(Supports, confMode, settings).DisposeWith(disposables);
            var PokeMemory = new PokeMemoryViewModel(Supports, confMode, settings).DisposeWith(disposables);

            // Build list of all settings views
            viewList = new ReactiveList<SettingsViewModelBase>
            {
                USBBootDelay, PowerOptions, DataPipes, IRFrequency, Motion, Charms, Contaminants, Confidence, FilterShadow, Liquid,
                Apple, RegionMask, ScreenRotation, Transformations, MouseOptions, TouchRejection, Deadband, Hover, NewTouchDelay, PortConfiguration,
                VirtualButtons, ControlTransfers, StylusSettings, StylusShadow, PalmRejection
            };

            // Only include PeekMemoryViewModel and PokeMemoryViewModel if we configured the application to display this setting
            if (this.settings.Configuration.ShowPeekPokeSettings)
            {
                // Peek and poke pages are listed only if the setting was on at construction.
                // Changing it later has no effect on this instance. Both view models are created
                // and disposed either way.
                viewList.Add(PeekMemory);
                viewList.Add(PokeMemory);
            }

            // Filter out disabled views and track changes for synchronization
            viewList.ChangeTrackingEnabled = true;
            // Change tracking makes the list raise item-changed notifications. The derived
            // collection needs them to re-run the ShowItem filter when a page's ShowItem changes,
            // not only when pages are added or removed.
            Views = viewList.CreateDerivedCollection<SettingsViewModelBase, SettingsViewModelBase>(x => x, x => x.ShowItem).DisposeWith(disposables);

            // This is null when no page currently passes the ShowItem filter.
            CurrentSettingsView = Views.FirstOrDefault();

            // ------------------------------
            // Commands and command observers
            // ------------------------------

            // Check whether we're waiting for a configurtion
            var waitingForConfig = monitor.IsDeviceReadyObservable.CombineLatest(load.RunningObservable, apply.RunningObservable, reset.RunningObservable,
                dfu.UpgradeRunningObservable, Transformations.WhenAnyValue(x => x.Calibrating),
                (deviceReady, loading, applying, resetting, upgrading, calibrating) =>
                {
                    // All three commands can execute only while the device is ready and none of
                    // load, apply, reset, firmware upgrade or calibration is running. Any one of
                    // these running disables all three commands.
                    return deviceReady && !(loading || applying || resetting || upgrading || calibrating);
                })
                .ObserveOn(RxApp.MainThreadScheduler);

            ApplySettings = ReactiveCommand.CreateFromTask(async () =>
            {
                try
                {
                    monitor.ConfigurationInProgress = true;
                    await apply.Run(selection.CurrentDevice, settings, monitor?.DeviceSettings);
                }
                finally
                {
                    // This runs in finally, so ConfigurationInProgress is cleared even when the
                    // run throws. The flag stays set for one more second either way, and any
                    // exception reaches the command only after that delay.
                    await Task.Delay(1000);
                    monitor.ConfigurationInProgress = false;
                }

                return Unit.Default;
            }, waitingForConfig).DisposeWith(disposables);

            LoadSettings = ReactiveCommand.CreateFromTask(async () =>
            {
                try
                {
                    monitor.ConfigurationInProgress = true;
                    // Expected and Processed are the step counts that drive the load progress
                    // shown in the status bar.
                    var results = await load.Run(selection.CurrentDevice, settings, monitor?.DeviceSettings);

                    // Update running totals
                    settings.ExpectedLoadSteps = results.Expected;
                    settings.ActualLoadSteps = results.Processed;
                }
                finally
                {
                    await Task.Delay(1000);
                    monitor.ConfigurationInProgress = false;
                }

                return Unit.Default;
            }, waitingForConfig).DisposeWith(disposables);

            ResetSettings = ReactiveCommand.CreateFromTask(async () =>
            {
                try
                {
                    monitor.ConfigurationInProgress = true;
                    await reset.Run(selection.CurrentDevice, settings, monitor?.DeviceSettings, monitor?.MediaSettings);
                }
                finally
                {
                    await Task.Delay(1000);
                    monitor.ConfigurationInProgress = false;
                }

                return Unit.Default;
            }, waitingForConfig).DisposeWith(disposables);

            ToggleConfigurationMode = ReactiveCommand.Create(() =>
            {
                ConfigurationMode = ConfigurationMode == ConfigurationViewMode.Simple ? ConfigurationViewMode.Advanced : ConfigurationViewMode.Simple;
                // The new mode is saved to the dashboard settings. The mode subscription below
                // then resets the selected page.
                this.settings.Configuration.ViewMode = ConfigurationMode;
                return Unit.Default;
            }).DisposeWith(disposables);

            // --------------------
            // Service notification
            // --------------------

            // Notifications for device changes
            monitor.DeviceObservable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(async (ISelbeVioDevice device) =>
            {
                // Update device seettings
                Supports.Update(device);

                // Reset the running progress
                settings.ActualLoadSteps = SelbeVioSettingsStep.Welcome;
                settings.ExpectedLoadSteps = SelbeVioSettingsStep.Welcome;

                // Slight pause for the control panel to catch up to the load progress state
                await Task.Delay(500);

                // A null device means no device is connected. SkipLoad keeps the current settings
                // untouched, so the device is not read.
                if (device != null && !SkipLoad)
                {
                    // The flag is raised again for each newly connected device, not only for the
                    // first one.
                    LoadingInitialConfiguration = true;
                    monitor.ConfigurationInProgress = true;

                    if (CanLoadConfiguration())
                    {
                        try
                        {
                            // Try to immediately load
                            for (int i = 0; i <= 11; ++i)
                            {
                                // The loop runs at most 11 load attempts (i = 0 to 10). This
                                // branch is reached only when all of them return unsuccessfully,
                                // and it clears the progress so the status bar does not show a
                                // partial load.
                                if (i == 11)
                                {
                                    // Reset progress
                                    settings.ExpectedLoadSteps = SelbeVioSettingsStep.Welcome;
                                    settings.ActualLoadSteps = SelbeVioSettingsStep.Welcome;
                                    break;
                                }

                                // Give the device time to request setup settings
                                if (!monitor.RequestSetupComplete)
                                {
                                    // The pause applies only while the device has not finished
                                    // requesting its setup settings, and it is checked before
                                    // every attempt. Eleven unsuccessful attempts can therefore
                                    // wait up to 11 × 1.5 s = 16.5 s, plus the time of each load.
                                    await Task.Delay(1500);
                                }

                                // A thrown exception ends the retries at once, because the catch
                                // sits outside the loop. Only a result with Successful false leads
                                // to another attempt.
                                var result = await load.Run(device, settings, monitor?.DeviceSettings);

                                // Progress is recorded only on success. Unsuccessful attempts
                                // leave the Welcome values set earlier.
                                if (result.Successful)
                                {
                                    // Update progress for UI status bar
                                    settings.ExpectedLoadSteps = result.Expected;
                                    settings.ActualLoadSteps = result.Processed;
                                    break;
                                }
                            }
                        }
                        catch
                        {
                            // Reset progress
                            settings.ExpectedLoadSteps = SelbeVioSettingsStep.Welcome;
                            settings.ActualLoadSteps = SelbeVioSettingsStep.Welcome;
                        }
                    }
                    else
                    {
                        // Just get compiler options
                        var ack = await device.GetCompilerOptionsAsync();
                        // If the device rejects the request, compiler options fall back to None
                        // rather than keeping a previous device's value.
                        settings.CompilerOptions = ack.Successful ? ack.Data : CompilerState.None;
                    }

                    // Reset to force control view update
                    CurrentSettingsView = Views.FirstOrDefault();
                    monitor.ConfigurationInProgress = false;
                }
                else if (SkipLoad)
                {
                    LoadingInitialConfiguration = true;

                    // Slight delay and continue as is
                    await Task.Delay(100);
                }
                else
                {
                    settings.CompilerOptions = CompilerState.None;
                    // With no device connected, no settings page is selected.
                    CurrentSettingsView = null;
                }

                // This is reached on every path, so the initial-loading flag always ends false
                // once the handler completes.
                LoadingInitialConfiguration = false;
            }).DisposeWith(disposables);

            // Notifications for view mode changes
            confMode.ObserveOn(RxApp.MainThreadScheduler).Subscribe((ConfigurationViewMode mode) =>
            {
                // Reset to force control view update
                CurrentSettingsView = Views.FirstOrDefault();
            }).DisposeWith(disposables);

            // Notifications for device power mode changes
            SelbeVioSettings.WhenAnyValue(p => p.CurrentPowerMode).Subscribe((DevicePowerMode p) =>
            {
                // Only Disabled and Standby count as inactive. Every other power mode sets the
                // monitor flag to true.
                if (p == DevicePowerMode.Disabled || p == DevicePowerMode.Standby)
                {
                    monitor.CurrentPowerModeActiveOrIdle = false;
                }
                else
                {
                    monitor.CurrentPowerModeActiveOrIdle = true;
                }
            }).DisposeWith(disposables);

            // Get default media folder
            if (monitor.DefaultMediaFolderSuccessfullyLoaded)
            {
                // The media folder is read once, here, and only when the monitor reports the
                // default folder as loaded. Otherwise the path stays empty.
                DefaultMediaPath = dashboard.MediaFolder;
            }
            else
            {
                DefaultMediaPath = string.Empty;
            }
        }
        #endregion

        #region -- Helpers --
        /// <summary>
        /// Gets whether it is allowed to load the settings from the device
        /// </summary>
        /// <returns></returns>
        private static bool CanLoadConfiguration()
        {
            return true;
        }

        /// <summary>
        /// Dispose of object resources
        /// </summary>
        /// <param name="disposing">Dispose of managed resources</param>
        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing, so Dispose may be called more than once.
            if (!disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Dispose of object resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
