/*
 * Proposes bed positions for one room and pairs each with closet options. Compute samples points
 * every 400 units along wall pieces that remain after cutting away strips in front of facing walls
 * and squares around entrances. For each sample it builds a 7-feature window of nearby boundary
 * and interest points and scores it with a neural network that is loaded once per process. The
 * highest-scoring samples that pass the boundary and door overlap checks, up to three of them,
 * become beds. Closet lines come from boundary edges minus bed, door and hallway cutter
 * rectangles, filtered by length and facade contact, capped in length and sorted.
 */
using ClipperLib;
using Geometry;
using ML.NeuralNetwork;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Dorvomex.DoorPlacing.PlacePoint;
using Dorvomex.Entities;
using Dorvomex.Settings;
using static Dorvomex.Furnishing.FurnitureType;

namespace Dorvomex.FurniturePlacing;

public static class PlaceFurnitureBed
{
    /// <summary>
    /// Loaded in the static initializer, so if deserializing the model file throws, the type
    /// initializer fails and every call into this class fails with it.
    /// </summary>
    private static readonly NeuralNetwork nn =
        IO.DeserializedObjectFromFilePath<NeuralNetwork>(HP.modelDirectory + "bed_furnisher.json", true);

    public static List<FurnitureSet> Compute(Plan plan, int indexRoom)
    {
	    var room = plan.Rooms[indexRoom];
        // A room without an entrance gets no furniture sets.
        if (room.Entrance == null) return new List<FurnitureSet>();
	    // The network input has 2 * margin = 8 window columns per feature, and the Matrix shape
	    // below depends on this value.
	    var pointOfInterestMargin = 4;
	    var doubleBed = IsDoubleBed(plan, indexRoom);
	    var bedPreview = CreateBedLineCandidates(plan, room, indexRoom);
	    var entrancePointsOnRoom = plan.FindEntrancePointsOnRoom(indexRoom);
	    var roomEntranceCandidate = new List<Tuple<IntPoint, double>>();
	    foreach (var l in bedPreview)
		    for (var s = 0; s < l.Length(); s += 400)
		    {
			    // The +1 offset puts the first sample 1 unit inside each piece rather than on its
			    // start point.
			    var candidate = l.PointOnAbsoluteLength(s + 1);
			    var pointsOfInterest = CreatePointsOfInterestBed(plan, room, indexRoom, candidate);
			    var points = new CircularArray<double[]>();
			    for (var i = 0; i < pointsOfInterest.Count; i++)
				    points.Add(CreatePointFeatures(room, entrancePointsOnRoom, pointsOfInterest, i, true));

			    var index = pointsOfInterest.IndexOf(candidate);
			    // The window is taken from a CircularArray, so a candidate near the start or end
			    // of the point list takes neighbours from the other end.
			    var subArray = points.GetSubArray(index - pointOfInterestMargin, index + pointOfInterestMargin).ToArray();
			    // Transposes the window into feature-major order: feature f of window point j goes
			    // to f * 8 + j. For example, feature 2 of point 3 lands at index 19.
			    var image = new double[subArray.Length * subArray[0].Length];
			    for (var index2 = 0; index2 < 7; ++index2)
				    for (var index3 = 0; index3 < subArray.Length; ++index3)
                        image[index2 * pointOfInterestMargin * 2 + index3] = subArray[index3][index2];
			    var img = new Matrix(image, 2 * pointOfInterestMargin, 7);
			    // The two meta inputs are a largest-bedroom flag and a single-bed flag (1 when
			    // doubleBed is false).
			    var meta = new double[] { plan.LargestBedroom(indexRoom) ? 1 : 0, !doubleBed ? 1 : 0 };
			    var met = new Matrix(meta, meta.Length);
			    // The score is the first value of the network's first output.
			    var possibility = nn.PassForward(new Dictionary<string, Matrix> { { "image", img }, { "meta", met } })
				    .First().Value.Values.First();
			    roomEntranceCandidate.Add(Tuple.Create(candidate, possibility));
		    }

	    if (!roomEntranceCandidate.Any()) return new List<FurnitureSet>();
	    var sortedCandidates = roomEntranceCandidate.OrderByDescending(s => s.Item2).ToList();
	    var sets = new List<FurnitureSet>();
	    var topN = 3;
	    var topIndex = 0;
	    // Candidates are visited best-first. Each one is checked with PlaceAble, but a set is only
	    // added while fewer than topN candidates have been accepted.
	    for (var i = 0; i < sortedCandidates.Count; i++)
		    if (PlaceAble(sortedCandidates[i].Item1, entrancePointsOnRoom, room, true, doubleBed) &&
		        topIndex < topN)
		    {
			    // The accepted point is passed through room.Boundary.CPPoint before it becomes the
			    // bed point.
			    var candidate = room.Boundary.CPPoint(sortedCandidates[i].Item1);
			    sets.AddRange(MakeFurnitureSets(room, entrancePointsOnRoom, candidate,
				    doubleBed ? Bed : BedSingle));
			    topIndex++;
		    }

	    return sets;
    }

