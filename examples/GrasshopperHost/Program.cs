// Host example for the Grasshopper plug-in (003): does Grasshopper's part with the stand-in host
// (stubs/RhinoGrasshopper): loads the plug-in's components, gives each its inputs, runs its solve
// and prints its outputs and messages.
using System.Reflection;
using ClipperLib;
using Dorvomex.Settings;
using Geometry;
using Grasshopper.Host;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using TorbeFenGH;

// The plug-in keeps its licence, settings and log under the user's application data, which .NET
// takes from XDG_CONFIG_HOME on Linux: this run points it at a temp folder.
var appData = Directory.CreateTempSubdirectory("torbefen-gh-").FullName;
Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);

// The assembly info Grasshopper reads from a .gha.
var plugin = typeof(TorbeFenGHInfo).Assembly;
var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().Single(t => t.IsSubclassOf(typeof(GH_AssemblyInfo))));
Console.WriteLine($"Plug-in {info.Name} ({plugin.GetName().Name}.dll): {info.Description}, id {info.Id}, author {info.AuthorName} <{info.AuthorContact}>");
Console.WriteLine("App data (licence, settings): " + appData);

// A plan made by the project's own code, as the plug-in's (missing) fit and furnish components
// would: the library in Assets/ fitted into a 10 m x 8 m zone (facade along the bottom, entrance in
// the top wall) with the library plans' own furniture (doors placed by the models in Assets/Models), drawn, then taken by the plug-in's Fit
// into its plan type in the units of the Rhino document (meters).
HP.modelDirectory = AssetPaths.GetModelsPath();
var zone = new PFPolygon(new[] { new IntPoint(0, 0), new IntPoint(10000, 0), new IntPoint(10000, 8000), new IntPoint(0, 8000) });
var result = new Planning.FindPlans(zone, new[] { new PFPoint(5000, 8000) }, new PFLine[0],
    new[] { new PFPolyline(new[] { new IntPoint(0, 0), new IntPoint(10000, 0) }) }, AssetPaths.GetAssetsPath(), zone.ToPolygon2D()).Compute();
result.Plans.ForEach(p => p.MakeDrawing());
Console.WriteLine($"Fit: {result.Feedback}, {result.Plans.Count} plan(s); the first has rooms {string.Join(", ", result.Plans[0].Rooms.Select(r => r.RoomFunction))} and {result.Plans[0].Drawing.FurniturePoints.Count} doors and furniture items");
RhinoDoc.ActiveDoc = new RhinoDoc();
var boundary = new GH_Structure<GH_Curve>();
boundary.Append(new GH_Curve(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 8, 0), new Point3d(0, 8, 0), new Point3d(0, 0, 0) })), new GH_Path(0));
var entrance = new GH_Structure<IGH_GeometricGoo>();
entrance.Append(new GH_Point(new Point3d(5, 8, 0)), new GH_Path(0));
var plan = Fit.FitPlansBatch(boundary, entrance, new GH_Structure<GH_Curve>(), UnitSystem.Meters, new[] { result })[0].Item1[0];
var room = plan.Rooms.Cast<GHRoom>().First(r => r.FurnitureBlockInstances.Any());

foreach (var component in HostSolve.LoadComponents(plugin))
{
    var solve = new HostSolve(component);
    Console.WriteLine($"\n== {component.Name} ({component.NickName}, {component.Category} > {component.SubCategory})");
    switch (component.NickName)
    {
        case "Activate License":
            Show(component, solve.SetInput(0, "Ann Example").SetInput(1, "Example Co").SetInput(2, "ann.example"), "email ann.example");
            Show(component, solve.SetInput(2, "ann@example.com"), "email ann@example.com");
            var check = new PluginUtils.Check("TorbeFen").CheckLicense(5);
            Console.WriteLine($"  files: {string.Join(", ", Directory.GetFiles(Path.Combine(appData, "TorbeFen")).Select(Path.GetFileName))}; stored licence checks ok: {check.Ok} ({check.FeedBack})");
            break;
        case "DePlan": Show(component, solve.SetInput(0, plan), "first fitted plan"); break;
        case "DeRoom": Show(component, solve.SetInput(0, room), room.ToString()); break;
        case "DeBlock": Show(component, solve.SetInput(0, plan.FurnitureBlockInstances.First()), "first furniture block of the plan"); break;
        case "DimFilter": Show(component, solve.SetInput(0, "Bed").SetInput(1, 9.0).SetInput(3, 2400.0), "Bed, MinA 9, MinD 2400"); break;
    }
}

static void Show(GH_Component component, HostSolve solve, string input)
{
    Console.WriteLine($"  input: {input}; solved: {solve.Run()}");
    for (int i = 0; i < component.Params.Output.Count; i++)
    {
        var data = solve.OutputList(i);
        var first = data.Take(2).Select(d => d?.ToString()).Select(s => s?.Length > 90 ? s.Substring(0, 90) + "..." : s);
        Console.WriteLine($"  {component.Params.Output[i].NickName} [{data.Count}]: {string.Join(" | ", first)}{(data.Count > 2 ? " | ..." : "")}");
    }
    foreach (var level in new[] { GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
        foreach (var message in component.RuntimeMessages(level))
            Console.WriteLine($"  {level}: {message}");
}
