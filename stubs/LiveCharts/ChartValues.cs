// Stand-in for the LiveCharts library: only what the SelbeVio Dashboard calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    /// <summary>
    /// The values one series plots, in order. A collection that tells of its changes; nothing is drawn.
    /// </summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues(IEnumerable<T> collection) : base(collection)
        {
        }
    }
}
