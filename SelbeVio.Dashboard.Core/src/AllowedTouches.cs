namespace SelbeVio.Dashboard.Core
{
    /// <summary>
    /// Whether touches inside a region are rejected (None) or are the ones accepted (All).
    /// </summary>
    public enum AllowedTouches
    {
        None,
        All
    }
}
