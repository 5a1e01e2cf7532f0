namespace SelbeVio.Dashboard.Core
{
    /// <summary>
    /// Stored as a byte, numbered in declaration order: Beginner 0, Advanced 1, Expert 2.
    /// </summary>
    public enum ConfigurationViewMode : byte
    {
        Beginner,
        Advanced,
        Expert
    }
}
