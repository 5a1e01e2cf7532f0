namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    /// <summary>
    /// How the selected device enumerates: None without a device, Hid in normal mode, Dfu in any
    /// firmware upgrade mode.
    /// </summary>
    public enum DeviceType
    {
        None,
        Hid,
        Dfu
    }
}
