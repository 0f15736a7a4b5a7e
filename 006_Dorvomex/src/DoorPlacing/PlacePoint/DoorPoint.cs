/*
 * Holds a placed door: its point, whether it opens inwards, whether it is mirrored, and its door
 * type. Two constructors derive Mirrored from a guiding boundary through HingeOnRightSide, which
 * reads Point, so Point must be assigned before that call; the third constructor takes Mirrored as
 * given.
 */
using Geometry;
using ClipperLib;
using Dorvomex.Furnishing;
using System;
using Dorvomex.Settings;

namespace Dorvomex.DoorPlacing.PlacePoint;
public class DoorPoint
{
    public PFPoint Point { get; set; }
    public bool Inwards { get; set; }
    public bool Mirrored { get; set; }
    public FurnitureType DoorType { get; set; }

    public DoorPoint(PFPoint point, PFPolygon boundaryForDoorGuiding, bool inwards, FurnitureType doorType)
    {
        Point = point;
        Inwards = inwards;
        Mirrored = HingeOnRightSide(boundaryForDoorGuiding);
        DoorType = doorType;
    }

    public DoorPoint(IntPoint point, PFPolygon boundaryForDoorGuiding, bool inwards, FurnitureType doorType)
    {
        Point = point.ToPFPoint();
        Inwards = inwards;
        Mirrored = HingeOnRightSide(boundaryForDoorGuiding);
        DoorType = doorType;
    }

    public DoorPoint(PFPoint point, bool inwards, bool mirrored, FurnitureType doorType)
    {
        Point = point;
        Inwards = inwards;
        Mirrored = mirrored;
        DoorType = doorType;
    }

    public bool HingeOnRightSide(PFPolygon boundaryForDoorGuiding)
    {
        IntPoint perpendicularPoint = boundaryForDoorGuiding.FindPerpVector(Point.ToIntPoint());
        PFLine line = boundaryForDoorGuiding.ClosestSegment(Point.ToIntPoint());
        // When the point lies farther than maxDistToDecideHingeRotationOn from at least one end of
        // its closest segment, a convex corner within that distance decides. A corner near the
        // start gives true and one near the end gives false, and the start is checked first.
        if (Math.Max(Geometry.Geo.Distance(line.Start(), Point.ToIntPoint()), Geometry.Geo.Distance(line.End(), Point.ToIntPoint())) > Furnish.maxDistToDecideHingeRotationOn)
        {
            int idxClosest = boundaryForDoorGuiding.IndexClosestPoint(line.Start());
            if (Geometry.Geo.Distance(Point.ToIntPoint(), line.Start()) < Furnish.maxDistToDecideHingeRotationOn && boundaryForDoorGuiding.ConvexCorner(idxClosest))
            {
                return true;
            }
            idxClosest = boundaryForDoorGuiding.IndexClosestPoint(line.End());
            if (Geometry.Geo.Distance(Point.ToIntPoint(), line.End()) < Furnish.maxDistToDecideHingeRotationOn && boundaryForDoorGuiding.ConvexCorner(idxClosest))
            {
                return false;
            }
        }
        // Otherwise the sign of the angle between the boundary's perpendicular vector at the point
        // and the vector to the boundary's furthest point decides, and an angle of zero counts as
        // true.
        IntPoint furthestPoint = boundaryForDoorGuiding.FurthestPoint(Point.ToIntPoint());
        IntPoint perpendicularPointFromDoorToFurthestCorner = Geometry.Geo.VectorTwoPoint(Point.ToIntPoint(), furthestPoint);
        double res = Geometry.Geo.AngleBetween(perpendicularPoint, perpendicularPointFromDoorToFurthestCorner);
        return res <= 0;
    }
    public void Rotate(IntPoint anchor, double angle)
    {
        // Only the point moves; Inwards, Mirrored and DoorType keep their values.
        Point.Rotate(anchor, angle);
    }
}
