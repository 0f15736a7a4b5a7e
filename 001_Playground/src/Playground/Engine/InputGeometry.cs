/*
 * Turns plan JSON given in metres into an InputGeometry holding the boundary, facade lines and
 * entrance in internal units. Read builds on Polygon and Point, which other classes also call on
 * their own to check single outlines and coordinates. Every failure throws an ArgumentException
 * with a message meant for the user.
 */
using Geometry;
using Newtonsoft.Json.Linq;

namespace Playground.Engine;

/// <summary>Immutable plan geometry in the existing internal coordinate units.</summary>
public sealed record InputGeometry(
    PFPolygon Boundary,
    List<PFPolyline> Facades,
    PFPoint Entrance)
{
    /// <summary>Parses and validates plan geometry JSON.</summary>
    public static InputGeometry Read(JObject input, JToken? entranceOverride = null)
    {
        if (input == null)
            throw new ArgumentException("Missing input geometry.");

        var boundary = Polygon(input["boundary"]);
        var box = new PFBoundingBox(boundary);
        double area = boundary.Area();
        // The outline must cover 10 to 250 square metres and fit inside a 19 by 19 metre box.
        if (area > 250 * GeometryUnits.PerSquareMetre || area < 10 * GeometryUnits.PerSquareMetre
            || box.DiffX() > GeometryUnits.Metres(19) || box.DiffY() > GeometryUnits.Metres(19))
            throw new ArgumentException("Unsupported plan dimensions.");

        var entrance = Point(entranceOverride ?? input["entrance"]);
        // The entrance, taken from the override when one is given, must lie within 2 mm of the
        // outline.
        if (boundary.Distance(entrance) > GeometryUnits.Millimetres(2))
            throw new ArgumentException("Place the entrance on an outside wall.");

        if (input["facadeEdges"] is not JArray edgesArray || edgesArray.Count == 0)
            throw new ArgumentException("Mark at least one facade for daylight.");

        // Facade indices refer to the boundary points in their JSON order, not to the polygon
        // after MakeCCW. Index i is the edge from point i to the next point, wrapping around, so
        // with four points index 3 joins point 3 to point 0.
        var points = ((JArray)input["boundary"]!).Select(Point).ToArray();
        var facades = edgesArray.Select(edge =>
        {
            int index = (int)edge;
            if (index < 0 || index >= points.Length)
                throw new ArgumentException("Invalid facade edge.");
            return new PFPolyline(new[] { points[index], points[(index + 1) % points.Length] });
        }).ToList();

        return new InputGeometry(boundary, facades, entrance.ToPFPoint());
    }

    public static PFPolygon Polygon(JToken? value)
    {
        if (value is not JArray array || array.Count is < 4 or > 64)
            throw new ArgumentException("Invalid polygon.");

        // Points are reordered counter-clockwise before the axis-aligned check.
        var polygon = new PFPolygon(array.Select(Point));
        polygon.MakeCCW();
        if (!polygon.AxisAligned())
            throw new ArgumentException("The outline must be orthogonal.");
        return polygon;
    }

    public static ClipperLib.IntPoint Point(JToken? value)
    {
        if (value is not JArray point || point.Count != 2)
            throw new ArgumentException("Invalid point.");

        double x = (double)point[0]!;
        double y = (double)point[1]!;
        // Limits are in metres: each coordinate must be finite and within plus or minus 100, and
        // it is then scaled to internal integer units.
        if (!double.IsFinite(x) || !double.IsFinite(y) || Math.Abs(x) > 100 || Math.Abs(y) > 100)
            throw new ArgumentException("Invalid coordinate.");
        return new ClipperLib.IntPoint(GeometryUnits.Metres(x), GeometryUnits.Metres(y));
    }
}
