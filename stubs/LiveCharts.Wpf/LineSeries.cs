// Stand-in for the LiveCharts.Wpf library: only what the SelbeVio Dashboard calls.
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// A series drawn as a line: its values and how it looks. This stand-in holds them; it draws nothing.
    /// </summary>
    public class LineSeries : ISeriesView
    {
        public string Title { get; set; }

        public IChartValues Values { get; set; }

        public Geometry PointGeometry { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public Brush Fill { get; set; }
    }
}
