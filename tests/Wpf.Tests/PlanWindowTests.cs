using System.Reflection;
using ClipperLib;
using Dorvomex.Entities;
using Dorvomex.RevitAsset;
using Dorvomex.RevitAsset.Asset;
using Dorvomex.RevitAsset.Filter;
using Geometry;
using Geometry.Float;
using Xunit;

namespace Wpf.Tests;

/// <summary>
/// The plan window's model steps, as PlanFitWindow and MainWindow's handlers join them, on the WPF
/// assembly loaded by path (WPF itself cannot run here, and no step below touches a WPF type).
/// </summary>
public class PlanWindowTests
{
    private static readonly Assembly Wpf = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "WPF.dll"));

    static PlanWindowTests()
    {
        // The plan model loads and the window saves the user's settings under the config folder.
        var home = Directory.CreateTempSubdirectory("wpf-tests").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
    }

    private static object Call(object target, string name, params object[] args) =>
        target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Single(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(target, args);

    /// <summary>
    /// What PlanFitWindow does before InitAll: a ModelFit over a PlanModelFit of the picked input
    /// (a 10 m x 8 m zone, facade along y = 0, entrance on the far side), then FindPlans.
    /// </summary>
    private static (object model, dynamic planModel) FittedModel()
    {
        var boundary = new PFPolygon(new[] { new IntPoint(0, 0), new IntPoint(10000, 0), new IntPoint(10000, 8000), new IntPoint(0, 8000) });
        var facades = new List<PFPolyline> { new(new[] { new IntPoint(0, 0), new IntPoint(10000, 0) }) };
        var planModel = Activator.CreateInstance(Wpf.GetType("WPF.Model.PlanModelFit")!,
            boundary, facades, new List<PFPoint> { new(5000, 8000) }, new List<PFLine>(), true, null)!;
        var model = Activator.CreateInstance(Wpf.GetType("WPF.Model.ModelFit")!, planModel)!;
        var found = (Tuple<bool, string>)Call(planModel, "FindPlans");
        Assert.True(found.Item1, found.Item2);
        return (model, planModel);
    }

    [Fact]
    public void NextPlanStepsThroughTheFittedPlansAndUndoRedoFollow()
    {
        var (model, planModel) = FittedModel();
        Assert.True(planModel.Plans.Count >= 2);
        Assert.Same(planModel.Plans[0], planModel.plan);

        Call(model, "JumpToNewPlan", true);
        Assert.Equal(1, (int)planModel.PlanIndex);
        Assert.Same(planModel.Plans[1], planModel.plan);

        // Plan steps are atomic: undo and redo ask for no refit.
        Assert.False((bool)Call(model, "Undo"));
        Assert.Equal(0, (int)planModel.PlanIndex);
        Assert.Same(planModel.Plans[0], planModel.plan);
        Assert.False((bool)Call(model, "Undo"));
        Assert.False((bool)Call(model, "Redo"));
        Assert.Same(planModel.Plans[1], planModel.plan);
        Assert.False((bool)Call(model, "Redo"));

        // Previous at the first plan stays there.
        Call(model, "JumpToNewPlan", false);
        Call(model, "JumpToNewPlan", false);
        Assert.Equal(0, (int)planModel.PlanIndex);
    }

    [Fact]
    public void ChangeDoorMovesTheEntranceOntoItsOptionAndUndoRedoMoveItBack()
    {
        var (model, planModel) = FittedModel();
        Plan plan = planModel.plan;
        // The rooms that get "Change Door" in the window's room menu.
        int roomIndex = Enumerable.Range(0, plan.Rooms.Length).First(i =>
            i != plan.EntranceRoomIndex && plan.Rooms[i].Entrance != null && plan.Rooms[i].DoorDesigner.DoorOptions.Count > 0);
        var room = plan.Rooms[roomIndex];
        var oldPoint = room.Entrance.Point.ToIntPoint();
        // The option end farthest from the present door, nudged off the line: the door snaps onto it.
        var line = room.DoorDesigner.DoorOptions.Select(o => o.Line).SelectMany(l => new[] { l.Start(), l.End() })
            .OrderByDescending(p => Geo.Distance(p, oldPoint)).First();
        var picked = new IntPoint(line.X + 40, line.Y + 40);

        Call(model, "ReplaceDoor", picked, roomIndex);
        var newPoint = plan.Rooms[roomIndex].Entrance.Point.ToIntPoint();
        Assert.True(Geo.Distance(newPoint, oldPoint) > 100);
        Assert.True(Geo.Distance(newPoint, line) < 100);

        Call(model, "Undo");
        Assert.Equal(oldPoint, plan.Rooms[roomIndex].Entrance.Point.ToIntPoint());
        Call(model, "Redo");
        Assert.Equal(newPoint, plan.Rooms[roomIndex].Entrance.Point.ToIntPoint());
    }

    [Fact]
    public void ChangeFunctionReplacesTheRoomAndUndoRestoresItsFunctionAndFurniture()
    {
        var (model, planModel) = FittedModel();
        Plan plan = planModel.plan;
        int roomIndex = Enumerable.Range(0, plan.Rooms.Length).First(i => plan.Rooms[i].RoomFunction == "Bed");
        var oldFurniture = plan.Rooms[roomIndex].FurnitureDesigner.FurnitureOptions;

        Assert.True((bool)Call(model, "ReplaceRoomFunction", roomIndex, "Storage"));
        Assert.Equal("Storage", plan.Rooms[roomIndex].RoomFunction);

        Call(model, "Undo");
        Assert.Equal("Bed", plan.Rooms[roomIndex].RoomFunction);
        Assert.Same(oldFurniture, plan.Rooms[roomIndex].FurnitureDesigner.FurnitureOptions);
        Call(model, "Redo");
        Assert.Equal("Storage", plan.Rooms[roomIndex].RoomFunction);
    }

    [Fact]
    public void AFitSliderChangeRefitsAndItsUndoRefitsWithTheOldValue()
    {
        var (model, planModel) = FittedModel();
        int before = planModel.Plans.Count;
        Assert.True(before > 1);

        // What Settings_PropertyChanged does when the amount slider's drag completes.
        int old = planModel.Settings.AmountPlansFit;
        planModel.Settings.AmountPlansFit = 1;
        Call(model, "ReFitAfterFitPreferenceChange", old, "AmountPlansFit");
        Assert.Single(planModel.Plans);

        // A refit change is not atomic: undo restores the setting, refits and asks for a redraw.
        Assert.True((bool)Call(model, "Undo"));
        Assert.Equal(old, (int)planModel.Settings.AmountPlansFit);
        Assert.Equal(before, (int)planModel.Plans.Count);
        Assert.True((bool)Call(model, "Redo"));
        Assert.Single(planModel.Plans);
    }

    [Fact]
    public void UndoingARefitReplaysTheEditMadeJustBeforeIt()
    {
        var (model, planModel) = FittedModel();
        int amount = planModel.Settings.AmountPlansFit;
        Call(model, "ReFitAfterFitPreferenceChange", amount, "AmountPlansFit");
        Plan plan = planModel.plan;
        int roomIndex = Enumerable.Range(0, plan.Rooms.Length).First(i => plan.Rooms[i].RoomFunction == "Bed");
        Assert.True((bool)Call(model, "ReplaceRoomFunction", roomIndex, "Storage"));
        Call(model, "ReFitAfterFitPreferenceChange", amount, "AmountPlansFit");

        // Undo refits, then replays the function change that came after the earlier refit.
        Assert.True((bool)Call(model, "Undo"));
        Assert.Equal("Storage", ((Plan)planModel.plan).Rooms[roomIndex].RoomFunction);
    }

    [Fact]
    public void ClickingARoomWithOneFurnitureOptionAddsOptionsAndUndoKeepsTheFirst()
    {
        var (model, planModel) = FittedModel();
        Plan plan = planModel.plan;
        int roomIndex = Enumerable.Range(0, plan.Rooms.Length).First(i => plan.Rooms[i].FurnitureDesigner.FurnitureOptions.Count == 1);
        var designer = plan.Rooms[roomIndex].FurnitureDesigner;

        // RoomBoundary_MouseLeftButtonUp in fit mode with a single option.
        Call(model, "AddFurnitureOptions", roomIndex);
        Assert.True(designer.FurnitureOptions.Count > 1);
        Assert.Equal(1, designer.PreferredFurnitureOption);

        Call(model, "Undo");
        Assert.Single(designer.FurnitureOptions);
        Assert.Equal(0, designer.PreferredFurnitureOption);
    }

    /// <summary>
    /// The Fit Revit Asset window's search: a 6 m x 4 m asset with one bedroom and one with two, in
    /// their file's coordinates (mm), fitted into a 4 m x 6 m input with the one-bedroom filter on.
    /// </summary>
    [Fact]
    public void AssetFitTurnsTheFilteredAssetOntoTheInputAndItsTransformMapsTheFileOntoIt()
    {
        static Polygon2D Rect(double x, double y, double w, double h) =>
            new(new[] { new Point2D(x, y), new Point2D(x + w, y), new Point2D(x + w, y + h), new Point2D(x, y + h) });
        static Asset MakeAsset(int beds) => new("a.rvt", new List<long> { 1 }, 0, 0, 0, 2024,
            new FitGeometry(Rect(100000, 50000, 6000, 4000), new List<Polyline2D>(), new List<Polyline2D> { new(new[] { new Point2D(103000, 49950), new Point2D(104000, 49950) }) }),
            new AssetDrawing(), "a.rvt", DateTime.Now,
            Enumerable.Range(0, beds).Select(i => new RevitRoom(new Polygon2DWithHoles(Rect(100000 + 3000 * i, 50000, 3000, 4000), new List<Polygon2D>()), "Bed")).ToList());
        var library = new Library(new([MakeAsset(1), MakeAsset(2)]));
        var filters = new FilterManager();
        filters.GenerateRoomFilters(library);
        filters.RoomFilters.Single().AmountFilters.Single(f => f.Amount == 1).On = true;

        var boundary = new PFPolygon(new[] { new IntPoint(0, 0), new IntPoint(4000, 0), new IntPoint(4000, 6000), new IntPoint(0, 6000) });
        dynamic planModel = Activator.CreateInstance(Wpf.GetType("WPF.Model.PlanModelFit")!,
            boundary, new List<PFPolyline>(), new List<PFPoint>(), new List<PFLine>(), true, library)!;
        planModel.AssetFilterManager = filters;
        Assert.True(((Tuple<bool, string>)Call(planModel, "FindPlans")).Item1);

        // One plan per mirror state of the one-bedroom asset, both landing on the input.
        Assert.Equal(2, (int)planModel.Plans.Count);
        foreach (Plan plan in planModel.Plans)
        {
            var reference = plan.AssetPlan.AssetReference;
            Assert.Equal(0, reference.AssetIndex);
            Assert.Equal(1, reference.Score, 6);
            var box = plan.AssetPlan.Asset.FitGeometry.Boundary.MakeBoundingBox();
            Assert.Equal(new[] { 0.0, 4000, 0, 6000 }, new[] { box.X.Min, box.X.Max, box.Y.Min, box.Y.Max }.Select(v => Math.Round(v, 6)));

            // What the bake does to the file's elements: mirror x, turn about the origin, then move.
            var t = reference.Transform;
            var p = new Point2D(t.MirrorYZ ? -100000 : 100000, 50000);
            p.Rotate(t.Rotation);
            Assert.True((p + t.Translation).AlmostEquals(plan.AssetPlan.Asset.FitGeometry.Boundary.Points[0], 1e-6));
        }
        Assert.Equal(100000, library.Assets[0].FitGeometry.Boundary.Points[0].X);
    }
}
