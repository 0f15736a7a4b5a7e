/*
 * Converts generated floor plans into transfer objects in metres, shifting each coordinate by a
 * world origin and then scaling it by 0.001. The public Map takes up to limit plans and gives each
 * one an id from its position. The private Map reads the plan's rooms, interior walls, statistics
 * and drawing, then adds doors: an optional entrance door hosted on the outer boundary, and one
 * door for each other room with an entrance, hosted on the nearest interior wall. All positions
 * and outlines pass through MapPoint.
 */
using ClipperLib;
using Geometry;
using Dorvomex;
using Dorvomex.DrawingPlan;

namespace TorbeFen.Archicad.Engine;

public static class PlanMapper
{
    /// <summary>
    /// Scale from plan units to metres; plan coordinates, wall lengths, door widths and furniture
    /// heights are all treated as millimetres.
    /// </summary>
    private const double MetresPerMillimetre = 0.001;

    public static List<PlanDto> Map(
        IEnumerable<Dorvomex.Entities.Plan> plans,
        IntPoint worldOrigin,
        IntPoint requestedEntrance,
        int limit,
        bool createEntranceDoor,
        string entranceWallGuid)
    {
        // Take caps the count, so a limit of zero or less gives an empty list; the Select index
        // produces ids plan-1, plan-2 and so on, in input order.
        return plans.Take(limit)
            .Select((plan, index) => Map(plan, worldOrigin, requestedEntrance, index, createEntranceDoor, entranceWallGuid))
            .ToList();
    }

    private static PlanDto Map(
        Dorvomex.Entities.Plan plan,
        IntPoint worldOrigin,
        IntPoint requestedEntrance,
        int index,
        bool createEntranceDoor,
        string entranceWallGuid)
    {
        // Listed once because it feeds both the Walls output and the host-wall search for room
        // doors further down.
        List<PFLine> interiorWalls = plan.GetAllInteriorWalls().ToList();
        Dorvomex.Analysis.PlanStatistics statistics = new Dorvomex.Analysis.PlanStatistics(plan);
        // The preview, furniture and run-furniture fields below all read plan.Drawing, so it is
        // built here when absent.
        if (plan.Drawing == null)
        {
            plan.MakeDrawing();
        }
        Dorvomex.DrawingPlan.Drawing drawing = plan.Drawing;

        // Door symbols are part of the drawing's furniture points, so both furniture outputs drop
        // names that appear in the door settings; doors are emitted separately as DoorDto entries.
        PlanDto result = new PlanDto
        {
            Id = $"plan-{index + 1}",
            Boundary = MapPoints(plan.Boundary.Points, worldOrigin),
            Rooms = plan.Rooms.Select(room => new RoomDto
            {
                Function = room.RoomFunction,
                Boundary = MapPoints(room.Boundary.Points, worldOrigin),
                LabelPosition = MapPoint(GetRoomLabelPosition(room.Boundary), worldOrigin)
            }).ToList(),
            Walls = interiorWalls.Select(wall => new SegmentDto
            {
                Start = MapPoint(wall.Start(), worldOrigin),
                End = MapPoint(wall.End(), worldOrigin)
            }).ToList(),
            PreviewRoomPolygons = Dorvomex.PlanFiltering.InternalRoomGeometry.GetInternalRooms(plan)
                .Where(room => room.HasInternalBoundary)
                .Select(room => MapPoints(room.InternalBoundary.Points, worldOrigin)).ToList(),
            PreviewWallPolygons = drawing.Walls
                .Select(wall => MapPoints(wall.Points, worldOrigin)).ToList(),
            PreviewFurniturePolylines = drawing.FurniturePoints
                .Where(furniture => !Dorvomex.Settings.Furniture.doors.Contains(furniture.Name))
                .SelectMany(furniture => furniture.Polylines)
                .Select(polyline => MapPoints(polyline.Points, worldOrigin)).ToList(),
            PreviewFurniturePolygons = drawing.FurniturePolygons
                .Select(furniture => MapPoints(furniture.Polygon.Points, worldOrigin)).ToList(),
            PreviewDoorPolylines = drawing.Doors
                .Select(polyline => MapPoints(polyline.Points, worldOrigin)).ToList(),
            PreviewWindowFramePolygons = drawing.WindowFrames
                .Select(windowFrame => MapPoints(windowFrame.Points, worldOrigin)).ToList(),
            PreviewGlassPolygons = drawing.Glass
                .Select(glass => MapPoints(glass.Points, worldOrigin)).ToList(),
            Efficiency = statistics.Efficiency,
            DaylightPenetrationIndex = statistics.DayLightPenetrationIndex,
            WallLengthMetres = statistics.WallLength * MetresPerMillimetre,
            Furniture = drawing.FurniturePoints
                .Where(furniture => !Dorvomex.Settings.Furniture.doors.Contains(furniture.Name))
                .Select(furniture => new FurnitureDto
                {
                    Type = furniture.Name.ToString(),
                    Position = MapPoint(furniture.BasePoint.ToIntPoint(), worldOrigin),
                    Rotation = furniture.Rotation,
                    Mirrored = furniture.Mirror
                }).ToList(),
            RunFurniture = drawing.FurniturePolygons
                .Select(furniture => new RunFurnitureDto
                {
                    Type = furniture.Name.ToString(),
                    Boundary = MapPoints(furniture.Polygon.Points, worldOrigin),
                    Height = GetRunFurnitureHeight(furniture.Name)
                }).ToList()
        };

        // The entrance room is the room whose boundary is closest to the requested point, and the
        // host wall is the nearest segment of the outer boundary, with its GUID supplied by the
        // caller; First throws when the plan has no rooms.
        if (createEntranceDoor)
        {
            Dorvomex.Entities.Room entranceRoom = plan.Rooms.OrderBy(room => room.Boundary.Distance(requestedEntrance)).First();
            Dorvomex.DoorPlacing.PlacePoint.DoorPoint entrance = new Dorvomex.DoorPlacing.PlacePoint.DoorPoint(
                                requestedEntrance.ToPFPoint(), true, plan.Entrance.Mirrored, Dorvomex.Furnishing.FurnitureType.DoorEntrance);
            PFLine entranceWall = plan.Boundary.ClosestSegment(requestedEntrance);
            result.Doors.Add(MapDoor(entrance, entranceRoom, entranceWall, entranceWallGuid, worldOrigin));
        }

        // Every other room with an entrance gets a door on the nearest interior wall, with an
        // empty host GUID. The entrance room is skipped whether or not createEntranceDoor is set,
        // so when it is off that room gets no door.
        for (int roomIndex = 0; roomIndex < plan.Rooms.Length; roomIndex++)
        {
            Dorvomex.Entities.Room room = plan.Rooms[roomIndex];
            if (roomIndex == plan.EntranceRoomIndex || room.Entrance == null)
            {
                continue;
            }
            PFLine hostWall = FindClosestWall(interiorWalls, room.Entrance.Point.ToIntPoint());
            result.Doors.Add(MapDoor(room.Entrance, room, hostWall, string.Empty, worldOrigin));
        }

        return result;
    }

