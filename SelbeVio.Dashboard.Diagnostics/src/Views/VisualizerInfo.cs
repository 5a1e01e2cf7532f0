/*
 * Pairs a touch's renderer with the last point it received.
 */
using SelbeVio.Dashboard.Core;

namespace SelbeVio.Dashboard.Diagnostics.Views
{
    public class VisualizerInfo
    {
        public IRenderer Layer { get; set; }
        public PointEx Pointer { get; set; }
    }
}
