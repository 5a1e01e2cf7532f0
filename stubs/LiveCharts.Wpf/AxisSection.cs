// Stand-in for the LiveCharts.Wpf library: only what the SelbeVio Dashboard calls.
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// A shaded band along an axis, from Value over SectionWidth. This stand-in holds it; it draws nothing.
    /// </summary>
    public class AxisSection
    {
        public double Value { get; set; }

        public double SectionWidth { get; set; }

        public Brush Fill { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }
    }
}