    private static bool IsDoubleBed(Plan plan, int indexRoom)
    {
	    // A bed is double in the plan's largest bedroom, or everywhere when the MaximizeDoubleBeds
	    // setting equals 1.
	    return plan.LargestBedroom(indexRoom) ||
	           CustomSettingsPresenter.CustomSettings.MaximizeDoubleBeds == 1;
    }

    /// <summary>
    /// Feature 0 is 1 only when the point lies within tolerance of a convex boundary vertex.
    /// Features 1 to 4 flag contact with the facade, the back wall, a non-room wall or a door
    /// point. Features 5 and 6 are the distances to the previous and next point, clamped to 6000
    /// and scaled to 0..255. For example, 3000 gives 127.5, which Math.Round turns into 128.
    /// </summary>
    public static double[] CreatePointFeatures(Room room, IEnumerable<DoorPoint> doorPoints, List<IntPoint> points, int pointIndex, bool normalize)
    {
	    var point = points[pointIndex];
	    var pointFeatures = new double[7];
	    var roomPointIndex = room.Boundary.IndexClosestPoint(point);
	    if (room.Boundary.Points[roomPointIndex].Distance(point) < Geo.tolerance)
		    pointFeatures[0] = room.Boundary.ConvexCorner(roomPointIndex) ? 1 : 0;
	    pointFeatures[1] = room.Facade.Any(f => f.Touches(point)) ? 1 : 0;
	    pointFeatures[2] = room.BackWall.Any(f => f.Touches(point)) ? 1 : 0;
	    pointFeatures[3] = room.NonRoomWall.Any(f => f.Touches(point)) ? 1 : 0;
	    pointFeatures[4] = doorPoints.Any(p => p.Point.ToIntPoint().Distance(point) < Geo.tolerance) ? 1 : 0;
	    pointFeatures[5] = Math.Round(Math.Min(point.Distance(points.Prev(pointIndex)), 6000) / 6000 * 255);
	    pointFeatures[6] = Math.Round(Math.Min(point.Distance(points.Next(pointIndex)), 6000) / 6000 * 255);
	    if (normalize)
	    {
		    // With normalize set, the two distance features are rescaled to 0..1 (128 becomes
		    // about 0.502), while the flags are already 0 or 1.
		    pointFeatures[5] /= 255;
		    pointFeatures[6] /= 255;
	    }

	    return pointFeatures;
    }

