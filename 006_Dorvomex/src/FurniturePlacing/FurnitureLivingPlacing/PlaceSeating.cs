/*
 * Places seating points in a living room. Back and internal walls are split at door points,
 * filtered to long ones touching a facade, and each facade end of such a wall becomes a candidate
 * point. For each candidate, FindSeatingType offers up to four types and the first that
 * ValidOption accepts is kept. Valid means the rotated footprint lies inside the room's internal
 * space, clear of non-room walls, at least 1200 from doors on its wall, and does not cut the room
 * into separate usable parts.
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

public static class PlaceSeating
{
    public static List<FurniturePoint> Compute(Plan plan, int livingRoomIndex)
    {
        var doorsOnLiving = plan.DoorPointsOnRoom(livingRoomIndex);
        var wallsToSnapTo = GetWallsAttachedToFacade(plan, livingRoomIndex, doorsOnLiving);
        var sortedOptions = ProposePoints(wallsToSnapTo, plan, livingRoomIndex);

        var seating = GetSeatingOptions(sortedOptions, plan, livingRoomIndex, doorsOnLiving);



        return seating;
    }

    private static List<FurniturePoint> GetSeatingOptions(IEnumerable<Tuple<IntPoint, PFLine, int>> sortedOptions, Plan plan, int livingRoomIndex, IEnumerable<IntPoint> doorsOnLiving)
    {
        List<FurniturePoint> seatings = new List<FurniturePoint>();
        FurnitureType defaultOption = FurnitureType.SeatingS;
        // defaultOption takes the type of the first seating found on a try with indexTry 0,
        // whether or not it passes validation; only the fallback below uses it.
        bool first = true;
        foreach (var option in sortedOptions)
        {
            // we try several seatings
            for (int indexTry = 0; indexTry < 4; indexTry++)
            {
                // Each try may give another type; the first valid one is kept for this candidate
                // and the remaining tries are skipped.
                var seating = FindSeatingType(option, plan, livingRoomIndex, indexTry);
                if (seating != null)
                {
                    if (first && indexTry == 0)
                    {
                        defaultOption = seating.FurnitureType;
                        first = false;
                    }
                    if (!ValidOption(plan, livingRoomIndex, doorsOnLiving, seating, option.Item2)) continue;
                    seatings.Add(seating);
                    break;

                }
            }
        }

        // Fallback: with no valid candidate, tests the default type at the midpoint of every room
        // edge and keeps each one that passes, so several may be returned.
        if (seatings.Count == 0)
        {
            foreach (var line in plan.Rooms[livingRoomIndex].Boundary.ExplodeToLines())
            {
                var seating = new FurniturePoint(PointExtensions.ToPFPoint(line.Centroid()), defaultOption);
                if (!ValidOption(plan, livingRoomIndex, doorsOnLiving, seating, line)) continue;
                seatings.Add(seating);
            }
        }
        
        return seatings;
    }

    private static bool ValidOption(Plan plan, int livingRoomIndex, IEnumerable<IntPoint> doorsOnLiving, FurniturePoint seating,
        PFLine line)
    {
        var isInsideBoundary =
            CheckInsideBoundary(plan, seating, plan.Rooms[livingRoomIndex]);
        var isBlocking = CheckIsBlockingDoors(line, seating, doorsOnLiving);
        var isDividing =
            CheckDividingLiving(plan, seating, plan.Rooms[livingRoomIndex], doorsOnLiving);
        return isInsideBoundary && !isBlocking && !isDividing;
    }

    /// <summary>
    /// Grows the footprint by 500 and subtracts it from the room. A leftover piece without the
    /// entrance counts as divided off if its bounding box is at least 1000 in both sizes; the piece
    /// holding the entrance must touch every door.
    /// </summary>
    private static bool CheckDividingLiving(Plan plan, FurniturePoint seating, Room room, IEnumerable<IntPoint> doorsOnLiving)
    {
        var seatingPoly = GetSeatingBBPolygon(seating, plan, room).Offset(500)[0];
        var cut = room.Boundary.ClipDifference(seatingPoly);
        foreach (var poly in cut)
        {
            if (!poly.Touches(room.Entrance.Point.ToIntPoint()))
            {
                if (new PFBoundingBox(poly).MinSize() >= 1000)
                    return true;
            }
            else
            {
                foreach (var door in doorsOnLiving)
                {
                    if (!poly.Touches(door))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Lazily yields one candidate per wall end touching the room's facade: the point 2000 along
    /// the wall from that end, the wall, and the end index, 0 for start and 1 for end.
    /// </summary>
    private static IEnumerable<Tuple<IntPoint, PFLine, int>> ProposePoints(IEnumerable<PFLine> wallsToSnapTo, Plan plan, int livingRoomIndex)
    {
        foreach (var wall in wallsToSnapTo)
        {
            for (int i = 0; i < 2; i++)
            {
                if (plan.Rooms[livingRoomIndex].Facade.Any(f => f.Touches(wall.Points[i])))
                    yield return Tuple.Create(wall.PointOnAbsoluteLength(2000, i),wall,i);
            }
        }
    }

    /// <summary>
    /// Only doors lying on the candidate's own wall count, and the seating point must be at least
    /// 1200 from each.
    /// </summary>
    private static bool CheckIsBlockingDoors(PFLine option, FurniturePoint seating,
        IEnumerable<IntPoint> doorsOnLiving)
    {
        foreach (var door in doorsOnLiving)
        {
            if (option.Touches(door))
            {
                if (seating.Point.Distance(door) < 1200)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Rejects footprints crossed by a non-room wall or containing either end of one. The first
    /// piece of the footprint's intersection with the internal space must then have the footprint's
    /// own area, meaning it lies fully inside; no intersection fails.
    /// </summary>
    private static bool CheckInsideBoundary(Plan plan, FurniturePoint seating,
        Room room)
    {
        var polygon = GetSeatingBBPolygon(seating,plan,room);
        foreach (var line in room.NonRoomWall)
        {
            var actualLine = new PFLine(line.Start(), line.End());
            if (polygon.IntersectsLine(actualLine).Any())
                return false;
            if (polygon.Contains(line.Points.First()))
                return false;
            if (polygon.Contains(line.Points.Last()))
                return false;
        }
        
        var intersec = room.GetInternalSpacePolygon(plan.Boundary).ClipIntersection(polygon);
        if (intersec.Any())
        {
            var areaIntersec = intersec.First().Area();
            var ownArea = polygon.Area();
            return Common.EqualDoubles(areaIntersec, ownArea);
        }

        return false;
    }

    /// <summary>
    /// Takes the furniture's bounding box and mirrors it for mirrored seating, with Reverse
    /// restoring the point order after the flip. It then moves the box to the seating point and
    /// shifts it by half the exterior wall width on the plan boundary, or half the interior width
    /// elsewhere. Rotating to the boundary's perpendicular comes last, so that shift ends up across
    /// the wall.
    /// </summary>
    private static PFPolygon GetSeatingBBPolygon(FurniturePoint seating, Plan plan, Room room)
    {
        var v = room.Boundary.FindRotationPerpVector(seating.Point.ToIntPoint());
        var poly = FurnitureLibrary.GetFurniture(seating.FurnitureType).Polylines;
        var bb = new PFBoundingBox(poly) { Y = { Va = 2 } };
        var borderCorners = bb.Corners().ToList();

        var polygon = new PFPolygon(borderCorners);
        if (seating.Mirrored)
        {
            polygon.MirrorYZ();
            polygon.Reverse();
        }

        polygon.Translate(seating.Point.ToIntPoint());
        if (plan.Boundary.Distance(seating.Point.ToIntPoint()) < 0.1)
            polygon.Translate(new IntPoint(0, CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior()));
        else
        {
            polygon.Translate(new IntPoint(0, CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior()));
        }

        polygon.Rotate(seating.Point.ToIntPoint(),
            v);
        return polygon;
    }

    /// <summary>
    /// Picks a type from the InternalRayDist of the candidate point, the wall length and the areas
    /// in square metres. Rules are checked top to bottom and the first match wins; higher indexTry
    /// skips some. E.g. distCenter 3200 and an 1800 wall give SeatingS on try 0 and SeatingXS on
    /// later tries. Returns null if nothing fits.
    /// </summary>
    private static FurniturePoint FindSeatingType(Tuple<IntPoint, PFLine, int> option, Plan plan, int livingRoomIndex, int indexTry)
    {
        var living = plan.Rooms[livingRoomIndex] as LivingRoom;
        var areaHull = living.LivingRepresentation.BoundaryWithoutHallwayWithNonRoomWalls.Area() / GeometryUnits.PerSquareMetre;
        var area = living.Boundary.Area() / GeometryUnits.PerSquareMetre;
        var areaPlan = plan.Boundary.Area() / GeometryUnits.PerSquareMetre;
        var distCenter = living.Boundary.InternalRayDist(option.Item1);
        var wallLength = option.Item2.Length();
        // These rules ignore indexTry, so when one matches every try returns the same type, e.g. a
        // 60 m² plan and a 2300 wall give SeatingXSWide.
        if (distCenter < 3000)
        {
            if (areaPlan > 50 && wallLength > 2100)
            {
                return PlaceSeatingPoint(option, FurnitureType.SeatingXSWide, Furnish.depthSeatingXSWide);
            }
            
            if (wallLength > 1500)
            {
                return PlaceSeatingPoint(option, FurnitureType.SeatingXS, Furnish.depthSeatingXS);
            }
            
        }
        
        if (distCenter < 3500)
        // type for small space with small wall
        {
            if (area > 20 + 20 * HP.ScaleFactor6 &&indexTry == 0 && wallLength > 2500)
            {
                return PlaceSeatingPoint(option, FurnitureType.SeatingSWide, Furnish.depthSeatingSWide);
            }

            if (indexTry == 0 && wallLength > 1700)
            {
                return PlaceSeatingPoint(option, FurnitureType.SeatingS, Furnish.depthSeatingS);
            }
            
            if ( wallLength > 1500)
            {
                return PlaceSeatingPoint(option, FurnitureType.SeatingXS, Furnish.depthSeatingXS);
            }
        }

                        

        if (area > 30)
        {
            if (distCenter < 4800 || area < 30 + 20 * HP.ScaleFactor7)
            {
                if (indexTry > 0 && wallLength > 1700)
                {
                    return PlaceSeatingPoint(option, FurnitureType.SeatingS, Furnish.depthSeatingS);
                }

                if (wallLength > 2400)
                {
                    return PlaceSeatingPoint(option, FurnitureType.SeatingM, Furnish.depthSeatingM);
                }
            }
            
            
        }
        

        // With walls over 2400 this block gives SeatingL on try 0, SeatingM on try 1 and
        // SeatingMDeep from try 2.
        if (areaPlan > 70 && areaHull >= 31 && distCenter >= 4800)
        {
            if (indexTry > 1 && wallLength > 2100)
            {
                return PlaceSeatingPoint(option, FurnitureType.SeatingMDeep, Furnish.depthSeatingMDeep);
            }
            
            if (indexTry > 0 && wallLength > 2400)
            {
                return PlaceSeatingPoint(option, FurnitureType.SeatingM, Furnish.depthSeatingM);
            }

            if (wallLength > 2400 && wallLength > 2400)
            {
                return PlaceSeatingPoint(option, FurnitureType.SeatingL, Furnish.depthSeatingL);
            }
        }

        
        if (indexTry > 0 && wallLength > 1500)
        {
            return PlaceSeatingPoint(option, FurnitureType.SeatingXS, Furnish.depthSeatingXS);
        }
        
        if (wallLength > 1700)
        {
            return PlaceSeatingPoint(option, FurnitureType.SeatingS, Furnish.depthSeatingS);
        }
        
        return null;

    }

    /// <summary>
    /// The seat sits at the type's depth along the wall from the candidate's facade end, and is
    /// mirrored when that end is the wall's start.
    /// </summary>
    private static FurniturePoint PlaceSeatingPoint(Tuple<IntPoint, PFLine, int> option,
        FurnitureType seatingType,
        int distanceFromFacade)
    {
        var point = option.Item2.PointOnAbsoluteLength(distanceFromFacade,option.Item3);
        var mirrored = option.Item3 == 0;
        return new FurniturePoint(PointExtensions.ToPFPoint(point), seatingType, mirrored);
    }

    /// <summary>
    /// Splitting at door points lets door-free pieces be judged separately. Pieces touching any
    /// plan facade and kept by KeepLongLines with 1510 are aligned to the room boundary.
    /// </summary>
    private static IEnumerable<PFLine> GetWallsAttachedToFacade(Plan plan, int livingRoomIndex,
        IEnumerable<IntPoint> doorsOnLiving)
    {
        var livingWalls = new List<PFLine>();
        livingWalls.AddRange(Geo.PolylinesToLines(plan.Rooms[livingRoomIndex].BackWall));
        livingWalls.AddRange(Geo.PolylinesToLines(plan.Rooms[livingRoomIndex].InternalWall));
        livingWalls = Geo.SplitLinesWithPoints(livingWalls, doorsOnLiving);
        var livingWallsOnFacade = GetWallsTouchingFacade(plan.Facades, livingWalls);
        var livingWallKeep = Geo.KeepLongLines(livingWallsOnFacade, 1510);
        var livingWallKeepAlign = AlignLinesWithBoundary(livingWallKeep, plan.Rooms[livingRoomIndex].Boundary);
        return livingWallKeepAlign;
    }

    /// <summary>
    /// AlignWithPolygon changes each line in place, and because the method is lazy this happens
    /// only as the result is enumerated.
    /// </summary>
    private static IEnumerable<PFLine> AlignLinesWithBoundary(IEnumerable<PFLine> lines, PFPolygon boundary)
    {
        foreach (var line in lines)
        {
            line.AlignWithPolygon(boundary);
            yield return line;
        }
    }

    
    private static IEnumerable<PFLine> GetWallsTouchingFacade(PFPolyline[] facade, IEnumerable<PFLine> walls)
    {
        foreach (var wall in walls)
            if (facade.Any(f => f.Touches(wall)))
                yield return wall;
    }
}
