using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Dorvomex;
using Dorvomex.DoorPlacing;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Geometry;
using Xunit;

namespace Dorvomex.Tests;

public class DoorOptionTests
{
    private static PFPolygon Rectangle(long x0, long y0, long x1, long y1) => new PFPolygon(new[]
    {
        new IntPoint(x0, y0), new IntPoint(x1, y0), new IntPoint(x1, y1), new IntPoint(x0, y1)
    });

    /// <summary>
    /// A 6 m x 4 m outline split by one internal wall at x = 3000, entrance on the left room's
    /// bottom edge; the left room is circulation, the right one takes the given function.
    /// </summary>
    internal static Plan TwoRoomPlan(string otherFunction)
    {
        var outline = Rectangle(0, 0, 6000, 4000);
        var wall = new PFPolyline(new[] { new IntPoint(3000, 0), new IntPoint(3000, 4000) });
        var facade = new PFPolyline(new[] { new IntPoint(0, 0), new IntPoint(6000, 0) });
        var input = new ParseInput(outline, new[] { wall }, new[] { facade }, new IntPoint(1500, 0));
        var plan = input.MakePlanGeometry(false,
            new List<string> { "Circulation", otherFunction },
            new List<PFPolygon> { Rectangle(0, 0, 3000, 4000), Rectangle(3000, 0, 6000, 4000) });
        Assert.True(plan.Meta.ParsedInputToRoomsCorrectly);
        return plan;
    }

    [Fact]
    public void BedroomGetsOneDoorLineOnTheSharedWallShrunkByHalfADoorAndTheExteriorWalls()
    {
        var plan = TwoRoomPlan("Bed");
        DoorPlacer.ComputeDoorOptions(plan);

        var circulation = plan.Rooms.ToList().FindIndex(r => r.RoomFunction == "Circulation");
        var bed = plan.Rooms.Single(r => r.RoomFunction == "Bed");
        Assert.Equal(circulation, plan.EntranceRoomIndex);
        var option = Assert.Single(bed.DoorDesigner.DoorOptions);
        Assert.Equal("Circulation", option.ConnectingRoomFunction);
        Assert.Equal(circulation, option.IndexConnectingRoom);
        // Both ends of the 4000 wall touch the outline: 900 / 2 + 200 / 2 off each end.
        var ys = new[] { option.Line.Start().Y, option.Line.End().Y }.OrderBy(y => y).ToArray();
        Assert.All(new[] { option.Line.Start().X, option.Line.End().X }, x => Assert.Equal(3000, x));
        Assert.Equal(new long[] { 550, 3450 }, ys);
    }

    [Fact]
    public void RoomTrainingDataIsCutFromThePlanItIsGiven()
    {
        var plan = TwoRoomPlan("Bed");

        var points = new PlanRaster().CreateTrainingDataPlan(plan).ToList();

        // Circulation and bed are both learned; each slice is 4 grid sizes x 6 channels x 16 x 16
        // and has cells set.
        Assert.Equal(2, points.Count);
        Assert.All(points, p => Assert.Equal(4 * 6 * 16 * 16, p.Core.Data.Length));
        Assert.All(points, p => Assert.Contains((byte)1, p.Core.Data));
    }

    [Fact]
    public void ShaftGetsNoDoorOptions()
    {
        var plan = TwoRoomPlan("Shaft");
        DoorPlacer.ComputeDoorOptions(plan);

        Assert.Empty(plan.Rooms.Single(r => r.RoomFunction == "Shaft").DoorDesigner.DoorOptions);
    }
}
