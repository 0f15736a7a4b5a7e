/*
 * Moves room doors to spots where the door's clearance zones miss the furniture of retained rooms,
 * then trims furniture options that would clash. TryPlace ranks candidate points on each door
 * option's line and tests each point in both mirror states against cached furniture footprints. It
 * commits the first fit to the room and records that door's clearances for each room they fall in.
 * Footprints are drawn once per room with the original doors put back, so they show furniture as
 * it was laid out before any door moved. KeepCompatibleOptions reads the recorded clearances, so
 * it has to run after the TryPlace calls.
 */
using ClipperLib;
using Geometry;
using Dorvomex.DoorPlacing;
using Dorvomex.DoorPlacing.PlacePoint;
using Dorvomex.DrawingPlan;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Settings;

namespace Playground.Engine;

public sealed class RetainedDoorPlacement
{
    private readonly Plan plan;
    /// <summary>
    /// Rooms whose furniture must be kept; only these rooms get footprints and clearance checks.
    /// </summary>
    private readonly ISet<int> retained;
    /// <summary>
    /// Entrances indexed like plan.Rooms; Footprints puts them back while drawing, so doors already
    /// moved don't change the footprints.
    /// </summary>
    private readonly DoorPoint[] originalDoors;
    /// <summary>
    /// Cache keyed by room index, holding one polygon list per furniture option in the same order
    /// as FurnitureOptions.
    /// </summary>
    private readonly Dictionary<int, List<List<PFPolygon>>> furniture = [];
    /// <summary>
    /// Clearance polygons from every committed placement, keyed by the furnished room they lie in.
    /// </summary>
    private readonly Dictionary<int, List<PFPolygon>> newClearances = [];

    public RetainedDoorPlacement(Plan plan, ISet<int> retained, DoorPoint[] originalDoors)
    {
        this.plan = plan;
        this.retained = retained;
        this.originalDoors = originalDoors;
    }

