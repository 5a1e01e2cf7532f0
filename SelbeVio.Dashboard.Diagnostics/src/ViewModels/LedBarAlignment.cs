namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    /// <summary>
    /// Side of the frame an LED bar is drawn along, which also decides where its LED tooltip
    /// opens. None for the bars that have no side of their own.
    /// </summary>
    public enum LedBarAlignment
    {
        None,
        Top,
        Right,
        Bottom,
        Bottom_Both,
        Left
    }
}
