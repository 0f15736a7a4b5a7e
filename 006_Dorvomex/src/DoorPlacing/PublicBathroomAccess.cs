/*
 * Checks whether a plan needs a bathroom reachable from a public room, and whether one exists.
 * IsSatisfied keeps rooms other than the entrance room that have an entrance and door options,
 * then tests each room's preferred door.
 */
using ClipperLib;
using Geometry;
using System.Linq;
using Dorvomex.Entities;

namespace Dorvomex.DoorPlacing;

public static class PublicBathroomAccess
{
    public const string ValidationMessage = "At least one bathroom must connect to the living room or a hallway.";

    public static bool IsRequired(Plan plan)
    {
        var beds = plan.Rooms.Count(room => room.RoomFunction == "Bed");
        var baths = plan.Rooms.Count(room => room.RoomFunction == "Bath");
        // && binds before ||, so 2 beds and 1 bath gives true, 1 bed and 1 bath gives false, and 0
        // beds and 1 bath gives true.
        return beds >= 2 && baths < beds || baths > beds;
    }

    public static bool IsSatisfied(Plan plan) =>
        plan.Rooms
            .Where((room, index) => index != plan.EntranceRoomIndex && room.Entrance != null
                && room.DoorDesigner.DoorOptions.Any())
            .Any(room =>
            {
                var door = room.DoorDesigner.PreferredDoorOption();
                // The preferred door only counts if it lies on the room's entrance point, within
                // 1e-5.
                if (((PFMultiPoint)door.Line).Distance(room.Entrance!.Point.ToIntPoint()) > 1e-5)
                    return false;
                var connected = plan.Rooms[door.IndexConnectingRoom];
                // Either end of the door may be the bath.
                return (room.RoomFunction == "Bath" && Settings.Furnish.publicRoomFunctions.Contains(connected.RoomFunction))
                    || (connected.RoomFunction == "Bath" && Settings.Furnish.publicRoomFunctions.Contains(room.RoomFunction));
            });
}
