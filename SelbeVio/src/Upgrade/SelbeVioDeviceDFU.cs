/*
 * Runs a batch firmware upgrade from an opened DfuSe file. OpenUpgradeFileAsync stores the file,
 * CreateUpgradeInfoAsync marks which listed devices may be upgraded, and LaunchUpgradeAsync starts
 * a background run that upgrades the chosen devices in order. Every device operation goes through
 * Step, which publishes progress and turns any failure into a StepException carrying its request
 * and error. The first failure ends the whole batch and is reported along with the shared state
 * and mainRequest fields. The running and fileOpen subjects decide what a caller may start next,
 * and the service's insertion and removal streams drive the waits across mode changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using SelbeVio.Services;

namespace SelbeVio.Upgrade
{
    /// <summary>
    /// LaunchUpgradeAsync returns before the upgrade ends, so progress, errors and completion are
    /// seen only through the observables.
    /// </summary>
    public interface ISelbeVioDeviceDFU : IDisposable
    {
        /// <summary>
        /// Whether a driver reinstall runs the external uninstaller (true) or SetupAPI in process.
        /// </summary>
        bool RunUsbUninstallerAsApp { get; set; }

        ISelbeVioTextDFU Text { get; set; }

        IObservable<UpgradeProgress> UpgradeProgressObservable { get; }
        IObservable<UpgradeError> UpgradeErrorObservable { get; }
        IObservable<UpgradeComplete> UpgradeCompleteObservable { get; }
        IObservable<bool> UpgradeRunningObservable { get; }
        IObservable<bool> CanOpenUpgradeFileObservable { get; }
        IObservable<bool> CanLaunchUpgradeObservable { get; }
        IObservable<SelbeVioVersion> DfuVersionObservable { get; }

        Task<OpenUpgradeFileAsyncResult> OpenUpgradeFileAsync(string filePath);
        Task<UpgradeInfo> CreateUpgradeInfoAsync(string devicePath);
        Task LaunchUpgradeAsync(UpgradeInfo info);
    }

    /// <summary>
    /// Upgrades SelbeVio frames from a DfuSe firmware file. For each chosen device it sends the
    /// device into DFU mode (HID detach, then waits for it to leave and come back as a DFU
    /// device, reinstalling the driver once if it does not), checks it and its sensor bars, writes
    /// the controller image (target 0) and the sensor bar image (the next target) to every sensor
    /// bar, each as erase, write and read-back verify over the memory layout the device reports,
    /// finishes the upgrade, leaves DFU mode and waits for the device to return in normal mode.
    /// Progress, errors and completion are published on the observables; the texts come from Text.
    /// </summary>
    public class SelbeVioDeviceDFU : ISelbeVioDeviceDFU
    {
        /// <summary>
        /// Removal waits get 10 seconds and arrival waits 30. Each timeout runs from the moment
        /// WaitFor subscribes, not from when its result is awaited.
        /// </summary>
        private static readonly TimeSpan DetachRemovedTimeout = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan AttachedTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Milliseconds allowed for the HID detach request and for the revision read that confirms
        /// the device answers after the upgrade.
        /// </summary>
        private const int DetachRequestTimeout = 5000;
        private const short MasterSlaveId = -1;

        private readonly ISelbeVioService service;
        /// <summary>
        /// Looks up the expected sensor bar count by media name. When it is null, a
        /// default-constructed result is checked in its place.
        /// </summary>
        private readonly Func<string, Task<GetNumberOfSlavesFromMediaAsyncResult>> getNumberOfSlavesFromMedia;
        private readonly Subject<UpgradeProgress> progressSubject = new Subject<UpgradeProgress>();
        private readonly Subject<UpgradeError> errorSubject = new Subject<UpgradeError>();
        private readonly Subject<UpgradeComplete> completeSubject = new Subject<UpgradeComplete>();
        /// <summary>
        /// BehaviorSubjects hand their current value to new subscribers. CanLaunch is true only
        /// while a file is open and no run is active, and CanOpenUpgradeFile is true only while no
        /// run is active.
        /// </summary>
        private readonly BehaviorSubject<bool> running = new BehaviorSubject<bool>(false);
        private readonly BehaviorSubject<bool> fileOpen = new BehaviorSubject<bool>(false);
        private readonly Subject<SelbeVioVersion> dfuVersion = new Subject<SelbeVioVersion>();
        /// <summary>
        /// One progress object is changed throughout the run and cloned on every publish, so
        /// subscribers never see later changes to a snapshot they already hold.
        /// </summary>
        private readonly UpgradeProgress progress = new UpgradeProgress();
        private DFUFile file;

        public SelbeVioDeviceDFU(ISelbeVioService service, Func<string, Task<GetNumberOfSlavesFromMediaAsyncResult>> getNumberOfSlavesFromMedia)
        {
            this.service = service;
            this.getNumberOfSlavesFromMedia = getNumberOfSlavesFromMedia;
        }

        public bool RunUsbUninstallerAsApp { get; set; }

        public ISelbeVioTextDFU Text { get; set; } = new SelbeVioTextDFU();

        public IObservable<UpgradeProgress> UpgradeProgressObservable => progressSubject.AsObservable();
        public IObservable<UpgradeError> UpgradeErrorObservable => errorSubject.AsObservable();
        public IObservable<UpgradeComplete> UpgradeCompleteObservable => completeSubject.AsObservable();
        public IObservable<bool> UpgradeRunningObservable => running.DistinctUntilChanged();
        public IObservable<bool> CanOpenUpgradeFileObservable => running.Select(r => !r).DistinctUntilChanged();
        public IObservable<bool> CanLaunchUpgradeObservable => fileOpen.CombineLatest(running, (open, run) => open && !run).DistinctUntilChanged();
        public IObservable<SelbeVioVersion> DfuVersionObservable => dfuVersion.AsObservable();

        #region File and device list

        /// <summary>
        /// Opens a firmware file; its first target names the device model it is for, and the DFU
        /// suffix's release number (major in the high byte, minor in the low byte) its version.
        /// </summary>
        public async Task<OpenUpgradeFileAsyncResult> OpenUpgradeFileAsync(string filePath)
        {
            if (running.Value)
            {
                // The file cannot be replaced during a run, because the run reads it again for
                // every device.
                return new OpenUpgradeFileAsyncResult(false, DeviceError.UnknownError.ToString());
            }

            var opened = new DFUFile();
            var result = await opened.OpenAsync(filePath);
            // A file with no targets is refused because the upgrade always writes Targets[0]. On
            // any failure the previously opened file is dropped as well, so launching stays
            // disabled until a good file opens.
            if (result.Failed || opened.Targets.Count == 0)
            {
                file = null;
                fileOpen.OnNext(false);
                return new OpenUpgradeFileAsyncResult(false, result.Failed ? result.Error.ToString() : DFUFileError.InvalidFile.ToString());
            }

            file = opened;
            fileOpen.OnNext(true);
            return new OpenUpgradeFileAsyncResult(true, string.Empty, TargetName, TargetVersion.ToString());
        }

        /// <summary>
        /// Empty when no file is open or when the file has no targets.
        /// </summary>
        private string TargetName => file?.Targets.FirstOrDefault()?.Name ?? string.Empty;

        /// <summary>
        /// For example, DeviceVersion 0x0203 gives major 2 and minor 3. Without a file the version
        /// is default-constructed.
        /// </summary>
        private SelbeVioVersion TargetVersion => file == null ? new SelbeVioVersion() : new SelbeVioVersion((file.DeviceVersion & 0xFF00) >> 8, file.DeviceVersion & 0x00FF);

        /// <summary>
        /// Lists the devices in normal or DFU mode; a device is Ready when its model matches the
        /// file's target (else Mismatch) and is chosen when it is the one at devicePath.
        /// </summary>
        public Task<UpgradeInfo> CreateUpgradeInfoAsync(string devicePath)
        {
            return Task.Run(() =>
            {
                var info = new UpgradeInfo()
                {
                    FilePath = file?.FilePath ?? string.Empty,
                    TargetName = TargetName,
                    TargetVersion = TargetVersion.ToString(),
                };

                foreach (var device in service.HidDevices.Concat(service.DfuDevices))
                {
                    // A device in Unnamed_Dfu mode counts as Ready whatever its name. Any other
                    // device must have a name that matches the file's first target.
                    var status = SelbeVioUtil.IsMediaMatch(device.DeviceName, TargetName) || device.DeviceMode == DeviceMode.Unnamed_Dfu ? UpgradeStatus.Ready : UpgradeStatus.Mismatch;
                    info.Devices.Add(new UpgradeDeviceInfo()
                    {
                        DevicePath = device.DevicePath,
                        DeviceName = device.DeviceName,
                        DeviceMode = device.DeviceMode,
                        DeviceVersion = device.DeviceVersion,
                        UpgradeStatus = status,
                        Upgrade = status == UpgradeStatus.Ready && string.Equals(device.DevicePath, devicePath, StringComparison.InvariantCultureIgnoreCase),
                    });
                }

                return info;
            });
        }

        #endregion

        #region Upgrade

        /// <summary>
        /// A failed step: which one and why.
        /// </summary>
        private class StepException : Exception
        {
            /// <summary>
            /// Carries the failing request and error kind up to RunUpgradeAsync, which reports
            /// them. Step rethrows it unchanged, so the innermost failure is the one reported.
            /// </summary>
            public StepException(UpgradeRequest request, DeviceError error, string message)
                : base(message)
            {
                Request = request;
                Error = error;
            }

            public UpgradeRequest Request { get; private set; }
            public DeviceError Error { get; private set; }
        }

        /// <summary>
        /// Both are updated as the run advances and read when an error is reported, so a failure
        /// names the phase and main request that were current when it was thrown.
        /// </summary>
        private UpgradeState state;
        private UpgradeRequest mainRequest;

        /// <summary>
        /// Starts the upgrade of every chosen device that is Ready, one after the other, and
        /// returns once it runs. An upgrade already running, no open file or no device to
        /// upgrade ends at once (the last with an error).
        /// </summary>
        public Task LaunchUpgradeAsync(UpgradeInfo info)
        {
            // Returns with no error published when a run is already active or no file is open.
            if (running.Value || file == null)
            {
                return Task.CompletedTask;
            }

            // A null info counts as an empty device list and ends in the NotFound error.
            var devices = (info?.Devices ?? new List<UpgradeDeviceInfo>()).Where(d => d.Upgrade && d.UpgradeStatus == UpgradeStatus.Ready).ToList();
            if (devices.Count == 0)
            {
                errorSubject.OnNext(new UpgradeError() { DeviceError = DeviceError.NotFound, DeviceErrorMessage = Text.UpgradeNoDevices() });
                return Task.CompletedTask;
            }

            // Set before the background task starts, so a second call made right away is refused.
            running.OnNext(true);
            // Not awaited. RunUpgradeAsync reports every outcome, exceptions included, through the
            // subjects.
            Task.Run(() => RunUpgradeAsync(devices));
            return Task.CompletedTask;
        }

        private async Task RunUpgradeAsync(List<UpgradeDeviceInfo> devices)
        {
            // Path used in the error report. After each device it becomes the normal-mode path
            // that device came back at, which can differ from the listed path.
            string lastPath = devices[0].DevicePath;
            try
            {
                progress.Clear();
                for (int i = 0; i < devices.Count; i++)
                {
                    // Progress at the start of each device; for example, 3 devices give 0, 33.3
                    // and 66.7 before reaching 100 at the end.
                    progress.BatchPercentage = 100.0 * i / devices.Count;
                    progress.DeviceName = devices[i].DeviceName;
                    progress.DevicePath = devices[i].DevicePath;
                    lastPath = devices[i].DevicePath;
                    // A failure on any device skips every device after it.
                    lastPath = await UpgradeDeviceAsync(devices[i]);
                }

                progress.BatchPercentage = 100.0;
                progress.DevicePercentage = 100.0;
                progress.DeviceActivity = Text.UpgradeSuccess();
                PublishProgress();
                state = UpgradeState.Done;
                // running goes false before completion is published, so a completion handler can
                // already open a file or launch again.
                running.OnNext(false);
                completeSubject.OnNext(new UpgradeComplete(lastPath));
            }
            catch (Exception e)
            {
                // Exceptions that are not StepException are reported as UnknownError with no
                // sub-request and carry their own message.
                var step = e as StepException;
                running.OnNext(false);
                errorSubject.OnNext(new UpgradeError()
                {
                    DevicePath = lastPath,
                    UpgradeOperation = progress.StepOperation,
                    UpgradeState = state,
                    MainRequest = mainRequest,
                    SubRequest = step?.Request ?? UpgradeRequest.None,
                    DeviceError = step?.Error ?? DeviceError.UnknownError,
                    DeviceErrorMessage = e.Message,
                });
            }
        }

        /// <summary>
        /// Upgrades one device and returns its path in normal mode afterwards.
        /// </summary>
        private async Task<string> UpgradeDeviceAsync(UpgradeDeviceInfo device)
        {
            state = UpgradeState.Preparing;
            mainRequest = UpgradeRequest.UpgradeMaster;
            progress.DeviceActivity = Text.UpgradeMasterForDevice(device.DeviceName);
            progress.DevicePercentage = 0;

            // A device already in DFU mode is opened at its listed path; only a normal-mode device
            // is detached first.
            string dfuPath = device.DevicePath;
            if (device.DeviceMode == DeviceMode.Normal)
            {
                state = UpgradeState.DetachToDfu;
                dfuPath = await DetachToDfuAsync(device);
            }

            // The using disposes the DFU connection even when a step throws.
            using (var dfu = new UpdateDevice())
            {
                await Step(UpgradeRequest.OpenConnectionToDevice, Text.OpenConnectionToDeviceOperation(), Text.OpenConnectionToDeviceFailed(), DeviceError.NotFound, async () => (await dfu.OpenAsync(dfuPath)).Successful);

                string deviceName = device.DeviceName;
                await Step(UpgradeRequest.GetDFUDeviceName, Text.GetDFUDeviceNameOperation(), Text.GetDFUDeviceNameFailed(), DeviceError.TransferFailed, async () =>
                {
                    var name = await dfu.GetDFUDeviceNameAsync(UpdateDevice.Master);
                    if (name.Failed)
                    {
                        return false;
                    }
                    // The name read from the device replaces the listed name for both the model
                    // check and the media lookup below.
                    deviceName = SelbeVioUtil.GetMediaName(name.DeviceName);
                    dfuVersion.OnNext(new SelbeVioVersion(name.VersionDfu));
                    return true;
                });

                // An empty name passes, so a device that reports no name is not refused here. Any
                // other name must match the file's first target.
                await Step(UpgradeRequest.CheckForDfuDevice, Text.CheckForDfuDeviceOperation(), Text.CheckForDfuDeviceFailed(), DeviceError.Mismatch,
                    () => Task.FromResult(string.IsNullOrEmpty(deviceName) || SelbeVioUtil.IsMediaMatch(deviceName, TargetName)));

                short slaves = 0;
                await Step(UpgradeRequest.GetDFUSlaveInfo, Text.GetDFUSlaveInfoOperation(), Text.GetDFUSlaveInfoFailed(), DeviceError.TransferFailed, async () =>
                {
                    var info = await dfu.GetDFUSlaveInfoAsync();
                    slaves = info.Slaves;
                    return info.Successful;
                });

                var media = getNumberOfSlavesFromMedia != null ? await getNumberOfSlavesFromMedia(deviceName) : new GetNumberOfSlavesFromMediaAsyncResult();
                // The count changes only when the lookup succeeds with a positive count that
                // differs from the device's. For example, a device reporting 2 against a media
                // count of 3 gets SetSlavesNum(3), and 3 sensor bars are written.
                if (media.Successful && media.NumberOfSlaves > 0 && media.NumberOfSlaves != slaves)
                {
                    short count = (short)media.NumberOfSlaves;
                    await Step(UpgradeRequest.SetSlavesNum, Text.SetSlavesNumOperation(), Text.SetSlavesNumFailed(), DeviceError.DeviceRefused, async () => (await dfu.SetSlavesNumAsync(count)).Successful);
                    slaves = count;
                }

                // The controller image.
                state = UpgradeState.UpgradeMaster;
                await Step(UpgradeRequest.SetDFUModeMaster, Text.SetDFUModeMasterOperation(), Text.SetDFUModeMasterFailed(), DeviceError.DeviceRefused, async () => (await dfu.SetDFUModeMasterAsync()).Successful);
                // The first target always holds the controller image.
                await WriteImageAsync(dfu, file.Targets[0]);
                // Without sensor bars or without a second image, the controller alone takes the
                // device to 90 percent; otherwise it takes the device to 50 percent.
                progress.DevicePercentage = slaves > 0 && file.Targets.Count > 1 ? 50.0 : 90.0;

                // The sensor bar image, written to every sensor bar.
                if (file.Targets.Count > 1)
                {
                    state = UpgradeState.UpgradeSlaves;
                    mainRequest = UpgradeRequest.UpgradeSlave;
                    // With zero sensor bars this loop does nothing, even when the file has a
                    // second target.
                    for (short slave = 0; slave < slaves; slave++)
                    {
                        short selected = slave;
                        // The sensor bar number is shown 1-based, while the selection uses the
                        // 0-based index.
                        progress.DeviceActivity = Text.UpgradeSlaveForDevice((short)(slave + 1), device.DeviceName);
                        await Step(UpgradeRequest.SelectSlave, Text.SelectSlaveOperation(), Text.SelectSlaveFailed(), DeviceError.DeviceRefused, async () => (await dfu.SelectSlaveAsync(selected)).Successful);
                        await Step(UpgradeRequest.SetDFUModeSlave, Text.SetDFUModeSlaveOperation(), Text.SetDFUModeSlaveFailed(), DeviceError.DeviceRefused, async () => (await dfu.SetDFUModeSlaveAsync()).Successful);
                        await WriteImageAsync(dfu, file.Targets[1]);
                        // For example, with 2 sensor bars the device reaches 70, then 90 percent.
                        progress.DevicePercentage = 50.0 + 40.0 * (slave + 1) / slaves;
                    }
                }

                state = UpgradeState.Finalize;
                mainRequest = UpgradeRequest.UpgradeMaster;
                progress.DeviceActivity = Text.UpgradeMasterForDevice(device.DeviceName);
                await Step(UpgradeRequest.FinalizeDFUUpgrade, Text.FinalizeDFUUpgradeOperation(), Text.FinalizeDFUUpgradeFailed(), DeviceError.DeviceRefused, async () => (await dfu.FinalizeDFUUpgradeAsync()).Successful);
                // Finalizing is only accepted once the device reports idle again.
                await Step(UpgradeRequest.VerifyFinalize, Text.VerifyFinalizeOperation(), Text.VerifyFinalizeFailed(), DeviceError.VerifyFailed, async () => (await dfu.EnsureIdleAsync()).Successful);

                // The leave request gets the first element address of the controller image, or 0
                // when that image has no elements.
                var start = file.Targets[0].Elements.Count > 0 ? file.Targets[0].Elements[0].dwElementAddress : 0u;
                await Step(UpgradeRequest.LeaveDfuMode, Text.LeaveDfuModeOperation(), Text.LeaveDfuModeFailed(), DeviceError.DeviceRefused, async () => (await dfu.LeaveAsync(start)).Successful);
                await Step(UpgradeRequest.CloseConnectionToDevice, Text.CloseConnectionToDeviceOperation(), Text.CloseConnectionToDeviceFailed(), DeviceError.UnknownError, async () => (await dfu.CloseAsync()).Successful);
            }

            state = UpgradeState.ReturnToApp;
            // Runs after the DFU connection is disposed, since the device now re-enumerates in
            // normal mode.
            return await ReturnToAppAsync(device, dfuPath);
        }

        /// <summary>
        /// Sends the HID detach and waits for the device to leave normal mode and return as a DFU
        /// device; a device that does not return gets its driver reinstalled once. Returns the
        /// DFU device's path.
        /// </summary>
        private async Task<string> DetachToDfuAsync(UpgradeDeviceInfo device)
        {
            mainRequest = UpgradeRequest.SendAppDetach;
            // Both waits are created before the detach is sent. Calling WaitFor subscribes at
            // once, so a removal or arrival during the detach request is not missed.
            var removed = WaitFor(service.DeviceRemovedObservable, i => Same(i.DevicePath, device.DevicePath), DetachRemovedTimeout);
            // Any insertion that is neither Normal nor None counts as the DFU device; it is not
            // matched to this device by path.
            var attached = WaitFor(service.DeviceInsertedObservable, i => i.DeviceMode != DeviceMode.Normal && i.DeviceMode != DeviceMode.None, AttachedTimeout);

            await Step(UpgradeRequest.SendAppDetach, Text.SendAppDetachOperation(), Text.SendAppDetachFailed(), DeviceError.DeviceRefused, async () =>
            {
                var app = await service.GetDeviceAsync(device.DevicePath, true, ConnectionType.HID);
                if (app == null)
                {
                    return false;
                }
                // The detach is sent with the -1 id, the detach timeout and 1 as the last
                // argument.
                var result = await app.HidDetachAsync(MasterSlaveId, DetachRequestTimeout, CancellationToken.None, 1);
                return result.Successful;
            });

            // Fails with Timeout when the listed path is not removed within 10 seconds of
            // subscribing.
            await Step(UpgradeRequest.DetachWaitForNotifyRemoved, Text.DetachWaitForNotifyRemovedOperation(), Text.DetachWaitForNotifyRemovedTimeout(), DeviceError.Timeout, async () => await removed != null);

            SelbeVioDeviceInfo dfuInfo = null;
            Progress(UpgradeRequest.DetachWaitForNotifyAttached, Text.DetachWaitForNotifyAttachedOperation());
            // Await binds tighter than ??, so when the arrival wait times out, the first DFU
            // device already listed is used instead.
            dfuInfo = await attached ?? service.DfuDevices.FirstOrDefault();
            if (dfuInfo == null)
            {
                // The DFU device did not show up: reinstall the driver and look once more.
                await Step(UpgradeRequest.UninstallAndRescan, Text.UninstallAndRescanOperation(), Text.UninstallAndRescanFailed(), DeviceError.NotFound, async () =>
                    (await service.UninstallAndRescanAsync(RunUsbUninstallerAsApp)).Successful);
                // After the reinstall only the current DFU list is checked, with no further wait.
                dfuInfo = service.DfuDevices.FirstOrDefault();
            }

            if (dfuInfo == null)
            {
                throw new StepException(UpgradeRequest.DetachWaitForNotifyAttached, DeviceError.Timeout, Text.DetachWaitForNotifyAttachedTimeout());
            }

            return dfuInfo.DevicePath;
        }

        /// <summary>
        /// Waits for the DFU device to go and the upgraded device to come back in normal mode,
        /// then checks that it answers. Returns its path.
        /// </summary>
        private async Task<string> ReturnToAppAsync(UpgradeDeviceInfo device, string dfuPath)
        {
            mainRequest = UpgradeRequest.ReturnWaitForNotifyAttached;
            // The leave and close have already been sent when these subscriptions start, so the
            // removal may already have happened. The check below therefore also passes when the
            // DFU path is simply no longer listed.
            var attached = WaitFor(service.DeviceInsertedObservable, i => i.DeviceMode == DeviceMode.Normal, AttachedTimeout);
            var removed = WaitFor(service.DeviceRemovedObservable, i => Same(i.DevicePath, dfuPath), DetachRemovedTimeout);

            Progress(UpgradeRequest.ReturnWaitForNotifyRemoved, Text.ReturnWaitForNotifyRemovedOperation());
            // The step fails only when no removal was seen and the DFU path is still listed.
            if (await removed == null && service.DfuDevices.Any(d => Same(d.DevicePath, dfuPath)))
            {
                throw new StepException(UpgradeRequest.ReturnWaitForNotifyRemoved, DeviceError.Timeout, Text.ReturnWaitForNotifyRemovedTimeout());
            }

            Progress(UpgradeRequest.ReturnWaitForNotifyAttached, Text.ReturnWaitForNotifyAttachedOperation());
            // Null after 30 seconds without a normal-mode arrival; the search step below then
            // looks at the current list.
            var appInfo = await attached;

            await Step(UpgradeRequest.SearchForAppDevice, Text.SearchForAppDeviceOperation(), Text.SearchForAppDeviceFailed(), DeviceError.NotFound, () =>
            {
                // The fallback takes a HID device at the original path or one whose name matches
                // the device's media name.
                appInfo = appInfo ?? service.HidDevices.FirstOrDefault(d => Same(d.DevicePath, device.DevicePath) || SelbeVioUtil.IsMediaMatch(d.DeviceName, device.DeviceName));
                return Task.FromResult(appInfo != null);
            });

            await Step(UpgradeRequest.CheckForAppDevice, Text.CheckForAppDeviceOperation(), Text.CheckForAppDeviceFailed(), DeviceError.NotFound, async () =>
            {
                var app = await service.GetDeviceAsync(appInfo.DevicePath, true, ConnectionType.HID);
                // A successful revision read within the detach timeout is taken to mean the
                // upgraded device answers.
                return app != null && (await app.ReadRevisionNumberDataAsync(DetachRequestTimeout, CancellationToken.None)).Successful;
            });

            // This path becomes lastPath, and after the last device it is the path published with
            // completion.
            return appInfo.DevicePath;
        }

        /// <summary>
        /// Writes one image: selects its memory, maps its elements onto the memory's pages,
        /// erases those pages, writes every element block by block and reads it back to compare.
        /// </summary>
        private async Task WriteImageAsync(UpdateDevice dfu, DFUTarget target)
        {
            // The target's alternate setting selects which memory the image is written to.
            await Step(UpgradeRequest.SelectAlternateConfiguration, Text.SelectAlternateConfigurationOperation(), Text.SelectAlternateConfigurationFailed(), DeviceError.DeviceRefused,
                async () => (await dfu.SelectAlternateSettingAsync(target.AlternateSetting)).Successful);

            string layout = null;
            await Step(UpgradeRequest.GetDFUDescriptor, Text.GetDFUDescriptorOperation(), Text.GetDFUDescriptorFailed(), DeviceError.TransferFailed, async () =>
            {
                var result = await dfu.GetMemoryLayoutAsync(target.AlternateSetting);
                // The descriptor bytes are read as ASCII text in the form ParseLayout expects.
                layout = System.Text.Encoding.ASCII.GetString(result.Data);
                return result.Successful;
            });

            List<MemoryPage> pages = null;
            await Step(UpgradeRequest.CreateMappingFromDevice, Text.CreateMappingFromDeviceOperation(), Text.CreateMappingFromDeviceFailed(), DeviceError.InvalidFile, () =>
            {
                // A null from either parsing or mapping fails the step with InvalidFile.
                pages = MapElements(ParseLayout(layout), target.Elements);
                return Task.FromResult(pages != null);
            });

            await Step(UpgradeRequest.EnsureIdleMode, Text.EnsureIdleModeOperation(), Text.EnsureIdleModeFailed(), DeviceError.DeviceRefused, async () => (await dfu.EnsureIdleAsync()).Successful);

            // Erase
            progress.StepOperation = UpgradeOperation.Erase;
            // The whole image is refused if any page it covers is not erasable, before any page is
            // erased.
            await Step(UpgradeRequest.PrepareEraseImage, Text.PrepareEraseImageOperation(), Text.ErasePreparationFailed(), DeviceError.DeviceRefused,
                () => Task.FromResult(pages.All(p => p.Erasable)));
            for (int i = 0; i < pages.Count; i++)
            {
                // Current is 1-based for the texts; the page index is current minus 1.
                int current = i + 1;
                progress.StepPercentage = 100.0 * i / pages.Count;
                await Step(UpgradeRequest.Erase, Text.EraseBlockOperation(current, pages.Count), Text.EraseBlockFailed(current, pages.Count), DeviceError.TransferFailed,
                    async () => (await dfu.ErasePageAsync(pages[current - 1].Address)).Successful);
            }
            Progress(UpgradeRequest.Erase, Text.EraseComplete());

            // Write
            progress.StepOperation = UpgradeOperation.Dnload;
            // Built once, then reused for both writing and read-back, so both passes use the same
            // block numbers and data.
            var blocks = Blocks(target.Elements).ToList();
            await Step(UpgradeRequest.PrepareDnloadImage, Text.PrepareDnloadImageOperation(), Text.DnloadPreparationFailed(), DeviceError.DeviceRefused, async () => (await dfu.EnsureIdleAsync()).Successful);
            for (int i = 0; i < blocks.Count; i++)
            {
                var block = blocks[i];
                int current = i + 1;
                progress.StepPercentage = 100.0 * i / blocks.Count;
                await Step(UpgradeRequest.Dnload, Text.DnloadBlockOperation(current, blocks.Count), Text.DnloadBlockFailed(current, blocks.Count), DeviceError.TransferFailed, async () =>
                {
                    // The address pointer is set only before block 2, the first block of each
                    // element. Under DfuSe, block n lands at the pointer plus (n − 2) transfer
                    // sizes.
                    if (block.Number == 2 && (await dfu.SetAddressPointerAsync(block.Start)).Failed)
                    {
                        return false;
                    }
                    return (await dfu.DownloadAsync(block.Number, block.Data)).Successful;
                });
            }
            Progress(UpgradeRequest.Dnload, Text.DnloadComplete());

            // Read back and compare
            progress.StepOperation = UpgradeOperation.Upload;
            await Step(UpgradeRequest.PrepareUploadImage, Text.PrepareUploadImageOperation(), Text.UploadPreparationFailed(), DeviceError.DeviceRefused, async () => (await dfu.EnsureIdleAsync()).Successful);
            for (int i = 0; i < blocks.Count; i++)
            {
                var block = blocks[i];
                int current = i + 1;
                progress.StepPercentage = 100.0 * i / blocks.Count;
                byte[] read = null;
                await Step(UpgradeRequest.Upload, Text.UploadBlockOperation(current, blocks.Count), Text.UploadBlockFailed(current, blocks.Count), DeviceError.TransferFailed, async () =>
                {
                    // On read-back each element restarts the same way: idle, set the pointer, then
                    // idle again before reading block 2.
                    if (block.Number == 2 && ((await dfu.EnsureIdleAsync()).Failed || (await dfu.SetAddressPointerAsync(block.Start)).Failed || (await dfu.EnsureIdleAsync()).Failed))
                    {
                        return false;
                    }
                    // Requests exactly as many bytes as were written in this block.
                    var upload = await dfu.UploadAsync(block.Number, block.Data.Length);
                    read = upload.Data;
                    return upload.Successful;
                });
                // Byte-for-byte comparison. A short read fails it, and a null read throws inside
                // SequenceEqual, which Step turns into VerifyFailed.
                await Step(UpgradeRequest.VerifyUpgrade, Text.VerifyUpgradeOperation(), Text.VerifyUpgradeFailed(), DeviceError.VerifyFailed,
                    () => Task.FromResult(read.SequenceEqual(block.Data)));
            }
            Progress(UpgradeRequest.Upload, Text.UploadComplete());
            // Leaves the device idle so the next image or the finalize step starts from a known
            // state.
            await Step(UpgradeRequest.EnsureIdleMode, Text.EnsureIdleModeOperation(), Text.EnsureIdleModeFailed(), DeviceError.DeviceRefused, async () => (await dfu.EnsureIdleAsync()).Successful);
            progress.StepOperation = UpgradeOperation.None;
        }

        #endregion

        #region Memory mapping

        /// <summary>
        /// One erasable page of device memory.
        /// </summary>
        internal class MemoryPage
        {
            public uint Address;
            public uint Size;
            public bool Erasable;
        }

        /// <summary>
        /// One download block of an element: block numbers start at 2 for each element, whose
        /// start address is set before its first block.
        /// </summary>
        internal class Block
        {
            public uint Start;
            public ushort Number;
            public byte[] Data;
        }

        /// <summary>
        /// Reads a DfuSe memory layout, "@name/0xADDRESS/COUNT*SIZEu,COUNT*SIZEu...": for each
        /// sector group its count, size (unit B, K or M) and a type letter (a to g; bit 1 set
        /// means erasable). Null when the text is no such layout.
        /// </summary>
        internal static List<MemoryPage> ParseLayout(string layout)
        {
            // For example, "@Flash/0x08000000/2*16Ka,1*64Kg" gives two 16384-byte pages at
            // 0x08000000 and 0x08004000 that are not erasable, then one 65536-byte erasable page
            // at 0x08008000.
            if (string.IsNullOrEmpty(layout) || layout[0] != '@')
            {
                return null;
            }
            var parts = layout.Split('/');
            if (parts.Length < 3)
            {
                return null;
            }

            var pages = new List<MemoryPage>();
            // Address and sector list come in pairs after the name, so p walks 1, 3, 5, and so on;
            // a trailing address with no list after it is ignored.
            for (int p = 1; p + 1 < parts.Length; p += 2)
            {
                var addressText = parts[p].Trim();
                if (!addressText.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ||
                    !uint.TryParse(addressText.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint address))
                {
                    return null;
                }

                foreach (var group in parts[p + 1].Split(','))
                {
                    var g = group.Trim();
                    int star = g.IndexOf('*');
                    // At least one count digit must come before the star, with room after it for a
                    // size digit and the type letter.
                    if (star < 1 || g.Length < star + 3 || !int.TryParse(g.Substring(0, star), out int count))
                    {
                        return null;
                    }
                    char type = g[g.Length - 1];
                    char unit = g[g.Length - 2];
                    // The size digits end before the unit letter, or before the type letter when
                    // no unit is given. For example, "16Ka" gives 2 digits and "512a" gives 3.
                    int digits = char.IsDigit(unit) ? g.Length - star - 2 : g.Length - star - 3;
                    if (!uint.TryParse(g.Substring(star + 1, digits), out uint size))
                    {
                        return null;
                    }
                    // K multiplies by 1024 and M by 1048576; any other unit letter leaves the size
                    // in bytes.
                    size *= unit == 'K' ? 1024u : unit == 'M' ? 1024u * 1024u : 1u;
                    // Letter a is 1, b is 2, and so on up to g at 7, so b, c, f and g are erasable
                    // while a, d and e are not.
                    bool erasable = type >= 'a' && type <= 'g' && (((type - 'a' + 1) & 0x2) != 0);
                    for (int i = 0; i < count; i++)
                    {
                        pages.Add(new MemoryPage() { Address = address, Size = size, Erasable = erasable });
                        // Pages in a group follow each other, so each one starts where the
                        // previous one ends.
                        address += size;
                    }
                }
            }
            return pages;
        }

        /// <summary>
        /// The pages the elements cover, in address order; null when an element lies outside the
        /// memory.
        /// </summary>
        internal static List<MemoryPage> MapElements(List<MemoryPage> pages, IEnumerable<ELEMENT> elements)
        {
            if (pages == null)
            {
                return null;
            }
            var used = new List<MemoryPage>();
            foreach (var element in elements)
            {
                ulong start = element.dwElementAddress;
                // Kept as ulong so that start plus size cannot wrap.
                ulong end = start + element.dwElementSize;
                ulong covered = start;
                // Every page that overlaps the element, in address order; a zero-size element
                // overlaps none and adds nothing.
                foreach (var page in pages.Where(p => p.Address + (ulong)p.Size > start && p.Address < end).OrderBy(p => p.Address))
                {
                    // A gap between the covered bytes and the next page means part of the element
                    // has no memory.
                    if (page.Address > covered)
                    {
                        return null;
                    }
                    covered = page.Address + (ulong)page.Size;
                    // A page shared by two elements is listed once.
                    if (!used.Contains(page))
                    {
                        used.Add(page);
                    }
                }
                // For example, an element of 0x5000 bytes at 0x08000000 over 16 KB pages reaches
                // 0x08008000, which is past its end, so it maps onto two pages.
                if (covered < end)
                {
                    return null;
                }
            }
            return used.OrderBy(p => p.Address).ToList();
        }

        internal static IEnumerable<Block> Blocks(IEnumerable<ELEMENT> elements)
        {
            foreach (var element in elements)
            {
                int size = (int)element.dwElementSize;
                // If TransferSize were 2048, a 5000-byte element would give blocks 2, 3 and 4
                // holding 2048, 2048 and 904 bytes.
                for (int offset = 0, number = 2; offset < size; offset += UpdateDevice.TransferSize, number++)
                {
                    int length = Math.Min(UpdateDevice.TransferSize, size - offset);
                    var data = new byte[length];
                    Array.Copy(element.Data, offset, data, 0, length);
                    // Every block keeps the element's start address, which is used only when the
                    // block is number 2.
                    yield return new Block() { Start = element.dwElementAddress, Number = (ushort)number, Data = data };
                }
            }
        }

        #endregion

        #region Helpers

        private static bool Same(string path1, string path2)
        {
            return string.Equals(path1, path2, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The first notification that matches within the timeout, or null.
        /// </summary>
        private static async Task<SelbeVioDeviceInfo> WaitFor(IObservable<SelbeVioDeviceInfo> source, Func<SelbeVioDeviceInfo, bool> match, TimeSpan timeout)
        {
            try
            {
                // Returns null on timeout. Other errors, such as the source completing without a
                // match, propagate to the caller.
                return await source.Where(match).FirstAsync().Timeout(timeout);
            }
            catch (TimeoutException)
            {
                return null;
            }
        }

        private void Progress(UpgradeRequest request, string activity)
        {
            progress.StepActivity = activity;
            PublishProgress();
        }

        private void PublishProgress()
        {
            // Publishes a copy, so later changes to the shared progress object do not reach
            // earlier subscribers.
            progressSubject.OnNext(progress.Clone());
        }

        /// <summary>
        /// Runs one step, publishing its activity first; a step that fails or throws ends the
        /// upgrade with its failure text.
        /// </summary>
        private async Task Step(UpgradeRequest request, string activity, string failure, DeviceError error, Func<Task<bool>> action)
        {
            // The activity is published before the action runs, so observers see which step is in
            // progress or which one hung.
            Progress(request, activity);
            bool ok;
            try
            {
                ok = await action();
            }
            catch (StepException)
            {
                // A StepException from inside the action keeps its own request and error.
                throw;
            }
            catch (Exception)
            {
                // Any other exception counts as a plain failure and is reported with this step's
                // failure text.
                ok = false;
            }
            if (!ok)
            {
                throw new StepException(request, error, failure);
            }
        }

        #endregion

        /// <summary>
        /// Disposes the subjects without completing them first.
        /// </summary>
        public void Dispose()
        {
            progressSubject.Dispose();
            errorSubject.Dispose();
            completeSubject.Dispose();
            running.Dispose();
            fileOpen.Dispose();
            dfuVersion.Dispose();
        }
    }
}
