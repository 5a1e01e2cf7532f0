/*
 * Declares the contract for the device monitor; implementations inherit IReactiveObject so they
 * can raise property-change notifications, and IDisposable so their owner can release them.
 * Callers read device state through properties, act on the device through two ReactiveUI commands,
 * and receive reports and built-in-test data by subscribing to the observables. Most properties
 * are read-only here, so only the implementation can change them.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Dashboard.Diagnostics.Models;
using SelbeVio.Events;
using SelbeVio.Models;
using SelbeVio.Services;
using System;
using System.Reactive;

namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    /// <summary>
    /// The selected touch device as every tab sees it: the device, its identity and size, its
    /// configuration and media settings, the commands on it and the reports it sends.
    /// ReactiveDeviceMonitor implements it; the Bootstrapper registers one for the whole program.
    /// </summary>
    public interface IReactiveDeviceMonitor : IReactiveObject, IDisposable
    {
        ISelbeVioDevice Device { get; }
        string DeviceName { get; }
        SelbeVioVersion DeviceVersion { get; }
        SelbeVioVersion DfuVersion { get; }
        /// <summary>
        /// Nullable, so callers must handle the case where no connection type is set.
        /// </summary>
        ConnectionType? DeviceConnectionType { get; }

        /// <summary>
        /// Sizes are given both in pixels and in millimetres, with separate screen and device pixel
        /// sizes.
        /// </summary>
        double ScreenWidthPX { get; }
        double ScreenHeightPX { get; }
        double DeviceWidthMM { get; }
        double DeviceHeightMM { get; }
        double DeviceWidthPX { get; }
        double DeviceHeightPX { get; }

        ReactiveDeviceConfiguration DeviceConfiguration { get; }
        DeviceSettings DeviceSettings { get; }
        DeviceMediaConfiguration MediaConfiguration { get; }
        DeviceSettings MediaSettings { get; }
        DrawTestSettings DrawTestSettings { get; }
        TapTestSettings TapTestSettings { get; }
        bool DefaultMediaFolderSuccessfullyLoaded { get; }

        DebugLedData DebugLed { get; set; }
        bool RequestSetupComplete { get; }
        /// <summary>
        /// LastRequestSetupTime has no setter here, so UpdateLastRequestSetupTime is the only
        /// member of this interface that can change it; it is a string, not a time value.
        /// </summary>
        string LastRequestSetupTime { get; }
        bool LogOn { get; set; }
        bool LogPostInProcess { get; set; }
        StrobeOrientation StrobeDirection { get; }
        bool ConfigurationInProgress { get; set; }
        bool CurrentPowerModeActiveOrIdle { get; set; }

        /// <summary>
        /// Both commands take no input; each execution of ToggleDebugLED emits one
        /// AcknowledgeEvent, while RequestSetup's acknowledgement also carries a
        /// DeviceConfiguration.
        /// </summary>
        ReactiveCommand<Unit, AcknowledgeEvent> ToggleDebugLED { get; }
        ReactiveCommand<Unit, AcknowledgeEvent<DeviceConfiguration>> RequestSetup { get; }

        IObservable<SelbeVioAngle> AngleReportObservable { get; }
        IObservable<SelbeVioLedDelta> LedDeltaReportObservable { get; }
        IObservable<SelbeVioShape> ShapeReportObservable { get; }
        IObservable<SelbeVioTouchFrame> TouchFrameReportObservable { get; }
        /// <summary>
        /// Pushes each new ISelbeVioDevice and readiness value to subscribers, rather than
        /// requiring callers to poll Device.
        /// </summary>
        IObservable<ISelbeVioDevice> DeviceObservable { get; }
        IObservable<bool> IsDeviceReadyObservable { get; }

        IObservable<BITOpticalRangeData> BITOpticalRangeDataMonitorObservable { get; }
        IObservable<BITLEDScoreData> BITLEDScoreDataMonitorObservable { get; }
        IObservable<BITSensorScoreData> BITSensorScoreDataMonitorObservable { get; }
        IObservable<BITSensorLinearityData> BITSensorLinearityDataMonitorObservable { get; }
        IObservable<BITLEDStuckOnData> BITLEDStuckOnDataMonitorObservable { get; }
        IObservable<BITSensorNoiseData> BITSensorNoiseDataMonitorObservable { get; }
        IObservable<BITExceptionData> BITExceptionDataMonitorObservable { get; }
        IObservable<BITCRCData> BITCRCDataMonitorObservable { get; }
        IObservable<CBITSummaryReport> CBITSummaryMonitorObservable { get; }
        IObservable<PBITSummaryReport> PBITSummaryMonitorObservable { get; }
        IObservable<IBITSummaryReport> IBITSummaryMonitorObservable { get; }

        double ScaleWidthMmToPx(double value);
        void UpdateLastRequestSetupTime();
        string ExportLedFileName();
        /// <summary>
        /// The parameter is optional, so callers that omit it export with
        /// exportMediaVisibilityUsage false.
        /// </summary>
        DeviceMediaConfiguration ExportDeviceMediaConfiguration(bool exportMediaVisibilityUsage = false);
    }
}