    /// <summary>
    /// Walks the boundary vertices in order. After vertex i it inserts the entrance points, the
    /// non-room-wall points touching the boundary, and the candidate that touch the i-th exploded
    /// edge, nearest to vertex i first.
    /// </summary>
    public static List<IntPoint> CreatePointsOfInterestBed(Plan plan, Room room, int roomIndex, IntPoint candidate)
    {
	    var boundaryPoints = room.Boundary.Points;
	    var pointsOfInterest = new List<IntPoint>();
	    var candidates = plan.FindEntrancePointsOnRoom(roomIndex).Select(p => p.Point.ToIntPoint()).ToList();
	    candidates.AddRange(room.NonRoomWall.SelectMany(w => w.Points).Where(p => room.Boundary.Touches(p)));
	    candidates.Add(candidate);
	    var roomHighlights = room.Boundary.ExplodeToLines();
	    for (var i = 0; i < boundaryPoints.Length; i++)
	    {
		    pointsOfInterest.Add(boundaryPoints[i]);
		    pointsOfInterest.AddRange(candidates
			    .Where(p => roomHighlights[i].Touches(p))
			    .OrderBy(p => Geo.Distance(p, boundaryPoints[i])));
	    }

	    return pointsOfInterest;
    }

    /// <summary>
    /// Each edge is cut by 1990-deep offset rectangles built from every edge running in the
    /// opposite direction (angle difference of π), and by door-width squares around the entrances.
    /// The pieces that remain are where beds may be sampled.
    /// </summary>
    public static List<PFLine> CreateBedLineCandidates(Plan plan, Room room, int i)
    {
	    var minDepth = 1990;
	    var bl = room.Boundary.ExplodeToLines();
	    var wl = bl.Select(s => s.RectangleByOffset(minDepth)).ToList();
	    var dl = plan.FindEntrancePointsOnRoom(i).Select(p =>
		    Geo.RectangleFromCenter(p.Point.ToIntPoint(), Furniture.doorWidth / 2));
	    var bedCandidates = new List<PFLine>();
	    for (var j = 0; j < bl.Length; j++)
	    {
		    var angle = bl[j].Angle();
		    var cutters = new List<PFPolygon>();
		    for (var k = 0; k < wl.Count(); k++)
			    if (Math.Abs(bl[k].Angle() - angle).EqualDoubles(Math.PI))
				    cutters.Add(wl[k]);
		    cutters.AddRange(dl);
		    var candidates = bl[j].Difference(cutters);
		    bedCandidates.AddRange(candidates);
	    }

	    return bedCandidates;
    }

    /// <summary>
    /// Compute always passes sides = true. A candidate is placeable only when it overlaps neither
    /// the thickened walls nor any door zone.
    /// </summary>
    private static bool PlaceAble(IntPoint bedPoint, IEnumerable<DoorPoint> entrancePointsOnRoom, Room room, bool sides,
	    bool doubleBed)
    {
	    var overlapsBoundary = CheckIfBedOverlapsBoundary(bedPoint, room, sides, doubleBed);
	    var overlapsDoor = CheckIfBedOverlapsDoors(bedPoint, room, sides, doubleBed, entrancePointsOnRoom);
	    return !(overlapsBoundary || overlapsDoor);
    }

