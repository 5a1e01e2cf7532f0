/*
 * Two ways to compare a value against a maximum: LE or LT.
 */
namespace SelbeVio.Dashboard.Resources.Controls
{
    public enum MaximumCompareType
    {
        LE,
        LT
    }
}
