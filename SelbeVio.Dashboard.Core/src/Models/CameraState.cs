namespace SelbeVio.Dashboard.Core.Models
{
    /// <summary>
    /// The state of one sensor camera as the diagnostics show it.
    /// </summary>
    public enum CameraState
    {
        None,
        Unknown,
        Loading,
        Normal,
        Connected,
        Disconnected,
        PoweredDown,
        Valid,
        Ready,
        Active,
        Selected,
        Deselected
    }
}
