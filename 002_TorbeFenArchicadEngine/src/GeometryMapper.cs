/*
 * Turns picked geometry given in metres into integer millimetres relative to the boundary's lowest
 * X and Y, and collects the result in a GeometryContext. The boundary loses a repeated closing
 * point and duplicates and is made counter-clockwise. Facades are the boundary segments that run
 * parallel to, and near, a selected wall line. The stored origin lets spatial overrides be moved
 * into the same local frame. Invalid input is reported by throwing InvalidDataException with a
 * message for the user.
 */
using ClipperLib;
using Geometry;
using Geometry.Float;
using Planning.Generate.Input;

namespace TorbeFen.Archicad.Engine;

public sealed class GeometryContext
{
    public required PFPolygon Boundary { get; init; }
    public required Polygon2D BoundaryFloat { get; init; }
    public required List<PFPolyline> Facades { get; init; }
    public required PFPoint Entrance { get; init; }
    /// <summary>
    /// The millimetre offset subtracted from every input point; adding it back returns world
    /// coordinates.
    /// </summary>
    public required IntPoint WorldOrigin { get; init; }
    public int ExteriorWallWidth { get; init; }
    public bool CreateEntranceDoor { get; init; }
    public string EntranceWallGuid { get; init; } = string.Empty;
}

public static class GeometryMapper
{
    private const double MillimetresPerMetre = 1000;
    /// <summary>
    /// In millimetres: a wall line must lie within 500 mm of a boundary segment's midpoint.
    /// </summary>
    private const double MaximumFacadeProjectionDistance = 500;
    /// <summary>
    /// Absolute cosine threshold, which allows about 11.5 degrees between the two directions.
    /// </summary>
    private const double MinimumParallelCosine = 0.98;

    public static GeometryContext Map(GeometryInputDto input)
    {
        // This counts the raw points, so a closed triangle sent as two points plus a repeat passes
        // here and is caught after the closing point is removed.
        if (input.Boundary.Count < 3)
        {
            throw new InvalidDataException("Select one Archicad Zone with a valid boundary.");
        }

        var zonePoints = RemoveClosingPoint(input.Boundary)
            .Select(ToMillimetres)
            .ToList();
        if (zonePoints.Count < 3)
        {
            throw new InvalidDataException("The selected Zone boundary needs at least three unique points.");
        }
        // X and Y minimums are taken separately, so the origin need not be a vertex: points (2,5)
        // and (4,1) give (2,1).
        var origin = new IntPoint(zonePoints.Min(point => point.X), zonePoints.Min(point => point.Y));
        var normalizedPoints = zonePoints
            .Select(point => new IntPoint(point.X - origin.X, point.Y - origin.Y))
            .ToList();

        var boundary = new PFPolygon(normalizedPoints);
        boundary.RemoveDuplicatePoints();
        boundary.MakeCCW();

        // Wall polylines with fewer than two points are skipped. The rest get the same origin
        // shift, are split into segments, and lose any zero-length ones.
        var facadeLines = input.Facades
            .Where(polyline => polyline.Count >= 2)
            .Select(polyline => new PFPolyline(polyline
                .Select(ToMillimetres)
                .Select(point => new IntPoint(point.X - origin.X, point.Y - origin.Y))))
            .SelectMany(polyline => polyline.ExplodeToLines())
            .Where(line => line.Length() > 0)
            .ToList();
        var facades = ProjectFacades(boundary, facadeLines);
        // Having no wall lines at all is allowed and gives no facades; only wall lines that match
        // no boundary segment are an error.
        if (facadeLines.Count > 0 && facades.Count == 0)
        {
            throw new InvalidDataException("The selected facade Walls do not follow the selected Zone boundary.");
        }

        if (input.Entrance == null)
        {
            throw new InvalidDataException("Select an entrance Door or pick an entrance point on a facade Wall.");
        }
        var rawEntrance = ToMillimetres(input.Entrance);
        // The entrance is moved into the local frame first, then handed with the boundary to
        // RoughProjectionPolygon.
        var entrance = new PFPoint(rawEntrance.X - origin.X, rawEntrance.Y - origin.Y);
        entrance.RoughProjectionPolygon(boundary);
        var boundaryFloat = new Polygon2D(normalizedPoints.Select(point => new Point2D(point.X, point.Y)));
        // The floating-point copy is made counter-clockwise on its own, apart from the integer
        // polygon.
        boundaryFloat.MakeCCW();

        return new GeometryContext
        {
            Boundary = boundary,
            BoundaryFloat = boundaryFloat,
            Facades = facades,
            Entrance = entrance,
            WorldOrigin = origin,
            ExteriorWallWidth = ToWallWidth(input.ExteriorWallThickness),
            CreateEntranceDoor = input.CreateEntranceDoor,
            EntranceWallGuid = input.EntranceWallGuid
        };
    }

