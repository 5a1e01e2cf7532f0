using SelbeVio.Dashboard.Visualization.Services;
using System.Collections.Generic;

namespace SelbeVio.Dashboard.Visualization.Helpers.LogFileParser
{
    /// <summary>
    /// An interface for parsing SelbeVio log files.
    /// </summary>
    public interface ISelbeVioLogParser
    {
        /// <summary>
        /// Keys are timestamp ticks, kept in ascending order by the sorted list.
        /// </summary>
        SortedList<ulong, VisualizationData> LogData { get;  }
        string FilePath { get; }
    }
}
