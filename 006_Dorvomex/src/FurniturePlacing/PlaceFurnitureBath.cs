/*
 * Places bathroom fixtures in a room using two neural networks. One scores furniture sets from a
 * rasterized room; the other scores wall positions for one fixture at a time. Compute returns no
 * sets when the room has no entrance. Otherwise PlaceFurnitureNN takes up to three predicted sets
 * and places their fixtures in ascending component order, each at the first of its best-scoring
 * candidate points that keeps the whole set valid. A set is yielded only once its last fixture is
 * placed. Candidates come from trimmed wall lines. Each is scored from a window of 12 per-point
 * features around the boundary, plus a meta vector describing the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using ML.NeuralNetwork;
using Utils;
using Dorvomex.DoorPlacing.PlacePoint;
using Dorvomex.DrawingPlan;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Furnishing.Entities;
using Dorvomex.Settings;

namespace Dorvomex.FurniturePlacing;

public static class PlaceFurnitureBath
{
    /// <summary>
    /// Spacing between sampled positions along a candidate line for fixtures that are not
    /// restricted to line ends.
    /// </summary>
    private const int offsetLine = 300;
    /// <summary>
    /// Distance tolerance for treating two points as the same point in the feature flags.
    /// </summary>
    private const double Epsilon = 1e-05;

    /// <summary>
    /// Loaded once when the class is first used. Its first output is read at the component index of
    /// the fixture being placed.
    /// </summary>
    private static readonly NeuralNetwork bathFurnisher =
        IO.DeserializedObjectFromFilePath<NeuralNetwork>(HP.modelDirectory + "bath_furnisher.json", true);

    /// <summary>
    /// Its output scores are matched by position to the entries of bath_furnishing_sets.json in
    /// PredictSets.
    /// </summary>
    private static readonly NeuralNetwork setClassification =
        IO.DeserializedObjectFromFilePath<NeuralNetwork>(HP.modelDirectory + "bath_set_classifier.json", true);

    public static List<FurnitureSet> Compute(Plan plan, int roomIndex)
    {
        var room = plan.Rooms[roomIndex];
        // Placement needs the entrance: ValidSet builds a door clearance box from room.Entrance,
        // so rooms without one get an empty list.
        return room.Entrance == null ? new List<FurnitureSet>() : PlaceFurnitureNN(plan, room, roomIndex).ToList();
    }

    /// <summary>
    /// Lazy iterator: each predicted set yields at most one FurnitureSet, and a set is dropped as
    /// soon as any fixture cannot be placed.
    /// </summary>
    private static IEnumerable<FurnitureSet> PlaceFurnitureNN(Plan plan, Room room, int roomIndex)
    {
        var combinations = PredictSets(plan, room);
        // Shifts applied to the three best sampled positions to look for a nearby better score.
        var closeOffsets = new[] { -100, 100 };
        // Half-width of the feature window, so the network sees 12 points of interest around the
        // candidate.
        const int offset1D = 6;
        var doorPoints = plan.FindEntrancePointsOnRoom(roomIndex);
        // Computed once per room and shared by every set and fixture below.
        var lineCandidates = CreateLineCandidates(plan, room, roomIndex);

        foreach (var program in combinations)
        {
            // Component index and point of each fixture already placed in this set. Features, the
            // set built for validation, and the final result all read it.
            var placedPoints = new List<Tuple<int, IntPoint>>();
            var furnitureWidths = program
                .Select(p => (int)FurnitureLibrary.GetFurnitureWidth(FurnitureGroups.bathroomComponentOrder[p]))
                .ToArray();
            for (var j = 0; j < program.Count; j++)
            {
                var meta = CreateMeta(program, j);
                var candidates = new List<Tuple<IntPoint, double, int, int>>();
                var furnitureWidth = furnitureWidths[j];
                // Components with index 0 or 1 are only tried 100 from each end of a line. Other
                // components are sampled along the whole line at offsetLine spacing.
                var orderInter = program[j] < 2;
                for (var l = 0; l < lineCandidates.Count; l++)
                {
                    var line = lineCandidates[l];
                    // Allows lines up to 600 shorter than the fixture. For example, width 800
                    // keeps any line of 200 or more.
                    if (line.Length() + 600 < furnitureWidth) continue;
                    var wallPositions = !orderInter
                        ? Common.Steps(100, (int)line.Length(), offsetLine)
                        : new[] { 100, (int)Math.Round(line.Length()) - 100 };
                    foreach (var absoluteDistanceFromStart in wallPositions)
                    {
                        var point = line.PointOnAbsoluteLength(absoluteDistanceFromStart);
                        var probability = GetProbabilityCandidate(plan, room, roomIndex, point, placedPoints, doorPoints,
                            offset1D,
                            program, j, meta);
                        candidates.Add(Tuple.Create(point, probability, l, absoluteDistanceFromStart));
                    }
                }

                // No line can hold this fixture, so the set cannot be completed.
                if (Common.None(candidates)) break;

                if (!orderInter)
                {
                    // Refinement step: each of the top three is re-scored at 100 before and after
                    // its position. The new tuples join the final ranking but keep the original
                    // line distance.
                    var topK = candidates.OrderByDescending(s => s.Item2).Take(3).ToList();
                    for (var i = 0; i < topK.Count; i++)
                    foreach (var offset in closeOffsets)
                    {
                        var placePoint =
                            lineCandidates[topK[i].Item3].PointOnAbsoluteLength(topK[i].Item4 + offset);

                        var placePointProb = GetProbabilityCandidate(plan, room, roomIndex, placePoint,
                            placedPoints,
                            doorPoints, offset1D, program, j, meta);
                        candidates.Add(Tuple.Create(placePoint, placePointProb, topK[i].Item3, topK[i].Item4));
                    }
                }

                // Greedy choice: the highest-scoring of the top five that yields a valid set is
                // kept, and later fixtures never revisit it.
                foreach (var item in candidates.OrderByDescending(s => s.Item2).Take(5))
                {
                    placedPoints.Add(Tuple.Create(program[j], item.Item1));
                    var option = PointsToSet(room, placedPoints);
                    if (ValidSet(plan.Boundary, room, option))
                    {
                        // Earlier fixtures only break out; the set is emitted after its last
                        // fixture validates.
                        if (j == program.Count - 1) yield return option;
                        break;
                    }

                    // Undo the trial placement so the next candidate is tested against the same
                    // earlier fixtures.
                    placedPoints.RemoveLast();
                }

                // If none of the five candidates validated, placedPoints still has j entries and
                // the set is abandoned.
                if (placedPoints.Count != j + 1) break;
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole set from every placed point on each call, so validation always checks the
    /// complete partial layout.
    /// </summary>
    private static FurnitureSet PointsToSet(Room room, List<Tuple<int, IntPoint>> placedPoints)
    {
        var corners = new List<FurnitureCorner>();
        var points = new List<FurniturePoint>();
        foreach (var furnitureTuple in placedPoints)
        {
            var furnitureType = FurnitureGroups.bathroomComponentOrder[furnitureTuple.Item1];
            switch (furnitureType)
            {
                case FurnitureType.Bath:
                case FurnitureType.Shower:
                    // Bath and shower become corner placements along a line from the point to its
                    // nearest convex room corner.
                    var line = FurniturePointToCornerLine(room, furnitureTuple.Item2);
                    corners.Add(new FurnitureCorner(line, furnitureType,
                        !room.Boundary.Points.PointInCollection(line.Start())));
                    break;
                default:
                    // All other types become point placements, rotated perpendicular to the
                    // boundary at their point.
                    points.Add(new FurniturePoint(furnitureTuple.Item2.ToPFPoint(), furnitureType, false,
                        room.Boundary.FindRotationPerpVector(furnitureTuple.Item2), true));
                    break;
            }
        }

        return new FurnitureSet(points, new List<FurnitureLine>(), corners);
    }

    /// <summary>
    /// Seven presence flags for component indices 0 to 6, followed by a one-hot of the component
    /// being placed. For example, program [0,3,4] with j=1 gives flags 1,0,0,1,1,0,0 and then a one
    /// at position 3 of the one-hot part.
    /// </summary>
    private static Matrix CreateMeta(List<int> program, int j)
    {
        var meta = new List<double>
        {
            program.Any(p => p == 0) ? 1 : 0,
            program.Any(p => p == 1) ? 1 : 0,
            program.Any(p => p == 2) ? 1 : 0,
            program.Any(p => p == 3) ? 1 : 0,
            program.Any(p => p == 4) ? 1 : 0,
            program.Any(p => p == 5) ? 1 : 0,
            program.Any(p => p == 6) ? 1 : 0
        };
        meta.AddRange(Common.OneHot(program[j], Enumerable.Range(0, FurnitureGroups.bathroomComponentOrder.Length).ToArray()));
        return new Matrix(meta.ToArray(), meta.Count);
    }

    /// <summary>
    /// Orientation is decided by comparing the boundary's Evaluate value 5 and 10 units from the
    /// start toward the corner. If the value drops moving further along, the line runs from the
    /// corner to the point; otherwise it runs from the point to the corner.
    /// </summary>
    private static PFLine FurniturePointToCornerLine(Room room, IntPoint placedPoint)
    {
        var closestCorner = placedPoint.ClosestPoint(room.Boundary.ConvexCorners().ToList());
        var start = placedPoint;
        var vectorInter = start.VectorTwoPoint(closestCorner);
        var normVec = vectorInter.ScaleVectorToAbsoluteLength(5);
        var normVec2 = vectorInter.ScaleVectorToAbsoluteLength(10);
        if (room.Boundary.Evaluate(start.TranslatePoint(normVec)) >
            room.Boundary.Evaluate(start.TranslatePoint(normVec2)))
            return new PFLine(closestCorner, start);
        return new PFLine(start, closestCorner);
    }

    /// <summary>
    /// Lists every point of interest with the candidate inserted, computes features for each, and
    /// centers the window on the candidate. The probability is the network output at the index of
    /// the component being placed.
    /// </summary>
    private static double GetProbabilityCandidate(Plan plan, Room room, int roomIndex, IntPoint candidate,
        List<Tuple<int, IntPoint>> placedPoints,
        IEnumerable<DoorPoint> doorPoints, int offset1D, List<int> program, int indexProgramToPlace, Matrix metaMatrix)
    {
        var points = CreatePointsOfInterest(plan, room, roomIndex, candidate, placedPoints);
        var features = new CircularArray<double[]>();
        for (var pointIndex = 0; pointIndex < points.Count; pointIndex++)
        {
            var features1D = CreatePointFeatures(room, doorPoints, placedPoints, points, pointIndex, true);
            features.Add(features1D);
        }

        // IndexOf returns the first equal point, so a candidate that coincides with a vertex or
        // another listed point centers the window on that first occurrence.
        var pointIndexCandidate = points.IndexOf(candidate);
        var image = CreateCoreMatrix(offset1D, features, pointIndexCandidate);

        return bathFurnisher.PassForward(new Dictionary<string, Matrix>
        {
            { "image", image },
            { "meta", metaMatrix }
        }).First().Value.Values[program[indexProgramToPlace]];
    }

    /// <summary>
    /// Takes a wrapping window around pointIndex and transposes it into 12 feature rows by
    /// offset1D*2 point columns. Entry [j][k] is feature j of the k-th window point. The window is
    /// therefore expected to hold offset1D*2 points of 12 features each.
    /// </summary>
    private static Matrix CreateCoreMatrix(int offset1D, CircularArray<double[]> features, int pointIndex)
    {
        var areaPointsOfInterest = features.GetSubArray(pointIndex - offset1D, pointIndex + offset1D).ToArray();
        var image = new double[areaPointsOfInterest.Length * areaPointsOfInterest[0].Length];
        for (var j = 0; j < 12; j++)
        for (var k = 0; k < areaPointsOfInterest.Length; k++)
            image[j * offset1D * 2 + k] = areaPointsOfInterest[k][j];
        return new Matrix(image, 12, offset1D * 2);
    }

    /// <summary>
    /// Reshapes the room raster to 16x16x6 for the classifier and keeps the three best-scoring
    /// sets. If the plan has no WC room, only sets containing a toilet are eligible.
    /// </summary>
    private static List<List<int>> PredictSets(Plan plan, Room room)
    {
        var roomRaster = plan.Raster.CreateRoomRaster(room.Boundary, 1);
        roomRaster.Dimensions = new[] { 16, 16, 6 };
        var output = setClassification.PassForward(new Dictionary<string, Matrix>
        {
            { "image", roomRaster }
        }).Values.First().Values;
        var sets = IO.DeserializedObjectFromFilePath<List<HashSet<FurnitureType>>>(
            HP.modelDirectory + "bath_furnishing_sets.json", false);
        var predictions = output.Select((score, index) => Tuple.Create(score, index));
        var predictedSets = (plan.Rooms.Any(r => r.RoomFunction == "WC")
                ? predictions
                : predictions.Where(r => sets[r.Item2].Contains(FurnitureType.Toilet)))
            .OrderByDescending(a => a.Item1)
            .Take(3)
            .Select(a => a.Item2)
            .Select(b => sets[b]);
        var formattedSets = new List<List<int>>();
        foreach (var set in predictedSets)
        {
            // Converts each set to component indices in ascending order, which fixes the order in
            // which PlaceFurnitureNN places fixtures.
            var setSorted = set.ToList().OrderBy(f =>
                Common.FindIndex(FurnitureGroups.bathroomComponentOrder, b => b == f)).Select(p =>
                Common.FindIndex(FurnitureGroups.bathroomComponentOrder, f => f == p)).ToList();
            // A type missing from bathroomComponentOrder yields index -1, and that set is skipped.
            if (!setSorted.Contains(-1)) formattedSets.Add(setSorted.ToList());
        }

        return formattedSets;
    }

    /// <summary>
    /// A set is valid when no fixture box intersects another box or the door clearance box. No
    /// shrunken box may intersect the room's internal-space polygon, and every point placement must
    /// touch the room boundary.
    /// </summary>
    private static bool ValidSet(PFPolygon planBoundary, Room room, FurnitureSet option)
    {
        var boundingBoxes = new List<PFBoundingBox>();
        foreach (var furniturePoint in option.Points)
        {
            var point = furniturePoint.Point.ToIntPoint();
            var type = furniturePoint.FurnitureType;
            var bb = FurnitureByPointToBoundingBox(planBoundary, room, type, point);
            boundingBoxes.Add(bb);
        }

        foreach (var corner in option.Corners)
        {
            // Corner placements are converted to point placements so they get the same
            // bounding-box construction.
            var furniturePoint = DrawingPlan.Drawing.FurnitureCornerToFurniturePoint(room, corner);
            var bb = FurnitureByPointToBoundingBox(planBoundary, room, furniturePoint.FurnitureType,
                furniturePoint.Point.ToIntPoint());
            boundingBoxes.Add(bb);
        }

        var overlappingWalls = OverlappingBoundary(boundingBoxes, room, planBoundary);
        var door = room.Entrance.Point.ToIntPoint();
        // Door clearance depth is 850 for inward-facing doors. Otherwise it is half the interior
        // wall width plus 500, with half the door width used as the half-width.
        var doorBoundingBox = new PFBoundingBox(
            CustomSettingsPresenter.CustomSettings.InwardFacingDoor(room.RoomFunction)
                ? room.Boundary.PerpRectangleFromCenterline(door, 0, 850, Furniture.doorWidths[FurnitureType.Door] / 2)
                : room.Boundary.PerpRectangleFromCenterline(door, 0, CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior() + 500,
                    Furniture.doorWidths[FurnitureType.Door] / 2));
        boundingBoxes.Add(doorBoundingBox);
        var bbIntersect = Geo.BBIntersection(boundingBoxes);
        // Only point placements are checked against the boundary here; corner placements are not.
        var pointsOnBoundary = option.Points.All(p => room.Boundary.Touches(p.Point.ToIntPoint()));
        return !overlappingWalls && !bbIntersect && pointsOnBoundary;
    }

    /// <summary>
    /// Builds the fixture outline at the origin and adds clearance polylines for toilets and sinks
    /// so the box includes knee, side or front buffers. It then moves the outline to the location
    /// and faces it along the boundary's perpendicular. Finally it pushes the outline in by half a
    /// wall width.
    /// </summary>
    private static PFBoundingBox FurnitureByPointToBoundingBox(PFPolygon planBoundary, Room room, FurnitureType furnitureType,
        IntPoint location)
    {
        var furniture = FurnitureLibrary.GetFurniture(furnitureType);
        var width = FurnitureLibrary.GetFurnitureWidth(furnitureType);
        var depth = FurnitureLibrary.GetFurnitureDepth(furnitureType);
        if (furnitureType == FurnitureType.Toilet)
            furniture.Polylines.Add(new PFPolyline(new List<IntPoint>
            {
                new(-width / 2, depth + Furnish.depthToiletKneeBuffer),
                new(width / 2, depth + Furnish.depthToiletKneeBuffer),
                new(-width / 2 - Furnish.widthToiletBuffer, 0),
                new(width / 2 + Furnish.widthToiletBuffer, 0)
            }));
        else if (furnitureType == FurnitureType.Sink || furnitureType == FurnitureType.DoubleSink)
            furniture.Polylines.Add(new PFPolyline(new List<IntPoint>
            {
                new(-width / 2, depth + Furnish.depthSinkBuffer),
                new(width / 2, depth + Furnish.depthSinkBuffer)
            }));

        furniture.Translate(location);
        var perpVector = room.Boundary.FindPerpVector(location);
        // Angle between a straight-up reference direction and the boundary's perpendicular at the
        // location.
        var rotation = location.Angle(new IntPoint(location.X, location.Y + 10), new IntPoint(location.X + perpVector.X, location.Y + perpVector.Y));
        furniture.Rotate(furniture.BasePoint.ToIntPoint(), rotation);
        // The exterior half-wall width is used when the location lies on the plan boundary;
        // otherwise the interior half-wall width is used.
        var halfWallWidth = planBoundary.Touches(location) ? CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior() : CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior();
        var translationVector = perpVector.ScaleVectorToAbsoluteLength(halfWallWidth);
        furniture.Translate(translationVector);
        return new PFBoundingBox(furniture.Polylines);
    }

    private static bool OverlappingBoundary(List<PFBoundingBox> bbs, Room room,
        PFPolygon boundaryPlan)
    {
        var internalSpace = room.GetInternalSpacePolygon(boundaryPlan);
        foreach (var bb in bbs)
        {
            // Boxes are shrunk by 10 first, so boxes that only touch the polygon's edge do not
            // count.
            var nearbb = bb.ToPolygon().Offset(-10)[0];
            if (internalSpace.Intersects(nearbb)) return true;
        }

        return false;
    }

    /// <summary>
    /// Walks the boundary vertex by vertex. After each vertex it inserts the entrance points,
    /// non-room wall points on the boundary, the candidate and the placed points that lie on the
    /// segment starting there, ordered by distance from that vertex. This gives a single ordered
    /// loop around the room.
    /// </summary>
    public static List<IntPoint> CreatePointsOfInterest(Plan plan, Room room, int roomIndex, IntPoint candidate,
        IEnumerable<Tuple<int, IntPoint>> prevPoints)
    {
        var boundaryPoints = room.Boundary.Points;
        var pointsOfInterest = new List<IntPoint>();
        var points = plan.FindEntrancePointsOnRoom(roomIndex).Select(p => p.Point.ToIntPoint()).ToList();
        points.AddRange(room.NonRoomWall.SelectMany(w => w.Points).Where(p => room.Boundary.Touches(p)));
        points.Add(candidate);
        points.AddRange(prevPoints.Select(p => p.Item2));

        var segments = room.Boundary.ExplodeToLines();
        for (var i = 0; i < boundaryPoints.Length; i++)
        {
            pointsOfInterest.Add(boundaryPoints[i]);
            pointsOfInterest.AddRange(points.Where(p => segments[i].Touches(p)).OrderBy(p => p.Distance(boundaryPoints[i])));
        }

        return pointsOfInterest;
    }

    /// <summary>
    /// Flag 0 marks a convex corner, set only when the point is itself a vertex. Flags 1 to 3 mark
    /// facade, back wall and non-room wall. Flag 4 marks a door, and flags 5 to 9 mark fixtures
    /// already placed with component indices 0 to 4.
    /// </summary>
    public static double[] CreatePointFeatures(Room room, IEnumerable<DoorPoint> doorPoints,
        IEnumerable<Tuple<int, IntPoint>> previouslyPlacePoints, List<IntPoint> points, int pointIndex, bool normalize)
    {
        var point = points[pointIndex];
        var features = new double[12];
        var closestPointIndex = room.Boundary.IndexClosestPoint(point);
        if (room.Boundary.Points[closestPointIndex].Distance(point) < Epsilon)
            features[0] = room.Boundary.ConvexCorner(closestPointIndex) ? 1 : 0;

        features[1] = room.Facade.Any(f => f.Touches(point)) ? 1 : 0;
        features[2] = room.BackWall.Any(f => f.Touches(point)) ? 1 : 0;
        features[3] = room.NonRoomWall.Any(f => f.Touches(point)) ? 1 : 0;
        features[4] = doorPoints.Any(p => p.Point.ToIntPoint().Distance(point) < Epsilon) ? 1 : 0;

        features[5] = previouslyPlacePoints.Where(p => p.Item1 == 0).Any(p => p.Item2.Distance(point) < Epsilon)
            ? 1
            : 0;
        features[6] = previouslyPlacePoints.Where(p => p.Item1 == 1).Any(p => p.Item2.Distance(point) < Epsilon)
            ? 1
            : 0;
        features[7] = previouslyPlacePoints.Where(p => p.Item1 == 2).Any(p => p.Item2.Distance(point) < Epsilon)
            ? 1
            : 0;
        features[8] = previouslyPlacePoints.Where(p => p.Item1 == 3).Any(p => p.Item2.Distance(point) < Epsilon)
            ? 1
            : 0;
        features[9] = previouslyPlacePoints.Where(p => p.Item1 == 4).Any(p => p.Item2.Distance(point) < Epsilon)
            ? 1
            : 0;
        // Distances to the neighbouring points in the loop are capped at 4800 and scaled to 0 to
        // 255. For example, 1200 gives round(63.75) = 64, which becomes about 0.251 after
        // normalization.
        features[10] = Math.Round(Math.Min(point.Distance(Common.Prev(points, pointIndex)), 4800) / 4800 * 255);
        features[11] = Math.Round(Math.Min(point.Distance(Common.Next(points, pointIndex)), 4800) / 4800 * 255);
        if (normalize)
        {
            features[10] /= 255;
            features[11] /= 255;
        }

        return features;
    }

    /// <summary>
    /// For each boundary segment, the cutters are 890-deep rectangles built from every antiparallel
    /// segment, plus a square around each entrance. The segment is trimmed 300 at each end and the
    /// cutters are subtracted from it; the remaining pieces are the candidate lines.
    /// </summary>
    public static List<PFLine> CreateLineCandidates(Plan plan, Room room, int roomIndex)
    {
        const int minDepth = 890;
        var boundarySegments = room.Boundary.ExplodeToLines();
        var boundarySegmentRectangles = boundarySegments.Select(s => s.RectangleByOffset(minDepth)).ToList();
        var doorPoints = plan.FindEntrancePointsOnRoom(roomIndex)
            .Select(p => Geo.RectangleFromCenter(p.Point.ToIntPoint(), Furniture.doorWidth / 2));

        var lineCandidates = new List<PFLine>();
        for (var i = 0; i < boundarySegments.Length; i++)
        {
            var angle = boundarySegments[i].Angle();
            var cutters = new List<PFPolygon>();
            for (var j = 0; j < boundarySegmentRectangles.Count(); j++)
                if (Common.EqualDoubles(Math.Abs(boundarySegments[j].Angle() - angle), Math.PI))
                    cutters.Add(boundarySegmentRectangles[j]);
            cutters.AddRange(doorPoints);
            var original = boundarySegments[i].DeepCopy();
            // Modifies the segment in place; the rectangles were already built from the untrimmed
            // segments.
            boundarySegments[i].Extend(-300, -300);
            // A segment shorter than 600 reverses direction when trimmed, so its angle changes and
            // it produces no candidates.
            if (Common.EqualDoubles(boundarySegments[i].Angle(), original.Angle()))
            {
                var differenced = boundarySegments[i].Difference(cutters);
                lineCandidates.AddRange(differenced);
            }
        }

        return lineCandidates;
    }
}
