using System.Collections.Generic;
using System.Windows;

namespace SelbeVio.Models
{
    /// <summary>
    /// A shape moves while its touch is down and ends when it lifts; the other names are the same
    /// two states as other views call them.
    /// </summary>
    public enum ShapeState
    {
        ShapeMove = 0,
        Detected = ShapeMove,
        ShapeUp = 1,
        UP = ShapeUp,
        LiftOff = ShapeUp,
        Cease = ShapeUp,
        Release = ShapeUp,
    }

    /// <summary>
    /// The outline the device reports for a touch: its type, size, vertices (normalized 0 to 1),
    /// rotation and transparency. The touch point is kept as two doubles, so the type itself holds
    /// no WPF value type and can be loaded where WPF cannot.
    /// </summary>
    public class SelbeVioShape
    {
        public SelbeVioShape()
        {
            Vertices = new List<Point>();
        }

        public SelbeVioShape(int id, ShapeType type, ShapeState state, int vertexCount, int width, int height, int diagonal, List<Point> vertices, Point touchPoint, int rotation, int transparency)
        {
            Id = id;
            Type = type;
            State = state;
            VertexCount = vertexCount;
            Width = width;
            Height = height;
            Diagonal = diagonal;
            Vertices = vertices;
            TouchPoint = touchPoint;
            Rotation = rotation;
            Transparency = transparency;
        }

        public int Id { get; set; }
        public ShapeType Type { get; set; }
        public ShapeState State { get; set; }
        public int VertexCount { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Diagonal { get; set; }
        public List<Point> Vertices { get; set; }
        private double touchX, touchY;

        public Point TouchPoint
        {
            get { return new Point(touchX, touchY); }
            set { touchX = value.X; touchY = value.Y; }
        }
        public int Rotation { get; set; }
        public int Transparency { get; set; }
        public int SyncId { get; set; }
        public long Tick { get; set; }

        public SelbeVioShape Clone()
        {
            var clone = (SelbeVioShape)MemberwiseClone();
            clone.Vertices = new List<Point>(Vertices);
            return clone;
        }
    }
}
