namespace SelbeVio.Dashboard.Diagnostics.ViewModels
{
    /// <summary>
    /// Order in which the sensors strobe, taken from the sensor position report. NotImplemented
    /// until a report with at least two sensors arrives.
    /// </summary>
    public enum StrobeOrientation
    {
        NotImplemented,
        Clockwise,
        CounterClockwise
    }
}
