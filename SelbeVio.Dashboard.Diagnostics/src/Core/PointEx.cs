using System;
using System.Windows;

namespace SelbeVio.Dashboard.Core
{
    /// <summary>
    /// A pointer position in canvas pixels together with the touch width at that position. The
    /// renderers also use it as a 2D vector (Sub, Perpendicular, Normalize, ScalarMult).
    /// </summary>
    public class PointEx : IEquatable<PointEx>
    {
        public PointEx(double x, double y, double width)
        {
            X = x;
            Y = y;
            Width = width;
        }

        public PointEx(Point point, double width) : this(point.X, point.Y, width)
        {
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }

        public Point ToPoint()
        {
            return new Point(X, Y);
        }

        public static double Distance(PointEx a, PointEx b)
        {
            return Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
        }

        /// <summary>
        /// The result keeps the width of a.
        /// </summary>
        public static PointEx Add(PointEx a, PointEx b)
        {
            return new PointEx(a.X + b.X, a.Y + b.Y, a.Width);
        }

        /// <summary>
        /// The vector from b to a; the result keeps the width of a.
        /// </summary>
        public static PointEx Sub(PointEx a, PointEx b)
        {
            return new PointEx(a.X - b.X, a.Y - b.Y, a.Width);
        }

        /// <summary>
        /// This vector turned by 90 degrees.
        /// </summary>
        public PointEx Perpendicular()
        {
            return new PointEx(-Y, X, Width);
        }

        /// <summary>
        /// This vector scaled to length 1. A zero vector has no direction and gives NaN.
        /// </summary>
        public PointEx Normalize()
        {
            double length = Math.Sqrt(X * X + Y * Y);
            return new PointEx(X / length, Y / length, Width);
        }

        public PointEx ScalarMult(double factor)
        {
            return new PointEx(X * factor, Y * factor, Width);
        }

        /// <summary>
        /// Two points are equal when position and width are equal.
        /// </summary>
        public bool Equals(PointEx other)
        {
            return other is not null && X == other.X && Y == other.Y && Width == other.Width;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PointEx);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(X, Y, Width);
        }

        public static bool operator ==(PointEx a, PointEx b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(PointEx a, PointEx b)
        {
            return !(a == b);
        }
    }
}
