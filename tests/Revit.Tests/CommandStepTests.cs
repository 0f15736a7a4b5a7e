using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ClipperLib;
using Dorvomex.Furnishing;
using Dorvomex.RevitAsset.Asset;
using Dorvomex.Settings;
using Geometry;
using JalneTix;
using JalneTix.Shared;
using PluginUtils;
using Xunit;
using RevitTransform = Autodesk.Revit.DB.Transform;

namespace Revit.Tests;

/// <summary>
/// The steps the commands take behind the licence check (RevitBaseCommand runs CommandLogic only
/// after it), on a project in the Revit API stand-in; none of them touches a WPF or WinForms type.
/// </summary>
public class CommandStepTests
{
    private const double MmInFeet = 304.8;

    static CommandStepTests()
    {
        // The add-in keeps its settings under the user's application data (XDG_CONFIG_HOME here).
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("revit-tests").FullName);
    }

    private static XYZ Mm(double x, double y, double z = 0) => new XYZ(x / MmInFeet, y / MmInFeet, z / MmInFeet);

    /// <summary>
    /// A saved project open in front: a level at 3 m with its plan view, an interior and a curtain
    /// wall type, the PF_Door and PF_DoorEntrance door families, and one flat of 10 m x 8 m (walls
    /// from (2, 1) m to (12, 9) m) whose bottom wall is curtain wall, the facade.
    /// </summary>
    private static UIApplication Project(bool withDoors = true)
    {
        var doc = new Document(Path.Combine(Path.GetTempPath(), "Flat.rvt"));
        var level = doc.Add(new Level { Name = "Level 1", Elevation = 3000 / MmInFeet });
        var view = doc.Add(new View { Name = "Level 1", SketchPlane = doc.Add(new SketchPlane { LevelId = level.Id }) });
        view.AddParameter("Associated Level", level.Name);
        doc.ActiveView = view;
        doc.Add(new WallType { Name = "Interior - 100mm", FamilyName = "Basic Wall", Width = 100 / MmInFeet, Function = WallFunction.Interior });
        var curtain = doc.Add(new WallType { Name = "Curtain Wall", FamilyName = "Curtain Wall", Kind = WallKind.Curtain, Function = WallFunction.Exterior });
        foreach (var name in withDoors ? new[] { "PF_Door", "PF_DoorEntrance" } : new string[0])
        {
            var family = doc.Add(new Family { Name = name, Category = new Category(BuiltInCategory.OST_Doors), FamilyPlacementType = FamilyPlacementType.OneLevelBasedHosted });
            doc.Add(new FamilySymbol(family, name)).AddParameter(BuiltInParameter.DOOR_WIDTH, "Width", 900 / MmInFeet);
        }
        var corners = new[] { Mm(2000, 1000), Mm(12000, 1000), Mm(12000, 9000), Mm(2000, 9000) };
        var transaction = new Transaction(doc, "Flat");
        transaction.Start();
        for (int i = 0; i < 4; i++)
        {
            var wall = Wall.Create(doc, Line.CreateBound(corners[i], corners[(i + 1) % 4]), level.Id, false);
            if (i == 0)
                wall.ChangeTypeId(curtain.Id);
        }
        transaction.Commit();
        return new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(doc) };
    }

    /// <summary>
    /// What the command does up to its fit window: CommandShared with its app-data folder (Init, before
    /// the check), then RunFitCommand's DocUtils and picks (a point in the flat, one by its top wall).
    /// </summary>
    private static InputUserFit PickedInput(UIApplication uiApp)
    {
        var commandShared = new CommandShared(new ExternalCommandData(uiApp));
        commandShared.Init("TorbeFen");
        Assert.Equal(Result.Succeeded, commandShared.CreateDocUtils());
        uiApp.ActiveUIDocument.Selection.AddPick(Mm(3000, 2000));
        uiApp.ActiveUIDocument.Selection.AddPick(Mm(7000, 9100));
        return FitCommands.FetchInput(commandShared.docUtils);
    }

    /// <summary>
    /// An asset of the library folder: its saved file, open in Revit (as RevitAssetBakery.Bake opens
    /// it), holds one desk at (0.5, 0.5) m on its ground level.
    /// </summary>
    private static Asset LibraryAsset(UIApplication uiApp)
    {
        var folder = Directory.CreateTempSubdirectory("revit-assets").FullName;
        CustomSettingsPresenter.CustomSettings.FolderPathRevitLibrary = folder;
        var assetDoc = new Document(folder + Path.DirectorySeparatorChar + "Desk.rvt");
        var desk = assetDoc.Add(new FamilyInstance { Name = "Desk", Location = new LocationPoint(Mm(500, 500)) });
        uiApp.Application.Documents.Insert(assetDoc);
        return new Asset { ElementIds = new List<long> { desk.Id.Value }, relativeFilePath = "Desk.rvt", RevitVersion = 2024,
            LocationX = 500 / MmInFeet, LocationY = 500 / MmInFeet, Elevation = 0 };
    }

    private static void AssertAt(XYZ expected, Element element)
    {
        var point = ((LocationPoint)element.Location).Point;
        Assert.Equal(expected.X, point.X, 1e-6);
        Assert.Equal(expected.Y, point.Y, 1e-6);
        Assert.Equal(expected.Z, point.Z, 1e-6);
    }

    private static List<T> Elements<T>(Document doc) where T : Element =>
        new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToList();

    [Fact]
    public void PickedRoomBecomesTheFitInputMovedToTheOrigin()
    {
        var input = PickedInput(Project());

        Assert.Equal("0,0 10000,0 10000,8000 0,8000", string.Join(" ", input.Boundary.Points.Select(p => $"{p.X},{p.Y}")));
        Assert.Equal((2000L, 1000L), (input.Vector.X, input.Vector.Y));
        // The curtain wall is the facade; the entrance is the room edge nearest the picked point.
        var facade = Assert.Single(input.Facade);
        Assert.All(facade.Points, p => Assert.Equal(0, p.Y));
        var entrance = Assert.Single(input.EntranceLines);
        Assert.All(entrance.Points, p => Assert.Equal(8000, p.Y));
        // The settings are prepared from the document: the interior door is PF_Door.
        Assert.Equal("PF_Door", input.DocUtils.SelectedDoorFamilySymbol(CustomSettingsPresenter.CustomSettings.SelectedInteriorDoorIndex).Name);
    }

    [Fact]
    public void RepickTheFitWindowAsksForReplacesFacadeOrEntrance()
    {
        var uiApp = Project();
        var input = PickedInput(uiApp);
        var selection = uiApp.ActiveUIDocument.Selection;
        var topWall = Elements<Wall>(uiApp.ActiveUIDocument.Document).Single(w => w.ToCurve().GetEndPoint(0).Y * MmInFeet > 8000 && w.ToCurve().GetEndPoint(1).Y * MmInFeet > 8000);

        // Facade from picked walls (through the wall filter): the top wall's boundary edge.
        selection.AddPicks(topWall);
        input.RepickInput(new WPF.InputFeedback.InputFeedback(InputGeometryType.Multis, InputEntityType.Facade));
        Assert.All(Assert.Single(input.Facade).Points, p => Assert.Equal(8000, p.Y));

        // Entrance by a point: its closest point on the boundary, in the input's frame; no entrance line.
        selection.AddPick(Mm(2500, 4000));
        input.RepickInput(new WPF.InputFeedback.InputFeedback(InputGeometryType.Point, InputEntityType.Entrance));
        var entrance = Assert.Single(input.EntrancePoints);
        Assert.Equal((0L, 3000L), (entrance.X, entrance.Y));
        Assert.Empty(input.EntranceLines);
    }

    [Fact]
    public void DocumentWithoutDoorFamiliesOrAPickOutsideAnyRoomStopsTheFit()
    {
        var bare = Project(withDoors: false);
        TaskDialog.Shown.Clear();
        Assert.Equal(Result.Failed, new CommandShared(new ExternalCommandData(bare)).CreateDocUtils());
        Assert.StartsWith("Error: Couldn't obtain any door families", TaskDialog.Shown.Single().Text);

        var uiApp = Project();
        var commandShared = new CommandShared(new ExternalCommandData(uiApp));
        commandShared.Init("TorbeFen");
        commandShared.CreateDocUtils();
        uiApp.ActiveUIDocument.Selection.AddPick(Mm(20000, 2000));
        Assert.Null(FitCommands.FetchInput(commandShared.docUtils));
        Assert.Equal("Sorry, but select the room of the apartment", TaskDialog.Shown.Last().Text);
    }

    [Fact]
    public void FittedPlanIsBakedAsWallsDoorsRoomsAndFurnitureInThePickedFlat()
    {
        var uiApp = Project();
        var doc = uiApp.ActiveUIDocument.Document;
        var input = PickedInput(uiApp);
        // What the fit window does before its OK: PlanModelFit's fit of the plan library in Assets,
        // with the models PlanModel points at, the first plan turned back onto the input
        // (GetRotatedPlan) and drawn with the library plan's own furniture.
        HP.modelDirectory = Utilities.GetModelsPath();
        var findPlans = new Planning.FindPlans(input.Boundary, input.EntrancePoints, input.EntranceLines, input.Facade,
            Utilities.GetAssetsPath(), input.Boundary.ToPolygon2D());
        var plan = findPlans.Compute().Plans.First();
        plan.Rotate(Geo.origin, -findPlans.Input.Rotation);
        plan.MakeDrawing();
        // The add-in's furniture families (Assets/Families), already loaded in the project.
        var families = Directory.CreateDirectory(Path.Combine(Utilities.GetAssetsPath(), "Families")).FullName;
        foreach (var name in Enum.GetNames<FurnitureType>().Select(n => $"PF_{n}_3D").Concat(new[] { "PF_Closet", "PF_Kitchen", "PF_KitchenCorner", "PF_KitchenU", "PF_KitchenG" }))
        {
            File.WriteAllText(Path.Combine(families, name + ".rfa"), "");
            var family = doc.Add(new Family { Name = name });
            foreach (var parameter in new[] { "Depth", "PerpLength", "LeftLength", "RightLength", "OppositeLength" })
                family.AddParameter(parameter, 0.0);
            doc.Add(new FamilySymbol(family, name));
        }
        CustomSettingsPresenter.CustomSettings.BakeRooms = true;
        int wallsBefore = Elements<Wall>(doc).Count;

        Assert.Equal(Result.Succeeded, FitCommands.BakePlan(uiApp, input, plan, Utils.CommandType.Fit));

        Assert.Equal(wallsBefore + plan.GetAllInteriorWalls().Count, Elements<Wall>(doc).Count);
        var instances = Elements<FamilyInstance>(doc);
        // A door per room entrance, the flat's entrance door included (the input had none).
        Assert.Equal(plan.Rooms.Count(r => r.Entrance != null), instances.Count(i => i.IsOf(BuiltInCategory.OST_Doors)));
        // Each furniture item of the drawing as its PF_<type>_3D family, closets and kitchens along their lines.
        Assert.Equal(plan.Drawing.FurniturePoints.Where(f => !Furniture.doors.Contains(f.Name)).Select(f => $"PF_{f.Name}_3D").Order(),
            instances.Select(i => i.Symbol.Name).Where(n => n.EndsWith("_3D")).Order());
        Assert.Equal(plan.Drawing.ClosetLines.Count, instances.Count(i => i.Symbol.Name == "PF_Closet"));
        Assert.Contains(instances, i => i.Symbol.Name.StartsWith("PF_Kitchen") && i.LookupParameter("Depth").AsDouble() > 0);
        // Rooms from the plan circuits of the new walls, named after the plan's rooms.
        var rooms = Elements<Room>(doc);
        Assert.NotEmpty(rooms);
        Assert.All(rooms, r => Assert.Contains(r.Name, plan.Rooms.Select(k => k.RoomFunction)));
        // Everything lies in the picked flat, moved back from the origin by the input's vector.
        Assert.All(instances.Select(i => i.get_BoundingBox(doc.ActiveView)), box =>
        {
            Assert.InRange(box.Min.X * MmInFeet, 1999, 12001);
            Assert.InRange(box.Max.Y * MmInFeet, 999, 9001);
        });
    }

    [Fact]
    public void PlacedAssetIsBakedAtTheViewCentreOnTheLevelOrLinkedThere()
    {
        var uiApp = Project();
        var doc = uiApp.ActiveUIDocument.Document;
        var asset = LibraryAsset(uiApp);
        // PlaceRevitAssetCommand after its window: the level offset, and the move from the asset's
        // location onto the view centre (the midpoint of the view's zoom corners, here (7, 5) m).
        double verticalMovement = RevitAssetBakery.GetVerticalMovement(uiApp, asset);
        var partial = Mm(7000, 5000) - new XYZ(asset.LocationX, asset.LocationY, 0);
        CustomSettingsPresenter.CustomSettings.LinkAssetInFutureProject = false;

        var baked = new RevitAssetBakery().Bake(uiApp, asset, RevitTransform.CreateTranslation(new XYZ(partial.X, partial.Y, verticalMovement)));

        AssertAt(Mm(7000, 5000, 3000), doc.GetElement(baked.Single()));
        Assert.Equal(new[] { doc }, uiApp.Application.Documents);

        // Linked instead: the link instance moved there, the one made at the origin deleted.
        var linked = new RevitAssetBakery().Link(uiApp, asset, RevitTransform.CreateTranslation(new XYZ(partial.X, partial.Y, 0)), verticalMovement);

        var link = Assert.Single(Elements<RevitLinkInstance>(doc));
        Assert.Equal(link.Id, linked.Single());
        AssertAt(Mm(7000, 5000, 3000) - Mm(500, 500), link);
    }

    [Fact]
    public void FittedAssetIsBakedOntoThePickedFlat()
    {
        var uiApp = Project();
        var input = PickedInput(uiApp);
        var asset = LibraryAsset(uiApp);
        // The fit window's choice (PlanModelFit's asset fit): the asset turned a quarter and moved
        // by (3, 2) m onto the input, which lies at the origin.
        var plan = new Dorvomex.Entities.Plan(new AssetPlan(asset, new AssetReference(1, false, Math.PI / 2, new Geometry.Float.Point2D(3000, 2000), 0)));
        CustomSettingsPresenter.CustomSettings.LinkAssetInFutureProject = false;

        Assert.Equal(Result.Succeeded, FitCommands.BakePlan(uiApp, input, plan, Utils.CommandType.FitRevitAsset));

        // The desk at (0.5, 0.5) m turns to (-0.5, 0.5), moves to (2.5, 2.5), then by the input's
        // vector (2, 1) m into the flat, raised to the level (3 m).
        var desk = Elements<FamilyInstance>(uiApp.ActiveUIDocument.Document).Single(i => i.Name == "Desk");
        AssertAt(Mm(4500, 3500, 3000), desk);
    }
}
