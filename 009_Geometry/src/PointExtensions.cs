
/*
 * Extension methods that let ClipperLib.IntPoint values be used fluently; each forwards to a Geo
 * helper or builds a PFPoint or Point2D from the coordinates, holding no state and adding no logic
 * of its own.
 */
namespace Geometry
{
    public static class PointExtensions
    {
        public static double Distance(this ClipperLib.IntPoint point, ClipperLib.IntPoint other)
        {
            return Geo.Distance(point, other);
        }

        public static PFPoint ToPFPoint(this ClipperLib.IntPoint point)
        {
            return new PFPoint(point);
        }

        public static double AngleTo(this ClipperLib.IntPoint point, ClipperLib.IntPoint other)
        {
            return Geo.AngleBetween(point, other);
        }

        public static ClipperLib.IntPoint Move(this ClipperLib.IntPoint point, ClipperLib.IntPoint vector)
        {
            return Geo.TranslatePoint(point, vector);
        }

        public static Geometry.Float.Point2D ToPoint2D(this ClipperLib.IntPoint point)
        {
            return new Geometry.Float.Point2D(point.X, point.Y);
        }
    }
}
