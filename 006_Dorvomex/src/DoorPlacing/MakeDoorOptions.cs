/*
 * Produces the lines along which a room's door may be centred. Compute picks the door width from
 * the room function and keeps the room's internal wall segments, split at non-room walls, that are
 * at least that wide. FindBaseSegments keeps the overlaps of those segments with other rooms'
 * boundaries where a connection is allowed. Compute then shortens each overlap at both ends by
 * half a door width plus half a wall width. All three steps are lazy iterators, so the work runs
 * only on enumeration, and each enumeration constructs new DoorLine objects.
 */
using ClipperLib;
using Geometry;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Settings;

namespace Dorvomex.DoorPlacing;

public static class MakeDoorOptions
{
    static internal IEnumerable<DoorLine> Compute(Plan plan, Room room, int roomIndex)
    {
        // FuseBox rooms use the MiniDoor width; every other function uses the Door width.
        int allowedDoorWidth = room.RoomFunction == "FuseBox"
            ? Furniture.doorWidths[FurnitureType.MiniDoor]
            : Furniture.doorWidths[FurnitureType.Door];
        IEnumerable<DoorLine> doorsWithoutBaseInConsider = FindBaseSegments
            (
                internalWallSegmentsLong: Geometry.Geo.PolylinesToLines(room.InternalWall)
                    .SelectMany(w => w.SplitWithLines(plan.NonRoomWall))
                    .Where(l => l.Length() >= allowedDoorWidth)
                    .ToList(),
                plan: plan,
                roomIndex: roomIndex,
                allowedDoorWidth: allowedDoorWidth
            );
        foreach (DoorLine doorWoutBase in doorsWithoutBaseInConsider)
        {
            // A line end touching the plan boundary gets half the exterior wall width as its
            // buffer; any other end gets half the interior width.
            int extendStart = BufferSpace(plan.Boundary, doorWoutBase.Line.Start());
            int extendEnd = BufferSpace(plan.Boundary, doorWoutBase.Line.End());
            // Example: width 900 with buffers 50 and 100 needs a length of at least 1050, and
            // Extend then gets -500 and -550; the check keeps the two amounts from adding up to
            // more than the line's length.
            if (doorWoutBase.Line.Length() >= allowedDoorWidth + extendStart + extendEnd)
            {
                doorWoutBase.Line.Extend(-(allowedDoorWidth / 2 + extendStart), -(allowedDoorWidth / 2 + extendEnd));
                yield return doorWoutBase;
            }
        }
    }

    private static int BufferSpace(PFPolygon planBoundary, IntPoint point)
    {
        return planBoundary.Touches(point)
            ? CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior()
            : CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
    }

    /// <summary>
    /// Finds the door lines on the wall segments towards the rooms this room may connect to.
    /// </summary>
    /// <param name="internalWallSegmentsLong"></param>
    /// <param name="plan"></param>
    /// <param name="roomIndex"></param>
    /// <param name="allowedDoorWidth"></param>
    private static IEnumerable<DoorLine> FindBaseSegments(
        IEnumerable<PFLine> internalWallSegmentsLong,
        Plan plan,
        int roomIndex,
        int allowedDoorWidth)
    {

        Room room = plan.Rooms[roomIndex];
        // A function with no entry gets an empty set here, yet FindDoorOptionsWallSegment still
        // lets such a room connect to any room.
        HashSet<string> allowedConnectingRooms = Settings.Furnish.allowedDoorConnections.ContainsKey(room.RoomFunction)
            ? Settings.Furnish.allowedDoorConnections[room.RoomFunction]
            : new HashSet<string>();
        foreach (PFLine wallSegment in internalWallSegmentsLong)
        {
            IEnumerable<DoorLine> doorOptionsForSegment
                = FindDoorOptionsWallSegment(plan, allowedConnectingRooms, roomIndex, wallSegment);
            foreach (DoorLine doorLine in doorOptionsForSegment)
            {
                // Requires strictly more than the door width, while the first filter in Compute
                // also accepts segments of exactly that width.
                if (doorLine.Line.Length() > allowedDoorWidth)
                {
                    yield return doorLine;
                }
            }
        }
    }

    private static IEnumerable<DoorLine> FindDoorOptionsWallSegment(
        Plan plan, HashSet<string> allowedConnectingRooms, int roomIndex, PFLine wallSegment)
    {
        for (int i = 0; i < plan.Rooms.Length; i++)
        {
            if (i != roomIndex)
            {
                Room randRoom = plan.Rooms[i];
                // A pair is considered when either function has no entry in allowedDoorConnections
                // or this room's entry lists the other room's function; the other room's own entry
                // is not consulted.
                if (!Settings.Furnish.allowedDoorConnections.ContainsKey(plan.Rooms[roomIndex].RoomFunction) ||
                     !Settings.Furnish.allowedDoorConnections.ContainsKey(randRoom.RoomFunction) ||
                     allowedConnectingRooms.Contains(plan.Rooms[i].RoomFunction))
                {
                    // Each overlap of the wall segment with the other room's boundary becomes a
                    // DoorLine carrying that room's function and index.
                    IEnumerable<PFLine> lines = plan.Rooms[i].Boundary.IntersectLineLevel(wallSegment);
                    foreach (PFLine l in lines)
                    {
                        yield return new DoorLine(l, plan.Rooms[i].RoomFunction, i);
                    }
                }
            }
        }
    }
}
