/*
 * Pairs an X and a Y interval into an axis-aligned box, built from the extents of a point set or
 * from two given intervals, and turns it into four corners or a polygon.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ClipperLib;
using Utils;

namespace Geometry.Float
{
    public class Domain2D
    {
        public Domain1D X { get; set; }
        public Domain1D Y { get; set; }

        public Domain2D(Point2D[] points)
        {
            X = new Domain1D(points.Select(p => p.X));
            Y = new Domain1D(points.Select(p => p.Y));
        }

        public Domain2D(Domain1D x, Domain1D y)
        {
            X = x;
            Y = y;
        }

        public Point2D[] Corners()
        {
            // Corners go from (min X, min Y) through (max X, min Y) and (max X, max Y) to (min X,
            // max Y).
            return new[] { new Point2D(X.Min, Y.Min), new Point2D(X.Max, Y.Min), new Point2D(X.Max, Y.Max), new Point2D(X.Min, Y.Max) };
        }

        public Polygon2D ToPolygon()
        {
            return new Polygon2D(Corners());
        }
    }
}
