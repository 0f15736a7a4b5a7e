/*
 * Computes the usable interior outline of each room in a plan by cutting thickened walls out of
 * the room shapes. Exterior boundary edges, interior walls and squares placed on interior wall
 * points are merged into one set of clipping polygons, built once and reused for every split room.
 * Each room keeps only the largest piece left after the cut, simplified and turned
 * counterclockwise.
 */
using Geometry;
using Dorvomex.Entities;
using Dorvomex.Settings;

namespace Dorvomex.PlanFiltering;

public static class InternalRoomGeometry
{
    public static IReadOnlyList<InternalRoom> GetInternalRooms(Plan plan)
    {
        var internalRooms = new List<InternalRoom>();
        if (plan?.Boundary == null)
        {
            return internalRooms;
        }

        var walls = GetThickenedWalls(plan).ToList();
        // Merging up front lets overlapping wall strips subtract as one shape; with no walls the
        // clipper list is empty.
        var wallClippers = walls.Any() ? Geo.Union(walls).ToList() : new List<PFPolygon>();

        foreach (var roomBase in plan.GetSplittedRooms())
        {
            var internalPolygon = GetLargestInternalBoundary(roomBase.Boundary, wallClippers);
            // A room whose cut leaves nothing usable is still added, with a null internal polygon.
            internalRooms.Add(new InternalRoom(roomBase.Boundary, internalPolygon, roomBase.RoomFunction));
        }

        return internalRooms;
    }

    private static IEnumerable<PFPolygon> GetThickenedWalls(Plan plan)
    {
        foreach (var line in plan.Boundary.ExplodeToLines())
        {
            yield return line.Thicken(CustomSettingsPresenter.CustomSettings.SelectedWallWidthExterior);
        }

        var interiorWalls = plan.GetAllInteriorWalls();
        foreach (var line in interiorWalls)
        {
            yield return line.Thicken(CustomSettingsPresenter.CustomSettings.SelectedWallWidthInterior);
        }

        foreach (var square in interiorWalls.SelectMany(line => Geo.CreateSquares(line.Points, CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior())))
        {
            yield return square;
        }
    }

    private static PFPolygon GetLargestInternalBoundary(PFPolygon roomPolygon, IEnumerable<PFPolygon> wallClippers)
    {
        if (roomPolygon == null)
        {
            return null;
        }

        // Slivers of area 1e-05 or less are dropped before the largest piece is chosen.
        var internalPolygon = roomPolygon.ClipDifference(wallClippers)
                                         .Where(room => room != null && room.Area() > 1e-05)
                                         .OrderByDescending(room => room.Area())
                                         .ToList()
                                         .FirstOrDefault();

        if (internalPolygon == null)
        {
            return null;
        }

        internalPolygon.Simplify();
        internalPolygon.MakeCCW();
        return internalPolygon;
    }
}
