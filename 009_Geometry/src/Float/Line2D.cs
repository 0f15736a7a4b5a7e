/*
 * A two-point segment whose Points[0] is the start and Points[1] the end. It can find the nearest
 * point on itself and measure distance to points and segments. It can also give a 0-to-1 position
 * along itself and compute segment intersections. It can lengthen or reverse itself in place. The
 * static graph builder merges endpoints within a tolerance into shared vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Utils.Graph;

namespace Geometry.Float
{
    public class Line2D : MultiPoint
    {
        public Line2D(Point2D a, Point2D b)
        {
            Points = new[] { a, b };
        }

        /// <summary>
        /// The end is point + vector rescaled to the given length, so the vector needs a non-zero
        /// length. For example, point (1,1), vector (3,4) and length 10 give a scale of 2 and the
        /// end (7,9).
        /// </summary>
        public Line2D(Point2D point, Point2D vector, double length)
        {
            var vectorLength = vector.Length();
            var scaleFactor = length / vectorLength;

            var end = new Point2D(
                point.X + vector.X * scaleFactor,
                point.Y + vector.Y * scaleFactor
            );

            Points = new[] { point, end };
        }

        public Point2D Start()
        {
            return Points[0];
        }

        public Point2D End()
        {
            return Points[1];
        }

        public override Line2D[] ExplodeToLines()
        {
            return new[] { this };
        }

        public override Point2D CPPoint(Point2D point)
        {
            var v = Points.First();
            var w = Points.Last();

            var dx = w.X - v.X;
            var dy = w.Y - v.Y;

            // Return the point on line segment vw closest to point p
            if (dx == 0.0 && dy == 0.0)
                return v;

            // Consider the line extending the segment, parameterized as v + t (w - v).
            // We find projection of point p onto the line.
            // It falls where t = [(p-v) . (w-v)] / |w-v|^2
            // We clamp t from [0,1] to handle points outside the segment vw.
            var t = ((point.X - v.X) * dx + (point.Y - v.Y) * dy) / (dx * dx + dy * dy);
            // Both clamped cases return new Point2D copies. Only the zero-length case above
            // returns the stored start object itself. For example, on (0,0)-(10,0), the point
            // (4,3) gives t = 0.4 and (4,0), while (-2,5) gives t < 0 and (0,0).
            if (t < 0) return new Point2D(v.X, v.Y);
            if (t > 1) return new Point2D(w.X, w.Y);

            return new Point2D(v.X + t * dx, v.Y + t * dy);
        }

        public override double Distance(Point2D point)
        {
            // reference: http://stackoverflow.com/questions/11683720/calculate-shortest-distance-to-a-single-point-for-a-set-of-coordinates
            var cp = CPPoint(point);
            return point.Distance(cp);
        }

        public override double Evaluate(Point2D point)
        {
            var cp = CPPoint(point);
            // This is the fraction of the length from the start to the nearest point. On
            // (0,0)-(10,0), the point (4,3) gives 4 / 10 = 0.4.
            return Start().Distance(cp) / Length();
        }

        public Line2D DeepCopy()
        {
            return new Line2D(Points[0].DeepCopy(), Points[1].DeepCopy());
        }

        public override double Length()
        {
            return GenericUtils.Distance(Points[0].X, Points[0].Y, Points[1].X, Points[1].Y);
        }
        /// <summary>
        /// Both ends move along the segment's direction, so negative values shorten it. The stored
        /// Point2D objects are changed in place. For example, (0,0)-(10,0) with Extend(2, 3)
        /// becomes (-2,0)-(13,0).
        /// </summary>
        public void Extend(double lengthAtStart, double lengthAtEnd)
        {
            var v = ToVector();

            var vs = v.DeepCopy();
            vs.ScaleToAbsoluteLength(-lengthAtStart);
            Points[0].Translate(vs);

            var ve = v.DeepCopy();
            ve.ScaleToAbsoluteLength(lengthAtEnd);
            Points[1].Translate(ve);
        }
        public Point2D ToVector()
        {
            return new Point2D(DeltaX(), DeltaY());
        }
        private double DeltaY()
        {
            return Points[1].Y - Points[0].Y;
        }
        public double DeltaX()
        {
            return Points[1].X - Points[0].X;
        }
        public Domain1D DomainX()
        {
            return new Domain1D(Points.Select(p => p.X));
        }
        public Domain1D DomainY()
        {
            return new Domain1D(Points.Select(p => p.Y));
        }
        /// <summary>
        /// Orients this segment so that it runs the way the polygon's Evaluate parameter grows, and
        /// reverses it when the start maps later than the end. The projection uses a copy,
        /// shortened by 10 at each end when longer than 22. Only the orientation of this line
        /// changes.
        /// </summary>
        public void AlignWithPolygon(Polygon2D polygon)
        {
            var copyLine = DeepCopy();
            if (Length() > 22)
            {
                copyLine.Extend(-10, -10);
            }
            var projectedStart = polygon.CPPoint(copyLine.Start());
            var startValue = polygon.Evaluate(projectedStart);

            var projectedEnd = polygon.CPPoint(copyLine.End());
            var endValue = polygon.Evaluate(projectedEnd);
            if (startValue > endValue)
            {
                Reverse();
            }
        }

        private void Reverse()
        {
            Points.SwapValues(0, 1);
        }

        /// <summary>
        /// Endpoints merge greedily: a point is kept only if no kept point lies within the
        /// tolerance, with the limit itself excluded. Each line then becomes one edge between the
        /// indices of the first kept points its ends touch. The graph's vertices are the lines' own
        /// Point2D objects, not copies.
        /// </summary>
        public static UndirectedGraph<Point2D, Edge> CreateConnectivityGraph(IList<Line2D> lines, double tolerance)
        {
            var points = lines.SelectMany(l => l.Points);

            List<Point2D> uniquePoints = new List<Point2D>();

            foreach (var point in points)
            {
                if (!uniquePoints.Any(p => p.Touches(point, tolerance)))
                {
                    uniquePoints.Add(point);
                }
            }

            var edges = new List<Edge>();

            foreach (var line in lines)
            {
                int pointIndex1 = uniquePoints.FindIndex(p => p.Touches(line.Start(), tolerance));
                int pointIndex2 = uniquePoints.FindIndex(p => p.Touches(line.End(), tolerance));

                edges.Add(new Edge(pointIndex1, pointIndex2));
            }

            return new UndirectedGraph<Point2D, Edge>(uniquePoints, edges);
        }

        public override double Distance(Line2D line)
        {
            // The distance is the smallest of the four endpoint-to-segment distances.
            double d2 = Points.Min(p => line.Distance(p));
            double d1 = line.Points.Min(p => Distance(p));

            return Math.Min(d1, d2);
        }

        //https://stackoverflow.com/a/1968345
        internal IEnumerable<Point2D> Intersects(Line2D line)
        {
            var p0 = Points[0];
            var p1 = Points[1];

            var p2 = line.Points[0];
            var p3 = line.Points[1];

            double s1_x = p1.X - p0.X;
            double s1_y = p1.Y - p0.Y;
            double s2_x = p3.X - p2.X;
            double s2_y = p3.Y - p2.Y;
            // den is the cross product of the two directions. Zero means parallel, collinear or
            // zero-length segments, and then nothing is yielded.
            double den = (-s2_x * s1_y + s1_x * s2_y);

            if (den == 0)
                yield break;

            double s = (-s1_y * (p0.X - p2.X) + s1_x * (p0.Y - p2.Y)) / den;
            double t = (s2_x * (p0.Y - p2.Y) - s2_y * (p0.X - p2.X)) / den;

            // s and t are the positions along the other segment and this one. Both must lie in
            // [0,1], ends included. For example, (0,0)-(2,2) against (0,2)-(2,0) gives den = -8, s
            // = t = 0.5 and the point (1,1).
            if (s >= 0 && s <= 1 && t >= 0 && t <= 1)
            {
                double intersectionX = p0.X + (t * s1_x);
                double intersectionY = p0.Y + (t * s1_y);
                yield return new Point2D() { X = intersectionX, Y = intersectionY };
            }
        }

        internal bool AxisAligned(double epsilon)
        {
            // The segment counts as aligned when either coordinate delta is within epsilon of
            // zero, so a zero-length segment counts too.
            return DeltaX().AlmostEqualsZero(epsilon) || DeltaY().AlmostEqualsZero(epsilon);
        }

        internal Domain1D XDomain()
        {
            return new(Points.Select(p => p.X));
        }

        internal Domain1D YDomain()
        {
            return new Domain1D(Points.Select(p => p.Y));
        }
    }
}
