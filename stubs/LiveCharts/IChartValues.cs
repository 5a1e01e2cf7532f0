// Stand-in for the LiveCharts library: only what the SelbeVio Dashboard calls.
using System.Collections;
using System.Collections.Specialized;

namespace LiveCharts
{
    /// <summary>
    /// The values of one series, whatever their type, so a series can hold any ChartValues.
    /// </summary>
    public interface IChartValues : IList, INotifyCollectionChanged
    {
    }
}
