// Host example for the Revit add-in (011 with 012): does Revit's part on the Revit API stand-in
// (stubs/RevitAPI) and no more. It loads the add-in by path, runs the application's start-up and
// prints the ribbon it built, then runs each button's command on a document and prints the result.
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

// The add-in keeps its licence, settings and log under the user's application data, which .NET
// takes from XDG_CONFIG_HOME on Linux: this run points it at a new temp folder (no licence in it).
var appData = Directory.CreateTempSubdirectory("torbefen-revit-").FullName;
Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);

var addinPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "TorbeFen", "JalneTix.dll");
var addin = Assembly.LoadFrom(addinPath);
Console.WriteLine($"Loaded {addin.GetName().Name} from {addinPath}; app data: {appData}");

// Start-up: the application class the add-in manifest names.
var ribbon = new UIControlledApplication();
var app = (IExternalApplication)Activator.CreateInstance(addin.GetType("TalviNo.App", true));
Console.WriteLine($"OnStartup: {app.OnStartup(ribbon)}");
var buttons = new List<PushButton>();
foreach (var tab in ribbon.TabNames)
    foreach (var panel in ribbon.GetRibbonPanels(tab))
    {
        Console.WriteLine($"Tab \"{tab}\", panel \"{panel.Name}\":");
        foreach (PushButton button in panel.GetItems())
        {
            Console.WriteLine($"  [{button.ItemText}] {button.ClassName} in {Path.GetFileName(button.AssemblyName)}: {button.ToolTip}");
            buttons.Add(button);
        }
    }

// A saved project open in front: one level, a floor plan on it and one wall type.
var revit = new Application();
var doc = new Document(Path.Combine(appData, "Flat.rvt"));
var level = doc.Add(new Level { Name = "Level 1" });
var plan = doc.Add(new View { Name = "Level 1", SketchPlane = doc.Add(new SketchPlane { LevelId = level.Id }) });
plan.AddParameter("Associated Level", level.Name);
doc.ActiveView = plan;
doc.Add(new WallType { Name = "Interior - 100mm", FamilyName = "Basic Wall", Width = 100 / 304.8, Function = WallFunction.Interior });
var uiApp = new UIApplication(revit) { ActiveUIDocument = new UIDocument(doc) };

// Each button as Revit runs it: the class loaded from the button's assembly path, then Execute.
foreach (var button in buttons)
{
    var command = (IExternalCommand)Activator.CreateInstance(Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName, true));
    string message = "";
    TaskDialog.Shown.Clear();
    var result = command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
    Console.WriteLine($"\n{button.ItemText}: {result}");
    foreach (var (title, text) in TaskDialog.Shown)
        Console.WriteLine($"  dialog \"{title}\": {text.TrimEnd()}");
    // An error the command caught is in its local log (the log server never answers here).
    var log = Path.Combine(appData, "TorbeFen", "log.txt");
    if (File.Exists(log))
        Console.WriteLine($"  logged error raised {File.ReadLines(log).First(l => l.TrimStart().StartsWith("at ")).Trim()}");
    File.Delete(log);
}
var files = Directory.GetFiles(Path.Combine(appData, "TorbeFen")).Select(Path.GetFileName).ToList();
Console.WriteLine($"\nFiles left in the add-in's app data (no licence): {(files.Count == 0 ? "none" : string.Join(", ", files))}");
