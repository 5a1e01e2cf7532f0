/*
 * Message box result: None (zero, the default) or one of four custom results.
 */
namespace SelbeVio.Dashboard.Resources.Services
{
    public enum CustomMessageBoxResult
    {
        None = 0,

        Custom1 = 1,

        Custom2 = 2,

        Custom3 = 3,

        Custom4 = 4,
    }
}
