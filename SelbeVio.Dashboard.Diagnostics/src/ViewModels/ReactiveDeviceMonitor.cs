/*
 * Presents the currently selected touch device to the dashboard's diagnostics views as one
 * observable view model. The selection service drives it: a change of device info refreshes the
 * identity properties, and a change of device tears down the previous device's subscriptions,
 * loads that device's media configuration and settings, and subscribes to its report streams.
 * Setup, revision, size and camera reports fill in the sensor-bar model, and four flags track
 * which of these reports have arrived. Angle, LED delta, shape, touch frame and BIT streams are
 * re-published through subjects owned by this object, so consumers keep one subscription across
 * device changes. Subscriptions that outlive a device are held in viewModelDisposables and
 * per-device ones in deviceDisposables, and both are released on Dispose.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Diagnostics.Models;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Events;
using SelbeVio.Models;
using SelbeVio.Services;
using Splat;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Concurrency;
using System.Collections.Generic;

#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void

namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    /// <summary>
    /// Implements IReactiveDeviceMonitor on top of ReactiveObject, so every settable property
    /// raises change notifications that WhenAnyValue pipelines, both here and in bound views, can
    /// observe.
    /// </summary>
    public class ReactiveDeviceMonitor : ReactiveObject, IReactiveDeviceMonitor
    {
        /// <summary>
        /// Any null service argument is resolved from the Splat locator instead, so callers may
        /// pass null to use the registered service. Subjects and property helpers are created
        /// before any selection subscription is made, because those subscriptions can fire and push
        /// values into them.
        /// </summary>
        public ReactiveDeviceMonitor(ISelbeVioSelection selection, IDeviceDataService dds, IScreenUnitConverter con, bool defaultMediaLoaded)
        {
            selection = selection ?? Locator.Current.GetService<ISelbeVioSelection>();
            dds = dds ?? Locator.Current.GetService<IDeviceDataService>();
            con = con ?? Locator.Current.GetService<IScreenUnitConverter>();
            Converter = con;

            // These subjects are the stable outputs that device streams are forwarded into.
            // Registering them with viewModelDisposables completes their lifetime only when the
            // monitor itself is disposed, not when the device changes.
            selbeVioAngleSubject = new Subject<SelbeVioAngle>().DisposeWith(viewModelDisposables);
            selbeVioLedDeltaSubject = new Subject<SelbeVioLedDelta>().DisposeWith(viewModelDisposables);
            selbeVioTouchFrameSubject = new Subject<SelbeVioTouchFrame>().DisposeWith(viewModelDisposables);
            selbeVioShapeSubject = new Subject<SelbeVioShape>().DisposeWith(viewModelDisposables);
            selbeVioDeviceSubject = new Subject<ISelbeVioDevice>().DisposeWith(viewModelDisposables);

            // Cleared at start so that sensor status reports control OptimizationInProgress until
            // a manual calibration reset takes over.
            manualOptimizationDetected = false;

            bitOpticalRangeDataMonitorSubject = new Subject<BITOpticalRangeData>().DisposeWith(viewModelDisposables);
            bitLEDScoreDataMonitorSubject = new Subject<BITLEDScoreData>().DisposeWith(viewModelDisposables);
            bitSensorScoreDataMonitorSubject = new Subject<BITSensorScoreData>().DisposeWith(viewModelDisposables);
            bitSensorLinearityDataMonitorSubject = new Subject<BITSensorLinearityData>().DisposeWith(viewModelDisposables);
            bitLEDStuckOnDataMonitorSubject = new Subject<BITLEDStuckOnData>().DisposeWith(viewModelDisposables);
            bitSensorNoiseDataMonitorSubject = new Subject<BITSensorNoiseData>().DisposeWith(viewModelDisposables);
            bitExceptionDataMonitorSubject = new Subject<BITExceptionData>().DisposeWith(viewModelDisposables);
            bitCRCDataMonitorSubject = new Subject<BITCRCData>().DisposeWith(viewModelDisposables);
            cbitSummaryMonitorSubject = new Subject<CBITSummaryReport>().DisposeWith(viewModelDisposables);
            pbitSummaryMonitorSubject = new Subject<PBITSummaryReport>().DisposeWith(viewModelDisposables);
            ibitSummaryMonitorSubject = new Subject<IBITSummaryReport>().DisposeWith(viewModelDisposables);

            // Stamps the setup time once at construction, so LastRequestSetupTime holds a value
            // before any setup request has been made.
            DefaultMediaFolderSuccessfullyLoaded = defaultMediaLoaded;
            UpdateLastRequestSetupTime();

            // Mirrors the converter's screen dimensions into read-only properties, marshalled onto
            // the UI thread so that bindings update on the thread that owns them.
            _screenWidthMM = Converter.WhenAnyValue(x => x.ScreenWidthMM).ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ScreenWidthMM).DisposeWith(viewModelDisposables);
            _screenWidthPX = Converter.WhenAnyValue(x => x.ScreenWidthPixels).ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ScreenWidthPX).DisposeWith(viewModelDisposables);
            _screenHeightMM = Converter.WhenAnyValue(x => x.ScreenHeightMM).ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ScreenHeightMM).DisposeWith(viewModelDisposables);
            _screenHeightPX = Converter.WhenAnyValue(x => x.ScreenHeightPixels).ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.ScreenHeightPX).DisposeWith(viewModelDisposables);

            // Derives the pixel size from the millimetre size through the converter's observable
            // scaling, so the pixel values update whenever DeviceWidthMM or DeviceHeightMM is set.
            _deviceHeightPX = Converter.ScaleHeightUnitToPixelsObservable(this.WhenAnyValue(x => x.DeviceHeightMM), ScreenUnit.Millimeter).ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.DeviceHeightPX).DisposeWith(viewModelDisposables);
            _deviceWidthPX = Converter.ScaleWidthUnitToPixelsObservable(this.WhenAnyValue(x => x.DeviceWidthMM), ScreenUnit.Millimeter).ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.DeviceWidthPX).DisposeWith(viewModelDisposables);

            // wait until all reports have been received
            _requestSetupComplete = this.WhenAnyValue(x => x.HasDeviceConfigurationReport, x => x.HasRevisionNumberReport, x => x.HasPhysicalSizeReport, x => x.HasCameraSetupReport,
                    (config, revision, size, camera) => config && revision && size && camera)
                    .ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.RequestSetupComplete, initialValue: false).DisposeWith(viewModelDisposables);

            // Gates ToggleDebugLED: the command can run only while the selected device reports
            // DeviceMode.Normal, which ConvertToDeviceType maps to DeviceType.Hid.
            IObservable<bool> validHidReady = this.WhenAnyValue(x => x.DeviceType, type => type == DeviceType.Hid).ObserveOn(RxApp.MainThreadScheduler);

            // CombineLatest emits nothing until every source has produced a value.
            // DeviceObservable is a plain subject, so RequestSetup and ResetCalibration stay
            // disabled until ProcessCurrentDeviceChanged has published a device at least once. The
            // fifth value is selection.LockSelection, so a locked selection also disables both commands.
            IsDeviceReadyObservable = DeviceObservable.CombineLatest(
                this.WhenAnyValue(o => o.OptimizationInProgress),
                this.WhenAnyValue(config => config.ConfigurationInProgress),
                this.WhenAnyValue(power => power.CurrentPowerModeActiveOrIdle),
                selection.WhenAnyValue(l => l.LockSelection),
                (device, optimizing, configuring, powerActive, upgrading) => device != null && !optimizing && !configuring && powerActive && !upgrading).ObserveOn(RxApp.MainThreadScheduler);

            // All three commands run on the main-thread scheduler. RequestSetup and
            // ResetCalibration share the readiness gate, so either becomes disabled as soon as
            // optimization, configuration, a non-active power mode or a locked selection is
            // reported.
            RequestSetup = ReactiveCommand.CreateFromTask(async () => await ProcessRequestSetup(), IsDeviceReadyObservable, RxApp.MainThreadScheduler).DisposeWith(viewModelDisposables);
            ResetCalibration = ReactiveCommand.CreateFromTask(async () => await ProcessResetCalibration(), IsDeviceReadyObservable, RxApp.MainThreadScheduler).DisposeWith(viewModelDisposables);
            // The lambda reads DebugLed each time the command runs, so the value sent is whatever
            // DebugLed holds at that moment, not its value at construction.
            ToggleDebugLED = ReactiveCommand.CreateFromTask(async () => await ProcessToggleDebugLED(DebugLed), validHidReady, RxApp.MainThreadScheduler).DisposeWith(viewModelDisposables);

            // Info changes update the name, versions, serial number and device type shown for the
            // selection. ProcessCurrentInfoChanged ignores them while the selection is locked.
            selection.CurrentInfoObservable.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(info => ProcessCurrentInfoChanged(selection, info)).DisposeWith(viewModelDisposables);
            // An async void subscriber: Rx does not wait for the returned task, so a second device
            // change can begin while the first is still awaiting its configuration load.
            // ProcessCurrentDeviceChanged uses deviceChangeCount to discard the older one.
            selection.CurrentDeviceObservable.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async device => await ProcessCurrentDeviceChanged(dds, device, selection)).DisposeWith(viewModelDisposables);
            // Copies the lock state into a property of this object so views can bind to it,
            // separate from its use in the readiness gate.
            selection.WhenAnyValue(l => l.LockSelection).Subscribe(l => SelectionLocked = l).DisposeWith(viewModelDisposables);

            // Tracks the connection type of the current device, and sets null when no device is
            // selected so that views can tell "no device" apart from any concrete connection type.
            selection.WhenAnyValue(c => c.CurrentDevice).Subscribe(c =>
            {
                if (c != null)
                    DeviceConnectionType = c.ConnectionType;
                else
                    DeviceConnectionType = null;

            }).DisposeWith(viewModelDisposables);
        }

        /// <summary>
        /// Set only in the constructor. Every millimetre-to-pixel conversion in this class goes
        /// through it.
        /// </summary>
        public IScreenUnitConverter Converter { get; private set; }

        /// <summary>
        /// The device that ProcessCurrentDeviceChanged last received, which may be null. The
        /// command handlers read it at call time, so they act on whichever device is current when
        /// they run.
        /// </summary>
        public ISelbeVioDevice Device
        {
            get { return device; }
            private set { this.RaiseAndSetIfChanged(ref device, value); }
        }

        public DeviceType DeviceType
        {
            get { return deviceType; }
            private set { this.RaiseAndSetIfChanged(ref deviceType, value); }
        }
        public string DeviceName
        {
            get { return deviceName; }
            private set { this.RaiseAndSetIfChanged(ref deviceName, value); }
        }
        public SelbeVioVersion DeviceVersion
        {
            get { return deviceVersion; }
            private set { this.RaiseAndSetIfChanged(ref deviceVersion, value); }
        }
        public SelbeVioVersion DfuVersion
        {
            get { return dfuVersion; }
            private set { this.RaiseAndSetIfChanged(ref dfuVersion, value); }
        }
        public string SerialNumber
        {
            get { return serialNumber; }
            private set { this.RaiseAndSetIfChanged(ref serialNumber, value); }
        }
        public bool IsDefaultSerialNumber
        {
            get { return isDefaultSerialNumber; }
            private set { this.RaiseAndSetIfChanged(ref isDefaultSerialNumber, value); }
        }

        /// <summary>
        /// Read-only values backed by the converter pipelines set up in the constructor. They read
        /// 0 until the converter first emits.
        /// </summary>
        public double ScreenWidthPX => _screenWidthPX.Value;
        public double ScreenHeightPX => _screenHeightPX.Value;
        public double ScreenWidthMM => _screenWidthMM.Value;
        public double ScreenHeightMM => _screenHeightMM.Value;

        /// <summary>
        /// Filled from the media configuration when a device is selected or setup is requested, and
        /// then overwritten by the device's physical size report. Setting either value also feeds
        /// the pixel pipelines and HasPhysicalSizeReport.
        /// </summary>
        public double DeviceWidthMM
        {
            get { return deviceWidthMM; }
            private set { this.RaiseAndSetIfChanged(ref deviceWidthMM, value); }
        }
        public double DeviceHeightMM
        {
            get { return deviceHeightMM; }
            private set { this.RaiseAndSetIfChanged(ref deviceHeightMM, value); }
        }

        public double DeviceWidthPX => _deviceWidthPX.Value;
        public double DeviceHeightPX => _deviceHeightPX.Value;

        /// <summary>
        /// Built from the first non-null configuration report after each device change, and set
        /// back to null at the start of every device change. Its disposal is tied to
        /// deviceDisposables, so the next device change disposes it.
        /// </summary>
        public ReactiveDeviceConfiguration DeviceConfiguration
        {
            get { return deviceConfiguration; }
            private set { this.RaiseAndSetIfChanged(ref deviceConfiguration, value); }
        }
        public DeviceSettings DeviceSettings
        {
            get { return deviceSettings; }
            private set { this.RaiseAndSetIfChanged(ref deviceSettings, value); }
        }
        public DeviceMediaConfiguration MediaConfiguration
        {
            get { return mediaConfiguration; }
            private set { this.RaiseAndSetIfChanged(ref mediaConfiguration, value); }
        }
        /// <summary>
        /// Reading any of these three properties triggers the lazy load from the device data
        /// service on first access for the current device. They return null when no device is
        /// loaded or when the load failed, and the failure is logged only on that first access.
        /// </summary>
        public DeviceSettings MediaSettings => mediaSettings?.Value;
        public DrawTestSettings DrawTestSettings => drawTestSettings?.Value;
        public TapTestSettings TapTestSettings => tapTestSettings?.Value;

        /// <summary>
        /// The four Has…Report flags are cleared on every device change and every setup request,
        /// then set again as the matching report arrives. Together they drive RequestSetupComplete.
        /// </summary>
        public bool HasDeviceConfigurationReport
        {
            get { return hasDeviceConfigurationReport; }
            private set { this.RaiseAndSetIfChanged(ref hasDeviceConfigurationReport, value); }
        }
        public bool HasRevisionNumberReport
        {
            get { return hasRevisionNumberReport; }
            private set { this.RaiseAndSetIfChanged(ref hasRevisionNumberReport, value); }
        }
        public bool HasPhysicalSizeReport
        {
            get { return hasPhysicalSizeReport; }
            private set { this.RaiseAndSetIfChanged(ref hasPhysicalSizeReport, value); }
        }
        public bool HasCameraSetupReport
        {
            get { return hasCameraSetupReport; }
            private set { this.RaiseAndSetIfChanged(ref hasCameraSetupReport, value); }
        }

        public DebugLedData DebugLed
        {
            get { return debugLed; }
            set { this.RaiseAndSetIfChanged(ref debugLed, value); }
        }

        /// <summary>
        /// True only while all four Has…Report flags are true. For example, after configuration,
        /// revision and size reports have arrived but the camera setup report is still pending, it
        /// reads false.
        /// </summary>
        public bool RequestSetupComplete => _requestSetupComplete.Value;

        /// <summary>
        /// While a device is loaded, a per-device subscription pushes this flag to the device's
        /// LogOn and derives LogState from it, together with LogPostInProcess.
        /// </summary>
        public bool LogOn
        {
            get { return logOn; }
            set { this.RaiseAndSetIfChanged(ref logOn, value); }
        }
        /// <summary>
        /// Set automatically from the sensor positions report, and passed to
        /// ReactiveDeviceConfiguration as an observable so the sensor-bar model can follow changes.
        /// </summary>
        public StrobeOrientation StrobeDirection
        {
            get { return strobeDirection; }
            set { this.RaiseAndSetIfChanged(ref strobeDirection, value); }
        }

        public string LastRequestSetupTime
        {
            get { return lastRequestSetupTime; }
            private set { this.RaiseAndSetIfChanged(ref lastRequestSetupTime, value); }
        }

        /// <summary>
        /// Either written directly by ProcessResetCalibration or derived from sensor bar statuses,
        /// depending on manualOptimizationDetected. While it is true, the readiness gate disables
        /// RequestSetup and ResetCalibration.
        /// </summary>
        public bool OptimizationInProgress
        {
            get { return optimizationInProgress; }
            private set { this.RaiseAndSetIfChanged(ref optimizationInProgress, value); }
        }

        public bool SelectionLocked
        {
            get { return selectionLocked; }
            private set { this.RaiseAndSetIfChanged(ref selectionLocked, value); }
        }

        public ConnectionType? DeviceConnectionType
        {
            get { return deviceConnectionType; }
            private set { this.RaiseAndSetIfChanged(ref deviceConnectionType, value); }
        }

        /// <summary>
        /// Moves between On, Processing and Off for a loaded device, and becomes Unavailable when
        /// there is no device or the selection is locked during a device change.
        /// </summary>
        public LogDataState LogState
        {
            get { return logState; }
            private set { this.RaiseAndSetIfChanged(ref logState, value); }
        }

        public bool LogPostInProcess
        {
            get { return logPostInProcess; }
            set { this.RaiseAndSetIfChanged(ref logPostInProcess, value); }
        }

        /// <summary>
        /// A plain auto-property with no change notification. It holds the value passed to the
        /// constructor.
        /// </summary>
        public bool DefaultMediaFolderSuccessfullyLoaded { get; private set; }

        /// <summary>
        /// Public setters: other components set these flags, and both of them feed the readiness
        /// gate for RequestSetup and ResetCalibration.
        /// </summary>
        public bool ConfigurationInProgress
        {
            get { return configurationInProgress; }
            set { this.RaiseAndSetIfChanged(ref configurationInProgress, value); }
        }

        public bool CurrentPowerModeActiveOrIdle
        {
            get { return currentPowerModeActiveOrIdle; }
            set { this.RaiseAndSetIfChanged(ref currentPowerModeActiveOrIdle, value); }
        }

        /// <summary>
        /// Each command returns the device's acknowledgement, or an InvalidUsage acknowledgement
        /// built locally when no device is selected at execution time.
        /// </summary>
        public ReactiveCommand<Unit, AcknowledgeEvent> ResetCalibration { get; protected set; }
        public ReactiveCommand<Unit, AcknowledgeEvent> ToggleDebugLED { get; protected set; }
        public ReactiveCommand<Unit, AcknowledgeEvent<DeviceConfiguration>> RequestSetup { get; protected set; }

        /// <summary>
        /// Backed by this object's own subjects rather than the device's streams, so a subscriber
        /// attached once keeps receiving data after the selected device changes. Nothing is
        /// replayed, so data published before a subscription is not delivered to it.
        /// </summary>
        public IObservable<SelbeVioAngle> AngleReportObservable => selbeVioAngleSubject;
        public IObservable<SelbeVioLedDelta> LedDeltaReportObservable => selbeVioLedDeltaSubject;
        public IObservable<SelbeVioShape> ShapeReportObservable => selbeVioShapeSubject;
        public IObservable<SelbeVioTouchFrame> TouchFrameReportObservable => selbeVioTouchFrameSubject;
        /// <summary>
        /// Emits on every device change, including null, but only after all per-device setup has
        /// finished. A device change that is superseded while loading emits nothing.
        /// </summary>
        public IObservable<ISelbeVioDevice> DeviceObservable => selbeVioDeviceSubject;
        public IObservable<bool> IsDeviceReadyObservable { get; }

        /// <summary>
        /// Forward built-in-test data only for devices whose Supports.BITData is true. For other
        /// devices these streams stay silent.
        /// </summary>
        public IObservable<BITOpticalRangeData> BITOpticalRangeDataMonitorObservable => bitOpticalRangeDataMonitorSubject;
        public IObservable<BITLEDScoreData> BITLEDScoreDataMonitorObservable => bitLEDScoreDataMonitorSubject;
        public IObservable<BITSensorScoreData> BITSensorScoreDataMonitorObservable => bitSensorScoreDataMonitorSubject;
        public IObservable<BITSensorLinearityData> BITSensorLinearityDataMonitorObservable => bitSensorLinearityDataMonitorSubject;
        public IObservable<BITLEDStuckOnData> BITLEDStuckOnDataMonitorObservable => bitLEDStuckOnDataMonitorSubject;
        public IObservable<BITSensorNoiseData> BITSensorNoiseDataMonitorObservable => bitSensorNoiseDataMonitorSubject;
        public IObservable<BITExceptionData> BITExceptionDataMonitorObservable => bitExceptionDataMonitorSubject;
        public IObservable<BITCRCData> BITCRCDataMonitorObservable => bitCRCDataMonitorSubject;
        public IObservable<CBITSummaryReport> CBITSummaryMonitorObservable => cbitSummaryMonitorSubject;
        public IObservable<PBITSummaryReport> PBITSummaryMonitorObservable => pbitSummaryMonitorSubject;
        public IObservable<IBITSummaryReport> IBITSummaryMonitorObservable => ibitSummaryMonitorSubject;

        /// <summary>
        /// Synchronous and observable wrappers that fix the source unit to millimetres for the
        /// converter.
        /// </summary>
        public double ScaleWidthMmToPx(double value)
        {
            return Converter.ScaleWidthUnitToPixels(value, ScreenUnit.Millimeter);
        }
        public double ScaleHeightMmToPx(double value)
        {
            return Converter.ScaleHeightUnitToPixels(value, ScreenUnit.Millimeter);
        }

        public IObservable<double> ScaleWidthMmToPxObservable(IObservable<double> valueObs)
        {
            return Converter.ScaleWidthUnitToPixelsObservable(valueObs, ScreenUnit.Millimeter);
        }
        public IObservable<double> ScaleHeightMmToPxObservable(IObservable<double> valueObs)
        {
            return Converter.ScaleHeightUnitToPixelsObservable(valueObs, ScreenUnit.Millimeter);
        }

        public void UpdateLastRequestSetupTime()
        {
            // Uses the current culture because no culture is passed, so the "/" and ":" in the
            // pattern become that culture's date and time separators. The result uses a four-digit
            // year and a 24-hour clock.
            LastRequestSetupTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
        }

        // EXPORT LED REPORT HELPERS
        public string ExportLedFileName()
        {
            // By default the file name is just the device name. The serial number is appended only
            // when it passes the character check, is non-empty and is not the default serial.
            string fileName = DeviceName;
            bool deviceSerialNumberIsValid = true;
            // Each character is matched on its own against the character class. One character
            // outside the class rejects the whole serial number. An empty serial skips the loop,
            // but the IsNullOrEmpty check below still rejects it.
            for (int i = 0; i < SerialNumber.Length; i++)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(SerialNumber[i].ToString(), @"[a-zA-Z0-9-_`~!@#$%&()';]+$") == false)
                {
                    deviceSerialNumberIsValid = false;
                    break;
                }
            }
            if (deviceSerialNumberIsValid && !string.IsNullOrEmpty(SerialNumber) && !IsDefaultSerialNumber)
            {
                // Example: DeviceName "Panel" and SerialNumber "AB-12", with a non-default serial,
                // give "Panel_AB-12".
                fileName = DeviceName + "_" + SerialNumber;
            }
            return fileName;
        }

        public DeviceMediaConfiguration ExportDeviceMediaConfiguration(bool exportMediaVisibilityUsage = false)
        {
            // A snapshot list of the sensor bars. Index 0 must exist, because its TotalSensors
            // sets the camera count used for every bar.
            List<SensorBarViewModel> sensorBarsData = DeviceConfiguration.SensorBars.ToList();
            // CornerLeds is whatever is left of TotalLeds after both vertical sides and all bottom
            // bars, split over two corners. For example, TotalLeds 100, TotalLedsVertical 20, and
            // two bottom bars of 25 LEDs each give (100 − 40 − 50) / 2 = 5.
            DeviceMediaConfiguration export = new DeviceMediaConfiguration
            {
                LEDOrientation = DeviceConfiguration.LedBarOrientation,
                CamerasPerSensorBar = sensorBarsData[0].TotalSensors,
                VerticalLeds = DeviceConfiguration.TotalLedsVertical / DeviceConfiguration.Rows,
                HorizontalLeds = DeviceConfiguration.BottomLedBars[0].Count,
                CornerLeds = (DeviceConfiguration.TotalLeds - (DeviceConfiguration.TotalLedsVertical * 2) - (DeviceConfiguration.BottomLedBars[0].Count * DeviceConfiguration.BottomLedBars.Count)) / 2,
                Rows = DeviceConfiguration.Rows,
                Columns = DeviceConfiguration.Columns,
                ScreenWidth = (int)DeviceWidthMM,
                ScreenHeight = (int)DeviceHeightMM,
                HasLimitFile = MediaConfiguration?.HasLimitFile ?? false,
                LedRefreshTime = LastRequestSetupTime,
                Version = DeviceConfiguration.DeviceVersion,
                Type = DeviceConfiguration.DeviceName.GetProductName(),
                SensorBars = new List<SensorBar>()
            };

            // A default serial number is exported as an empty string, so a placeholder serial does
            // not end up in the file.
            if (!IsDefaultSerialNumber)
            {
                export.Serial = SerialNumber;
            }
            else
            {
                export.Serial = string.Empty;
            }

            // Visibility usage is exported only when the caller asks for it and a media
            // configuration is loaded. Otherwise it is None.
            if (!exportMediaVisibilityUsage)
            {
                export.VisibilityUsage = VisibilityUsage.None;
            }
            else
            {
                export.VisibilityUsage = MediaConfiguration?.VisibilityUsage ?? VisibilityUsage.None;
            }

            // add SensorBar data to export config
            for (int i = 0; i < sensorBarsData.Count; i++)
            {
                // Every bar slot is created with bar 0's camera count before the parallel pass, so
                // the parallel body only assigns into existing slots and never grows the lists.
                export.SensorBars.Add(new SensorBar());
                for (int c = 0; c < sensorBarsData[0].TotalSensors; c++)
                {
                    export.SensorBars[i].Cameras.Add(new Camera());
                }
            }

            // add Led data to each SelbeVioCamera as well
            _ = Parallel.For(0, sensorBarsData.Count, (i) =>
            {
                // Slots are addressed by the bar's Id, not by the loop index. Ids must therefore
                // lie in 0..count−1, and distinct Ids keep each parallel iteration writing to its
                // own slot.
                int sensorBarIndex = sensorBarsData[i].Id;
                export.SensorBars[sensorBarIndex].Id = sensorBarsData[i].Id;
                export.SensorBars[sensorBarIndex].Version = new SelbeVioVersion(sensorBarsData[i].Version.ToString());
                export.SensorBars[sensorBarIndex].Status = (byte)sensorBarsData[i].Status;

                for (int c = 0; c < sensorBarsData[i].TotalSensors; c++)
                {
                    // Converts a global camera Id to an index within its bar. With 4 sensors per
                    // bar, camera 9 on bar 2 maps to 9 − 2 × 4 = 1.
                    int camIndex = sensorBarsData[i].Cameras[c].Id - (sensorBarIndex * sensorBarsData[i].TotalSensors);
                    export.SensorBars[sensorBarIndex].Cameras[camIndex].Id = sensorBarsData[i].Cameras[c].Id;
                    export.SensorBars[sensorBarIndex].Cameras[camIndex].Leds = new List<Led>();
                    export.SensorBars[sensorBarIndex].Cameras[camIndex].Leds.AddRange(sensorBarsData[i].Cameras[c].Leds);

                    // LED limits are set only for cameras that are not powered down. The limits
                    // come from the media configuration at the same bar, camera and LED indices
                    // when it has sensor bars; otherwise Min is 0 and Max is the LED's current
                    // value.
                    for (int l = 0; l < sensorBarsData[i].Cameras[c].TotalLeds; l++)
                    {
                        if (sensorBarsData[i].Cameras[c].SensorState != CameraState.PoweredDown)
                        {
                            if (MediaConfiguration != null && MediaConfiguration.SensorBars.Count > 0)
                            {
                                export.SensorBars[sensorBarIndex].Cameras[camIndex].Leds[l].Min = MediaConfiguration.SensorBars[sensorBarIndex].Cameras[camIndex].Leds[l].Min;
                                export.SensorBars[sensorBarIndex].Cameras[camIndex].Leds[l].Max = MediaConfiguration.SensorBars[sensorBarIndex].Cameras[camIndex].Leds[l].Max;
                            }
                            else
                            {
                                export.SensorBars[sensorBarIndex].Cameras[camIndex].Leds[l].Min = 0;
                                export.SensorBars[sensorBarIndex].Cameras[camIndex].Leds[l].Max = export.SensorBars[sensorBarIndex].Cameras[camIndex].Leds[l].Value;
                            }
                        }
                    }

                    // A camera with no LEDs is exported as a null entry instead of an empty
                    // camera.
                    if (export.SensorBars[sensorBarIndex].Cameras[camIndex].Leds.Count == 0)
                    {
                        export.SensorBars[sensorBarIndex].Cameras[camIndex] = null;
                    }
                }
            });
            // Clears only the local snapshot list made by ToList. The device configuration's own
            // SensorBars collection is left untouched.
            sensorBarsData.Clear();
            sensorBarsData = null;
            return export;
        }

        private async Task<AcknowledgeEvent<DeviceConfiguration>> ProcessRequestSetup()
        {
            // Reads Device once into a local, so the null check and the request act on the same
            // device even if the selection changes during the await.
            var device = Device;
            if (device == null) return new AcknowledgeEvent<DeviceConfiguration>(AcknowledgeState.InvalidUsage);

            // update size in pixels
            if (MediaConfiguration != null)
            {
                // The physical size can be marked as reported straight from the media
                // configuration. The other three flags are cleared, so RequestSetupComplete drops
                // to false until fresh reports come back.
                DeviceWidthMM = MediaConfiguration.ScreenWidth;
                DeviceHeightMM = MediaConfiguration.ScreenHeight;
                HasPhysicalSizeReport = DeviceWidthMM > 0 && DeviceHeightMM > 0;
            }
            else
            {
                DeviceWidthMM = 0;
                DeviceHeightMM = 0;
                HasPhysicalSizeReport = false;
            }

            HasDeviceConfigurationReport = false;
            HasRevisionNumberReport = false;
            HasCameraSetupReport = false;
            UpdateLastRequestSetupTime();

            // Sends the setup request. The replies arrive through the per-device report
            // subscriptions, which set the flags again.
            return await device.RequestSetupDataAsync();
        }

        private async Task<AcknowledgeEvent> ProcessResetCalibration()
        {
            // Manually trigger the optimization prgress update at first
            manualOptimizationDetected = true;
            OptimizationInProgress = true;

            ISelbeVioDevice device = Device;
            if (device == null) return new AcknowledgeEvent(AcknowledgeState.InvalidUsage);

            device.ResetLedDataFlag = true;

            AcknowledgeEvent result;
            try
            {
                // The finally block restores both values even when the reset call throws, so that
                // status reports regain control of OptimizationInProgress.
                result = await device.ResetCalibrationAsync();
            }
            finally
            {
                OptimizationInProgress = false;
                manualOptimizationDetected = false;
            }

            return result;
        }

        private async Task<AcknowledgeEvent> ProcessToggleDebugLED(DebugLedData data)
        {
            ISelbeVioDevice device = Device;
            if (device == null) return new AcknowledgeEvent(AcknowledgeState.InvalidUsage);

            return await device.WriteToggleDebugLEDAsync(data);
        }
        private void ProcessCurrentInfoChanged(ISelbeVioSelection selection, SelbeVioDeviceInfo info)
        {
            // don't change if locked
            if (selection.LockSelection) return;

            if (info != null)
            {
                DeviceType = ConvertToDeviceType(info.DeviceMode);
                DeviceName = info.DeviceName;
                // Versions are cloned, so later changes to the info object's version instances do
                // not reach the properties shown here.
                DeviceVersion = info.DeviceVersion.Clone();
                DfuVersion = info.DfuVersion.Clone();
                SerialNumber = info.SerialNumber;
                IsDefaultSerialNumber = info.SerialNumberIsDefault;
            }
            else
            {
                // With no info, every identity property returns to the same values as the field
                // initializers, including the localized "no device" name.
                DeviceType = DeviceType.None;
                DeviceName = LocalizationProviderHelper.GetText("NoSelbeVioDeviceDetected");
                DeviceVersion = new SelbeVioVersion();
                DfuVersion = new SelbeVioVersion();
                SerialNumber = string.Empty;
                IsDefaultSerialNumber = true;
            }
        }
        /// <summary>
        /// Normal mode maps to Hid, and the three DFU transport modes map to Dfu. Any other mode
        /// maps to None.
        /// </summary>
        private static DeviceType ConvertToDeviceType(DeviceMode mode)
        {
            switch (mode)
            {
                case DeviceMode.Normal:
                    return DeviceType.Hid;
                case DeviceMode.DFU_SERIAL:
                case DeviceMode.DFU_BULK:
                case DeviceMode.DFU_USB:
                    return DeviceType.Dfu;
            }
            return DeviceType.None;
        }

        private async Task ProcessCurrentDeviceChanged(IDeviceDataService dds, ISelbeVioDevice device, ISelbeVioSelection selection)
        {
            // Each call takes a new sequence number. After the await, a mismatch with
            // deviceChangeCount shows that a later device change has begun, and this call stops.
            var deviceChange = ++deviceChangeCount;
            // Device is assigned before the old subscriptions are torn down. Clear disposes every
            // per-device subscription and the previous DeviceConfiguration, but keeps the
            // container usable for the new device's subscriptions.
            Device = device;

            // dispose of device-specific subs
            deviceDisposables.Clear();

            DeviceConfiguration = null;

            // All report flags restart at false for every change, including a change to null, so
            // RequestSetupComplete never carries over from another device.
            HasDeviceConfigurationReport = false;
            HasRevisionNumberReport = false;
            HasPhysicalSizeReport = false;
            HasCameraSetupReport = false;

            // A locked selection takes the cleanup branch even when a device is given, so no
            // per-device subscriptions are made while locked.
            if (device != null && !selection.LockSelection)
            {
                // load settings/config

                DeviceSettings = new DeviceSettings();

                var mediaConfigResult = await dds.GetDeviceConfigurationAsync(device.Name, device.Version);
                // A newer device change has taken over while the load was awaited.
                if (deviceChange != deviceChangeCount) return;
                // When the load succeeds, the media configuration's screen size becomes the
                // initial device size. A later physical size report from the device overrides it.
                if (mediaConfigResult.Successful)
                {
                    MediaConfiguration = mediaConfigResult.Data;

                    // update size in pixels
                    if (MediaConfiguration != null)
                    {
                        DeviceWidthMM = MediaConfiguration.ScreenWidth;
                        DeviceHeightMM = MediaConfiguration.ScreenHeight;
                    }
                    else
                    {
                        DeviceWidthMM = 0;
                        DeviceHeightMM = 0;
                    }

                    HasPhysicalSizeReport = DeviceWidthMM > 0 && DeviceHeightMM > 0;
                }
                else
                {
                    // When the load fails, the size is reset to 0. HasPhysicalSizeReport stays
                    // false from the reset above.
                    this.Log().Error($"Could not load device media configuration for {device.Name} v{device.Version} [State={mediaConfigResult.State}]");
                    MediaConfiguration = null;
                    DeviceWidthMM = 0;
                    DeviceHeightMM = 0;
                }

                // Settings are wrapped in Lazy, so they load on first read of the matching
                // property. ExecutionAndPublication lets only one thread run each load. The
                // property change notification makes bindings read the property again, and that
                // read triggers the load.
                mediaSettings = new Lazy<DeviceSettings>(() =>
                {
                    var r = dds.GetDeviceSettings(device.Name, device.Version);
                    if (r.Successful) return r.Data;
                    this.Log().Error($"Could not load device media settings for {device.Name} v{device.Version} [State={r.State}]");
                    return null;
                }, LazyThreadSafetyMode.ExecutionAndPublication);
                this.RaisePropertyChanged(nameof(MediaSettings));

                tapTestSettings = new Lazy<TapTestSettings>(() =>
                {
                    var r = dds.GetTapTestSettings(device.Name, device.Version);
                    if (r.Successful) return r.Data;
                    this.Log().Error($"Could not load tap test settings for {device.Name} v{device.Version} [State={r.State}]");
                    return null;

                }, LazyThreadSafetyMode.ExecutionAndPublication);
                this.RaisePropertyChanged(nameof(TapTestSettings));

                drawTestSettings = new Lazy<DrawTestSettings>(() =>
                {
                    var r = dds.GetDrawTestSettings(device.Name, device.Version);
                    if (r.Successful) return r.Data;
                    this.Log().Error($"Could not load draw test settings for {device.Name} v{device.Version} [State={r.State}]");
                    return null;

                }, LazyThreadSafetyMode.ExecutionAndPublication);
                this.RaisePropertyChanged(nameof(DrawTestSettings));

                // setup subscriptions

                device.SensorPositionsObservable.Subscribe(sensorPos =>
                {
                    // determine sensor strobe order
                    if ((sensorPos != null) && (sensorPos?.Count > 1))
                    {
                        // use x position to determine order
                        if (sensorPos[0].SensorPosition.X >= sensorPos[sensorPos.Count - 1].SensorPosition.X)
                        {
                            StrobeDirection = StrobeOrientation.Clockwise;
                        }
                        else if (sensorPos[0].SensorPosition.X < sensorPos[sensorPos.Count - 1].SensorPosition.X)
                        {
                            StrobeDirection = StrobeOrientation.CounterClockwise;
                        }
                    }
                }).DisposeWith(deviceDisposables);

                // The first non-null configuration creates the reactive model with the media
                // configuration loaded above. Later reports update that model in place, so
                // existing bindings to DeviceConfiguration stay valid.
                device.DeviceConfigurationObservable.Subscribe(config =>
                {
                    if (config != null)
                    {
                        if (this.DeviceConfiguration == null)
                        {
                            DeviceConfiguration = new ReactiveDeviceConfiguration(config, MediaConfiguration, device.Name, device.Version,
                                             this.WhenAnyValue(dvm => dvm.StrobeDirection)).DisposeWith(deviceDisposables);
                        }
                        else
                        {
                            DeviceConfiguration.UpdateReactiveDeviceConfig();
                        }
                        HasDeviceConfigurationReport = true;
                    }
                }).DisposeWith(deviceDisposables);

                // Revision numbers are matched to bars by Id, and a missing version number becomes
                // 0. The flag is set only once a configuration model exists, so a revision report
                // that arrives earlier does not count.
                device.RevisionNumberObservable.Subscribe(config =>
                {
                    var sensorBarsData = DeviceConfiguration?.SensorBars;
                    if (sensorBarsData != null)
                    {
                        foreach (var sensor in config.SensorBars)
                        {
                            var selectedSensorBar = sensorBarsData.Where(s => s.Id == sensor.Id).FirstOrDefault();
                            if (selectedSensorBar != null)
                            {
                                selectedSensorBar.Version = new ReactiveVersion(sensor.Version?.Number ?? 0);
                            }
                        }
                        HasRevisionNumberReport = true;
                    }

                }).DisposeWith(deviceDisposables);

                // A size report replaces any size taken from the media configuration. The flag
                // needs both dimensions above 0, so a reported width of 0 keeps it false.
                device.PhysicalSizeObservable.Subscribe(size =>
                {
                    if (size != null)
                    {
                        DeviceHeightMM = size.Height;
                        DeviceWidthMM = size.Width;
                        HasPhysicalSizeReport = DeviceWidthMM > 0 && DeviceHeightMM > 0;
                    }

                }).DisposeWith(deviceDisposables);

                // A bar counts as optimizing when its status lies strictly between Off and
                // Inactive in the SensorBarStatus ordering. Any optimizing bar sets
                // OptimizationInProgress, unless a manual reset currently controls it.
                device.SensorStatusObservable.Subscribe(config =>
                {
                    var sensorBarsData = DeviceConfiguration?.SensorBars;
                    if (sensorBarsData != null)
                    {
                        bool isOptimizing = false;
                        foreach (var sensor in config.SensorBars)
                        {
                            var selectedSensorBar = sensorBarsData.Where(s => s.Id == sensor.Id).FirstOrDefault();
                            if (selectedSensorBar != null)
                            {
                                selectedSensorBar.Status = (SensorBarStatus)sensor.Status;
                            }
                            if (selectedSensorBar != null && selectedSensorBar.Status > SensorBarStatus.Off && selectedSensorBar.Status < SensorBarStatus.Inactive)
                            {
                                isOptimizing = true;
                            }
                        }

                        if (!manualOptimizationDetected)
                        {
                            OptimizationInProgress = isOptimizing;
                        }
                    }
                }).DisposeWith(deviceDisposables);

                // The first report for a camera fills its LEDs. Later reports for a camera that
                // already has LEDs are ignored. The camera flag becomes true once the number of
                // cameras whose LEDs are ready reaches ActiveCameras, for example 8 of 8.
                device.CameraSetupObservable.Subscribe(camera =>
                {
                    var sensorBarsData = DeviceConfiguration?.SensorBars;
                    if (sensorBarsData != null)
                    {
                        var selectedCamera = sensorBarsData.SelectMany(sensor => sensor.Cameras).Where(cam => cam.Id == camera.Id).FirstOrDefault();
                        if (selectedCamera != null && selectedCamera.Leds.Count == 0)
                        {
                            selectedCamera.Leds.AddRange(camera.Leds);
                            _ = selectedCamera.GetLedsReady();
                        }
                        HasCameraSetupReport = DeviceConfiguration.CameraList.Where(c => c.GetLedsReady()).Count() >= DeviceConfiguration.ActiveCameras;
                    }

                }).DisposeWith(deviceDisposables);

                // Device streams are forwarded into this object's subjects. These subscriptions
                // are disposed on the next device change, which stops the forwarding without
                // completing the subjects.
                device.AngleReportObservable.Subscribe(angle =>
                {
                    selbeVioAngleSubject.OnNext(angle);
                }).DisposeWith(deviceDisposables);

                device.LedDeltaReportObservable.Subscribe(ledDelta =>
                {
                    selbeVioLedDeltaSubject.OnNext(ledDelta);
                }).DisposeWith(deviceDisposables);

                device.ShapeReportObservable.Subscribe(shape =>
                {
                    selbeVioShapeSubject.OnNext(shape);
                }).DisposeWith(deviceDisposables);

                device.TouchFrameReportObservable.Subscribe(touch =>
                {
                    selbeVioTouchFrameSubject.OnNext(touch);
                }).DisposeWith(deviceDisposables);

                // The BIT streams are subscribed only when the device supports BIT data.
                if (device.Supports.BITData)
                {
                    device.BITOpticalRangeDataObservable.Subscribe(bitOpticalRange =>
                    {
                        bitOpticalRangeDataMonitorSubject.OnNext(bitOpticalRange);
                    }).DisposeWith(deviceDisposables);

                    device.BITLEDScoreDataObservable.Subscribe(bitLEDScore =>
                    {
                        bitLEDScoreDataMonitorSubject.OnNext(bitLEDScore);
                    }).DisposeWith(deviceDisposables);

                    device.BITSensorScoreDataObservable.Subscribe(bitSensorScore =>
                    {
                        bitSensorScoreDataMonitorSubject.OnNext(bitSensorScore);
                    }).DisposeWith(deviceDisposables);

                    device.BITSensorLinearityDataObservable.Subscribe(bit =>
                    {
                        bitSensorLinearityDataMonitorSubject.OnNext(bit);
                    }).DisposeWith(deviceDisposables);

                    device.BITLEDStuckOnDataObservable.Subscribe(bit =>
                    {
                        bitLEDStuckOnDataMonitorSubject.OnNext(bit);
                    }).DisposeWith(deviceDisposables);

                    device.BITSensorNoiseDataObservable.Subscribe(bit =>
                    {
                        bitSensorNoiseDataMonitorSubject.OnNext(bit);
                    }).DisposeWith(deviceDisposables);

                    device.BITExceptionDataObservable.Subscribe(bit =>
                    {
                        bitExceptionDataMonitorSubject.OnNext(bit);
                    }).DisposeWith(deviceDisposables);

                    device.BITCRCDataObservable.Subscribe(bit =>
                    {
                        bitCRCDataMonitorSubject.OnNext(bit);
                    }).DisposeWith(deviceDisposables);

                    device.CBITSummaryObservable.Subscribe(bit =>
                    {
                        cbitSummaryMonitorSubject.OnNext(bit);
                    }).DisposeWith(deviceDisposables);

                    device.PBITSummaryObservable.Subscribe(bit =>
                    {
                        pbitSummaryMonitorSubject.OnNext(bit);
                    }).DisposeWith(deviceDisposables);

                    device.IBITSummaryObservable.Subscribe(bit =>
                    {
                        ibitSummaryMonitorSubject.OnNext(bit);
                    }).DisposeWith(deviceDisposables);
                }

                // WhenAnyValue emits the current pair immediately, so the new device receives the
                // current LogOn value as soon as it is subscribed. LogOn wins over
                // LogPostInProcess; Processing is shown only while logging is off and a post is
                // still running.
                this.WhenAnyValue(l => l.LogOn, p => p.LogPostInProcess).Subscribe(observer =>
                {
                    if (observer.Item1 == true)
                    {
                        Device.LogOn = true;
                        LogState = LogDataState.On;
                    }
                    else
                    {
                        Device.LogOn = false;
                        if (observer.Item2 == true)
                        {
                            LogState = LogDataState.Processing;
                        }
                        else
                        {
                            LogState = LogDataState.Off;
                        }
                    }
                }).DisposeWith(deviceDisposables);

                // Requests setup data without waiting for the reply. The results come back through
                // the report subscriptions above.
                device.RequestSetupDataAsync().Forget();
            }
            else
            {
                // cleanup
                DeviceSettings = null;
                // Dropping the lazies and raising change notifications makes the three settings
                // properties read null for views.
                MediaConfiguration = null;
                mediaSettings = null;
                drawTestSettings = null;
                tapTestSettings = null;
                DeviceWidthMM = 0;
                DeviceHeightMM = 0;

                this.RaisePropertyChanged(nameof(MediaSettings));
                this.RaisePropertyChanged(nameof(TapTestSettings));
                this.RaisePropertyChanged(nameof(DrawTestSettings));

                LogState = LogDataState.Unavailable;
            }

            // Published last, after all per-device setup, so consumers of DeviceObservable,
            // including the readiness gate, see a device only once its subscriptions are in place.
            selbeVioDeviceSubject.OnNext(device);
        }

        #region IDisposable Support

        private Subject<SelbeVioTouchFrame> selbeVioTouchFrameSubject;
        private Subject<SelbeVioShape> selbeVioShapeSubject;
        private Subject<SelbeVioAngle> selbeVioAngleSubject;
        private Subject<SelbeVioLedDelta> selbeVioLedDeltaSubject;
        private Subject<ISelbeVioDevice> selbeVioDeviceSubject;

        /// <summary>
        /// While true, sensor status reports do not write OptimizationInProgress. Only
        /// ProcessResetCalibration sets and clears it.
        /// </summary>
        private bool manualOptimizationDetected;

        /// <summary>
        /// A sequence number incremented on each device change. It lets an in-flight change notice
        /// that a newer change has started.
        /// </summary>
        private int deviceChangeCount;

        private Subject<BITOpticalRangeData> bitOpticalRangeDataMonitorSubject;
        private Subject<BITLEDScoreData> bitLEDScoreDataMonitorSubject;
        private Subject<BITSensorScoreData> bitSensorScoreDataMonitorSubject;
        private Subject<BITSensorLinearityData> bitSensorLinearityDataMonitorSubject;
        private Subject<BITLEDStuckOnData> bitLEDStuckOnDataMonitorSubject;
        private Subject<BITSensorNoiseData> bitSensorNoiseDataMonitorSubject;
        private Subject<BITExceptionData> bitExceptionDataMonitorSubject;
        private Subject<BITCRCData> bitCRCDataMonitorSubject;
        private Subject<CBITSummaryReport> cbitSummaryMonitorSubject;
        private Subject<PBITSummaryReport> pbitSummaryMonitorSubject;
        private Subject<IBITSummaryReport> ibitSummaryMonitorSubject;

        private ISelbeVioDevice device = null;

        private DeviceType deviceType = DeviceType.None;
        /// <summary>
        /// Initial identity values match those ProcessCurrentInfoChanged sets when info is null, so
        /// a fresh monitor and a cleared selection look the same.
        /// </summary>
        private string deviceName = LocalizationProviderHelper.GetText("NoSelbeVioDeviceDetected");
        private SelbeVioVersion deviceVersion = new SelbeVioVersion();
        private SelbeVioVersion dfuVersion = new SelbeVioVersion();
        private string serialNumber = string.Empty;
        private bool isDefaultSerialNumber = true;

        private ObservableAsPropertyHelper<double> _screenWidthPX;
        private ObservableAsPropertyHelper<double> _screenHeightPX;
        private ObservableAsPropertyHelper<double> _screenWidthMM;
        private ObservableAsPropertyHelper<double> _screenHeightMM;

        private double deviceWidthMM = 0;
        private double deviceHeightMM = 0;

        private ObservableAsPropertyHelper<double> _deviceWidthPX;
        private ObservableAsPropertyHelper<double> _deviceHeightPX;

        private ReactiveDeviceConfiguration deviceConfiguration = null;
        private DeviceSettings deviceSettings = null;
        private DeviceMediaConfiguration mediaConfiguration = null;
        private Lazy<DeviceSettings> mediaSettings = null;
        private Lazy<DrawTestSettings> drawTestSettings = null;
        private Lazy<TapTestSettings> tapTestSettings = null;

        /// <summary>
        /// The debug LED starts in LedsOff mode, so the first ToggleDebugLED execution sends that
        /// mode unless DebugLed has been set first.
        /// </summary>
        private DebugLedData debugLed = new DebugLedData { Mode = DebugLedMode.LedsOff };
        private StrobeOrientation strobeDirection = StrobeOrientation.NotImplemented;

        private bool hasDeviceConfigurationReport = false;
        private bool hasRevisionNumberReport = false;
        private bool hasPhysicalSizeReport = false;
        private bool hasCameraSetupReport = false;
        private string lastRequestSetupTime = string.Empty;

        private ObservableAsPropertyHelper<bool> _requestSetupComplete;

        private bool logOn = false;
        private bool optimizationInProgress = false;
        private bool selectionLocked = false;
        private ConnectionType? deviceConnectionType = null;
        private LogDataState logState = LogDataState.Off;
        private bool logPostInProcess = false;
        private bool configurationInProgress = false;
        private bool currentPowerModeActiveOrIdle = false;
        private bool disposed = false;
        /// <summary>
        /// deviceDisposables holds subscriptions tied to one device and is cleared on every device
        /// change. viewModelDisposables holds the subjects, property helpers, commands and
        /// selection subscriptions, and is disposed only with the monitor.
        /// </summary>
        private CompositeDisposable deviceDisposables = new CompositeDisposable();
        private CompositeDisposable viewModelDisposables = new CompositeDisposable();

        /// <summary>
        /// Disposes both containers only when called from Dispose. The finalizer path passes false
        /// and just marks the instance as disposed. The disposed flag makes repeated calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    deviceDisposables?.Dispose();
                    viewModelDisposables?.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer runs Dispose(false), which skips the containers. Only an explicit Dispose
        /// call releases the subscriptions.
        /// </summary>
        ~ReactiveDeviceMonitor()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Calling Dispose releases both containers and suppresses the finalizer, since its work is
        /// already done.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
