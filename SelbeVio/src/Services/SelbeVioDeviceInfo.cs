/*
 * Describes one connected device by path, name, mode, firmware and DFU versions, serial number,
 * manufacturer and connection type, with identity resting on DevicePath alone. Comparison,
 * equality and hashing all ignore the case of the path, so two objects for the same path are equal
 * whatever their other fields hold. Properties can be set only within the assembly, and Clone
 * returns a new object whose two versions come from their own Clone.
 */
using System;

using SelbeVio.Helpers;

namespace SelbeVio.Services
{
    public class SelbeVioDeviceInfo : IComparable<SelbeVioDeviceInfo>, IComparable, IEquatable<SelbeVioDeviceInfo>, ICloneable
    {
        /// <summary>
        /// The default object has an empty DevicePath, so IsEmpty is true, and its blank serial
        /// counts as default.
        /// </summary>
        public SelbeVioDeviceInfo()
        {
            this.DevicePath = string.Empty;
            this.DeviceName = string.Empty;
            this.DeviceMode = DeviceMode.Normal;
            this.DeviceVersion = new SelbeVioVersion();
            this.DfuVersion = new SelbeVioVersion();
            this.SerialNumber = string.Empty;
            this.SerialNumberIsDefault = true;
            this.Manufacturer = string.Empty;
            this.ConnectionType = ConnectionType.HID;
        }

        /// <summary>
        /// SerialNumberHelper decides SerialNumberIsDefault from the serial given; DfuVersion is
        /// left as a new default version.
        /// </summary>
        public SelbeVioDeviceInfo(string devicePath, string deviceName, DeviceMode deviceMode, SelbeVioVersion deviceVersion, string serialNumber, string manufacturer)
        {
            this.DevicePath = devicePath;
            this.DeviceName = deviceName;
            this.DeviceMode = deviceMode;
            this.DeviceVersion = deviceVersion;
            this.DfuVersion = new SelbeVioVersion();
            this.SerialNumber = serialNumber ;
            this.SerialNumberIsDefault = SerialNumberHelper.CheckIfSerialNumberDefault(serialNumber);
            this.Manufacturer = manufacturer;
            this.ConnectionType = ConnectionType.HID;
        }

        /// <summary>
        /// This form has no serial or manufacturer, so SerialNumberIsDefault stays true and both
        /// strings are empty.
        /// </summary>
        public SelbeVioDeviceInfo(string devicePath, string deviceName, DeviceMode deviceMode, SelbeVioVersion deviceVersion, SelbeVioVersion dfuVersion)
        {
            this.DevicePath = devicePath;
            this.DeviceName = deviceName;
            this.DeviceMode = deviceMode;
            this.DeviceVersion = deviceVersion;
            this.DfuVersion = dfuVersion;
            this.SerialNumber = string.Empty;
            this.SerialNumberIsDefault = true;
            this.Manufacturer = string.Empty;
            this.ConnectionType = ConnectionType.HID;
        }

        /// <summary>
        /// FirmwareInstallerRequest is copied here, while every public constructor leaves it false.
        /// </summary>
        private SelbeVioDeviceInfo(SelbeVioDeviceInfo src)
        {
            this.DevicePath = src.DevicePath;
            this.DeviceName = src.DeviceName;
            this.DeviceMode = src.DeviceMode;
            this.DeviceVersion = src.DeviceVersion.Clone();
            this.DfuVersion = src.DfuVersion.Clone();
            this.SerialNumber = src.SerialNumber;
            this.SerialNumberIsDefault = src.SerialNumberIsDefault;
            this.Manufacturer = src.Manufacturer;
            this.ConnectionType = src.ConnectionType;
            this.FirmwareInstallerRequest = src.FirmwareInstallerRequest;
        }

        /// <summary>
        /// True for the parameterless constructor's object and for any null or empty path.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(this.DevicePath);

        public string DevicePath { get; internal set; }
        public string DeviceName { get; internal set; }
        public DeviceMode DeviceMode { get; internal set; }
        public SelbeVioVersion DeviceVersion { get; internal set; }
        public SelbeVioVersion DfuVersion { get; internal set; }
        public string SerialNumber { get; internal set; }
        public bool SerialNumberIsDefault { get; internal set; }
        public string Manufacturer { get; internal set; }
        public ConnectionType ConnectionType { get; internal set; }
        /// <summary>
        /// A device in firmware mode that an upgrade put there; the device list hides it.
        /// </summary>
        public bool FirmwareInstallerRequest { get; internal set; }

        #region System.IComparable<SelbeVioDeviceInfo>

        /// <summary>
        /// Orders by DevicePath using an invariant-culture, case-insensitive comparison, the same
        /// rule Equals uses.
        /// </summary>
        public int CompareTo(SelbeVioDeviceInfo other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            return string.Compare(this.DevicePath, other.DevicePath, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion

        #region System.IComparable

        /// <summary>
        /// Any object that is not an SelbeVioDeviceInfo throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (obj is SelbeVioDeviceInfo x)
                return CompareTo(x);

            throw new InvalidCastException("obj");
        }

        #endregion

        #region System.IEquatable<SelbeVioDeviceInfo>

        public bool Equals(SelbeVioDeviceInfo other)
        {
            if (other == null)
                return false;

            return string.Equals(this.DevicePath, other.DevicePath, StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion

        #region System.Object

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            return (obj is SelbeVioDeviceInfo x) && Equals(x);
        }

        public override string ToString()
        {
            return string.Format("DeviceName = {0}, DeviceMode = {1}, DevicePath = {2}, DeviceVersion = {3}, DfuVersion = {4}",
                                 this.DeviceName, this.DeviceMode, this.DevicePath, this.DeviceVersion, this.DfuVersion);
        }

        public override int GetHashCode()
        {
            // Lower-cases the path so that paths differing only in case hash alike, as Equals
            // needs; a null path hashes to 0.
            return DevicePath?.ToLower().GetHashCode() ?? 0;
        }
        #endregion

        #region System.ICloneable

        public SelbeVioDeviceInfo Clone()
        {
            return new SelbeVioDeviceInfo(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion
    }
}
