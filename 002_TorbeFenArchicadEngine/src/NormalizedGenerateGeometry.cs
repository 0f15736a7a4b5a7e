/*
 * Turns a nearly orthogonal Zone boundary into an exactly axis-aligned one for Generate, and
 * undoes that turn on the results. TryCreate rejects boundaries whose sides stray too far from a
 * common grid. It then rotates a copy about its bounding-box centre by the length-weighted mean
 * angular residual, snaps vertices onto shared axes, and applies the same rotation to facades and
 * the entrance. The instance keeps that anchor and angle: Normalize turns required-room locations
 * into the aligned frame before generation, and Restore turns generated plans back afterwards.
 */
using ClipperLib;
using Geometry;
using Planning.Generate.Input;
using Dorvomex.Entities;

namespace TorbeFen.Archicad.Engine;

public sealed class NormalizedGenerateGeometry
{
    /// <summary>
    /// Tangent of the largest tolerated side deviation; atan(0.01) is about 0.0099997 rad, roughly
    /// 0.57 degrees.
    /// </summary>
    private const double MaximumRectilinearResidual = 0.01;

    private const double MinimumSegmentLength = 0.000001;

    /// <summary>
    /// Rotations smaller than this count as none, so Normalize and Restore do nothing.
    /// </summary>
    private const double MinimumRotation = 0.000000001;

    private readonly double alignmentRotation;

    private NormalizedGenerateGeometry(PFPolygon boundary, List<PFPolyline> facades, PFPoint entrance, IntPoint rotationAnchor, double alignmentRotation)
    {
        Boundary = boundary;
        Facades = facades;
        Entrance = entrance;
        RotationAnchor = rotationAnchor;
        this.alignmentRotation = alignmentRotation;
    }

    public PFPolygon Boundary { get; }

    public List<PFPolyline> Facades { get; }

    public PFPoint Entrance { get; }

    public IntPoint RotationAnchor { get; }

    public static bool TryCreate(GeometryContext geometry, out NormalizedGenerateGeometry? normalized, out string feedback)
    {
        normalized = null;
        if (!IsRectilinearApproximately(geometry.Boundary))
        {
            feedback = "Generate requires an internally orthogonal Zone boundary.";
            return false;
        }
        // Works on copies so the caller's geometry is left unrotated.
        var boundary = geometry.Boundary.DeepCopy();
        // Taken before rotating; facades, the entrance, rooms and Restore all turn about this same
        // point.
        var anchor = boundary.MakeBoundingBox().Centroid();
        var alignment = ComputeAxisAlignmentRotation(boundary);
        boundary.Rotate(anchor, alignment);
        // Rotated integer coordinates still carry small drift, so near-equal coordinates are
        // merged to make sides exactly horizontal or vertical.
        SnapToAxes(boundary);
        boundary.RemoveDuplicateVertices();
        boundary.MakeCCW();
        // Snapping can merge vertices, so the polygon may collapse below three points.
        if (boundary.Points.Length < 3 || !boundary.AxisAligned())
        {
            feedback = "TorbeFen could not align the orthogonal Zone boundary for Generate.";
            return false;
        }
        // maxDimension matches the 19 m limit in the message, so one unit is a millimetre.
        if (boundary.MakeBoundingBox().ExceedsDim(Planning.Generate.Settings.maxDimension))
        {
            feedback = "Generate requires a Zone smaller than 19 m x 19 m.";
            return false;
        }
        var facades = geometry.Facades.Select(facade => facade.DeepCopy()).ToList();
        foreach (var facade in facades)
        {
            // Facades use the boundary's anchor and angle so that they stay in register with it.
            facade.Rotate(anchor, alignment);
            facade.RoughProjectionPolygon(boundary);
        }
        var entrance = geometry.Entrance.DeepCopy();
        entrance.Rotate(anchor, alignment);
        entrance.RoughProjectionPolygon(boundary);
        normalized = new NormalizedGenerateGeometry(boundary, facades, entrance, anchor, alignment);
        feedback = string.Empty;
        return true;
    }

    public void Normalize(IEnumerable<Override> requiredRooms)
    {
        if (Math.Abs(alignmentRotation) < MinimumRotation)
        {
            return;
        }
        foreach (var room in requiredRooms)
        {
            room.Location.Rotate(RotationAnchor, alignmentRotation);
        }
    }

    public void Restore(IEnumerable<Plan> plans)
    {
        if (Math.Abs(alignmentRotation) < MinimumRotation)
        {
            return;
        }
        foreach (var plan in plans)
        {
            // The negated angle about the same anchor returns plans to the input frame used before
            // Normalize.
            plan.Rotate(RotationAnchor, -alignmentRotation);
        }
    }

