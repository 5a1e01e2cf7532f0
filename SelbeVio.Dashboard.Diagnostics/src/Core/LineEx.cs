namespace SelbeVio.Dashboard.Core
{
    /// <summary>
    /// Stroke state a renderer keeps between updates: the last point drawn, the one before it,
    /// and the last segment's length and width.
    /// </summary>
    public class LineEx
    {
        public PointEx PreviousPoint { get; set; }
        public PointEx P2 { get; set; }
        public double LastDistance { get; set; }
        public double LineWidth { get; set; }
    }
}
