/*
 * Declares the device service contract along with its helper types. These are the focus hand-off
 * interface, the notification contract and its event arguments, and the result types for driver
 * uninstall and hardware rescan. The upgrade code depends on the service's insertion and removal
 * observables and its device lists to follow a device across mode changes, on GetDeviceAsync to
 * reach a device in normal mode, and on UninstallAndRescanAsync when a DFU device fails to appear.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelbeVio.Services
{
    /// <summary>
    /// Finds SelbeVio devices (HID, DFU and configured serial ports), hands out device objects and
    /// reports devices coming and going.
    /// </summary>
    public interface ISelbeVioService : IDisposable
    {
        bool Running { get; }

        IList<SelbeVioDeviceInfo> AllDevices { get; }
        IList<SelbeVioDeviceInfo> HidDevices { get; }
        IList<SelbeVioDeviceInfo> DfuDevices { get; }
        IList<SelbeVioDeviceInfo> UartDevices { get; }
        IList<SerialPortConfiguration> AllSerialPorts { get; }
        IList<SerialPortConfiguration> OpenSerialPorts { get; }
        IList<SerialPortConfiguration> ConfiguredSerialPorts { get; }

        /// <summary>
        /// The upgrade waits on these streams to see a device leave one mode and come back in
        /// another, so an implementation must publish every insertion and removal.
        /// </summary>
        IObservable<SelbeVioDeviceInfo> DeviceInsertedObservable { get; }
        IObservable<SelbeVioDeviceInfo> DeviceRemovedObservable { get; }
        IObservable<SelbeVioRefreshType> DeviceRefreshObservable { get; }
        IObservable<SerialPortConfiguration> SerialPortInsertedObservable { get; }
        IObservable<SerialPortConfiguration> SerialPortRemovedObservable { get; }

        void Start();
        void Stop();

        SelbeVioDeviceInfo GetInfo(string devicePath, ConnectionType connectionType);
        /// <summary>
        /// The upgrade passes true for ensureDevice each time it needs a device it will talk to.
        /// </summary>
        ISelbeVioDevice GetDevice(string devicePath, bool ensureDevice, ConnectionType connectionType);
        Task<SelbeVioDeviceInfo> GetInfoAsync(string devicePath, ConnectionType connectionType);
        Task<ISelbeVioDevice> GetDeviceAsync(string devicePath, bool ensureDevice, ConnectionType connectionType);

        bool ConfigureSerialDevice(SerialPortConfiguration configuration);
        bool DisconnectSerialDevice(string devicePath);
        Task<bool> ConfigureSerialDeviceAsync(SerialPortConfiguration configuration);
        Task<bool> DisconnectSerialDeviceAsync(string devicePath);

        /// <summary>
        /// The flag picks between running the external uninstaller and doing the work in process;
        /// the upgrade passes its RunUsbUninstallerAsApp setting here.
        /// </summary>
        UninstallAndRescanAsyncResult UninstallAndRescan(bool runAsExternalApp);
        UninstallAndRescanAsyncResult UninstallAndRescan(string devicePath, bool runAsExternalApp);
        Task<UninstallAndRescanAsyncResult> UninstallAndRescanAsync(bool runAsExternalApp);
        Task<UninstallAndRescanAsyncResult> UninstallAndRescanAsync(string devicePath, bool runAsExternalApp);
    }

    /// <summary>
    /// Lets the service hand the keyboard focus away while an external helper runs and take it
    /// back afterwards.
    /// </summary>
    public interface ISelbeVioFocus
    {
        void Save();
        void Restore();
    }

    /// <summary>
    /// One instance is published for each path that appears or disappears. ClassGuid tells which
    /// registered class it belongs to, for example HID or DFU.
    /// </summary>
    public class DeviceNotificationEventArgs : EventArgs
    {
        public DeviceNotificationEventArgs(string devicePath, Guid classGuid)
        {
            DevicePath = devicePath;
            ClassGuid = classGuid;
        }

        public string DevicePath { get; private set; }
        public Guid ClassGuid { get; private set; }
    }

    /// <summary>
    /// Reports device interfaces of the registered classes, and serial ports, as they arrive and
    /// leave.
    /// </summary>
    public interface IDeviceNotification : IDisposable
    {
        IObservable<DeviceNotificationEventArgs> DeviceAttachedObservable { get; }
        IObservable<DeviceNotificationEventArgs> DeviceRemovedObservable { get; }
        IObservable<string> SerialPortAttachedObservable { get; }
        IObservable<string> SerialPortRemovedObservable { get; }

        /// <summary>
        /// In DeviceNotification, registering takes a snapshot of the class's current interfaces,
        /// so only later changes are reported.
        /// </summary>
        void Register(Guid classGuid);
        void Unregister(Guid classGuid);
    }

    /// <summary>
    /// Failed is always the negation of Successful; Reboot and Win32ErrorCode are passed through
    /// exactly as the constructor receives them.
    /// </summary>
    public class UninstallAsyncResult
    {
        public UninstallAsyncResult(bool successful, bool reboot, int win32ErrorCode)
        {
            Successful = successful;
            Reboot = reboot;
            Win32ErrorCode = win32ErrorCode;
        }

        public bool Successful { get; private set; }
        public bool Failed => !Successful;
        public bool Reboot { get; private set; }
        public int Win32ErrorCode { get; private set; }
    }

    /// <summary>
    /// Same pattern as UninstallAsyncResult without the reboot flag: Failed is always the negation
    /// of Successful.
    /// </summary>
    public class ScanForHardwareChangesAsyncResult
    {
        public ScanForHardwareChangesAsyncResult(bool successful, int win32ErrorCode)
        {
            Successful = successful;
            Win32ErrorCode = win32ErrorCode;
        }

        public bool Successful { get; private set; }
        public bool Failed => !Successful;
        public int Win32ErrorCode { get; private set; }
    }
}
