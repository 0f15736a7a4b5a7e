/*
 * Treats an integer-coordinate point list as a closed ring and layers polygon queries and edits on
 * it: edge tests, corner classification, containment, area, splitting and clipping. Most queries
 * start from ExplodeToLines, which builds one PFLine from each vertex to Points.Next, so the edge
 * count equals the vertex count and the closing edge is always included. Clipping, area and
 * offsetting pass the Points array to ClipperLib and wrap the returned rings in new PFPolygon
 * objects. RemoveDuplicatePoints, Simplify, SnapToGrid, MakeCCW and MirrorYZ replace or reorder
 * Points in place, while DeepCopy, Divide and the clip methods return new polygons.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Geometry.Float;
using Utils;


namespace Geometry
{
    /// <summary>
    /// Closed counterpart of PFPolyline: ExplodeToLines, Length and Simplify here all include the
    /// edge from the last vertex back to the first.
    /// </summary>
    public class PFPolygon : PFPoly
    {
        public PFPolygon(IEnumerable<ClipperLib.IntPoint> points) : base(points)
        {
        }

        /// <summary>
        /// Return the closest distance from the points in the first set and the points on the second set.
        /// </summary>
        public double CP(IEnumerable<ClipperLib.IntPoint> points)
        {
            // Appending double.MaxValue keeps Min from throwing on an empty sequence, so an empty
            // input returns double.MaxValue rather than an exception.
            return points.Select(Distance).Concat(new[] { double.MaxValue }).Min();
        }

        public void RemoveDuplicatePoints()
        {
            // Polygons with fewer than three vertices are returned unchanged, even if they hold
            // repeats.
            if (Points.Length < 3)
                return;

            // Keeps the first occurrence of each point in original order, whether or not the
            // repeats are adjacent; each point is checked against every kept point, so the cost
            // grows quadratically.
            var newPointsList = new List<ClipperLib.IntPoint>();
            foreach (var p in Points)
            {
                if (!Geo.PointInCollection(newPointsList, p))
                    newPointsList.Add(p);
            }
            Points = newPointsList.ToArray();
        }

        public bool Same(PFPolygon other)
        {
            // assumption: same orientation, not necessarily same start vertex

            if (other == null || Points.Length != other.Points.Length)
                return false;

            // Two empty polygons compare equal; the length check above has already rejected a null
            // or differently sized polygon.
            if (Points.Length == 0)
                return true;

            // Tries every start vertex in other, giving up to n×n point comparisons; the first
            // matching offset ends the search.
            for (var i = 0; i < other.Points.Length; i++)
            {
                if (SameWithOffset(other, i))
                    return true;
            }
            return false;
        }

        private bool SameWithOffset(PFPolygon other, int offset)
        {
            var n = other.Points.Length;
            for (var i = 0; i < Points.Length; i++)
            {
                // The modulo wraps the index, e.g. with n = 4 and offset = 3, i = 1 is compared
                // with other's vertex 0.
                var j = ((i + offset) % n);
                if (!Geo.SamePoint(Points[i], other.Points[j]))
                    return false;
            }
            return true;
        }

        public bool IsRectangle()
        {
            // Needs exactly four vertices and no edge of length up to Geo.tolerance, which rules
            // out collapsed corners before the vector tests.
            if (Points.Length != 4)
                return false;

            var pfLines = ExplodeToLines();

            if (pfLines.Any(segment => segment.Length() <= Geo.tolerance))
                return false;

            // Adjacent edge vectors must have an exact zero dot product, and opposite edges must
            // be exactly antiparallel, with no tolerance on the integer coordinates; e.g. edges
            // (10,0), (0,5), (-10,0), (0,-5) give all dots 0 and opposite pairs with cross 0 and
            // dot -100, so the result is true.
            return
                Orthogonal(pfLines[0].ToVector(), pfLines[1].ToVector())
                && Orthogonal(pfLines[1].ToVector(), pfLines[2].ToVector())
                && Orthogonal(pfLines[2].ToVector(), pfLines[3].ToVector())
                && Orthogonal(pfLines[3].ToVector(), pfLines[0].ToVector())

                && OppositeDirection(pfLines[0].ToVector(), pfLines[2].ToVector())
                && OppositeDirection(pfLines[1].ToVector(), pfLines[3].ToVector())
                ;
        }

        private static bool Orthogonal(ClipperLib.IntPoint a, ClipperLib.IntPoint b)
        {
            return Dot(a, b) == 0;
        }

        private static bool OppositeDirection(ClipperLib.IntPoint a, ClipperLib.IntPoint b)
        {
            return Cross(a, b) == 0 && Dot(a, b) < 0;
        }

        private static long Dot(ClipperLib.IntPoint a, ClipperLib.IntPoint b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        /// <summary>
        /// Z component of the 2D cross product; zero means the two vectors are parallel or
        /// antiparallel.
        /// </summary>
        private static long Cross(ClipperLib.IntPoint a, ClipperLib.IntPoint b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        public IEnumerable<ClipperLib.IntPoint> ConvexCorners()
        {
            for (var i = 0; i < Points.Length; i++)
            {
                if (ConvexCorner(i))
                    yield return Points[i];
            }
        }

        /// <summary>
        /// Every index that ConvexCorner rejects is yielded, including corners whose signed angle
        /// comes out exactly zero.
        /// </summary>
        public IEnumerable<int> ConcavePointIndexes()
        {
            for (var i = 0; i < Points.Length; i++)
            {
                if (!ConvexCorner(i))
                    yield return i;
            }
        }

        /// <summary>
        /// Vectors run from the vertex to its next and previous neighbours, and a strictly positive
        /// signed angle from Geo.AngleBetween counts as convex; reversing the vertex order swaps
        /// the two vectors.
        /// </summary>
        public bool ConvexCorner(int indexPoint)
        {
            var a = Geo.VectorTwoPoint(Points[indexPoint], Points.Next(indexPoint));
            var b = Geo.VectorTwoPoint(Points[indexPoint], Points.Prev(indexPoint));

            return Geo.AngleBetween(a, b) > 0;
        }

        public PFPolygon DeepCopy()
        {
            return new PFPolygon(DeepCopyPoints());
        }

        /// <summary>
        /// This method computes the centroid of the polygon weighed by the length of the lines.
        /// </summary>
        public ClipperLib.IntPoint WeightedCentroid()
        {
            var length = Length();
            var x = 0.0;
            var y = 0.0;

            foreach (var line in ExplodeToLines())
            {
                var c = line.Centroid();
                var weight = line.Length() / length;
                x += weight * c.X;
                y += weight * c.Y;
            }

            return new ClipperLib.IntPoint(x.ToRoundedLong(), y.ToRoundedLong());
        }

        public double InternalRayDist(ClipperLib.IntPoint point)
        {
            // The point is first projected onto the boundary, and the edge nearest that projection
            // anchors the ray.
            var projectedPoint = CPPoint(point);
            var anchoringLineIndex = ClosestSegmentIndex(projectedPoint);
            var lineToAnchor = ExplodeToLines()[anchoringLineIndex];

            // The segment from the projection to the anchor edge's end is turned a quarter turn
            // and stretched with Extend so it crosses the polygon, then intersected with the
            // boundary.
            var ray = new PFLine(projectedPoint, lineToAnchor.End());
            ray.Rotate(1, Math.PI / 2);
            ray.Extend(-10, (long)(100000 - ray.Length()));

            var intersections = IntersectsLine(ray);

            if (intersections.Any())
            {
                return Geo.ClosestPointDistance(intersections, point);
            }
            // When the ray hits nothing, the fixed value 10000 is returned in place of a measured
            // distance.
            return 10000;
        }

        public IEnumerable<PFPolyline> AxisAlignedDifferenceLineLevel(IEnumerable<PFMultiPoint> cutters)
        {
            // All cutters' edges are pooled into one lazy query, which is re-enumerated for each
            // boundary edge; every surviving piece of each edge is yielded as its own two-point
            // PFPolyline.
            var lineCutters = cutters.SelectMany(p => p.ExplodeToLines());
            foreach (var line in ExplodeToLines())
            {
                var difference = line.AxisAlignedDifference(lineCutters);
                foreach (var pfLine in difference)
                {
                    yield return new PFPolyline(pfLine.Points);
                }
            }
        }

        public override void MirrorYZ()
        {
            base.MirrorYZ();
            // Reverse so orientation remains CCW
            this.Reverse();
        }

        /// <summary>
        /// Only edge crossings are tested, pair by pair, so a polygon lying wholly inside the other
        /// without any edges meeting gives false.
        /// </summary>
        public bool Intersects(PFPolygon other)
        {
            var myLines = ExplodeToLines();
            var otherLines = other.ExplodeToLines();
            foreach (var myLine in myLines)
            {
                foreach (var otherLine in otherLines)
                {
                    if (myLine.Intersects(otherLine).Item1)
                        return true;
                }
            }
            return false;
        }


        public bool OuterCorner(int index)
        {
            // True only for a vertex whose Geo.Angle equals 3π/2 within EqualDoubles' tolerance,
            // i.e. a 270-degree corner.
            return Geo.Angle(Points[index], Points.Next(index), Points.Prev(index)).EqualDoubles(1.5 * Math.PI);
        }

        public IEnumerable<PFLine> ClipIntersection(PFLine line)
        {
            // The line is cut at the boundary, and each piece is kept only when its midpoint
            // passes Contains.
            var intersections = line.SplitWithPolygon(this);
            foreach (var l in intersections)
            {
                var middle = l.Centroid();
                if (Contains(middle))
                    yield return l;
            }
        }

        public IEnumerable<PFPolygon> ClipIntersection(PFPolygon other)
        {
            var clipper = new ClipperLib.Clipper();
            clipper.AddPolygon(Points.ToList(), ClipperLib.PolyType.ptSubject);
            clipper.AddPolygon(other.Points.ToList(), ClipperLib.PolyType.ptClip);

            var result = new List<List<ClipperLib.IntPoint>>();
            // Clipper's intersection may yield no ring, one ring or several separate rings.
            clipper.Execute(ClipperLib.ClipType.ctIntersection, result);

            return result.IntPointListsToPolygons();
        }

        public List<PFPolygon> Divide(ClipperLib.IntPoint pointA, ClipperLib.IntPoint pointB)
        {
            // If either cut point is more than 0.1 away by Distance, the polygon is returned
            // undivided as a single new PFPolygon over the same points.
            if (Math.Max(Distance(pointA), Distance(pointB)) > 0.1)
                return new List<PFPolygon>() { new PFPolygon(Points) };
            var lines = this.ExplodeToLines();
            var pointAIndex = 0;
            var pointBIndex = 0;
            for (int i = 0; i < lines.Length; i++)
            {

                // A point that matches several edges ends on the last one; the End test sends a
                // point sitting on a vertex to the edge starting there rather than the edge ending
                // there, and a point that matches no edge keeps index 0.
                if (lines[i].Distance(pointA) < 0.1 && !Geo.SamePoint(lines[i].End(), pointA))
                    pointAIndex = i;
                if (lines[i].Distance(pointB) < 0.1 && !Geo.SamePoint(lines[i].End(), pointB))
                    pointBIndex = i;
            }
            var firstIndex = Math.Min(pointAIndex, pointBIndex);
            var lastIndex = Math.Max(pointAIndex, pointBIndex);
            var aIsStart = pointAIndex < pointBIndex;
            var pointsPoly1 = new List<ClipperLib.IntPoint>();
            var pointsPoly2 = new List<ClipperLib.IntPoint>();

            // E.g. square v0 (0,0), v1 (10,0), v2 (10,10), v3 (0,10) with A (5,0) on edge 0 and B
            // (5,10) on edge 2: poly1 becomes v0, A, B, v3 and poly2 becomes B, A, v1, v2, each
            // tracing the boundary on its own side of the cut.
            for (int i = 0; i < lines.Length; i++)
            {
                if (i < firstIndex)
                    pointsPoly1.Add(lines[i].Start());
                else if (i == firstIndex)
                {
                    pointsPoly1.Add(lines[i].Start());
                    pointsPoly1.Add(aIsStart ? pointA : pointB);
                    pointsPoly1.Add(aIsStart ? pointB : pointA);
                    pointsPoly2.Add(aIsStart ? pointB : pointA);
                    pointsPoly2.Add(aIsStart ? pointA : pointB);
                }
                else if (i < lastIndex)
                    pointsPoly2.Add(lines[i].Start());
                else if (i == lastIndex)
                    pointsPoly2.Add(lines[i].Start());
                else
                    pointsPoly1.Add(lines[i].Start());
            }

            var poly1 = new PFPolygon(pointsPoly1);
            var poly2 = new PFPolygon(pointsPoly2);

            // A cut point that lies on an existing vertex produces a repeated vertex, which is
            // removed here.
            poly1.RemoveDuplicateVertices();
            poly2.RemoveDuplicateVertices();
            return new List<PFPolygon>() { poly1, poly2 };
        }

        public bool HasArea()
        {
            // The area is compared against a small threshold, so slivers below 0.00001 count as
            // having no area.
            return this.Area() > 0.00001;
        }

        public void MakeCCW()
        {
            // Reverse is applied only when the IsClockwise sum is strictly positive, so a
            // degenerate zero-sum ring is left as it is.
            if (IsClockwise())
                Reverse();

        }

        public IEnumerable<PFPolygon> ClipDifference(PFPolygon polygon)
        {
            return ClipDifference(new List<PFPolygon>() { polygon });
        }

        public IEnumerable<PFPolygon> ClipDifference(IEnumerable<PFPolygon> cutters)
        {
            var clipper = new ClipperLib.Clipper();
            // This polygon is the single subject and each cutter is a clip path, so the result is
            // this polygon minus all cutters together, possibly split into several pieces or none.
            clipper.AddPolygon(Points.ToList(), ClipperLib.PolyType.ptSubject);
            foreach (var cutterPoints in cutters.PolygonsToIntPoints())
            {
                clipper.AddPolygon(cutterPoints, ClipperLib.PolyType.ptClip);
            }

            var result = new List<List<ClipperLib.IntPoint>>();
            clipper.Execute(ClipperLib.ClipType.ctDifference, result);

            return result.IntPointListsToPolygons();
        }

        public ClipperLib.IntPoint FindPerpVector(ClipperLib.IntPoint point)
        {
            // The copy keeps the quarter turn off the segment that ClosestSegment returned.
            var closestLine = ClosestSegment(point).DeepCopy();
            closestLine.Rotate(1, Math.PI / 2);
            return closestLine.ToVector();
        }

        public ClipperLib.IntPoint FindPerpVector(PFLine line)
        {
            // Neighbour edges are those whose midpoint the line touches; with exactly two, the one
            // at the smaller positive angle to the line is rotated.
            var neighbourLines = this.ExplodeToLines().Where(l => line.Touches(l.Centroid())).ToList();
            if (neighbourLines.Count == 2)
            {
                var lineVector = line.ToVector();
                var a = Geo.AngleBetweenPositive(lineVector, neighbourLines.First().ToVector());
                var b = Geo.AngleBetweenPositive(lineVector, neighbourLines.Last().ToVector());
                int index = a < b ? 0 : 1;
                var way = neighbourLines[index].DeepCopy();
                way.Rotate(1, Math.PI / 2);
                return way.ToVector();
            }
            // With one neighbour, falls back to the nearest-edge rule at the line's midpoint; with
            // none or more than two, the line itself is rotated.
            if (neighbourLines.Count == 1)
            {
                return FindPerpVector(line.Centroid());
            }

            var perpendicularLine = line.DeepCopy();
            perpendicularLine.Rotate(1, Math.PI / 2);
            return perpendicularLine.ToVector();
        }

        public double FindRotationPerpVector(ClipperLib.IntPoint point)
        {
            var closestVector = FindPerpVector(point);
            // Measures the perpendicular from Geo.unitY, as a non-negative angle from
            // Geo.AngleBetweenPositive.
            return Geo.AngleBetweenPositive(Geo.unitY, closestVector);
        }

        public int FindRotationPointInt(ClipperLib.IntPoint point)
        {
            var perpVector = FindPerpVector(point);
            return Geo.VectorToOrthogonalRotationInt(perpVector);
        }

        public PFPolygon PerpRectangleFromCenterline(ClipperLib.IntPoint point, int extendStart, int extendEnd, double halfWidth)
        {
            var closestSegment = ClosestSegment(point);
            PFLine segment;

            // The centreline runs from the point to the nearest edge's end and is turned a quarter
            // turn; when the point is that end, the segment from the edge's start is turned the
            // other way and reversed, avoiding a zero-length segment.
            if (!point.ToPFPoint().Same(closestSegment.End().ToPFPoint()))
            {
                segment = new PFLine(point, closestSegment.End());
                segment.Rotate(1, Math.PI / 2);
            }
            else
            {
                segment = new PFLine(closestSegment.Start(), point);
                segment.Rotate(0, -Math.PI / 2);
                segment.Reverse();
            }

            var lenSegment = (int)segment.Length();
            // Subtracting the current length, truncated to int, from extendEnd makes the final
            // length come out near extendStart + extendEnd, wherever the point lay along the edge.
            segment.Extend(extendStart, extendEnd - lenSegment);

            // Thicken gets the full width, halfWidth doubled and rounded.
            return segment.Thicken((int)Math.Round(halfWidth * 2));
        }

        public bool IsClockwise()
        {
            long sum = 0;
            for (int i = 0; i < Points.Length; i++)
            {
                var p0 = Points[i];
                var p1 = Points.Next(i);
                // Shoelace-style sum where a positive total means clockwise with Y pointing up;
                // e.g. (0,0), (0,10), (10,10), (10,0) adds 0 + 200 + 0 + 0 = 200, so it is
                // clockwise.
                sum += (p1.X - p0.X) * (p1.Y + p0.Y);
            }
            return sum > 0;
        }

        public override PFLine[] ExplodeToLines()
        {
            return Points.Select((t, i) => new PFLine(t, Points.Next(i))).ToArray();
        }

        public override PFPoly DeepCopyPFPoly()
        {
            return this.DeepCopy();
        }

        /// <summary>
        /// We want to make the shape to close to a being a rectangle. Evaluate area/maxBounding(x, y). Rectangle = 1.0
        /// </summary>
        public double Convexity()
        {
            var area = Area();
            var bb = new PFBoundingBox(this);
            var areaBB = bb.Area();
            return area / areaBB;
        }

        public double Area()
        {
            return ClipperLib.Clipper.Area(Points.ToList());
        }

        public int ConnectivityCount(IEnumerable<PFPolygon> rooms, long minLengthToConsiderConnectivity)
        {
            var result = 0;
            foreach (var room in rooms)
            {
                // Rooms whose bounding box equals this polygon's are skipped, which excludes this
                // polygon when it is in the list, along with any other room with the same box.
                var bb = new PFBoundingBox(this);
                if (bb.Same(new PFBoundingBox(room)))
                    continue;

                if (ConnectivityLength(room) >= minLengthToConsiderConnectivity)
                    result++;
            }
            return result;
        }

        /// <summary>
        /// Overlaps are summed over every pair of edges, each truncated to a whole length, so
        /// several edges overlapping one edge all add their shares.
        /// </summary>
        public long ConnectivityLength(PFPolygon other)
        {
            var totalConnectivity = 0L;
            foreach (var line in ExplodeToLines())
            {
                foreach (var otherLine in other.ExplodeToLines())
                {
                    var (start, end, overlaps) = Geo.AxisAlignedLineIntersection(line, otherLine);
                    if (overlaps)
                        totalConnectivity += (long)Geo.Distance(start, end);
                }
            }
            return totalConnectivity;
        }

        public bool Contains(ClipperLib.IntPoint p)
        {
            // The bounding-box test is a quick rejection before the even-odd ray cast below.
            if (!MakeBoundingBox().Contains(p))
                return false;

            bool inside = false;
            int j = Points.Length - 1;
            for (int i = 0; i < Points.Length; j = i++)
            {
                // Only edges that straddle the horizontal line through p are used, so the divisor
                // is never zero; the crossing X is computed with integer division, which
                // truncates.
                if ((Points[i].Y > p.Y) != (Points[j].Y > p.Y) &&
                    (p.X < (Points[j].X - Points[i].X) * (p.Y - Points[i].Y) / (Points[j].Y - Points[i].Y) + Points[i].X))
                {
                    // Each crossing to the right of p flips the state; e.g. for the square 0..10
                    // and p (5,5), only the x = 10 edge lies right of p, so the point is inside.
                    inside = !inside;
                }
            }
            return inside;
        }

        public bool Contains(PFPoint point)
        {
            return Contains(point.ToIntPoint());
        }

        public bool Contains(PFPolygon other)
        {
            foreach (var myLine in ExplodeToLines())
            {
                foreach (var otherLine in other.ExplodeToLines())
                {
                    if (myLine.Intersects(otherLine).Item1)
                        return false;
                }
            }
            // With no edge crossings, one vertex of other decides whether it is inside or outside
            // as a whole.
            return Contains(other.Points.FirstOrDefault());
        }

        public override void Simplify()
        {
            var newPoints = new List<ClipperLib.IntPoint>();
            for (int i = 0; i < Points.Length; i++)
            {
                // Neighbours come from the original array, so runs of several collinear vertices
                // are all dropped, including around the wrap from last to first.
                var angle = Geo.Angle(Points[i], Points.Prev(i), Points.Next(i));
                if (!Math.PI.EqualDoubles(angle))
                {
                    newPoints.Add(Points[i]);
                }
            }

            Points = newPoints.ToArray();
            RemoveDuplicateVertices();
        }


        public List<PFPolygon> Offset(long amount)
        {
            // Uses mitered joins; the result may hold several rings, or none when the offset
            // erases the shape.
            var offsetPolygons = ClipperLib.Clipper.OffsetPolygons(new List<List<ClipperLib.IntPoint>>() { Points.ToList() }, amount, ClipperLib.JoinType.jtMiter);
            var offsetResult = new List<PFPolygon>();
            foreach (var p in offsetPolygons)
                offsetResult.Add(new PFPolygon(p));
            return offsetResult;
        }

        public PFBoundingBox LargestEmptyRectangle(bool largestArea, IEnumerable<PFMultiPoint> nonRoomWalls)
        {
            return LargestRectangleInPolygon.Compute(this, largestArea, nonRoomWalls);
        }

        public void SnapToGrid(int gridSize)
        {
            Points = Points.Select(p => p.SnapToGrid(gridSize)).ToArray();
        }

        public override double Length()
        {
            var totalDist = 0.0;
            for (var i = 0; i < Points.Length; i++)
            {
                // Includes the closing edge, so a 10×10 square measures 40.
                var distance = Geo.Distance(Points[i], Points.Next(i));
                totalDist += distance;
            }
            return totalDist;
        }

        /// <summary>
        /// Splits polygon with possibly multiple disjoint boundary dividers into a list of new smallest polygon enclosures.
        /// </summary>
        public IEnumerable<PFPolygon> Split(List<PFLine> dividers)
        {
            var allLines = new List<PFLine>();
            foreach (var divider in dividers)
            {
                // Each divider is clipped to the polygon and pooled with the boundary edges; the
                // pool is split at mutual crossings, and the enclosed cells are rebuilt as
                // polygons from the first item that SplitByCellBounding returns.
                allLines.AddRange(divider.ClipWithPolygon(this));
            }
            allLines.AddRange(ExplodeToLines());
            return allLines.SplitLinesWithEachOther().SplitByCellBounding().Item1.LinesToInternalPolygons();
        }

        public bool FullyContains(ClipperLib.IntPoint point)
        {
            // Strict interior: points that Contains accepts but that touch the boundary are
            // rejected.
            return Contains(point) && !Touches(point);
        }

        public IEnumerable<PFLine> FilterOnFullContainment(IEnumerable<PFLine> segments)
        {
            foreach (var line in segments)
            {
                if (FullyContains(line.Centroid()))
                    yield return line;
            }
        }

        public Polygon2D ToPolygon2D()
        {
            return new Polygon2D(Points.Select(p => p.ToPoint2D()).ToArray());
        }
    }
}
