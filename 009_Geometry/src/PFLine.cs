/*
 * Models a straight two-point segment with integer coordinates and gives other shapes the geometry
 * they need from it: projection, distance, intersection, splitting, offsetting and one-dimensional
 * subtraction. Crossing points found by Intersects feed SplitWithLines and SplitWithPolygon, which
 * cut the segment through SplitLineByPoints; Difference and ClipWithPolygon then keep or drop each
 * piece by testing its centroid against a polygon. CPPoint is the projection that Distance,
 * Evaluate and NormalizedDistanceFromStart build on, and Offset is the basis of Thicken,
 * RectangleByOffset and CreateArrowHead. Extend and Rotate change Points in place, so methods that
 * must leave this segment unchanged work on a DeepCopy first.
 */
using ClipperLib;
using Newtonsoft.Json;
using Utils;

namespace Geometry;

public class PFLine : PFMultiPoint
{
    [JsonConstructor]
    public PFLine(IntPoint[] points)
    {
        if (points.Length != 2)
        {
            return;
        }

        Points = points;
    }

    public PFLine(IntPoint a, IntPoint b)
    {
        Points = new[] { a, b };
    }

    public PFLine(PFPoint a, PFPoint b)
    {
        Points = new[] { a.ToIntPoint(), b.ToIntPoint() };
    }

    public PFLine(long x1, long y1, long x2, long y2)
    {
        Points = new[] { new IntPoint(x1, y1), new IntPoint(x2, y2) };
    }

    /// <summary>
    /// Euclidean distance between the two stored points; a reversed segment gives the same value.
    /// </summary>
    public override double Length()
    {
        return Geo.Distance(Points[0], Points[1]);
    }

    /// <summary>
    /// Crossings that fall exactly on one of this segment's own endpoints are skipped, because
    /// cutting there would only give a zero-length piece.
    /// </summary>
    public IEnumerable<PFLine> SplitWithLines(IEnumerable<PFLine> lines)
    {
        if (!lines.Any())
        {
            return new List<PFLine> { this };
        }

        var points = new List<IntPoint>();
        foreach (var line in lines)
        {
            var (intersects, intersectionPoint) = Intersects(line);
            if (intersects && !Geo.PointInCollection(Points, intersectionPoint))
            {
                points.Add(intersectionPoint);
            }
        }

        if (points.Count == 0)
        {
            return new List<PFLine> { this };
        }

        return SplitLineByPoints(points);
    }

    /// <summary>
    /// Sorting by distance from the start puts the cut points in order along the segment; the start
    /// and end are then added as outer bounds, and Common.Pairs turns the ordered list into the
    /// pieces. For (0,0)-(10,0) cut at (7,0) and (3,0), the list becomes (0,0),(3,0),(7,0),(10,0).
    /// </summary>
    private IEnumerable<PFLine> SplitLineByPoints(IEnumerable<IntPoint> intersectionPoints)
    {
        var finalPoints = intersectionPoints.OrderBy(p => Geo.Distance(p, Points[0])).ToList();
        finalPoints.Insert(0, Points.First());
        finalPoints.Add(Points.Last());
        foreach (var pair in Common.Pairs(finalPoints))
        {
            yield return new PFLine(pair.Item1, pair.Item2);
        }
    }

    /// <summary>
    /// True when both endpoints match, whether the other segment runs in the same direction or the
    /// opposite one.
    /// </summary>
    public bool SameReversed(PFLine other)
    {
        return (Geo.SamePoint(Start(), other.Start()) && Geo.SamePoint(End(), other.End()))
               || (Geo.SamePoint(End(), other.Start()) && Geo.SamePoint(Start(), other.End()));
    }

    /// <summary>
    /// Only points that Touches accepts as lying on the segment are used as cuts; if none qualify,
    /// the whole segment is returned unchanged.
    /// </summary>
    public List<PFLine> SplitWithPoints(IEnumerable<IntPoint> points)
    {
        var intersectionPoints = points.Where(Touches).ToList();
        if (intersectionPoints.Count == 0)
        {
            return new List<PFLine> { this };
        }

        return SplitLineByPoints(intersectionPoints).ToList();
    }

    /// <summary>
    /// True when any endpoint of this segment matches any endpoint of the other; interior crossings
    /// do not count.
    /// </summary>
    public bool ConnectsTo(PFLine other)
    {
        return Geo.SamePoint(Start(), other.Start()) ||
               Geo.SamePoint(End(), other.Start()) ||
               Geo.SamePoint(Start(), other.End()) ||
               Geo.SamePoint(End(), other.End());
    }

