// Stand-in for the LiveCharts library: only what the SelbeVio Dashboard calls.
using System.Collections.ObjectModel;

namespace LiveCharts
{
    /// <summary>
    /// The series of one chart, with the mapper configuration that turns their values into points.
    /// </summary>
    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
        public SeriesCollection(object configuration)
        {
            Configuration = configuration;
        }

        public object Configuration { get; }
    }
}
