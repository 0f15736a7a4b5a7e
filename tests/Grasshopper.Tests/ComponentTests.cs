/*
 * Builds one plan lazily, shared by every test: a 6 m x 4 m outline parsed in millimetres, given
 * doors and furniture by MakePlan, then passed through Fit.FitPlansBatch with a boundary and
 * entrance in meters. Each test loads a component from the TorbeFenGH assembly by nickname, sets
 * inputs by index on a HostSolve, runs it, and checks outputs by index and the error messages of
 * the last run. The DimFilter and Activate tests check the messages of refused input; Activate
 * also redirects the config folder to a temporary one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClipperLib;
using Dorvomex;
using Dorvomex.PlanFiltering;
using Geometry;
using Grasshopper.Host;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Xunit;
using Transform = Rhino.Geometry.Transform;

namespace TorbeFenGH.Tests;

/// <summary>
/// Each component run through its solve by the stand-in host, as the example does. The plan is a
/// 6 m x 4 m outline (circulation left of a wall at x = 3000, bedroom right of it) given its doors
/// and furniture by the project's models, then taken by Fit into meters.
/// </summary>
public class ComponentTests
{
    /// <summary>
    /// Built on first access, so the model directory and open document are set once, before any
    /// test uses the plan.
    /// </summary>
    static readonly Lazy<GHPlan> Plan = new Lazy<GHPlan>(() =>
    {
        // MakePlan types the rooms, which loads models from this folder; it must be set before
        // parsing.
        Dorvomex.Settings.HP.modelDirectory = Path.Combine(AppContext.BaseDirectory, "Models") + Path.DirectorySeparatorChar;
        static PFPolygon Rect(long x0, long y0, long x1, long y1) => new PFPolygon(new[] { new IntPoint(x0, y0), new IntPoint(x1, y0), new IntPoint(x1, y1), new IntPoint(x0, y1) });
        var plan = new ParseInput(Rect(0, 0, 6000, 4000), new[] { new PFPolyline(new[] { new IntPoint(3000, 0), new IntPoint(3000, 4000) }) },
                new[] { new PFPolyline(new[] { new IntPoint(0, 0), new IntPoint(6000, 0) }) }, new IntPoint(1500, 0))
            .MakePlan(false, new List<string> { "Circulation", "Bed" }, new List<PFPolygon> { Rect(0, 0, 3000, 4000), Rect(3000, 0, 6000, 4000) });
        // Sets the open document that the plugin's tolerance, unit and block calls use; it stays
        // set for every later test.
        RhinoDoc.ActiveDoc = new RhinoDoc();
        var boundary = new GH_Structure<GH_Curve>();
        // Closed 6 x 4 outline in meters, the millimetre outline scaled by 1/1000; path 0 pairs it
        // with the entrance on path 0.
        boundary.Append(new GH_Curve(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(6, 0, 0), new Point3d(6, 4, 0), new Point3d(0, 4, 0), new Point3d(0, 0, 0) })), new GH_Path(0));
        var entrance = new GH_Structure<IGH_GeometricGoo>();
        entrance.Append(new GH_Point(new Point3d(1.5, 0, 0)), new GH_Path(0));
        // No curves go in the third structure. [0].Item1[0] takes the first plan of the first
        // batch result.
        return Fit.FitPlansBatch(boundary, entrance, new GH_Structure<GH_Curve>(), UnitSystem.Meters,
            new[] { new Planning.Result(new List<Dorvomex.Entities.Plan> { plan }, "Successful") })[0].Item1[0];
    });

    static (GH_Component, HostSolve) Component(string nickName)
    {
        // Single throws when no component, or more than one, has the nickname.
        var component = HostSolve.LoadComponents(typeof(TorbeFenGHInfo).Assembly).Single(c => c.NickName == nickName);
        return (component, new HostSolve(component));
    }

    /// <summary>
    /// Error-level messages of the component's last run only.
    /// </summary>
    static IList<string> Errors(GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Error);

    [Fact]
    public void DeconstructPlanGivesTheWallsRoomsAndTheDoorAndFurnitureBlocks()
    {
        var (component, solve) = Component("DePlan");
        // Run returns true when the solve succeeded.
        Assert.True(solve.SetInput(0, Plan.Value).Run());

        Assert.Empty(Errors(component));
        Assert.Equal(2, solve.OutputList(0).Count);   // the wall at x = 3 m, cut by the door
        // Output 7 holds the rooms in plan order.
        Assert.Equal(new[] { "Room (Circulation)", "Room (Bed)" }, solve.OutputList(7).Select(r => r.ToString()));
        Assert.Contains("TorbeFen_Door_2D", solve.OutputList(8).Cast<BlockInstance>().Select(b => b.Name));
        Assert.Contains("TorbeFen_Bed_2D", solve.OutputList(9).Cast<BlockInstance>().Select(b => b.Name));
    }

    [Fact]
    public void DeconstructRoomGivesItsOutlineFunctionAndOnlyTheFurnitureInsideIt()
    {
        var (component, solve) = Component("DeRoom");
        // Index 1 is the bedroom, the room right of the wall.
        var bed = Plan.Value.Rooms[1];
        Assert.True(solve.SetInput(0, bed).Run());

        Assert.Equal("Bed", solve.Output(2));
        var outline = ((Curve)solve.Output(0)).ToString();
        Assert.Contains("(3,0,0)", outline);
        Assert.Contains("(6,4,0)", outline);
        var blocks = solve.OutputList(3).Cast<BlockInstance>().ToList();
        Assert.Contains(blocks, b => b.Name == "TorbeFen_Bed_2D");
        // M03 is the x translation; every block lies right of x = 3, so no circulation furniture
        // is included.
        Assert.All(blocks, b => Assert.True(b.Transform.M03 > 3));
        // A room of the plain kind carries no blocks.
        solve.SetInput(0, new RhinoUtils.RhinoRoom(bed.Centroid, bed.Area, bed.Curve, bed.InteriorCurve, "Bed")).Run();
        Assert.Empty(solve.OutputList(3));
    }

    [Fact]
    public void DeconstructBlockInstanceGivesItsNameAndTransform()
    {
        var (component, solve) = Component("DeBlock");
        var bed = Plan.Value.FurnitureBlockInstances.Single(b => b.Name == "TorbeFen_Bed_2D");
        Assert.True(solve.SetInput(0, bed).Run());

        Assert.Equal("TorbeFen_Bed_2D", solve.Output(0));
        var transform = (Transform)solve.Output(1);
        Assert.InRange(transform.M03, 3, 6);   // placed in the bedroom, in meters
        Assert.InRange(transform.M13, 0, 4);
    }

    [Fact]
    public void DeconstructionsReportAMissingOrWrongInput()
    {
        var (plan, planSolve) = Component("DePlan");
        // A null input gives only the validity error. A string gives the conversion error first,
        // then the same validity error.
        planSolve.SetInput(0, null).Run();
        Assert.Equal(new[] { "Plan is not valid" }, Errors(plan));
        planSolve.SetInput(0, "a plan").Run();
        Assert.Equal(new[] { "Data conversion failed from String to GHPlan", "Plan is not valid" }, Errors(plan));

        var (room, roomSolve) = Component("DeRoom");
        roomSolve.SetInput(0, null).Run();
        Assert.Equal(new[] { "Room is not valid" }, Errors(room));

        // An empty item is passed over without a message.
        var (block, blockSolve) = Component("DeBlock");
        // For DeBlock a null item is not an error: Run succeeds and output 0 stays empty.
        Assert.True(blockSolve.SetInput(0, null).Run());
        Assert.Empty(Errors(block));
        Assert.Empty(blockSolve.OutputList(0));
    }

    [Fact]
    public void DimensionalFilterIsMadeFromTheFunctionAndTheLimitsGiven()
    {
        var (component, solve) = Component("DimFilter");
        // Input 2, the maximum area, is left unset and comes out null; the function is trimmed and
        // lowercased to "bed".
        Assert.True(solve.SetInput(0, " Bed ").SetInput(1, 9.0).SetInput(3, 2400.0).Run());

        var filter = Assert.IsType<DimensionalFilter>(solve.Output(0));
        Assert.Equal(("bed", 9.0, (double?)null, 2400.0), (filter.NormalizedRoomFunction, filter.MinAreaSquareMeters.Value, filter.MaxAreaSquareMeters, filter.MinDimensionMillimeters.Value));
    }

    [Fact]
    public void DimensionalFilterRefusesABlankFunctionBadNumbersAndCrossedAreas()
    {
        var (component, solve) = Component("DimFilter");
        solve.SetInput(0, "  ").Run();
        Assert.Equal(new[] { "Provide a room function." }, Errors(component));

        // Both bad numbers are reported in the same run, in input order, and no filter is output.
        solve.SetInput(0, "Bed").SetInput(1, -1.0).SetInput(3, double.NaN).Run();
        Assert.Equal(new[] { "Min Area must be a non-negative number.", "Min Dimension must be a non-negative number." }, Errors(component));
        Assert.Empty(solve.OutputList(0));

        // Input 0 keeps "Bed" from the previous run; a minimum of 12 above a maximum of 9 is
        // refused.
        solve.SetInput(1, 12.0).SetInput(2, 9.0).SetInput(3, 2400.0).Run();
        Assert.Equal(new[] { "Min Area cannot be larger than Max Area." }, Errors(component));
    }

    [Fact]
    public void ActivateRefusesABadEmailAndEndsInTheCheckRefusalWithNoLicenceServer()
    {
        var appData = Directory.CreateTempSubdirectory().FullName;
        // Redirects the config folder so any licence file would land under appData/TorbeFen.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        var (component, solve) = Component("Activate License");

        // The bad email is refused before anything is written, as the next assertion checks.
        solve.SetInput(0, "Ann Example").SetInput(1, "Example Co").SetInput(2, "ann.example").Run();
        Assert.Equal(new[] { "Email is not in the right format" }, Errors(component));
        Assert.False(File.Exists(Path.Combine(appData, "TorbeFen", "license.txt")));

        solve.SetInput(2, "ann@example.com").Run();
        Assert.Equal(new[] { "Couldn't validate license, please try again." }, Errors(component));
        // After the refused activation, a licence check with argument 5 is still not ok.
        Assert.False(new PluginUtils.Check("TorbeFen").CheckLicense(5).Ok);
        Directory.Delete(appData, true);
    }
}