    public override PFLine[] ExplodeToLines()
    {
        return new[] { this };
    }

    public override bool AxisAligned()
    {
        return Points[0].X == Points[1].X || Points[0].Y == Points[1].Y;
    }

    /// <summary>
    /// The two integers are endpoint indices, 0 for start and 1 for end, first of this segment and
    /// then of the other one. Checks run in a fixed order and the first match wins, so two
    /// identical segments report (0,0). When nothing matches, the indices are 0 and carry no
    /// meaning.
    /// </summary>
    public Tuple<bool, int, int> ConnectsToOtherLine(PFLine other)
    {
        if (Geo.SamePoint(Start(), other.Start()))
        {
            return Tuple.Create(true, 0, 0);
        }

        if (Geo.SamePoint(Start(), other.End()))
        {
            return Tuple.Create(true, 0, 1);
        }

        if (Geo.SamePoint(End(), other.Start()))
        {
            return Tuple.Create(true, 1, 0);
        }

        if (Geo.SamePoint(End(), other.End()))
        {
            return Tuple.Create(true, 1, 1);
        }

        return Tuple.Create(false, 0, 0);
    }

    /// <summary>
    /// Gives the fraction of the length at which the projection of point lies, from 0 at the start
    /// to 1 at the end, because CPPoint clamps the projection to the segment. On (0,0)-(10,0), the
    /// point (4,7) gives 0.4.
    /// </summary>
    public override double Evaluate(IntPoint point)
    {
        var closestPoint = CPPoint(point);
        return Geo.Distance(Start(), closestPoint) / Length();
    }

    public PFLine DeepCopy()
    {
        return new PFLine(DeepCopyPoints());
    }

    /// <summary>
    /// Integer halving drops odd remainders, so a width of 5 produces a band 4 wide. The corners go
    /// left start, left end, right end, right start, which forms a ring without self-crossing.
    /// </summary>
    public PFPolygon Thicken(int width)
    {
        var halfWidth = width / 2;
        var lineLeft = Offset(-halfWidth);
        var lineRight = Offset(halfWidth);
        return new PFPolygon(new[] { lineLeft.Points[0], lineLeft.Points[1], lineRight.Points[1], lineRight.Points[0] });
    }

    /// <summary>
    /// Both ends are pushed outward by half the width before thickening, so (0,0)-(10,0) with width
    /// 4 gives a 14 by 4 rectangle. Working on a copy leaves this segment unchanged.
    /// </summary>
    public PFPolygon ThickenAndExtend(int width)
    {
        var extensionLine = DeepCopy();
        var halfWidth = width / 2;
        extensionLine.Extend(halfWidth, halfWidth);

        return extensionLine.Thicken(width);
    }

    /// <summary>
    /// Projects pt onto the line through both points and clamps the parameter to [0,1], so the
    /// result always lies on the segment. A zero-length segment returns its single point. Example:
    /// on (0,0)-(10,0), the point (4,7) gives a parameter of 0.4 and the result (4,0), while (-3,2)
    /// clamps to (0,0).
    /// </summary>
    public override IntPoint CPPoint(IntPoint pt)
    {
        var l1 = Points.First();
        var l2 = Points.Last();
        float dx = l2.X - l1.X;
        float dy = l2.Y - l1.Y;

        if (dx == 0 && dy == 0)
        {
            return l1;
        }

        var paramVal = ((pt.X - l1.X) * dx + (pt.Y - l1.Y) * dy) /
                       (dx * dx + dy * dy);

        if (paramVal < 0)
        {
            return new IntPoint(l1.X, l1.Y);
        }

        if (paramVal > 1)
        {
            return new IntPoint(l2.X, l2.Y);
        }

        return new IntPoint((long)Math.Round(l1.X + paramVal * dx),
            (long)Math.Round(l1.Y + paramVal * dy));
    }

    public override double Distance(IntPoint pt)
    {
        var cp = CPPoint(pt);
        return Geo.Distance(pt, cp);
    }

