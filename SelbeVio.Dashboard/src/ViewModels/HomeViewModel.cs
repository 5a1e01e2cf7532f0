/*
 * Keeps the main screen's lists of connected devices and serial ports in step with the device
 * service, and tracks which device the user has selected. The constructor fills both lists from
 * the service. It then subscribes to the service's insert and remove streams through the main
 * thread scheduler, so the handlers below run on the UI thread. Each change of CurrentDevice is
 * turned into a fetched info and, for normal-mode devices, a device object, and both are pushed
 * through two subjects to consumers of the selection. LockSelection freezes that flow, and Dispose
 * releases the subjects and subscriptions together.
 */
using MaterialDesignThemes.Wpf;
using NLog;
using ReactiveUI;
using SelbeVio.Dashboard.Core;
using SelbeVio.Dashboard.ViewModels.Macros;
using SelbeVio.Devices;
using SelbeVio.Services;
using SelbeVio.Upgrade;
using Splat;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace SelbeVio.Dashboard.ViewModels
{
    /// <summary>
    /// The view-model for the main screen.
    /// Can either be attached to the windows data-context, or used
    /// as a pages data-context for some page.
    /// </summary>
    public partial class HomeViewModel : ReactiveObject, ISelbeVioSelection, IEnableLogger, IDisposable
    {
        private readonly ISelbeVioService selbeVioService;
        private readonly DashboardSettings settings;

        /// <summary>
        /// Assigned at the end of the constructor and runs DeviceRescan, which rescans with no
        /// path.
        /// </summary>
        public ReactiveCommand<Unit, Unit> RescanDevices { get; protected set; }

        // Properties
        public string DisplayName { get; private set; }
        public PackIcon Icon { get; private set; }
        public ReactiveList<DeviceViewModel> Devices
        {
            get { return devices; }
            set { this.RaiseAndSetIfChanged(ref devices, value); }
        }

        public DeviceViewModel CurrentDevice
        {
            get { return currentDevice; }
            set { this.RaiseAndSetIfChanged(ref currentDevice, value); }
        }
        /// <summary>
        /// Read from the helper built in the constructor, so it changes only when the derived
        /// stream emits and is never set directly.
        /// </summary>
        public DeviceMessage DeviceMessage
        {
            get { return deviceMessage.Value; }
        }

        public bool FirmwareInstallerRunning
        {
            get { return firmwareInstallerRunning; }
            set { this.RaiseAndSetIfChanged(ref firmwareInstallerRunning, value); }
        }

        public ReactiveList<SerialDeviceViewModel> SerialDevices
        {
            get { return serialDevices; }
            set { this.RaiseAndSetIfChanged(ref serialDevices, value); }
        }
        public bool SerialPortEnable
        {
            get { return serialPortEnable; }
            private set { this.RaiseAndSetIfChanged(ref serialPortEnable, value); }
        }
        private bool lockSelection = false;
        /// <summary>
        /// While true, DeviceMessage stays None, each selection change publishes nulls and clears
        /// CurrentDevice, and insert-time reselection and OnDeviceRefresh do nothing.
        /// </summary>
        public bool LockSelection
        {
            get { return lockSelection; }
            set
            {
                this.RaiseAndSetIfChanged(ref lockSelection, value);
            }
        }

        // ISelbeVioSelection implementation
        private readonly BehaviorSubject<SelbeVioDeviceInfo> currentInfoObservable = new BehaviorSubject<SelbeVioDeviceInfo>(null);
        /// <summary>
        /// Both subjects start with null, so a new subscriber gets null until a selection is
        /// published; CurrentInfo and CurrentDevice below read the latest value without
        /// subscribing.
        /// </summary>
        private readonly BehaviorSubject<ISelbeVioDevice> currentDeviceObservable = new BehaviorSubject<ISelbeVioDevice>(null);
        IObservable<SelbeVioDeviceInfo> ISelbeVioSelection.CurrentInfoObservable
        {
            get { return currentInfoObservable; }
        }
        IObservable<ISelbeVioDevice> ISelbeVioSelection.CurrentDeviceObservable
        {
            get { return currentDeviceObservable; }
        }

        SelbeVioDeviceInfo ISelbeVioSelection.CurrentInfo
        {
            get { return currentInfoObservable.Value; }
        }
        ISelbeVioDevice ISelbeVioSelection.CurrentDevice
        {
            get { return currentDeviceObservable.Value; }
        }

        // Constructor
        public HomeViewModel(ISelbeVioService selbeVioService, DashboardSettings settings)
        {
            DisplayName = "Device List";
            Icon = new PackIcon { Kind = PackIconKind.Lightning };
            this.selbeVioService = selbeVioService;
            this.settings = settings;

            // Held in the shared CompositeDisposable so Dispose releases them together with the
            // subscriptions.
            disposables.Add(currentInfoObservable);
            disposables.Add(currentDeviceObservable);

            // Registers devicesGuard as the lock WPF bindings take when they read Devices, for
            // updates made on other threads that hold the same lock.
            BindingOperations.EnableCollectionSynchronization(Devices, devicesGuard);

            // Seeds both lists with what the service already knows, before any insert or remove
            // notification is handled.
            Devices.Clear();
            foreach (var information in selbeVioService.AllDevices)
            {
                Devices.Add(new DeviceViewModel(information));
            }
            foreach (var port in selbeVioService.AllSerialPorts)
            {
                SerialDevices.Add(new SerialDeviceViewModel(port));
            }
            
            // Lock outranks everything, then the count, then the selection: with the lock on and 0
            // devices the message is None; unlocked with 0 devices it is NotConnected; with 2
            // devices and none selected it is NotSelected.
            var deviceMessage = this.WhenAnyValue(x => x.Devices.Count, x => x.CurrentDevice, x => x.LockSelection,
                                                  (count, current, lockSelect) =>
                                                  {
                                                      if (lockSelect)
                                                      {
                                                          return DeviceMessage.None;
                                                      }
                                                      if (count == 0)
                                                      {
                                                          return DeviceMessage.NotConnected;
                                                      }
                                                      if (current == null)
                                                      {
                                                          return DeviceMessage.NotSelected;
                                                      }
                                                      return DeviceMessage.None;
                                                  });
            // Observed on the main thread so the DeviceMessage change notification is raised on
            // the UI thread.
            this.deviceMessage = deviceMessage.ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.DeviceMessage);

            #region Common device

            var devicesObservable = selbeVioService.DeviceInsertedObservable
                .ObserveOn(RxApp.MainThreadScheduler);

            // Drops only firmware-mode infos whose FirmwareInstallerRequest is true; every
            // normal-mode info and every firmware-mode info without that request goes to
            // OnDeviceInserted.
            devicesObservable.Where(e => e.DeviceMode != DeviceMode.Firmware || e.FirmwareInstallerRequest == false)
                             .WhereNotNull()
                             .Subscribe(e => OnDeviceInserted(e))
                                 .DisposeWith(disposables);

            // Moved to the main thread and subscribed after the insert above, so it runs once
            // the insert has updated Devices. Only Normal-mode infos can change the selection.
            devicesObservable
                .Where(e => e.DeviceMode == DeviceMode.Normal)
                .Subscribe(args =>
                {
                    RemovedDeviceSelection(args);
                }).DisposeWith(disposables);

            // Removals are matched by device path ignoring case, and serial ports by port name
            // ignoring case.
            selbeVioService.DeviceRemovedObservable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(OnDeviceRemoved).DisposeWith(disposables);
            selbeVioService.SerialPortInsertedObservable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(OnSerialDeviceInserted).DisposeWith(disposables);
            selbeVioService.SerialPortRemovedObservable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(OnSerialDeviceRemoved).DisposeWith(disposables);


            // DistinctUntilChanged keeps the service lookups from repeating when the same
            // view-model is assigned again.
            var ra = this.WhenAny(
                   x => x.CurrentDevice,
                   c => c.Value)
                .DistinctUntilChanged()
                .Subscribe(deviceVM =>
                {
                    SelbeVioDeviceInfo info = null;
                    ISelbeVioDevice device = null;
                    if (deviceVM != null && LockSelection == false)
                    {
                        info = selbeVioService.GetInfo(deviceVM.DevicePath, deviceVM.DeviceConnectionType);
                        // A firmware-mode or unknown device publishes its info, or null, with a
                        // null device, so consumers get a device object only for normal mode.
                        if (info != null && info.DeviceMode == DeviceMode.Normal)
                        {
                            device = selbeVioService.GetDevice(deviceVM.DevicePath, true, deviceVM.DeviceConnectionType);
                        }
                    }
                    currentInfoObservable.OnNext(info);
                    currentDeviceObservable.OnNext(device);
                    // Setting null here re-enters this subscription once, which publishes nulls
                    // again and then stops because the value no longer changes.
                    if (LockSelection)
                    {
                        CurrentDevice = null;
                    }
                })
                .DisposeWith(disposables);

            // A device found alone at start is selected, so the tabs open on it; with more than
            // one the user picks on Home.
            if (Devices.Count == 1)
            {
                CurrentDevice = Devices[0];
            }
            #endregion

            RescanDevices = ReactiveCommand.CreateFromTask(DeviceRescan);

        }

        /// <summary>
        /// Passes two nulls, so the argument check in RescanDeviceAsync passes and the service-wide
        /// uninstall branch runs.
        /// </summary>
        private async Task DeviceRescan()
        {
            await RescanDeviceAsync(null, null);
        }

        /// <summary>
        /// The connection type only serves the argument check; the per-path uninstall receives just
        /// the path.
        /// </summary>
        private async Task<SelbeVio.Services.UninstallAndRescanAsyncResult> RescanDeviceAsync(string devicePath, ConnectionType? connectionType)
        {
            // A connection type without a path is rejected with null. Both arguments null means
            // every firmware-mode device is uninstalled.
            if (devicePath == null && connectionType != null)
            {
                return null;
            }
            SelbeVio.Services.UninstallAndRescanAsyncResult rescanAsyncResult;
            if (devicePath == null)
            {
                rescanAsyncResult = await selbeVioService.UninstallAndRescanAsync(false);
            }
            else
            {
                rescanAsyncResult = await selbeVioService.UninstallAndRescanAsync(devicePath, false);
            }
            this.Log().Info($"Devices uninstalled: {rescanAsyncResult.Successful}");

            /* The following can take a while and they can't run on the background thread, so please wait. */
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            // Stop then Start runs on the UI thread under a wait cursor; the finally restores the
            // cursor even if either call throws.
            try
            {
                selbeVioService.Stop();
                selbeVioService.Start();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            return rescanAsyncResult;
        }

        /// <summary>
        /// The view-model compared below is built from the same info as the one AddOrUpdate
        /// creates, so its name, serial and mode match the new entry.
        /// </summary>
        private void OnDeviceInserted(SelbeVioDeviceInfo e)
        {
            var deviceVM = new DeviceViewModel(e);
            // The branch marked as added runs when AddOrUpdate returns true for a device path not
            // yet in the list, compared ignoring case.
            if (Devices.AddOrUpdate(d => d.DevicePath.Equals(e.DevicePath, StringComparison.OrdinalIgnoreCase),
                                    def => new DeviceViewModel(e)))
            {
                /* Added */
                // This is the guard in case there is a new device is finding is existing...
                if (PreviousDevice != null && 
                    PreviousDevice.DeviceMode == DeviceMode.Normal &&
                    deviceVM.DeviceMode == DeviceMode.Normal &&
                    deviceVM.DeviceName.Equals(PreviousDevice.DeviceName, StringComparison.OrdinalIgnoreCase) &&
                    deviceVM.SerialNumber.Equals(PreviousDevice.SerialNumber, StringComparison.OrdinalIgnoreCase))
                {
                    // Example: a normal-mode device with name A and serial 1 is inserted, then
                    // another path with name A and serial 1 is added while the previous insert was
                    // also normal mode; the selection moves to that arrival.
                    CurrentDevice = deviceVM;
                }
            }

            // Recorded on every call, whether the entry was added or updated, so the check above
            // always compares with the last inserted info.
            PreviousDevice = deviceVM;
        }

        private void OnDeviceRemoved(SelbeVioDeviceInfo e)
        {
            Devices.RemoveAll(d => d.DevicePath.Equals(e.DevicePath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Runs after OnDeviceInserted for normal-mode infos only; it acts when the info matches
        /// the current selection by name and path, both ignoring case.
        /// </summary>
        private void RemovedDeviceSelection(SelbeVioDeviceInfo e)
        {
            if (LockSelection == false &&
                CurrentDevice != null &&
                CurrentDevice.DeviceMode == DeviceMode.Normal &&
                e.DeviceMode == DeviceMode.Normal &&
                e.DeviceName.Equals(CurrentDevice.DeviceName, StringComparison.OrdinalIgnoreCase) &&
                e.DevicePath.Equals(CurrentDevice.DevicePath, StringComparison.OrdinalIgnoreCase))
            {
                /* Find it is normal device or not */
                var currentDevice = Devices.FirstOrDefault(
                    d => d.DeviceMode == DeviceMode.Normal &&
                         d.DeviceName.Equals(CurrentDevice.DeviceName, StringComparison.OrdinalIgnoreCase) &&
                         d.DevicePath.Equals(CurrentDevice.DevicePath, StringComparison.OrdinalIgnoreCase));

                // Points the selection at whatever entry Devices now holds for that name and path,
                // or null if none matches.
                CurrentDevice = currentDevice;
            }
        }

        /// <summary>
        /// Restarts the service so it enumerates devices again, unless the selection is locked.
        /// </summary>
        private void OnDeviceRefresh(SelbeVioRefreshType e)
        {
            if (LockSelection == false)
            {
                selbeVioService.Stop();
                selbeVioService.Start();
            }
        }

        /// <summary>
        /// Lock object shared with WPF through EnableCollectionSynchronization in the constructor.
        /// </summary>
        private readonly object devicesGuard = new object();
        private ReactiveList<DeviceViewModel> devices = new ReactiveList<DeviceViewModel>();
        /// <summary>
        /// Last view-model built in OnDeviceInserted, used to reselect a device that comes back
        /// under a new path with the same name and serial number.
        /// </summary>
        private DeviceViewModel PreviousDevice = null;
        private DeviceViewModel currentDevice;
        private ObservableAsPropertyHelper<DeviceMessage> deviceMessage;
        private bool firmwareInstallerRunning;
        private ReactiveList<SerialDeviceViewModel> serialDevices = new ReactiveList<SerialDeviceViewModel>();
        private bool serialPortEnable;

        /// <summary>
        /// Collects both subjects and every subscription made in the constructor, so one Dispose
        /// call ends all of them.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();
        private bool disposed;

        #region IDisposable Support

        // To detect redundant calls
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes a second Dispose call do nothing.
            if (!disposed)
            {
                // When called from the finalizer, disposing is false and the managed disposables
                // are left alone.
                if (disposing)
                {
                    disposables.Dispose();
                }
                disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        ~HomeViewModel()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // SuppressFinalize skips the finalizer once cleanup has run here.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        private void OnSerialDeviceInserted(SerialPortConfiguration e)
        {
            // Matches the existing entry by port name against the configuration's Name, ignoring
            // case, and creates a view-model only when none matches.
            SerialDevices.AddOrUpdate(d => d.PortName.Equals(e.Name, StringComparison.OrdinalIgnoreCase),
                                    def => new SerialDeviceViewModel(e));
        }

        private void OnSerialDeviceRemoved(SerialPortConfiguration e)
        {
            // Removes every entry whose port name matches, ignoring case; an unknown port removes
            // nothing.
            SerialDevices.RemoveAll(d => d.PortName.Equals(e.Name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
