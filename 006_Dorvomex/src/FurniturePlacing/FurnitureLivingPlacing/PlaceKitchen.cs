/*
 * Works out where kitchen counter lines can go in a plan room and turns each chosen line or corner
 * polyline into a FurnitureSet, with appliance points from PlaceKitchenFurniture and an empty
 * corner list. Compute handles a living room by measuring its walls, ComputeKitchenRoom handles a
 * dedicated kitchen room the same way, and ComputeNN lets a neural network pick the start and end
 * of the counter. On the measured path, the room outline is cut into wall pieces that leave gaps
 * at doors and virtual entrances. Those pieces are then cut again around the seating in a living
 * room and filtered by length and by how far the room reaches inward from them. CreateOptions
 * turns the survivors into straight or L-shaped polylines near the estimated kitchen length and
 * orients each one against the room boundary. Several helpers shorten, reorient or orient in place
 * the lines and polygons they are given, so callers copy anything they need to keep unchanged.
 */
using ClipperLib;
using Geometry;
using ML.NeuralNetwork;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Dorvomex.DoorPlacing.PlacePoint;
using Dorvomex.DrawingPlan;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Furnishing.Entities;
using Dorvomex.Furnishing.FurniturePlacing.FurnitureLivingPlacing;
using Dorvomex.Settings;

namespace Dorvomex.FurniturePlacing.FurnitureLivingPlacing
{
    public static class PlaceKitchen
    {
        /// <summary>
        /// Only ComputeNN uses this network. It is a static field initializer, so it loads once
        /// during type initialisation, and a missing or unreadable model file makes every static
        /// member of this class fail, not only ComputeNN.
        /// </summary>
        private static readonly NeuralNetwork kitchenPlacer = IO.DeserializedObjectFromFilePath<NeuralNetwork>(HP.modelDirectory + "living_furnisher.json", true);

        /// <summary>
        /// Expects plan.Rooms[livingIndex] to be a LivingRoom, because the as-cast yields null for
        /// any other room. Returns one FurnitureSet per kitchen option, in the order SortOptions
        /// produced, and an empty list when nothing survives the filters.
        /// </summary>
        public static List<FurnitureSet> Compute(Plan plan, int livingIndex, FurniturePoint seatingPoint)
        {
            LivingRoom living = plan.Rooms[livingIndex] as LivingRoom;
            IEnumerable<DoorPoint> doorsOnLiving = plan.DoorsOnRoom(livingIndex);

            List<PFLine> virtualEntrances = living.LivingRepresentation.VirtualEntrances;

            // CutPolygonByDoors orients the polygon it receives with MakeCCW and aligns the
            // virtual entrance lines in place. Here that is the living room's own polygon, which
            // RemoveUndeepOptions later reads.
            List<PFLine> boundaryUncutted = CutPolygonByDoors(living.LivingRepresentation.BoundaryWithoutHallwayWithNonRoomWalls,
                                                                                doorsOnLiving.ToList(),
                                                                                 virtualEntrances);
            
            // Seating has to be cleared before the length filter, because cutting around it can
            // split one long wall piece into two short ones.
            List<PFLine> allOptionsCutted = CutBySeating(plan, livingIndex, boundaryUncutted, seatingPoint);
            List<PFLine> allLongOptionsCutted = allOptionsCutted.KeepLongLines(Furnish.minKitchenOptionLength).ToList();
            // The depth test runs after the length filter, so the two ray measurements are only
            // taken for lines that are already long enough.
            IEnumerable<PFLine> goodLongOptions = RemoveUndeepOptions(allLongOptionsCutted, living);

            List<PFLine> livingNeighbourOptions = SortOptions(goodLongOptions, living, seatingPoint.Point.ToIntPoint());
            // The estimator's kitchen lengths decide whether each sorted line is used whole,
            // shortened, or joined into a corner. Lines too short for either choice are dropped
            // here.
            List<List<PFPolyline>> kitchenOptions = CreateOptions(livingNeighbourOptions, plan.Rooms[livingIndex], living.FurnitureDesigner.Estimator);



            List<FurnitureSet> others = new List<FurnitureSet>();
            foreach (List<PFPolyline> kt in kitchenOptions)
            {
                // PlaceKitchenFurniture turns the option's polylines into appliance points. The
                // same polylines become the set's kitchen FurnitureLines.
                List<FurniturePoint> points = PlaceKitchenFurniture.Compute(plan.Boundary, living, kt);
                List<FurnitureLine> lines = new List<FurnitureLine>();
                foreach (PFPolyline line in kt)
                {
                    lines.Add(new FurnitureLine(line, FurnitureType.Kitchen));
                }
                others.Add(new FurnitureSet(points, lines, new List<FurnitureCorner>()));
            }

            return others;
        }

