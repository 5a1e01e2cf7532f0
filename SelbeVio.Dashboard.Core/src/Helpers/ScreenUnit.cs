namespace SelbeVio.Dashboard.Core.Helpers
{
    /// <summary>
    /// The unit of a length that IScreenUnitConverter turns into WPF pixels.
    /// </summary>
    public enum ScreenUnit
    {
        Millimeter,
        PhysicalPixels
    }
}
