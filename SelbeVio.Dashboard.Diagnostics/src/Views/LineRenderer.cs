/*
 * Draws a continuous polyline from a stream of points into one DrawingVisual. Each Update appends
 * a segment from the stored previous point to the new one, using a round-capped pen of the given
 * color and thickness.
 */
using SelbeVio.Dashboard.Core;
using System.Windows;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Diagnostics.Views {
    public class LineRenderer : IRenderer {
        private Pen pen;
        private VisualCollection visuals;
        private DrawingVisual visual = new DrawingVisual();

        public LineRenderer(PointEx pt, Color color, double size = 1) {
            visuals = new VisualCollection(this);
            visuals.Add(visual);

            pen = new Pen {
                LineJoin = PenLineJoin.Round,
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round,
                Thickness = size,
                Brush = new SolidColorBrush(color),
            };

            line.PreviousPoint = pt;
        }

        /// <summary>
        /// Swapping in a fresh visual discards all drawn segments but keeps the stored previous
        /// point, so the next Update continues from there.
        /// </summary>
        public override void Clear() {
            visuals.Remove(visual);
            visual = new DrawingVisual();
            visuals.Add(visual);
        }

        public override void Update(PointEx pt) {
            //Add previous segment
            using (DrawingContext dc = visual.RenderOpen()) {
                // Replaying the current drawing before the new segment keeps the earlier segments,
                // because opening the visual for rendering replaces its content.
                dc.DrawDrawing(visual.Drawing);
                dc.DrawLine(pen, line.PreviousPoint.ToPoint(), pt.ToPoint());
                dc.Close();
            }

            line.PreviousPoint = pt;
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) {
            return visual;
        }

        public override void Freeze() {}
    }
}
