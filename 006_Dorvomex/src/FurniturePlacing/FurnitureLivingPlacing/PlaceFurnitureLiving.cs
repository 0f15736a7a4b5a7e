/*
 * Computes ranked furniture layout options for a living room, and encodes points around its
 * boundary as numeric feature windows. Compute first sets the room's entrance, estimator and
 * living representation. It then combines each seating option with kitchen options (only when the
 * plan has no kitchen room) and the first dining table, scores and sorts the combinations, drops
 * duplicate kitchen layouts and sets wall rotations. GetEnrichedPoints,
 * CreatePointsOfInterestKitchen, CreatePointFeatures and CreateCore form a separate chain: they
 * tag boundary vertices and door points, splice in a kitchen candidate and earlier kitchen points,
 * then cut eight-value feature vectors into a window around the candidate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvomex.DoorPlacing.PlacePoint;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Furnishing.Entities;
using Geometry;
using static Geometry.Geo;
using ClipperLib;
using Newtonsoft.Json;
using Dorvomex.Furnishing.FurniturePlacing.FurnitureLivingPlacing;
using Utils;

// ReSharper disable InconsistentNaming

namespace Dorvomex.FurniturePlacing.FurnitureLivingPlacing
{
    public static class PlaceFurnitureLiving
    {

        /// <summary>
        /// Returns the deduplicated options ordered by penalty, lowest first, with rotations
        /// already written into their snapped points. The cast to LivingRoom assumes the room at
        /// livingIndex is one.
        /// </summary>
        public static List<FurnitureSet> Compute(Plan plan, int livingIndex)
        {
            // None returns true when no room is a kitchen; every branch below is keyed on this value.
            var hasNoKitchenRoom = plan.Rooms.None(r => r.RoomFunction.Equals("Kitchen"));


            var livingRoom = plan.Rooms[livingIndex] as LivingRoom;
            // A room with no entrance gets one built from the plan's entrance point, so the room
            // always has an Entrance once this step has run.
            if (livingRoom.Entrance == null)
            {
                livingRoom.Entrance = new DoorPoint(plan.Entrance.Point.ToIntPoint(), livingRoom.Boundary,
                    true, FurnitureType.Door);
            }

            // The estimator and the living representation are stored on the room before any
            // placement runs; the rotation step at the end reads
            // BoundaryWithoutHallwayWithNonRoomWalls from this representation.
            plan.Rooms[livingIndex].FurnitureDesigner.Estimator = new Estimator(plan);
            livingRoom.LivingRepresentation = new LivingRepresentation(plan, livingIndex);

            var allOptions = new List<FurnitureSet>();

            // Each seating option yields one option per kitchen option when there is no kitchen
            // room, or exactly one option otherwise.
            foreach (var seating in PlaceSeating.Compute(plan, livingIndex))
            {

                if (hasNoKitchenRoom)
                {
                    foreach (var kitchen in PlaceKitchen.Compute(plan, livingIndex, seating))
                    {
                        // Dining placement sees the seating and the current kitchen set; only its
                        // first result is used.
                        var tables = PlaceDining.Compute(plan,
                            livingIndex,
                            seating,
                            kitchen);
                        var points = new List<FurniturePoint> { seating }; //always contains at most 1 seating + 
                        //at most four kitchen + at most one table      
                        points.AddRange(kitchen.Points);
                        // A seating option with no table still becomes a valid option, just
                        // without a table point.
                        if (tables.Count > 0)
                        {
                            points.Add(tables[0]);
                        }

                        var polys = new List<FurnitureLine>();
                        polys.AddRange(kitchen.Polys); //at most one kitchen + at most one table
                        var furnitureSet = new FurnitureSet(points, polys, new List<FurnitureCorner>());
                        allOptions.Add(furnitureSet);
                    }
                }
                else
                {
                    // With a kitchen room elsewhere, dining is placed against an empty set, and
                    // the option carries no lines. MinKitchenFacadeDistance then returns 0 for it.
                    var tables = PlaceDining.Compute(plan,
                        livingIndex,
                        seating,
                        new FurnitureSet(new List<FurniturePoint>(), new List<FurnitureLine>(),
                            new List<FurnitureCorner>()));
                    var points = new List<FurniturePoint> { seating }; //always contains at most 1 seating + 
                    if (tables.Count > 0)
                    {
                        points.Add(tables[0]);
                    }

                    var polys = new List<FurnitureLine>();
                    var furnitureSet = new FurnitureSet(points, polys, new List<FurnitureCorner>());
                    allOptions.Add(furnitureSet);
                }
            }

            // Scores only ever go down from 0. Lower means better, because Array.Sort below orders
            // ascending and the first entry counts as best.
            var penaltyOptions = new double[allOptions.Count];

            for (var i = 0; i < allOptions.Count; i++)
            {
                penaltyOptions[i] = 0;
                //big impact: keep 10-30 cm distance from facade to kitchen
                var kitchenMinDist = MinKitchenFacadeDistance(livingRoom, allOptions[i].Polys);
                // The smallest kitchen-to-facade distance is converted to metres and scaled, so a
                // kitchen whose closest segment is 2 m from the facade lowers the score by 2 times
                // ScaleFactor1.
                penaltyOptions[i] -= kitchenMinDist / GeometryUnits.PerMetre * Settings.HP.ScaleFactor1;
                //mid impact: use as small seating as possible acc to group sizes
                foreach (var fp in allOptions[i].Points)
                {
                    // Each seating size lowers the score by its own fixed weight times a
                    // size-group scale factor; the three medium variants share the same weight.
                    if (fp.FurnitureType == FurnitureType.SeatingXSWide)
                    {
                        penaltyOptions[i] -= 0.5 * Settings.HP.ScaleFactor2;
                    }

                    if (fp.FurnitureType == FurnitureType.SeatingS)
                    {
                        penaltyOptions[i] -= 1.0 * Settings.HP.ScaleFactor2;
                    }

                    if (fp.FurnitureType == FurnitureType.SeatingSWide)
                    {
                        penaltyOptions[i] -= 1.2 * Settings.HP.ScaleFactor2;
                    }

                    if (fp.FurnitureType == FurnitureType.SeatingM)
                    {
                        penaltyOptions[i] -= 2.0 * Settings.HP.ScaleFactor3;
                    }

                    if (fp.FurnitureType == FurnitureType.SeatingMDeep)
                    {
                        penaltyOptions[i] -= 2.0 * Settings.HP.ScaleFactor3;
                    }

                    if (fp.FurnitureType == FurnitureType.SeatingMDeepest)
                    {
                        penaltyOptions[i] -= 2.0 * Settings.HP.ScaleFactor3;
                    }

                    if (fp.FurnitureType == FurnitureType.SeatingL)
                    {
                        penaltyOptions[i] -= 3.0 * Settings.HP.ScaleFactor4;
                    }
                }

                //mid impact: do not place seating to close to the kitchen if the house has kitchen
                if (hasNoKitchenRoom)
                {
                    foreach (var fp in allOptions[i].Points)
                    {
                        // Seating points are scored by their distance to the first line of the
                        // option, divided by 5000, so being farther away lowers the score more.
                        // This block runs only when there is no kitchen room, because only then do
                        // options carry kitchen lines.
                        if (Settings.Furniture.seatingTypesSizes.Contains(fp.FurnitureType))
                        {
                            penaltyOptions[i] -= allOptions[i].Polys[0].Polyline.Distance(fp.Point.ToIntPoint()) /
                                                 5000.0 * Settings.HP.ScaleFactor5;
                        }
                    }
                }
            }

            var sortedOptions = allOptions.ToArray();
            // Array.Sort reorders the options in step with their penalties. The sort is not
            // stable, so options with equal penalties have no guaranteed relative order.
            Array.Sort(penaltyOptions, sortedOptions);
            var sortedOptionsList = sortedOptions.ToList();

            //remove duplicated options (sofa and kitchen in same direction)
            List<FurnitureSet> uniqueOptions = new List<FurnitureSet>();
            // The lowest-penalty option is kept unconditionally, so an empty input gives an empty
            // result and any non-empty input keeps at least one option.
            if (sortedOptionsList.Count > 0)
            {
                uniqueOptions.Add(sortedOptionsList[0]);
            }

            for (int i = 1; i < sortedOptionsList.Count; i++)
            {
                var polylines = sortedOptionsList[i].Polys;
                // An option starts as skippable only when hasNoKitchenRoom is true. It is kept when any
                // of its lines has an end off every facade; options whose lines sit on the facade
                // at both ends are dropped as duplicates. The best option is always kept.
                var skip = hasNoKitchenRoom; //skip if house does not have kitchen
                foreach (var line in polylines)
                {
                    var start = line.Polyline.Start();
                    var end = line.Polyline.End();
                    // Only one end needs to be off every facade line. For example, a kitchen line
                    // that starts on the facade but ends on an inner wall keeps its option.
                    if (livingRoom.Facade.All(f => !f.Touches(start)) ||
                        livingRoom.Facade.All(f => !f.Touches(end)))
                        skip = false;
                }

                if (!skip)
                {
                    uniqueOptions.Add(sortedOptionsList[i]);
                }
            }

            //Rotation
            for (int i = 0; i < uniqueOptions.Count; i++)
            {
                var furSet = uniqueOptions[i];
                foreach (var furPoint in furSet.Points)
                {
                    // Points that do not snap to a wall keep whatever rotation they already have.
                    if (!furPoint.SnapToWall) continue;

                    if (Settings.Furniture.kitchenFurniture.Contains(furPoint.FurnitureType))
                    {
                        // Kitchen items face along the kitchen line they sit on. Other items are
                        // turned perpendicular to the wall under their point.
                        furPoint.Rotation = FindRotationKitchenItem(furSet, furPoint);
                    }
                    else if (!plan.Meta.FromLibrary)
                    {
                        furPoint.Rotation = livingRoom.LivingRepresentation.BoundaryWithoutHallwayWithNonRoomWalls.FindRotationPerpVector(furPoint.Point.ToIntPoint());
                    }
                    else
                    {
                        // For library plans, a point that is not on the hallway-free boundary
                        // falls back to the room's full boundary for its perpendicular.
                        if (livingRoom.LivingRepresentation.BoundaryWithoutHallwayWithNonRoomWalls.Touches(furPoint.Point.ToIntPoint()))
                        {
                            furPoint.Rotation =
                                livingRoom.LivingRepresentation.BoundaryWithoutHallwayWithNonRoomWalls.FindRotationPerpVector(
                                    furPoint.Point.ToIntPoint());
                        }
                        else
                        {
                            furPoint.Rotation = livingRoom.Boundary.FindRotationPerpVector(furPoint.Point.ToIntPoint());
                        }
                    }
                }
            }
            return uniqueOptions;
        }
        
        /// <summary>
        /// Scans every kitchen line in the set that touches the point, and within each scans every
        /// segment. The last touching segment found sets the rotation; if nothing touches, the
        /// rotation is 0.
        /// </summary>
        internal static double FindRotationKitchenItem(FurnitureSet bestOption, FurniturePoint furniturePoint)
        {
            double rotation = 0.0;
            for (int i = 0; i < bestOption.Polys.Count; i++)
            {
                if (Settings.Furniture.kitchenLines.Contains(bestOption.Polys[i].FurnitureType) &&
                    bestOption.Polys[i].Polyline.Touches(furniturePoint.Point.ToIntPoint()))
                {
                    var lineSegments = bestOption.Polys[i].Polyline.ExplodeToLines();
                    foreach (var line in lineSegments)
                    {
                        if (line.Touches(furniturePoint.Point.ToIntPoint()))
                        {
                            var v = line.ToVector();
                            // The angle from the Y unit vector to the segment direction is passed
                            // through Rotate90Wrap to give the item's rotation.
                            rotation = Rotate90Wrap(AngleBetweenPositive(unitY, v));
                        }
                    }
                }
            }
            return rotation;
        }

        /// <summary>
        /// Returns the smallest distance from the centroid of any segment of any given line to the
        /// room's facade lines, measured by CPDistanceLines. An empty list returns 0, which adds no
        /// facade term to the score.
        /// </summary>
        private static double MinKitchenFacadeDistance(Room room, List<FurnitureLine> lines)
        {
            if (lines.Any())
            {
                return lines.SelectMany(l => l.Polyline.ExplodeToLines()).Min(kl =>
                    CPDistanceLines(Geo.PolylinesToLines(room.Facade), kl.Centroid()));
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds the point list in boundary order. After each enriched point i come the points
        /// that belong to segment i: the candidate, if segmentIndex equals i, and every earlier
        /// kitchen point whose Item1 equals i, sorted by distance from point i. A point that
        /// coincides with vertex i is not duplicated; instead it sets a flag on the existing
        /// object, which changes the caller's list as well.
        /// </summary>
        public static List<EnrichedPoint> CreatePointsOfInterestKitchen(LivingRoom livingRoom, IntPoint candidate,
            int segmentIndex, IEnumerable<Tuple<int, int, IntPoint>> prevPoints, List<EnrichedPoint> enrichedPoints)
        {
            var result = new List<EnrichedPoint>();
            for (int i = 0; i < enrichedPoints.Count; i++)
            {
                result.Add(enrichedPoints[i]);
                //collect candidates
                List<EnrichedPoint> subPoints = new List<EnrichedPoint>();
                if (i == segmentIndex)
                {
                    if (SamePoint(candidate, enrichedPoints[i].Point))
                    {
                        enrichedPoints[i].Candidate = true;
                    }
                    else
                    {
                        // The new candidate entry gets its facade, back wall and boundary flags by
                        // testing the point itself against the room's lines.
                        var candidatePoint = new EnrichedPoint(candidate,
                            livingRoom.Facade.Any(f => f.Touches(candidate)),
                            livingRoom.BackWall.Any(b => b.Touches(candidate)),
                            livingRoom.Boundary.Touches(candidate), false, false, false);
                        candidatePoint.Candidate = true;
                        subPoints.Add(candidatePoint);
                    }
                }

                foreach (var prevPoint in prevPoints)
                {
                    //already exists a kitchen point on this wall
                    if (prevPoint.Item1 == i)
                    {
                        var candidate1 = prevPoint.Item3;
                        if (SamePoint(candidate1, enrichedPoints[i].Point))
                        {
                            enrichedPoints[i].Kitchen = true;
                        }
                        else
                        {
                            // Earlier kitchen points are built like the candidate but with the
                            // last flag set to true, so they show up as kitchen points in the
                            // features.
                            var candidatePoint = new EnrichedPoint(candidate1,
                                livingRoom.Facade.Any(f => f.Touches(candidate1)),
                                livingRoom.BackWall.Any(b => b.Touches(candidate1)),
                                livingRoom.Boundary.Touches(candidate1), false, false, true);
                            subPoints.Add(candidatePoint);
                        }
                    }
                }

                var sortedList = subPoints.OrderBy(p => p.Point.Distance(enrichedPoints[i].Point));

                result.AddRange(sortedList);
            }

            return result;

        }

        /// <summary>
        /// Produces one flat feature array around the kitchen candidate. Feature values are grouped
        /// by feature, not by point: with offset1D = 3 the window index runs over 6 points, and the
        /// value of feature j at window point i lands at index j*6 + i.
        /// </summary>
        public static double[] CreateCore(LivingRoom livingRoom, int offset1D, ClipperLib.IntPoint candidate,
            int integratedLineIndex, IEnumerable<Tuple<int, int, IntPoint>> prevPoints, List<EnrichedPoint> enrichedPoints, bool normalize, Random random = null)
        {
            var points = CreatePointsOfInterestKitchen(livingRoom, candidate, integratedLineIndex, prevPoints, enrichedPoints);

            var representation = new CircularArray<double[]>();

            for (int j = 0; j < points.Count; j++)
            {
                var cf = CreatePointFeatures(livingRoom, points, j, normalize,random);
                representation.Add(cf);
            }

            // First throws when no point is flagged as a candidate. The flag is cleared afterwards
            // because a coinciding candidate is marked on the shared enriched point, and leaving
            // it set would mislead the next call on the same list.
            var candidateIndex = points.IndexOf(points.First(p => p.Candidate));
            points[candidateIndex].Candidate = false;
            var subArray = representation.GetSubArray(candidateIndex - offset1D, candidateIndex + offset1D).ToArray();
            var arr = new double[subArray.Length * subArray[0].Length];
            // Eight matches the length of each CreatePointFeatures vector. The write index assumes
            // the window holds 2*offset1D points per feature.
            for (int j = 0; j < 8; j++)
            {
                for (int i = 0; i < subArray.Length; i++)
                {
                    arr[j * offset1D * 2 + i] = subArray[i][j];
                }
            }

            return arr;
        }

        #region EnrichPoints
        /// <summary>
        /// Walks the vertices of BoundaryWithNonRoomWalls. After each vertex it adds the door
        /// points that lie on the edge from that vertex to the next, nearest first, so the list
        /// follows the boundary in walking order.
        /// </summary>
        public static List<EnrichedPoint> GetEnrichedPoints(Plan plan, LivingRoom livingRoom, int roomIndex)
        {
            var doorPoints = plan.FindAllEntrancePointsOnRoom(roomIndex);

            var pointsArr = livingRoom.LivingRepresentation.BoundaryWithNonRoomWalls.Points;

            var enrichedPoints = new List<EnrichedPoint>();
            for (var i = 0; i < pointsArr.Length; i++)
            {
                var currentPoint = pointsArr[i];
                // Each vertex is tagged by testing it against the facade, back wall and boundary
                // lines, and its convex-corner flag comes from the boundary at the same index.
                var ep = new EnrichedPoint(currentPoint,
                    livingRoom.Facade.Any(f => f.Touches(currentPoint)),
                    livingRoom.BackWall.Any(b => b.Touches(currentPoint)),
                    livingRoom.Boundary.Touches(currentPoint),
                    false,
                    livingRoom.LivingRepresentation.BoundaryWithNonRoomWalls.ConvexCorner(i),
                    false
                );
                enrichedPoints.Add(ep);
                var subList = new List<EnrichedPoint>();
                var currentLine = new PFLine(pointsArr[i], pointsArr.Next(i));

                foreach (var sortedDoorPoint in doorPoints
                             .Where(d => currentLine.Touches(d.ToIntPoint()))
                             .OrderBy(p => p.Distance(currentPoint))
                             .Select(p => p.ToIntPoint()))
                {
                    // Door entries are marked as on the boundary and not on the facade; only their
                    // back-wall flag is tested.
                    subList.Add(new EnrichedPoint(sortedDoorPoint,
                        false,
                        livingRoom.BackWall.Any(b => b.Touches(sortedDoorPoint)),
                        true,
                        true,
                        false,false));
                }

                enrichedPoints.AddRange(subList);
            }

            return enrichedPoints;
        }

        /// <summary>
        /// Returns eight values: six yes/no flags taken from the point (convex corner, facade, back
        /// wall, door, boundary, kitchen), one flag from a fresh test against the room's non-room
        /// walls, and the distance to the previous point in the list.
        /// </summary>
        public static double[] CreatePointFeatures(LivingRoom room, List<EnrichedPoint> points, int pointIndex,
            bool normalize,Random random)
        {
            var currentPoint = points[pointIndex];
            var cf = new double[8];
            cf[0] = currentPoint.ConvexCorner ? 1 : 0;
            cf[1] = currentPoint.Facade ? 1 : 0;
            cf[2] = currentPoint.BackWall ? 1 : 0;
            cf[3] = room.NonRoomWall.Any(f => f.Touches(currentPoint.Point)) ? 1 : 0;
            cf[4] = currentPoint.Door ? 1 : 0;
            cf[5] = currentPoint.Boundary ? 1 : 0;
            cf[6] = currentPoint.Kitchen ? 1 : 0;
            var dist = currentPoint.Point.Distance(points.Prev(pointIndex).Point);
            if (!normalize)
            {
                // Without normalisation, the distance is randomly scaled by 0.95 to 1.05. This
                // path calls random.NextDouble, so callers must pass a Random whenever normalize
                // is false.
                dist *= 0.95 + random.NextDouble() * 0.1;
            }
            // The distance is capped at 8000 and mapped onto 0 to 255. For example, a distance of
            // 2000 gives 2000/8000*255 = 63.75, which rounds to 64, or about 0.251 when
            // normalized.
            cf[7] = Math.Round(Math.Min(dist, 8000) / 8000 * 255);
            if (normalize)
            {
                cf[7] /= 255.0d;
            }
            return cf;
        }

        #endregion

    }
}
