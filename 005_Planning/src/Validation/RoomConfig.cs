/*
 * Decides whether a floor plan passes room validation, built either from a library floor plan or
 * from a plan. Each constructor first evaluates the facade filters and then calls ClipRooms, which
 * subtracts thickened walls from every room boundary. The minimum area and dimension checks then
 * run on those clipped shapes for five room functions, with thresholds read from the custom
 * settings. Allows combines the facade result, the geometry flag and both checks.
 */
using System.Linq;
using Geometry;
using Dorvomex.Entities;
using Dorvomex.Furnishing.Entities;
using Dorvomex.Library;
using Dorvomex.PlanFiltering;
using Dorvomex.PlanLibrary;
using Dorvomex.Settings;
using Utils;
using System.Collections.Generic;

namespace Planning.Validation;

internal class RoomConfig
{
    /// <summary>
    /// Clipped room shapes in input order, one per room that ClipRooms processed before it finished
    /// or stopped.
    /// </summary>
    internal IList<RoomBase> InternalRoomPolygons { get; set; }
    private readonly bool facadesAllowed;
    /// <summary>
    /// Cleared when a room leaves no area after clipping; every check then returns false.
    /// </summary>
    private bool geometryValid = true;

    public RoomConfig(LibraryFloorplan libraryPlan)
    {
        var selectedRooms = libraryPlan.AllRooms();
        var facades = libraryPlan.Facades;
        facadesAllowed = DimensionalFilter.AllowsFacades(selectedRooms, facades, CustomSettingsPresenter.CustomSettings.GetFacadeFilters());
        ClipRooms(libraryPlan.Boundary, libraryPlan.InternalWalls, selectedRooms);
    }

    public RoomConfig(Plan plan)
    {
        var roomBases = plan.Rooms;
        facadesAllowed = DimensionalFilter.AllowsFacades(plan.GetSplittedRooms(), plan.Facades, CustomSettingsPresenter.CustomSettings.GetFacadeFilters());
        ClipRooms(plan.Boundary, plan.InteriorWall.Select(l => l.ToPolyline()), roomBases);
    }

    /// <summary>
    /// Each boundary segment is thickened by the exterior wall width and each interior wall segment
    /// by the interior width. The resulting strips are subtracted from every room boundary.
    /// </summary>
    private void ClipRooms(PFPolygon boundary, IEnumerable<PFPolyline> internalWalls, IEnumerable<RoomBase> roomBases)
    {
        var allWalls = new List<PFPolygon>();
        allWalls.AddRange(boundary.ExplodeToLines().Select(l => l.Thicken(CustomSettingsPresenter.CustomSettings.SelectedWallWidthExterior)));
        allWalls.AddRange(internalWalls.SelectMany(l => l.ExplodeToLines()).Select(l => l.Thicken(CustomSettingsPresenter.CustomSettings.SelectedWallWidthInterior)));
        InternalRoomPolygons = new List<RoomBase>();
        foreach (var room in roomBases)
        {
            var clippedRooms = room.Boundary.ClipDifference(allWalls).ToList();
            // A room fully covered by walls stops the loop, so rooms after it are never added.
            if (clippedRooms.None())
            {
                geometryValid = false;
                return;
            }
            // Only the largest piece is kept. For example, pieces of 0.3 and 11.8 units keep 11.8,
            // dropping slivers cut off by walls.
            var selectedRoom = clippedRooms.OrderBy(d => d.Area()).Last();
            var internalRoomBase = new RoomBase(selectedRoom, room.RoomFunction);
            InternalRoomPolygons.Add(internalRoomBase);
        }
    }

    public bool AllowMinimalArea(string roomFunction, double minimalAreaMeters)
    {
        // if the geometry is invalid, we will not allow anything
        if (!geometryValid)
            return false;

        // Rooms are matched by exact function string.
        var relevantRooms = InternalRoomPolygons.Where(r => r.RoomFunction == roomFunction);
        // A function with no rooms in the plan passes.
        if (relevantRooms.None())
            return true;
        // Square metres become geometry units through PerSquareMetre before comparing.
        return relevantRooms.All(r => r.Boundary.Area() >= minimalAreaMeters * GeometryUnits.PerSquareMetre);
    }

    private bool AllowsMinimalDimension(string roomFunction, double minimalDimension)
    {
        // if the geometry is invalid, we will not allow anything
        if (!geometryValid)
            return false;

        var relevantRooms = InternalRoomPolygons.Where(r => r.RoomFunction == roomFunction);
        if (relevantRooms.None())
            return true;
        foreach (var room in relevantRooms)
        {
            // Searches the largest empty rectangle with no obstacle points; its smaller side must
            // reach the threshold converted by PerMetre.
            var lerSizes = room.Boundary.LargestEmptyRectangle(false, new List<PFMultiPoint>());
            if (lerSizes.MinSize() < minimalDimension * GeometryUnits.PerMetre)
                return false;
        }
        return true;
    }

    internal bool Allows()
    {
        // Evaluation short-circuits, so the area and dimension checks run only when facades are
        // allowed and the geometry is valid.
        return facadesAllowed && geometryValid && AllowsMinimalAreas() && AllowsMinimalDimensions();
    }

    private bool AllowsMinimalDimensions()
    {
        // All five checks run before being combined, even after one fails.
        var allowsLiving = AllowsMinimalDimension("Living", CustomSettingsPresenter.CustomSettings.MinimalDimensionLivingRoom);
        var allowsBed = AllowsMinimalDimension("Bed", CustomSettingsPresenter.CustomSettings.MinimalDimensionBedroom);
        var allowsBath = AllowsMinimalDimension("Bath", CustomSettingsPresenter.CustomSettings.MinimalDimensionBathroom);
        var allowsWC = AllowsMinimalDimension("WC", CustomSettingsPresenter.CustomSettings.MinimalDimensionWC);
        var allowsStorage = AllowsMinimalDimension("Storage", CustomSettingsPresenter.CustomSettings.MinimalDimensionStorage);
        return allowsLiving && allowsBed && allowsBath && allowsWC && allowsStorage;
    }

    private bool AllowsMinimalAreas()
    {
        var allowsLiving = AllowMinimalArea("Living", CustomSettingsPresenter.CustomSettings.MinimalAreaLivingRoom);
        var allowsBed = AllowMinimalArea("Bed", CustomSettingsPresenter.CustomSettings.MinimalAreaBedroom);
        var allowsBath = AllowMinimalArea("Bath", CustomSettingsPresenter.CustomSettings.MinimalAreaBathroom);
        var allowsWC = AllowMinimalArea("WC", CustomSettingsPresenter.CustomSettings.MinimalAreaWC);
        var allowsStorage = AllowMinimalArea("Storage", CustomSettingsPresenter.CustomSettings.MinimalAreaStorage);
        return allowsLiving && allowsBed && allowsBath && allowsWC && allowsStorage;
    }
}