        /// <summary>
        /// Compute position of kitchen for generated plans
        /// </summary>
        /// <param name="plan">Plan</param>
        /// <param name="roomIndex">Index of the room</param>
        /// <returns>List containing at most three FurnitureSets with kitchen lines and positions</returns>

        public static List<FurnitureSet> ComputeKitchenRoom(Plan plan, int roomIndex)
        {
            int framesNumber = 3;
            Room kitchenRoom = plan.Rooms[roomIndex];

            // The deep copy is what gets oriented by CutPolygonByDoors and then probed by
            // InternalRayDist, so kitchenRoom.Boundary itself is left untouched by those calls.
            PFPolygon boundaryUncutted = kitchenRoom.Boundary.DeepCopy();
            List<PFLine> boundaryCutted = CutPolygonByDoors(boundaryUncutted, plan.DoorsOnRoom(roomIndex).ToList(), new List<PFLine>());
            // The depth is measured from points at a quarter and three quarters of each line. Both
            // must reach more than 1300 into the room, so a wall facing a close opposite wall is
            // rejected.
            long minDepth = 1300;
            List<PFLine> goodLongOptions = boundaryCutted
                .KeepLongLines(Furnish.minKitchenOptionLength)
                .Where(option => Math.Min(boundaryUncutted.InternalRayDist(option.PointOnRelativeLength(0.25)),
                                            boundaryUncutted.InternalRayDist(option.PointOnRelativeLength(0.75))) > minDepth).ToList();

            // With no seating point to measure against, the longest wall pieces are tried first.
            // This order also decides which options survive the Take(framesNumber) limit below.
            List<PFLine> longOptionsSortedBySizeInverted = goodLongOptions.OrderByDescending(option => option.Length()).ToList();

            List<List<PFPolyline>> kitchenOptions = CreateOptions(longOptionsSortedBySizeInverted, kitchenRoom, new Estimator(plan));

            // Fallback: if no option reached the estimated kitchen length, the longest line of at
            // least 2000 is used whole as a straight kitchen. It is the first match because the
            // list is sorted by descending length.
            if (kitchenOptions.Count == 0)
            {
                PFLine optionToReduce = longOptionsSortedBySizeInverted.FirstOrDefault(option => option.Length() >= 2000);
                if (optionToReduce != null)
                {
                    PFPolyline kitchenBetter = new PFPolyline(optionToReduce.Points);
                    AlignWithPolygon(kitchenBetter, kitchenRoom.Boundary);
                    kitchenOptions.Add(new List<PFPolyline>() { kitchenBetter });
                }
            }

            List<FurnitureSet> others = new List<FurnitureSet>();

            // At most framesNumber (3) sets are returned. Any further options are ignored.
            foreach (List<PFPolyline> kt in kitchenOptions.Take(framesNumber))
            {
                List<FurniturePoint> points = PlaceKitchenFurniture.Compute(plan.Boundary, kitchenRoom, kt);
                List<FurnitureLine> lines = kt.Select(line => new FurnitureLine(line, FurnitureType.Kitchen)).ToList();
                FurnitureSet set = new FurnitureSet(points, lines, new List<FurnitureCorner>());
                // Rotations are set only after the set is built, because FindRotationKitchenItem
                // reads the whole set, including its kitchen lines, to orient each point.
                foreach (var p in points)
                {
                    p.Rotation = PlaceFurnitureLiving.FindRotationKitchenItem(set, p);
                }

                others.Add(set);
            }

            return others;
        }

