/*
 * Defines the user-facing messages for a device firmware upgrade, plus a default English set of
 * them. Each step of the upgrade gets its own method, mostly in pairs: one text while the
 * operation runs and one for its failure or timeout. A few methods take values that are formatted
 * into the message: a sensor bar number with a device name, or a current and total block count.
 * The texts are plain return values and no state is kept, so the methods can be called in any
 * order and repeatedly. Because every default method is virtual, a derived class can replace
 * single texts and inherit the rest.
 */
namespace SelbeVio.Upgrade
{
    /// <summary>
    /// The texts SelbeVioDeviceDFU shows for its steps (progress activities and error messages);
    /// the program sets a translated implementation.
    /// </summary>
    public interface ISelbeVioTextDFU
    {
        /// <summary>
        /// Headline texts say what is being upgraded: one sensor bar (slave) of a device, or the
        /// device itself. The default puts both values into the text in that order.
        /// </summary>
        string UpgradeSlaveForDevice(short slave, string device);
        string UpgradeMasterForDevice(string device);
        /// <summary>
        /// Outcome texts for the whole run rather than for a single step: success, or nothing found
        /// to upgrade.
        /// </summary>
        string UpgradeSuccess();
        string UpgradeNoDevices();
        /// <summary>
        /// From here on, most steps come as an Operation text for while the step runs and a Failed
        /// or Timeout text for when it does not succeed. A translation must supply both.
        /// </summary>
        string SendAppDetachOperation();
        string SendAppDetachFailed();
        /// <summary>
        /// The Detach group covers the switch from normal mode into DFU mode. It has separate waits
        /// for the device to disappear and to reappear, and each wait has a Timeout text instead of
        /// a Failed one.
        /// </summary>
        string DetachWaitForNotifyRemovedOperation();
        string DetachWaitForNotifyRemovedTimeout();
        string DetachWaitForNotifyAttachedOperation();
        string DetachWaitForNotifyAttachedTimeout();
        /// <summary>
        /// The erase, Dnload and upload groups each have block texts that take a current and total
        /// count, a text for failed preparation and a completion text.
        /// </summary>
        string EraseBlockOperation(int current, int total);
        string ErasePreparationFailed();
        string EraseBlockFailed(int current, int total);
        string EraseComplete();
        string DnloadBlockOperation(int current, int total);
        string DnloadPreparationFailed();
        string DnloadBlockFailed(int current, int total);
        string DnloadComplete();
        string UploadBlockOperation(int current, int total);
        string UploadPreparationFailed();
        string UploadBlockFailed(int current, int total);
        string UploadComplete();
        /// <summary>
        /// Leaving DFU mode mirrors the detach group: a request, then waits for removal and for
        /// reattachment in normal mode, with the waits again ending in Timeout texts.
        /// </summary>
        string LeaveDfuModeOperation();
        string LeaveDfuModeFailed();
        string ReturnWaitForNotifyRemovedOperation();
        string ReturnWaitForNotifyRemovedTimeout();
        string ReturnWaitForNotifyAttachedOperation();
        string ReturnWaitForNotifyAttachedTimeout();
        string EnsureIdleModeOperation();
        string EnsureIdleModeFailed();
        /// <summary>
        /// These are two separate checks. In the default texts, VerifyUpgrade compares the
        /// read-back image with the file, while VerifyFinalize concerns the finished upgrade as a
        /// whole.
        /// </summary>
        string VerifyUpgradeOperation();
        string VerifyUpgradeFailed();
        string VerifyFinalizeOperation();
        string VerifyFinalizeFailed();
        string OpenConnectionToDeviceOperation();
        string OpenConnectionToDeviceFailed();
        string CloseConnectionToDeviceOperation();
        string CloseConnectionToDeviceFailed();
        string CreateMappingFromDeviceOperation();
        string CreateMappingFromDeviceFailed();
        string CheckForDfuDeviceOperation();
        string CheckForDfuDeviceFailed();
        string SearchForAppDeviceOperation();
        string SearchForAppDeviceFailed();
        string CheckForAppDeviceOperation();
        string CheckForAppDeviceFailed();
        string GetDFUDeviceNameOperation();
        string GetDFUDeviceNameFailed();
        /// <summary>
        /// Slave texts concern the sensor bars of a device. The controller itself is named master
        /// in SetDFUModeMaster.
        /// </summary>
        string GetDFUSlaveInfoOperation();
        string GetDFUSlaveInfoFailed();
        string SetSlavesNumOperation();
        string SetSlavesNumFailed();
        string FinalizeDFUUpgradeOperation();
        string FinalizeDFUUpgradeFailed();
        string GetDFUDescriptorOperation();
        string GetDFUDescriptorFailed();
        string SelectSlaveOperation();
        string SelectSlaveFailed();
        string SetDFUModeSlaveOperation();
        string SetDFUModeSlaveFailed();
        string SetDFUModeMasterOperation();
        string SetDFUModeMasterFailed();
        /// <summary>
        /// These Prepare texts are separate methods from the PreparationFailed texts of the erase,
        /// Dnload and upload groups above, so a translation fills in both.
        /// </summary>
        string PrepareEraseImageOperation();
        string PrepareEraseImageFailed();
        string PrepareDnloadImageOperation();
        string PrepareDnloadImageFailed();
        string PrepareUploadImageOperation();
        string PrepareUploadImageFailed();
        string SelectAlternateConfigurationOperation();
        string SelectAlternateConfigurationFailed();
        string UninstallAndRescanOperation();
        string UninstallAndRescanFailed();
    }

