/*
 * Static helpers for integer-coordinate geometry built on ClipperLib IntPoint: vector arithmetic,
 * rounding scales and rotations, nearest-point and nearest-line searches, and conversions between
 * lines, polylines and polygons. Polygon union goes through a Clipper instance after each input is
 * made counterclockwise. Line networks are split at mutual intersections, chained end to end,
 * pruned of dangling branches, or handed to HalfEdge to build faces. Axis-aligned line union and
 * intersection group collinear lines by equation, run a MultiDomain operation on their 1D domains
 * and map the results back to lines. Point equality throughout is exact coordinate equality, while
 * tolerance only filters out short lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Utils;

namespace Geometry
{
    public static class Geo
    {
        /// <summary>
        /// Used as the minimum length a line must exceed to survive the filters in
        /// RandomlyJoinLines and AxisAlignedOperation.
        /// </summary>
        public const double tolerance = 0.00001;
        public const double scaleFactor = 1000;
        /// <summary>
        /// Derived as 1000 × 1000 = 1,000,000.
        /// </summary>
        public const double scaleFactorSquared = scaleFactor * scaleFactor;

        public static IntPoint origin = new IntPoint(0, 0);
        /// <summary>
        /// The zero-rotation direction: RotationToVector rotates this vector.
        /// </summary>
        public static IntPoint unitY = new IntPoint(0, 1);

        /// <summary>
        /// Matching uses SamePoint, so coordinates must be exactly equal. An empty collection gives
        /// false.
        /// </summary>
        public static bool PointInCollection(this IEnumerable<IntPoint> pts, IntPoint point)
        {

            foreach (var pt in pts)
            {
                if (SamePoint(pt, point)) return true;
            }

            return false;
        }
        // Jaccard Index
        public static double JI(PFPolygon boundaryA, PFPolygon boundaryB)
        {
            // Intersection area divided by union area: 0 for disjoint polygons and 1 for identical
            // ones. If both areas are zero, the double division yields NaN.
            var intersection = boundaryA.ClipIntersection(boundaryB).Sum(item => item.Area());
            var union = Geo.Union(new List<PFPolygon>() { boundaryA, boundaryB }).Sum(item => item.Area());
            return intersection / union;
        }

        /// <summary>
        /// Tests each unordered pair once and stops at the first overlap. Fewer than two boxes
        /// gives false.
        /// </summary>
        public static bool BBIntersection(IReadOnlyList<PFBoundingBox> bbs)
        {
            for (var i = 0; i < bbs.Count; i++)
            {
                for (var j = i + 1; j < bbs.Count; j++)
                {
                    if (bbs[i].Overlaps(bbs[j])) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lazily yields, in ascending order, every index whose point equals this one exactly.
        /// </summary>
        public static IEnumerable<int> MatchingPointIndexes(this IntPoint intPoint, IReadOnlyList<IntPoint> points)
        {
            for (var index = 0; index < points.Count; index++)
            {
                if (Geo.SamePoint(intPoint, points[index]))
                {
                    yield return index;
                }
            }
        }

        public static List<PFLine> SplitLinesWithPoints(IEnumerable<PFLine> lines, IEnumerable<IntPoint> points)
        {
            var splitLines = new List<PFLine>();
            foreach (var line in lines)
            {
                splitLines.AddRange(line.SplitWithPoints(points));
            }

            return splitLines;
        }

        /// <summary>
        /// A line is dropped when any later line matches it by SameReversed, so in a matching group
        /// only the last occurrence is yielded. For example, [A, B, A'] with A' matching A yields
        /// B, A'.
        /// </summary>
        public static IEnumerable<PFLine> RemoveDuplicates(this IReadOnlyList<PFLine> lines)
        {
            for (var i = 0; i < lines.Count; i++)
            {
                var add = true;
                for (var j = i + 1; j < lines.Count; j++)
                {
                    if (lines[i].SameReversed(lines[j]))
                    {
                        add = false;
                        break;
                    }
                }

                if (add)
                {
                    yield return lines[i];
                }
            }
        }

        /// <summary>
        /// Projects the point onto every line with CPPoint and returns the projection with the
        /// smallest Distance.
        /// </summary>
        public static IntPoint CPLines(IEnumerable<PFLine> lines, IntPoint point)
        {
            return lines.Select(l => l.CPPoint(point)).OrderBy(p => p.Distance(point)).FirstOrDefault();
        }

        /// <summary>
        /// Each line is split by all lines at other indexes. An identical copy at a different index
        /// still counts as a splitter.
        /// </summary>
        public static List<PFLine> SplitLinesWithEachOther(this IReadOnlyList<PFLine> lines)
        {
            var splitLines = new List<PFLine>();
            for (var i = 0; i < lines.Count; i++)
            {
                var except = lines.Where((l, index) => index != i);
                splitLines.AddRange(lines[i].SplitWithLines(except));
            }

            return splitLines;
        }

        /// <summary>
        /// Relies on ClosestPointIndex, which returns 0 for an empty list, so indexing an empty
        /// list fails.
        /// </summary>
        public static IntPoint ClosestPoint(this IntPoint point, IList<IntPoint> points)
        {
            return points[ClosestPointIndex(point, points)];
        }

        /// <summary>
        /// The strict comparison keeps the first of equally close points.
        /// </summary>
        public static int ClosestPointIndex(this IntPoint point, IList<IntPoint> points)
        {
            var minIndex = 0;
            var minDist = Double.MaxValue;
            for (var i = 0; i < points.Count; i++)
            {
                var dist = Distance(point, points[i]);
                if (dist < minDist)
                {
                    minDist = dist;
                    minIndex = i;
                }
            }

            return minIndex;
        }

        /// <summary>
        /// OrderBy is stable, so ties return the earliest line. An empty collection gives null.
        /// </summary>
        public static PFLine ClosestLine(IntPoint point, ICollection<PFLine> lines)
        {
            return lines.OrderBy(l => l.Distance(point)).FirstOrDefault();
        }

        /// <summary>
        /// Chains lines into polylines greedily. Null lines and lines no longer than tolerance are
        /// dropped. The first remaining line seeds a chain, and the first line that exactly touches
        /// either end of the chain adds its far endpoint there, until nothing touches. Example:
        /// (0,0)-(1,0), then (2,0)-(1,0) appends (2,0), then (0,5)-(0,0) prepends (0,5).
        /// </summary>
        public static List<PFPolyline> RandomlyJoinLines(this List<PFLine> lines)
        {
            var polylines = new List<PFPolyline>();
            var l = lines.Where(line => line != null && line.Length() > Geo.tolerance).ToList();
            while (l.Any())
            {
                var polylinePoints = l[0].Points.ToList();
                l.RemoveAt(0);
                while (true)
                {
                    var i = l.FindIndex(line =>
                        SamePoint(polylinePoints.First(), line.Start()) ||
                        SamePoint(polylinePoints.First(), line.End()) ||
                        SamePoint(polylinePoints.Last(), line.Start()) ||
                        SamePoint(polylinePoints.Last(), line.End()));
                    if (i < 0)
                    {
                        break;
                    }

                    var line = l[i];
                    l.RemoveAt(i);
                    // Checks run front-start, front-end, back-start, back-end. A line that closes
                    // a loop therefore meets a front test first and is prepended, so the shared
                    // point appears at both ends.
                    if (SamePoint(polylinePoints.First(), line.Start()))
                    {
                        polylinePoints.Insert(0, line.End());
                    }
                    else if (SamePoint(polylinePoints.First(), line.End()))
                    {
                        polylinePoints.Insert(0, line.Start());
                    }
                    else if (SamePoint(polylinePoints.Last(), line.Start()))
                    {
                        polylinePoints.Add(line.End());
                    }
                    else
                    {
                        polylinePoints.Add(line.Start());
                    }
                }

                polylines.Add(new PFPolyline(polylinePoints));
            }

            return polylines;
        }


        public static PFPolygon RectangleTwoPoint(IntPoint pointA, IntPoint pointC)
        {
            var bb = new PFBoundingBox(pointA, pointC);
            return bb.ToPolygon();
        }

        public static IntPoint TranslatePoint(this IntPoint point, IntPoint vector)
        {
            return new IntPoint(point.X + vector.X, point.Y + vector.Y);
        }

        /// <summary>
        /// Moves the point along the vector by the given length. A zero vector leaves the point
        /// unchanged, because ScaleVectorToAbsoluteLength returns it as is.
        /// </summary>
        public static IntPoint TranslatePoint(this IntPoint point, IntPoint vector, double length)
        {
            var vectorScaled = ScaleVectorToAbsoluteLength(vector, length);
            return TranslatePoint(point, vectorScaled);
        }

        public static IntPoint VectorTwoPoint(this IntPoint pointA, IntPoint pointB)
        {
            return new IntPoint(pointB.X - pointA.X, pointB.Y - pointA.Y);
        }

        public static double CPDistanceLines(IEnumerable<PFLine> lines, IntPoint point)
        {
            return lines.MinIfAny(line => line.Distance(point));
        }

        /// <summary>
        /// Lazy, ascending by distance, and stable for ties.
        /// </summary>
        internal static IEnumerable<IntPoint> SortByDistance(List<IntPoint> points, IntPoint intPoint)
        {
            return points.OrderBy(p => Distance(p, intPoint));
        }

        public static IntPoint ScaleVector(IntPoint vector, double scaleFactor)
        {
            // !!! Although this is returned as IntPoint (vector scaling), it is still a point, meaning it will be snapped at the tolerance we are working in

            return new IntPoint(ScaleScalar(vector.X, scaleFactor), ScaleScalar(vector.Y, scaleFactor));
        }


        /// <summary>
        /// Math.Round defaults to banker's rounding, so 5 × 0.5 = 2.5 becomes 2, while 7 × 0.5 =
        /// 3.5 becomes 4.
        /// </summary>
        static long ScaleScalar(long scalar, double scaleFactor)
        {
            return (long)Math.Round(scalar * scaleFactor, 0);
        }

        public static IntPoint ScaleVectorToAbsoluteLength(this IntPoint vector, double absLength)
        {


            // !!! Although this is returned as IntPoint, it is still a point, meaning it will be snapped at the tolerance we are working in
            var oldLength = VectorLength(vector);
            // Returning early avoids dividing by a zero length.
            if (oldLength.EqualDoubles(0)) return vector;
            var scaleFactor = absLength / oldLength;

            // Example: (3,4) has length 5. Asking for 10 gives factor 2 and (6,8). A negative
            // length reverses the direction.
            return ScaleVector(vector, scaleFactor);
        }


        public static double VectorLength(IntPoint vector)
        {
            return Geo.Distance(Geo.origin, vector);
        }

        public static IEnumerable<PFLine> KeepLongLines(this IEnumerable<PFLine> lines, int minLength)
        {
            foreach (var line in lines)
            {
                // The bound is inclusive: a line exactly minLength long is kept.
                if (line.Length() >= minLength) yield return line;
            }
        }

        public static List<List<IntPoint>> PolygonsToIntPoints(this IEnumerable<PFPolygon> polygons)
        {
            return polygons.Select(polygon => polygon.Points.ToList()).ToList();
        }

        public static IEnumerable<PFPolygon> IntPointListsToPolygons(this IList<List<IntPoint>> points)
        {
            // Lazy: each PFPolygon is built when the result is enumerated.
            return points.Select(pointList => new PFPolygon(pointList));
        }

        // Takes a collection of polygons and returns a new collection of polygons which are the union of all
        public static IEnumerable<PFPolygon> Union(this IEnumerable<PFPolygon> polygons)
        {
            // A single polygon is returned as given, without Clipper or CCW normalization. An
            // empty input reaches Clipper with no paths.
            if (polygons.Count() == 1)
            {
                return polygons;
            }
            var polys = polygons.ToList();
            // With NonZero fill, overlapping polygons of opposite orientation would give winding
            // +1 and -1, cancel to zero and vanish from the union. Making all of them CCW keeps
            // the windings additive.
            polys.ForEach(p => p.MakeCCW());
            var c = new Clipper();
            var pts = PolygonsToIntPoints(polys);
            c.AddPolygons(pts, PolyType.ptSubject);
            var result = new List<List<IntPoint>>();
            c.Execute(
                ClipType.ctUnion,
                result,
                PolyFillType.pftNonZero,
                PolyFillType.pftNonZero);
            return IntPointListsToPolygons(result);
        }

        /// <summary>
        /// Scales the offset from the anchor separately on each axis and rounds it. Example: point
        /// (10,20), anchor (2,2), factors 1.5 and 0.5: offset (8,18) becomes (12,9), giving
        /// (14,11).
        /// </summary>
        public static IntPoint ScalePoint(IntPoint point, IntPoint anchor, double scaleFactorX, double scaleFactorY)
        {
            var diffX = point.X - anchor.X;
            var diffY = point.Y - anchor.Y;

            var scaledX = ScaleScalar(diffX, scaleFactorX);
            var scaledY = ScaleScalar(diffY, scaleFactorY);

            var newX = anchor.X + scaledX;
            var newY = anchor.Y + scaledY;

            return (new IntPoint(newX, newY));
        }

        public static IntPoint SnapToGrid(this IntPoint point, long snappingDistance)
        {
            var newX = Common.NearestValue(point.X, snappingDistance);
            var newY = Common.NearestValue(point.Y, snappingDistance);

            return new IntPoint(newX, newY);
        }

        public static IntPoint ScalePoint(
            IntPoint point,
            IntPoint anchor,
            double scaleFactorX,
            double scaleFactorY,
            long snappingDistance)
        {
            // Snapping after scaling puts the final position on the grid. Snapping first would be
            // undone by the scaled, rounded offset.
            var newPoint = ScalePoint(point, anchor, scaleFactorX, scaleFactorY);
            return SnapToGrid(newPoint, snappingDistance);
        }

        /// <summary>
        /// Applies the counterclockwise rotation matrix to the offset from the anchor, adds the
        /// anchor back, and converts each coordinate with Common.ToRoundedLong. Rotating (1,0)
        /// about the origin by π/2 gives raw values (≈6e-17, 1).
        /// </summary>
        public static IntPoint RotatePoint(IntPoint anchor, IntPoint toRotate, double angleInRadians)
        {
            var newX = Common.ToRoundedLong(Math.Cos(angleInRadians) * (toRotate.X - anchor.X) -
                                            Math.Sin(angleInRadians) * (toRotate.Y - anchor.Y) + anchor.X);
            var newY = Common.ToRoundedLong(Math.Sin(angleInRadians) * (toRotate.X - anchor.X) +
                                            Math.Cos(angleInRadians) * (toRotate.Y - anchor.Y) + anchor.Y);
            return new IntPoint(newX, newY);
        }

        public static PFPolygon RectangleFromCenter(IntPoint point, int halfWidth)
        {
            // Example: center (10,10) and halfWidth 5 give corners (5,5) and (15,15), a square of
            // side 10.
            return Geo.RectangleTwoPoint(new IntPoint(point.X - halfWidth, point.Y - halfWidth),
                new IntPoint(point.X + halfWidth, point.Y + halfWidth));
        }

        // Turn polylines into lines, like Grasshopper explode operator
        public static List<PFLine> PolylinesToLines(this IEnumerable<PFPolyline> polylines)
        {
            var lines = new List<PFLine>();
            foreach (var pl in polylines)
            {
                lines.AddRange(pl.ExplodeToLines());
            }

            return lines;
        }

        /// <summary>
        /// The order of tests settles diagonals: (-1,1) gives 0, (-1,-1) gives 1, and the zero
        /// vector gives 3. These codes match RotationToVector: 0 is up (0,1), 1 is (-1,0), 2 is
        /// (0,-1) and 3 is (1,0).
        /// </summary>
        public static int VectorToOrthogonalRotationInt(IntPoint vector)
        {
            if (vector.Y > 0) return 0;
            if (vector.X < 0) return 1;
            if (vector.Y < 0) return 2;
            return 3;
        }

        // Returns rotation in radians, in steps of 90 degrees
        public static double OrthogonalIntRotationToRotation(int rotation)
        {
            return (rotation * Math.PI) / 2;
        }

        public static IntPoint RotationToVector(double rotation)
        {
            // Negative angles are wrapped into [0, 2π), so -π/2 yields the same vector as 3π/2.
            rotation %= (2 * Math.PI);
            if (rotation < 0) rotation += 2 * Math.PI;
            // unitY has length one, so the raw rotated coordinates lie in [-1,1] before
            // Common.ToRoundedLong converts them.
            return RotatePoint(Geo.origin, Geo.unitY, rotation);
        }

        /// <summary>
        /// Exact comparison: tolerance plays no part.
        /// </summary>
        public static bool SamePoint(IntPoint p1, IntPoint p2)
        {
            return p1.X == p2.X && p1.Y == p2.Y;
        }

        public static double Angle(this IntPoint p1, IntPoint p2, IntPoint p3)
        {
            return GenericUtils.Angle(p1.X, p1.Y, p2.X, p2.Y, p3.X, p3.Y);
        }

        public static double AngleBetween(IntPoint a, IntPoint b)
        {
            return GenericUtils.AngleBetween(a.X, a.Y, b.X, b.Y);
        }

        /// <summary>
        /// Maps (-π, π] to [0, 2π). For example, a=(1,0) and b=(0,-1) give -π/2, which becomes
        /// 3π/2.
        /// </summary>
        public static double AngleBetweenPositive(IntPoint a, IntPoint b)
        {
            var angle = AngleBetween(a, b);
            if (angle < 0) angle += 2 * Math.PI;
            return angle;
        }

        public static double SumLengthMultiPoints(IEnumerable<PFMultiPoint> multis)
        {
            return multis.Sum(p => p.Length());
        }

        public static double CPDistancePolylines(IEnumerable<PFMultiPoint> multis, IntPoint point)
        {
            return multis.MinIfAny(m => m.Distance(point));
        }

        public static double Distance(IntPoint a, IntPoint b)
        {
            return GenericUtils.Distance(a.X, a.Y, b.X, b.Y);
        }

        public static double ClosestPointDistance(IEnumerable<IntPoint> points, IntPoint point)
        {
            // The appended Double.MaxValue is the result for an empty collection, so Min never
            // sees an empty sequence.
            return points.Select(pt => Distance(point, pt)).Concat(new[] { Double.MaxValue }).Min();
        }

        /// <summary>
        /// Lazily yields one thickened polygon per segment of every multipoint, without merging
        /// them.
        /// </summary>
        public static IEnumerable<PFPolygon> ThickenMultiPoints(this IEnumerable<PFMultiPoint> multis, int width)
        {
            foreach (var multi in multis)
            {
                foreach (var line in multi.ExplodeToLines())
                {
                    yield return line.Thicken(width);
                }
            }
        }

        /// <summary>
        /// Same first-minimum scan as ClosestPointIndex, measured against lines. An empty list
        /// returns 0.
        /// </summary>
        public static int ClosestLineIndex(IntPoint point, IReadOnlyList<PFLine> lines)
        {
            var minIndex = 0;
            var minDist = Double.MaxValue;
            for (var i = 0; i < lines.Count; i++)
            {
                var dist = lines[i].Distance(point);
                if (dist < minDist)
                {
                    minDist = dist;
                    minIndex = i;
                }
            }

            return minIndex;
        }

        public static IntPoint NegateVector(this IntPoint vector)
        {
            return new IntPoint(-vector.X, -vector.Y);
        }

        public static IEnumerable<PFPolygon> CreateSquares(IEnumerable<IntPoint> points, int halfWidth)
        {
            foreach (var p in points)
            {
                yield return Geo.RectangleFromCenter(p, halfWidth);
            }
        }

        /// <summary>
        /// Repeatedly excludes lines that have a node shared with no other remaining line. Distinct
        /// stops a line whose two points coincide from counting twice. Item1 holds the lines kept
        /// and Item2 the pruned ones. Example: a triangle with a two-segment spur loses the outer
        /// segment in the first pass and the inner one in the second.
        /// </summary>
        public static Tuple<IEnumerable<PFLine>, IEnumerable<PFLine>> SplitByCellBounding(this IList<PFLine> lines)
        {
            var toExclude = new HashSet<int>();
            var foundDanglingLines = true;
            while (foundDanglingLines)
            {
                var indexesToConsider = Enumerable.Range(0, lines.Count).Except(toExclude);
                var danglingLines = from index in indexesToConsider
                                    from node in lines[index].Points.Distinct()
                                    group index by node into g
                                    where g.Count() == 1
                                    from i in g
                                    select i;
                toExclude.UnionWith(danglingLines);
                // Both queries are deferred, so Any re-runs them against the updated toExclude.
                // The loop therefore ends once a further pass would find no new dangling line.
                foundDanglingLines = danglingLines.Any();
            }

            var prunedLines = Common.SelectByIndexes(lines, toExclude);

            return Tuple.Create(Common.SelectByIndexes(lines, Enumerable.Range(0, lines.Count).Except(toExclude)), prunedLines);
        }

        public static bool ContainsDonuts(IList<PFPolygon> polygons)
        {
            // Two polygons can never cross each other, but an inner polygon can be contained in another one, which is wrong
            // This function tells if any region overlaps with another one
            for (var i = 0; i < polygons.Count; i++)
            {
                // Checks every ordered pair, because containment is not symmetric.
                for (var j = 0; j < polygons.Count; j++)
                {
                    if (i != j && polygons[j].Contains(polygons[i])) return true;
                }
            }

            return false;
        }

        public static IEnumerable<PFLine> AxisAlignedOperation(IEnumerable<PFLine> lines, Func<IEnumerable<Domain>, IEnumerable<Domain>> operation)
        {
            // The lines are converted to equations, and only the ones with same equations are considered in the same collection
            // They are then converted to domains (it basically is just telling if the line is vertical or horizontal and translating it to a number)
            // The operation is then performed (should support union, difference (line a - line b) and intersection) and return a collection of domains of equal equations
            // These domains are then converted back to to lines
            var lineGroups = (lines ?? Enumerable.Empty<PFLine>()).Where(line => line != null && line.Length() > Geo.tolerance).ToList().GroupBy(l => l.Equation(), new Utils.Comparers.ToleranceEqualityComparer());

            foreach (var group in lineGroups)
            {
                var geometries = group.Select(item => item.ToAxisAlignedDomain());
                var resultDomains = operation(geometries);
                foreach (var uniqueDomain in resultDomains)
                {
                    // Every domain in a group lies on the same equation, so the group's first line
                    // serves to map it back. Results are yielded lazily, and the operation runs
                    // only as the output is enumerated.
                    var uniqueLine = group.First().DomainToAxisAlignedLineOnCurrentLine(uniqueDomain);
                    if (uniqueLine.Length() > Geo.tolerance) yield return uniqueLine;
                }
            }
        }

        public static IEnumerable<PFLine> AxisAlignedLineUnion(this IEnumerable<PFLine> lines)
        {
            return AxisAlignedOperation(lines, MultiDomain.UnionDomains);
        }
        public static Tuple<IntPoint, IntPoint, bool> AxisAlignedLineIntersection(PFLine lineA, PFLine lineB)
        {
            return AxisAlignedLineIntersection(new PFLine[] { lineA, lineB });
        }

        public static Tuple<IntPoint, IntPoint, bool> AxisAlignedLineIntersection(IEnumerable<PFLine> lines)
        {
            // FirstOrDefault stops the lazy enumeration early, so later equation groups are never
            // processed. Only the first overlap found is reported.
            var firstOverlap = AxisAlignedOperation(lines, MultiDomain.IntersectDomains).FirstOrDefault();
            if (firstOverlap != null)
            {
                return Tuple.Create(firstOverlap.Points[0], firstOverlap.Points[1], true);
            }
            else
            {
                // When nothing overlaps, the flag is false and both points are new IntPoint()
                // values.
                return Tuple.Create(new IntPoint(), new IntPoint(), false);
            }
        }

        public static PFPolygon IntegrateNonRoomWalls(List<PFLine> nonCellBoundingLines, PFPolygon polygon)
        {
            // With no extra lines, the polygon is returned unchanged.
            if (nonCellBoundingLines.None()) return polygon;

            var allLines = new List<PFLine>();
            allLines.AddRange(nonCellBoundingLines);
            allLines.AddRange(polygon.ExplodeToLines());
            // All lines, including the polygon's own edges, are split at their mutual
            // intersections before the half-edge structure is built.
            var halfEdge = new HalfEdge(Geo.SplitLinesWithEachOther(allLines));
            // Takes the last constructed polygon, so the choice depends on the order of
            // ConstructInternalPolygons. An empty result makes Last throw
            // InvalidOperationException.
            return halfEdge.ConstructInternalPolygons().Last();
        }

        public static IEnumerable<PFPolygon> LinesToInternalPolygons(this IEnumerable<PFLine> lines)
        {
            // Unlike IntegrateNonRoomWalls, the lines reach HalfEdge without
            // SplitLinesWithEachOther.
            var halfEdge = new HalfEdge(lines);
            return halfEdge.ConstructInternalPolygons();
        }

        public static double Rotate90Wrap(double angle)
        {
            // Example: 3π/2 becomes 2π % 2π = 0. C#'s % keeps the sign, so -π becomes -π/2 rather
            // than 3π/2.
            return (angle + Math.PI / 2) % (2 * Math.PI);
        }
    }
}