        /// <summary>
        /// Two greedy passes pick samples along the boundary: step 0 picks the start and step 1
        /// picks the end. Each pass scores every sample with the network and keeps the best one.
        /// The result is always exactly one FurnitureSet built from the boundary path between the
        /// two picks.
        /// </summary>
        public static List<FurnitureSet> ComputeNN(Plan plan, int livingIndex, FurniturePoint seatingPoint)
        {
            // The network input is a matrix of coreSize * 2 rows by 8 columns, so 12 by 8 here.
            // This must match the shape the model in living_furnisher.json was trained with.
            int coreSize = 6;
            LivingRoom living = plan.Rooms[livingIndex] as LivingRoom;
            // Each entry holds the boundary edge index, the sample index on that edge, and the
            // sample point. The list is passed into CreateCore, so the end pass can see where the
            // start was placed.
            List<Tuple<int, int, IntPoint>> chosenPoints = new List<Tuple<int, int, IntPoint>>();
            List<EnrichedPoint> enrichedPoints = PlaceFurnitureLiving.GetEnrichedPoints(plan, living, livingIndex);

            for (int step = 0; step < 2; step++)
            {
                // Fed to the network as its "meta" input: 0 while scoring start candidates and 1
                // while scoring end candidates.
                int isEnd = step == 1 ? 1 : 0;
                List<Tuple<int, int, IntPoint, double>> candidates = new List<Tuple<int, int, IntPoint, double>>();
                for (int i = 0; i < enrichedPoints.Count; i++)
                {
                    // Each edge runs from enriched point i to the next point, wrapping at the end.
                    // It is sampled by DivideByLength(800), so a 4000-long edge gives samples
                    // about every 800 along it.
                    List<IntPoint> samples = new PFLine(enrichedPoints[i].Point, enrichedPoints.Next(i).Point).DivideByLength(800).ToList();
                    for (int s = 0; s < samples.Count; s++)
                    {
                        IntPoint sample = samples[s];
                        Matrix image = new Matrix(PlaceFurnitureLiving.CreateCore(living, coreSize, sample, i, chosenPoints, enrichedPoints, true, null), new int[] { coreSize * 2, 8 });
                        Matrix meta = new Matrix(new double[] { isEnd }, new int[] { 1 });
                        // The score is the first value of the first output the network returns. A
                        // higher score means a better candidate, as the descending sort below
                        // assumes.
                        double score = kitchenPlacer.PassForward(new Dictionary<string, Matrix>() { { "image", image }, { "meta", meta } }).First().Value.Values[0];
                        candidates.Add(Tuple.Create(i, s, sample, score));
                    }
                }

                // If two candidates have the same score, the stable OrderByDescending keeps the
                // one found first, which is the lowest edge and sample index.
                Tuple<int, int, IntPoint, double> best = candidates.OrderByDescending(c => c.Item4).First();
                chosenPoints.Add(Tuple.Create(best.Item1, best.Item2, best.Item3));
            }

            // The polyline runs from the start sample, through every enriched corner after the
            // start edge up to and including the corner that opens the end edge, and on to the end
            // sample.
            Tuple<int, int, IntPoint> startPoint = chosenPoints[0];
            Tuple<int, int, IntPoint> endPoint = chosenPoints[1];
            List<IntPoint> kitchenPoints = new List<IntPoint>() { startPoint.Item3 };
            // The start edge comes after the end edge, so the path wraps around the closed
            // boundary. For example, with 6 points, start edge 4 and end edge 1, the corners added
            // are 5, 0 and 1.
            if (startPoint.Item1 > endPoint.Item1)
            {
                for (int i = startPoint.Item1 + 1; i < enrichedPoints.Count; i++)
                {
                    kitchenPoints.Add(enrichedPoints[i].Point);
                }
                for (int i = 0; i <= endPoint.Item1; i++)
                {
                    kitchenPoints.Add(enrichedPoints[i].Point);
                }
            }
            else
            {
                // When both picks lie on the same edge, this loop adds nothing, and the kitchen is
                // the straight piece between the two samples.
                for (int i = startPoint.Item1 + 1; i <= endPoint.Item1; i++)
                {
                    kitchenPoints.Add(enrichedPoints[i].Point);
                }
            }
            kitchenPoints.Add(endPoint.Item3);

            PFPolyline kitchenLine = new PFPolyline(kitchenPoints);
            // Simplify removes the redundant vertices this can leave, for example when a sample
            // coincides with a corner.
            kitchenLine.Simplify();
            List<List<PFPolyline>> kitchenOptions = new List<List<PFPolyline>>();
            kitchenOptions.Add(new List<PFPolyline>() { kitchenLine });

            List<FurnitureSet> others = new List<FurnitureSet>();
            foreach (List<PFPolyline> kt in kitchenOptions)
            {
                List<FurniturePoint> points = PlaceKitchenFurniture.Compute(plan.Boundary, living, kt);
                List<FurnitureLine> lines = new List<FurnitureLine>();
                foreach (PFPolyline line in kt)
                {
                    lines.Add(new FurnitureLine(line, FurnitureType.Kitchen));
                }
                others.Add(new FurnitureSet(points, lines, new List<FurnitureCorner>()));
            }

            return others;
        }

