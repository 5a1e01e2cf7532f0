namespace SelbeVio.Dashboard.Core
{
    /// <summary>
    /// Stored as a byte, numbered in declaration order: Beginner 0, Advanced 1, Expert 2.
    /// </summary>
    public enum ConfigurationViewMode : byte
    {
        Beginner,
        Advanced,
        Expert,
        // The view modes the configuration pages test for, numbered on from 3.
        All, Core, DesignerInternal, Developer, Device, DisplayAll, DisplayWantOnly, Engine, Enhanced, ErgoPerhipheral,
        General, Normal, NormalEssentials, OOBE, OnlyLarge, Professional, Simple, Standard, StylusSettings, Tablet
    }
}