    /// <summary>
    /// Checks both directions, this segment's endpoints against the polygon and the polygon's
    /// vertices against this segment, and keeps the smaller of the two minima.
    /// </summary>
    public double MinDistancePoly(PFPoly poly)
    {
        var minDistance = Points.Min(poly.Distance);
        var minDistanceOpposite = poly.Points.Min(Distance);
        return Math.Min(minDistance, minDistanceOpposite);
    }

    /// <summary>
    /// Reorients this segment so that it runs the same way as the boundary's own parameterisation.
    /// Segments longer than 22 have a copy shortened by 10 at each end, so the probes sit inside
    /// the segment rather than on shared corners. The projected start and end are compared by their
    /// position along the boundary, and the segment is reversed in place when the start comes
    /// later.
    /// </summary>
    public void AlignWithPolygon(PFPolygon boundary)
    {
        var deepCopy = DeepCopy();
        if (Length() > 22)
        {
            deepCopy.Extend(-10, -10);
        }

        var startPoint = boundary.CPPoint(deepCopy.Start());
        var startDistance = boundary.Evaluate(startPoint);

        var endPoint = boundary.CPPoint(deepCopy.End());
        var endDistance = boundary.Evaluate(endPoint);
        if (startDistance > endDistance)
        {
            Reverse();
        }
    }

    /// <summary>
    /// Yields each crossing with a polygon edge except those equal to this segment's endpoints. A
    /// crossing at a polygon vertex can appear once for each of its two edges.
    /// </summary>
    public IEnumerable<IntPoint> Intersection(PFPoly poly)
    {
        foreach (var otherLine in poly.ExplodeToLines())
        {
            var (intersects, intersectionPoint) = Intersects(otherLine);
            if (intersects && !Geo.PointInCollection(Points, intersectionPoint))
            {
                yield return intersectionPoint;
            }
        }
    }

    public List<PFLine> SplitWithPolygon(PFPolygon polygon)
    {
        var points = Intersection(polygon);
        return SplitWithPoints(points);
    }

    /// <summary>
    /// Both endpoints and the midpoint must touch the boundary; checking the midpoint rules out
    /// chords whose ends touch but whose interior does not.
    /// </summary>
    public bool LaysOn(PFPolygon initialBoundary)
    {
        return initialBoundary.Touches(Start()) && initialBoundary.Touches(End()) &&
               initialBoundary.Touches(Centroid());
    }

    public PFPolyline ToPolyline()
    {
        return new PFPolyline(Points.ToList());
    }

    /// <summary>
    /// One side lies on this segment and the opposite side on the copy offset by width. Corners are
    /// listed start, end, offset end, offset start, so the ring does not cross itself.
    /// </summary>
    public PFPolygon RectangleByOffset(int width)
    {
        var parallelLine = Offset(width);
        return new PFPolygon(new List<IntPoint> { Start(), End(), parallelLine.End(), parallelLine.Start() });
    }

    /// <summary>
    /// With no crossings the segment lies wholly inside or wholly outside, and its centroid decides
    /// which. Otherwise it is split at the crossings, and pieces whose centroid is inside or on the
    /// cutter's edge are dropped, which also removes pieces running along an edge.
    /// </summary>
    public List<PFLine> Difference(PFPolygon cutter)
    {
        var intersects = Intersects(cutter).ToList();
        if (!intersects.Any())
        {
            if (cutter.Contains(Centroid()))
            {
                return new List<PFLine>();
            }

            return new List<PFLine> { this };
        }

        var result = new List<PFLine>();
        var parts = SplitWithPoints(intersects);
        foreach (var part in parts)
        {
            if (cutter.Contains(part.Centroid()))
            {
                continue;
            }

            if (cutter.Touches(part.Centroid()))
            {
                continue;
            }

            result.Add(part);
        }

        return result;
    }

    /// <summary>
    /// Cutters are applied one after another, each to every piece left by the previous ones; an
    /// empty cutter list returns just this segment.
    /// </summary>
    public List<PFLine> Difference(IEnumerable<PFPolygon> cutters)
    {
        var collection = new[] { this }.ToList();
        foreach (var cutter in cutters)
        {
            var internalCollection = new List<PFLine>();
            foreach (var line in collection)
            {
                internalCollection.AddRange(line.Difference(cutter));
            }

            collection = internalCollection;
        }

        return collection;
    }

    public IntPoint ToVector()
    {
        return new IntPoint(
            Points.Last().X - Points.First().X,
            Points.Last().Y - Points.First().Y
        );
    }

