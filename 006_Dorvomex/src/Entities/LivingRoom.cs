/*
 * Living room that works from its LivingRepresentation outlines instead of the plain boundary when
 * deciding door influence and snapping. It can also break itself into Circulation pieces and one
 * Living piece. The constructor does not set LivingRepresentation, so it must be assigned before
 * these methods run.
 */
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using Dorvomex.FurniturePlacing.FurnitureLivingPlacing;
using Dorvomex.PlanLibrary;

namespace Dorvomex.Entities;

public class LivingRoom : Room
{
    public LivingRepresentation LivingRepresentation { get; set; }

    public LivingRoom(Room unknownRoom) : base(unknownRoom)
    {
        RoomFunction = "Living";
    }

    public override bool DoesConnectingDoorInfluenceFurniture(IntPoint connectingRoomDoor)
    {
        // A connecting door affects furniture only when it touches the living outline that
        // excludes the hallway.
        return LivingRepresentation.BoundaryWithoutHallwayWithNonRoomWalls.Touches(connectingRoomDoor);
    }

    internal override IntPoint FindSnappingVector(PFLine line)
    {
        var dist = FindSnappingDist(line.Centroid());

        if (dist == 0)
        {
            return new IntPoint();
        }
        
        // The perpendicular is taken from the outline that includes non-room walls, not from
        // Boundary, and is then scaled to the wall half-width.
        var perp = LivingRepresentation.BoundaryWithNonRoomWalls.FindPerpVector(line);
        return perp.ScaleVectorToAbsoluteLength(dist);
    }

    public IEnumerable<RoomBase> SplitByVirtualEntrances()
    {
        var splitLines = new List<PFLine>();
        splitLines.AddRange(LivingRepresentation.VirtualEntrances);
        splitLines.AddRange(NonRoomWall);
        var splittedPolys = Boundary.Split(splitLines);
        // The pieces are sorted by ascending area: every piece but the largest becomes Circulation
        // and the largest becomes Living. A split that yields a single piece gives just one Living
        // room.
        var ordered = splittedPolys.OrderBy(p => p.Area()).ToList();

        for (int i = 0; i < ordered.Count - 1; i++)
        {
            yield return new RoomBase(ordered[i], "Circulation");
        }

        yield return new RoomBase(ordered.Last(), "Living");
    }
}