    private static DoorDto MapDoor(Dorvomex.DoorPlacing.PlacePoint.DoorPoint entrance, Dorvomex.Entities.Room room,
        PFLine hostWall, string hostWallGuid, IntPoint worldOrigin)
    {
        // This is a direction vector, so unlike Position it is passed through without the origin
        // shift or the metre scaling.
        IntPoint roomDirection = room.Boundary.FindPerpVector(entrance.Point.ToIntPoint());
        // Width looks up the door type's millimetre width (850 becomes 0.85 m) and falls back to
        // 0.9 m for types missing from the table; Rotation is the host wall's angle.
        return new DoorDto
        {
            Position = MapPoint(entrance.Point.ToIntPoint(), worldOrigin),
            Width = Dorvomex.Settings.Furniture.doorWidths.TryGetValue(entrance.DoorType, out int width)
                ? width * MetresPerMillimetre
                : 0.9,
            Mirrored = entrance.Mirrored,
            OpensInward = entrance.Inwards,
            RoomDirection = new PointDto(roomDirection.X, roomDirection.Y),
            Rotation = hostWall.Angle(),
            HostWallGuid = hostWallGuid
        };
    }

    private static PFLine FindClosestWall(IReadOnlyCollection<PFLine> walls, IntPoint point)
    {
        if (walls.Count == 0)
        {
            throw new InvalidDataException("A generated door has no interior host Wall.");
        }
        // OrderBy is stable, so among walls at equal distance the one earliest in the list wins.
        return walls.OrderBy(wall => wall.Distance(point)).First();
    }

    private static List<PointDto> MapPoints(IEnumerable<IntPoint> points, IntPoint worldOrigin)
    {
        return points.Select(point => MapPoint(point, worldOrigin)).ToList();
    }

    private static IntPoint GetRoomLabelPosition(PFPolygon boundary)
    {
        // The copy stops MakeCCW from reorienting the room's own boundary, which is also mapped
        // for output.
        PFPolygon polygon = boundary.DeepCopy();
        polygon.MakeCCW();
        // Axis-aligned rooms take the centroid of the rectangle from
        // LargestRectangleInPolygon.Compute; other shapes use the weighted centroid.
        return polygon.AxisAligned()
            ? LargestRectangleInPolygon.Compute(polygon, true, Array.Empty<PFMultiPoint>()).Centroid()
            : polygon.WeightedCentroid();
    }

    private static PointDto MapPoint(IntPoint point, IntPoint worldOrigin)
    {
        // The origin is added in millimetres before scaling: point (2500, -1000) with origin
        // (10000, 5000) gives (12.5, 4.0) m.
        return new PointDto(
            (point.X + worldOrigin.X) * MetresPerMillimetre,
            (point.Y + worldOrigin.Y) * MetresPerMillimetre);
    }

    /// <summary>
    /// Closet runs get the closet height; every other run type gets the kitchen height. Both
    /// settings are in millimetres.
    /// </summary>
    private static double GetRunFurnitureHeight(Dorvomex.Furnishing.FurnitureType type)
    {
        return (type == Dorvomex.Furnishing.FurnitureType.Closet
            ? Dorvomex.Settings.Drawing.closetHeight
            : Dorvomex.Settings.Drawing.kitchenHeight) * MetresPerMillimetre;
    }
}
