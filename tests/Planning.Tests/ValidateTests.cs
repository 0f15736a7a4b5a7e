/*
 * FindPlans.Compute rejects a bad outline with a feedback message and no plans, even when given an
 * empty library. The first row's outline has a slanted edge from (8000, 0) to (7000, 6000), so it
 * is not orthogonal. The second row's outline is 3 m x 3 m, which is 9 m², under the 10 m²
 * minimum.
 */
using System.Linq;
using ClipperLib;
using Geometry;
using Geometry.Float;
using Planning;
using Xunit;

namespace Planning.Tests;

public class ValidateTests
{
    [Theory]
    [InlineData("The boundary must be orthogonal.", 0, 0, 8000, 0, 7000, 6000, 0, 6000)]
    [InlineData("The boundary is too small: it needs at least 10 m².", 0, 0, 3000, 0, 3000, 3000, 0, 3000)]
    public void FindPlansRefusesAnInputTheValidationRejects(string message, long x0, long y0, long x1, long y1, long x2, long y2, long x3, long y3)
    {
        var boundary = new PFPolygon(new[] { new IntPoint(x0, y0), new IntPoint(x1, y1), new IntPoint(x2, y2), new IntPoint(x3, y3) });
        var floatBoundary = new Polygon2D(boundary.Points.Select(p => new Point2D(p.X, p.Y)));

        var result = new FindPlans(boundary, new[] { new PFPoint(1000, 0) }, new PFLine[0], new PFPolyline[0],
            new Dorvomex.PlanLibrary.Planlibrary(new Dorvomex.Library.LibraryFloorplan[0]), new Filters.PlanFilter(), floatBoundary).Compute();

        Assert.Equal(message, result.Feedback);
        Assert.Empty(result.Plans);
    }
}
