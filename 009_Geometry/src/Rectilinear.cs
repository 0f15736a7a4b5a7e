/*
 * Detects and enforces axis alignment for shapes in integer coordinates. AxisAlignmentRotation
 * estimates the rotation that brings segment directions closest to the axes.
 * IsAlignedAfterRotation checks every segment against a small angular tolerance after a rotation,
 * and SegmentVectors supplies the direction vectors for both. SnapToAxes gives near-horizontal and
 * near-vertical chains exact shared coordinates within one shape. SnapSharedCoordinates merges
 * close coordinate values across several shapes in place.
 */
using ClipperLib;
using Utils;

namespace Geometry;

public static class Rectilinear
{
    /// <summary>
    /// Used as the tangent of the accepted angle, i.e. a sideways drift of 0.01 per unit of segment
    /// length.
    /// </summary>
    public const double MaximumResidual = 0.01;
    private const double MinimumSegmentLength = 1e-6;

    public static double AxisAlignmentRotation(IEnumerable<Tuple<double, double>> vectors)
    {
        var alignedX = 0.0;
        var alignedY = 0.0;
        foreach (var vector in vectors)
        {
            var length = Math.Sqrt((vector.Item1 * vector.Item1) + (vector.Item2 * vector.Item2));
            // Near-zero segments carry no usable direction and are skipped here and in the
            // alignment check.
            if (length < MinimumSegmentLength)
            {
                continue;
            }

            // Multiplying by 4 makes directions a quarter turn apart coincide, so horizontal and
            // vertical edges reinforce each other; each adds a unit vector weighted by its length.
            var angle = Math.Atan2(vector.Item2, vector.Item1) * 4;
            alignedX += Math.Cos(angle) * length;
            alignedY += Math.Sin(angle) * length;
        }

        // The mean quadrupled angle is divided back by 4 and negated: edges all at 0.1 rad yield
        // -0.1. With no usable segment, Atan2(0, 0) gives 0.
        return -Math.Atan2(alignedY, alignedX) / 4;
    }

    public static bool IsAlignedAfterRotation(IEnumerable<Tuple<double, double>> vectors, double rotation)
    {
        // Atan(0.01) is about 0.01 rad.
        var acceptedAngle = Math.Atan(MaximumResidual);
        var hasSegment = false;
        foreach (var vector in vectors)
        {
            if (Math.Sqrt((vector.Item1 * vector.Item1) + (vector.Item2 * vector.Item2)) < MinimumSegmentLength)
            {
                continue;
            }

            hasSegment = true;
            var angle = WrapToQuarterTurn(Math.Atan2(vector.Item2, vector.Item1) + rotation);
            if (Math.Abs(angle) > acceptedAngle)
            {
                return false;
            }
        }

        // A set with no segment long enough is reported as not aligned.
        return hasSegment;
    }

    public static IEnumerable<Tuple<double, double>> SegmentVectors(IReadOnlyList<IntPoint> points, bool closed)
    {
        // A closed shape adds the segment from the last point back to the first.
        var segmentCount = closed ? points.Count : points.Count - 1;
        for (var index = 0; index < segmentCount; index++)
        {
            var next = points[(index + 1) % points.Count];
            yield return Tuple.Create((double)(next.X - points[index].X), (double)(next.Y - points[index].Y));
        }
    }

    public static double WrapToQuarterTurn(double angle)
    {
        const double quarterTurn = Math.PI / 2;
        // The C# remainder keeps the dividend's sign, so the two corrections bring the result into
        // -π/4 to π/4: 1.4 becomes about -0.171 and -1.4 about 0.171.
        var wrapped = angle % quarterTurn;
        if (wrapped > quarterTurn / 2)
        {
            wrapped -= quarterTurn;
        }
        else if (wrapped < -quarterTurn / 2)
        {
            wrapped += quarterTurn;
        }

        return wrapped;
    }