    /// <summary>
    /// Returns false and leaves the room unchanged when no candidate clears the furniture in either
    /// mirror state. The preferred point falls back from the original door to the current entrance
    /// to the first boundary point.
    /// </summary>
    public bool TryPlace(int roomIndex, DoorPoint? original, int oldConnection)
    {
        var room = plan.Rooms[roomIndex];
        var preferred = original?.Point.ToIntPoint() ?? room.Entrance?.Point.ToIntPoint() ?? room.Boundary.Points[0];
        var doorType = original?.DoorType ?? room.Entrance?.DoorType ?? FurnitureType.Door;
        var inwards = CustomSettingsPresenter.CustomSettings.InwardFacingDoor(room.RoomFunction);
        // The old connecting room comes first, then distance. For example, a point 300 mm from
        // preferred on the old connection beats one 50 mm away on another connection. OrderBy is
        // stable, so ties keep the CandidatePoints order.
        var candidates = room
            .DoorDesigner.DoorOptions.Select((option, index) => (option, index))
            .SelectMany(item => CandidatePoints(roomIndex, item.option.IndexConnectingRoom, item.option.Line, preferred, doorType).Select(point => (point, item.option, item.index)))
            .OrderBy(item => item.option.IndexConnectingRoom == oldConnection ? 0 : 1)
            .ThenBy(item => Geo.Distance(item.point, preferred));
        foreach (var (point, option, optionIndex) in candidates)
        {
            var boundary = plan.GetBoundaryForDoorGuiding(roomIndex, option.IndexConnectingRoom);
            var placement = new DoorPoint(point, boundary, inwards, doorType);
            var preferredMirrored = original?.Mirrored ?? placement.Mirrored;
            // The original mirror state is tried first, then the flipped one.
            foreach (var mirrored in new[] { preferredMirrored, !preferredMirrored })
            {
                placement.Mirrored = mirrored;
                var publishedClearances = DoorClearances(roomIndex, option.IndexConnectingRoom, placement);
                // Each room's clearances are tested only against its preferred furniture option;
                // KeepCompatibleOptions filters the other options later.
                if (publishedClearances.Any(item => Intersects(Footprints(item.Key)[plan.Rooms[item.Key].FurnitureDesigner.PreferredFurnitureOption], item.Value))) continue;
                room.Entrance = placement;
                room.DoorDesigner.PreferredDoorOptionIndex = optionIndex;
                foreach (var item in publishedClearances)
                {
                    if (!newClearances.TryGetValue(item.Key, out var clearances)) newClearances[item.Key] = clearances = [];
                    clearances.AddRange(item.Value);
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps, for each room that received clearances, only the options that don't overlap them, and
    /// remaps the preferred index into the shorter list. For example, keeping options 0, 2 and 3
    /// with preferred 2 makes preferred 1. Throws when the preferred option itself clashes.
    /// </summary>
    public void KeepCompatibleOptions()
    {
        foreach (var item in newClearances)
        {
            var designer = plan.Rooms[item.Key].FurnitureDesigner;
            var footprints = Footprints(item.Key);
            var options = Enumerable.Range(0, designer.FurnitureOptions.Count).Where(index => !Intersects(footprints[index], item.Value)).ToArray();
            var preferred = Array.IndexOf(options, designer.PreferredFurnitureOption);
            if (preferred < 0) throw new ArgumentException("No door position fits around the current furniture.");
            designer.FurnitureOptions = options.Select(index => designer.FurnitureOptions[index]).ToList();
            designer.PreferredFurnitureOption = preferred;
        }
    }

    private IEnumerable<IntPoint> CandidatePoints(int roomIndex, int connectingRoom, PFLine line, IntPoint preferred, FurnitureType type)
    {
        // Seed points are the projection of the preferred point, both ends, the centroid and, when
        // an entrance exists, the projection of that entrance.
        var points = new List<IntPoint> { line.CPPoint(preferred), line.Start(), line.End(), line.Centroid() };
        if (plan.Rooms[roomIndex].Entrance != null) points.Add(line.CPPoint(plan.Rooms[roomIndex].Entrance!.Point.ToIntPoint()));
        // Adds a point every 100 mm along the line; the end itself is already a seed.
        for (int offset = GeometryUnits.Millimetres(100); offset < line.Length(); offset += GeometryUnits.Millimetres(100)) points.Add(line.PointOnAbsoluteLength(offset));
        // The offset is half the door width plus 1 mm, scaled from the line's vector, so a door
        // centred on a shifted point has its edge just past a furniture vertex. A zero-length line
        // gets no offset.
        var perpendicular = line.Length() > 0 ? Geo.ScaleVectorToAbsoluteLength(line.ToVector(), Dorvomex.Settings.Furniture.doorWidths[type] / 2 + GeometryUnits.Millimetres(1)) : Geo.origin;
        foreach (var index in new[] { roomIndex, connectingRoom }.Distinct().Where(HasFurniture))
        {
            var designer = plan.Rooms[index].FurnitureDesigner;
            foreach (var point in Footprints(index)[designer.PreferredFurnitureOption].SelectMany(polygon => polygon.Points))
            {
                points.Add(line.CPPoint(new IntPoint(point.X + perpendicular.X, point.Y + perpendicular.Y)));
                points.Add(line.CPPoint(new IntPoint(point.X - perpendicular.X, point.Y - perpendicular.Y)));
            }
        }
        // Duplicate coordinates are removed, keeping the first occurrence, so seed order survives.
        return points.GroupBy(point => (point.X, point.Y)).Select(group => group.First());
    }

    /// <summary>
    /// Builds clearance polygons for each furnished room the door touches: a rectangle in each such
    /// room, plus the swing area in the room the door opens into.
    /// </summary>
    private Dictionary<int, List<PFPolygon>> DoorClearances(int roomIndex, int connectingRoom, DoorPoint door)
    {
        var point = door.Point.ToIntPoint();
        var published = new Dictionary<int, List<PFPolygon>>();
        // The swing area is the convex hull of the door symbol's points, mirrored if needed,
        // turned to the boundary's perpendicular (plus pi for outward doors), then moved to the
        // door point.
        var domain = ConvexHull(FurnitureLibrary.GetFurniture(door.DoorType, null).Polylines.SelectMany(line => line.Points));
        if (door.Mirrored) domain.MirrorYZ();
        var angle = plan.Rooms[roomIndex].Boundary.FindRotationPerpVector(point) + (door.Inwards ? 0 : System.Math.PI);
        domain.Rotate(Geo.origin, angle);
        domain.Translate(point);
        foreach (var index in new[] { roomIndex, connectingRoom }.Distinct().Where(HasFurniture))
        {
            var room = plan.Rooms[index];
            var gap = CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
            // The rectangle runs from gap behind the centreline to gap plus 600 mm in front, half
            // a door width to each side. With a 50 mm half wall, that is -50 to 650 mm.
            var clearance = room.Boundary.PerpRectangleFromCenterline(point, -gap, gap + GeometryUnits.Millimetres(600), Dorvomex.Settings.Furniture.doorWidths[door.DoorType] / 2);
            published[index] = [clearance];
            // Inward doors swing into roomIndex, outward doors into connectingRoom.
            if (door.Inwards && index == roomIndex || !door.Inwards && index == connectingRoom) published[index].Add(domain);
        }
        return published;
    }

    /// <summary>
    /// A room counts only if it is retained and at least one furniture option holds points,
    /// polygons or corners.
    /// </summary>
    private bool HasFurniture(int index) => retained.Contains(index) && plan.Rooms[index].FurnitureDesigner.FurnitureOptions.Any(option => option.Points.Count > 0 || option.Polys.Count > 0 || option.Corners.Count > 0);

    /// <summary>
    /// Finds the polygons furniture takes up in the room for each furniture option by drawing the
    /// whole plan with that option selected.
    /// </summary>
    private List<List<PFPolygon>> Footprints(int roomIndex)
    {
        if (furniture.TryGetValue(roomIndex, out var cached)) return cached;
        var designer = plan.Rooms[roomIndex].FurnitureDesigner;
        var original = designer.PreferredFurnitureOption;
        var currentDoors = plan.Rooms.Select(room => room.Entrance).ToArray();
        var options = new List<List<PFPolygon>>();
        try
        {
            // The original doors go back in so entrance-dependent furniture draws as before;
            // finally restores the current doors and the preferred option even if drawing throws.
            for (int i = 0; i < plan.Rooms.Length; i++) plan.Rooms[i].Entrance = this.originalDoors[i];
            for (int option = 0; option < designer.FurnitureOptions.Count; option++)
            {
                designer.PreferredFurnitureOption = option;
                var drawing = new Dorvomex.DrawingPlan.Drawing(plan);
                var polygons = drawing.FurniturePolygons.Where(item => item.RoomIndex == roomIndex).Select(item => item.Polygon).ToList();
                // Door symbols are skipped. Closed polylines of at least four points become
                // polygons without their repeated end point, and zero-area ones are dropped. A
                // bounding box is used when none remain.
                foreach (var item in drawing.FurniturePoints.Where(item => item.RoomIndex == roomIndex && !Dorvomex.Settings.Furniture.doors.Contains(item.Name)))
                {
                    var closed = item.Polylines.Where(line => line.Points.Length >= 4 && Geo.SamePoint(line.Points[0], line.Points[^1])).Select(line => new PFPolygon(line.Points.Take(line.Points.Length - 1))).Where(polygon => System.Math.Abs(polygon.Area()) > 0).ToList();
                    polygons.AddRange(closed.Count > 0 ? closed : [new PFBoundingBox(item.Polylines).ToPolygon()]);
                }
                options.Add(polygons);
            }
        }
        finally
        {
            designer.PreferredFurnitureOption = original;
            for (int i = 0; i < plan.Rooms.Length; i++) plan.Rooms[i].Entrance = currentDoors[i];
        }
        return furniture[roomIndex] = options;
    }

    /// <summary>
    /// Overlaps count only above 1 mm² of area, so shared edges and rounding slivers don't
    /// register.
    /// </summary>
    private static bool Intersects(IEnumerable<PFPolygon> furniture, IEnumerable<PFPolygon> clearances)
        => furniture.Any(item => clearances.Any(clearance => item.ClipIntersection(clearance).Any(overlap => System.Math.Abs(overlap.Area()) > GeometryUnits.PerMillimetre * GeometryUnits.PerMillimetre)));

    /// <summary>
    /// Andrew's monotone chain: the lower hull comes from points sorted by X then Y, the upper hull
    /// from the reverse order. Popping on cross &lt;= 0 removes right turns and collinear points,
    /// giving a counterclockwise hull.
    /// </summary>
    private static PFPolygon ConvexHull(IEnumerable<IntPoint> source)
    {
        var points = source.GroupBy(point => (point.X, point.Y)).Select(group => group.First()).OrderBy(point => point.X).ThenBy(point => point.Y).ToArray();
        var hull = new List<IntPoint>();
        foreach (var point in points)
        {
            while (hull.Count >= 2 && Cross(hull[^2], hull[^1], point) <= 0) hull.RemoveAt(hull.Count - 1);
            hull.Add(point);
        }
        int lower = hull.Count;
        foreach (var point in Enumerable.Reverse(points).Skip(1))
        {
            while (hull.Count > lower && Cross(hull[^2], hull[^1], point) <= 0) hull.RemoveAt(hull.Count - 1);
            hull.Add(point);
        }

        // The last point added repeats the first and is dropped.
        hull.RemoveAt(hull.Count - 1);
        return new PFPolygon(hull);
    }

    /// <summary>
    /// Twice the signed area of triangle a, b, c, positive for a left turn; the products are taken
    /// in double.
    /// </summary>
    private static double Cross(IntPoint a, IntPoint b, IntPoint c) => (b.X - a.X) * (double)(c.Y - a.Y) - (b.Y - a.Y) * (double)(c.X - a.X);
}
