/*
 * Chooses which DPI kind is meant: effective, angular or raw.
 */
namespace SelbeVio.Dashboard.Resources.Helpers
{
    public enum DpiType
    {
        Effective = 0,

        Angular = 1,

        Raw = 2
    }
}
