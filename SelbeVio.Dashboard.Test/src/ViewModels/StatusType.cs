namespace SelbeVio.Dashboard.Test.ViewModels
{
    /// <summary>
    ///     Enum describing the type of status.
    /// </summary>
    public enum StatusType
    {
        /// <summary>
        ///     A good status (to be displayed green).
        /// </summary>
        Good,

        /// <summary>
        ///     A neutral status (to be displayed yellow).
        /// </summary>
        Neutral,

        /// <summary>
        ///     A bad status (to be displayed red).
        /// </summary>
        Bad
    }
}
