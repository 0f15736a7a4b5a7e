/*
 * Places one dining table in a living room. GetDiningCutters builds keep-out polygons around the
 * kitchen, the seating, the doors, the virtual entrances, the facade and the back wall. Compute
 * unions these cutters and subtracts them from the hallway-free living outline, and
 * GetLargestRectangle picks one free rectangle from the pieces left over. PlacePoint then uses
 * FitDining to choose the largest table type that fits, no larger than the estimator's type, and
 * places it either in the rectangle's centre or at the middle of a wall-touching side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Dorvomex.Entities;
using Dorvomex.Settings;
using ClipperLib;
using Dorvomex.Furnishing;

namespace Dorvomex.FurniturePlacing.FurnitureLivingPlacing
{
    public static class PlaceDining
    {
        /// <summary>
        /// Returns an empty list when no table fits, and otherwise a list holding the single dining
        /// point.
        /// </summary>
        public static List<FurniturePoint> Compute(Plan plan, int livingIndex, FurniturePoint seatingPoint, FurnitureSet kitchen)
        {
            var living = plan.Rooms[livingIndex] as LivingRoom;
            var cutters = GetDiningCutters(plan, livingIndex, seatingPoint, kitchen);
            var polys = Geo.Union(cutters);
            // The remaining pieces are what is left of the hallway-free boundary after the union
            // of all cutters is removed.
            var largestRectangle = GetLargestRectangle(living.LivingRepresentation.BoundaryWithoutHallwayWithNonRoomWalls.ClipDifference(polys).ToList(), plan.Rooms[livingIndex].NonRoomWall);
            var point = PlacePoint(plan.Rooms[livingIndex], largestRectangle);
            if (!point.Item1)
            {
                return new List<FurniturePoint>();
            }
            return new List<FurniturePoint> {point.Item2};
        }

        private static Tuple<bool, FurniturePoint> PlacePoint(Room room, Geometry.PFBoundingBox largestRectangle)
        {
            var diningFit = FitDining(largestRectangle, room.FurnitureDesigner.Estimator.DiningType);
            if (diningFit.Item1)
            {
                var bbDining = new PFBoundingBox(DrawingPlan.FurnitureLibrary.GetFurniture(diningFit.Item2).Polylines);
                var longDirection = largestRectangle.DiffX() > largestRectangle.DiffY();
                // Six-seat, four-seat and round tables are centred when the rectangle's short side
                // exceeds 2000; a round table is always centred.
                if (diningFit.Item2 == FurnitureType.DiningSix || diningFit.Item2 == FurnitureType.DiningFour || diningFit.Item2 == FurnitureType.DiningRound)
                {
                    if (largestRectangle.MinSize() > 2000 || diningFit.Item2 == FurnitureType.DiningRound)
                    {
                        var dPoint = PlaceDiningInCenter(largestRectangle, bbDining);
                        return Tuple.Create(true, new FurniturePoint(new PFPoint(dPoint), diningFit.Item2, false, longDirection ? Math.PI / 2 : 0));
                    }
                }

                var sides = largestRectangle.ToPolygon().ExplodeToLines();
                var maxRanking = double.MinValue;
                var indexMaxRanking = 0;
                var touchesAnyWall = false;
                for (var i = 0; i < sides.Length; i++)
                {
                    // The ranking prefers sides whose centroid touches the room boundary (+10000)
                    // and, among those, the shortest. For example, on a 3000 by 1800 rectangle, a
                    // touching 1800 side scores 8200 and beats a touching 3000 side at 7000.
                    var ranking = -sides[i].Length();
                    var touchesWall = room.Boundary.Touches(sides[i].Centroid());
                    if (touchesWall)
                    {
                        touchesAnyWall = true;
                    }
                    ranking += touchesWall ? 10000 : 0;
                    if (ranking > maxRanking)
                    {
                        maxRanking = ranking;
                        indexMaxRanking = i;
                    }
                }

                // A rectangle with no side touching a wall falls back to centred placement.
                if (!touchesAnyWall)
                {
                    var dPoint = PlaceDiningInCenter(largestRectangle, bbDining);
                    return Tuple.Create(true, new FurniturePoint(new PFPoint(dPoint), diningFit.Item2, false, longDirection ? Math.PI / 2 : 0));
                }

                // The next side of the four-sided rectangle is perpendicular to the chosen one, so
                // it gives the depth away from the wall; a six-seat table drops to four when that
                // depth is under 2000.
                var nextLength = sides[(indexMaxRanking + 1) % 4].Length();
                if (diningFit.Item2 == FurnitureType.DiningSix && nextLength < 2000)
                {
                    // choose a smaller one if its smaller then
                    diningFit = Tuple.Create(true, FurnitureType.DiningFour);
                }
                // The table is placed at the midpoint of the chosen side, with no rotation
                // argument, unlike the centred cases.
                return Tuple.Create(true, new FurniturePoint(new PFPoint(sides[indexMaxRanking].Centroid()), diningFit.Item2, false));
            }
            // A failed fit carries a null point, which Compute turns into an empty list.
            return Tuple.Create(false, new FurniturePoint(null, diningFit.Item2));
        }

        /// <summary>
        /// Starts from the rectangle's centre and shifts by half the table's Y extent: toward +X
        /// when the rectangle is wider than tall, toward -Y otherwise.
        /// </summary>
        private static IntPoint PlaceDiningInCenter(Geometry.PFBoundingBox largestRectangle, Geometry.PFBoundingBox bbDining)
        {
            var center = largestRectangle.Centroid();
            if (largestRectangle.DiffX() > largestRectangle.DiffY())
            {
                center.X += bbDining.DiffY() / 2;
            }
            else
            {
                center.Y -= bbDining.DiffY() / 2;
            }
            return center;
        }

        /// <summary>
        /// Starts at the estimator's dining type in diningSizesSorted and steps down until a
        /// table's short and long bounding sides are both strictly smaller than the rectangle's. If
        /// the type is not in the list, only index 0 is tried. When nothing fits, it returns false
        /// paired with DiningRound.
        /// </summary>
        private static Tuple<bool, FurnitureType> FitDining(PFBoundingBox largestRectangle, FurnitureType diningType)
        {
            var minLargestRectangle = largestRectangle.MinSize();
            var maxLargestRectangle = largestRectangle.MaxSize();
            var sortedIndex = 0;
            for (var i = 0; i < DrawingPlan.FurnitureLibrary.diningSizesSorted.Length; i++)
            {
                if (diningType == DrawingPlan.FurnitureLibrary.diningSizesSorted[i])
                {
                    sortedIndex = i;
                }
            }

            do
            {
                var furnitureBounding = new PFBoundingBox(DrawingPlan.FurnitureLibrary.GetFurniture(DrawingPlan.FurnitureLibrary.diningSizesSorted[sortedIndex]).Polylines);
                var minFurnitureBounding = furnitureBounding.MinSize();
                var maxFurnitureBounding = furnitureBounding.MaxSize();

                if ((minFurnitureBounding < minLargestRectangle) && (maxFurnitureBounding < maxLargestRectangle))
                {
                    return Tuple.Create(true, DrawingPlan.FurnitureLibrary.diningSizesSorted[sortedIndex]);
                }
                sortedIndex--;
            } while (sortedIndex >= 0);
            return Tuple.Create(false, FurnitureType.DiningRound);
        }

        /// <summary>
        /// A piece qualifies only if its bounding box has an area over 800000, a short side over
        /// 800, and an area not below the current best's area. A four-point piece replaces the best
        /// when its box area is strictly larger. Any other piece uses LargestEmptyRectangle, which
        /// avoids the non-room walls, and replaces the best when that rectangle's short side is
        /// longer. If nothing qualifies, the default box is returned.
        /// </summary>
        private static Geometry.PFBoundingBox GetLargestRectangle(List<PFPolygon> polygons, List<PFLine> nonRoomWall)
        {
            var minArea = 800000.0;
            double minSize = 800;
            var boundingAccu = new Geometry.PFBoundingBox();
            foreach (var s in polygons)
            {
                var boundingAreaTemp = s.MakeBoundingBox();
                var compareCondition = boundingAreaTemp.Area() >= boundingAccu.Area() && boundingAreaTemp.Area() > minArea && boundingAreaTemp.MinSize() > minSize;

                if (!compareCondition)
                {
                    continue;
                }
                if (s.Points.Length == 4)
                {
                    if (boundingAreaTemp.Area() > boundingAccu.Area())
                    {
                        boundingAccu = boundingAreaTemp;
                    }
                }
                else
                {
                    var largestEmptyRectangle = s.LargestEmptyRectangle(false, nonRoomWall);
                    if (largestEmptyRectangle.MinSize() > boundingAccu.MinSize())
                    {
                        boundingAccu = largestEmptyRectangle;
                    }
                }
            }
            return boundingAccu;
        }

        private static List<PFPolygon> GetDiningCutters(Plan plan, int livingIndex, FurniturePoint seatingPoint, FurnitureSet kitchen)
        {
            var living = plan.Rooms[livingIndex] as LivingRoom;
            var boundary = living.Boundary;
            var representationBound = living.LivingRepresentation.BoundaryWithoutHallwayWithNonRoomWalls;
            var cutters = new List<PFPolygon>();
            foreach (var ele in kitchen.Polys)
            {
                // Copied so that Extend lengthens only the cutter line, by 500 at both ends, and
                // not the kitchen's own polyline.
                var cutLine = ele.Polyline.DeepCopy();
                cutLine.Extend(500, 500);
                foreach (var line in cutLine.ExplodeToLines())
                {
                    // Each kitchen segment gives a four-corner strip reaching from 100 on one side
                    // of it to 1300 on the other.
                    var newLine = line.Offset(1300);
                    var oldLine = line.Offset(-100);
                    var cutter = new Geometry.PFPolygon(new List<IntPoint> { oldLine.Start(), oldLine.End(), newLine.End(), newLine.Start() });
                    cutters.Add(cutter);
                }
            }

            // The seating footprint starts as the bounding box of its furniture shape in local
            // coordinates.
            var tempPolygon = new PFPolygon(new PFBoundingBox(DrawingPlan.FurnitureLibrary.GetFurniture(seatingPoint.FurnitureType).Polylines).Corners());
            // It is shifted in local Y by half the exterior wall width when the seating point lies
            // on the plan boundary, and by half the interior width otherwise. This happens before
            // moving and rotating, so the shift follows the seating's orientation.
            if (plan.Boundary.Touches(seatingPoint.Point.ToIntPoint()))
            {
                tempPolygon.Translate(new IntPoint(0, CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior()));
            }
            else
            {
                tempPolygon.Translate(new IntPoint(0, CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior()));
            }
            if (seatingPoint.Mirrored)
            {
                tempPolygon.MirrorYZ();
            }

            // The footprint is moved to the seating point and then rotated about it to the
            // boundary's perpendicular there; the 501 offset then adds clearance, and the first
            // polygon of the result is kept.
            tempPolygon.Translate(seatingPoint.Point.ToIntPoint());
            tempPolygon.Rotate(seatingPoint.Point.ToIntPoint(), boundary.FindRotationPerpVector(seatingPoint.Point.ToIntPoint()));
            var cutSeating = tempPolygon.Offset(501)[0];
            cutters.Add(cutSeating);
            var doorPoints = plan.DoorPointsOnRoom(livingIndex);

            foreach (var dp in doorPoints)
            {
                // Only doors on the hallway-free boundary get a clearance rectangle; doors on
                // cut-off parts already lie outside the area.
                if (representationBound.Touches(dp))
                {
                    var dr = representationBound.PerpRectangleFromCenterline(dp, 1000, 1000, 610);
                    cutters.Add(dr);
                }
            }

            foreach (var connector in living.LivingRepresentation.VirtualEntrances)
            {
                // Axis-aligned connectors become 2000-thick strips, while a slanted one is
                // replaced by its bounding box.
                if (connector.AxisAligned())
                {
                    cutters.Add(connector.Thicken(2000));
                }
                else
                {
                    cutters.Add(new PFBoundingBox(connector).ToPolygon());
                }
            }

            // The facade and back wall are thickened by the exterior wall width so the table stays
            // off them.
            cutters.AddRange(plan.Rooms[livingIndex].Facade.ThickenMultiPoints(CustomSettingsPresenter.CustomSettings.SelectedWallWidthExterior));
            cutters.AddRange(plan.Rooms[livingIndex].BackWall.ThickenMultiPoints(CustomSettingsPresenter.CustomSettings.SelectedWallWidthExterior));
            return cutters;
        }
    }
}
