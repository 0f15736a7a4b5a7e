using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClipperLib;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Furnishing.Entities;
using Dorvomex.Library;
using Dorvomex.PlanLibrary;
using Dorvomex.PlanLibrary.Meta;
using Geometry;
using Geometry.Float;
using Newtonsoft.Json;
using Planning;
using Utils;
using Xunit;

namespace Planning.Tests;

public class FindPlansTests
{
    internal static PFPolygon Rectangle(long x0, long y0, long x1, long y1) => new PFPolygon(new[]
    {
        new IntPoint(x0, y0), new IntPoint(x1, y0), new IntPoint(x1, y1), new IntPoint(x0, y1)
    });

    static Polygon2D Float(PFPolygon polygon) => new Polygon2D(polygon.Points.Select(p => new Point2D(p.X, p.Y)));

    static FurnitureSet NoFurniture() => new FurnitureSet(new List<FurniturePoint>(), new List<FurnitureLine>(), new List<FurnitureCorner>());

    /// <summary>
    /// A 6 m x 4 m library plan: circulation left of an internal wall at x = 3000, bedroom right of
    /// it, entrance at (1500, 0) on the facade along the bottom, one door in the wall.
    /// </summary>
    static Planlibrary OnePlanLibrary()
    {
        var plan = new LibraryFloorplan(
            new FurniturePoint(new PFPoint(1500, 0), FurnitureType.DoorEntrance),
            Rectangle(0, 0, 6000, 4000),
            new[] { new PFPolyline(new[] { new IntPoint(0, 0), new IntPoint(6000, 0) }) },
            new[]
            {
                new Dorvomex.Library.Room("Circulation", Rectangle(0, 0, 3000, 4000), new List<FurnitureSet> { NoFurniture() }),
                new Dorvomex.Library.Room("Bed", Rectangle(3000, 0, 6000, 4000), new List<FurnitureSet> { NoFurniture() }),
            },
            new[] { new PFPolyline(new[] { new IntPoint(3000, 0), new IntPoint(3000, 4000) }) },
            new PFPolyline[0],
            new[] { new FurniturePoint(new PFPoint(3000, 2000), FurnitureType.Door) },
            new Meta(0, Country.NL, "", true, false) { External = true });
        var library = new Planlibrary(new[] { plan });
        library.CreateIndexer();
        return library;
    }

    [Fact]
    public void LibraryPlanIsTurnedMirroredSnappedAndScaledOntoTheInput()
    {
        // The input stands upright (4.1 m x 6.2 m) with its facade on the left and the entrance
        // low on that side: only the library plan mirrored and turned three quarters puts both
        // there, and it has to grow by 2.5 % and 3.3 % to fill the outline.
        var directory = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(directory, "lib.txt"), Encryption.Encrypt(JsonConvert.SerializeObject(OnePlanLibrary())));
        var boundary = Rectangle(0, 0, 4100, 6200);
        var facade = new PFPolyline(new[] { new IntPoint(0, 6200), new IntPoint(0, 0) });

        var result = new FindPlans(boundary, new[] { new PFPoint(0, 1550) }, new PFLine[0], new[] { facade },
            directory, Float(boundary), "lib.txt").Compute();
        Directory.Delete(directory, true);

        Assert.Equal("Successful", result.Feedback);
        var best = result.Plans.First();
        Assert.True(best.Boundary.MakeBoundingBox().Same(boundary.MakeBoundingBox()));
        // The score is the scaled plan's, which fills the outline.
        Assert.True(best.Meta.FitScore > 0.99);
        Assert.True(best.Entrance.Point.Distance(new PFPoint(0, 1550)) < 50);
        var bed = best.Rooms.Single(r => r.RoomFunction == "Bed").Boundary.MakeBoundingBox();
        Assert.Equal((0L, 4100L), (bed.X.Va, bed.X.Vb));
        Assert.InRange(bed.Y.Va, 3050, 3150);
        Assert.Equal(6200, bed.Y.Vb);
    }

    [Fact]
    public void LibraryPlansOutOfReachOfTheAllowedScalingAreFilteredOut()
    {
        // 8 m x 12.4 m is twice the library plan: no scaling within 0.98 to 1.05 reaches it.
        var boundary = Rectangle(0, 0, 8000, 12400);
        var result = new FindPlans(boundary, new[] { new PFPoint(0, 3100) }, new PFLine[0], new PFPolyline[0],
            OnePlanLibrary(), new Filters.PlanFilter(), Float(boundary)).Compute();

        Assert.Equal("Successful", result.Feedback);
        Assert.Empty(result.Plans);
    }

    [Fact]
    public void ATurnedInputIsFittedInItsOwnFrameAndTurnsBackByMinusItsRotation()
    {
        // The same upright outline turned by 30 degrees about the origin. Plans come in the frame
        // turned onto the axes; turned back by -Input.Rotation, as the callers do, the plan lies on
        // the outline with its entrance next to the given one.
        var boundary = Rectangle(0, 0, 4100, 6200);
        var entrance = new PFPoint(0, 1550);
        var angle = Math.PI / 6;
        boundary.Rotate(Geo.origin, angle);
        entrance.Rotate(Geo.origin, angle);

        var findPlans = new FindPlans(boundary, new[] { entrance }, new PFLine[0], new PFPolyline[0],
            OnePlanLibrary(), new Filters.PlanFilter(), Float(boundary));
        var best = findPlans.Compute().Plans.First();
        best.Rotate(Geo.origin, -findPlans.Input.Rotation);

        Assert.True(best.Entrance.Point.Distance(entrance) < 50);
        Assert.InRange(Math.Abs(best.Boundary.Area()), 0.99 * 4100 * 6200, 1.01 * 4100 * 6200);
        Assert.True(best.Boundary.Points.All(p => boundary.Distance(p) < 10));
    }
}