    /// <summary>
    /// v is a fraction of the direction vector, and each offset is truncated, not rounded: on
    /// (0,0)-(5,0), v = 0.5 gives (2,0).
    /// </summary>
    public override IntPoint PointOnRelativeLength(double v)
    {
        var vector = ToVector();
        return new IntPoint(
            Points.First().X + (long)(vector.X * v),
            Points.First().Y + (long)(vector.Y * v)
        );
    }

    /// <summary>
    /// Moves v units from the start along the direction; a negative v moves back past the start.
    /// </summary>
    public IntPoint PointOnAbsoluteLength(double v)
    {
        var target = Geo.ScaleVectorToAbsoluteLength(ToVector(), v);
        return Geo.TranslatePoint(Start(), target);
    }

    /// <summary>
    /// The temporary segment is turned a quarter turn so its vector is perpendicular to this one.
    /// That vector, scaled to the length of offset, moves a copy sideways, and a negative offset
    /// moves it to the other side.
    /// </summary>
    public PFLine Offset(double offset)
    {
        var tmp = new PFLine(Points);
        tmp.Rotate(1, Math.PI / 2);
        var offsetTranslationVector = Geo.ScaleVectorToAbsoluteLength(tmp.ToVector(), offset);
        var deepCopy = DeepCopy();
        deepCopy.Translate(offsetTranslationVector);

        return deepCopy;
    }

    /// <summary>
    /// Keeps only the crossing points, one per polygon edge hit, endpoints included.
    /// </summary>
    public IEnumerable<IntPoint> Intersects(PFPoly other)
    {
        return other.ExplodeToLines().Select(Intersects).Where(i => i.Item1).Select(i => i.Item2);
    }

    /// <summary>
    /// Two axis-aligned segments take the exact integer path. Otherwise the segment equations A +
    /// s*PA = B + t*PB are solved with cross products.
    /// </summary>
    public Tuple<bool, IntPoint> Intersects(PFLine other)
    {
        if (AxisAligned() && other.AxisAligned())
        {
            return IntersectsAxisAligned(other);
        }

        var (a1X, a1Y) = (Points[0].X, Points[0].Y);
        var (a2X, a2Y) = (Points[1].X, Points[1].Y);
        var (b1X, b1Y) = (other.Points[0].X, other.Points[0].Y);
        var (b2X, b2Y) = (other.Points[1].X, other.Points[1].Y);

        var pax = a2X - a1X;
        var pay = a2Y - a1Y;
        var pbx = b2X - b1X;
        var pby = b2Y - b1Y;

        // Intersection: s * PA + A = t * PB + B = I
        var D = pax * pby - pbx * pay;
        // A zero cross product means the segments are parallel or collinear; even overlapping
        // collinear segments report no crossing here.
        if (D == 0)
        {
            return Tuple.Create(false, default(IntPoint));
        }

        // Ib and Ia are t*D and s*D. The sign checks and the comparisons with D keep s and t
        // within [0,1] inclusive, without dividing, whatever the sign of D.
        var dPositive = D > 0;

        // Check if segments could intersect Ib in [0, Da] and Ia in [0, Db]
        var dax = a1X - b1X;
        var day = a1Y - b1Y;
        var Ib = pax * day - pay * dax;
        if (dPositive ? Ib < 0 : Ib > 0)
        {
            return Tuple.Create(false, default(IntPoint));
        }

        var Ia = pbx * day - pby * dax;
        if (dPositive ? Ia < 0 : Ia > 0)
        {
            return Tuple.Create(false, default(IntPoint));
        }

        if (dPositive ? (Ia > D || Ib > D) : (Ia < D || Ib < D))
        {
            return Tuple.Create(false, default(IntPoint));
        }

        // Find intersection
        var s = Ia / (double)D;
        var ix = (long)Math.Round(a1X + s * pax);
        var iy = (long)Math.Round(a1Y + s * pay);

        return Tuple.Create(true, new IntPoint(ix, iy));
    }

