using System;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using ClipperLib;
using Geometry;

namespace WPF
{
    /// <summary>
    /// Conversions between canvas shapes (pixels, double) and library geometry (whole units).
    /// </summary>
    internal static class CommonUtils
    {
        /// <summary>
        /// The line from the first to the last point of the polyline, rounded to whole units.
        /// </summary>
        internal static PFLine ToPFLine(Polyline polyline)
        {
            return new PFLine(PointToIntPoint(polyline.Points.First()), PointToIntPoint(polyline.Points.Last()));
        }

        internal static IntPoint PointToIntPoint(Point point)
        {
            return new IntPoint((long)Math.Round(point.X), (long)Math.Round(point.Y));
        }

        internal static Point IntPointToPoint(IntPoint intPoint)
        {
            return new Point(intPoint.X, intPoint.Y);
        }

        internal static Line LineFromPoints(Point start, Point end)
        {
            return new Line { X1 = start.X, Y1 = start.Y, X2 = end.X, Y2 = end.Y };
        }

        /// <summary>
        /// The centre of the largest empty rectangle in the drawn polygon, a label spot that stays
        /// inside L-shaped rooms where the plain centroid may not.
        /// </summary>
        internal static Point CentroidLargestRectanglePath(Polygon polygon)
        {
            var pfPolygon = new PFPolygon(polygon.Points.Select(PointToIntPoint));
            pfPolygon.MakeCCW();
            return IntPointToPoint(pfPolygon.LargestEmptyRectangle(true, Enumerable.Empty<PFMultiPoint>()).Centroid());
        }
    }
}
