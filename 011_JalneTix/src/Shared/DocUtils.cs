/*
 * Gathers what the tools need from a Revit document: the active view's level, all levels, wall and
 * door types with widths, grid lines, and whether every wall on the level is room bounding. The
 * full constructor fills these in order and stops early when the view has no associated level or
 * no sketch plane, which leaves the door list, the grids and the room-bounding flag unset; Valid
 * then reports which condition failed. Level queries such as GetWallsLevel, GetDoorsLevel and
 * GetLevelAbove depend on CurrentLevel from that step. It also loads furniture families from the
 * assets folder, builds the door choice list with default entries and finds loaded Revit links.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ClipperLib;
using PluginUtils;
using PluginUtils.ErrorLogging;
using Geometry;

namespace JalneTix.Shared
{
    // Class wrapping revit element and family width
    public class EnrichedFamily : IFullName
    {
        public FamilySymbol FamilySymbol { get; set; }
        public int Width { get; set; }

        public EnrichedFamily(FamilySymbol familySymbol, int width)
        {
            FamilySymbol = familySymbol;
            Width = width;
        }

        /// <summary>
        /// Pairs the symbol's full name from Utils.FullName with its width.
        /// </summary>
        public Tuple<string, int> ToTuple() { return Tuple.Create(Utils.FullName(FamilySymbol), Width); }
    }

    //Class wrapping wall type and family width
    public class EnrichedWall : IFullName
    {
        public WallType WallType { get; set; }
        public int Width { get; set; }

        public EnrichedWall(WallType wallType, int width)
        {
            WallType = wallType;
            Width = width;
        }

        public Tuple<string, int> ToTuple() { return Tuple.Create(Utils.FullName(WallType), Width); }
    }

    // Document Utility class for Collecting Revit Document Information e.g. Walls and Doors,
    //  happens to be Document Independent Making it a general purpose solution for either a Wpf or ExternalCommand Context 
    public class DocUtils
    {
        public List<EnrichedWall> WallFamilies { get; set; } = new List<EnrichedWall>();
        public Document Doc { get; set; }
        public UIApplication App { get; set; }
        public List<EnrichedFamily> DoorFamilies { get; set; }

        public Level CurrentLevel { get; set; }
        public List<Level> Levels { get; set; }

        public List<PFLine> Grids { get; set; }

        private bool FloorPlanView { get; set; }
        private bool SketchPlane { get; set; }
        public bool RoomBoundingWalls { get; set; }


        // The UI files are expecting this signature. Do not change!
        public DocUtils(Document doc, UIApplication app)
        {
            Doc = doc;
            App = app;
            // Levels must be collected before ViewLevel, because ViewLevel matches the view's
            // level against this list.
            Levels = CollectOfType<Level>();
            ViewLevel();

            // Without a floor plan level, or below without a sketch plane, the constructor returns
            // with DoorFamilies and Grids still null; Valid stops on either flag before it reads
            // DoorFamilies.
            if (!FloorPlanView)
                return;

            SketchPlane = doc.ActiveView.SketchPlane != null;

            if (!SketchPlane)
                return;

            SetDoorFamilies();
            FetchWallFamilies();
            FetchGrid();
            RoomBoundingWalls = FindRoomBoundingWalls();
        }

        /// <summary>
        /// Reads only the levels and the view's level, with no families, grids or UI application,
        /// so App stays null and SketchPlane stays false; Valid therefore always fails for an
        /// instance built this way.
        /// </summary>
        public DocUtils(Document doc)
        {
            Doc = doc;
            Levels = CollectOfType<Level>();
            ViewLevel();
        }

        internal void SetDoorFamilies()
        {
            var doorCategory = BuiltInCategory.OST_Doors;
            var doorWidthParameter = BuiltInParameter.DOOR_WIDTH;

            var doorFamilies = FetchFamilies(doorCategory, doorWidthParameter);
            DoorFamilies = doorFamilies.OrderBy(fam => fam.FamilySymbol.Name).ToList();
        }

        #region Grid

        private bool FindRoomBoundingWalls()
        {
            // All returns true over an empty sequence, so a level with no walls, or with walls
            // that lack a "Room Bounding" parameter, counts as fully room bounding. The check
            // compares the displayed value string with "Yes".
            return GetWallsLevel().SelectMany(w => w.GetParameters("Room Bounding"))
                .All(param => param.AsValueString() == "Yes");
        }

        #endregion

        #region FetchFamilies

        public List<EnrichedFamily> FetchFamilies(BuiltInCategory category, BuiltInParameter parameter)
        {
            var familiesWithDimensions = new List<EnrichedFamily>();

            var collector = new FilteredElementCollector(Doc);
            foreach (Element el in collector.OfClass(typeof(FamilySymbol)).OfCategory(category))
            {
                var familySymbol = el as FamilySymbol;
                var family = familySymbol.Family;

                // Filter door alts (like Frames)
                var validForCategory =
                    (long) category != (long) BuiltInCategory.OST_Doors || //Always return other categories
                    family.FamilyPlacementType ==
                    FamilyPlacementType.OneLevelBasedHosted; //Door denominated as Wall Hosted


                if (validForCategory)
                {
                    var width = Utils.GetWidth(familySymbol, parameter);
                    // A width of 0 from Utils.GetWidth is replaced by 900, so every entry carries
                    // a nonzero width.
                    if (width == 0)
                        width = 900;

                    familiesWithDimensions.Add(new EnrichedFamily(familySymbol, width));
                }
            }

            return familiesWithDimensions;
        }

        internal void FetchWallFamilies()
        {
            foreach (var type in CollectOfType<WallType>())
            {
                // Revit stores WallType.Width in feet; the stored Width is whatever
                // Utils.FeetToRoundedMillimeter returns for it.
                var width = Utils.FeetToRoundedMillimeter(type.Width);
                WallFamilies.Add(new EnrichedWall(type, width));
            }
        }

        #endregion

        #region Level

        internal void ViewLevel()
        {
            // Views without an "Associated Level" parameter are treated as not being a floor plan.
            var parameter = Doc.ActiveView.LookupParameter("Associated Level");

            if (parameter is null)
            {
                FloorPlanView = false;
                return;
            }

            // The level is matched by name against the parameter's string. When no name matches,
            // FloorPlanView becomes false and CurrentLevel keeps its previous value, which is null
            // on the first call.
            foreach (var level in Levels)
                if (level.Name == parameter.AsString())
                {
                    CurrentLevel = level;
                    FloorPlanView = true;
                    return;
                }

            FloorPlanView = false;
        }

        #endregion

        internal void FetchGrid()
        {
            var grids = CollectOfType<Grid>();
            // Each grid's curve is converted into a PFLine through the ToLine extension.
            Grids = grids.Select(grid => grid.Curve.ToLine()).ToList();
        }


        #region Utils

        internal List<T> CollectOfType<T>()
        {
            var collector = new FilteredElementCollector(Doc);
            // The filter works by class, so T must be a Revit element class that
            // FilteredElementCollector.OfClass accepts.
            var elements = collector.OfClass(typeof(T)).ToElements().CastToType<T>();
            return elements.ToList();
        }

        internal IEnumerable<T> CastToType<T>(IList<Reference> references)
        {
            // References whose element does not convert to T are skipped, so the result can be
            // shorter than the input.
            foreach (var reference in references)
                if (CastToType(reference, out T cast))
                    yield return cast;
        }

        internal bool CastToType<T>(Reference reference, out T cast)
        {
            return Doc.GetElement(reference).To(out cast);
        }

        #endregion

        public Wall FindHostingWall(IntPoint entrancePoint)
        {
            // Returns the wall on the current level whose location curve is nearest the entrance
            // point. It needs at least one wall there, because First throws on an empty sequence.
            var entranceXYZ = entrancePoint.ToXYZ();
            var walls = GetWallsLevel();
            var sortedWalls = walls.OrderBy(w => { return w.ToCurve().Distance(entranceXYZ); });
            return sortedWalls.First();
        }

        public List<Wall> GetWallsLevel()
        {
            var collector = new FilteredElementCollector(Doc);
            // Keeps only walls whose LevelId equals CurrentLevel.Id, so CurrentLevel must already
            // have been set by ViewLevel.
            var walls = collector.OfClass(typeof(Wall)).Where(w => w.LevelId == CurrentLevel.Id).ToList()
                .Select(w => w as Wall);
            return walls.ToList();
        }

        public IEnumerable<Element> GetDoorsLevel()
        {
            var collector = GetFamilyInstanceOfCategory(BuiltInCategory.OST_Doors);
            // ToList materialises the result, so the collector runs only once.
            return collector.Where(d => d.LevelId == CurrentLevel.Id).ToList();
        }

        public FilteredElementCollector GetFamilyInstanceOfCategory(BuiltInCategory category)
        {
            return new FilteredElementCollector(Doc).OfCategory(category).OfClass(typeof(FamilyInstance));
        }


        public void SetEntranceDoorFamily(string familySymbolName)
        {
        }

        public PlanCircuitSet GetPlanCircuitSet()
        {
            // Returns the circuits of the plan topology that Revit computes for CurrentLevel.
            return Doc.get_PlanTopology(CurrentLevel).Circuits;
        }

        public bool Valid(bool fit, out string errorMessage)
        {
            // The checks follow the constructor's order, and the family check is reached only when
            // the constructor got far enough to fill DoorFamilies, so it never reads a null list.
            if (!FloorPlanView)
            {
                errorMessage = "TorbeFen currently only works with floor plan views";
                return false;
            }

            if (!SketchPlane)
            {
                errorMessage = "No sketch plan in view. Add sketch plane";
                return false;
            }

            if (WallFamilies.Count == 0 || DoorFamilies.Count == 0)
            {
                errorMessage =
                    "Error: Couldn't obtain any door families or wall families. TorbeFen needs a least one window, door and wall family";
                return false;
            }

            errorMessage = "";
            return true;
        }

        private void GiveWarning(string s)
        {
            TaskDialog.Show("Warning", s);
        }

        internal Tuple<bool, Level> GetLevelAbove()
        {
            // The target elevation is the current elevation plus 2100 mm, worked out in
            // millimetres and converted back to feet; the closest level at or above the target
            // wins. Example: levels at 0, 3000 and 6000 mm with the current level at 0 give a
            // target of 2100, so the 3000 mm level is chosen. If no level is at or above the
            // target, the method returns (false, null).
            double levelElevationAbove = Utils.MMToFeet(Utils.FeetToMM(CurrentLevel.Elevation) + 2100);
            double smallestDifference = double.MaxValue;
            Level levelAbove = null;
            foreach (Level level in Levels)
            {
                double elevation = level.Elevation;
                if (elevation >= levelElevationAbove)
                {
                    double difference = Math.Abs(levelElevationAbove - elevation);
                    if (difference < smallestDifference)
                    {
                        smallestDifference = difference;
                        levelAbove = level;
                    }
                }
            }

            return Tuple.Create(levelAbove != null, levelAbove);
        }

        internal Dictionary<string, FamilySymbol> LoadFurnitureFamilies(bool showLoadingBar = true,
            IEnumerable<string> subset = null)
        {
            // The bar (WinForms) is made only when it is shown, in a method of its own, so a load
            // without it touches no WinForms type.
            Action closeLoadingBar = () => { };

            // File names in the assets Families folder, reduced by FurnitureFamilyPathToName, are
            // both the subset filter and the dictionary keys.
            var assetsPath = Utilities.GetAssetsPath() + "/Families/";
            var furnitureLibrary = new Dictionary<string, FamilySymbol>();
            var filteredElementCollector = new FilteredElementCollector(Doc).OfClass(typeof(Family));
            var familiesToLoad = Directory.GetFiles(assetsPath).Where(filePath =>
                subset == null || subset.Contains(FurnitureFamilyPathToName(filePath))).ToArray();
            // The bar appears only when showLoadingBar is true and more than two of the files to
            // load have no family of that name in the document yet. closeLoadingBar starts as a
            // no-op, so the final call works either way.
            if (familiesToLoad.Count(file => filteredElementCollector.FirstOrDefault(e => e.Name.Equals(FurnitureFamilyPathToName(file))) as Family == null) > 2 && showLoadingBar)
                closeLoadingBar = ShowLoadingBar();

            // Files load in directory order. If two files reduce to the same name, the later one
            // replaces the earlier in the dictionary.
            foreach (var filePath in familiesToLoad)
                LoadFamilyFromFile(furnitureLibrary, filteredElementCollector, filePath);

            closeLoadingBar();
            return furnitureLibrary;
        }

        private static Action ShowLoadingBar()
        {
            var loadingBar = new LoadingBarForm();
            loadingBar.Show();
            // Refresh paints the form at once, before loading blocks the thread; the returned
            // Close delegate lets the caller shut it down afterwards.
            loadingBar.Refresh();
            return loadingBar.Close;
        }

        private void LoadFamilyFromFile(IDictionary<string, FamilySymbol> furnitureLibrary,
            FilteredElementCollector filteredElementCollector, string filePath)
        {
            var furnitureName = FurnitureFamilyPathToName(filePath);
            // An existing family with the same name is reused rather than loaded again.
            // Doc.LoadFamily changes the document, so the caller must have a transaction open.
            var family = filteredElementCollector.FirstOrDefault(e => e.Name.Equals(furnitureName)) as Family;

            if (family == null)
                Doc.LoadFamily(filePath, out family);

            // If loading fails, family stays null and the file is skipped without an entry.
            if (family == null)
                return;

            // Only the family's first symbol is used. EnsureActive activates it, which Revit
            // requires before a symbol can be placed.
            var famSymbolId = family.GetFamilySymbolIds().First();
            if (!(family.Document.GetElement(famSymbolId) is FamilySymbol item))
                return;

            if (furnitureLibrary.ContainsKey(furnitureName))
                furnitureLibrary.Remove(furnitureName);
            furnitureLibrary.Add(furnitureName, item);
            item.EnsureActive();
        }

        private string FurnitureFamilyPathToName(string path)
        {
            // Keeps the part after the last '/' up to its first '.', so
            // ".../Families/Chair.v2.rfa" gives "Chair".
            return path.Split('/').Last().Split('.').First();
        }

        internal void ClearSelection()
        {
            // Setting an empty id list clears the active UI selection.
            App.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>(0));
        }


        #region DoorSelector

        /// <summary>
        ///     Returns a list with all the available door families, containing
        ///     those in the document and the TorbeFen default doors
        /// </summary>
        /// <returns>All reachable door families</returns>
        internal List<Tuple<string, int>> DoorNamesWithTorbeFenFamilies()
        {
            var doorNames = DoorFamilies.ToList<IFullName>().ToReadableList();
            foreach (var kvp in Dorvomex.Settings.Furniture.doorWidths)
            {
                // TorbeFen defaults are added as "PF_" names only when no document door already
                // has that exact name.
                var torbeFenDoorName = "PF_" + kvp.Key.ToString();
                if (!doorNames.Any(door => door.Item1 == torbeFenDoorName))
                    doorNames.Add(Tuple.Create(torbeFenDoorName, kvp.Value));
            }

            // The final name sort fixes the order that SelectedDoorFamilySymbol indexes into.
            return doorNames.OrderBy(door => door.Item1).ToList();
        }

        /// <summary>
        ///     Returns the selected door family
        /// </summary>
        /// <param name="selectedIndex">Index of the selected member in the
        ///     list provided by DoorNamesWithTorbeFenFamilies()</param>
        /// <returns>The chosen door family</returns>
        internal FamilySymbol SelectedDoorFamilySymbol(int selectedIndex)
        {
            // The index is resolved against a freshly built list, so it must come from a list
            // built from the same DoorFamilies and settings. A negative or out-of-range index, or
            // a "PF_" default, matches no document symbol and falls back to the first door family.
            // Example: with [("Door A", 900), ("PF_X", 1000)], index 1 picks "PF_X", which is not
            // in DoorFamilies, so the first door family is returned.
            var selectedDoorName = selectedIndex >= 0 ? DoorNamesWithTorbeFenFamilies().ElementAtOrDefault(selectedIndex)?.Item1 : null;
            var family = DoorFamilies.FirstOrDefault(f => Utils.FullName(f.FamilySymbol) == selectedDoorName) ??
                         DoorFamilies.First();
            return family.FamilySymbol;
        }

        #endregion

        /// <summary>
        /// Parses the revit version string and returns it as an integer
        /// </summary>
        /// <param name="uiApplication"></param>
        /// <returns>Revit version as year</returns>
        internal static int RevitVersion(UIApplication uiApplication)
        {
            // VersionNumber is parsed as an integer; int.Parse throws on a non-numeric string.
            return int.Parse(uiApplication.Application.VersionNumber);
        }

        /// <summary>
        ///     Obtains all RevitLinks that are loaded (not folders or unloaded)
        /// </summary>
        /// <param name="uiApp"></param>
        /// <returns>List of RevitLinkType, a .NET wrapper for all RevitLinks loaded</returns>
        internal static IList<Tuple<RevitLinkType, string>> GetLoadedRevitLinks(UIApplication uiApp)
        {
            var document = uiApp.ActiveUIDocument.Document;
            var linkCategory = BuiltInCategory.OST_RvtLinks;
            var linkedTypes = new List<Tuple<RevitLinkType, string>>();
            using (var colDLTypes = new FilteredElementCollector(document).OfCategory(linkCategory)
                .OfClass(typeof(RevitLinkType)))
            {
                if (colDLTypes.ToElements().Count > 0)
                    foreach (var element in colDLTypes.ToElements())
                    {
                        var rvtLink = (RevitLinkType) element;
                        // Only link types whose file status is Loaded are examined.
                        if (rvtLink.GetLinkedFileStatus() == LinkedFileStatus.Loaded)
                        {
                            //get the active instance of these types
                            // -- may be restricted to certain views, phase, etc.
                            var colInsts = new FilteredElementCollector(document).OfCategory(linkCategory)
                                .OfClass(typeof(RevitLinkInstance));
                            var instances = colInsts.Where(x => x.GetTypeId() == rvtLink.Id);

                            // The type's first instance stands for it. Its name before ".rvt" is
                            // compared with each open document's title, taken after the last "//"
                            // and before ".rvt". Example: an instance named "Site.rvt : 1" and a
                            // document titled "Site.rvt" both reduce to "Site", so that document's
                            // PathName is added.
                            if (instances.First() is RevitLinkInstance linkInstance)
                                foreach (Document d in uiApp.Application.Documents)
                                {
                                    var type = linkInstance.Name.Split(new[] {".rvt"}, StringSplitOptions.None)[0];

                                    var docName = d.Title.Split(new[] {"//"}, StringSplitOptions.None).Last()
                                        .Split(new[] {".rvt"}, StringSplitOptions.None)[0];

                                    if (type.Equals(docName))
                                        linkedTypes.Add(Tuple.Create(rvtLink, d.PathName));
                                }
                        }
                    }
            }

            return linkedTypes;
        }
    }
}
