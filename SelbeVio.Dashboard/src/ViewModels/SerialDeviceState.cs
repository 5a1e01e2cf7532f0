namespace SelbeVio.Dashboard.ViewModels
{
    /// <summary>
    /// The state of a serial port entry: free to be configured, connected to a device, or a
    /// connection that failed.
    /// </summary>
    public enum SerialDeviceState
    {
        Open,
        Successful,
        Failed,
    }
}
