using System;
using System.Drawing;

namespace SelbeVio.Dashboard.Configuration.Helpers
{
    /// <summary>
    /// The 3 x 3 touch transform solved from four calibration points. Points are row vectors in
    /// normalized screen units (0 to 1): [x' y' w] = [x y 1] × Matrix, and the result is x' / w,
    /// y' / w. Matrix[0, 0] is M11 and Matrix[2, 2] is M33, so Matrix[2, 0] and Matrix[2, 1] hold
    /// the offsets and Matrix[0, 2] and Matrix[1, 2] the perspective terms.
    /// </summary>
    public class TouchTransform
    {
        private readonly float margin;

        /// <summary>
        /// The margin is the fraction of the screen each calibration target is inset from the
        /// edges. The targets are top-left, top-right, bottom-right and bottom-left, in the order
        /// the calibration screen returns its points.
        /// </summary>
        public TouchTransform(float margin)
        {
            this.margin = margin;
            ResetTransformMatrix();
        }

        public float[,] Matrix { get; } = new float[3, 3];

        public void ResetTransformMatrix()
        {
            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    Matrix[row, column] = row == column ? 1f : 0f;
                }
            }
        }

        /// <summary>
        /// Solves the matrix that maps the four touched points onto the four calibration targets.
        /// A geometry calibration measures where the screen corners lie on the frame, so its points
        /// are mapped onto the screen corners instead. Points that do not form a quadrilateral
        /// (three on one line, or two the same) leave the matrix unchanged.
        /// </summary>
        public void ResolveTransformMatrix(PointF[] srcPoints, bool geometryCalibration)
        {
            var inset = geometryCalibration ? 0f : margin;
            var dstPoints = new[]
            {
                new PointF(inset, inset),
                new PointF(1f - inset, inset),
                new PointF(1f - inset, 1f - inset),
                new PointF(inset, 1f - inset)
            };

            var squareToSource = SquareToQuad(srcPoints);
            var sourceToSquare = Invert(squareToSource);
            if (sourceToSquare == null)
            {
                return;
            }

            var result = Multiply(sourceToSquare, SquareToQuad(dstPoints));
            var scale = result[2, 2];
            if (Math.Abs(scale) < 1e-12)
            {
                return;
            }

            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    Matrix[row, column] = (float)(result[row, column] / scale);
                }
            }
        }

        /// <summary>
        /// Maps the points through the inverse of the given matrix, which shows where the frame
        /// reports a touch that the matrix would move onto each point. A matrix that cannot be
        /// inverted leaves the points unchanged.
        /// </summary>
        public void GetTransformPointsInverse(float m11, float m12, float m13, float m21, float m22, float m23, float m31, float m32, float m33,
            ref PointF p1, ref PointF p2, ref PointF p3, ref PointF p4)
        {
            var inverse = Invert(new double[,] { { m11, m12, m13 }, { m21, m22, m23 }, { m31, m32, m33 } });
            if (inverse == null)
            {
                return;
            }

            p1 = TransformPoint(inverse, p1);
            p2 = TransformPoint(inverse, p2);
            p3 = TransformPoint(inverse, p3);
            p4 = TransformPoint(inverse, p4);
        }

        public bool CheckMatrixIdentity(float m11, float m12, float m13, float m21, float m22, float m23, float m31, float m32, float m33)
        {
            return m11 == 1f && m12 == 0f && m13 == 0f &&
                   m21 == 0f && m22 == 1f && m23 == 0f &&
                   m31 == 0f && m32 == 0f && m33 == 1f;
        }

        private static PointF TransformPoint(double[,] m, PointF p)
        {
            var x = p.X * m[0, 0] + p.Y * m[1, 0] + m[2, 0];
            var y = p.X * m[0, 1] + p.Y * m[1, 1] + m[2, 1];
            var w = p.X * m[0, 2] + p.Y * m[1, 2] + m[2, 2];

            if (Math.Abs(w) < 1e-12)
            {
                return p;
            }

            return new PointF((float)(x / w), (float)(y / w));
        }

        /// <summary>
        /// The matrix taking the unit square corners (0,0), (1,0), (1,1), (0,1) onto the four
        /// points, in that order.
        /// </summary>
        private static double[,] SquareToQuad(PointF[] q)
        {
            double x0 = q[0].X, y0 = q[0].Y, x1 = q[1].X, y1 = q[1].Y;
            double x2 = q[2].X, y2 = q[2].Y, x3 = q[3].X, y3 = q[3].Y;

            double sx = x0 - x1 + x2 - x3;
            double sy = y0 - y1 + y2 - y3;
            double g = 0, h = 0;

            if (Math.Abs(sx) > 1e-12 || Math.Abs(sy) > 1e-12)
            {
                double dx1 = x1 - x2, dx2 = x3 - x2, dy1 = y1 - y2, dy2 = y3 - y2;
                double det = dx1 * dy2 - dx2 * dy1;
                if (Math.Abs(det) < 1e-12)
                {
                    return new double[3, 3];
                }

                g = (sx * dy2 - dx2 * sy) / det;
                h = (dx1 * sy - sx * dy1) / det;
            }

            return new double[,]
            {
                { x1 - x0 + g * x1, y1 - y0 + g * y1, g },
                { x3 - x0 + h * x3, y3 - y0 + h * y3, h },
                { x0, y0, 1 }
            };
        }

        private static double[,] Multiply(double[,] a, double[,] b)
        {
            var result = new double[3, 3];
            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    result[row, column] = a[row, 0] * b[0, column] + a[row, 1] * b[1, column] + a[row, 2] * b[2, column];
                }
            }

            return result;
        }

        private static double[,] Invert(double[,] m)
        {
            double c00 = m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1];
            double c01 = m[1, 2] * m[2, 0] - m[1, 0] * m[2, 2];
            double c02 = m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0];
            double det = m[0, 0] * c00 + m[0, 1] * c01 + m[0, 2] * c02;

            if (Math.Abs(det) < 1e-12)
            {
                return null;
            }

            return new double[,]
            {
                { c00 / det, (m[0, 2] * m[2, 1] - m[0, 1] * m[2, 2]) / det, (m[0, 1] * m[1, 2] - m[0, 2] * m[1, 1]) / det },
                { c01 / det, (m[0, 0] * m[2, 2] - m[0, 2] * m[2, 0]) / det, (m[0, 2] * m[1, 0] - m[0, 0] * m[1, 2]) / det },
                { c02 / det, (m[0, 1] * m[2, 0] - m[0, 0] * m[2, 1]) / det, (m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0]) / det }
            };
        }
    }
}
