/*
 * Places a fridge, a stove and a sink as points along one kitchen counter polyline. The fridge
 * goes at the counter's start and the sink near its end, each shifted along the counter by the
 * half-wall offset from GetSnappingDist. A straight counter gets the stove at a fixed proportion.
 * A counter with corners gets it at the sampled spot farthest from fridge and sink, on the trimmed
 * domain from CreatePlacingDomain, and then pushes it clear of both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using Utils;
using Dorvomex.DrawingPlan;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Settings;

namespace Dorvomex.FurniturePlacing.FurnitureLivingPlacing;

public static class PlaceKitchenFurniture
{
    public static List<FurniturePoint> Compute(PFPolygon planBoundary, Room room, List<PFPolyline> kitchenLines)
    {
        // Any count other than exactly one counter line yields no furniture.
        if (kitchenLines.Count != 1)
            return new List<FurniturePoint>();

        // The copy keeps the Reverse below from changing the caller's polyline.
        var kitchen = kitchenLines[0].DeepCopy();
        // Reverses when the start is nearer the entrance, so the fridge, placed at the start, sits
        // at the end farther from the door; with no entrance the given direction is kept.
        if (room.Entrance != null)
            if (Geo.Distance(kitchen.Start(), room.Entrance.Point.ToIntPoint()) <
                Geo.Distance(kitchen.End(), room.Entrance.Point.ToIntPoint()))
                kitchen.Reverse();
        var fridgeSize = FurnitureLibrary.GetFurnitureWidth(FurnitureType.KitchenFridge);
        // The first guess puts the fridge centre half its width from the start; the snapping
        // offset found there is added and the point recomputed.
        var fridge = kitchen.PointAtAbsoluteLength((int) fridgeSize / 2);
        var dist = GetSnappingDist(fridge, room, planBoundary);
        fridge = kitchen.PointAtAbsoluteLength((int) fridgeSize / 2 + dist);
        FurniturePoint fridgeF = new FurniturePoint(PointExtensions.ToPFPoint(fridge), FurnitureType.KitchenFridge);
        // The sink starts 400 short of the end, then takes the smaller of 84% of the length and
        // that spot minus the offset, e.g. a 3000 counter with no offset gives min(2520, 2600) =
        // 2520.
        var sink = kitchen.PointAtAbsoluteLength(kitchen.Length().ToRoundedInt() - 300 - 100);
        dist = GetSnappingDist(sink, room, planBoundary);
        sink = kitchen.PointAtAbsoluteLength(Math.Min((kitchen.Length() * 0.84).ToRoundedInt(), kitchen.Length().ToRoundedInt() - 300 - 100 - dist));
        // With a corner, the sink is kept at least 1000 from the first corner vertex.
        if (kitchen.Points.Length > 2)
        {
            sink = MoveFromPoint(kitchen.Points[1], sink, 1000);
        }
        FurniturePoint sinkF = new FurniturePoint(PointExtensions.ToPFPoint(sink), FurnitureType.KitchenSink);
        
        // Straight counter: the stove goes at 45% of the length, e.g. 1350 on a 3000 counter.
        if (kitchen.Points.Length == 2)
        {
            FurniturePoint stoveF = new FurniturePoint(PointExtensions.ToPFPoint(kitchen.PointAtAbsoluteLength((kitchen.Length() * 0.45).ToRoundedInt())), FurnitureType.KitchenStove);
            return new List<FurniturePoint> { fridgeF, stoveF, sinkF };
        }


        // Samples 10% to 90% of the domain in 5% steps and keeps the spot whose nearer neighbour,
        // sink or fridge, is farthest away.
        var domain = CreatePlacingDomain(kitchen);
        var totalLength = domain.Sum(l => l.Length());
        double bestDist = 0;
        double bestProp = 0.45;
        for (double prop = 0.1; prop <= 0.9; prop += 0.05)
        {
            var point = PlacePointOnDomain(domain, prop * totalLength);
            double dPoint = Math.Min(Geo.Distance(point,sink), Geo.Distance(point,fridge));
            if (dPoint > bestDist)
            {
                bestDist = dPoint;
                bestProp = prop;
            }
        }
        
        var middle = PlacePointOnDomain(domain, bestProp * totalLength);
        // The stove is kept at least 600 from the fridge first, then from the sink.
        middle = MoveFromPoint(fridge, middle, 600);
        middle = MoveFromPoint(sink, middle, 600);
        var middleF = new FurniturePoint(PointExtensions.ToPFPoint(middle), FurnitureType.KitchenStove);
        return new List<FurniturePoint>() { fridgeF, middleF, sinkF };
    }

    /// <summary>
    /// Adds segment lengths until the running sum reaches v, then measures the remainder into the
    /// last segment added, e.g. lengths 2000 and 1500 with v = 2600 give 600 along lines[1]. v must
    /// be positive and within the total length.
    /// </summary>
    private static IntPoint PlacePointOnDomain(List<PFLine> lines, double v)
    {
        int index = 0;
        double sumLength = 0;
        while (v > sumLength)
        {
            sumLength += lines[index].Length();
            index++;
        }
        double resid = v - (sumLength - lines[index - 1].Length());
        return lines[index - 1].PointOnAbsoluteLength(resid);
    }


    /// <summary>
    /// Shortens each segment by 300 at the counter's two free ends and by 900 plus half the
    /// exterior wall width at every corner. A single segment is shortened by 300 at both ends.
    /// </summary>
    private static List<PFLine> CreatePlacingDomain(PFPolyline kitchen)
    {
        List<PFLine> ret = new List<PFLine>();
        var lines = kitchen.ExplodeToLines();
        if (lines.Length == 1)
        {
            var line = lines[0];
            line.Extend(-300, -300);
            ret.Add(line);
        }
        else
        {
            var line1 = lines[0];
            line1.Extend(-300, -900 -
                               CustomSettingsPresenter.CustomSettings
                                   .HalfWallWidthExterior());
            ret.Add(line1);
            for (int i = 1; i < lines.Length - 1; i++)
            {
                var line = lines[i];
                line.Extend(
                    -900 - CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior(),
                    -900 - CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior());
                ret.Add(line);
            }

            var line2 = lines.Last();
            line2.Extend(
                -900 - CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior(),
                -300);
            ret.Add(line2);
        }

        return ret;
    }

    /// <summary>
    /// A point closer than length to the corner is moved to exactly that distance on the ray from
    /// the corner through it. The distance is truncated to int before the comparison.
    /// </summary>
    private static IntPoint MoveFromPoint(IntPoint cornerPoint, IntPoint furniturePoint, int length)
    {
        if ((int) Geo.Distance(cornerPoint, furniturePoint) < length)
        {
            var vector = Geo.ScaleVectorToAbsoluteLength(Geo.VectorTwoPoint(cornerPoint, furniturePoint), length);
            return Geo.TranslatePoint(cornerPoint,vector);
        }

        return furniturePoint;
    }

    /// <summary>
    /// Returns half the exterior wall width if the wall at a convex room corner within 500 lies on
    /// the plan boundary, half the interior width if not, and 0 when no such corner is found.
    /// </summary>
    private static int GetSnappingDist(IntPoint point, Room room, PFPolygon planBoundary)
    {
        var index = room.Boundary.IndexClosestPoint(point);
        var pointClosest = room.Boundary.Points[index];
        var convex = room.Boundary.ConvexCorner(index);
        var dist = Geo.Distance(point,pointClosest);
        if (convex && dist < 500)
        {
            var other = room.Boundary.Points.Next(index);
            var line = new PFLine(pointClosest, other);
            // If the point lies on the edge leaving the corner, the edge arriving at it is the
            // wall to clear, tested at 90% near the corner; otherwise the leaving edge is tested
            // at 10%.
            if (line.Touches(point))
            {
                var prevLine = new PFLine(room.Boundary.Points.Prev(index), pointClosest);
                return planBoundary.Touches(prevLine.PointOnRelativeLength(0.9))
                    ? CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior()
                    : CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
            }

            return planBoundary.Touches(line.PointOnRelativeLength(0.1))
                ? CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior()
                : CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
        }

        // Living rooms also check the boundary without hallway that includes non-room walls; a
        // convex corner there within 500 counts as an interior wall.
        if (room is LivingRoom liv)
        {
            var bound = liv.LivingRepresentation.BoundaryWithoutHallwayWithNonRoomWalls;
            if (bound.Touches(point))
            {
                var index2 = bound.IndexClosestPoint(point);
                var pointClosest2 = bound.Points[index2];
                var convex2 = bound.ConvexCorner(index2);
                dist = Geo.Distance(point, pointClosest2);
                if (convex2 && dist < 500)
                {
                    return CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
                }
            }
        }
        

        return 0;
    }
}
