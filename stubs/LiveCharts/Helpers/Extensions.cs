// Stand-in for the LiveCharts library: only what the SelbeVio Dashboard calls.
namespace LiveCharts.Helpers
{
    /// <summary>
    /// LedDataViewModel imports LiveCharts.Helpers but calls nothing from it, so this holds no
    /// members; it only makes the namespace exist.
    /// </summary>
    public static class Extensions
    {
    }
}
