/*
 * Draws short-lived gray dots for hovering pointers. Each Update adds a new DrawingVisual holding
 * one dot and animates that dot's pen thickness toward zero. When the animation completes, the
 * visual is removed, so each dot disappears shortly after it is drawn. The visual collection is
 * exposed as this element's visual children so WPF renders it.
 */
using SelbeVio.Dashboard.Core;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SelbeVio.Dashboard.Diagnostics.Views {
    public class HoverRenderer : IRenderer {
        private Brush brush;
        private VisualCollection visuals;
        private ExponentialEase easing;

        public HoverRenderer(PointEx pt) {
            visuals = new VisualCollection(this);
            brush = new SolidColorBrush(Colors.Gray);
            easing = new ExponentialEase { EasingMode = EasingMode.EaseIn, Exponent = -4 };
        }

        public override void Clear() {
            visuals.Clear();
        }

        public override void Update(PointEx pt) {
            Pen pen = new Pen {
                LineJoin = PenLineJoin.Round,
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round,
            };

            Point point = new Point { X = pt.X, Y = pt.Y };
            DrawingVisual visual = new DrawingVisual();
            // A radius of 5 on both axes gives a circle 10 units across, centered on the pointer.
            using (DrawingContext dc = visual.RenderOpen()) {
                dc.DrawEllipse(brush, pen, point, 5.0d, 5.0d);
                dc.Close();
            }

            visuals.Add(visual);

            DoubleAnimation scaleAnimation = new DoubleAnimation() {
                Duration = new System.Windows.Duration(System.TimeSpan.FromMilliseconds(10)),
                EasingFunction = easing,
                To = 0,
            };

            // The handler is declared as null first so the lambda can refer to itself and detach
            // after its single run. That way no completed animation keeps a handler attached.
            System.EventHandler animationHandler = null;
            animationHandler = new System.EventHandler((object s, System.EventArgs e) => {
                visuals.Remove(visual);
                scaleAnimation.Completed -= animationHandler;
            });

            scaleAnimation.Completed += animationHandler;

            pen.BeginAnimation(Pen.ThicknessProperty, scaleAnimation);
        }

        protected override int VisualChildrenCount => visuals.Count;

        protected override Visual GetVisualChild(int index) {
            if (index < 0 || index >= visuals.Count)
                throw new System.ArgumentOutOfRangeException();

            return visuals[index];
        }

        public override void Freeze() {}
    }
}