    /// <summary>
    /// Only one horizontal and one vertical segment can cross here. The horizontal one's X range
    /// must contain the vertical one's X, and the vertical one's Y range must contain the
    /// horizontal one's Y. Parallel pairs return false.
    /// </summary>
    private Tuple<bool, IntPoint> IntersectsAxisAligned(PFLine other)
    {
        var thisHorizontal = Horizontal();
        var otherHorizontal = other.Horizontal();
        if (thisHorizontal != otherHorizontal)
        {
            var thisDomain = ToAxisAlignedDomain();
            var otherDomain = other.ToAxisAlignedDomain();
            if (thisHorizontal)
            {
                if (thisDomain.Contains(other.Start().X) && otherDomain.Contains(Start().Y))
                {
                    return Tuple.Create(true, new IntPoint(other.Start().X, Start().Y));
                }
            }
            else
            {
                if (otherDomain.Contains(Start().X) && thisDomain.Contains(other.Start().Y))
                {
                    return Tuple.Create(true, new IntPoint(Start().X, other.Start().Y));
                }
            }
        }

        return Tuple.Create(false, default(IntPoint));
    }

    public double MaxDistance(IntPoint point)
    {
        return Points.Max(p => p.Distance(point));
    }

    /// <summary>
    /// The point at indexPointWhichMoves swings about the point Points.Prev picks for that index,
    /// and the change is made to this segment in place.
    /// </summary>
    public void Rotate(int indexPointWhichMoves, double angleInRadians)
    {
        var rotationPoint = Points.Prev(indexPointWhichMoves);
        base.Rotate(rotationPoint, angleInRadians);
    }

    /// <summary>
    /// Both shifts use the direction vector taken before either endpoint moves. Positive v1 pushes
    /// the start backward, positive v2 pushes the end forward, and negative values shorten the
    /// segment. Example: (0,0)-(10,0) with Extend(2,3) becomes (-2,0)-(13,0).
    /// </summary>
    public void Extend(long v1, long v2)
    {
        var currentVector = ToVector();
        var beginPoint = Geo.TranslatePoint(Start(), Geo.ScaleVectorToAbsoluteLength(currentVector, -v1));
        var endPoint = Geo.TranslatePoint(End(), Geo.ScaleVectorToAbsoluteLength(currentVector, v2));

        Points[0] = beginPoint;
        Points[1] = endPoint;
    }

    /// <summary>
    /// Index 0 extends the start; any other value extends the end.
    /// </summary>
    public void ExtendOneSide(long extensionLength, int index)
    {
        if (index == 0)
        {
            Extend(extensionLength, 0);
        }
        else
        {
            Extend(0, extensionLength);
        }
    }

    public void ExtendOneSide(long extensionLength, bool start)
    {
        if (start)
        {
            Extend(extensionLength, 0);
        }
        else
        {
            Extend(0, extensionLength);
        }
    }

    /// <summary>
    /// A zero-length segment also counts as horizontal here.
    /// </summary>
    public bool Horizontal()
    {
        return Points[0].Y == Points[1].Y;
    }

    /// <summary>
    /// Same result as Evaluate, except that segments shorter than Geo.tolerance return 0.
    /// </summary>
    public double NormalizedDistanceFromStart(IntPoint point)
    {
        if (Length() < Geo.tolerance)
        {
            return 0;
        }

        var projectionPoint = CPPoint(point);
        return Geo.Distance(Start(), projectionPoint) / Length();
    }

    /// <summary>
    /// The tip is this segment's end. Side lines offset by half the width are pulled back by length
    /// at their end, and their new ends become the base corners. For (0,0)-(100,0) with length 10
    /// and width 6, the corners land at x = 90, y = ±3.
    /// </summary>
    public PFPolygon CreateArrowHead(double length, double width)
    {
        var points = new List<IntPoint> { End() };
        var leftLine = Offset((width / 2));
        var rightLine = Offset(-(width / 2));

        leftLine.Extend(0, -(long)length);
        rightLine.Extend(0, -(long)length);

        points.Add(leftLine.End());
        points.Add(rightLine.End());

        return new PFPolygon(points);
    }

    public double Angle()
    {
        var vectorThisLine = new IntPoint(End().X - Start().X, End().Y - Start().Y);
        return Geo.AngleBetween(new IntPoint(1, 0), vectorThisLine);
    }

    /// <summary>
    /// Takes the smallest distance from each segment's endpoints to the other segment.
    /// </summary>
    public double CPDistance(PFLine other)
    {
        return Math.Min(
            Math.Min(
                Distance(other.Start()),
                Distance(other.End())),
            Math.Min(
                other.Distance(Start()),
                other.Distance(End())));
    }

    public bool Touches(PFLine other)
    {
        return Common.EqualDoubles(0, CPDistance(other));
    }

