// Stand-in for the LiveCharts library: only what the SelbeVio Dashboard calls.
namespace LiveCharts
{
    /// <summary>
    /// One series of a SeriesCollection: its title and its values.
    /// </summary>
    public interface ISeriesView
    {
        string Title { get; set; }

        IChartValues Values { get; set; }
    }
}
