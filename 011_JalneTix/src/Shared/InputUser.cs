/*
 * Gathers a floor-plan's input from the open Revit document: a boundary polygon, entrance points
 * or lines, and facade polylines. The constructor first snapshots every enclosed area by briefly
 * creating and deleting a room per plan circuit. Subclasses implement FetchInput, using the
 * helpers here to infer the entrance from nearby doors and the facade from curtain or windowed
 * walls, or else to ask the user to pick them. Picks are read in document coordinates;
 * TranslateToOrigin then shifts everything by the boundary's bounding-box corner and keeps that
 * offset in Vector, so later repicks and wall projections subtract the same offset.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Geometry;
using ClipperLib;
using Geometry.Float;
using JalneTix.Shared.Filters;
using RevitRhino;
using Utils;
using WPF.InputFeedback;

namespace JalneTix.Shared;

public abstract class InputUser
{
    public List<PFPoint> EntrancePoints { get; set; } = new();

    public List<PFLine> EntranceLines { get; set; } = new();

    public List<PFPolyline> Facade { get; set; } = new();

    public List<ElementId> ElementsToDelete { get; set; } = new();

    public DocUtils DocUtils { get; set; }

    /// <summary>
    /// Each entry holds one circuit's polygons, all made counter-clockwise, with its float polygon;
    /// they stay in document coordinates, as the constructor fills them before any translation.
    /// </summary>
    internal readonly List<Tuple<List<PFPolygon>, Polygon2D>> existingRooms;

    protected readonly bool roomsByCenterlines;

    public PFPolygon Boundary { get; set; }

    public abstract bool FetchInput();

    public GetPreferences GetPreferences { get; }

    internal int RoomPolygonIndex { get; set; }
    internal bool EntranceByExistingDoor { get; set; }

    /// <summary>
    /// Offset removed by TranslateToOrigin; until that runs it keeps its default value, so
    /// WallsToProjectedPFPolylines and RepickInput only line up with the boundary once translation
    /// has happened.
    /// </summary>
    public IntPoint Vector { get; set; }
    /// <summary>
    /// Entrance and facade data must be set before this call, since only what exists now is
    /// shifted. Example: a bounding box whose X and Y values are 500 and 300 gives Vector (500,
    /// 300), and every item moves by (-500, -300).
    /// </summary>
    internal void TranslateToOrigin()
    {
        var bb = Boundary.MakeBoundingBox();
        Vector = new IntPoint(bb.X.Va, bb.Y.Va);
        var nv = Geo.NegateVector(Vector);
        Boundary.Translate(nv);
        for (int x = 0; x < EntrancePoints.Count; x++)
            EntrancePoints[x].Translate(nv);
        for (int i = 0; i < EntranceLines.Count; i++)
            EntranceLines[i].Translate(nv);
        for (int k = 0; k < Facade.Count; k++)
            Facade[k].Translate(nv);
        for (int l = 0; l < DocUtils.Grids.Count; l++)
            DocUtils.Grids[l].Translate(nv);
    }

    protected InputUser(DocUtils docUtils, GetPolygonMode getPolygonMode, GetEntranceMode getEntranceMode, bool roomsByCenterlines)
    {
        DocUtils = docUtils;
        GetPreferences = new GetPreferences(getPolygonMode, getEntranceMode);
        this.roomsByCenterlines = roomsByCenterlines;
        existingRooms = GetExistingRooms();
    }
    /// <summary>
    /// Creates a room per plan circuit, reads its outline and deletes it again, all inside one
    /// transaction that is committed at the end.
    /// </summary>
    private List<Tuple<List<PFPolygon>, Polygon2D>> GetExistingRooms()
    {
        var t = new Transaction(DocUtils.Doc);
        t.Start("TorbeFen Parse Transaction");
        var existingRooms = new List<Tuple<List<PFPolygon>, Polygon2D>>();
        //Out of one room's walls, there may be multiple rooms,
        //so we need to use PlanCircuits instead.
        foreach (PlanCircuit planCircuit in DocUtils.GetPlanCircuitSet())
        {
            Room createdRoom = null;
            try
            {
                createdRoom = DocUtils.Doc.Create.NewRoom(null, planCircuit);
                // Circuits that give no polygons are skipped, though their temporary room is still
                // deleted.
                var tempPolygons = createdRoom.ToPolygons(roomsByCenterlines).ToList();
                if (tempPolygons.Any())
                {
                    var tempPolygon = createdRoom.ToPolygonFloat(roomsByCenterlines);
                    for (int i = 0; i < tempPolygons.Count; i++) tempPolygons[i].MakeCCW();
                    existingRooms.Add(Tuple.Create(tempPolygons, tempPolygon));
                }

                // Reached only if creation and reading succeeded; a circuit that throws is skipped
                // and any room made for it is deleted in the catch below.
                DocUtils.Doc.Delete(createdRoom.Id);
            }
            catch (Exception)
            {
                if (createdRoom is not null && createdRoom.IsValidObject) DocUtils.Doc.Delete(createdRoom.Id);
            }
        }

        t.Commit();
        return existingRooms;
    }

    protected void GetEntrance(bool inferToLine)
    {
        if (InferEntrance()) return;
        AskForEntrance(inferToLine);
    }
    /// <summary>
    /// A door counts only if it has a location. Exactly one door within 10 of the boundary wins
    /// outright; otherwise the nearest within 203 is taken. Example: doors at distances 5 and 8
    /// fail the first test (two matches), so the door at 5 is chosen.
    /// </summary>
    protected bool InferEntrance()
    {
        var doors = DocUtils.GetDoorsLevel();
        var doorsOk = doors.Where(d => d.ToXYZ() is not null);
        var doorsInBound = doorsOk.Where(d => 10 > Boundary.Distance(d.ToXYZ()!.ToIntPoint()));
        if (doorsInBound.Count() == 1)
        {
            var door = doorsInBound.First();
            SetEntranceFromExistingDoor(door);
            return true;
        }
        var doorsInBound2 = doorsOk
            .Where(d => 203 > Boundary.Distance(d.ToXYZ()!.ToIntPoint()))
            .OrderBy(d => Boundary.Distance(d.ToXYZ()!.ToIntPoint()));
        if (doorsInBound2.Any())
        {
            var door = doorsInBound2.First();
            SetEntranceFromExistingDoor(door);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Only the first polygon from the picked room is returned; when deleteElement is set, the room
    /// is queued in ElementsToDelete rather than removed here.
    /// </summary>
    private PFPolygon AskForPolygonByRoom(string prompt, bool deleteElement, bool centerLines, out bool ok)
    {
        var reference = PickObject(prompt);
        var room = DocUtils.Doc.GetElement(reference);
        if (room.To<Room>(out var roomArch))
        {
            ok = true;
            var rooms = roomArch.ToPolygons(centerLines);
            if (deleteElement) ElementsToDelete.Add(room.Id);
            return rooms.First();
        }
        ok = false;
        return null;
    }
    protected PFPolygon GetPolygon(bool byCenterLines, out bool ok)
    {
        if (GetPreferences.GetPolygonMode == GetPolygonMode.Room)
            return AskForPolygonByRoom("Please select a room representing the boundary of the plan", true, byCenterLines, out ok);
        else if (GetPreferences.GetPolygonMode == GetPolygonMode.ModelLine)
            return AskForPolygonByModelLines("Please select model lines representing the boundary of the plan", out ok);
        else
            return AskForPolygonByPoint("Please select a point surrounded by walls", out ok);
    }
    /// <summary>
    /// Takes the first stored room whose polygons contain the point and returns its largest-area
    /// polygon. That polygon is the object held in existingRooms, so removing its duplicate
    /// vertices, and any later change to it as Boundary, also changes that cached entry.
    /// </summary>
    protected PFPolygon AskForPolygonByPoint(string prompt, out bool ok)
    {
        XYZ point = PickPoint(prompt);
        IntPoint checkPoint = point.XYZToIntPoint();
        IEnumerable<Tuple<List<PFPolygon>, Polygon2D>> checkRooms = existingRooms.Where(r => r.Item1.Any(polygon => polygon.Contains(checkPoint)));
        if (checkRooms.Any())
        {
            ok = true;
            var roomTuple = checkRooms.First();
            RoomPolygonIndex = existingRooms.IndexOf(roomTuple);
            var room = roomTuple.Item1
                .OrderByDescending(p => p.Area())
                .First();
            room.RemoveDuplicateVertices();
            return room;
        }
        ok = false;
        return null;
    }
    PFPolygon AskForPolygonByModelLines(string prompt, out bool ok)
    {
        var references = PickObjects(prompt);
        IEnumerable<ModelLine> mls = DocUtils.CastToType<ModelLine>(references);
        return JoinWallsToBoundary(mls, out ok);
    }

    /// <summary>
    /// Only the first joined chain is used. A chain counts as closed when its first and last points
    /// coincide; the first point is then dropped so each vertex appears once, e.g. A,B,C,D,A
    /// becomes B,C,D,A.
    /// </summary>
    PFPolygon JoinWallsToBoundary(IEnumerable<ModelLine> mls, out bool ok)
    {
        var boundaries = Geo.RandomlyJoinLines(mls.ModelLinesToLines().ToList());
        var boundary = boundaries[0];
        if (!Geo.SamePoint(boundary.Points.First(), boundary.Points.Last()))
        {
            ok = false;
            return null;
        }
        boundary.Points = boundary.Points.Skip(1).ToArray();
        var bound = new PFPolygon(boundary.Points);
        bound.Simplify();
        bound.MakeCCW();
        ok = true;
        return bound;
    }

    /// <summary>
    /// The door location is used as is, not moved onto the boundary, and its family name is handed
    /// to DocUtils.
    /// </summary>
    private void SetEntranceFromExistingDoor(Element door)
    {
        EntrancePoints = new List<PFPoint>() { door.ToXYZ()!.ToPFPoint() };
        EntranceByExistingDoor = true;
        string doorFamily = (door as FamilyInstance).Symbol.FullName();
        DocUtils.SetEntranceDoorFamily(doorFamily);
    }

    /// <summary>
    /// Curtain walls take priority; walls with window inserts are tried only when no curtain wall
    /// overlaps the boundary.
    /// </summary>
    protected bool InferFacade()
    {
        var walls = WallsOverlappingWithBoundary();
        var curtainWalls = walls.Where(w => w.WallType.Kind == WallKind.Curtain).ToList();
        if (curtainWalls.Any())
        {
            WallsToFacade(curtainWalls);
            return true;
        }
        // FindInserts is asked for rectangular openings only, leaving out shadows and embedded or
        // shared embedded walls; an insert counts when its element is in the Windows category.
        var wallsWithWindows = walls.Where(w => w.FindInserts(true, false, false, false).Any(i => DocUtils.Doc.GetElement(i).IsOf(BuiltInCategory.OST_Windows))).ToList();
        if (wallsWithWindows.Any())
        {
            WallsToFacade(wallsWithWindows);
            return true;
        }
        return false;
    }
    protected void WallsToFacade(List<Wall> walls)
    {
        Facade = WallsToProjectedPFPolylines(walls);
    }
    /// <summary>
    /// Repeats the pick until at least one boundary segment matches, so it returns true whenever it
    /// returns.
    /// </summary>
    protected bool AskForFacadeByExistingWalls()
    {
        do
        {
            var w = AskForWalls("Get facades");
            WallsToFacade(w);
            if (!Facade.Any())
                TaskDialog.Show("Oops", "Please select walls on the boundary of the room of the plan which contain the facade.");
        } while (!Facade.Any());

        return Facade.Any();
    }
    /// <summary>
    /// The result is made of boundary segments, not wall lines: a segment is kept when its centroid
    /// lies within 10 of the nearest wall line. Wall lines are first shifted by the negated Vector
    /// to match the translated boundary.
    /// </summary>
    protected List<PFPolyline> WallsToProjectedPFPolylines(List<Wall> walls)
    {
        var wallLinesProjected = walls.Select(w => Utils.ToLine(Utils.ToCurve(w))).ToArray();
        for (int i = 0; i < wallLinesProjected.Length; i++)
        {
            wallLinesProjected[i].Translate(Geo.NegateVector(Vector));
        }
        // Needed because Min throws on an empty sequence.
        if (wallLinesProjected.None()) return new();
        var boundaryExploded = Boundary.ExplodeToLines();
        var wallsOnBoundary = new List<PFPolyline>();
        foreach (var segment in boundaryExploded)
        {
            var closestWall = wallLinesProjected.Min(w => w.Distance(segment.Centroid()));
            if (closestWall < 10)
                wallsOnBoundary.Add(segment.ToPolyline());
        }
        return wallsOnBoundary;
    }

    /// <summary>
    /// A wall counts when the summed length of its line's overlap with the boundary exceeds 10, so
    /// walls that only touch or cross it are left out.
    /// </summary>
    private List<Wall> WallsOverlappingWithBoundary()
    {
        return DocUtils.GetWallsLevel()
            .Where(w => Boundary
                .IntersectLineLevel(w.ToCurve().ToLine())
                .Sum(l => l.Length()) > 10)
            .ToList();
    }

    protected XYZ PickPoint(string prompt)
    {
        return DocUtils.App.ActiveUIDocument.Selection.PickPoint(prompt);
    }
    protected IList<Reference> PickObjects(string prompt)
    {
        return DocUtils.App.ActiveUIDocument.Selection.PickObjects(ObjectType.Element, prompt);
    }
    protected IList<Reference> PickObjects(string prompt, FilterByCategory filter)
    {
        return DocUtils.App.ActiveUIDocument.Selection.PickObjects(ObjectType.Element, filter, prompt);
    }
    protected Reference PickObject(string prompt, FilterByCategory filter)
    {
        return DocUtils.App.ActiveUIDocument.Selection.PickObject(ObjectType.Element, filter, prompt);
    }
    protected Reference PickObject(string prompt)
    {
        return DocUtils.App.ActiveUIDocument.Selection.PickObject(ObjectType.Element, prompt);
    }
    /// <summary>
    /// Circle mode uses the centre of the picked arc's bounding box in the active view; point mode
    /// may turn into a line; any other mode sets nothing.
    /// </summary>
    protected void AskForEntrance(bool inferToLine)
    {
        Selection selection = DocUtils.App.ActiveUIDocument.Selection;
        if (GetPreferences.GetEntranceMode == GetEntranceMode.Circle)
        {
            Reference reference = selection.PickObject(ObjectType.Element, "Please select the circle representing the entrance of the plan");
            DocUtils.CastToType<ModelArc>(reference, out var entrance);
            SetEntrance(entrance);
        }
        else if (GetPreferences.GetEntranceMode == GetEntranceMode.Point)
            AskForEntranceByPoint(inferToLine);
    }

    protected void AskForEntranceByPoint(bool inferToLine)
    {
        XYZ entranceXYZ = DocUtils.App.ActiveUIDocument.Selection.PickPoint("Please select the entrance of the plan");
        if (inferToLine) SetEntranceByInferringLine(entranceXYZ);
        else SetEntrance(entranceXYZ);
    }
    /// <summary>
    /// Picks the single room edge, over all stored room polygons, nearest to the picked point; with
    /// no stored rooms it falls back to a point entrance.
    /// </summary>
    private void SetEntranceByInferringLine(XYZ entranceXYZ)
    {
        List<PFPolygon> rooms = existingRooms.SelectMany(r => r.Item1).ToList();
        if (rooms.Any())
        {
            IntPoint entrancePoint = entranceXYZ.XYZToIntPoint();
            EntranceLines = new()
            {
                rooms
                    .SelectMany(r => r.ExplodeToLines())
                    .OrderBy(l => l.Distance(entrancePoint))
                    .First()
            };
        }
        else SetEntrance(entranceXYZ);
    }
    private void SetEntrance(ModelArc entrance)
    {
        BoundingBoxXYZ boundingBoxXYZ = entrance.get_BoundingBox(DocUtils.Doc.ActiveView);
        XYZ location = (boundingBoxXYZ.Min + boundingBoxXYZ.Max) / 2.0;
        SetEntrance(location);
    }
    /// <summary>
    /// The picked point is not translated, so this suits input taken before TranslateToOrigin.
    /// </summary>
    protected void SetEntrance(XYZ entrance)
    {
        IntPoint location = entrance.XYZToIntPoint();
        EntrancePoints = new List<PFPoint>() { Boundary.CPPoint(location).ToPFPoint() };
    }
    /// <summary>
    /// Lazy: walls are tested only as the caller enumerates, keeping those whose line has a
    /// non-empty clip against the boundary.
    /// </summary>
    public IEnumerable<Tuple<Curve, Wall>> GetWallsInBoundary()
    {
        foreach (var wall in DocUtils.GetWallsLevel())
        {
            var curve = wall.ToCurve();
            var line = Utils.ToLine(curve);
            if (Boundary.ClipIntersection(line).Any())
            {
                yield return Tuple.Create(curve, wall);
            }
        }
    }
    protected List<Wall> AskForWalls(string prompt)
    {
        var references = PickObjects(prompt, new FilterByCategory(BuiltInCategory.OST_Walls));
        return DocUtils.CastToType<Wall>(references).ToList();
    }
    /// <summary>
    /// Runs after translation, so a picked point is shifted by the negated Vector. A point entrance
    /// clears EntranceLines and a wall entrance clears EntrancePoints, so only one kind remains.
    /// </summary>
    public void RepickInput(InputFeedback inputFeedback)
    {
        if (inputFeedback.InputEntityType == InputEntityType.Entrance)
        {
            if (inputFeedback.InputGeometryType == InputGeometryType.Point)
            {
                IntPoint location = DocUtils.App.ActiveUIDocument.Selection.PickPoint("Please select the entrance of the plan").XYZToIntPoint();
                location = Geo.TranslatePoint(location, Geo.NegateVector(Vector));
                EntrancePoints = new List<PFPoint>() { Boundary.CPPoint(location).ToPFPoint() };
                EntranceLines.Clear();
            }
            else if (inputFeedback.InputGeometryType == InputGeometryType.Wall)
            {
                SetEntranceWithWalls();
                EntrancePoints.Clear();
            }
        }
        else if (inputFeedback.InputEntityType == InputEntityType.Facade)
        {
            AskForFacadeByExistingWalls();
        }
        DocUtils.ClearSelection();
    }
    /// <summary>
    /// Switches the stored entrance mode to Wall, loops until the picked walls match boundary
    /// segments, then splits those polylines into single lines.
    /// </summary>
    private void SetEntranceWithWalls()
    {
        GetPreferences.GetEntranceMode = GetEntranceMode.Wall;
        List<PFPolyline> wallsOnBoundary = new List<PFPolyline>();
        do
        {
            var walls = AskForWalls("Pick walls");
            wallsOnBoundary = WallsToProjectedPFPolylines(walls);
            if (!wallsOnBoundary.Any())
                TaskDialog.Show("Oops", "Please select walls on the boundary of the room of the plan.");
        } while (!wallsOnBoundary.Any());
        EntranceLines = wallsOnBoundary.SelectMany(r => r.ExplodeToLines()).ToList();
    }
}
