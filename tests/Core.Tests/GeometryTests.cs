/*
 * Checks the integer geometry helpers on 1000-unit squares: signed area, endpoint intersection of
 * diagonal segments, rotation to a vector, Clipper intersection, difference and union, and
 * offsets.
 */
using System.Linq;
using ClipperLib;
using Geometry;
using Xunit;

namespace Core.Tests;

public class GeometryTests
{
    /// <summary>
    /// Corners run counter-clockwise from (x, y), so the area is positive.
    /// </summary>
    private static PFPolygon Square(long x, long y, long size) => new PFPolygon(new[]
    {
        new IntPoint(x, y), new IntPoint(x + size, y), new IntPoint(x + size, y + size), new IntPoint(x, y + size)
    });

    [Fact]
    public void AreaIsSignedCounterClockwisePositive()
    {
        var square = Square(0, 0, 1000);
        Assert.Equal(1_000_000, square.Area());
        var clockwise = new PFPolygon(square.Points.Reverse());
        Assert.Equal(-1_000_000, clockwise.Area());
    }

    [Fact]
    public void DiagonalSegmentsTouchingAtAnEndpointIntersectInEitherOrder()
    {
        var a = new PFLine(0, 0, 10, 10);
        var b = new PFLine(10, 10, 20, 0);
        // Touching only at (10, 10) still counts as an intersection and returns that point,
        // whichever segment calls Intersects.
        Assert.Equal(Tuple.Create(true, new IntPoint(10, 10)), a.Intersects(b));
        Assert.Equal(Tuple.Create(true, new IntPoint(10, 10)), b.Intersects(a));
    }

    [Fact]
    public void RotationToVectorTurnsNegativeAnglesClockwise()
    {
        var vector = Geo.RotationToVector(-Math.PI / 2);
        Assert.Equal((1, 0), (vector.X, vector.Y));
    }

    [Fact]
    public void IntersectionDifferenceAndUnionOfOverlappingSquares()
    {
        var a = Square(0, 0, 1000);
        // b covers x 500..1500, so the overlap is 500 x 1000 = 500,000. a minus b is the same
        // size, and the union is 1500 x 1000.
        var b = Square(500, 0, 1000);

        var intersection = a.ClipIntersection(b).ToList();
        Assert.Single(intersection);
        Assert.Equal(500_000, intersection[0].Area());

        var difference = a.ClipDifference(b).ToList();
        Assert.Single(difference);
        Assert.Equal(500_000, difference[0].Area());

        var union = new[] { a, b }.Union().ToList();
        Assert.Single(union);
        Assert.Equal(1_500_000, union[0].Area());
    }

    [Fact]
    public void OffsetGrowsAndShrinksWithSharpCorners()
    {
        var square = Square(0, 0, 1000);
        // 100 on every side gives 1200 x 1200 only with square corners. An inward offset of 600
        // removes more than half of the 1000 width, so nothing is left.
        var grown = square.Offset(100);
        Assert.Single(grown);
        Assert.Equal(1200 * 1200, grown[0].Area());
        Assert.Empty(square.Offset(-600));
    }
}
