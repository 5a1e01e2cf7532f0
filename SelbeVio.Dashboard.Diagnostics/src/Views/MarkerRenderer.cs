/*
 * Draws a fading marker trail. Each Update draws one round-capped segment from the previous point
 * to the new one as its own DrawingVisual. It then animates that segment's pen thickness to zero
 * over 400 ms and removes the visual once the animation completes. The visuals live in a
 * VisualCollection that WPF reads through VisualChildrenCount and GetVisualChild.
 */
using SelbeVio.Dashboard.Core;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SelbeVio.Dashboard.Diagnostics.Views
{
    public class MarkerRenderer : IRenderer
    {
        private Brush brush;
        private VisualCollection visuals;
        private ExponentialEase easing;
        private Func<double, double> MmToPx;

        public MarkerRenderer(PointEx pt, Color color, Func<double, double> mmToPx)
        {
            MmToPx = mmToPx;
            visuals = new VisualCollection(this);
            brush = new SolidColorBrush(color);

            easing = new ExponentialEase
            {
                EasingMode = EasingMode.EaseIn,
                Exponent = -4
            };
            // Seeds the previous point so the first Update draws from the start position.
            line.PreviousPoint = pt;
        }

        public override void Clear()
        {
            visuals.Clear();
        }

        public override void Update(PointEx pt)
        {
            // A new, unfrozen pen is made for each segment because its Thickness is animated; a
            // shared pen would shrink every segment at once.
            Pen pen = new Pen
            {
                LineJoin = PenLineJoin.Round,
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round,
                Thickness = MmToPx(pt.Width),
                Brush = brush
            };

            var visual = new DrawingVisual();

            using (var visualRendererContext = visual.RenderOpen())
            {
                visualRendererContext.DrawLine(pen, line.PreviousPoint.ToPoint(), pt.ToPoint());
                visualRendererContext.Close();
            }

            visuals.Add(visual);
            line.PreviousPoint = pt;

            DoubleAnimation scaleAnimation = new DoubleAnimation
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(400)),
                EasingFunction = easing,
                To = 0
            };

            // Declared as null first so the lambda can refer to itself when unsubscribing.
            EventHandler animationHandler = null;

            animationHandler = (s, e) =>
            {
                // Removing the visual here drops the faded segment from VisualChildrenCount, so
                // finished segments do not pile up.
                visuals.Remove(visual);

                scaleAnimation.Completed -= animationHandler;
            };

            scaleAnimation.Completed += animationHandler;

            pen.BeginAnimation(Pen.ThicknessProperty, scaleAnimation);
        }
        
        #region overrides

        protected override int VisualChildrenCount => visuals.Count;
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= visuals.Count)
            {
                throw new ArgumentOutOfRangeException();
            }
            return visuals[index];
        }

        /// <summary>
        /// Freeze does nothing for this renderer; segments already drawn keep fading and removing
        /// themselves.
        /// </summary>
        public override void Freeze() { }

        #endregion
    }
}
