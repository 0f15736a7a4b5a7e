/*
 * Checks that the door swing at the plan's fixed entrance is not blocked. Opening builds the swing
 * area from the door template and places it at the entrance. Walls thickens the interior walls and
 * the boundary edges away from the entrance. IsClear requires the swing area to stay inside the
 * entrance room and to miss every wall.
 */
using System;
using System.Linq;
using ClipperLib;
using Geometry;
using Dorvomex.DrawingPlan;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.PlanLibrary;
using Dorvomex.Settings;

namespace Playground.Engine;

public static class EntranceClearance
{
    public const string ValidationMessage="A partition obstructs the fixed entrance opening. Try another layout or unlock an adjacent room.";

    public static void Validate(Plan plan, bool fullOpening = false)
    {
        var entrance=plan.Entrance.Point.ToIntPoint();
        var room=plan.Rooms[plan.EntranceRoomIndex];
        if(!IsClear(room.Boundary,Walls(plan,entrance),Opening(plan.Boundary,entrance,room.Entrance!.Mirrored, fullOpening)))
            throw new ArgumentException(ValidationMessage);
    }
    public static PFPolygon Opening(PFPolygon boundary,IntPoint point,bool mirrored, bool fullOpening = false)
    {
        // Single throws unless the template has exactly one open polyline with more than two
        // points.
        var line=FurnitureLibrary.GetFurniture(FurnitureType.Door,null).Polylines.Single(line=>line.Points.Length>2&&!Geo.SamePoint(line.Points[0],line.Points[^1]));
        // Drops the curve's two ends onto y=0 so the polygon closes against the wall line.
        var floor=new PFPolygon(line.Points.Prepend(new IntPoint(line.Points[0].X,0)).Append(new IntPoint(line.Points[^1].X,0)));
        if(fullOpening)
        {
            var halfOpening=Furniture.doorWidths[FurnitureType.Door]/2;
            var halfWall=CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior();
            // A door-wide rectangle spanning half the exterior wall depth; the union must come
            // back as one polygon.
            var gap=new PFPolygon(new[]{new IntPoint(-halfOpening,0),new IntPoint(halfOpening,0),new IntPoint(halfOpening,halfWall),new IntPoint(-halfOpening,halfWall)});
            floor.MakeCCW();gap.MakeCCW();
            floor=Geo.Union(new[]{floor,gap}).Single();
        }
        // Mirroring happens in the local frame, before the rotation to the boundary's
        // perpendicular and the move to the entrance point.
        if(mirrored)floor.MirrorYZ();
        floor.Rotate(Geo.origin,boundary.FindRotationPerpVector(point));floor.Translate(point);
        return floor;
    }
    public static PFPolygon[] Walls(Plan plan,IntPoint point)
    {
        var settings=CustomSettingsPresenter.CustomSettings;
        // A boundary edge is dropped when it is vertical at the entrance's X or horizontal at its
        // Y, so entrance (5,0) removes edge (0,0)-(10,0) and the door's own wall is not counted as
        // an obstruction.
        return plan.GetAllInteriorWalls().Select(line=>line.ThickenAndExtend(settings.SelectedWallWidthInterior))
            .Concat(plan.Boundary.ExplodeToLines().Where(line=>(line.Start().X!=point.X||line.End().X!=point.X)&&(line.Start().Y!=point.Y||line.End().Y!=point.Y)).Select(line=>line.ThickenAndExtend(settings.SelectedWallWidthExterior))).ToArray();
    }
    public static bool IsClear(PFPolygon room,System.Collections.Generic.IEnumerable<PFPolygon> walls,PFPolygon clearance)
    {
        // Plain boolean clipping can leave arbitrarily small slivers.  This
        // fixed threshold ignores those artefacts whilst still detecting a real
        // intrusion.
        const double areaTolerance=GeometryUnits.PerMillimetre*GeometryUnits.PerMillimetre;
        // The first test rejects swing area poking outside the room, and the second rejects any
        // wall overlapping it.
        return!clearance.ClipDifference(room).Any(part=>Math.Abs(part.Area())>areaTolerance)&&!walls.Any(wall=>wall.ClipIntersection(clearance).Any(part=>Math.Abs(part.Area())>areaTolerance));
    }
}
