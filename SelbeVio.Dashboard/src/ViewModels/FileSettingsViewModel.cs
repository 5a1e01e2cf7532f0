/*
 * Lets the user load, save, export and import device files from a settings page, and can log the
 * device's LED data on a timer while a device is connected. Loading a configuration takes three
 * steps that must run in this order: CheckConfigurationFromFile counts which known property names
 * appear as top-level XML elements, ApplyConfigurationFromFile reads the file in whichever format
 * scored higher, and changeSettingsFromFile copies the values into the shared SelbeVioSettings
 * before SelbeVioSettingsApply sends them to the selected device. The counts and the FileSettings
 * name list are instance state that the check leaves behind for the apply step to use. Commands,
 * services and dialogs resolved from the Splat locator are collected in one CompositeDisposable,
 * which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using SelbeVio.Dashboard.Configuration.ViewModels;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Core.ViewModels;
using SelbeVio.Dashboard.Diagnostics.Models;
using SelbeVio.Dashboard.Diagnostics.ViewModels;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Models;
using SelbeVio.Models.Legacy;
using Splat;
using SelbeVio.Dashboard.Resources.Services;
using SelbeVio.Events;
using MaterialDesignThemes.Wpf;
using SelbeVio.Dashboard.Core.Settings;
using SelbeVio.Services;

namespace SelbeVio.Dashboard.ViewModels
{
    /// <summary>
    /// Settings-tree page for file operations; depends on the locator having
    /// IReactiveDeviceMonitor, HomeViewModel, ConfigurationViewModel, CommandLineSettings and
    /// DashboardSettings registered before it is constructed.
    /// </summary>
    public class FileSettingsViewModel : SettingsViewModelBase, ISupportsActivation
    {
        /// <summary>
        /// Builds the page around a fresh SelbeVioSettings, so edits made through it are not shared
        /// with any other view model.
        /// </summary>
        [Obsolete("Only use for design mode support")]
        public FileSettingsViewModel() : this(new SelbeVioSettings())
        {
        }

        /// <summary>
        /// Resolves every service, builds the commands, caches the property names used to recognise
        /// configuration files, and wires the device and auto-export subscriptions.
        /// </summary>
        public FileSettingsViewModel(SelbeVioSettings selbeVioSettings) : base(selbeVioSettings)
        {
            // Name of the settings view model that will appear in the tree view/on screen
            Name = LocalizationProviderHelper.GetLocalizedValue<string>("File");
            // Icon shown next to the localized "File" name in the settings tree.
            Icon = PackIconKind.File;

            // The shared dashboard settings object that changeSettingsFromFile writes into and
            // that ApplyConfigurationFromFile passes on to the device.
            settings = selbeVioSettings;

            // The field is still null at this point, so the dialog service always comes from the
            // locator.
            commonDialog = commonDialog ?? Locator.Current.GetService<ICommonDialogService>();
            service = Locator.Current.GetService<ISelbeVioService>();
            monitor = Locator.Current.GetService<IReactiveDeviceMonitor>();
            // HomeViewModel is stored as the ISelbeVioSelection field and supplies the
            // CurrentDevice that configurations are applied to. Adding it to disposables means it
            // is disposed together with this page.
            selection = Locator.Current.GetService<HomeViewModel>().DisposeWith(disposables);
            // Its Supports object decides, property by property, which values from a file may be
            // copied.
            config = Locator.Current.GetService<ConfigurationViewModel>().DisposeWith(disposables);

            // Applies a SelbeVioSettings object to a device, using the service, the current
            // selection and the dialog service for progress.
            applyConfiguration = new SelbeVioSettingsApply(service, selection, commonDialog).DisposeWith(disposables);

            commandOptions = Locator.Current.GetService<CommandLineSettings>().DisposeWith(disposables);
            commandLine = Locator.Current.GetService<CommandLineService>();

            var dashboardSettings = Locator.Current.GetService<DashboardSettings>();
            // Read once at construction, so a later change to DashboardSettings.LEDExportLogging
            // does not update RefreshAndExportEnabled.
            refreshAndExportEnabled = dashboardSettings.LEDExportLogging;

            // Like the import commands, this has no canExecute condition and can run while no
            // device is connected.
            ExportLEDView = ReactiveCommand.CreateFromTask(async () => {
                await ExportLEDViewCommand();
            }).DisposeWith(disposables);

            ImportLEDView = ReactiveCommand.CreateFromTask(async () => {
                await ImportLEDViewCommand();
            }).DisposeWith(disposables);

            ImportCSVFile = ReactiveCommand.CreateFromTask(async () => {
                await ImportCSVFileCommand();
            }).DisposeWith(disposables);

            // Only enabled while monitor.IsDeviceReadyObservable reports ready.
            // ConfigurationInProgress stays set for the whole check-and-apply run, including when
            // it throws.
            LoadConfigurationFile = ReactiveCommand.CreateFromTask(async () => {
                try
                {
                    monitor.ConfigurationInProgress = true;
                    await LoadConfigurationFileCommand();
                }
                finally
                {
                    // Runs even after an exception, and keeps ConfigurationInProgress true for one
                    // more second before clearing it.
                    await Task.Delay(1000);
                    monitor.ConfigurationInProgress = false;
                }
            }, monitor.IsDeviceReadyObservable).DisposeWith(disposables);

            // Uses the same readiness gate and in-progress flag handling as the load command.
            SaveConfigurationFile = ReactiveCommand.CreateFromTask(async () =>
            {
                try
                {
                    monitor.ConfigurationInProgress = true;
                    await SaveConfigurationFileCommand();
                }
                finally
                {
                    await Task.Delay(1000);
                    monitor.ConfigurationInProgress = false;
                }
            }, monitor.IsDeviceReadyObservable).DisposeWith(disposables);

            // Collects the public property names of DeviceSettings. CheckConfigurationFromFile
            // counts how many of them appear as top-level XML element names.
            foreach (var p in typeof(DeviceSettings).GetProperties())
            {
                deviceSettingsProperties.Add(p.Name);
            }

            // Collects the property names of the legacy format. When more of these match than
            // current names, the file is read as OldDeviceSettings.
            foreach (var p in typeof(OldDeviceSettings).GetProperties())
            {
                oldDeviceSettingsProperties.Add(p.Name);
            }

            // Turning auto-export on writes one export right away and then starts the minute
            // countdown. Turning it off cancels the countdown.
            this.WhenAnyValue(x => x.RefreshAndExportLED)
                .Subscribe(x => {
                    if (x)
                    {
                        // Not awaited: the export request and file write run in the background
                        // while the subscription returns.
                        refreshAndLogLEDData().Forget();
                        refreshLEDAndLogTimerStart();
                    } else
                    {
                        refreshLEDAndLogTimerStop();
                    }
                })
                .DisposeWith(disposables);

            // Keeps DeviceConnected in step with the monitor's device. When the device goes away,
            // auto-export is also switched off, which stops the timer through the subscription
            // above.
            monitor
                .WhenAnyValue(x => x.Device)
                .Subscribe(x => {
                    if (x != null)
                    {
                        DeviceConnected = true;
                        return;
                    }

                    // Cleared before DeviceConnected so the timer is stopped before the page
                    // reports the device as gone.
                    RefreshAndExportLED = false;
                    DeviceConnected = false;
                })
                .DisposeWith(disposables);

            // Activation registers only an empty disposable; all real cleanup happens in Dispose.
            this.WhenActivated(localDisposable =>
            {
                Disposable.Create(() =>
                {
                }).DisposeWith(localDisposable);
            });
        }

        /// <summary>
        /// Returns true unconditionally, unlike base implementations that may depend on device
        /// support.
        /// </summary>
        public override bool ShowItem => true;

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        /// <summary>
        /// Filled by reflection in the constructor and cleared in Dispose.
        /// </summary>
        public List<string> DeviceSettingsProperties { get => deviceSettingsProperties; set => deviceSettingsProperties = value; }
        public List<string> OldDeviceSettingsProperties { get => oldDeviceSettingsProperties; set => oldDeviceSettingsProperties = value; }

        /// <summary>
        /// Names of every top-level element in the last file checked, including names that match
        /// neither settings type. It decides which values changeSettingsFromFile copies.
        /// </summary>
        public List<string> FileSettings { get => fileSettings; set => fileSettings = value; }

        /// <summary>
        /// True while monitor.Device is not null; set only by the constructor's device
        /// subscription.
        /// </summary>
        public bool DeviceConnected
        {
            get => deviceConnected;
            set => this.RaiseAndSetIfChanged(ref deviceConnected, value);
        }

        /// <summary>
        /// Turns the periodic LED refresh-and-log on or off. It is forced to false when the device
        /// disconnects.
        /// </summary>
        public bool RefreshAndExportLED
        {
            get => refreshAndExportLED;
            set => this.RaiseAndSetIfChanged(ref refreshAndExportLED, value);
        }

        /// <summary>
        /// Interval in whole minutes between automatic exports, 5 by default. Values of 0 or 1 both
        /// give one export per minute, because the countdown is clamped at zero.
        /// </summary>
        public int RefreshAndExportLEDTimer
        {
            get => refreshAndExportLEDTimer;
            set => this.RaiseAndSetIfChanged(ref refreshAndExportLEDTimer, value);
        }

        /// <summary>
        /// Mirrors DashboardSettings.LEDExportLogging as read at construction; it has only a
        /// private setter.
        /// </summary>
        public bool RefreshAndExportEnabled 
        { 
            get => refreshAndExportEnabled; 
            private set => this.RaiseAndSetIfChanged(ref refreshAndExportEnabled, value); 
        }

        #region commands

        public ReactiveCommand<Unit, Unit> ExportLEDView { get; }

        public ReactiveCommand<Unit, Unit> ImportLEDView { get; }

        public ReactiveCommand<Unit, Unit> ImportCSVFile { get; }

        /// <summary>
        /// Opens a file, checks it, applies it to the selected device, and reports the outcome in a
        /// message box.
        /// </summary>
        public ReactiveCommand<Unit, Unit> LoadConfigurationFile { get; }

        /// <summary>
        /// Writes the monitor's current device settings to an XML file chosen by the user.
        /// </summary>
        public ReactiveCommand<Unit, Unit> SaveConfigurationFile { get; }

        #endregion

        /// <summary>
        /// Must run before ApplyConfigurationFromFile on the same file, because it resets and
        /// refills FileSettings, settingsCount and oldSettingsCount, which the apply step reads.
        /// Any load or parse exception becomes a failed result whose message carries the exception
        /// text.
        /// </summary>
        public async Task<CommandLineResult> CheckConfigurationFromFile(string filePath)
        {
            return await UIThreadHelper.RunAsync(() =>
            {
                try
                {
                    XmlDocument document = new XmlDocument();
                    // With no resolver, external resources referenced by the XML, such as DTDs or
                    // external entities, are not fetched while loading.
                    document.XmlResolver = null;

                    document.Load(filePath);
                    // Only direct children of the root element are inspected. Elements nested
                    // deeper are neither counted nor added to FileSettings.
                    XmlNodeList nodeList = document.DocumentElement.ChildNodes;

                    // Make sure the configuration settings are clear first
                    FileSettings.Clear();
                    // Reset together with FileSettings, so the counts from an earlier file cannot
                    // affect the format choice for this one.
                    settingsCount = 0;
                    oldSettingsCount = 0;

                    // A name can count toward both formats at once when the two types share a
                    // property name.
                    foreach (XmlNode node in nodeList)
                    {
                        if (DeviceSettingsProperties.Contains(node.Name))
                        {
                            settingsCount++;
                        }

                        if (OldDeviceSettingsProperties.Contains(node.Name))
                        {
                            oldSettingsCount++;
                        }

                        // Every element name is recorded, matched or not. Unknown names are simply
                        // ignored later by changeSettingsFromFile.
                        FileSettings.Add(node.Name);
                    }

                    // A file with no recognised element fails here, and ApplyConfigurationFromFile
                    // is never reached from the load command.
                    if (oldSettingsCount == 0 && settingsCount == 0)
                    {
                        return new CommandLineResult(false, Translations.CommandLine_NoConfigurationsFoundFile);
                    }

                    // Only a strict majority selects the legacy format. For example, 4 legacy
                    // matches against 3 current ones reports legacy, but a 3-to-3 tie is treated
                    // as the current format.
                    if (oldSettingsCount > settingsCount)
                    {
                        return new CommandLineResult(true, Translations.CommandLine_LoadConfigurationFileLegacySuccessful);
                    }

                    return new CommandLineResult(true, Translations.CommandLine_LoadConfigurationFileSuccessful);
                }
                catch (Exception e)
                {
                    return new CommandLineResult(false, Translations.CommandLine_Exception + " " + e.Message);
                }
            });
        }

        /// <summary>
        /// Reads the file in the format chosen by the last CheckConfigurationFromFile call, copies
        /// the supported values into the shared settings, and applies them to the selected device.
        /// Any exception, from reading or applying, becomes a failed result that carries the
        /// exception message.
        /// </summary>
        public async Task<CommandLineResult> ApplyConfigurationFromFile(string filePath)
        {
            return await UIThreadHelper.RunAsync(async () =>
            {
                try
                {
                    DeviceSettings deviceSettings;

                    // Check which type of configuration should be applied
                    if (oldSettingsCount > settingsCount)
                    {
                        // The legacy type is read and assigned to a DeviceSettings variable, so
                        // from here on both formats go through the same copy code.
                        XmlHelperResult<OldDeviceSettings> data = await XmlHelper.ReadFromFileAsync<OldDeviceSettings>(filePath, true);
                        deviceSettings = data.Data;
                    }
                    else
                    {
                        XmlHelperResult<DeviceSettings> data = await XmlHelper.ReadFromFileAsync<DeviceSettings>(filePath, true);
                        deviceSettings = data.Data;
                    }

                    // Uses the element names from the check step to limit copying to values that
                    // actually appear in the file.
                    changeSettingsFromFile(deviceSettings, settings, FileSettings);

                    // Sends the updated shared settings to the selected device, comparing against
                    // the monitor's current device settings. AutoClose selects the progress dialog
                    // mode for this apply.
                    var applyResult = await applyConfiguration.Run(
                        selection.CurrentDevice, 
                        settings, 
                        monitor?.DeviceSettings,
                        SelbeVioSettingsProgressType.AutoClose);

                    if (applyResult.Successful)
                    {
                        return new CommandLineResult(true, Translations.CommandLine_ApplyingConfigurationFileSuccessful);
                    }
                    
                    // Only the generic failure text is returned; the apply result's own details
                    // are not passed on.
                    return new CommandLineResult(false, Translations.CommandLine_ApplyingConfigurationFileFailed);
                }
                catch (Exception e)
                {
                    return new CommandLineResult(false, Translations.CommandLine_Exception + " " + e.Message);
                }
            });
        }

        #region Private methods

        /// <summary>
        /// Suggests the monitor's export file name in the application directory. Only after the
        /// user confirms a path does it write the device media configuration there, then show a
        /// success or error box.
        /// </summary>
        private async Task ExportLEDViewCommand()
        {
            await UIThreadHelper
                .RunAsync(async () => {
                    // Set settings and show save file dialog
                    var fileName = monitor.ExportLedFileName();
                    var result = await commonDialog.ShowSaveFileDialogAsync(Translations.ExportLEDView, "xml file(.xml)|*.xml",
                        Path.Combine(AppInfo.ApplicationDirectoryPath, fileName));
                    if (result.Success)
                    {
                        // Write the device media configuration from the monitor in XML format to the file that the user chose
                        var config = monitor.ExportDeviceMediaConfiguration(false);
                        // Writes the configuration that was just exported from the monitor. A
                        // failed write is reported through write.ErrorMsg instead of throwing
                        // here.
                        var write = await XmlHelper.WriteToFileAsync(result.FilePath, config);

                        // The message box is not awaited, so the command finishes while the box is
                        // still open.
                        commonDialog.ShowMessageBoxAsync(write.Successful ? Translations.ExportLedSuccess : write.ErrorMsg, WpfMessageBoxButton.OK,
                            write.Successful ? WpfMessageBoxImage.Information : WpfMessageBoxImage.Error).DisposeWith(disposables).Forget();
                    }

                }).DisposeWith(disposables);
        }

        /// <summary>
        /// Loads a DeviceMediaConfiguration XML file and opens it read-only in a LedDataViewModel
        /// window. A read or conversion failure, or a file with no cameras, shows the
        /// ImportLedFailed message.
        /// </summary>
        private async Task ImportLEDViewCommand()
        {

            await UIThreadHelper.RunAsync(async () =>
            {
                // Show open file dialog
                var result = await commonDialog.ShowOpenFileDialogAsync(Translations.ImportLEDView, "xml file(.xml)|*.xml",
                    AppInfo.ApplicationDirectoryPath);
                // A cancelled dialog does nothing and shows no message.
                if (result.Success)
                {
                    try
                    {
                        var newDevice = await XmlHelper.ReadFromFileAsync<DeviceMediaConfiguration>(result.FilePath, true);

                        // Converts the file data into the reactive model that the LED view
                        // displays.
                        var device = ReactiveDeviceConfiguration.DeviceMediaConfigurationToReactiveDeviceConfiguration(newDevice.Data);

                        // A file that parses but has no cameras is handled like a failed read.
                        if (device.CameraList.Count == 0)
                        {
                            //empty file so throw error.
                            commonDialog.ShowMessageBoxAsync(Translations.ImportLedFailed,
                                    WpfMessageBoxButton.OK, WpfMessageBoxImage.Error)
                                .DisposeWith(disposables).Forget();
                            return;
                        }

                        // Remove the Active state from the cameras
                        for (int i = 0; i < device.CameraList.Count; i++)
                        {
                            // Only the first camera found in the Active state is changed to
                            // Selected; the loop stops there, so any later Active cameras keep
                            // their state.
                            if (device.CameraList[i].SensorState ==
                                SelbeVio.Dashboard.Core.Models.CameraState.Active)
                            {
                                device.CameraList[i].SensorState =
                                    SelbeVio.Dashboard.Core.Models.CameraState.Selected;
                                break;
                            }
                        }

                        // Both sensor bar collections are marked as matching the master version,
                        // for every bar in each collection.
                        foreach (var sensorBar in device.SensorBarList)
                        {
                            sensorBar.VersionMatchesMaster = true;
                        }

                        foreach (var sensorBar in device.SensorBars)
                        {
                            sensorBar.VersionMatchesMaster = true;
                        }

                        // The window title name is the text after the last backslash; a path
                        // without backslashes is used whole.
                        var arr = result.FilePath.Split('\\');
                        var fileName = arr[arr.Length - 1];

                        // Uses the LED refresh time stored in the file itself, not the one from
                        // the connected device.
                        var inspectDataVM =
                            new LedDataViewModel(device, newDevice.Data.LedRefreshTime, fileName, null);

                        // The host window is awaited, so the command stays running until the
                        // window is closed.
                        await Locator.Current.GetService<IHostWindowService>().ShowAsync(new HostWindowSettings()
                        {
                            ShowTitleBar = false,
                            MinWidth = 1000,
                            MinHeight = 600,
                            Width = 1000,
                            Height = 600,
                        }, inspectDataVM).DisposeWith(disposables);
                    }
                    catch
                    {
                        commonDialog.ShowMessageBoxAsync(Translations.ImportLedFailed,
                                WpfMessageBoxButton.OK, WpfMessageBoxImage.Error)
                            .DisposeWith(disposables).Forget();
                    }
                }
            }).DisposeWith(disposables);
        }

        /// <summary>
        /// Opens the XML converter in a fixed 640x320 window with no minimize or maximize buttons,
        /// and awaits its closing.
        /// </summary>
        private async Task ImportCSVFileCommand()
        {
            await UIThreadHelper
                .RunAsync(async () => {

                    var viewModel = new XMLConverterViewModel();

                    await Locator.Current.GetService<IHostWindowService>().ShowAsync(new HostWindowSettings()
                    {
                        ShowTitleBar = false,
                        MinWidth = 640,
                        MinHeight = 320,
                        MaxWidth = 640,
                        MaxHeight = 320,
                        Width = 640,
                        Height = 320,
                        ShowMaxRestoreButton = false,
                        ShowMinButton = false
                    }, viewModel).DisposeWith(disposables);
                }).DisposeWith(disposables);
        }

        /// <summary>
        /// Any exception from the check or apply steps is caught, so the user always sees a success
        /// or failure message box and the command never faults.
        /// </summary>
        private async Task LoadConfigurationFileCommand()
        {
            await UIThreadHelper.RunAsync(async () =>
            {
                var result = await commonDialog.ShowOpenFileDialogAsync(Translations.LoadConfigurationFile, "xml file(.xml)|*.xml",
                        AppInfo.ApplicationDirectoryPath);
                if(result.Success)
                {
                    try
                    {
                        // Refills FileSettings and the format counts that
                        // ApplyConfigurationFromFile depends on.
                        var checkConfigurationResult = await CheckConfigurationFromFile(result.FilePath);

                        CommandLineResult applyConfigurationResult;

                        if (checkConfigurationResult.Successful)
                        {
                            applyConfigurationResult = await ApplyConfigurationFromFile(result.FilePath);
                        }
                        else
                        {
                            // A failed check skips the apply step entirely. Its message is stored,
                            // but the box below shows only the generic failure text.
                            applyConfigurationResult = new CommandLineResult(false, checkConfigurationResult.Message);
                        }

                        if (applyConfigurationResult.Successful)
                        {
                            commonDialog.ShowMessageBoxAsync(Translations.LoadConfigurationFileSuccess,
                                    WpfMessageBoxButton.OK, WpfMessageBoxImage.Information)
                                .DisposeWith(disposables).Forget();
                        }
                        else
                        {
                            commonDialog.ShowMessageBoxAsync(Translations.LoadConfigurationFileFailed,
                                    WpfMessageBoxButton.OK, WpfMessageBoxImage.Error)
                                .DisposeWith(disposables).Forget();
                        }
                    }
                    catch
                    {
                        commonDialog.ShowMessageBoxAsync(Translations.LoadConfigurationFileFailed,
                                WpfMessageBoxButton.OK, WpfMessageBoxImage.Error)
                            .DisposeWith(disposables).Forget();
                    }
                }
            }).DisposeWith(disposables);
        }

        /// <summary>
        /// Copies values from the parsed file into the dashboard settings in two passes. The first
        /// pass copies by name through reflection. The second maps file element names that differ
        /// from the dashboard property names, for example TouchRejectMaxArea onto
        /// TouchRejectMaximumArea. A value is only copied when its element appears in fileSettings,
        /// so values missing from the file keep their current dashboard setting.
        /// </summary>
        private void changeSettingsFromFile(DeviceSettings settings, SelbeVioSettings currentSettings, List<string> fileSettings)
        {
            // Assign settings from file to similar settings in the settings that are currently used by the dashboard
            foreach (var file_setting in fileSettings)
            {
                // GetType returns the runtime type, so for a legacy file the OldDeviceSettings
                // properties are found here.
                PropertyInfo propInfo = settings.GetType().GetProperty(file_setting);
                // Both lookups use the same name, so the reflection pass copies only names that
                // exist on the file type and on SelbeVioSettings.
                PropertyInfo currentSetting = currentSettings.GetType().GetProperty(file_setting);

                // Determine if the current setting is supported
                PropertyInfo supportsPropInfo = config.Supports.GetType().GetProperty(file_setting);
                // A name with no matching property on config.Supports counts as unsupported and is
                // skipped by the reflection pass.
                bool supported = supportsPropInfo != null ? (bool)supportsPropInfo.GetValue(config.Supports, null) : false;

                // If the two settings have the same name
                if (propInfo != null && currentSetting != null && supported)
                {
                    // Same name but a different property type is skipped, because SetValue would
                    // throw on the mismatch.
                    if (propInfo.PropertyType != currentSetting.PropertyType)
                        continue;


                    // Assign the setting's value from the lowend settings (DeviceSettings) to the addon settings (ConfigurationSettings)
                    currentSetting.SetValue(currentSettings, propInfo.GetValue(settings, null));
                }
            }

            // Touch Filter Tool
            if (fileSettings.Contains("TouchRejectMaxArea") && config.Supports.TouchRejectMaximumArea)
                currentSettings.TouchRejectMaximumArea = settings.TouchRejectMaximumArea;

            // Lines in this pass follow one pattern: the file element name is on the left and the
            // Supports flag for the dashboard property on the right.
            if (fileSettings.Contains("TouchRejectMinArea") && config.Supports.TouchRejectMinimumArea)
                currentSettings.TouchRejectMinimumArea = settings.TouchRejectMinimumArea;

            // Screen mask
            if (fileSettings.Contains("ScreenMask") || fileSettings.Contains("TopMask") || fileSettings.Contains("LeftMask") || fileSettings.Contains("RightMask") || fileSettings.Contains("BottomMask"))
            {
                // Either the single ScreenMask element or any of the four separate edge elements
                // causes the whole mask to be converted from the file's settings.
                if (config.Supports.ScreenMaskData && settings.ScreenMask != null && !ReferenceEquals(currentSettings.ScreenMask, settings.ScreenMask.ConvertToReactiveScreenMask()))
                {
                    currentSettings.ScreenMask = settings.ScreenMask.ConvertToReactiveScreenMask();
                } 
            }

            // Region 1
            if (fileSettings.Contains("RegionEnabled1") && config.Supports.Region1)
                currentSettings.Region1Enable = settings.Region1Enable;

            // Region 2
            if (fileSettings.Contains("RegionEnabled2") && config.Supports.Region2)
                currentSettings.Region2Enable = settings.Region2Enable;

            // Region 3
            if (fileSettings.Contains("RegionEnabled3") && config.Supports.Region3)
                currentSettings.Region3Enable = settings.Region3Enable;

            // Region 4
            if (fileSettings.Contains("RegionEnabled4") && config.Supports.Region4)
                currentSettings.Region4Enable = settings.Region4Enable;

            //Region Masks
            if (fileSettings.Contains("Region1Mask") || (fileSettings.Contains("RegionMaskTop1") || fileSettings.Contains("RegionMaskLeft1") || fileSettings.Contains("RegionMaskBottom1") || fileSettings.Contains("RegionMaskRight1"))
                && config.Supports.Region1)
            {
                // The file's Region1Mask element, or any of its four separate edge elements, leads
                // to converting the whole mask into the dashboard's reactive form.
                if (settings.Region1Mask != null && !ReferenceEquals(currentSettings.Region1Mask, settings.Region1Mask.ConvertToReactiveScreenMask()))
                {
                    currentSettings.Region1Mask = settings.Region1Mask.ConvertToReactiveScreenMask();
                }
            }

            if (fileSettings.Contains("Region2Mask") || (fileSettings.Contains("RegionMaskTop2") || fileSettings.Contains("RegionMaskLeft2") || fileSettings.Contains("RegionMaskBottom2") || fileSettings.Contains("RegionMaskRight2"))
                && config.Supports.Region2)
            {
                // Same handling as region 1, for the second region mask.
                if (settings.Region2Mask != null && !ReferenceEquals(currentSettings.Region2Mask, settings.Region2Mask.ConvertToReactiveScreenMask()))
                {
                    currentSettings.Region2Mask = settings.Region2Mask.ConvertToReactiveScreenMask();
                }
            }

            if (fileSettings.Contains("Region3Mask") || (fileSettings.Contains("RegionMaskTop3") || fileSettings.Contains("RegionMaskLeft3") || fileSettings.Contains("RegionMaskBottom3") || fileSettings.Contains("RegionMaskRight3"))
                && config.Supports.Region3)
            {
                // Same handling as region 1, for the third region mask.
                if (settings.Region3Mask != null && !ReferenceEquals(currentSettings.Region3Mask, settings.Region3Mask.ConvertToReactiveScreenMask()))
                {
                    currentSettings.Region3Mask = settings.Region3Mask.ConvertToReactiveScreenMask();
                }
            }

            if (fileSettings.Contains("Region4Mask") || (fileSettings.Contains("RegionMaskTop4") || fileSettings.Contains("RegionMaskLeft4") || fileSettings.Contains("RegionMaskBottom4") || fileSettings.Contains("RegionMaskRight4"))
                && config.Supports.Region4)
            {
                // Same handling as region 1, for the fourth region mask.
                if (settings.Region4Mask != null && !ReferenceEquals(currentSettings.Region4Mask, settings.Region4Mask.ConvertToReactiveScreenMask()))
                {
                    currentSettings.Region4Mask = settings.Region4Mask.ConvertToReactiveScreenMask();
                }
            }


            // Idle Mode
            if (fileSettings.Contains("IdleModeFrameTime") && config.Supports.IdleModeFrameTime)
                currentSettings.IdleModeFrameTime = settings.IdleModeFrameTime;

            // Either element name is accepted, so the legacy and current spellings both set
            // IdleModeLedBrightness.
            if (fileSettings.Contains("IdleModeBrightness") || fileSettings.Contains("IdleModeLedBrightness"))
            {
                if (config.Supports.IdleModeLedBrightness)
                {
                    currentSettings.IdleModeLedBrightness = settings.IdleModeLedBrightness;
                } 
            }

            // Accepts both the IdleModeIdleTime and the IdleModeTimeUntilIdle spelling.
            if (fileSettings.Contains("IdleModeIdleTime") || fileSettings.Contains("IdleModeTimeUntilIdle"))
            {
                if (config.Supports.IdleModeTimeUntilIdle)
                {
                    currentSettings.IdleModeTimeUntilIdle = settings.IdleModeTimeUntilIdle;
                }
            }

            // Active Mode
            if (fileSettings.Contains("ActiveModeFrameTime") && config.Supports.ActiveModeFrameTime)
                currentSettings.ActiveModeFrameTime = settings.ActiveModeFrameTime;

            // Accepts both spellings for the active-mode LED brightness.
            if (fileSettings.Contains("ActiveModeBrightness") || fileSettings.Contains("ActiveModeLedBrightness"))
            {
                if (config.Supports.ActiveModeLedBrightness)
                {
                    currentSettings.ActiveModeLedBrightness = settings.ActiveModeLedBrightness;
                }
            }

            // Host Interface Mode
            if (fileSettings.Contains("TouchWindowsEnableData") && config.Supports.WindowsTouchDataEnable)
                currentSettings.WindowsTouchDataEnable = settings.WindowsTouchDataEnable;

            // Each host interface has separate data and pipe enable flags, and each is copied only
            // when its own element is present and supported.
            if (fileSettings.Contains("TouchWindowsEnablePipe") && config.Supports.WindowsTouchPipeEnable)
                currentSettings.WindowsTouchPipeEnable = settings.WindowsTouchPipeEnable;

            // The Telrero-named file elements map onto the SelbeVio touch properties.
            if (fileSettings.Contains("TouchTelreroEnableData") && config.Supports.SelbeVioTouchDataEnable)
                currentSettings.SelbeVioTouchDataEnable = settings.SelbeVioTouchDataEnable;

            if (fileSettings.Contains("TouchTelreroEnablePipe") && config.Supports.SelbeVioTouchPipeEnable)
                currentSettings.SelbeVioTouchPipeEnable = settings.SelbeVioTouchPipeEnable;

            if (fileSettings.Contains("MouseEnableData") && config.Supports.MouseDataEnable)
                currentSettings.MouseDataEnable = settings.MouseDataEnable;

            if (fileSettings.Contains("MouseEnablePipe") && config.Supports.MousePipeEnable)
                currentSettings.MousePipeEnable = settings.MousePipeEnable;

            // Mouse Move Track Mode Enable
            if (fileSettings.Contains("MouseMoveTrackMode") && config.Supports.MouseMoveTrackModeEnable)
                currentSettings.MouseMoveTrackModeEnable = settings.MouseMoveTrackModeEnable;

            // The file element SelectedTouchTransformMode maps onto TransformMode.
            if (fileSettings.Contains("SelectedTouchTransformMode") && config.Supports.TransformMode)
                currentSettings.TransformMode = settings.TransformMode;

            // CoordinateMapping
            if (fileSettings.Contains("TouchMacTransformEnable") && config.Supports.MacTransformEnable)
                currentSettings.MacTransformEnable = settings.MacTransformEnable;

            // Coordinate Transformation
            if (fileSettings.Contains("Transform") || fileSettings.Contains("TouchTransformM11") || fileSettings.Contains("TouchTransformM12") || fileSettings.Contains("TouchTransformM13")
                || fileSettings.Contains("TouchTransformM21") || fileSettings.Contains("TouchTransformM22") || fileSettings.Contains("TouchTransformM23")
                || fileSettings.Contains("TouchTransformM31") || fileSettings.Contains("TouchTransformM32") || fileSettings.Contains("TouchTransformM33"))
            {
                // The single Transform element or any of the nine TouchTransformM11 to M33
                // elements causes the whole matrix to be converted.
                if (config.Supports.Transform)
                {
                    if (settings.Transform != null && !ReferenceEquals(currentSettings.Transform, settings.Transform.ConvertToReactiveMatrix()))
                    {
                        currentSettings.Transform = settings.Transform.ConvertToReactiveMatrix();
                    } 
                }

            }

            // PositionTransform
            if (fileSettings.Contains("AltTransform") || fileSettings.Contains("TouchPositionGainX") || fileSettings.Contains("TouchPositionGainY") || fileSettings.Contains("TouchPositionOffsetX") || fileSettings.Contains("TouchPositionOffsetY"))
            {
                // The alternate gain and offset transform uses the same Supports.Transform flag as
                // the matrix, not a flag of its own.
                if (config.Supports.Transform)
                {
                    if (settings.AltTransform != null && !ReferenceEquals(currentSettings.AltTransform, settings.AltTransform.ConvertToReactiveAltTransform()))
                    {
                        currentSettings.AltTransform = settings.AltTransform.ConvertToReactiveAltTransform();
                    }
                } 
            }

            // Touch Eraser
            if (fileSettings.Contains("StylusEnabled") && config.Supports.StylusEnable)
                currentSettings.StylusEnable = settings.StylusEnable;

            // Stylus, eraser, shadow and water area limits below each require their own element
            // and Supports flag.
            if (fileSettings.Contains("StylusMaxArea") && config.Supports.StylusMaximumArea)
                currentSettings.StylusMaximumArea = settings.StylusMaximumArea;

            if (fileSettings.Contains("StylusMinArea") && config.Supports.StylusMinimumArea)
                currentSettings.StylusMinimumArea = settings.StylusMinimumArea;

            if (fileSettings.Contains("EraserEnabled") && config.Supports.EraserEnable)
                currentSettings.EraserEnable = settings.EraserEnable;

            if (fileSettings.Contains("EraserMaxArea") && config.Supports.EraserMaximumArea)
                currentSettings.EraserMaximumArea = settings.EraserMaximumArea;

            if (fileSettings.Contains("EraserMinArea") && config.Supports.EraserMinimumArea)
                currentSettings.EraserMinimumArea = settings.EraserMinimumArea;

            // Shadow Active/Idle (No Idle)
            if (fileSettings.Contains("StylusShadowMaxArea") && config.Supports.StylusShadowMaximumArea)
                currentSettings.StylusShadowMaximumArea = settings.StylusShadowMaximumArea;

            if (fileSettings.Contains("StylusShadowMinArea") && config.Supports.StylusShadowMinimumArea)
                currentSettings.StylusShadowMinimumArea = settings.StylusShadowMinimumArea;

            if (fileSettings.Contains("EraserShadowMaxArea") && config.Supports.EraserShadowMaximumArea)
                currentSettings.EraserShadowMaximumArea = settings.EraserShadowMaximumArea;

            if (fileSettings.Contains("EraserShadowMinArea") && config.Supports.EraserShadowMinimumArea)
                currentSettings.EraserShadowMinimumArea = settings.EraserShadowMinimumArea;

            // Water Detection
            if (fileSettings.Contains("WaterShadowMaxArea") && config.Supports.WaterShadowMaximumArea)
                currentSettings.WaterShadowMaximumArea = settings.WaterShadowMaximumArea;

            if (fileSettings.Contains("WaterShadowMinArea") && config.Supports.WaterShadowMinimumArea)
                currentSettings.WaterShadowMinimumArea = settings.WaterShadowMinimumArea;

            // Auxiliary Port
            if (fileSettings.Contains("PortData") && config.Supports.AuxiliaryPortData)
            {
                // File port 1 becomes the RS232 port and file port 2 the TTL port. A missing port
                // leaves the current dashboard port unchanged.
                if (settings.PortData?.Port1 != null)
                {
                    currentSettings.PortRS232 = settings.PortData.Port1.ConvertToReactiveAuxiliaryPort();
                }
                    
                if (settings.PortData?.Port2 != null) 
                {
                    currentSettings.PortTTL = settings.PortData.Port2.ConvertToReactiveAuxiliaryPort();
                }

                // Copied whenever the PortData element is present and supported, without checking
                // the individual GPIO ports.
                currentSettings.EnableGpio = settings.PortData.GpioEnable;
                
                // Each of the three GPIO ports (Rx, Tx, Sel) is converted separately and only when
                // the file supplies it.
                if (settings.PortData?.GpioRx != null && !ReferenceEquals(currentSettings.GpioRx, settings.PortData.GpioRx.ConvertToReactiveGpioPort()))
                {
                    currentSettings.GpioRx = settings.PortData.GpioRx.ConvertToReactiveGpioPort();
                }
                 
                if (settings.PortData?.GpioTx != null && !ReferenceEquals(currentSettings.GpioTx, settings.PortData.GpioTx.ConvertToReactiveGpioPort()))
                {
                    currentSettings.GpioTx = settings.PortData.GpioTx.ConvertToReactiveGpioPort();
                }

                 if (settings.PortData?.GpioSel != null && !ReferenceEquals(currentSettings.GpioSel, settings.PortData.GpioSel.ConvertToReactiveGpioPort()))
                {
                    currentSettings.GpioSel = settings.PortData.GpioSel.ConvertToReactiveGpioPort();
                }
            }

            // Virtual Button
            if (fileSettings.Contains("VirtualButtonDataList") && config.Supports.VirtualButtonData)
            {
                // Updates existing dashboard buttons in place by index; it never adds or removes
                // buttons.
                for (int j = 0; j < currentSettings.VirtualButtonList.Buttons.Count; j++)
                {
                    // Buttons past the end of the file's list (all of them when it has none) are left untouched.
                    if (settings.VirtualButtonDataList == null || j >= settings.VirtualButtonDataList.Count)
                        break;

                    if (!ReferenceEquals(currentSettings.VirtualButtonList.Buttons[j], settings.VirtualButtonDataList[j].ConvertToReactiveVirtualButton()))
                    {
                        // Process typical virtual button settings
                        currentSettings.VirtualButtonList.Buttons[j].Id = (int)settings.VirtualButtonDataList[j].Id;
                        // Type 0 in the file marks an unused slot: the button is disabled and its
                        // type set to Keyboard, while any other type enables it with that type.
                        currentSettings.VirtualButtonList.Buttons[j].ButtonEnabled = settings.VirtualButtonDataList[j].Type == 0 ? false : true;
                        currentSettings.VirtualButtonList.Buttons[j].Type = settings.VirtualButtonDataList[j].Type == 0 ? VirtualButtonType.Keyboard : settings.VirtualButtonDataList[j].Type;
                        currentSettings.VirtualButtonList.Buttons[j].ButtonMask.Left = settings.VirtualButtonDataList[j].Button.Left;
                        currentSettings.VirtualButtonList.Buttons[j].ButtonMask.Top = settings.VirtualButtonDataList[j].Button.Top;
                        // The file stores the right and bottom edges as positions, but the mask
                        // stores them as distances from the far edge in percent. For example, a
                        // file Right of 80 becomes a mask Right of 20.
                        currentSettings.VirtualButtonList.Buttons[j].ButtonMask.Right = 100 - settings.VirtualButtonDataList[j].Button.Right;
                        currentSettings.VirtualButtonList.Buttons[j].ButtonMask.Bottom = 100 - settings.VirtualButtonDataList[j].Button.Bottom;

                            currentSettings.VirtualButtonList.Buttons[j].ButtonMask.Left = settings.VirtualButtonDataList[j].Button.Left;
                            currentSettings.VirtualButtonList.Buttons[j].ButtonMask.Top = settings.VirtualButtonDataList[j].Button.Top;
                            currentSettings.VirtualButtonList.Buttons[j].ButtonMask.Right = 100 - settings.VirtualButtonDataList[j].Button.Right;
                            currentSettings.VirtualButtonList.Buttons[j].ButtonMask.Bottom = 100 - settings.VirtualButtonDataList[j].Button.Bottom;

                            // Control is copied as is, without conversion.
                            currentSettings.VirtualButtonList.Buttons[j].Control = settings.VirtualButtonDataList[j].Control; // ButtonId in the app
                        
                    }
                }
            }
        }

        /// <summary>
        /// Suggests the file name "&lt;DeviceName&gt;_config" in the application directory. It
        /// writes monitor.DeviceSettings, not the shared SelbeVioSettings this page edits.
        /// </summary>
        private async Task SaveConfigurationFileCommand()
        {
            await UIThreadHelper
                .RunAsync(async () => {

                    var result = await commonDialog.ShowSaveFileDialogAsync(Translations.SaveConfigurationFile,
                        "xml file(.xml)|*.xml", Path.Combine(AppInfo.ApplicationDirectoryPath, monitor.DeviceName + "_config"));
                    
                    if (result.Success)
                    {
                        // A failed write is shown using the helper's error message rather than a
                        // fixed translation.
                        var write = await XmlHelper.WriteToFileAsync(result.FilePath, monitor.DeviceSettings);

                        commonDialog.ShowMessageBoxAsync(write.Successful ? Translations.SaveConfigurationFileSuccess : write.ErrorMsg, WpfMessageBoxButton.OK, write.Successful ? WpfMessageBoxImage.Information : WpfMessageBoxImage.Error).Forget();
                    }                        

                }).DisposeWith(disposables);
        }

        /// <summary>
        /// Asks the device for fresh setup data and waits up to ten seconds for it. It then writes
        /// an LED export to Logs\LEDExportLogs under the application directory, creating the
        /// folders when needed.
        /// </summary>
        private async Task refreshAndLogLEDData()
        {
            // The export below only reflects current LED data if this request completes first.
            await monitor.RequestSetup.Execute();

            // Automatically log data.
            // Wait for updated information. 10s timeout.
            Task myTask = Task.Run(async () =>
            {
                while (!monitor.RequestSetupComplete)
                {
                    await Task.Delay(100);
                }
            });

            // Whichever finishes first wins: the completion poll or the ten-second delay. After a
            // timeout the file is still written with whatever data the monitor holds.
            Task[] arr = new Task[] { myTask, Task.Delay(10000) };

            await Task.WhenAny(arr);

            // Write log file.
            var directoryExists = Directory.Exists(Path.Combine(AppInfo.ApplicationDirectoryPath, "Logs"));
            if (!directoryExists) Directory.CreateDirectory(Path.Combine(AppInfo.ApplicationDirectoryPath, "Logs"));

            var path = Path.Combine(AppInfo.ApplicationDirectoryPath, "Logs");
            // The name is the monitor's export name, a dash, and the local time as
            // yyyyMMdd_HHmmss. Two exports in the same second would get the same name.
            var fileName = monitor.ExportLedFileName()+"-"+ DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xml";
            directoryExists = Directory.Exists(Path.Combine(path, "LEDExportLogs"));
            if (!directoryExists) Directory.CreateDirectory(Path.Combine(path, "LEDExportLogs"));

            // Not awaited, so a write error is not reported to this method's caller.
            XmlHelper.WriteToFileAsync(Path.Combine(path, "LEDExportLogs", fileName), monitor.ExportDeviceMediaConfiguration(false)).Forget();
            
        }

        /// <summary>
        /// Starts a countdown that ticks once a minute and triggers an export when the counter
        /// reaches zero. With the default of 5, the counter starts at 4 and the ticks at minutes 1
        /// to 4 take it to 0. At minute 5, TakeWhile ends the sequence, the export runs, and a new
        /// countdown begins.
        /// </summary>
        private void refreshLEDAndLogTimerStart()
        {
            var time = RefreshAndExportLEDTimer - 1;

            // Clamped so that a setting of 0 (or below) behaves like 1: the first tick at one
            // minute finds the counter at 0 and completes at once.
            if (time < 0) time = 0;

            // Any earlier countdown is disposed first, so only one countdown subscription is ever
            // active.
            refreshLEDAndLogTimerStop();
            refreshLEDAndLogTimer = (uint)time;

            // TakeWhile checks the counter on the interval's own thread before ObserveOn. The
            // decrement and the completion handler run on the main thread scheduler.
            refreshLEDAndLogTimerObs = Observable
            .Interval(TimeSpan.FromMinutes(1))
            .TakeWhile(x => refreshLEDAndLogTimer != 0)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(
                x => {
                    refreshLEDAndLogTimer--;
                },
                () =>
                {
                    // Completion normally happens with the counter at zero. The check keeps the
                    // export from running unless the counter actually ran down.
                    if (refreshLEDAndLogTimer == 0)
                    {
                        refreshAndLogLEDData().Forget();
                        // Restarts only while auto-export is still on. Turning it off disposes the
                        // subscription before completion, so nothing restarts.
                        if (RefreshAndExportLED) refreshLEDAndLogTimerStart();
                    }
                });
        }

        /// <summary>
        /// Safe to call with no timer running; the null-conditional call handles it.
        /// </summary>
        private void refreshLEDAndLogTimerStop()
        {
            refreshLEDAndLogTimerObs?.Dispose();
            refreshLEDAndLogTimerObs = null;
        }

        #endregion

        #region dispose

        /// <summary>
        /// Disposing the collected disposables also disposes the locator-provided HomeViewModel,
        /// ConfigurationViewModel and CommandLineSettings that were added with DisposeWith.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            DeviceSettingsProperties.Clear();
            OldDeviceSettingsProperties.Clear();
            disposables.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region fields
        private ICommonDialogService commonDialog;
        private ISelbeVioService service;
        private ISelbeVioSelection selection;
        private IReactiveDeviceMonitor monitor;
        private ConfigurationViewModel config;

        private SelbeVioSettingsApply applyConfiguration;
        private SelbeVioSettings settings;

        private CommandLineSettings commandOptions;
        private CommandLineService commandLine;
        /// <summary>
        /// Counts of top-level file elements matching current and legacy property names.
        /// CheckConfigurationFromFile sets them and ApplyConfigurationFromFile reads them to pick
        /// the format.
        /// </summary>
        private int settingsCount;
        private int oldSettingsCount;

        /// <summary>
        /// Minutes left in the current auto-export countdown, decremented on each one-minute tick.
        /// </summary>
        private uint refreshLEDAndLogTimer;
        /// <summary>
        /// Subscription of the running countdown, or null when none is running.
        /// </summary>
        private IDisposable refreshLEDAndLogTimerObs;

        private List<string> deviceSettingsProperties = new List<string>();
        private List<string> oldDeviceSettingsProperties = new List<string>();
        private List<string> fileSettings = new List<string>();

        private bool deviceConnected;

        private bool refreshAndExportLED;

        /// <summary>
        /// Auto-export interval in minutes, used by refreshLEDAndLogTimerStart.
        /// </summary>
        private int refreshAndExportLEDTimer = 5;

        private bool refreshAndExportEnabled;

        /// <summary>
        /// Owns the commands, dialog subscriptions and locator objects registered with DisposeWith;
        /// released in Dispose.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        #endregion
    }
}
