/*
 * Represents a mutable 2D point with long coordinates. It mirrors the PFMultiPoint operations
 * (mirror, rotate, translate, scale, projection) but writes the result back into X and Y. The
 * point converts to an IntPoint whenever it is passed to Geo helpers or to shape methods.
 */
using System;
using ClipperLib;
using Utils;

namespace Geometry
{
    public class PFPoint
    {
        public long X { get; set; }
        public long Y { get; set; }

        public PFPoint(int[] coordinates)
        {
            // A wrong length only prints a message and construction continues. Only indices 0 and
            // 1 are read, so any extra values are ignored.
            if (coordinates.Length != 2) Console.WriteLine("Error, can't write point");
            X = coordinates[0];
            Y = coordinates[1];
        }

        public PFPoint(long X, long Y)
        {
            this.X = X;
            this.Y = Y;
        }

        public PFPoint(IntPoint point)
        {
            X = point.X;
            Y = point.Y;
        }

        public PFPoint()
        {
            X = 0;
            Y = 0;
        }

        public double Distance(PFPoint otherPoint)
        {
            // The long differences become doubles, so the result is the plain Euclidean distance
            // in floating point.
            var v1 = Math.Pow(otherPoint.X - X, 2);
            var v2 = Math.Pow(otherPoint.Y - Y, 2);
            return Math.Sqrt(v1 + v2);
        }

        public void RoughProjectionPolygon(PFPolygon polygon)
        {
            var proj = polygon.CPPoint(ToIntPoint());
            this.X = proj.X;
            this.Y = proj.Y;
        }
        
        public double Distance(IntPoint intPoint)
        {
            return Distance(intPoint.ToPFPoint());
        }

        public IntPoint ToIntPoint()
        {
            return new IntPoint(X, Y);
        }

        public void MirrorYZ()
        {
            X = -X;
        }

        public void Rotate(IntPoint anchor, double angleInRadians)
        {
            // Both new coordinates are computed from the old X and Y before either is assigned;
            // assigning X first would corrupt Y. The point moves relative to the anchor, is
            // rotated, and is shifted back. For (1,0) about the origin with angle π/2, cos is
            // about 6e-17 and sin is 1, giving (0,1) after rounding.
            var x2 = (Math.Cos(angleInRadians) * (X - anchor.X)
                      - Math.Sin(angleInRadians) * (Y - anchor.Y) + anchor.X).ToRoundedLong();
            var y2 = (Math.Sin(angleInRadians) * (X - anchor.X)
                      + Math.Cos(angleInRadians) * (Y - anchor.Y) + anchor.Y).ToRoundedLong();
            X = x2;
            Y = y2;
        }

        
        /// <summary>
        /// Wraps the point in a one-element array so it can be used where a point list is expected.
        /// </summary>
        public IntPoint[] Points() { return new[] { ToIntPoint() }; }

        public void Translate(IntPoint vector)
        {
            X = X + vector.X;
            Y = Y + vector.Y;
        }

        public void Scale(IntPoint anchor, Tuple<double, double> scaler, long snappingDistance = 1L)
        {
	        // Item1 is the X factor and Item2 is the Y factor.
	        var scaledPoint = Geo.ScalePoint(ToIntPoint(), anchor, scaler.Item1, scaler.Item2, snappingDistance);
	        X = scaledPoint.X;
	        Y = scaledPoint.Y;
        }

        /// <summary>
        /// Uses exact coordinate equality with no tolerance.
        /// </summary>
        public bool Same(PFPoint other) { return X == other.X && Y == other.Y; }

        /// <summary>
        /// Both operators return a new point and leave their operands unchanged.
        /// </summary>
        public static PFPoint operator +(PFPoint a, PFPoint b) { return new PFPoint(a.X + b.X, a.Y + b.Y); }

        public static PFPoint operator -(PFPoint a, PFPoint b) { return new PFPoint(a.X - b.X, a.Y - b.Y); }

        public PFPoint DeepCopy() { return new PFPoint(X, Y); }

        public void SnapTo(PFMultiPoint multiPoint)
        {
            // Moves the point onto the closest point of any PFMultiPoint. RoughProjectionPolygon
            // does the same for polygons only.
            var snappedPoint = multiPoint.CPPoint(this.ToIntPoint());
            X = snappedPoint.X;
            Y = snappedPoint.Y;
        }
    }
}
