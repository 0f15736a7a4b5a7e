/*
 * Treats a shape as the chain of segments that the subclass's ExplodeToLines returns. Distance,
 * projection, relative position, point-at-length and intersections all work by walking those
 * segments in order. Every call explodes the segments again, so the results always reflect the
 * current Points. Subclasses decide whether the chain is open or closed, and they provide copying
 * and simplification.
 */
using System.Collections.Generic;
using ClipperLib;
using Utils;

using System.Linq;

namespace Geometry
{
    public abstract class PFPoly : PFMultiPoint
    {
        protected PFPoly(IEnumerable<IntPoint> points)
        {
            Points = points.ToArray();
        }

        public override double Evaluate(IntPoint point)
        {
            // Returns the fraction of the total length at which the point sits. It adds up whole
            // segment lengths until the first segment within 0.01 of the point, then adds the
            // distance from that segment's start. With two segments of length 10 and the point 4
            // along the second, the result is (10+4)/20 = 0.7. A point on no segment sums every
            // length and gives 1. A zero length gives 0 to avoid dividing by zero.
            var totalLength = Length();
            if (System.Math.Abs(totalLength) < Geo.tolerance) return 0;

            var lines = ExplodeToLines();

            double currentLength = 0;
            foreach (var line in lines)
            {
                if (line.Distance(point) < 0.01)
                {
                    currentLength += Geo.Distance(line.Start(), point);
                    break;
                }

                currentLength += line.Length();
            }

            return currentLength / totalLength;
        }

        public int ClosestSegmentIndex(IntPoint point)
        {
            return Geo.ClosestLineIndex(point, ExplodeToLines());
        }

        public IEnumerable<IntPoint> IntersectsLine(PFLine line)
        {
            foreach (var pfLine in this.ExplodeToLines())
            {
                var intersect = line.Intersects(pfLine);
                if (intersect.Item1) yield return intersect.Item2;
            }
        }

        public override IntPoint CPPoint(IntPoint point)
        {
            var lines = ExplodeToLines();
            // Having no segments yields a default IntPoint. When distances tie, the earliest
            // segment is used.
            if (!lines.Any()) return new IntPoint();
            return lines.OrderBy(l => l.Distance(point)).First().CPPoint(point);
        }

        public override double Distance(IntPoint testPoint)
        {
            // Unlike CPPoint, Min throws when there are no segments.
            return ExplodeToLines().Min(l => l.Distance(testPoint));
        }

        public bool Touches(PFLine line)
        {
            return ExplodeToLines().Any(l => l.Touches(line));
        }

        public abstract PFPoly DeepCopyPFPoly();

        public void RemoveDuplicateVertices()
        {
            var newVertices = new List<IntPoint>();
            for (int i = 0; i < Points.Length; i++)
            {
                // A vertex is kept only when it differs from Points.Next(i), so in a run of equal
                // neighbours only the last copy survives.
                if (!Geo.SamePoint(Points[i], Points.Next(i))) newVertices.Add(Points[i]);
            }
            Points = newVertices.ToArray();
        }

        public override IntPoint PointOnRelativeLength(double v)
        {
            // Math.Round rounds halves to even. For v = 0.25 and length 30, 7.5 becomes 8.
            var newLength = (int) System.Math.Round(v * Length());
            return PointAtAbsoluteLength(newLength);
        }

        public IntPoint PointAtAbsoluteLength(int v)
        {
            double currentLength = 0;
            var linesToProcess = ExplodeToLines();
            foreach (var l in linesToProcess)
            {
                var newLength = l.Length();
                // The strict comparison sends a length that lands exactly on a joint to the start
                // of the next segment. With segments of 10 and 10, v = 10 gives offset 0 on the
                // second segment. With no segments, Last below throws.
                if (currentLength + newLength > v)
                {
                    var lineLength = v - currentLength;
                    return l.PointOnAbsoluteLength(lineLength);
                }

                currentLength += newLength;
            }

            // Past the total length, this passes the length remaining from the last segment's start
            // to that segment.
            var lastLine = linesToProcess.Last();
            // For v = 25 on segments of 10 and 10, this passes 25 - 20 + 10 = 15 to the last
            // segment, which is longer than that segment.
            return lastLine.PointOnAbsoluteLength(v - currentLength + lastLine.Length());
        }

        public List<PFPolyline> IntersectLineLevel(IEnumerable<PFPoly> polys)
        {
            var linesToReturn = new List<PFPolyline>();
            foreach (var poly in polys)
            {
                // Collects the overlap pieces against every given poly and turns each piece into a
                // polyline.
                linesToReturn.AddRange(IntersectLineLevel(poly).Select(l => l.ToPolyline()));
            }

            return linesToReturn;
        }

        public IEnumerable<PFLine> IntersectLineLevel(PFPoly other)
        {
            foreach (var otherLine in other.ExplodeToLines())
            {
                var intersect = IntersectLineLevel(otherLine);
                foreach (var l in intersect)
                {
                    yield return l;
                }
            }
        }

        public IEnumerable<PFLine> IntersectLineLevel(PFLine other)
        {
            var ourLines = ExplodeToLines();
            foreach (var ourLine in ourLines)
            {
                var intersection = Geo.AxisAlignedLineIntersection(ourLine, other);
                // Item3 marks whether Geo.AxisAlignedLineIntersection found an overlap. Item1 and
                // Item2 are the endpoints of the yielded segment, one per matching segment of this
                // shape.
                if (intersection.Item3) yield return new PFLine(intersection.Item1, intersection.Item2);
            }
        }

        public PFLine ClosestSegment(IntPoint point)
        {
            var lines = ExplodeToLines();
            // Returns the default value when there are no segments.
            return lines.OrderBy(l => l.Distance(point)).FirstOrDefault();
        }

        public override bool AxisAligned()
        {
            var polyWalls = ExplodeToLines();
            // All returns true for an empty segment list.
            return polyWalls.All(l => l.AxisAligned());
        }

        public abstract void Simplify();
    }
}
