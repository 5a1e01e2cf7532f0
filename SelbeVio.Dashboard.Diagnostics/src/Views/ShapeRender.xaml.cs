/*
 * Shows one detected shape as a polygon plus an info block. Vertices and the touch point come in
 * as fractions of the parent size and are multiplied by the width and height captured at
 * construction. The control names itself from the shape id so the canvas can find it and call
 * UpdateShape with newer reports. The first draw waits for Loaded.
 */
using SelbeVio.Dashboard.Core.Helpers;
using SelbeVio.Models;
using Splat;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SelbeVio.Dashboard.Diagnostics.Views
{
    public partial class ShapeRender : UserControl
    {
        private readonly SelbeVioShape shape;
        private readonly double parentWidth;
        private readonly double parentHeight;
        private IScreenUnitConverter ScreenUnitConverter;

        public ShapeRender(SelbeVioShape shape, double width, double height)
        {
            InitializeComponent();

            ScreenUnitConverter = Splat.Locator.Current.GetService<IScreenUnitConverter>();

            this.shape = shape;
            parentWidth = width;
            parentHeight = height;
            // VisualizerCanvas looks shapes up by this exact name pattern; changing one without
            // the other creates duplicate renders.
            Name = $"BAANTOSHAPE_{this.shape.Id}";
            Loaded += ShapeLoaded;
        }

        private void ShapeLoaded(object sender, RoutedEventArgs e)
        {
            UpdateShape(shape);
        }

        public void UpdateShape(SelbeVioShape shape)
        {
            PointCollection points = new PointCollection();

            int x = 0;
            var verts = string.Empty;
            foreach (Point p in shape.Vertices)
            {
                Point scaledP = new Point(p.X * parentWidth, p.Y * parentHeight);
                // Example: on an 800x600 parent, vertex (0.5, 0.25) scales to (400, 150) and adds
                // the line "0 [400,150]".
                verts += $"{x++} [{(int)scaledP.X:D},{(int)scaledP.Y:D}]\n";
                points.Add(scaledP);
            }

            Poly.Points = points;

            Point position = new Point(shape.TouchPoint.X * parentWidth, shape.TouchPoint.Y * parentHeight);

            RunId.Text = $"{shape.Id}";
            RunVertices.Text = $"{shape.VertexCount}\n{verts}";
            RunWH.Text = $"{shape.Width},{shape.Height}";
            CentroidXY.Text = $"{(int)position.X},{(int)position.Y}";

            Canvas.SetLeft(InfoTB, position.X - ScreenUnitConverter.ScaleWidthUnitToPixels(shape.Width) / 2);
            // Candidate top edge for the info block: touch-point Y, minus the shape height in
            // pixels, minus the block's own height. ActualHeight is 0 before the block has been
            // laid out.
            var top = position.Y - ScreenUnitConverter.ScaleHeightUnitToPixels(shape.Height) - InfoTB.ActualHeight;

            Canvas.SetLeft(Centroid, position.X);
            Canvas.SetTop(Centroid, position.Y);

            // A negative top would leave the canvas, so the block goes below the shape instead.
            if (top < 0)
            {
                Canvas.SetTop(InfoTB, position.Y + ScreenUnitConverter.ScaleHeightUnitToPixels(shape.Height));
            }
            else
            {
                Canvas.SetTop(InfoTB, top);
            }
        }
    }
}
