// Stand-in for the LiveCharts.Wpf library: only what the SelbeVio Dashboard calls.
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Shapes a series can mark its points with, each in a unit box.
    /// </summary>
    public static class DefaultGeometries
    {
        public static Geometry Circle { get; } = CreateCircle();

        private static Geometry CreateCircle()
        {
            var circle = new EllipseGeometry(new Point(0.5, 0.5), 0.5, 0.5);
            circle.Freeze();
            return circle;
        }
    }
}