    /// <summary>
    /// Stretching a copy by 100000 at both ends stands in for the infinite line, so the other
    /// segment aligns when both of its endpoints touch that line, even if they lie beyond this
    /// segment.
    /// </summary>
    public bool Aligns(PFLine other)
    {
        // Extend this line to the infinity
        var extendedLineNumericInaccuraciesMitigated = DeepCopy();
        extendedLineNumericInaccuraciesMitigated.Extend(100000, 100000);
        return extendedLineNumericInaccuraciesMitigated.Touches(other.Start())
               && extendedLineNumericInaccuraciesMitigated.Touches(other.End());
    }

    public Domain ToAxisAlignedDomain()
    {
        if (Horizontal())
        {
            return AxisAlignedDomain(Axis2D.X);
        }

        return AxisAlignedDomain(Axis2D.Y);
    }

    /// <summary>
    /// Values come in start-to-end order, so a reversed segment gives the range in reverse.
    /// </summary>
    public Domain AxisAlignedDomain(Axis2D axis)
    {
        if (axis == Axis2D.X)
        {
            return new Domain(Start().X, End().X);
        }

        return new Domain(Start().Y, End().Y);
    }

    /// <summary>
    /// Index 0 measures magnitude from the start; any other index measures it back from the end, so
    /// on a segment 10 long, magnitude 3 with index 1 gives the point 7 from the start.
    /// </summary>
    public IntPoint PointOnAbsoluteLength(int magnitude, int indexEndPoint)
    {
        if (indexEndPoint == 0)
        {
            return PointOnAbsoluteLength(magnitude);
        }

        return PointOnAbsoluteLength(Length() - magnitude);
    }

    /// <summary>
    /// Horizontal wins first, so a zero-length segment reports X; diagonal segments report None.
    /// </summary>
    public Axis2D GetAxis()
    {
        if (Horizontal())
        {
            return Axis2D.X;
        }

        return Vertical() ? Axis2D.Y : Axis2D.None;
    }

    private bool Vertical()
    {
        return Start().X == End().X;
    }

    public IEnumerable<PFLine> ClipWithPolygon(PFPolygon polygon)
    {
        var split = SplitWithPolygon(polygon);
        foreach (var pfLine in split)
        {
            if (polygon.Contains(pfLine.Centroid()))
            {
                yield return pfLine;
            }
        }
    }

    public Tuple<IntPoint, IntPoint, bool> AxisAlignedOverlap(PFLine other)
    {
        return Geo.AxisAlignedLineIntersection(this, other);
    }

    /// <summary>
    /// Returns the overlap with the first polygon edge that overlaps at all, in edge order.
    /// </summary>
    public Tuple<IntPoint, IntPoint, bool> AxisAlignedOverlap(PFPolygon polygon)
    {
        var lines = polygon.ExplodeToLines();
        foreach (var line in lines)
        {
            var (overlapStart, overlapEnd, overlaps) = AxisAlignedOverlap(line);
            if (overlaps)
            {
                return new Tuple<IntPoint, IntPoint, bool>(overlapStart, overlapEnd, true);
            }
        }

        return Tuple.Create(default(IntPoint), default(IntPoint), false);
    }

    /// <summary>
    /// True when an overlap exists and its span is as long as this segment, meaning the segment
    /// lies entirely on a single edge.
    /// </summary>
    public bool LiesFullyOnAxisAlignedPolygon(PFPolygon polygon)
    {
        var (_, _, overlaps) = AxisAlignedOverlap(polygon);
        var liesFully = Common.EqualDoubles(Geo.Distance(AxisAlignedOverlap(polygon).Item1,
            AxisAlignedOverlap(polygon).Item2), Length());
        return overlaps && liesFully;
    }


    /// <summary>
    /// Absolute components of the unit direction, which do not depend on direction: (3,-4) or
    /// (-3,4) both give [0.6, 0.8]. Lengths within 1e-8 of zero throw.
    /// </summary>
    public double[] ToNormalizedAbsVector()
    {
        var vector = ToVector();
        var length = Length();
        if (Common.EqualDoubles(length, 0, 0.00000001))
        {
            throw new Exception("Length line cannot be zero");
        }

        var normalizedVectorX = Math.Abs(vector.X / length);
        var normalizedVectorY = Math.Abs(vector.Y / length);
        return new[] { normalizedVectorX, normalizedVectorY };
    }

