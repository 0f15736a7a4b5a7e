/*
 * Tests floor plans against per-room-function size and facade limits and keeps the plans that
 * pass. Apply and Allows(plan) first drop unusable filters, then check facade contact on the
 * plan's split rooms, and only then build internal rooms to check area and the largest-rectangle
 * short side. A filter applies only to rooms whose trimmed, lower-cased function equals its own. A
 * plan with no room of a filter's function passes that filter. InternalRoom carries the outer and
 * internal outlines that the size checks use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Dorvomex.Entities;
using Dorvomex.PlanLibrary;

namespace Dorvomex.PlanFiltering;

public class DimensionalFilter
{
    public DimensionalFilter(string roomFunction, double? minAreaSquareMeters, double? maxAreaSquareMeters, double? minDimensionMillimeters, FacadeRequirement facade = FacadeRequirement.Any)
    {
        // Null becomes empty, and surrounding spaces are trimmed; a blank function later makes
        // ActiveFilters drop the filter.
        RoomFunction = (roomFunction ?? "").Trim();
        NormalizedRoomFunction = NormalizeRoomFunction(RoomFunction);
        MinAreaSquareMeters = minAreaSquareMeters;
        MaxAreaSquareMeters = maxAreaSquareMeters;
        MinDimensionMillimeters = minDimensionMillimeters;
        Facade = facade;
    }

    public string RoomFunction { get; }
    public string NormalizedRoomFunction { get; }
    public double? MinAreaSquareMeters { get; }
    public double? MaxAreaSquareMeters { get; }
    public double? MinDimensionMillimeters { get; }
    public FacadeRequirement Facade { get; }

    public bool HasConstraints =>
        MinAreaSquareMeters.HasValue ||
        MaxAreaSquareMeters.HasValue ||
        MinDimensionMillimeters.HasValue ||
        Facade != FacadeRequirement.Any;

    /// <summary>
    /// For every room, each facade filter of the same function must agree: Required demands
    /// contact, and any other non-Any value demands no contact. Rooms without a matching filter,
    /// and an empty room list, pass.
    /// </summary>
    public static bool AllowsFacades(IEnumerable<RoomBase> rooms, IEnumerable<PFPolyline> facades, IEnumerable<DimensionalFilter> filters)
    {
        var facadeFilters = ActiveFilters(filters).Where(filter => filter.Facade != FacadeRequirement.Any).ToList();
        if (!facadeFilters.Any())
            return true;

        // The facade list is materialised once so every room and filter pair can reuse it.
        var facadePolylines = facades?.ToList() ?? new List<PFPolyline>();
        return (rooms ?? Enumerable.Empty<RoomBase>()).All(room =>
            facadeFilters
                .Where(filter => filter.MatchesRoomFunction(room.RoomFunction))
                .All(filter => HasFacadeContact(room.Boundary, facadePolylines) == (filter.Facade == FacadeRequirement.Required)));
    }

    /// <summary>
    /// Contact counts only when some shared piece is longer than Geo.tolerance, so a boundary that
    /// only touches a facade at a point or grazes it does not qualify. A null boundary gives false.
    /// </summary>
    public static bool HasFacadeContact(PFPolygon boundary, IEnumerable<PFPolyline> facades)
    {
        return boundary?
            .IntersectLineLevel(facades ?? Enumerable.Empty<PFPolyline>())
            .Any(segment => segment.Length() > Geo.tolerance) == true;
    }

    public static string NormalizeRoomFunction(string roomFunction)
    {
        return (roomFunction ?? "").Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Null plans are always removed, even when no filter is active.
    /// </summary>
    public static List<Plan> Apply(IEnumerable<Plan> plans, IEnumerable<DimensionalFilter> filters)
    {
        var activeFilters = ActiveFilters(filters);
        if (!activeFilters.Any())
            return (plans ?? Enumerable.Empty<Plan>()).Where(plan => plan != null).ToList();

        return (plans ?? Enumerable.Empty<Plan>()).Where(plan => plan != null && Allows(plan, activeFilters)).ToList();
    }

    public static bool Allows(Plan plan, IEnumerable<DimensionalFilter> filters)
    {
        var activeFilters = ActiveFilters(filters);
        if (!activeFilters.Any())
            return true;
        if (plan == null)
            return false;
        // Facade checks run on the plan's split rooms before the internal rooms are built, so a
        // facade failure skips that work.
        if (!AllowsFacades(plan.GetSplittedRooms(), plan.Facades, activeFilters))
            return false;

        // Filters with only a facade requirement are already settled and are removed here.
        activeFilters = activeFilters
            .Where(filter =>
                filter.MinAreaSquareMeters.HasValue ||
                filter.MaxAreaSquareMeters.HasValue ||
                filter.MinDimensionMillimeters.HasValue)
            .ToList();
        if (!activeFilters.Any())
            return true;

        var rooms = InternalRoomGeometry.GetInternalRooms(plan);
        return activeFilters.All(filter => filter.Allows(rooms));
    }

    /// <summary>
    /// Drops null filters, filters without any limit, and filters whose function is blank, because
    /// these cannot constrain a plan.
    /// </summary>
    private static List<DimensionalFilter> ActiveFilters(IEnumerable<DimensionalFilter> filters)
    {
        return (filters ?? Enumerable.Empty<DimensionalFilter>())
            .Where(filter =>
                filter != null &&
                filter.HasConstraints &&
                !string.IsNullOrWhiteSpace(filter.NormalizedRoomFunction))
            .ToList();
    }

    private bool Allows(IEnumerable<InternalRoom> rooms)
    {
        var matchingRooms = (rooms ?? Enumerable.Empty<InternalRoom>())
            .Where(room => MatchesRoomFunction(room.RoomFunction))
            .ToList();

        // A missing room of this function does not fail the filter.
        if (!matchingRooms.Any())
            return true;

        return matchingRooms.All(Allows);
    }

    private bool Allows(InternalRoom room)
    {
        // A room with no usable internal outline passes only when the filter has no limits.
        // Filters reaching here through Allows(plan) always have limits, so such a room fails
        // them.
        if (room == null || !room.HasInternalBoundary)
            return !HasConstraints;

        if (MinAreaSquareMeters.HasValue || MaxAreaSquareMeters.HasValue)
        {
            // The outline area is converted to square metres before it is compared with both
            // bounds inclusively; for example, 11.5 fails a minimum of 12 and passes a maximum of
            // 11.5.
            var areaSquareMeters = room.InternalBoundary.Area() / GeometryUnits.PerSquareMetre;
            if (MinAreaSquareMeters.HasValue && areaSquareMeters < MinAreaSquareMeters.Value)
                return false;
            if (MaxAreaSquareMeters.HasValue && areaSquareMeters > MaxAreaSquareMeters.Value)
                return false;
        }

        if (MinDimensionMillimeters.HasValue)
        {
            // Uses the largest rectangle that fits inside the internal outline with no obstacles.
            // For example, a 2400 by 3100 rectangle gives 2400, which fails a 2500 mm minimum.
            var maxRectangleSize = room.InternalBoundary
                .LargestEmptyRectangle(false, Enumerable.Empty<PFMultiPoint>())
                .MinSize();
            if (maxRectangleSize < MinDimensionMillimeters.Value)
                return false;
        }

        return true;
    }

    private bool MatchesRoomFunction(string roomFunction)
    {
        // The comparison is case-insensitive and ignores outer spaces, so " Bed " matches a filter
        // built with "bed".
        return NormalizeRoomFunction(roomFunction) == NormalizedRoomFunction;
    }

    /// <summary>
    /// Lists the limits in a fixed order, for example "Dimensional Filter (Bed: min area 9.5 m2)",
    /// or "no constraints" when none are set.
    /// </summary>
    public override string ToString()
    {
        var parts = new List<string>();
        if (Facade != FacadeRequirement.Any)
            parts.Add("façade contact " + Facade.ToString().ToLowerInvariant());
        if (MinAreaSquareMeters.HasValue)
            parts.Add("min area " + FormatValue(MinAreaSquareMeters.Value) + " m2");
        if (MaxAreaSquareMeters.HasValue)
            parts.Add("max area " + FormatValue(MaxAreaSquareMeters.Value) + " m2");
        if (MinDimensionMillimeters.HasValue)
            parts.Add("min short side of largest internal rectangle " + FormatValue(MinDimensionMillimeters.Value) + " mm");

        var constraintText = parts.Any() ? string.Join(", ", parts) : "no constraints";
        return "Dimensional Filter (" + RoomFunction + ": " + constraintText + ")";
    }

    private static string FormatValue(double value)
    {
        // Rounds to three decimals and drops trailing zeros, so 12.34567 becomes "12.346" and 9.5
        // becomes "9.5".
        return Math.Round(value, 3).ToString("0.###");
    }
}

public class InternalRoom
{
    public InternalRoom(PFPolygon boundary, PFPolygon internalBoundary, string roomFunction)
    {
        Boundary = boundary;
        InternalBoundary = internalBoundary;
        RoomFunction = roomFunction;
    }

    public PFPolygon Boundary { get; }
    public PFPolygon InternalBoundary { get; }
    public string RoomFunction { get; }

    /// <summary>
    /// The area threshold excludes empty or degenerate outlines whose area is effectively zero.
    /// </summary>
    public bool HasInternalBoundary => InternalBoundary != null && InternalBoundary.Area() > 1e-5;
}
