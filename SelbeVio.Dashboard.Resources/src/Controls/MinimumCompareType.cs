/*
 * Two ways to compare a value against a minimum: GE or GT.
 */
namespace SelbeVio.Dashboard.Resources.Controls
{
    public enum MinimumCompareType
    {
        GE,
        GT
    }
}