    /// <summary>
    /// Plain English texts, used until the program sets its own.
    /// </summary>
    public class SelbeVioTextDFU : ISelbeVioTextDFU
    {
        /// <summary>
        /// Format inserts the arguments as given, so UpgradeSlaveForDevice(2, "X") yields
        /// "Upgrading sensor bar 2 of X". A null device name is formatted as an empty string rather
        /// than throwing.
        /// </summary>
        public virtual string UpgradeSlaveForDevice(short slave, string device) => string.Format("Upgrading sensor bar {0} of {1}", slave, device);
        public virtual string UpgradeMasterForDevice(string device) => string.Format("Upgrading {0}", device);
        /// <summary>
        /// Texts without arguments return constant strings, so repeated calls give the same text.
        /// </summary>
        public virtual string UpgradeSuccess() => "Upgrade completed successfully";
        public virtual string UpgradeNoDevices() => "No devices to upgrade";
        /// <summary>
        /// Detach texts speak of normal mode and DFU mode. The Return texts further down use the
        /// same words in the reverse direction, so an override should keep both groups consistent.
        /// </summary>
        public virtual string SendAppDetachOperation() => "Sending the device into DFU mode";
        public virtual string SendAppDetachFailed() => "The device did not accept the DFU mode request";
        public virtual string DetachWaitForNotifyRemovedOperation() => "Waiting for the device to leave normal mode";
        public virtual string DetachWaitForNotifyRemovedTimeout() => "The device did not leave normal mode";
        public virtual string DetachWaitForNotifyAttachedOperation() => "Waiting for the device in DFU mode";
        public virtual string DetachWaitForNotifyAttachedTimeout() => "The device did not return in DFU mode";
        /// <summary>
        /// The counts are printed without checks: EraseBlockOperation(3, 10) gives "Erasing block 3
        /// of 10", and a current of 0 or above the total appears as it is. Whether counting starts
        /// at 0 or 1 is left to the caller.
        /// </summary>
        public virtual string EraseBlockOperation(int current, int total) => string.Format("Erasing block {0} of {1}", current, total);
        public virtual string ErasePreparationFailed() => "Erasing could not be prepared";
        public virtual string EraseBlockFailed(int current, int total) => string.Format("Erasing block {0} of {1} failed", current, total);
        public virtual string EraseComplete() => "Erase complete";
        /// <summary>
        /// Dnload texts describe writing to the device and upload texts describe reading from it.
        /// For example, DnloadBlockFailed(4, 8) gives "Writing block 4 of 8 failed".
        /// </summary>
        public virtual string DnloadBlockOperation(int current, int total) => string.Format("Writing block {0} of {1}", current, total);
        public virtual string DnloadPreparationFailed() => "Writing could not be prepared";
        public virtual string DnloadBlockFailed(int current, int total) => string.Format("Writing block {0} of {1} failed", current, total);
        public virtual string DnloadComplete() => "Write complete";
        public virtual string UploadBlockOperation(int current, int total) => string.Format("Reading block {0} of {1}", current, total);
        public virtual string UploadPreparationFailed() => "Reading could not be prepared";
        public virtual string UploadBlockFailed(int current, int total) => string.Format("Reading block {0} of {1} failed", current, total);
        public virtual string UploadComplete() => "Read complete";
        public virtual string LeaveDfuModeOperation() => "Leaving DFU mode";
        public virtual string LeaveDfuModeFailed() => "The device could not leave DFU mode";
        public virtual string ReturnWaitForNotifyRemovedOperation() => "Waiting for the device to leave DFU mode";
        public virtual string ReturnWaitForNotifyRemovedTimeout() => "The device did not leave DFU mode";
        public virtual string ReturnWaitForNotifyAttachedOperation() => "Waiting for the device in normal mode";
        public virtual string ReturnWaitForNotifyAttachedTimeout() => "The device did not return in normal mode";
        public virtual string EnsureIdleModeOperation() => "Preparing the device";
        public virtual string EnsureIdleModeFailed() => "The device could not be prepared";
        /// <summary>
        /// The default verification failure says the read-back firmware differs from the file.
        /// VerifyFinalizeFailed, in contrast, only says the verification could not be done.
        /// </summary>
        public virtual string VerifyUpgradeOperation() => "Verifying the firmware";
        public virtual string VerifyUpgradeFailed() => "The firmware read back differs from the file";
        public virtual string VerifyFinalizeOperation() => "Verifying the upgrade";
        public virtual string VerifyFinalizeFailed() => "The upgrade could not be verified";
        public virtual string OpenConnectionToDeviceOperation() => "Connecting to the device";
        public virtual string OpenConnectionToDeviceFailed() => "The connection to the device could not be opened";
        public virtual string CloseConnectionToDeviceOperation() => "Disconnecting from the device";
        public virtual string CloseConnectionToDeviceFailed() => "The connection to the device could not be closed";
        /// <summary>
        /// The mapping failure text speaks of the file not fitting the device memory, not of
        /// failing to read the layout. An override should keep that meaning.
        /// </summary>
        public virtual string CreateMappingFromDeviceOperation() => "Reading the device memory layout";
        public virtual string CreateMappingFromDeviceFailed() => "The file does not fit the device memory";
        public virtual string CheckForDfuDeviceOperation() => "Looking for the device in DFU mode";
        public virtual string CheckForDfuDeviceFailed() => "No device in DFU mode was found";
        public virtual string SearchForAppDeviceOperation() => "Looking for the device";
        public virtual string SearchForAppDeviceFailed() => "The device was not found";
        public virtual string CheckForAppDeviceOperation() => "Checking the device";
        public virtual string CheckForAppDeviceFailed() => "The device does not answer";
        public virtual string GetDFUDeviceNameOperation() => "Reading the device name";
        public virtual string GetDFUDeviceNameFailed() => "The device name could not be read";
        public virtual string GetDFUSlaveInfoOperation() => "Reading the sensor bars";
        public virtual string GetDFUSlaveInfoFailed() => "The sensor bars could not be read";
        public virtual string SetSlavesNumOperation() => "Setting the number of sensor bars";
        public virtual string SetSlavesNumFailed() => "The number of sensor bars could not be set";
        public virtual string FinalizeDFUUpgradeOperation() => "Finishing the upgrade";
        public virtual string FinalizeDFUUpgradeFailed() => "The upgrade could not be finished";
        public virtual string GetDFUDescriptorOperation() => "Reading the DFU descriptor";
        public virtual string GetDFUDescriptorFailed() => "The DFU descriptor could not be read";
        public virtual string SelectSlaveOperation() => "Selecting the sensor bar";
        public virtual string SelectSlaveFailed() => "The sensor bar could not be selected";
        /// <summary>
        /// Slave texts use the wording "sensor bar" and master texts use "controller", matching
        /// UpgradeSlaveForDevice and UpgradeMasterForDevice.
        /// </summary>
        public virtual string SetDFUModeSlaveOperation() => "Switching the sensor bar to DFU mode";
        public virtual string SetDFUModeSlaveFailed() => "The sensor bar could not be switched to DFU mode";
        public virtual string SetDFUModeMasterOperation() => "Switching the controller to DFU mode";
        public virtual string SetDFUModeMasterFailed() => "The controller could not be switched to DFU mode";
        public virtual string PrepareEraseImageOperation() => "Preparing the erase";
        public virtual string PrepareEraseImageFailed() => "The erase could not be prepared";
        public virtual string PrepareDnloadImageOperation() => "Preparing the write";
        public virtual string PrepareDnloadImageFailed() => "The write could not be prepared";
        public virtual string PrepareUploadImageOperation() => "Preparing the read";
        public virtual string PrepareUploadImageFailed() => "The read could not be prepared";
        public virtual string SelectAlternateConfigurationOperation() => "Selecting the device memory";
        public virtual string SelectAlternateConfigurationFailed() => "The device memory could not be selected";
        /// <summary>
        /// Like every default here, this text can be changed on its own by overriding it in a
        /// subclass that inherits all the other texts.
        /// </summary>
        public virtual string UninstallAndRescanOperation() => "Reinstalling the device driver";
        public virtual string UninstallAndRescanFailed() => "The device driver could not be reinstalled";
    }
}