    private static bool CheckIfBedOverlapsDoors(IntPoint bedPoint, Room room, bool sides, bool doubleBed,
	    IEnumerable<DoorPoint> entrancePoints)
    {
	    var overlapsDoor = false;

	    foreach (var p in entrancePoints)
	    {
		    // Door zone: a rectangle 850 deep and one door width wide, starting 10 units behind
		    // the boundary. One corner is pushed 200 units outward, and Mirrored decides which
		    // corner.
		    var side =
			    room.Boundary.PerpRectangleFromCenterline(p.Point.ToIntPoint(), -10, 850,
				    Furniture.doorWidths[Door] / 2);
		    if (!p.Mirrored)
		    {
			    var doorPerp =
				    Geo.ScaleVectorToAbsoluteLength(Geo.VectorTwoPoint(side.Points[1], side.Points[3]), 200);
			    side.Points[1] = Geo.TranslatePoint(side.Points[1], doorPerp);
		    }
		    else
		    {
			    var doorPerp =
				    Geo.ScaleVectorToAbsoluteLength(Geo.VectorTwoPoint(side.Points[2], side.Points[0]), 200);
			    side.Points[2] = Geo.TranslatePoint(side.Points[2], doorPerp);
		    }

		    PFPolygon bedOnWall;
		    // A single bed uses its full footprint. A double bed's main rectangle is 800 narrower
		    // overall, and with sides a separate 400-deep strip of full bed width at the head is
		    // also tested. For example, a width of 2000 gives half-widths of 600 and 1000.
		    if (!doubleBed)
		    {
			    bedOnWall = room.Boundary.PerpRectangleFromCenterline(bedPoint, -10,
				    (int)DrawingPlan.FurnitureLibrary.GetFurnitureDepth(BedSingle),
				    (int)DrawingPlan.FurnitureLibrary.GetFurnitureWidth(BedSingle) / 2);
		    }
		    else
		    {
			    bedOnWall = room.Boundary.PerpRectangleFromCenterline(bedPoint, -10,
				    (int)DrawingPlan.FurnitureLibrary.GetFurnitureDepth(Bed),
				    (DrawingPlan.FurnitureLibrary.GetFurnitureWidth(Bed) - 800) / 2);
			    if (sides)
			    {
				    var sideOfBedPf =
					    room.Boundary.PerpRectangleFromCenterline(bedPoint, -10, 400,
						    DrawingPlan.FurnitureLibrary.GetFurnitureWidth(Bed) / 2);
				    if (sideOfBedPf.Intersects(side))
					    overlapsDoor = true;
			    }
		    }

		    // Every entrance is tested with no early exit, so any single intersection marks the
		    // candidate as overlapping.
		    if (bedOnWall.Intersects(side)) overlapsDoor = true;
	    }

	    return overlapsDoor;
    }

    private static bool CheckIfBedOverlapsBoundary(IntPoint bedPoint, Room room, bool sides, bool doubleBed)
    {
	    // The footprint width comes from Bed when sides is true and from BedWithoutSides
	    // otherwise. A single bed replaces either choice with the BedSingle footprint.
	    var bed = sides
		    ? room.Boundary.PerpRectangleFromCenterline(bedPoint, -10,
			    (int)DrawingPlan.FurnitureLibrary.GetFurnitureDepth(Bed),
			    DrawingPlan.FurnitureLibrary.GetFurnitureWidth(Bed) / 2)
		    : room.Boundary.PerpRectangleFromCenterline(bedPoint, -10,
			    (int)DrawingPlan.FurnitureLibrary.GetFurnitureDepth(Bed),
			    DrawingPlan.FurnitureLibrary.GetFurnitureWidth(BedWithoutSides) / 2);
	    if (!doubleBed)
		    bed = room.Boundary.PerpRectangleFromCenterline(bedPoint, -10,
			    (int)DrawingPlan.FurnitureLibrary.GetFurnitureDepth(BedSingle),
			    (int)DrawingPlan.FurnitureLibrary.GetFurnitureWidth(BedSingle) / 2);
	    var ls = room.Boundary.ExplodeToLines();
	    // Edges touching the bed point, which is the wall the bed stands on, are skipped. Every
	    // other edge is thickened by the exterior or interior wall width, and the first
	    // intersection returns true.
	    foreach (var l in ls)
		    if (!l.Touches(bedPoint))
		    {
			    var thickened = room.Boundary.Touches(l.Centroid())
				    ? l.Thicken(CustomSettingsPresenter.CustomSettings.SelectedWallWidthExterior)
				    : l.Thicken(CustomSettingsPresenter.CustomSettings.SelectedWallWidthInterior);
			    if (thickened.Intersects(bed))
				    return true;
		    }

	    return false;
    }

