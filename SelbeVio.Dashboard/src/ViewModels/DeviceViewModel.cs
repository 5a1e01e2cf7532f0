/*
 * Holds the displayed state of one device as bindable properties that raise change notifications.
 * The info-based constructor copies a device-info record into those properties. Before that, the
 * parameterless constructor sets defaults and wires two derived read-only values: IsOldModel,
 * recomputed from DeviceName, and DeviceGroup, recomputed from DeviceMode and
 * DeviceConnectionType. The subscriptions behind those derived values are collected in one
 * CompositeDisposable, which Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using ReactiveUI;
using SelbeVio.Dashboard.Core.Models;
using SelbeVio.Services;

namespace SelbeVio.Dashboard.ViewModels
{
    public class DeviceViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Backing fields are set before the subscriptions below, so each derived property's
        /// initial value is computed from these defaults. DeviceConnectionType stays at its enum
        /// default.
        /// </summary>
        public DeviceViewModel()
        {
            this.devicePath = string.Empty;
            this.deviceName = string.Empty;
            this.deviceMode = DeviceMode.Normal;
            this.deviceVersion = new ReactiveVersion();
            this.dfuVersion = new ReactiveVersion();
            this.serialNumber = string.Empty;
            this.isDefaultSerialNumber = true;
            this.manufacturer = string.Empty;

            this.disposables = new System.Reactive.Disposables.CompositeDisposable();

            // WhenAnyValue emits the current name and each later change. ToProperty keeps the
            // latest result in isOldModel, and DisposeWith ties the subscription's lifetime to
            // this object.
            this.WhenAnyValue(i => i.DeviceName, name => GetOldModel(name))
                .ToProperty(this, v => v.IsOldModel, out this.isOldModel, initialValue: GetOldModel(this.DeviceName))
                .DisposeWith(this.disposables);
            // Recomputed whenever either the mode or the connection type changes, so both inputs
            // must go through their property setters to have any effect.
            this.WhenAnyValue(i => i.DeviceMode, i => i.DeviceConnectionType, (mode, connection) => GetDeviceGroup(mode, connection))
                .ToProperty(this, v => v.DeviceGroup, out this.deviceGroup, GetDeviceGroup(this.DeviceMode, this.DeviceConnectionType))
                .DisposeWith(this.disposables);
        }
        /// <summary>
        /// Chaining to this() means the derived-property subscriptions already exist, so each
        /// assignment below immediately updates IsOldModel and DeviceGroup.
        /// </summary>
        public DeviceViewModel(SelbeVioDeviceInfo info) : this()
        {
            this.DevicePath = info.DevicePath;
            this.DeviceName = info.DeviceName;
            this.DeviceMode = info.DeviceMode;
            // A missing version object, or a null info, yields a version built from 0.
            this.DeviceVersion = new ReactiveVersion(info?.DeviceVersion?.Number ?? 0);
            this.DfuVersion = new ReactiveVersion(info?.DfuVersion?.Number ?? 0);
            this.SerialNumber = info.SerialNumber;
            this.IsDefaultSerialNumber = info.SerialNumberIsDefault;
            this.Manufacturer = info.Manufacturer;
            this.DeviceConnectionType = info.ConnectionType;
        }

        private string devicePath;
        public string DevicePath
        {
            get => this.devicePath;
            set => this.RaiseAndSetIfChanged(ref this.devicePath, value);
        }

        private string deviceName;
        public string DeviceName
        {
            get => this.deviceName;
            set => this.RaiseAndSetIfChanged(ref this.deviceName, value);
        }

        private DeviceMode deviceMode;
        public DeviceMode DeviceMode
        {
            get => this.deviceMode;
            set => this.RaiseAndSetIfChanged(ref this.deviceMode, value);
        }

        private ReactiveVersion deviceVersion;
        public ReactiveVersion DeviceVersion
        {
            get => this.deviceVersion;
            set => this.RaiseAndSetIfChanged(ref this.deviceVersion, value);
        }

        private ReactiveVersion dfuVersion;
        public ReactiveVersion DfuVersion
        {
            get => this.dfuVersion;
            set => this.RaiseAndSetIfChanged(ref this.dfuVersion, value);
        }

        private string serialNumber;
        public string SerialNumber
        {
            get => this.serialNumber;
            private set => this.RaiseAndSetIfChanged(ref this.serialNumber, value);
        }

        private bool isDefaultSerialNumber;
        public bool IsDefaultSerialNumber
        {
            get => this.isDefaultSerialNumber;
            private set => this.RaiseAndSetIfChanged(ref this.isDefaultSerialNumber, value);
        }


        private string manufacturer;
        public string Manufacturer
        {
            get => this.manufacturer;
            set => this.RaiseAndSetIfChanged(ref this.manufacturer, value);
        }

        private ConnectionType deviceConnectionType;
        public ConnectionType DeviceConnectionType
        {
            get => this.deviceConnectionType;
            set => this.RaiseAndSetIfChanged(ref this.deviceConnectionType, value);
        }

        private ObservableAsPropertyHelper<DeviceGroup> deviceGroup;
        public DeviceGroup DeviceGroup => this.deviceGroup.Value;
        
        private ObservableAsPropertyHelper<bool> isOldModel;
        public bool IsOldModel => this.isOldModel.Value;

        /// <summary>
        /// Takes the first run of decimal digits in the name. A run too large for int fails the
        /// parse; like a name without digits, it reports false with model 0.
        /// </summary>
        private static bool TryGetModelNumber(string name, out int model)
        {
            Match match = Regex.Match(name, @"\d+");
            if (match.Success && int.TryParse(match.Value, out model)) return true;
            model = 0; return false;
        }
        /// <summary>
        /// For example, a name containing 310 gives true, one containing 320 or 1000 gives false,
        /// and a name with no digits gives false.
        /// </summary>
        private static bool GetOldModel(string name)
        {
            if (TryGetModelNumber(name, out int model)) return model < 320;
            return false;
        }

        /// <summary>
        /// UART is checked first, so a UART connection maps to LocalUart whatever the mode.
        /// Otherwise NotFound maps to Remote, Normal to LocalHid, and every other mode to LocalDfu.
        /// </summary>
        private static DeviceGroup GetDeviceGroup(DeviceMode mode, ConnectionType connection)
        {
            if (connection == ConnectionType.UART) return DeviceGroup.LocalUart;
            switch (mode)
            {
                case DeviceMode.NotFound:
                    return DeviceGroup.Remote;
                case DeviceMode.Normal:
                    return DeviceGroup.LocalHid;
                default:
                    return DeviceGroup.LocalDfu;

            }

        }

        #region IDisposable Support
        private System.Reactive.Disposables.CompositeDisposable disposables;
        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// Only an explicit Dispose call releases the subscriptions; the finalizer path passes
        /// false and skips them. The disposed flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    this.disposables.Dispose();
                }

                this.disposed = true;
            }
        }

        ~DeviceViewModel()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Dispose has already done the cleanup, so the finalizer is not needed for this
            // instance.
            GC.SuppressFinalize(this);
        }
        #endregion
    }

}