    /// <summary>
    /// Returns an empty list for null. Entries without a room function or a location are dropped,
    /// and the function name is trimmed. Each location is moved into local millimetres, and any
    /// that falls outside the boundary is discarded.
    /// </summary>
    public static List<Override> MapSpatialOverrides(
        IEnumerable<SpatialOverrideDto>? spatialOverrides,
        GeometryContext geometry)
    {
        if (spatialOverrides == null)
        {
            return new List<Override>();
        }

        return spatialOverrides
            .Where(spatialOverride =>
                !string.IsNullOrWhiteSpace(spatialOverride.RoomFunction) &&
                spatialOverride.Location != null)
            .Select(spatialOverride => new Override(
                spatialOverride.RoomFunction!.Trim(),
                ToLocalPoint(spatialOverride.Location!, geometry.WorldOrigin)))
            .Where(spatialOverride => geometry.Boundary.Contains(spatialOverride.Location))
            .ToList();
    }

    private static IEnumerable<PointDto> RemoveClosingPoint(IReadOnlyList<PointDto> points)
    {
        // Points equal within 0.000001 m (a thousandth of a millimetre) count as a closing repeat
        // and are removed once.
        if (points.Count > 1 && Same(points[0], points[^1]))
        {
            return points.Take(points.Count - 1);
        }
        return points;
    }

    private static bool Same(PointDto first, PointDto second)
    {
        return Math.Abs(first.X - second.X) < 0.000001 && Math.Abs(first.Y - second.Y) < 0.000001;
    }

    /// <summary>
    /// Keeps each boundary segment that at least one wall line is parallel to and lies within 500
    /// mm of. The facades therefore follow the boundary's own segments, not the wall lines.
    /// </summary>
    private static List<PFPolyline> ProjectFacades(PFPolygon boundary, IReadOnlyCollection<PFLine> facadeLines)
    {
        if (facadeLines.Count == 0)
        {
            return new List<PFPolyline>();
        }

        return boundary.ExplodeToLines()
            .Where(segment => facadeLines.Any(facade =>
                AreParallel(segment, facade) &&
                facade.Distance(segment.Centroid()) <= MaximumFacadeProjectionDistance))
            .Select(segment => segment.ToPolyline())
            .ToList();
    }

    /// <summary>
    /// The absolute value makes opposite directions count as parallel. A zero-length line gives
    /// false. For example, (1000,0) and (-1000,150) give 1,000,000 / (1000 × 1011.2) ≈ 0.989, which
    /// passes.
    /// </summary>
    private static bool AreParallel(PFLine first, PFLine second)
    {
        var firstX = first.End().X - first.Start().X;
        var firstY = first.End().Y - first.Start().Y;
        var secondX = second.End().X - second.Start().X;
        var secondY = second.End().Y - second.Start().Y;
        var denominator = first.Length() * second.Length();
        return denominator > 0 && Math.Abs(firstX * secondX + firstY * secondY) / denominator >= MinimumParallelCosine;
    }

    private static IntPoint ToMillimetres(PointDto point)
    {
        // For example, 3.1416 m becomes 3141.6 and rounds to 3142 mm.
        return new IntPoint((long)Math.Round(point.X * MillimetresPerMetre), (long)Math.Round(point.Y * MillimetresPerMetre));
    }

    private static PFPoint ToLocalPoint(PointDto point, IntPoint origin)
    {
        var value = ToMillimetres(point);
        return new PFPoint(value.X - origin.X, value.Y - origin.Y);
    }

    private static int ToWallWidth(double metres)
    {
        // 0.3 m gives 300 mm, 0.005 m gives 5 and is raised to 10, 0.8 m is capped at 500, and
        // zero or negative gives 0.
        return metres <= 0 ? 0 : Math.Clamp((int)Math.Round(metres * MillimetresPerMetre), 10, 500);
    }
}
