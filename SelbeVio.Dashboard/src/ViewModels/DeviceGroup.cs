namespace SelbeVio.Dashboard.ViewModels
{
    /// <summary>
    /// How a listed device is reached, which is how the device list groups its entries.
    /// </summary>
    public enum DeviceGroup
    {
        /// <summary>A HID device in normal mode.</summary>
        LocalHid,
        /// <summary>A device in firmware update (DFU) mode.</summary>
        LocalDfu,
        /// <summary>A device on a serial port.</summary>
        LocalUart,
        /// <summary>A device that is known but not found here.</summary>
        Remote,
    }
}