        /// <summary>
        /// Yields only lines the room reaches far enough inward from, measured from points at a
        /// quarter and three quarters of each line. It is lazy, so the rays are cast when the
        /// caller enumerates the result.
        /// </summary>
        private static IEnumerable<PFLine> RemoveUndeepOptions(IEnumerable<PFLine> longOptions, LivingRoom living)
        {
            double area = living.Boundary.Area();
            double minDistRay = 1600;
            // Rooms under 50 square metres need the deeper side of a line to reach more than 2000,
            // and larger rooms need more than 2400. The shallower side must always exceed 1600.
            double maxDistRay = area / GeometryUnits.PerSquareMetre < 50 ? 2000 : 2400;
            foreach (PFLine option in longOptions)
            {
                double ra1 = living.LivingRepresentation.BoundaryWithoutHallwayWithNonRoomWalls.InternalRayDist(option.PointOnRelativeLength(0.25));
                double ra2 = living.LivingRepresentation.BoundaryWithoutHallwayWithNonRoomWalls.InternalRayDist(option.PointOnRelativeLength(0.75));
                double minTmp = Math.Min(ra1, ra2);
                double maxTmp = Math.Max(ra1, ra2);
                // For example, in a 40 square metre room, distances of 1700 and 2100 pass.
                // Distances of 1700 and 1900 fail, because neither exceeds 2000.
                if (minTmp > minDistRay && maxTmp > maxDistRay)
                {
                    yield return option;
                }
            }
        }

        /// <summary>
        /// Processes the lines in the given order, so the order of the returned options follows the
        /// caller's ranking. Each returned option currently holds exactly one polyline.
        /// </summary>
        private static List<List<PFPolyline>> CreateOptions(List<PFLine> optionsSorted, Room living, Estimator estimator)
        {
            double kitchenLengthEstimated = estimator.KitchenLength;
            // For example, an estimate of 3200 gives a minimum of 2600, and lines at least that
            // long are used on their own.
            double kitchenLengthMin = ComputeMinAllowedKitchenLength(kitchenLengthEstimated);

            List<List<PFPolyline>> kitchenOptions = new List<List<PFPolyline>>();
            for (int i = 0; i < optionsSorted.Count; i++)
            {
                double length = optionsSorted[i].Length();
                List<PFPolyline> kts = new List<PFPolyline>();
                if (length >= kitchenLengthMin) //kitchen does not itersect other options
                {
                    // The cap is the estimate plus 1300, but never more than 5500. With an
                    // estimate of 3200, a 5000 line is cut down, while a 4000 line is kept whole.
                    if (length > Math.Min(kitchenLengthEstimated + 1300, 5500))
                    {
                        // ReduceOptionLength shortens optionsSorted[i] in place and returns that
                        // same line. Corner joins for later indices only read lines after their
                        // own index, so they never read this shortened one.
                        PFLine optionReduced = ReduceOptionLength(living, optionsSorted[i], kitchenLengthEstimated);
                        kts.Add(new PFPolyline(optionReduced.Points));
                    }
                    else
                    {
                        kts.Add(new PFPolyline(optionsSorted[i].Points));
                    }
                }
                else
                {
                    // A line too short on its own is only kept if it forms a corner with a later
                    // line. For example, a corner estimate of 4000 requires the two pieces to add
                    // up to more than 2800.
                    Tuple<PFPolyline, int, bool> ret = JoinWithOtherOptions(living, optionsSorted, i, estimator.KitchenLengthCorner, estimator.KitchenLengthCorner - 1200);
                    if (ret.Item3) //kitchen intersects other options
                    {
                        kts.Add(ret.Item1);
                    }
                }
                
                if (kts.Count > 0)
                {
                    kitchenOptions.Add(kts);
                }
            }

            // Every option is oriented against the room boundary after all of them are built. The
            // corner polylines were already aligned once by their own AlignWithPolygon inside
            // JoinWithOtherOptions.
            for (int k = 0; k < kitchenOptions.Count; k++)
            {
                List<PFPolyline> kts = kitchenOptions[k];
                for (int p = 0; p < kts.Count; p++)
                {
                    AlignWithPolygon(kts[p], living.Boundary);
                }
            }

            return kitchenOptions;
        }

