// Stand-in for the LiveCharts library: only what the SelbeVio Dashboard calls.
namespace LiveCharts
{
    /// <summary>
    /// A point of a chart, as a chart hands it to a click command: Instance is the value it stands for.
    /// </summary>
    public class ChartPoint
    {
        public object Instance { get; set; }
    }
}
