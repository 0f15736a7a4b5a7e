/*
 * A mutable 2D point that also serves as a vector. Rotate, Translate, ScaleToAbsoluteLength, the
 * reflections and Negate change X and Y in place. The + and - operators and DeepCopy return new
 * points. It also compares points within a tolerance and rounds them to Clipper integer points.
 */
using ClipperLib;
using System;
using Utils;

namespace Geometry.Float
{
    public class Point2D
    {
        public static Point2D XVector = new Point2D(1, 0);
        public static Point2D YVector = new Point2D(0, 1);
        public double X { get; set; }
        public double Y { get; set; }

        public Point2D()
        {
        }

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Point2D(Point2D other)
        {
            X = other.X;
            Y = other.Y;
        }

        public void Rotate(double rotation)
        {
            Rotate(new Point2D(), rotation);
        }

        public double Distance(Point2D other)
        {
            return GenericUtils.Distance(X, Y, other.X, other.Y);
        }

        public double Length()
        {
            return GenericUtils.Distance(X, Y, 0, 0);
        }

        public void RoughProjectionPolygon(Polygon2D polygon)
        {
            var pt = polygon.CPPoint(this);
            X = pt.X;
            Y = pt.Y;
        }

        /// <summary>
        /// Counterclockwise rotation of the offset from the anchor. For example, (1,0) about the
        /// origin by π/2 becomes (0,1). Both results are computed before either is assigned, so
        /// newY still uses the old X.
        /// </summary>
        public void Rotate(Point2D anchor, double rotation)
        {
            double newX = Math.Cos(rotation) * (X - anchor.X) - Math.Sin(rotation) * (Y - anchor.Y) + anchor.X;
            double newY = Math.Sin(rotation) * (X - anchor.X) + Math.Cos(rotation) * (Y - anchor.Y) + anchor.Y;

            X = newX;
            Y = newY;
        }

        public bool Same(Point2D other)
        {
            // Uses the default tolerance of the Utils AlmostEquals. AlmostEquals below takes the
            // tolerance as a parameter.
            return X.AlmostEquals(other.X) && Y.AlmostEquals(other.Y);
        }

        public bool AlmostEquals(Point2D other, double epsilon)
        {
            return X.EqualDoubles(other.X, epsilon) && Y.EqualDoubles(other.Y, epsilon);
        }

        public static Point2D operator -(Point2D a, Point2D b)
        {
            return new Point2D(a.X - b.X, a.Y - b.Y);
        }
        public static Point2D operator +(Point2D a, Point2D b)
        {
            return new Point2D(a.X + b.X, a.Y + b.Y);
        }

        public Point2D DeepCopy()
        {
            return new Point2D(this);
        }

        public void ReflectYZ()
        {
            X = -X;
        }

        public void ReflectXZ()
        {
            Y = -Y;
        }

        public void Negate()
        {
            X = -X;
            Y = -Y;
        }

        /// <summary>
        /// A zero-length vector is left as it is, and a negative length reverses the direction. For
        /// example, (3,4) scaled to 10 becomes (6,8), and to -10 becomes (-6,-8).
        /// </summary>
        public void ScaleToAbsoluteLength(double length)
        {
            double originalLength = Length();
            if (originalLength.EqualDoubles(0))
                return;

            double scale = length / originalLength;
            Scale(scale);
        }

        private void Scale(double factor)
        {
            X *= factor;
            Y *= factor;
        }

        public void Translate(Point2D vector)
        {
            X += vector.X;
            Y += vector.Y;
        }

        internal bool Touches(Point2D other, double tolerance)
        {
            // The comparison is strict, so a point exactly at the tolerance does not touch.
            return this.Distance(other) < tolerance;
        }

        public ClipperLib.IntPoint ToIntPoint()
        {
            // Each coordinate is rounded to a long with no scale factor here, so any fractional
            // part is lost unless the caller scaled the point first.
            return new ClipperLib.IntPoint(Common.ToRoundedLong(X), Common.ToRoundedLong(Y));
        }
    }
}