        /// <summary>
        /// Reverses the polyline when needed so that polygon.Evaluate does not decrease along its
        /// first segment that lies on the polygon. Only that first touching segment decides. If no
        /// segment touches, the polyline is left as it is.
        /// </summary>
        private static void AlignWithPolygon(PFPolyline polyline, PFPolygon polygon)
        {
            foreach (PFLine kl in polyline.ExplodeToLines())
            {
                // The probe points are taken 2 and 5 along the segment from its start, so both lie
                // just inside the first touching segment near its start.
                IntPoint klIn = kl.PointOnAbsoluteLength(2);
                IntPoint klOut = kl.PointOnAbsoluteLength(5);
                if (polygon.Touches(klIn) && polygon.Touches(klOut))
                {
                    double distIn = polygon.Evaluate(klIn);
                    if (polygon.Evaluate(klOut) < distIn)
                    {
                        polyline.Reverse();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Longer estimates allow more slack: 2200 gives 2000 (the floor), 3200 gives 2600, 4000
        /// gives 3100, and 5000 gives 3600.
        /// </summary>
        private static double ComputeMinAllowedKitchenLength(double estimatedKitchenLength)
        {
            double kitchenLengthMin;
            if (estimatedKitchenLength < 3000)
            {
                kitchenLengthMin = Math.Max(2000, estimatedKitchenLength - 300);
            }
            else if (estimatedKitchenLength < 3500)
            {
                kitchenLengthMin = estimatedKitchenLength - 600;
            }
            else if (estimatedKitchenLength < 4500)
            {
                kitchenLengthMin = estimatedKitchenLength - 900;
            }
            else
            {
                kitchenLengthMin = estimatedKitchenLength - 1400;
            }

            return kitchenLengthMin;
        }

        /// <summary>
        /// Returns the corner polyline, the index of the partner line and true. Returns the current
        /// line with index 0 and false when no later line can join it. Only lines after
        /// currentOptionIndex are tried, so each pair is considered once across the CreateOptions
        /// loop.
        /// </summary>
        private static Tuple<PFPolyline, int, bool> JoinWithOtherOptions(Room living, List<PFLine> options, int currentOptionIndex, double estimatedKitchenLength, double minAllowedLength)
        {
            PFLine currentOption = options[currentOptionIndex];
            List<Tuple<PFPolyline, int, bool>> uniteOptions = new List<Tuple<PFPolyline, int, bool>>();
            if (options.Count > 1)
            {
                for (int j = currentOptionIndex + 1; j < options.Count; j++)
                {
                    Tuple<bool, int, int> connectionInfo = currentOption.ConnectsToOtherLine(options[j]);

                    double sumLengths = currentOption.Length() + options[j].Length();

                    // A join needs four things: the two lines must meet, their total length must
                    // exceed the minimum, the boundary vertex nearest the meeting point must not
                    // be an outer corner, and the lines must not be parallel, whether pointing the
                    // same way or opposite ways.
                    if (connectionInfo.Item1 && sumLengths > minAllowedLength
                        && !living.Boundary.OuterCorner(living.Boundary.IndexClosestPoint(currentOption.Points[connectionInfo.Item2]))
                        && !(Geo.AngleBetween(currentOption.ToVector(), options[j].ToVector()) % Math.PI).EqualDoubles(0))
                    {
                        PFLine optionTmp = options[j].DeepCopy();
                        // For example, with an estimate of 3600, pieces of 1800 and 3000 sum to
                        // 4800. The partner copy is shortened by 1200 to 1800, so the L-shape
                        // totals 3600.
                        double kitchenLength = Math.Min(estimatedKitchenLength, 5500);

                        if (sumLengths > kitchenLength)
                        {
                            // This modifies a copy, so options[j] keeps its full length for
                            // later calls that use the same list.
                            optionTmp.ExtendOneSide(-(long)Math.Round(sumLengths - kitchenLength), connectionInfo.Item3 == 1);
                        }

                        // Only the first polyline returned by RandomlyJoinLines is used.
                        PFPolyline cornerPolyline = Geo.RandomlyJoinLines(new List<PFLine>() { currentOption, optionTmp })[0];
                        cornerPolyline.AlignWithPolygon(living.Boundary);
                        uniteOptions.Add(Tuple.Create(cornerPolyline, j, true));
                    }
                }
            }

            if (uniteOptions.Count == 0)
            {
                return Tuple.Create(new PFPolyline(currentOption.Points), 0, false);
            }

            // Among several possible corners, the one whose partner line's centroid lies closest
            // to the room's back wall wins.
            return uniteOptions.
                OrderBy(j => Geo.CPDistancePolylines(living.BackWall, options[j.Item2].Centroid())).
                FirstOrDefault();
        }

        /// <summary>
        /// Shortens the given line in place to the estimate, capped at 5000, and returns the same
        /// instance. For example, a 6000 line with an estimate of 3800 loses 2200.
        /// </summary>
        private static PFLine ReduceOptionLength(Room living, PFLine option, double estimatedKitchenLength)
        {
            double sizeToReduce = Math.Min(estimatedKitchenLength, 5000);

            // Each endpoint counts as touching only if it coincides with the boundary vertex
            // nearest to it, so an endpoint lying partway along a wall does not count.
            bool startTouchBoundary = option.Start().ToPFPoint().Same(living.Boundary.Points[living.Boundary.IndexClosestPoint(option.Start())].ToPFPoint());
            bool endTouchBoundary = option.End().ToPFPoint().Same(living.Boundary.Points[living.Boundary.IndexClosestPoint(option.End())].ToPFPoint());

            // The end that sits on a room corner is kept, and the excess is removed from the other
            // end.
            if (startTouchBoundary && !endTouchBoundary)
            {
                option.Extend(0, -(long)Math.Round(option.Length() - sizeToReduce));
            }
            else if (!startTouchBoundary && endTouchBoundary)
            {
                option.Extend(-(long)Math.Round(option.Length() - sizeToReduce), 0);
            }
            else
            {
                // When both ends or neither end sit on a corner, the distances from each end to
                // the facade choose which side ExtendOneSide shortens.
                double minDistStart = Geo.CPDistanceLines(living.Facade.PolylinesToLines(), option.Start());
                double minDistEnd = Geo.CPDistanceLines(living.Facade.PolylinesToLines(), option.End());
                
                option.ExtendOneSide(-(long)Math.Round(option.Length() - sizeToReduce), minDistStart <= minDistEnd);
            }

            return option;
        }

        /// <summary>
        /// Returns candidate lines sorted by score. Higher score is the one the less touches the ribs and is the closest to the seating point
        /// </summary>
        /// <param name="options">Candidate lines</param>
        /// <param name="living">Living room</param>
        /// <param name="seating">Seating point</param>
        /// <returns>Sorted options</returns>
        private static List<PFLine> SortOptions(IEnumerable<PFLine> options, Room living, IntPoint seating)
        {
            // Score = distance from the centroid to the facade / 10000 + distance from the
            // centroid to the seating / 10000 * 2.2. For example, 3000 and 2000 give 0.3 + 0.44 =
            // 0.74. Distance to the seating weighs 2.2 times as much as distance to the facade.
            PFLine[] optionsAsArray = options.ToArray();
            double[] scores = new double[optionsAsArray.Length];
            for (int j = 0; j < optionsAsArray.Length; j++)
            {
                scores[j] = 0;
                double minDistToRibs = Geo.CPDistanceLines(living.Facade.PolylinesToLines(), optionsAsArray[j].Centroid());
                scores[j] += minDistToRibs / 10000;
                scores[j] += Geo.Distance(optionsAsArray[j].Centroid(), seating) / 10000 * 2.2;
            }

            return optionsAsArray.ToList().SortListByOtherList(scores, true);
        }

        /// <summary>
        /// Lines that do not pass through the seating point lose whatever the seating cutter
        /// covers. Lines that do pass through it are split at that point instead, and each half
        /// keeps a gap next to the seating.
        /// </summary>
        private static List<PFLine> CutBySeating(Plan plan, int livingIndex, List<PFLine> options, FurniturePoint seatingPoint)
        {
            PFPolygon cutter = GetSeatingCutter(plan, livingIndex, seatingPoint);
            // For example, seating 2200 wide gives 4200, so each half must be longer than 2100 and
            // is then pulled back 2100 from the seating point. A 3000 half keeps 900. The division
            // is integer division on a long.
            long minKitchen = GetSeatingWidth(seatingPoint) + 2000;

            List<PFLine> newOptions = new List<PFLine>();
            foreach (PFLine option in options)
            {
                if (!option.Touches(seatingPoint.Point.ToIntPoint()))
                {
                    List<PFLine> optionCutted = option.Difference(cutter);
                    newOptions.AddRange(optionCutted);
                }
                else
                {
                    // The piece before the seating is shortened at its end, and the piece after it
                    // is shortened at its start, so both gaps lie next to the seating point.
                    PFLine optionCutted1 = new PFLine(option.Start(), seatingPoint.Point.ToIntPoint());
                    if (optionCutted1.Length() > minKitchen / 2)
                    {
                        optionCutted1.Extend(0, -minKitchen / 2);
                        newOptions.Add(optionCutted1);
                    }
                    PFLine optionCutted2 = new PFLine(seatingPoint.Point.ToIntPoint(), option.End());
                    if (optionCutted2.Length() > minKitchen / 2)
                    {
                        optionCutted2.Extend(-minKitchen / 2, 0);
                        newOptions.Add(optionCutted2);
                    }
                }
            }

            return newOptions;
        }

        /// <summary>
        /// Returns the X extent of the furniture's bounding box in its own frame, before any
        /// mirroring or rotation.
        /// </summary>
        private static long GetSeatingWidth(FurniturePoint furniturePoint)
        {
            FurnitureObject furniture = FurnitureLibrary.GetFurniture(furniturePoint.FurnitureType);
            PFBoundingBox boxForCut = new PFBoundingBox(furniture.Polylines);
            return boxForCut.DiffX();
        }

        /// <summary>
        /// Builds the keep-clear area in the seating's local frame. It is the furniture's bounding
        /// box plus 1300 on both sides in X and 1300 more in Y, shifted by half a wall width. It is
        /// then placed at the seating point and turned to face away from the wall.
        /// </summary>
        private static PFPolygon GetSeatingCutter(Plan plan, int livingIndex, FurniturePoint seatingPoint)
        {
            Room living = plan.Rooms[livingIndex];

            FurnitureObject furniture = FurnitureLibrary.GetFurniture(seatingPoint.FurnitureType);
            PFBoundingBox boxForCut = new PFBoundingBox(furniture.Polylines);
            if (seatingPoint.Mirrored)
            {
                boxForCut.MirrorYZ();
            }

            // An exterior half-wall width is used when the seating point lies on the plan's outer
            // boundary, and an interior one otherwise, so the box starts at the wall face.
            long hw = plan.Boundary.Touches(seatingPoint.Point.ToIntPoint()) ? Settings.CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior() : Settings.CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
            boxForCut.Y.Va += hw;
            boxForCut.Y.Vb += hw;

            // For example, a box spanning X from -1100 to 1100 becomes -2400 to 2400. The far Y
            // edge also moves out by 1300.
            long seatingClearance = 1300;
            boxForCut.Y.Vb += seatingClearance;
            boxForCut.X.Va -= seatingClearance;
            boxForCut.X.Vb += seatingClearance;

            PFPolygon cutter = boxForCut.ToPolygon();
            cutter.Translate(seatingPoint.Point.ToIntPoint());
            cutter.Rotate(seatingPoint.Point.ToIntPoint(), living.Boundary.FindRotationPerpVector(seatingPoint.Point.ToIntPoint()));

            return cutter;
        }

        /// <summary>
        /// Returns the boundary split into wall pieces that stop short of every door and virtual
        /// entrance. Each piece is also trimmed where a door swing or passage area reaches it from
        /// another wall. Null doors are ignored. The polygon passed in is oriented
        /// counter-clockwise in place.
        /// </summary>
        private static List<PFLine> CutPolygonByDoors(PFPolygon boundary, List<DoorPoint> doorsOnRoom, List<PFLine> virtualEntrances)
        {
            // A counter-clockwise orientation gives FindRotationPerpVector and Offset a consistent
            // inward side for the cutters built below.
            boundary.MakeCCW();
            List<DoorPoint> doorsOnRoomFiltered = doorsOnRoom.Where(d => d != null).ToList();
            PFLine[] bdLines = boundary.ExplodeToLines();
            List<PFLine> bdLinesAligned = new List<PFLine>();
            foreach (PFLine l in bdLines)
            {
                // Virtual entrance stretches are removed first, so doors and cutters only work on
                // real wall.
                bdLinesAligned.AddRange(l.AxisAlignedDifference(virtualEntrances));
            }

            List<PFLine> bdSplitted = new List<PFLine>();
            // Each door removes half a door width plus a fixed addition on each side of its centre
            // point along the wall it sits on.
            long halfWidthOfDoor = Furniture.doorWidths[FurnitureType.Door] / 2 + Furnish.doorOnLineCutterKitchenAdditionOneSide;
            for (int i = 0; i < bdLinesAligned.Count; i++)
            {
                List<double> dists = new List<double>();
                List<int> doorOnSegment = new List<int>();
                for (int j = 0; j < doorsOnRoomFiltered.Count; j++)
                {
                    if (doorsOnRoomFiltered[j] != null && bdLinesAligned[i].Touches(doorsOnRoomFiltered[j].Point.ToIntPoint()))
                    {
                        doorOnSegment.Add(j);
                        dists.Add(Geo.Distance(bdLinesAligned[i].Start(), doorsOnRoomFiltered[j].Point.ToIntPoint()));
                    }
                }

                // Doors are ordered by their distance from the segment's start, so the pieces
                // between them are built in order along the wall.
                doorOnSegment = doorOnSegment.SortListByOtherList(dists);
                if (doorOnSegment.Count > 0)
                {
                    // The first piece runs from the wall start to the first door and loses
                    // halfWidthOfDoor at the door end. It is dropped if that would leave nothing.
                    PFLine bdCutted1 = new PFLine(bdLinesAligned[i].Start(), doorsOnRoomFiltered[doorOnSegment.First()].Point.ToIntPoint());
                    if (bdCutted1.Length() > halfWidthOfDoor)
                    {
                        bdCutted1.Extend(0, -halfWidthOfDoor);
                        bdSplitted.Add(bdCutted1);
                    }

                    // A piece between two neighbouring doors loses halfWidthOfDoor at both ends,
                    // so it must be longer than a full door gap to survive.
                    for (int j = 0; j < doorOnSegment.Count - 1; j++)
                    {
                        PFLine bdCuttedTmp = new PFLine(doorsOnRoomFiltered[doorOnSegment[j]].Point.ToIntPoint(), doorsOnRoomFiltered[doorOnSegment[j + 1]].Point.ToIntPoint());
                        if (bdCuttedTmp.Length() > halfWidthOfDoor * 2)
                        {
                            bdCuttedTmp.Extend(-halfWidthOfDoor, -halfWidthOfDoor);
                            bdSplitted.Add(bdCuttedTmp);
                        }
                    }
                    PFLine bdCutted2 = new PFLine(doorsOnRoomFiltered[doorOnSegment.Last()].Point.ToIntPoint(), bdLinesAligned[i].End());
                    if (bdCutted2.Length() > halfWidthOfDoor)
                    {
                        bdCutted2.Extend(-halfWidthOfDoor, 0);
                        bdSplitted.Add(bdCutted2);
                    }
                }
                else
                {
                    bdSplitted.Add(bdLinesAligned[i]);
                }
            }

            // Each cutter is paired with the index of the original boundary line it belongs to. A
            // door at a vertex touches two lines and is registered with both.
            List<Tuple<PFPolygon, int>> cutters = new List<Tuple<PFPolygon, int>>();
            foreach (DoorPoint dp in doorsOnRoomFiltered)
            {
                PFPolygon doorCutter = Geo.RectangleTwoPoint(new IntPoint(-Furnish.widthDoorCutterKitchen / 2, Furnish.offsetDoorCutterKitchen), new IntPoint(Furnish.widthDoorCutterKitchen / 2, Furnish.depthDoorCutterKitchen));
                doorCutter.Translate(dp.Point.ToIntPoint());
                doorCutter.Rotate(dp.Point.ToIntPoint(), boundary.FindRotationPerpVector(dp.Point.ToIntPoint()));
                doorCutter.MakeCCW();
                // bdLines is the uncut boundary, so these indices refer to the original walls, not
                // to the pieces in bdSplitted.
                for (int i = 0; i < bdLines.Length; i++)
                {
                    if (bdLines[i].Touches(dp.Point.ToIntPoint()))
                    {
                        cutters.Add(Tuple.Create(doorCutter, i));
                    }
                }
            }
            // A virtual entrance cutter is a strip from 10 to 1220 off the entrance line, extended
            // 690 past each of its ends. It is assigned to the boundary segment nearest the
            // entrance's centre.
            foreach (PFLine ve in virtualEntrances)
            {
                ve.AlignWithPolygon(boundary);
                PFLine veUpper = ve.Offset(10);
                veUpper.Extend(690, 690);
                PFLine veLower = veUpper.Offset(1210);

                PFPolygon doorCutter = new PFPolygon(new List<IntPoint>() { veUpper.Start(), veUpper.End(), veLower.End(), veLower.Start() });
                doorCutter.MakeCCW();
                int borderSegmentId = boundary.ClosestSegmentIndex(ve.Centroid());
                cutters.Add(Tuple.Create(doorCutter, borderSegmentId));
            }

            // Every piece is clipped by all cutters except those registered to a wall pointing the
            // same way as the piece. This leaves a door's own wall alone, since its gap was
            // already cut above, and trims walls at an angle to it or running opposite.
            List<PFLine> newLines = new List<PFLine>();
            foreach (PFLine segment in bdSplitted)
            {
                List<PFPolygon> goodCutters = new List<PFPolygon>();
                IntPoint segmentVector = segment.ToVector();
                foreach ((PFPolygon cutter, int segmentIndex) in cutters)
                {
                    IntPoint cutterSegmentVector = bdLines[segmentIndex].ToVector();
                    if (!Geo.AngleBetween(segmentVector, cutterSegmentVector).EqualDoubles(0))
                    {
                        goodCutters.Add(cutter);
                    }
                }

                List<PFLine> newPoly = segment.Difference(goodCutters);
                newLines.AddRange(newPoly);
            }

            return newLines;
        }
    }
}