    private static IEnumerable<FurnitureSet> MakeFurnitureSets(Room room, IEnumerable<DoorPoint> entrancePointsOnRoom, IntPoint bedPoint, Furnishing.FurnitureType bedType)
    {
	    var pointRotation = room.Boundary.FindRotationPerpVector(bedPoint);

	    var bed = new FurniturePoint(new PFPoint(bedPoint), bedType, false, pointRotation);

	    // This flag is passed to FindClosets as its doubleBed argument and selects the bed cutter
	    // depth there: 3290 versus 2290.
	    var longBed = bedType == Bed || bedType == BedWithoutSides;

	    var closets = FindClosets(room, bed, entrancePointsOnRoom, longBed);
	    // With no closet line the bed still yields one bed-only set; otherwise each closet line
	    // yields its own set sharing the same bed.
	    if (closets.Count == 0)
		    yield return new FurnitureSet(new List<FurniturePoint> { bed }, new List<FurnitureLine>(),
			    new List<Furnishing.Entities.FurnitureCorner>());
	    else
		    foreach (var closet in closets)
			    yield return new FurnitureSet(new List<FurniturePoint> { bed }, new List<FurnitureLine> { closet },
				    new List<Furnishing.Entities.FurnitureCorner>());
    }

    /// <summary>
    /// The pipeline builds cutters, cuts the boundary edges into options, filters and sorts them,
    /// caps their lengths in place, and then wraps them as Closet lines.
    /// </summary>
    private static List<FurnitureLine> FindClosets(Room room, FurniturePoint bed, IEnumerable<DoorPoint> entrancesOnRoom, bool doubleBed)
    {
	    var bedCutter = FindNonHallwayCutters(room, bed, entrancesOnRoom, doubleBed);
	    var hallwayCutters = FindHallwayCutters(room).ToList();

	    var closetOptions = FindClosetOptions(room, bedCutter, hallwayCutters);
	    var bestOptions = PickBestOption(room, closetOptions);
	    CapClosetLengths(room, bestOptions);

	    var closets = new List<FurnitureLine>();
	    foreach (var bestOption in bestOptions)
		    closets.Add(new FurnitureLine(
			    new PFPolyline(new List<IntPoint>(bestOption.Points)),
			    Furnishing.FurnitureType.Closet));
	    return closets;
    }

    private static void CapClosetLengths(Room room, List<PFLine> bestOptions)
    {
	    foreach (var bestOption in bestOptions)
		    if (bestOption.Length() > Furnish.maxClosetLength)
		    {
			    var dir = Geo.CPDistancePolylines(room.Facade, bestOption.Start()) >
			              Geo.CPDistancePolylines(room.Facade, bestOption.End())
				    ? 1
				    : 0;
			    bestOption.ExtendOneSide(Furnish.maxClosetLength - (long)bestOption.Length(), dir);
		    }
    }

    private static List<PFLine> PickBestOption(Room room, List<PFLine> options)
    {
	    // Rooms larger than minAreaRoomLargeCloset require the longer minimum. If no line meets
	    // it, lines meeting the small-room minimum are used instead.
	    var areaCutoff = room.Boundary.Area() > Furnish.minAreaRoomLargeCloset ? Furnish.minClosetLengthLargeRoom : Furnish.minClosetLengthSmallRoom;
	    var longLines = Geo.KeepLongLines(options, areaCutoff);
	    if (!longLines.Any() && areaCutoff == Furnish.minClosetLengthLargeRoom)
		    longLines = longLines.Concat(Geo.KeepLongLines(options, Furnish.minClosetLengthSmallRoom));
	    var pickedLines = new List<PFLine>();
	    foreach (var line in longLines)
	    {
		    var minDist = double.MaxValue;
		    foreach (var f in room.Facade)
		    {
			    // minDist is the smallest, over the facade polylines, of the farther endpoint's
			    // distance. It is 0 only when some facade touches both ends, and such lines are
			    // dropped.
			    var m = Math.Max(f.Distance(line.Start()), f.Distance(line.End()));
			    minDist = Math.Min(minDist, m);
		    }

		    if (minDist > 0)
			    pickedLines.Add(line);
	    }

	    if (pickedLines.Count == 0) return new List<PFLine>();
	    var ll = new double[pickedLines.Count];
	    var i = 0;
	    foreach (var ln in pickedLines)
	    {
		    // The sort key is the distance from the nearer endpoint to the facade.
		    var fd = Geo.CPDistancePolylines(room.Facade, ln.Start());
		    var sd = Geo.CPDistancePolylines(room.Facade, ln.End());
		    var drop = Math.Min(fd, sd);
		    ll[i] = drop;
		    i++;
	    }

	    return Common.SortListByOtherList(pickedLines, ll, true);
    }

