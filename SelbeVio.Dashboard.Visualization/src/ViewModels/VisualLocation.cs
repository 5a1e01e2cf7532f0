namespace SelbeVio.Dashboard.Visualization.ViewModels
{
    /// <summary>
    /// Screen edge an LED's BIT bar is drawn along; BITViewModel picks it from the LED's zone and
    /// the bar orientation.
    /// </summary>
    public enum VisualLocation
    {
        Top,
        Right,
        Left,
        TopLeftInner,
        BottomLeftrInner,
        BottomLeftInner,
    }
}
