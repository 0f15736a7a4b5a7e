/*
 * Models a closed 2D polygon: each vertex is paired with Points.Next(i) to form an edge, and the
 * loops run over every index, so the closing edge is counted. Orientation, area, perimeter,
 * dominant edge direction and point containment all read the shared Points array, while MakeCCW
 * and Simplify replace it. Conversions produce ClipperLib integer points for clipping, a closed
 * Polyline2D, or edge segments. The line-intersection and clipping methods build on those edge
 * segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using ClipperLib;

using IntPoint = ClipperLib.IntPoint;

namespace Geometry.Float
{
    public class Polygon2D : Poly
    {
        public Polygon2D(IEnumerable<Point2D> points) : base(points)
        {
        }

        /// <summary>
        /// Reversing the vertex order flips orientation. A degenerate polygon whose sum is exactly
        /// zero counts as not clockwise and is left as it is.
        /// </summary>
        public void MakeCCW()
        {
            if (IsClockWise())
            {
                Reverse();
            }
        }

        private void Reverse()
        {
            Points = Points.Reverse().ToArray();
        }

        private bool IsClockWise()
        {
            // Sums (x1 - x0) * (y1 + y0) over every edge, which is minus twice the signed area
            // with Y pointing up. For the square (0,0),(1,0),(1,1),(0,1), only the edge
            // (1,1)->(0,1) contributes, giving -1 * 2 = -2, so the square is not clockwise.
            var sum = 0.0;
            for (int i = 0; i < Points.Length; i++)
            {
                var p0 = Points[i];
                var p1 = Points.Next(i);
                sum += (p1.X - p0.X) * (p1.Y + p0.Y);
            }
            return sum > 0;
        }

        public override Line2D[] ExplodeToLines()
        {
            // Makes one segment per vertex, so n vertices give n edges, including the closing one.
            return Points.Select((t, i) => new Line2D(t, Points.Next(i))).ToArray();
        }

        public override double Length()
        {
            var sum = 0.0d;
            // This perimeter includes the edge from the last vertex to Points.Next, unlike the
            // polyline version.
            for (int i = 0; i < Points.Length; i++)
            {
                var l = Points[i].Distance(Points.Next(i));
                sum += l;
            }

            return sum;
        }

        public override void Simplify()
        {
            var newPoints = new List<Point2D>();
            // Every vertex, first and last included, is tested with CornerPoint, because a closed
            // polygon has no fixed endpoints. Duplicates left after dropping vertices are removed
            // afterwards.
            for (int i = 0; i < Points.Length; i++)
            {
                if (CornerPoint(i))
                    newPoints.Add(Points[i]);
            }
            Points = newPoints.ToArray();
            RemoveDuplicateVertices();
        }

        public Polygon2D DeepCopy()
        {
            return new Polygon2D(Points.Select(p => p.DeepCopy()));
        }

        public override Poly DeepCopyPoly()
        {
            return DeepCopy();
        }

        public double MainRotation()
        {
            // Returns the direction against the +X reference that carries the greatest total edge
            // length. An edge whose angle AlmostEquals an existing key adds its length to that
            // key, and if several keys match, the last one checked receives it. For a 4-by-1
            // rectangle the long edges weigh 4 and the short ones 1, so a long-edge direction
            // wins. With no vertices, Last throws InvalidOperationException.
            Dictionary<double, double> rotations = new Dictionary<double, double>();
            double[] referenceV = { 1, 0 };
            for (int i = 0; i < Points.Length; i++)
            {
                var p0 = Points[i];
                var p1 = Points.Next(i);
                var v = (p1 - p0);

                var angle = GenericUtils.EnsurePositiveAngle(GenericUtils.AngleBetween(referenceV[0], referenceV[1],
                    v.X, v.Y));

                var length = v.Length();

                var matched = false;
                var matchedAngle = 0.0;
                foreach (var alreadyExistingAngle in rotations.Keys)
                {
                    if (Common.AlmostEquals(alreadyExistingAngle, angle))
                    {
                        matched = true;
                        matchedAngle = alreadyExistingAngle;
                    }
                }

                if (matched)
                {
                    rotations[matchedAngle] += length;
                }
                else
                {
                    rotations.Add(angle, length);
                }
            }

            return rotations.OrderBy(a => a.Value).Last().Key;
        }

        public double Area()
        {
            // Fewer than three vertices enclose no area. Otherwise the shoelace sum starts with
            // the last-to-first pair and adds each consecutive pair. The sum is halved but not
            // made absolute, so its sign follows the vertex order.
            if (Points.Length < 3)
                return 0;

            double result = GenericUtils.Determinant(Points.Last().X, Points.Last().Y, Points[0].X, Points[0].Y);
            for (int i = 1; i < Points.Length; i++)
            {
                result += GenericUtils.Determinant(Points[i - 1].X, Points[i - 1].Y, Points[i].X, Points[i].Y);
            }
            return result / 2;
        }

        public Domain2D MakeBoundingBox()
        {
            return new Domain2D(Points);
        }
        
        public List<ClipperLib.IntPoint> ToClipperPolygon()
        {
            var clipperPolygon = new List<IntPoint>();
            // Vertices are converted one by one, in order, with ToIntPoint, and no closing point
            // is appended.
            for (int i = 0; i < Points.Length; i++)
            {
                clipperPolygon.Add(Points[i].ToIntPoint());
            }

            return clipperPolygon;
        }

        public PFPolygon ToPFPolygon()
        {
            return new PFPolygon(Points.Select(p => p.ToIntPoint()).ToList());
        }
        
        public Polyline2D ToPolyline()
        {
            // One extra slot holds a copy of the first vertex, so the open polyline retraces the
            // closing edge. An empty polygon fails on Points[0].
            var points = new Point2D[Points.Length + 1];
            for (int i = 0; i < Points.Length; i++)
            {
                points[i] = new Point2D(Points[i].X, Points[i].Y);
            }

            points[^1] = new Point2D(Points[0].X, Points[0].Y);
            return new Polyline2D(points);
        }

        public double InteriorAngleCorner(int pointIndex)
        {
            // Passes the vertex with its neighbours on either side, in the order point, next,
            // prev, as GeoFloat.Angle receives them.
            var prevPoint = Points.Prev(pointIndex);
            var point = Points[pointIndex];
            var nextPoint = Points.Next(pointIndex);

            return GeoFloat.Angle(point, nextPoint, prevPoint);
        }

        internal IEnumerable<Point2D> Intersection(Line2D line)
        {
            // Hits are collected edge by edge in vertex order, not sorted along the line.
            var lines = ExplodeToLines();

            foreach (var l in lines)
            {
                var intersections = l.Intersects(line);
                foreach (var intersection in intersections)
                {
                    yield return intersection;
                }
            }
        }

        internal IEnumerable<Polygon2D> ClipIntersection(Polygon2D polygon)
        {
            return GeoFloat.Intersection(this, polygon);
        }

        internal IEnumerable<Line2D> ClipIntersection(Line2D l)
        {
            // Sorting by distance from the line's first point orders the hits along the line. Each
            // consecutive pair becomes a segment, so n hits give n - 1 segments and fewer than two
            // give none.
            var intersectionPoints = Intersection(l).OrderBy(p => p.Distance(l.Points[0])).ToList();
            for (int i = 0; i < intersectionPoints.Count - 1; i++)
            {
                yield return new Line2D(intersectionPoints[i], intersectionPoints[i + 1]);
            }
        }
        
        public bool Contains(Point2D point)
        {
            bool result = false;
            // Even-odd ray cast toward +X. j trails i by one, so every edge, including
            // last-to-first, is checked, and each edge that straddles the point's Y and crosses to
            // its right flips the result. The straddle test short-circuits before the division, so
            // horizontal edges never divide by zero. For the unit square and (0.5, 0.5), only the
            // right edge at x = 1 flips, giving true; with no vertices the result is false.
            for (int i = 0, j = Points.Length - 1; i < Points.Length; j = i++)
            {
                if ((Points[i].Y > point.Y) != (Points[j].Y > point.Y) && (point.X <
                                                                           (Points[j].X - Points[i].X) * (point.Y - Points[i].Y) /
                                                                           (Points[j].Y - Points[i].Y) + Points[i].X))
                {
                    result = !result;
                }
            }

            return result;
        }
    }
}
