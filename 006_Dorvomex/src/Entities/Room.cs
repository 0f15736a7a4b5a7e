/*
 * Serializable room: the boundary polygon, its walls grouped by kind (facade, back, internal and
 * non-room), an optional entrance, and designers for doors and furniture. The constructors derive
 * or copy the wall groups and then build the corner snapper and a new door designer. Rotate and
 * Translate apply one transform to every piece of geometry. The wall kind under a point selects
 * the half wall width used for snapping, and the internal-space methods take the walls away from
 * the boundary.
 */
using System.Linq;
using Geometry;
using Dorvomex.DoorPlacing.PlacePoint;
using Dorvomex.Furnishing.Entities.Block;
using Dorvomex.Settings;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dorvomex.Furnishing;
using Dorvomex.PlanLibrary;
using Dorvomex.Utils;
using ClipperLib;

namespace Dorvomex.Entities;

[DataContract]
public class Room : RoomBase
{
    [DataMember] public List<PFPolyline> Facade { get; set; }
    [DataMember] public List<PFPolyline> BackWall { get; set; }
    [DataMember] public List<PFPolyline> InternalWall { get; set; }
    [DataMember] public List<PFLine> NonRoomWall { get; set; }
    [DataMember] public DoorPoint Entrance { get; set; }
    [DataMember] public Dorvomex.Furnishing.Entities.FurnitureDesigner FurnitureDesigner { get; set; } = new();
    [DataMember] public DoorDesigner DoorDesigner { get; set; }
    /// <summary>
    /// Not a data member, so it is not serialized. RefreshCornerSnapper rebuilds it from the
    /// current Boundary, Facade and BackWall.
    /// </summary>
    internal CornerSnapper CornerSnapper { get; set;}

    public void Rotate(IntPoint anchor, double angle)
    {
        Boundary.Rotate(anchor, angle);
        for (int i = 0; i < Facade.Count; i++)
        {
            Facade[i].Rotate(anchor, angle);
        }

        for (int i = 0; i < BackWall.Count; i++)
        {
            BackWall[i].Rotate(anchor, angle);
        }

        for (int i = 0; i < InternalWall.Count; i++)
        {
            InternalWall[i].Rotate(anchor, angle);
        }

        for (int i = 0; i < NonRoomWall.Count; i++)
        {
            NonRoomWall[i].Rotate(anchor, angle);
        }

        Entrance?.Rotate(anchor, angle);
        FurnitureDesigner.Rotate(anchor, angle);
        DoorDesigner.Rotate(anchor, angle);
    }

    public void Translate(IntPoint vector)
    {
        Boundary.Translate(vector);
        for (int i = 0; i < Facade.Count; i++)
        {
            Facade[i].Translate(vector);
        }

        for (int i = 0; i < BackWall.Count; i++)
        {
            BackWall[i].Translate(vector);
        }

        for (int i = 0; i < InternalWall.Count; i++)
        {
            InternalWall[i].Translate(vector);
        }

        for (int i = 0; i < NonRoomWall.Count; i++)
        {
            NonRoomWall[i].Translate(vector);
        }

        Entrance?.Point.Translate(vector);
        FurnitureDesigner.Translate(vector);
        DoorDesigner.Translate(vector);
    }

    /// <summary>
    /// Shares the source's boundary and wall list references instead of copying them. The entrance
    /// is not carried over, FurnitureDesigner gets its default new instance, and DoorDesigner
    /// starts empty.
    /// </summary>
    public Room(Room unknownRoom) 
	{
        Boundary = unknownRoom.Boundary;
        Facade = unknownRoom.Facade;
        BackWall = unknownRoom.BackWall;
        InternalWall = unknownRoom.InternalWall;
        NonRoomWall = unknownRoom.NonRoomWall;
        CornerSnapper = new CornerSnapper(Boundary, Facade, BackWall);
        DoorDesigner = new DoorDesigner();
    }

    public Room(PFPolygon boundaryRoom, IReadOnlyCollection<PFPolyline> facadeApartment, IReadOnlyCollection<PFPolyline> backWallApartment, IReadOnlyCollection<PFLine> nonRoomBoundingWallsApartment)
    {
        Boundary = boundaryRoom;
        // Facade and back wall are the parts of the apartment walls that lie on this boundary.
        // InternalWall is the rest of the boundary. Non-room walls are kept only when their
        // centroid lies inside the boundary.
        Facade = Boundary.IntersectLineLevel(facadeApartment);
        BackWall = Boundary.IntersectLineLevel(backWallApartment);
        var allExternalWalls = new List<PFPolyline>();
        allExternalWalls.AddRange(Facade);
        allExternalWalls.AddRange(BackWall);
        InternalWall = Boundary.AxisAlignedDifferenceLineLevel(allExternalWalls).ToList();
        NonRoomWall = nonRoomBoundingWallsApartment
            .Where(l => Boundary.Contains(l.Centroid())).Select(l => l.DeepCopy()).ToList();
        CornerSnapper = new CornerSnapper(Boundary, Facade, BackWall);
        DoorDesigner = new DoorDesigner();
    }

