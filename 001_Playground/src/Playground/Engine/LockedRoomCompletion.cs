/*
 * Decides whether a candidate plan may continue a stored plan in which some rooms were locked, and
 * whether a built plan's rooms all connect to its entrance room. Validate compares the stored
 * continuation with the new candidate, input and settings, and uses ValidateOutline for the
 * boundary. EnsureConnected works on a Plan on its own. Every rejection throws an
 * ArgumentException with the Conflict message.
 */
using Newtonsoft.Json.Linq;
using Geometry;
using Dorvomex.DoorPlacing;
using Dorvomex.Entities;

namespace Playground.Engine;

/// <summary>
/// Connectivity and continuation validation for locked-room completion.
/// </summary>
public static class LockedRoomCompletion
{
    public const string Conflict = "No connected alternative fits around the locked room polygons. Try unlocking an adjacent room.";

    public static void Validate(
        JObject continuation,
        JObject candidate,
        JObject input,
        JObject settings)
    {
        if (continuation["candidate"] is not JObject stored
            || stored["rooms"] is not JArray storedRooms
            || candidate["rooms"] is not JArray candidateRooms)
            throw new ArgumentException(Conflict);

        // Locked room keys must be present, non-empty and distinct, and the settings must match
        // the stored ones exactly.
        var keys = ((JArray?)continuation["lockedRooms"] ?? new JArray()).Values<string>().ToArray();
        if (keys.Length == 0 || keys.Distinct().Count() != keys.Length
            || !JToken.DeepEquals(settings, continuation["settings"]))
            throw new ArgumentException(Conflict);

        // The boundary may differ from the stored input; only the facade edges and the entrance
        // must be identical here. The boundary itself is judged in ValidateOutline.
        foreach (var field in new[] { "facadeEdges", "entrance" })
            if (!JToken.DeepEquals(input[field], continuation["input"]?[field]))
                throw new ArgumentException(Conflict);

        ValidateOutline(continuation, input, storedRooms, keys!);

        // If either candidate has no entrance, the input entrance is used in its place before
        // comparing.
        if (!JToken.DeepEquals(stored["entrance"] ?? input["entrance"], candidate["entrance"] ?? input["entrance"]))
            throw new ArgumentException(Conflict);

        // Each locked key must match exactly one room in both the stored and the new candidate,
        // and those two rooms must have the same function and polygon.
        foreach (var key in keys)
        {
            var oldRooms = storedRooms.Where(room => (string)room["roomKey"]! == key).ToArray();
            var newRooms = candidateRooms.Where(room => (string)room["roomKey"]! == key).ToArray();
            if (oldRooms.Length != 1 || newRooms.Length != 1)
                throw new ArgumentException(Conflict);
            if (!JToken.DeepEquals(oldRooms[0]["function"], newRooms[0]["function"])
                || !JToken.DeepEquals(oldRooms[0]["polygon"], newRooms[0]["polygon"]))
                throw new ArgumentException(Conflict);
        }
    }

    /// <summary>
    /// Each locked room from the stored candidate must lie inside the current boundary, leaving no
    /// outside part of positive area.
    /// </summary>
    private static void ValidateOutline(
        JObject continuation, JObject input, JArray rooms, string[] keys)
    {
        var stored = InputGeometry.Polygon(continuation["input"]?["boundary"]);
        var current = InputGeometry.Polygon(input["boundary"]);
        var storedLines = stored.ExplodeToLines();
        var currentLines = current.ExplodeToLines();

        foreach (var room in rooms.Where(room => keys.Contains((string)room["roomKey"]!)))
        {
            var polygon = InputGeometry.Polygon(room["polygon"]);
            if (polygon.ClipDifference(current).Any(part => part.Area() > 0))
                throw new ArgumentException(Conflict);

            foreach (var segment in polygon.ExplodeToLines())
            {
                // oldDifference is the part of the room edge that lies off the stored outline, so
                // removing it leaves the part that lay on the stored outline. That part must still
                // lie wholly on the current outline, so a locked wall that sat on an outside wall
                // cannot become an inner wall.
                var oldDifference = segment.AxisAlignedDifference(storedLines).ToArray();
                if (segment.AxisAlignedDifference(oldDifference).Any(part => part.AxisAlignedDifference(currentLines)
                        .Any(newPart => newPart.Length() > 0)))
                    throw new ArgumentException(Conflict);
            }
        }
    }

    /// <summary>
    /// Confirms that every room of the plan can reach the entrance room
    /// through the door graph.
    /// </summary>
    public static void EnsureConnected(Plan plan)
    {
        var reachable = new HashSet<int> { plan.EntranceRoomIndex };
        // Edges come only from door options within one unit of a room's entrance point, and each
        // links that room to the room the door opens onto.
        var edges = new List<(int From, int To)>();
        for (int index = 0; index < plan.Rooms.Length; index++)
        {
            Room room = plan.Rooms[index];
            if (room.Entrance == null || index == plan.EntranceRoomIndex)
                continue;
            foreach (DoorLine option in room.DoorDesigner.DoorOptions.Where(
                option => option.Line.Distance(room.Entrance.Point.ToIntPoint()) <= 1))
                edges.Add((index, option.IndexConnectingRoom));
        }

        // Edges are treated as undirected, and passes repeat until the reachable set stops
        // growing. With room 0 as the entrance and edges 2–1 then 1–0, the first pass adds room 1,
        // the second adds room 2, and the third changes nothing.
        int previous;
        do
        {
            previous = reachable.Count;
            foreach (var edge in edges)
            {
                if (reachable.Contains(edge.From) || reachable.Contains(edge.To))
                {
                    reachable.Add(edge.From);
                    reachable.Add(edge.To);
                }
            }
        } while (reachable.Count != previous);

        if (reachable.Count != plan.Rooms.Length)
            throw new ArgumentException(Conflict);
    }
}
