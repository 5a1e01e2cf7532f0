/*
 * Builds a stroke from capsule-shaped segments. Each Update turns the segment from the previous
 * point to the new one into a closed StreamGeometry: two straight sides offset by the radius at
 * each end, joined by arcs. The segment is added to a GeometryGroup that OnRender fills with the
 * brush. The radius is half the point's width converted from millimetres, or MmToPx(0.2) when
 * fixed width is requested.
 */
using SelbeVio.Dashboard.Core;
using System;
using System.Windows;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Diagnostics.Views
{
    public class VariableWidthLineRenderer : IRenderer
    {
        private Func<double, double> MmToPx;
        private readonly Brush brush;
        private readonly Pen pen;
        private readonly bool fixedWidth = false;
        private readonly double fixedLineWidth;
        private GeometryGroup gg = new GeometryGroup();
        private StreamGeometry previousGeometry;

        public VariableWidthLineRenderer(PointEx pt, Color color, FillRule rule, Func<double, double> mmToPx, bool lineRender = false)
        {
            MmToPx = mmToPx;
            line.PreviousPoint = pt;
            brush = new SolidColorBrush(color);
            gg.FillRule = rule;
            pen = new Pen
            {
                LineJoin = PenLineJoin.Round,
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round,
                Brush = brush
            };
            pen.Freeze();

            fixedWidth = lineRender;
            fixedLineWidth = MmToPx(0.2);

            // Start and end are the same point here, so the equal-point branch in Update draws a
            // round dot at the start.
            Update(pt);
        }

        /// <summary>
        /// Freezes the group; Update cannot add to a frozen group until Clear replaces it.
        /// </summary>
        public GeometryGroup GetPathData()
        {
            gg.Freeze();
            return gg;
        }

        public override void Clear()
        {
            // A new group is created rather than emptying children because the old one may be
            // frozen; the fill rule is carried over.
            gg = new GeometryGroup { FillRule = gg.FillRule };
        }

        public override void Update(PointEx pt)
        {
            PointEx start = line.PreviousPoint;
            PointEx end = pt;
            
            // When start and end compare equal, end is moved by 0.000001 on both axes so the
            // segment has a direction for Perpendicular().Normalize().
            if (start == end)
            {
                end = PointEx.Add(end, new PointEx(new Point(0.000001, 0.000001), end.Width));
            }
            
            double radiusStart = fixedWidth ? fixedLineWidth : MmToPx(start.Width) / 2;
            double radiusEnd = fixedWidth ? fixedLineWidth : MmToPx(end.Width) / 2;

            // Example: start (0,0) and end (10,0) with width 4 mm give a radius of MmToPx(4)/2.
            // The perpendicular lies on the y axis, so cs and cs2 sit one radius either side of
            // start.
            PointEx vStart = PointEx.Sub(end, start).Perpendicular().Normalize().ScalarMult(radiusStart);
            PointEx vEnd = PointEx.Sub(end, start).Perpendicular().Normalize().ScalarMult(radiusEnd);

            PointEx cs = PointEx.Add(start, vStart);
            PointEx cs2 = PointEx.Sub(start, vStart);
            PointEx ce = PointEx.Add(end, vEnd);
            PointEx ce2 = PointEx.Sub(end, vEnd);

            StreamGeometry sg = new StreamGeometry
            {
                FillRule = gg.FillRule
            };
            using (StreamGeometryContext sgc = sg.Open())
            {
                // Outline path: side cs→ce, arc around end to ce2, side ce2→cs2, arc around start
                // back to cs; the figure is filled and closed.
                sgc.BeginFigure(new Point(cs.X, cs.Y), true, true);

                sgc.LineTo(new Point(ce.X, ce.Y), true, true);
                sgc.ArcTo(new Point(ce2.X, ce2.Y), new Size(radiusEnd, radiusEnd), 90, false, SweepDirection.Counterclockwise, true, true);
                sgc.LineTo(new Point(cs2.X, cs2.Y), true, true);

                sgc.ArcTo(new Point(cs.X, cs.Y), new Size(radiusStart, radiusStart), -90, false, SweepDirection.Counterclockwise, true, true);
            }

            sg.Freeze();

            if (sg != previousGeometry)
            {
                gg.Children.Add(sg);
            }

            previousGeometry = sg;

            line.PreviousPoint = pt;
        }

        protected override void OnRender(DrawingContext context)
        {
            // Filled with no pen, since the geometry already carries the stroke width.
            context.DrawGeometry(brush, null, gg);
            base.OnRender(context);
        }

        public override void Freeze() => GetPathData();
    }    
}
