/*
 * Tracks SelbeVio HID, DFU and serial (UART) devices and exposes them as filtered lists and Rx
 * event streams. Initialize connects an IDeviceNotification's attach and remove streams to private
 * handlers, registers the HID and DFU interface GUIDs, and fills three caches. InfoCache holds
 * device descriptions keyed by path. DeviceCache holds weakly referenced device objects.
 * SerialCache holds one SerialPortConfiguration per port name. The handlers, Start, Stop and
 * UninstallAndRescanAsync all check Running. GetDevice hands out a device only when InfoCache has
 * a matching entry, and serial devices enter InfoCache only through ConfigureSerialDevice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading.Tasks;
using SelbeVio.Upgrade;

namespace SelbeVio.Services
{
    /// <summary>
    /// SelbeVio HID Device Service
    /// </summary>
    public class SelbeVioService: ISelbeVioService, IDisposable
    {
        #region Private
        /// <summary>
        /// Owns the subjects and the notification subscriptions. It also owns the
        /// DeviceNotification when a constructor creates one itself. Everything here is released
        /// together in Dispose.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Directory searched for UsbUninstaller.exe; it is also passed to every device object the
        /// caches create.
        /// </summary>
        private string applicationPath;
        /// <summary>
        /// May be null; the save and restore around the external uninstaller are then skipped.
        /// </summary>
        private ISelbeVioFocus focus;
        private IDeviceNotification notification;

        /// <summary>
        /// Subjects behind the public observables. OnNext runs subscribers synchronously on the
        /// thread of whichever handler or public method raises the event.
        /// </summary>
        private Subject<SelbeVioDeviceInfo> deviceInsertedObservable;
        private Subject<SelbeVioDeviceInfo> deviceRemovedObservable;
        private Subject<SelbeVioRefreshType> deviceRefreshObservable;
        private Subject<SerialPortConfiguration> serialPortInsertedObservable;
        private Subject<SerialPortConfiguration> serialPortRemovedObservable;

        private InfoCache infoCache;
        private DeviceCache deviceCache;
        private SerialCache serialPortCache;

        /// <summary>
        /// Result codes placed in UninstallAndRescanAsyncResult, and returned by RunProcessAsync
        /// when the helper process cannot supply an exit code.
        /// </summary>
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_INVALID_OPERATION = 4317;
        private const int ERROR_GEN_FAILURE = 0x1F;
        private const int ERROR_NOT_SUPPORTED = 50;
        private const int ERROR_UAC_PROMPT_CANCELED = -2147467259;
        #endregion

        #region Constructor
        /// <inheritdoc />
        public SelbeVioService()
        {
            // A notification source created here belongs to the service, so it goes into
            // disposables. The overloads that take an IDeviceNotification leave its disposal to
            // the caller.
            var oDeviceNotification = new DeviceNotification();
            disposables.Add(oDeviceNotification);
            Initialize(GetApplicationPath(), oDeviceNotification);
        }

        /// <inheritdoc />
        public SelbeVioService(ISelbeVioFocus focus)
        {
            var oDeviceNotification = new DeviceNotification();
            disposables.Add(oDeviceNotification);
            Initialize(GetApplicationPath(), oDeviceNotification, focus);
        }

        /// <inheritdoc />
        public SelbeVioService(IDeviceNotification notification)
        {
            Initialize(GetApplicationPath(), notification);
        }

        /// <inheritdoc />
        public SelbeVioService(IDeviceNotification notification, ISelbeVioFocus focus)
        {
            Initialize(GetApplicationPath(), notification, focus);
        }

        /// <inheritdoc />
        public SelbeVioService(string applicationPath)
        {
            var oDeviceNotification = new DeviceNotification();
            disposables.Add(oDeviceNotification);
            Initialize(applicationPath, oDeviceNotification);
        }

        /// <inheritdoc />
        public SelbeVioService(string applicationPath, ISelbeVioFocus focus)
        {
            var oDeviceNotification = new DeviceNotification();
            disposables.Add(oDeviceNotification);
            Initialize(applicationPath, oDeviceNotification, focus);
        }

        /// <inheritdoc />
        public SelbeVioService(string applicationPath, IDeviceNotification notification)
        {
            Initialize(applicationPath, notification);
        }

        /// <inheritdoc />
        public SelbeVioService(string applicationPath, IDeviceNotification notification, ISelbeVioFocus focus)
        {
            Initialize(applicationPath, notification, focus);
        }
        #endregion

        #region Setup
        /// <summary>
        /// Used when no path is supplied: the folder holding the entry assembly.
        /// </summary>
        private static string GetApplicationPath()
        {
            var assembly = Assembly.GetEntryAssembly();
            var path = Path.GetDirectoryName(assembly.Location);
            return path;
        }

        /// <summary>
        /// Subjects are created before the subscriptions whose handlers raise them, and the
        /// subscriptions exist before Register is called. Until Running is set at the end, every
        /// handler returns at once. Devices plugged in during this method are therefore covered
        /// only by the enumerations below.
        /// </summary>
        private void Initialize(string applicationPath, IDeviceNotification notification, ISelbeVioFocus focus = null)
        {
            this.applicationPath = applicationPath;
            this.notification = notification;
            this.focus = focus;

            disposables.Add(deviceInsertedObservable = new Subject<SelbeVioDeviceInfo>());
            disposables.Add(deviceRemovedObservable = new Subject<SelbeVioDeviceInfo>());
            disposables.Add(deviceRefreshObservable = new Subject<SelbeVioRefreshType>());
            disposables.Add(serialPortInsertedObservable = new Subject<SerialPortConfiguration>());
            disposables.Add(serialPortRemovedObservable = new Subject<SerialPortConfiguration>());

            disposables.Add(this.notification.DeviceAttachedObservable.Subscribe(OnDeviceNotifyAttached));
            disposables.Add(this.notification.DeviceRemovedObservable.Subscribe(OnDeviceNotifyRemoved));
            disposables.Add(this.notification.SerialPortAttachedObservable.Subscribe(OnSerialPortNotifyAttached));
            disposables.Add(this.notification.SerialPortRemovedObservable.Subscribe(OnSerialPortNotifyRemoved));

            this.notification.Register(SelbeVioDetect.HidGuid);
            this.notification.Register(SelbeVioDetect.DfuGuid);

            deviceCache = new DeviceCache(applicationPath);
            infoCache = new InfoCache();
            infoCache.AddRange(SelbeVioDetect.EnumerateHidDeviceInfo());
            infoCache.AddRange(SelbeVioDetect.EnumerateDfuDeviceInfo());

            serialPortCache = new SerialCache();
            // Only port names are loaded here; no serial device reaches infoCache until
            // ConfigureSerialDevice is called.
            serialPortCache.AddRange(System.IO.Ports.SerialPort.GetPortNames()); 

            Running = true;
        }
        #endregion

        #region Public Properties
        /// <inheritdoc />
        public bool Running { get; private set; }

        /// <inheritdoc />
        public IList<SelbeVioDeviceInfo> AllDevices
        {
            // Each list property filters a snapshot taken under the cache lock. The returned list
            // is new, but its items are the cached objects themselves, so changes made to them
            // show up in the cache.
            get { return infoCache.GetList(info => true); }
        }

        /// <inheritdoc />
        public IList<SelbeVioDeviceInfo> HidDevices
        {
            get { return infoCache.GetList(info => info.DeviceMode == DeviceMode.Normal && info.ConnectionType == ConnectionType.HID); }
        }

        /// <inheritdoc />
        public IList<SelbeVioDeviceInfo> DfuDevices
        {
            // Takes every mode except Normal and the enum's default value, so an entry whose
            // DeviceMode was left at its default is excluded.
            get { return infoCache.GetList(info => info.DeviceMode != DeviceMode.Normal && info.DeviceMode != default(DeviceMode)); }
        }

        /// <inheritdoc />
        public IList<SelbeVioDeviceInfo> UartDevices
        {
            get { return infoCache.GetList(info => info.DeviceMode == DeviceMode.Normal && info.ConnectionType == ConnectionType.UART); }
        }

        /// <inheritdoc />
        public IList<SerialPortConfiguration> AllSerialPorts
        {
            get { return serialPortCache.GetList(port => true); }
        }

        /// <inheritdoc />
        public IList<SerialPortConfiguration> OpenSerialPorts
        {
            get { return serialPortCache.GetList(port => port.OpenPort); }
        }

        /// <inheritdoc />
        public IList<SerialPortConfiguration> ConfiguredSerialPorts
        {
            // This is the list GetDevice searches for UART paths. A port joins it when
            // ConfigureSerialDevice copies a PortConfiguration onto its cached entry.
            get { return serialPortCache.GetList(port => port.PortConfiguration != null); }
        }
        #endregion

        #region Events
        /// <inheritdoc />
        public IObservable<SelbeVioDeviceInfo> DeviceInsertedObservable
        {
            get { return deviceInsertedObservable; }
        }

        /// <inheritdoc />
        public IObservable<SelbeVioDeviceInfo> DeviceRemovedObservable
        {
            get { return deviceRemovedObservable; }
        }

        /// <inheritdoc />
        public IObservable<SelbeVioRefreshType> DeviceRefreshObservable
        {
            get { return deviceRefreshObservable; }
        }

        /// <inheritdoc />
        public IObservable<SerialPortConfiguration> SerialPortInsertedObservable
        {
            get { return serialPortInsertedObservable; }
        }

        /// <inheritdoc />
        public IObservable<SerialPortConfiguration> SerialPortRemovedObservable
        {
            get { return serialPortRemovedObservable; }
        }
        #endregion

        #region Start & Stop Monitoring
        /// <inheritdoc />
        public void Start()
        {
            // Start only does work after Stop, or while a rescan has Running cleared; the
            // enumerations below then refill the emptied caches.
            if (Running)
            {
                return;
            }

            infoCache.AddRange(SelbeVioDetect.EnumerateHidDeviceInfo());
            infoCache.AddRange(SelbeVioDetect.EnumerateDfuDeviceInfo());

            serialPortCache.AddRange(System.IO.Ports.SerialPort.GetPortNames());

            // Running is set before the refresh event is raised, so subscribers that react to it
            // find the caches filled and the handlers active.
            Running = true;

            // Serial ports are re-enumerated here as well.
            deviceRefreshObservable.OnNext(SelbeVioRefreshType.StopAndStart);
        }

        /// <inheritdoc />
        public void Stop()
        {
            if (!Running)
            {
                return;
            }

            // Running is cleared before the wait and before the caches are emptied, so a handler
            // that checks it from here on adds nothing. Notification registration stays active,
            // and events that arrive while stopped are dropped.
            Running = false;

            Task.Delay(100).GetAwaiter().GetResult();

            infoCache.RemoveAll();
            // Disposes every device object still alive, so an ISelbeVioDevice obtained earlier
            // from GetDevice is disposed after Stop.
            deviceCache.RemoveAll();
            serialPortCache.RemoveAll();
        }
        #endregion

        #region Get SelbeVio Info, Device
        /// <inheritdoc />
        public SelbeVioDeviceInfo GetInfo(string devicePath, ConnectionType connectionType)
        {
            // A null or empty path returns null without touching the cache.
            if (string.IsNullOrEmpty(devicePath))
            {
                return null;
            }

            // A HID request accepts a path that is valid for either HID or DFU devices. UART and
            // any other connection type skip validation and go straight to the cache lookup.
            switch (connectionType)
            {
                case ConnectionType.HID:
                {
                    //Make sure devicePath is valid
                    if (!SelbeVioDetect.HidDevicePathValid(devicePath))
                    {
                        // is devicePath for a DFU device?
                        if (SelbeVioDetect.DfuDevicePathValid(devicePath))
                        {
                            // Continue with DFU Device
                        }
                        else
                        { 
                        return null;
                    }
                }
                    break;
                }
                case ConnectionType.UART:
                    break;
            }
             
            // The lookup ignores case. On a miss TryGetValue leaves info null, which is what the
            // method returns.
            infoCache.TryGetValue(devicePath, out var info);
            return info;
        }

        /// <inheritdoc />
        public ISelbeVioDevice GetDevice(string devicePath, bool ensureDevice, ConnectionType connectionType)
        {
            ISelbeVioDevice device = null;

            if (string.IsNullOrEmpty(devicePath))
            {
                return null;
            }

            // Only HID and UART produce a device; any other connection type leaves device null.
            switch (connectionType)
            {
                // A HID request needs a path that passes HID validation, so DFU paths are refused
                // here, unlike in GetInfo. It also needs an existing InfoCache entry. DeviceCache
                // then returns the live object or builds a new one, and with ensureDevice it opens
                // an object that reports itself closed.
                case ConnectionType.HID:

                    //Make sure devicePath is valid
                    if (!SelbeVioDetect.HidDevicePathValid(devicePath))
                    {
                        return null;
                    }

                    //Make sure devicePath exists
                    if (!infoCache.TryGetValue(devicePath, out var hidInfo))
                    {
                        return null;
                    }

                    //Get device
                    device = deviceCache.GetOrAdd(devicePath, ensureDevice);

                    break;

                case ConnectionType.UART:
                    
                    // A UART request needs the port to appear in ConfiguredSerialPorts and its
                    // path to be in InfoCache; ConfigureSerialDevice sets up both. The open result
                    // written back through ensureDevice is not read afterwards, so the returned
                    // device may be closed.
                    SerialPortConfiguration serialPortConfig;
                    try
                    {
                        // First throws when no configured port has this name. The catch turns that
                        // into null, so an unconfigured port never yields a device.
                        serialPortConfig = ConfiguredSerialPorts.First(x => x.Name == devicePath);
                    }
                    catch (Exception)
                    {
                        return null;
                    }

                    //Make sure devicePath exists
                    if (!infoCache.TryGetValue(devicePath, out var serialInfo))
                    {
                        return null;
                    }

                    //Get device
                    device = deviceCache.GetOrAddSerialDevice(serialPortConfig, applicationPath, ref ensureDevice);

                    break;
            }

            return device;
        }
        #endregion

        #region Add and Remove serial devices
        /// <inheritdoc />
        public bool ConfigureSerialDevice(SerialPortConfiguration configuration)
        {
            // opened starts as true so that GetOrAddSerialDevice tries to open the device. It
            // comes back false when that open returns false or throws.
            bool result = false;
            bool opened = true;

            // A null configuration returns false with no side effects.
            if (configuration != null)
            {
                ISelbeVioDevice device = deviceCache.GetOrAddSerialDevice(configuration, applicationPath, ref opened);
                if (device != null)
                {
                    // After a failed open the cached device object is removed and disposed, and
                    // result later takes the false value of opened.
                    if (!opened)
                    {
                        // failed to open the device, remove it from the cache
                        deviceCache.Remove(configuration.Name);
                    }
                    else
                    {
                        // The uart device does not have a bootloader or manufacturer so it's spoofed using what is available.  
                        // The whole UART device is spoofed since the service does not now what is available to communicate 
                        // with without going through the device layer.

                        SelbeVioDeviceInfo info = new SelbeVioDeviceInfo()
                        {
                            DevicePath = device.DevicePath,
                            DeviceName = device.Name,
                            DeviceMode = DeviceMode.Normal,
                            DeviceVersion = device.Version,
                            DfuVersion = new SelbeVioVersion(),
                            SerialNumber = device.Serial,
                            SerialNumberIsDefault = Helpers.SerialNumberHelper.CheckIfSerialNumberDefault(device.Serial),
                            Manufacturer = string.Empty,
                            ConnectionType = ConnectionType.UART
                        };

                        // configuration.Name must already be a known serial port; otherwise the
                        // cached and opened device is removed again and the call returns false.
                        // SerialPortConfiguration is a reference type, so this updates the cached
                        // entry itself, which then appears in ConfiguredSerialPorts and becomes
                        // reachable through GetDevice.
                        var oTempSerialPort = AllSerialPorts.FirstOrDefault(x => x.Name == configuration.Name);
                        if (oTempSerialPort == null)
                        {
                            deviceCache.Remove(configuration.Name);
                            return false;
                        }
                        oTempSerialPort.PortConfiguration = configuration.PortConfiguration;

                        // Add replaces any earlier info for the same path. Configuring a port
                        // twice therefore leaves one entry but raises DeviceInserted again.
                        infoCache.Add(info);

                        deviceInsertedObservable.OnNext(info);
                    }

                    // Reached on both outcomes; the result is true only when the device opened and
                    // was registered.
                    result = opened;
                }
            }

            return result;
        }

        /// <inheritdoc />
        public bool DisconnectSerialDevice(string devicePath)
        {
            // Works for any path in InfoCache, not only UART paths. The serial port entry and its
            // PortConfiguration stay in SerialCache, so ConfiguredSerialPorts still lists the
            // port.
            bool result = false;

            // check that the device exists in the list
            if (infoCache.GetList(d => d.DevicePath == devicePath).Count > 0)
            {
                SelbeVioDeviceInfo info = infoCache.Remove(devicePath);
                if (info != null)
                {
                    deviceCache.Remove(devicePath);

                    deviceRemovedObservable.OnNext(info);

                    result = true;
                }
            }

            return result;
        }
        #endregion

        #region Uninstall and Rescan

        /// <summary>
        /// Starts filename through the shell with the "runas" verb and returns a task that
        /// completes with the process exit code. The task never faults: exceptions from Start, or
        /// from reading ExitCode, become result codes instead.
        /// </summary>
        private static Task<int> RunProcessAsync(string filename, string arguments)
        {
            // UseShellExecute is required for Verb to take effect, and EnableRaisingEvents is
            // required for Exited to fire.
            var process = new Process { StartInfo = new ProcessStartInfo(filename, arguments) { UseShellExecute = true, Verb = "runas", WindowStyle = ProcessWindowStyle.Hidden }, EnableRaisingEvents = true };
            var tcs = new TaskCompletionSource<int>();
            EventHandler handler = null;
            // Runs once, when the process exits. ExitCode is read before the handler unhooks
            // itself and disposes the process, because ExitCode cannot be read after Dispose.
            handler = (sender, args) =>
            {
                int result;
                try
                {
                    result = process.ExitCode;
                }
                catch (NotSupportedException)
                {
                    result = ERROR_NOT_SUPPORTED;
                }
                catch (InvalidOperationException)
                {
                    result = ERROR_INVALID_OPERATION;
                }
                catch (Exception)
                {
                    result = ERROR_GEN_FAILURE;
                }

                process.Exited -= handler;
                process.Dispose();
                tcs.SetResult(result);
            };
            process.Exited += handler;
            try
            {
                process.Start();
            }
            catch (System.ComponentModel.Win32Exception w32ex)
              {
                // Start failed, so Exited will never fire; the handler is detached and the task is
                // completed here instead. A Win32Exception also covers a refused elevation prompt.
                process.Exited -= handler;
                process.Dispose();
              tcs.SetResult(w32ex.ErrorCode);
            }
            catch (InvalidOperationException)
            {
                process.Exited -= handler;
                process.Dispose();
                tcs.SetResult(ERROR_INVALID_OPERATION);
            }
            catch (Exception)
            {
                process.Exited -= handler;
                process.Dispose();
                tcs.SetResult(ERROR_GEN_FAILURE);
            }

            return tcs.Task;
        }

        /// <inheritdoc />
        public UninstallAndRescanAsyncResult UninstallAndRescan(bool runAsExternalApp)
        {
            // Blocks the caller until the async version finishes; an empty path stands for no
            // specific device.
            return CallSynchronous(async () => { return await UninstallAndRescanAsync(string.Empty, runAsExternalApp); });
        }

        /// <inheritdoc />
        public UninstallAndRescanAsyncResult UninstallAndRescan(string devicePath, bool runAsExternalApp)
        {
            return CallSynchronous(async () => { return await UninstallAndRescanAsync(devicePath, runAsExternalApp); });
        }

        /// <inheritdoc />
        public Task<UninstallAndRescanAsyncResult> UninstallAndRescanAsync(bool runAsExternalApp)
        {
            return UninstallAndRescanAsync(string.Empty, runAsExternalApp);
        }

        /// <inheritdoc />
        public async Task<UninstallAndRescanAsyncResult> UninstallAndRescanAsync(string devicePath, bool runAsExternalApp)
        {
            // success starts true and any failing step clears it; win32ErrorCode keeps the code of
            // the last step that failed.
            bool success = true;
            bool reboot = false;
            int win32ErrorCode = ERROR_SUCCESS;

            // temporarily release devices so that device can be replaced
            bool stopAndStart = Running;
            // Only a running service releases its caches here. stopAndStart records this, so the
            // end of the method restores the same state.
            if (stopAndStart)
            {
                Running = false;
                await Task.Delay(100);

                infoCache.RemoveAll();
                // Device objects are disposed here, before the uninstall runs; serialPortCache is
                // left untouched.
                deviceCache.RemoveAll();
            }

            if (runAsExternalApp)
            {
                // The helper must be in applicationPath. When it is missing, the call fails with
                // ERROR_INVALID_OPERATION and nothing is run.
                string sHelperApp = Path.Combine(applicationPath, "UsbUninstaller.exe");
                if (File.Exists(sHelperApp))
                {
                    focus?.Save();
                    // Quotes are stripped from the path before it is wrapped in quotes, so it
                    // reaches the helper as one argument: a"b becomes "ab". An empty path passes
                    // no argument. Any non-zero result counts as failure, including the codes
                    // RunProcessAsync maps exceptions to.
                    win32ErrorCode = await RunProcessAsync(sHelperApp, string.IsNullOrEmpty(devicePath) ? string.Empty : "\"" + devicePath.Replace("\"", string.Empty) + "\"");
                    focus?.Restore();

                    if (win32ErrorCode != ERROR_SUCCESS)
                    {
                        success = false;
                    }
                }
                else
                {
                    success = false;
                    win32ErrorCode = ERROR_INVALID_OPERATION;
                }
            }
            else
            {
                // An empty devicePath is passed on as null. reboot is only ever set on this
                // in-process branch; the external branch leaves it false.
                UninstallAsyncResult uninstall = await SelbeVioDetect.UninstallAsync(string.IsNullOrEmpty(devicePath) ? null : devicePath);

                if (uninstall.Failed)
                {
                    success = false;
                    win32ErrorCode = uninstall.Win32ErrorCode;
                }

                reboot = uninstall.Reboot;

                // The rescan runs even after a failed uninstall. If both steps fail, the scan's
                // code overwrites the uninstall's: uninstall 5 then scan 13 returns 13, with
                // success false.
                ScanForHardwareChangesAsyncResult scan = await SelbeVioDetect.ScanForHardwareChangesAsync();

                if (scan.Failed)
                {
                    success = false;
                    win32ErrorCode = scan.Win32ErrorCode;
                }
            }

            // re-create devices
            if (stopAndStart)
            {
                // Only the HID and DFU enumerations are reloaded. UART infos cleared above come
                // back only through a new ConfigureSerialDevice call, and GetDevice creates device
                // objects again on demand.
                infoCache.AddRange(SelbeVioDetect.EnumerateHidDeviceInfo());
                infoCache.AddRange(SelbeVioDetect.EnumerateDfuDeviceInfo());

                Running = true;

                deviceRefreshObservable.OnNext(SelbeVioRefreshType.UninstallAndRescan);
            }

            var result = new UninstallAndRescanAsyncResult(success, reboot, win32ErrorCode);

            return result;
        }
        #endregion

        #region Async wrappers
        /// <inheritdoc />
        public async Task<SelbeVioDeviceInfo> GetInfoAsync(string devicePath, ConnectionType connectionType)
        {
            // no point making this function async, just direct all traffic to sync
            return await Task.Run(() => { return GetInfo(devicePath, connectionType); });
        }

        /// <inheritdoc />
        public async Task<ISelbeVioDevice> GetDeviceAsync(string devicePath, bool ensureDevice, ConnectionType connectionType)
        {
            // no point making this function async, just direct all traffic to sync
            return await Task.Run(() => { return GetDevice(devicePath, ensureDevice, connectionType); });
        }

        /// <inheritdoc />
        public async Task<bool> ConfigureSerialDeviceAsync(SerialPortConfiguration configuration)
        {
            // Runs the blocking method on the thread pool; any exception surfaces when the task is
            // awaited.
            return await Task.Run(() => { return ConfigureSerialDevice(configuration); });
        }

        /// <inheritdoc />
        public async Task<bool> DisconnectSerialDeviceAsync(string devicePath)
        {
            return await Task.Run(() => { return DisconnectSerialDevice(devicePath); });
        }
        #endregion

        #region Device Notification
        /// <summary>
        /// HID validation is tried before DFU, so a path that passes both is treated as HID. A
        /// repeated attach for a known path replaces its info and raises DeviceInserted again. A
        /// null lookup result raises nothing.
        /// </summary>
        private void OnDeviceNotifyAttached(DeviceNotificationEventArgs e)
        {
            if (!Running)
            {
                return;
            }

            if (SelbeVioDetect.HidDevicePathValid(e.DevicePath))
            {
                var info = SelbeVioDetect.FindHidDeviceInfo(e.DevicePath);
                if (info != null)
                {
                    infoCache.Add(info);

                    deviceInsertedObservable.OnNext(info);
                }
            }
            else if (SelbeVioDetect.DfuDevicePathValid(e.DevicePath))
            {
                var info = SelbeVioDetect.FindDfuDeviceInfo(e.DevicePath);
                if (info != null)
                {
                    infoCache.Add(info);

                    deviceInsertedObservable.OnNext(info);
                }
            }
        }

        private void OnDeviceNotifyRemoved(DeviceNotificationEventArgs e)
        {
            if (!Running)
            {
                return;
            }

            // HID removal also drops and disposes the device object. The DFU branch removes only
            // the info, since GetDevice's HID branch builds objects only for paths that pass HID
            // validation.
            if (SelbeVioDetect.HidDevicePathValid(e.DevicePath))
            {
                SelbeVioDeviceInfo info = infoCache.Remove(e.DevicePath);
                if (info != null)
                {
                    deviceCache.Remove(e.DevicePath);

                    deviceRemovedObservable.OnNext(info);
                }
            }
            else if (SelbeVioDetect.DfuDevicePathValid(e.DevicePath))
            {
                // The removal event is raised only when the path was actually cached.
                SelbeVioDeviceInfo info = infoCache.Remove(e.DevicePath);
                if (info != null)
                {
                    deviceRemovedObservable.OnNext(info);
                }
            }
        }

        private void OnSerialPortNotifyAttached(string serialPort)
        {
            if (!Running)
            {
                return;
            }

            // Add returns true only for a port not yet cached, so a repeated attach neither
            // replaces the configuration nor raises an event. The new entry is then read back so
            // that the exact cached object is published.
            if (serialPortCache.Add(serialPort))
            {
                if (serialPortCache.TryGetValue(serialPort, out var info))
                {
                    serialPortInsertedObservable.OnNext(info);
                }
            }
        }

        private void OnSerialPortNotifyRemoved(string serialPort)
        {
            if (!Running)
            {
                return;
            }

            // check that the device exists in the list
            if (infoCache.GetList(d => d.DevicePath == serialPort).Count > 0)
            {
                // Present only when ConfigureSerialDevice registered a UART device on this port;
                // its device object is disposed along with the info.
                SelbeVioDeviceInfo info = infoCache.Remove(serialPort);
                if (info != null)
                {
                    deviceCache.Remove(serialPort);

                    deviceRemovedObservable.OnNext(info);
                }
            }

            // The port entry is removed after any UART device on it, so subscribers see
            // DeviceRemoved before SerialPortRemoved.
            var config = serialPortCache.Remove(serialPort);
            if (config != null)
            {
                serialPortRemovedObservable.OnNext(config);
            }
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Releases the notifications, subscriptions and caches
        /// </summary>
        public void Dispose()
        {
            // Unregistering comes before disposables.Dispose, which disposes the notification
            // object itself when the service created it.
            notification.Unregister(SelbeVioDetect.HidGuid);
            notification.Unregister(SelbeVioDetect.DfuGuid);

            // Disposing the subjects does not send OnCompleted to their subscribers.
            disposables.Dispose();

            // The device cache disposes every device still alive. Both caches are nulled, so a
            // second Dispose skips them.
            if (deviceCache != null)
            {
                deviceCache.Dispose();
                deviceCache = null;
            }

            if (infoCache != null)
            {
                infoCache.Dispose();
                infoCache = null;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Execute Task Async. Method will block until Task is complete.
        /// </summary>
        /// <typeparam name="TData">Data Type</typeparam>
        /// <param name="action">Action</param>
        /// <returns>Data Type</returns>
        protected static TData CallSynchronous<TData>(Func<Task<TData>> action)
        {
            // Task.Run moves the async work onto the thread pool, so its awaits resume there
            // rather than on the blocked caller's context. GetResult rethrows any exception
            // unwrapped.
            return Task.Run(action).GetAwaiter().GetResult();
        }
        #endregion

        #region DeviceInfoCache
        /// <summary>
        /// Map from device path to description, keyed case-insensitively, so "COM3" and "com3" are
        /// one entry. Every method except Dispose locks the cache instance itself.
        /// </summary>
        class InfoCache : IDisposable
        {
            Dictionary<string, SelbeVioDeviceInfo> cache;

            public InfoCache()
            {
                cache = new Dictionary<string, SelbeVioDeviceInfo>(StringComparer.InvariantCultureIgnoreCase);
            }

            public List<SelbeVioDeviceInfo> GetList(Func<SelbeVioDeviceInfo, bool> predicate)
            {
                lock (this)
                {
                    // ToList runs inside the lock, so the predicate is evaluated there. The caller
                    // gets a copy that later cache changes do not affect.
                    var list = (cache.Values.Where(predicate)).ToList();
                    return list;
                }
            }

            public bool TryGetValue(string path, out SelbeVioDeviceInfo info)
            {
                lock (this)
                {
                    return cache.TryGetValue(path, out info);
                }
            }

            /// <summary>
            /// Last write wins: an existing entry is removed first, so a duplicate path never
            /// throws. The key then takes the casing of the new info's path.
            /// </summary>
            public void Add(SelbeVioDeviceInfo info)
            {
                lock (this)
                {
                    if (cache.TryGetValue(info.DevicePath, out _))
                    {
                        cache.Remove(info.DevicePath);
                    }

                    cache.Add(info.DevicePath, info);
                }
            }

            /// <summary>
            /// Applies the same replace rule to each item. The whole batch runs under one lock, so
            /// other cache calls see none of it or all of it.
            /// </summary>
            public void AddRange(IEnumerable<SelbeVioDeviceInfo> list)
            {
                lock (this)
                {
                    foreach(var info in list)
                    {
                        if (cache.TryGetValue(info.DevicePath, out _))
                        {
                            cache.Remove(info.DevicePath);
                        }

                        cache.Add(info.DevicePath, info);
                    }
                }
            }

            /// <summary>
            /// Returns the removed description, or null when the path was not cached. Callers use
            /// the null to decide whether to raise a removal event.
            /// </summary>
            public SelbeVioDeviceInfo Remove(string path)
            {
                SelbeVioDeviceInfo info = null;

                lock (this)
                {
                    if (cache.TryGetValue(path, out info))
                    {
                        cache.Remove(path);
                    }
                }

                return info;
            }

            public void RemoveAll()
            {
                lock (this)
                {
                    cache.Clear();
                }
            }

            /// <summary>
            /// Takes no lock. Afterwards the dictionary is null, so any further call on this cache
            /// throws.
            /// </summary>
            public void Dispose()
            {
                if (cache != null)
                {
                    cache.Clear();

                    cache = null;
                }
            }
        }
        #endregion

        #region DeviceCache
        /// <summary>
        /// Holds device objects through weak references, keyed case-insensitively by path or port
        /// name. A device that nothing else references can be collected and is rebuilt on the next
        /// request. Lookup and creation run under the lock, while opening runs outside it.
        /// </summary>
        class DeviceCache : IDisposable
        {
            private string applicationPath;

            Dictionary<string, WeakReference<ISelbeVioDevice>> cache;

            public DeviceCache(string applicationPath)
            {
                this.applicationPath = applicationPath;
                cache = new Dictionary<string, WeakReference<ISelbeVioDevice>>(StringComparer.InvariantCultureIgnoreCase);
            }

            /// <summary>
            /// A live target is returned as the same object. A collected target is replaced by a
            /// new device stored in the existing WeakReference. When no matching HID device is
            /// found, the stale entry is dropped and null is returned.
            /// </summary>
            public ISelbeVioDevice GetOrAdd(string path, bool ensureOpen)
            {
                ISelbeVioDevice device;

                lock (this)
                {
                    if (cache.TryGetValue(path, out var weakReference))
                    {
                        if (!weakReference.TryGetTarget(out device))
                        {
                            device = CreateHidDevice(path);
                            if (device != null)
                            {
                                weakReference.SetTarget(device);
                            }
                            else
                            {
                                cache.Remove(path);
                            }
                        }
                    }
                    else
                    {
                        device = CreateHidDevice(path);
                        if (device != null)
                        {
                            weakReference = new WeakReference<ISelbeVioDevice>(device);
                            cache.Add(path, weakReference);
                        }
                    }
                }

                // ensureOpen only ever opens a device; a device that is already open is left as it
                // is.
                if (ensureOpen && device  != null && !device.IsOpen)
                {
                    device.OpenDevice();
                }

                return device; 
            }

            /// <summary>
            /// Caches the same way as GetOrAdd, keyed by configuration.Name. A live cached device
            /// is returned even when configuration differs from the one it was built with.
            /// ensureOpen comes back as OpenDevice's result, or false if opening threw. It stays
            /// unchanged when no open is attempted, for example true for a device that is already
            /// open.
            /// </summary>
            public ISelbeVioDevice GetOrAddSerialDevice(SerialPortConfiguration configuration, string applicationPath, ref bool ensureOpen)
            {
                ISelbeVioDevice device;
                string key = configuration.Name;

                lock (this)
                {
                    if (cache.TryGetValue(key, out var weakReference))
                    {
                        if (!weakReference.TryGetTarget(out device))
                        {
                            device = CreateSelbeVioSerialDevice(configuration, applicationPath);
                            if (device != null)
                            {
                                weakReference.SetTarget(device);
                            }
                            else
                            {
                                cache.Remove(key);
                            }
                        }
                    }
                    else
                    {
                        device = CreateSelbeVioSerialDevice(configuration, applicationPath);
                        if (device != null)
                        {
                            weakReference = new WeakReference<ISelbeVioDevice>(device);
                            cache.Add(key, weakReference);
                        }
                    }
                }

                try
                {
                    if (ensureOpen && device != null && !device.IsOpen)
                    {
                        ensureOpen = device.OpenDevice();
                    }

                    return device;
                }
                catch (Exception)
                {
                    ensureOpen = false;
                    return device;
                }
            }

            /// <summary>
            /// If the target is still alive the device is disposed. The method then forces a full
            /// collection and waits for finalizers, all while holding the lock, so it can block for
            /// the length of that collection.
            /// </summary>
            public void Remove(string path)
            {
                ISelbeVioDevice device = null;

                lock (this)
                {
                    if (cache.TryGetValue(path, out var weakReference))
                    {
                        weakReference.TryGetTarget(out device); 

                        cache.Remove(path);
                    }

                    device?.Dispose();

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }

            /// <summary>
            /// Does what Remove does for every entry; entries whose targets were already collected
            /// are simply dropped.
            /// </summary>
            public void RemoveAll()
            {
                lock (this)
                {
                    foreach(var weakReference in cache.Values)
                    {
                        if (weakReference.TryGetTarget(out var device))
                        {
                            device?.Dispose(); 
                        }
                    }

                    cache.Clear();

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }

            public void Dispose()
            {
                if (cache != null)
                { 
                    RemoveAll();

                    cache = null;
                }
            }

            /// <summary>
            /// Enumerates HID devices with the fixed vendor and product ids on every call. It keeps
            /// those on usage page 0xFF00 whose path matches, ignoring case;
            /// unchecked((short)0xFF00) is -256, matching the signed UsagePage field. Because
            /// Select is lazy, FirstOrDefault builds and opens a device only for the first match,
            /// and no match returns null.
            /// </summary>
            private ISelbeVioDevice CreateHidDevice(string devicePath)
            {
                const int vendorId = 0x2453;
                const int productId = 0x0100;

                var enumerator = new HidLibrary.HidFastReadEnumerator();
                var hidDevices = enumerator.Enumerate(vendorId, new int[] { productId });
                var created =  hidDevices.Where(x => x.Capabilities.UsagePage == unchecked((short)0xFF00)).Where(x => x.DevicePath.Equals(devicePath, StringComparison.InvariantCultureIgnoreCase)).Select(x => CreateSelbeVioDevice(x as HidLibrary.HidFastReadDevice)).FirstOrDefault();

                return created;
            }

            /// <summary>
            /// Opens the raw HID device, then wraps it using this cache's own applicationPath
            /// field.
            /// </summary>
            private ISelbeVioDevice CreateSelbeVioDevice(HidLibrary.HidFastReadDevice device)
            {
                device.OpenDevice();

                var version = device.Attributes.Version;
                var dfuVersion = device.Attributes.Version;

                return new SelbeVioDevice(device, applicationPath);
            }

            /// <summary>
            /// Always builds a new UART device; GetOrAddSerialDevice opens it afterwards.
            /// </summary>
            private ISelbeVioDevice CreateSelbeVioSerialDevice(SerialPortConfiguration configuration, string applicationPath)
            {
                return new SelbeVioDeviceUART(configuration, applicationPath);
            }
        }
        #endregion

        #region SerialPortCache
        /// <summary>
        /// Case-insensitive map from port name to its SerialPortConfiguration. Every method except
        /// Dispose locks the cache instance.
        /// </summary>
        class SerialCache : IDisposable
        {
            Dictionary<string, SerialPortConfiguration> cache;

            public SerialCache()
            {
                cache = new Dictionary<string, SerialPortConfiguration>(StringComparer.InvariantCultureIgnoreCase);
            }

            public List<SerialPortConfiguration> GetList(Func<SerialPortConfiguration, bool> predicate)
            {
                lock (this)
                {
                    var list = (cache.Values.Where(predicate)).ToList();
                    return list;
                }
            }

            public bool TryGetValue(string port, out SerialPortConfiguration config)
            {
                lock (this)
                {
                    return cache.TryGetValue(port, out config);
                }
            }

            /// <summary>
            /// Returns true only when the port was new and has been added; an existing entry keeps
            /// its configuration, PortConfiguration included.
            /// </summary>
            public bool Add(string port)
            {
                bool found = false;
                lock (this)
                {
                    if (!cache.TryGetValue(port, out _))
                    {
                        cache.Add(port, new SerialPortConfiguration(port));

                        found = true;
                    }
                }

                return found;
            }

            /// <summary>
            /// Unlike Add, this replaces existing entries with fresh configurations, discarding any
            /// PortConfiguration set on them.
            /// </summary>
            public void AddRange(String[] portList)
            {
                lock (this)
                {
                    foreach (var port in portList)
                    {
                        if (cache.TryGetValue(port, out _))
                        {
                            cache.Remove(port);
                        }

                        cache.Add(port, new SerialPortConfiguration(port));
                    }
                }
            }

            /// <summary>
            /// Returns the removed configuration, or null when the port was unknown.
            /// </summary>
            public SerialPortConfiguration Remove(string path)
            {
                SerialPortConfiguration info = null;

                lock (this)
                {
                    if (cache.TryGetValue(path, out info))
                    {
                        cache.Remove(path);
                    }
                }

                return info;
            }

            public void RemoveAll()
            {
                lock (this)
                {
                    cache.Clear();
                }
            }

            public void Dispose()
            {
                if (cache != null)
                {
                    cache.Clear();

                    cache = null;
                }
            }
        }
        #endregion
    }
}