    public static IntPoint[] SnapToAxes(IReadOnlyList<IntPoint> points, bool closed)
    {
        // Two union-find forests over point indices: one links points joined by near-vertical
        // segments, the other by near-horizontal ones.
        var verticalParent = Enumerable.Range(0, points.Count).ToArray();
        var horizontalParent = Enumerable.Range(0, points.Count).ToArray();
        var segmentCount = closed ? points.Count : points.Count - 1;
        for (var segmentIndex = 0; segmentIndex < segmentCount; segmentIndex++)
        {
            var nextIndex = (segmentIndex + 1) % points.Count;
            var x = Math.Abs(points[nextIndex].X - points[segmentIndex].X);
            var y = Math.Abs(points[nextIndex].Y - points[segmentIndex].Y);
            // A segment with |dx| ≥ |dy|, ties included, counts as horizontal, so its endpoints
            // will share a Y value; otherwise they share X.
            Union(x >= y ? horizontalParent : verticalParent, segmentIndex, nextIndex);
        }

        // Each vertical group gets a common X and each horizontal group a common Y, the mean of
        // its members converted with ToRoundedLong; a point in no group keeps its own value, and a
        // new array is returned.
        var snappedX = AverageCoordinates(points, verticalParent, point => point.X);
        var snappedY = AverageCoordinates(points, horizontalParent, point => point.Y);
        return points.Select((point, index) => new IntPoint(snappedX[index], snappedY[index])).ToArray();
    }

    /// <summary>
    /// Arrays in shapes are overwritten in place, so shapes that used nearby X or Y values end up
    /// with identical values.
    /// </summary>
    public static void SnapSharedCoordinates(IReadOnlyList<IntPoint[]> shapes, long tolerance)
    {
        var xMapping =
            SharedValues(shapes.SelectMany(points => points).Select(point => point.X), tolerance);
        var yMapping =
            SharedValues(shapes.SelectMany(points => points).Select(point => point.Y), tolerance);
        foreach (var points in shapes)
        {
            for (var index = 0; index < points.Length; index++)
            {
                points[index] = new IntPoint(xMapping[points[index].X], yMapping[points[index].Y]);
            }
        }
    }

    private static Dictionary<long, long> SharedValues(IEnumerable<long> values, long tolerance)
    {
        // Values are deduplicated first, so the average weights each distinct value once, however
        // often it occurs.
        var orderedValues = values.Distinct().OrderBy(value => value).ToList();
        var mapping = new Dictionary<long, long>();
        var buffer = new List<long>();
        // long.MaxValue is appended as a sentinel that flushes the last cluster; it is added to
        // the buffer afterwards but never mapped.
        foreach (var value in orderedValues.Concat(new[] { long.MaxValue }))
        {
            // A cluster closes only when the gap to its largest member exceeds tolerance, so
            // chains can span more: 0, 5 and 10 with tolerance 5 all map to 5.
            if (buffer.Count > 0 && (value == long.MaxValue || value - buffer[buffer.Count - 1] > tolerance))
            {
                var shared = buffer.Average().ToRoundedLong();
                buffer.ForEach(member => mapping[member] = shared);
                buffer.Clear();
            }

            buffer.Add(value);
        }

        return mapping;
    }

    private static long[] AverageCoordinates(IReadOnlyList<IntPoint> points, int[] parents,
        Func<IntPoint, long> coordinate)
    {
        var averages = points.Select((point, index) => new { Root = Find(parents, index), Coordinate = coordinate(point) })
            .GroupBy(item => item.Root).ToDictionary(group => group.Key, group => group.Average(item => item.Coordinate).ToRoundedLong());
        return Enumerable.Range(0, points.Count).Select(index => averages[Find(parents, index)]).ToArray();
    }

    /// <summary>
    /// Path halving: each step points a node at its grandparent, shortening later lookups.
    /// </summary>
    private static int Find(int[] parents, int index)
    {
        while (parents[index] != index)
        {
            parents[index] = parents[parents[index]];
            index = parents[index];
        }

        return index;
    }

    private static void Union(int[] parents, int first, int second)
    {
        var firstParent = Find(parents, first);
        var secondParent = Find(parents, second);
        if (firstParent != secondParent)
        {
            // The second root is attached under the first.
            parents[secondParent] = firstParent;
        }
    }
}
