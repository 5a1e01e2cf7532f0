namespace SelbeVio.Dashboard.ViewModels
{
    /// <summary>
    /// The notice the device list shows in place of a device.
    /// </summary>
    public enum DeviceMessage
    {
        None,
        /// <summary>No device is connected.</summary>
        NotConnected,
        /// <summary>Devices are connected but none is selected.</summary>
        NotSelected,
    }
}