    /// <summary>
    /// Vertical segments give {x, 0, 1}. Others give {y-intercept, |ux|, sign(slope)*|uy|}, the
    /// same for both directions, so collinear segments compare equal. Example: (0,2)-(4,-1) has
    /// slope -0.75 and gives {2, 0.8, -0.6}.
    /// </summary>
    public double[] Equation()
    {
        if (GetAxis() == Axis2D.Y) return new double[] { Points[0].X, 0, 1 };
        //  y = ax + c
        var normalizedVector = ToNormalizedAbsVector();
        var vector = ToVector();
        var slope = (double)vector.Y / vector.X;
        var point = Points[0];
        var interceptY = point.Y - point.X * slope;

        return new[] { interceptY, normalizedVector[0], Math.Sign(slope) * normalizedVector[1] };
    }

    /// <summary>
    /// A segment with no other segments is returned whole, and a diagonal one yields nothing. Only
    /// other segments whose equation almost matches this one, which means collinear, cut it. Their
    /// ranges along the shared axis are subtracted and the remaining ranges are rebuilt as
    /// segments.
    /// </summary>
    public IEnumerable<PFLine> AxisAlignedDifference(IEnumerable<PFLine> others)
    {
        if (!others.Any())
        {
            return new[] { this };
        }

        if (GetAxis() == Axis2D.None)
        {
            return new PFLine[] { };
        }

        var equation = Equation();
        var otherCoLinearLines = others.Where(other => Common.AlmostEquals(other.Equation(), equation));
        var thisAxisAlignedDomain = ToAxisAlignedDomain();
        var otherAxisAlignedDomains = otherCoLinearLines.Select(line => line.ToAxisAlignedDomain());

        var remainingAxisAlignedDomains = thisAxisAlignedDomain.Subtract(otherAxisAlignedDomains);
        return remainingAxisAlignedDomains.Select(DomainToAxisAlignedLineOnCurrentLine);
    }

    /// <summary>
    /// Each cutter's endpoints are projected onto this segment and turned into rounded distances
    /// from the start, so subtraction happens in one dimension. Example: on (0,0)-(10,0), a cutter
    /// from (2,0) to (5,0) becomes [2,5], leaving [0,2] and [5,10]. A segment whose length rounds
    /// to 0 yields nothing.
    /// </summary>
    public IEnumerable<PFLine> CollinearDifference(IEnumerable<PFLine> others)
    {
        var otherList = others.ToList();
        if (otherList.Count == 0)
        {
            return new[] { this };
        }

        var thisLength = Length();
        var roundedLength = Common.ToRoundedLong(thisLength);
        if (roundedLength == 0)
        {
            return Array.Empty<PFLine>();
        }

        var otherDomains = otherList.Select(cutter =>
                new Domain(Common.ToRoundedLong(Evaluate(cutter.Start()) * thisLength), Common.ToRoundedLong(Evaluate(cutter.End()) * thisLength)))
            .ToList();

        var thisDomain = new Domain(0, roundedLength);
        var remainingDomains = thisDomain.Subtract(otherDomains);
        var nonEmpty = remainingDomains.Where(domain => !domain.Empty());
        return nonEmpty.Select(
            domain => new PFLine(PointOnAbsoluteLength(domain.Va), PointOnAbsoluteLength(domain.Vb)));
    }

    /// <summary>
    /// The fixed coordinate comes from the stored points and the domain supplies the varying one;
    /// non-vertical segments, diagonal ones included, are treated as horizontal.
    /// </summary>
    public PFLine DomainToAxisAlignedLineOnCurrentLine(Domain domain)
    {
        var axis = GetAxis();
        if (axis == Axis2D.Y)
        {
            // Vertical line
            return new PFLine(Points[0].X, domain.Va, Points[1].X, domain.Vb);
        }
        else
        {
            // Horizontal line
            return new PFLine(domain.Va, Points[0].Y, domain.Vb, Points[1].Y);
        }
    }

    /// <summary>
    /// Yields points at 0, length, 2*length and so on, strictly before the full length, so a
    /// segment 10 long with a step of 4 gives distances 0, 4 and 8 and never the end point.
    /// </summary>
    public IEnumerable<IntPoint> DivideByLength(int length)
    {
        var totalLength = 0;
        while (totalLength < Length())
        {
            yield return PointOnAbsoluteLength(totalLength);
            totalLength += length;
        }
    }
}
