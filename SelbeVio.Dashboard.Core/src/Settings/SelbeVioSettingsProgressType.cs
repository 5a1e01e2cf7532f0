namespace SelbeVio.Dashboard.Core.Settings
{
    /// <summary>
    /// How a settings run shows its progress: not at all, in a dialog that stays open with a close
    /// button, or in a dialog that closes by itself shortly after the run ends.
    /// </summary>
    public enum SelbeVioSettingsProgressType
    {
        None,
        Normal,
        AutoClose
    }
}