    internal long FindSnappingDist(IntPoint point)
    {
        // Exterior walls are checked first, so a point touching both kinds gets the exterior half
        // width. A point on no wall gets 0.
        if (BackWall.Any(b => b.Touches(point)) || Facade.Any(f => f.Touches(point)))
        {
            return CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior();
        }
        
        if (InternalWall.Any(w => w.Touches(point)) || NonRoomWall.Any(w => w.Touches(point)))
        {
            return CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
        }

        return 0;
    }

    /// <summary>
    /// Returns a zero vector off the walls. Otherwise it returns the boundary's perpendicular to
    /// the line, scaled to the half wall width from FindSnappingDist.
    /// </summary>
    internal virtual IntPoint FindSnappingVector(PFLine line)
    {
        var dist = FindSnappingDist(line.Centroid());

        if (dist == 0)
        {
            return new IntPoint();
        }
        
        var perp = Boundary.FindPerpVector(line);
        return perp.ScaleVectorToAbsoluteLength(dist);
    }
    
    public void UpdateBestDoorOptionIndex()
    {
        if (Entrance != null)
        {
            // The loop does not stop at a match, so the last door option that touches the entrance
            // point becomes preferred.
            for (int i = 0; i < DoorDesigner.DoorOptions.Count; i++)
            {
                if (DoorDesigner.DoorOptions[i].Line.Touches(Entrance.Point.ToIntPoint()))
                {
                    DoorDesigner.PreferredDoorOptionIndex = i;
                }
            }
        }

        // This runs even when there is no entrance.
        DoorDesigner.KeepPreferredDoorOptionInRange();
    }

    /// <summary>
    /// The door point is ignored here: only rooms labelled Living report no influence. LivingRoom
    /// overrides this with a geometric test.
    /// </summary>
    public virtual bool DoesConnectingDoorInfluenceFurniture(IntPoint connectingRoomDoor)
    {
        return RoomFunction != "Living";
    }

    public void RefreshCornerSnapper()
    {
        CornerSnapper = new CornerSnapper(Boundary, Facade, BackWall);
    }

    /// <summary>
    /// Thickens the plan outline's edges by the exterior wall width, and the room's edges and
    /// internal walls by the interior width. It subtracts all of these from Boundary and keeps the
    /// largest remaining piece, simplified and made counter-clockwise.
    /// </summary>
    public PFPolygon GetInternalSpacePolygon(PFPolygon boundaryPlan)
    {
        var wallSegments = new List<PFPolygon>();
        foreach (var line in boundaryPlan.ExplodeToLines())
        {
            wallSegments.Add(line.Thicken(CustomSettingsPresenter.CustomSettings.SelectedWallWidthExterior));
        }
        foreach (var line in Boundary.ExplodeToLines())
        {
            wallSegments.Add(line.Thicken(CustomSettingsPresenter.CustomSettings.SelectedWallWidthInterior));
        }
        wallSegments.AddRange(InternalWall.ThickenMultiPoints(CustomSettingsPresenter.CustomSettings.SelectedWallWidthInterior));

        var wallSpacePolygon = Boundary.ClipDifference(wallSegments).OrderBy(o => o.Area()).ToList().Last();
        wallSpacePolygon.Simplify();
        wallSpacePolygon.MakeCCW();

        return wallSpacePolygon;
    }
    
    public PFPolygon GetInternalSpacePolygonSimple(PFPolygon boundaryPlan)
    {
        // Shrinks the room by half the interior width and the plan by half the exterior width,
        // then keeps the largest piece of their intersection. It returns null as soon as any step
        // produces nothing.
        var outerPoly = Boundary.Offset(-CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior()).FirstOrDefault();
        
        if (outerPoly == null)
        {
            return null;
        }
        var innerPoly = boundaryPlan.Offset(-CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior()).FirstOrDefault();
        if (innerPoly == null)
        {
            return null;
        }

        var inter = outerPoly.ClipIntersection(innerPoly);

        if (inter == null)
        {
            return null;
        }
        var wallSpacePolygon = inter.OrderBy(p => p.Area()).Last();
        wallSpacePolygon.Simplify();
        wallSpacePolygon.MakeCCW();
        return wallSpacePolygon;
    }

    public double GetInternalSpaceArea(PFPolygon boundaryPlan)
    {
        // Uses the wall-subtraction version, not the simple offset version.
        return GetInternalSpacePolygon(boundaryPlan).Area();
    }
}