    private static double ComputeAxisAlignmentRotation(PFPolygon boundary)
    {
        var numerator = 0.0;
        var denominator = 0.0;
        // Each side's angle is folded into [-π/4, π/4] and weighted by length. For a rectangle
        // tilted 0.1 rad, the sides at 0.1, 0.1+π/2, -3.04 and -1.47 rad all fold to 0.1, so the
        // result is -0.1.
        foreach (var line in boundary.ExplodeToLines())
        {
            var length = line.Length();
            if (length < MinimumSegmentLength)
            {
                continue;
            }
            var vector = line.ToVector();
            numerator += WrapToQuarterTurn(Math.Atan2(vector.Y, vector.X)) * length;
            denominator += length;
        }
        // Returns 0 when no side is long enough to measure.
        return denominator < MinimumSegmentLength ? 0 : -(numerator / denominator);
    }

    private static bool IsRectilinearApproximately(PFPolygon boundary)
    {
        var alignment = ComputeAxisAlignmentRotation(boundary);
        var threshold = Math.Atan(MaximumRectilinearResidual);
        var hasMeasurableSides = false;
        foreach (var line in boundary.ExplodeToLines())
        {
            if (line.Length() < MinimumSegmentLength)
            {
                continue;
            }
            hasMeasurableSides = true;
            var vector = line.ToVector();
            // Each side must lie within the threshold of an axis after the common correction. A
            // side 0.02 rad off the others fails.
            if (Math.Abs(WrapToQuarterTurn(Math.Atan2(vector.Y, vector.X) + alignment)) > threshold)
            {
                return false;
            }
        }
        // A polygon made only of negligible sides is rejected.
        return hasMeasurableSides;
    }

    private static double WrapToQuarterTurn(double angle)
    {
        const double quarterTurn = Math.PI / 2;
        // C# % keeps the dividend's sign, so both corrections are needed. Example: 1.0 % (π/2) =
        // 1.0, which exceeds π/4 and becomes about -0.571.
        var residual = angle % quarterTurn;
        if (residual > quarterTurn / 2)
        {
            residual -= quarterTurn;
        }
        else if (residual < -quarterTurn / 2)
        {
            residual += quarterTurn;
        }
        return residual;
    }

    private static void SnapToAxes(PFPolygon boundary)
    {
        var original = boundary.Points;
        var xParents = Enumerable.Range(0, original.Length).ToArray();
        var yParents = Enumerable.Range(0, original.Length).ToArray();
        for (var index = 0; index < original.Length; index++)
        {
            // The modulo includes the closing edge from the last vertex back to the first.
            var next = (index + 1) % original.Length;
            var horizontalDelta = Math.Abs(original[next].X - original[index].X);
            var verticalDelta = Math.Abs(original[next].Y - original[index].Y);
            // A mostly horizontal edge joins its endpoints into a shared-Y group, otherwise into a
            // shared-X group; a tie counts as horizontal. Chains of such edges form one group.
            Union(horizontalDelta >= verticalDelta ? yParents : xParents, index, next);
        }
        var snappedX = AverageCoordinates(original, xParents, point => point.X);
        var snappedY = AverageCoordinates(original, yParents, point => point.Y);
        // Each vertex takes its X group's average X and its Y group's average Y. For example, edge
        // (0,0)-(1000,3) gives both points Y equal to 1.5 rounded by ToRoundedLong.
        boundary.Points = original.Select((_, index) => new IntPoint(snappedX[index], snappedY[index])).ToArray();
    }

    private static long[] AverageCoordinates(IReadOnlyList<IntPoint> points, int[] parents, Func<IntPoint, long> coordinate)
    {
        var averages = points
            .Select((point, index) => new { Root = Find(parents, index), Coordinate = coordinate(point) })
            .GroupBy(item => item.Root)
            .ToDictionary(group => group.Key, group => Utils.Common.ToRoundedLong(group.Average(item => item.Coordinate)));
        // Each index is mapped back to the rounded average of its group.
        return Enumerable.Range(0, points.Count).Select(index => averages[Find(parents, index)]).ToArray();
    }

    private static int Find(int[] parents, int index)
    {
        while (parents[index] != index)
        {
            // Path halving: each step points a node at its grandparent, which shortens later
            // lookups.
            parents[index] = parents[parents[index]];
            index = parents[index];
        }
        return index;
    }

    private static void Union(int[] parents, int first, int second)
    {
        var firstRoot = Find(parents, first);
        var secondRoot = Find(parents, second);
        if (firstRoot != secondRoot)
        {
            // The second root is hung under the first, with no ranking by size.
            parents[secondRoot] = firstRoot;
        }
    }
}
