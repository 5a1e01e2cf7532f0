namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    /// <summary>
    /// Device logging as shown to the user: Unavailable without a device, Processing while a
    /// finished log is still being posted.
    /// </summary>
    public enum LogDataState
    {
        Off,
        On,
        Processing,
        Unavailable
    }
}