    private static List<PFLine> FindClosetOptions(Room room, List<Tuple<PFPolygon, IntPoint>> nonHallwayCutters, List<PFPolygon> hallwayCutters)
    {
	    var explodedBoundary = room.Boundary.ExplodeToLines();
	    var closetLines = new List<PFLine>();
	    for (var k = 0; k < explodedBoundary.Length; k++)
	    {
		    var cutters = new List<PFPolygon>();
		    // A bed or door cutter is applied to edge k unless its segment vector points the same
		    // way as the edge with a different length.
		    foreach (var nonHallwayCutter in nonHallwayCutters)
			    if (!Geo.Angle(new IntPoint(), nonHallwayCutter.Item2, explodedBoundary[k].ToVector()).EqualDoubles(0) || 
			        Geo.VectorLength(nonHallwayCutter.Item2).EqualDoubles(Geo.VectorLength(explodedBoundary[k].ToVector())))
				    cutters.Add(nonHallwayCutter.Item1);

		    // Hallway cutters are used only in rooms with more than 4 boundary points. Cutter p
		    // applies to edge k when p is not k or an adjacent index, edge p runs opposite to edge
		    // k, and edge k is longer than 500.
		    if (room.Boundary.Points.Length > 4)
		    {
			    var candidate = explodedBoundary[k].ToVector();
			    for (var p = 0; p < hallwayCutters.Count; p++)
				    if (p < k - 1 || p > k + 1)
					    if (explodedBoundary[p].ToVector().AngleTo(candidate).EqualDoubles(Math.PI) &&
					        explodedBoundary[k].Length() > 500)
						    cutters.Add(hallwayCutters[p]);
		    }

		    var closetCandidates = explodedBoundary[k].Difference(cutters);
		    closetLines.AddRange(closetCandidates);
	    }

	    return closetLines;
    }

    /// <summary>
    /// For each edge longer than 200, builds a 1530-deep rectangle that reaches 800 past each end.
    /// A 1000-long edge gives a half-width of 1300.
    /// </summary>
    private static IEnumerable<PFPolygon> FindHallwayCutters(Room room)
    {
	    var hallwayCutterCandidates = Geo.KeepLongLines(room.Boundary.ExplodeToLines(), 200);
	    foreach (var c in hallwayCutterCandidates)
		    yield return room.Boundary.PerpRectangleFromCenterline(c.Centroid(), 0, 1530, c.Length() / 2 + 800);
    }

    private static List<Tuple<PFPolygon, IntPoint>> FindNonHallwayCutters(Room room, FurniturePoint bed, IEnumerable<DoorPoint> entrancesOnRoom, bool doubleBed)
    {
	    var nonHallwayCutters = new List<Tuple<PFPolygon, IntPoint>>();
	    // The bed cutter is 3290 deep for long beds and 2290 otherwise, 100 offset and 2020
	    // half-width. Each door adds a 1200-deep, 1050 half-width cutter. Both kinds carry their
	    // segment vector for the direction test in FindClosetOptions.
	    var depth = doubleBed ? 1990 + 1300 : 990 + 1300;
	    var bedSegment = room.Boundary.ClosestSegment(bed.Point.ToIntPoint()).ToVector();
	    nonHallwayCutters.Add(
		    Tuple.Create(room.Boundary.PerpRectangleFromCenterline(bed.Point.ToIntPoint(), 100, depth, 2020),
			    bedSegment));

	    foreach (var entranceOnRoom in entrancesOnRoom)
	    {
		    var doorSegment = room.Boundary.ClosestSegment(entranceOnRoom.Point.ToIntPoint()).ToVector();
		    nonHallwayCutters.Add(Tuple.Create(
			    room.Boundary.PerpRectangleFromCenterline(entranceOnRoom.Point.ToIntPoint(), 100, 1200, 1050),
			    doorSegment));
	    }

	    return nonHallwayCutters;
    }
}
