/*
 * Groups floating-point helpers on Point2D and Polygon2D: angle measures, rectangle construction
 * and duplicate-point removal. Polygon union, intersection and JI convert to the integer PFPolygon
 * form, call the Geo routines and, where polygons come back, convert them to Polygon2D.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ClipperLib;
using Utils;

namespace Geometry.Float
{
    public static class GeoFloat
    {
        /// <summary>
        /// Shared epsilon used by the rectangle search for its angle threshold, column grouping and
        /// duplicate removal.
        /// </summary>
        public const double tolerance = 1e-5;

        public static double Angle(Point2D p1, Point2D p2, Point2D p3)
        {
            return GenericUtils.Angle(p1.X, p1.Y, p2.X, p2.Y, p3.X, p3.Y);
        }

        public static double AngleBetweenPositive(Point2D a, Point2D b)
        {
            var angle = GenericUtils.AngleBetween(a.X, a.Y, b.X, b.Y);
            // A negative angle is shifted by one full turn, so -π/2 becomes 3π/2.
            if (angle < 0)
            {
                angle += 2 * Math.PI;
            }

            return angle;
        }

        public static Polygon2D AxisAlignedRectangleFromCornerPoints(Point2D a, Point2D b)
        {
            // a and b are opposite corners; the other two take one coordinate from each, giving
            // the order a, (b.X, a.Y), b, (a.X, b.Y).
            return new Polygon2D(new[]
            {
                a,
                new Point2D(b.X, a.Y),
                b,
                new Point2D(a.X, b.Y),
            });
        }

        public static IEnumerable<Polygon2D> Union(IEnumerable<Polygon2D> polygons)
        {
            return Geo.Union(polygons.Select(p => new PFPolygon(p.ToClipperPolygon())))
                .Select(u => new Polygon2D(u.Points.Select(p => p.ToPoint2D())));
        }

        public static IEnumerable<Polygon2D> Intersection(Polygon2D a, Polygon2D b)
        {
            var pfa = a.ToPFPolygon();
            var pfb = b.ToPFPolygon();
            // Clipping can yield several disjoint pieces or none, so a sequence is returned.
            return pfa.ClipIntersection(pfb)
                .Select(i => i.ToPolygon2D());
        }

        public static IList<Point2D> RemoveDuplicatePoints(List<Point2D> points, double epsilon)
        {
            var resultPoints = new List<Point2D>();
            if (points.Count > 0)
            {
                resultPoints.Add(points[0]);
            }

            for (var i = 1; i < points.Count; i++)
            {
                var candidatePoint = points[i];
                // Each candidate is compared with every point already kept, so input order is
                // preserved, the first of a close group survives, and the cost grows
                // quadratically.
                var isDuplicate = resultPoints.Any(p => p.AlmostEquals(candidatePoint, epsilon));
                if (!isDuplicate)
                {
                    resultPoints.Add(candidatePoint);
                }
            }

            return resultPoints;
        }

        public static double AnglePoint(Point2D[] points, int i)
        {
            // Passes vertex i followed by its previous and next neighbours to Angle.
            return Angle(points[i], points.Prev(i), points.Next(i));
        }

        public static double JI(Polygon2D a, Polygon2D b)
        {
            var pfA = a.ToPFPolygon();
            var pfB = b.ToPFPolygon();
            return Geo.JI(pfA, pfB);
        }
    }
}
