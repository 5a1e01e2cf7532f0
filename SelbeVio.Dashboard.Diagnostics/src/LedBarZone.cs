namespace SelbeVio.Dashboard.Diagnostics
{
    /// <summary>
    /// Position of an LED bar around the frame, in LED order: Zone1 the left rows, Zone2 the
    /// top-left corner, Zone3 the top columns, Zone4 the top-right corner, Zone5 the right rows.
    /// (The Visualization part has its own three-zone LedBarZone, which splits the frame
    /// differently.)
    /// </summary>
    public enum LedBarZone
    {
        Zone1,
        Zone2,
        Zone3,
        Zone4,
        Zone5
    }
}
