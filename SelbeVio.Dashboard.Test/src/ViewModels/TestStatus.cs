namespace SelbeVio.Dashboard.Test.ViewModels
{
    /// <summary>
    ///     Enum describing the status of a test.
    /// </summary>
    public enum TestStatus : byte
    {
        /// <summary>
        ///     The idle status.
        /// </summary>
        Idle,

        /// <summary>
        ///     The running status.
        /// </summary>
        Running,

        /// <summary>
        ///     The paused status.
        /// </summary>
        Paused,

        /// <summary>
        ///     The passed status.
        /// </summary>
        Passed,

        /// <summary>
        ///     The failed status.
        /// </summary>
        Failed
    }
}
