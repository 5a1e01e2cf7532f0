using System.Collections.Generic;

namespace SelbeVio.Upgrade
{
    /// <summary>
    /// Where an upgrade stands.
    /// </summary>
    public enum UpgradeState
    {
        None,
        Preparing,
        DetachToDfu,
        UpgradeMaster,
        UpgradeSlaves,
        Finalize,
        ReturnToApp,
        Done,
    }

    /// <summary>
    /// The steps of an upgrade. An error names the phase it happened in (MainRequest) and the
    /// step that failed (SubRequest).
    /// </summary>
    public enum UpgradeRequest
    {
        None,
        UpgradeMaster,
        UpgradeSlave,
        SendAppDetach,
        DetachWaitForNotifyRemoved,
        DetachWaitForNotifyAttached,
        UninstallAndRescan,
        CheckForDfuDevice,
        OpenConnectionToDevice,
        GetDFUDeviceName,
        GetDFUSlaveInfo,
        SetSlavesNum,
        SetDFUModeMaster,
        SelectSlave,
        SetDFUModeSlave,
        SelectAlternateConfiguration,
        GetDFUDescriptor,
        CreateMappingFromDevice,
        EnsureIdleMode,
        PrepareEraseImage,
        Erase,
        PrepareDnloadImage,
        Dnload,
        PrepareUploadImage,
        Upload,
        VerifyUpgrade,
        FinalizeDFUUpgrade,
        VerifyFinalize,
        LeaveDfuMode,
        CloseConnectionToDevice,
        ReturnWaitForNotifyRemoved,
        ReturnWaitForNotifyAttached,
        SearchForAppDevice,
        CheckForAppDevice,
    }

    /// <summary>
    /// Why a step failed.
    /// </summary>
    public enum DeviceError
    {
        UnknownError,
        NoError,
        NotFound,
        Timeout,
        TransferFailed,
        DeviceRefused,
        VerifyFailed,
        InvalidFile,
        Mismatch,
    }

    /// <summary>
    /// How a device relates to the opened firmware file.
    /// </summary>
    public enum UpgradeStatus
    {
        Ready,
        Mismatch,
        NotSupported,
    }

    public class UpgradeError
    {
        public string DevicePath { get; internal set; } = string.Empty;
        public UpgradeOperation UpgradeOperation { get; internal set; }
        public UpgradeState UpgradeState { get; internal set; }
        public UpgradeRequest MainRequest { get; internal set; }
        public UpgradeRequest SubRequest { get; internal set; }
        public DeviceError DeviceError { get; internal set; }
        public string DeviceErrorMessage { get; internal set; } = string.Empty;

        public override string ToString()
        {
            return $"{DevicePath}: {MainRequest}/{SubRequest} {DeviceError} ({DeviceErrorMessage})";
        }
    }

    public class UpgradeComplete
    {
        public UpgradeComplete(string devicePath)
        {
            DevicePath = devicePath;
        }

        /// <summary>
        /// The device's path in normal mode after the upgrade.
        /// </summary>
        public string DevicePath { get; private set; }
    }

    /// <summary>
    /// A device the upgrade may run on, and whether it is chosen.
    /// </summary>
    public class UpgradeDeviceInfo
    {
        public string DevicePath { get; set; } = string.Empty;
        public string DeviceName { get; set; } = string.Empty;
        public DeviceMode DeviceMode { get; set; }
        public SelbeVioVersion DeviceVersion { get; set; } = new SelbeVioVersion();
        public UpgradeStatus UpgradeStatus { get; set; }
        public bool Upgrade { get; set; }
    }

    /// <summary>
    /// The opened firmware file's target and the devices to upgrade with it.
    /// </summary>
    public class UpgradeInfo
    {
        public string FilePath { get; set; } = string.Empty;
        public string TargetName { get; set; } = string.Empty;
        public string TargetVersion { get; set; } = string.Empty;
        public List<UpgradeDeviceInfo> Devices { get; set; } = new List<UpgradeDeviceInfo>();
    }

    /// <summary>
    /// The number of sensor bars the device media lists for a device; the parameterless form
    /// means the media had no answer.
    /// </summary>
    public class GetNumberOfSlavesFromMediaAsyncResult
    {
        public GetNumberOfSlavesFromMediaAsyncResult()
        {
            Successful = false;
        }

        public GetNumberOfSlavesFromMediaAsyncResult(int numberOfSlaves)
        {
            Successful = true;
            NumberOfSlaves = numberOfSlaves;
        }

        public bool Successful { get; private set; }
        public bool Failed => !Successful;
        public int NumberOfSlaves { get; private set; }
    }

    public class OpenUpgradeFileAsyncResult
    {
        public OpenUpgradeFileAsyncResult(bool successful, string errorString, string targetName = "", string targetVersion = "")
        {
            Successful = successful;
            ErrorString = errorString ?? string.Empty;
            TargetName = targetName;
            TargetVersion = targetVersion;
        }

        public bool Successful { get; private set; }
        public bool Failed => !Successful;
        public string ErrorString { get; private set; }
        public string TargetName { get; private set; }
        public string TargetVersion { get; private set; }
    }
}
