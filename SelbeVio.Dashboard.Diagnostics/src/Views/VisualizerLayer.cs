using System;
using System.Windows;
using System.Windows.Media;
using SelbeVio.Dashboard.Core;

namespace SelbeVio.Dashboard.Diagnostics.Views
{
    /// <summary>
    /// Records drawings to present it to the UI.
    /// </summary>
    public class VisualizerLayer : IRenderer
    {
        #region Private properties

        private Brush brush;
        private double max_thickness = 15;
        private double constant = 7;
        private double min_thickness = 3;
        private GeometryGroup gg = new GeometryGroup();
    #endregion

    #region Constructor

    /// <summary>
    /// Creates a new instance of VisualizerLayer
    /// </summary>
    /// <param name="pt">First point of the recorded line</param>
    /// <param name="color">Color used to fill the recorded line</param>
    /// <param name="rule">Fill rule of the recorded geometry</param>
    public VisualizerLayer(PointEx pt, Color color, FillRule rule = FillRule.Nonzero)
        {
            // With P2 and PreviousPoint both at pt, the first Update draws a dot: distance is 0
            // and thickness is 15 - max(3, 0) = 12.
            line.LastDistance = 0;
            line.LineWidth = max_thickness;
            line.PreviousPoint = pt;
            line.P2 = line.PreviousPoint;

            brush = new SolidColorBrush( color );
            gg.FillRule = rule;
            Update( pt );
        }
        #endregion

        /// <summary>
        /// The group is frozen here, so Update fails afterwards until Clear assigns a new one.
        /// </summary>
        public GeometryGroup GetPathData()
        {
            gg.Freeze();
            return gg;
        }

        /// <summary>
        /// Clears all recorded drawings
        /// </summary>
        public override void Clear()
        {
            // Assigns a new group because the old one may be frozen. The stroke state in line is
            // kept, so the next Update continues from the last point.
            gg = new GeometryGroup { FillRule = gg.FillRule };
        }

        /// <summary>
        /// Draws the touch onto the screen. This algorithm does a very good job in presenting
        /// the drawn touch onto the screen. In addition, this algorithm is also very quick to run
        /// so that performance is not impacted much.
        /// </summary>
        /// <param name="pt">Touch object</param>
        public override void Update(PointEx pt)
        {
            var PT = pt;
            var cur_x = PT.X;
            var cur_y = PT.Y;
            // Segments run between consecutive midpoints with the previous point as control, so
            // neighbouring segments join smoothly.
            var mid_x = (line.P2.X + line.PreviousPoint.X) / 2;
            var mid_y = (line.P2.Y + line.PreviousPoint.Y) / 2;
            var npre_x = (cur_x + line.PreviousPoint.X) / 2;
            var npre_y = (cur_y + line.PreviousPoint.Y) / 2;

            // Y is negated so the angle is measured with y pointing up, opposite to screen
            // coordinates.
            var atan = Math.Atan2(-(npre_y - mid_y), npre_x - mid_x);
            // Get the distance between the two midpoints
            var distance = CalculateDistance(mid_x, mid_y, npre_x, npre_y);
            // Converts the stored thickness back to a width measured from the maximum, the form
            // CalculateLineWidth uses.
            var line_width = CalculateLineWidth(distance, line.LastDistance, max_thickness - line.LineWidth);
            var half_cur_width = line_width / 2;
            var half_last_width = line.LineWidth / 2;
            var half_middle_width = (line_width + line.LineWidth) / 2 / 2;

            // building the geometry of the shape
            var sg = new StreamGeometry();
            using (StreamGeometryContext sgc = sg.Open())
            {
                // Outline: cap around the start midpoint, side through the previous point, cap
                // around the end midpoint, then back to the start.
                sgc.BeginFigure(new Point(mid_x - half_last_width * Math.Sin(atan), mid_y - half_last_width * Math.Cos(atan)), true, false);
                // begin curve point 1
                sgc.QuadraticBezierTo(new Point(mid_x - line.LineWidth * Math.Cos(atan), mid_y + line.LineWidth * Math.Sin(atan)),
                    new Point(mid_x + half_last_width * Math.Sin(atan), mid_y + half_last_width * Math.Cos(atan)), false, false);
                // begin curve point 2
                sgc.QuadraticBezierTo(new Point(line.PreviousPoint.X + half_middle_width * Math.Sin(atan), line.PreviousPoint.Y + half_middle_width * Math.Cos(atan)),
                    new Point(npre_x + half_cur_width * Math.Sin(atan), npre_y + half_cur_width * Math.Cos(atan)), false, false);
                // begin curve point 3
                sgc.QuadraticBezierTo(new Point(npre_x + line_width * Math.Cos(atan), npre_y - line_width * Math.Sin(atan)),
                    new Point(npre_x - half_cur_width * Math.Sin(atan), npre_y - half_cur_width * Math.Cos(atan)), false, false);
                // begin curve point 4
                sgc.QuadraticBezierTo(new Point(line.PreviousPoint.X - half_middle_width * Math.Sin(atan), line.PreviousPoint.Y - half_middle_width * Math.Cos(atan)),
                    new Point(mid_x - half_last_width * Math.Sin(atan), mid_y - half_last_width * Math.Cos(atan)), false, false);
            }
            sg.Freeze();
            // add it to the geometry group
            gg.Children.Add(sg);

            line.LastDistance = distance;
            line.LineWidth = line_width;
            line.P2 = line.PreviousPoint;
            line.PreviousPoint = new PointEx(cur_x, cur_y, pt.Width);
        }

        /// <summary>
        /// Calculates the thickness of the visualizer line
        /// </summary>
        private double CalculateLineWidth(double distance, double previousDistance, double previousWidth)
        {
            // speed is the difference in distance from last touch point
            var speed = distance - previousDistance;
            // Example: previous thickness 12 gives previousWidth 3; distance rising from 0 to 14
            // adds 2, so width is 5 and thickness 10. When the distance grows, the stroke draws
            // thinner.
            var width = previousWidth + (speed / constant);
            // Width is clamped to 3..15, so the thickness returned is always between 0 and 12.
            return (max_thickness - Math.Min(max_thickness, Math.Max(min_thickness, width)));
        }

        /// <summary>
        /// Calculate distance between two points
        /// </summary>
        private double CalculateDistance(double dX0, double dY0, double dX1, double dY1)
        {
            return Math.Sqrt((dX1 - dX0) * (dX1 - dX0) + (dY1 - dY0) * (dY1 - dY0));
        }
        
        /// <summary>
        /// Renders the visualizer line
        /// </summary>
        /// <param name="context"></param>
        protected override void OnRender(DrawingContext context)
        {
            // No pen is given, so only the fill is drawn.
            context.DrawGeometry(brush, null, gg);
            base.OnRender(context);
        }

        public override void Freeze()
        {
        }
    }
}
