/*
 * Builds and applies room filters for a library of assets. GenerateRoomFilters makes one
 * RoomFilter per distinct valid room name, offering as amounts the room counts the assets hold.
 * Amounts start off and area and width minimums start at zero, so a fresh set passes every asset.
 * Passes then checks one asset against RoomFilters in order: counts, minimum area, minimum width.
 * Widths are cached per room object until the next GenerateRoomFilters call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Geometry.Float;
using Utils;
using Dorvomex.RevitAsset.Asset;

namespace Dorvomex.RevitAsset.Filter;

public class FilterManager
{
    public List<RoomFilter> RoomFilters { get; set; } = new List<RoomFilter>();
    private readonly Dictionary<RevitRoom, double> roomWidths = new Dictionary<RevitRoom, double>();

    public FilterManager() { }

    public void GenerateRoomFilters(Asset.Library library)
    {
        roomWidths.Clear();

        var assets = library?.Assets?.Where(a => a != null)?.ToList() ?? new List<Asset.Asset>();
        // A null library gives no assets; one asset with a null room list leaves no filters at
        // all.
        if (assets.Any(a => a.RevitRooms == null))
        {
            RoomFilters = new List<RoomFilter>();
            return;
        }

        var uniqueRoomName = assets.SelectMany(ValidRooms).Select(r => r.Name).Distinct();
        var filter = new List<RoomFilter>();
        foreach (var name in uniqueRoomName)
        {
            // Per-asset counts, de-duplicated, where assets without the name give 0. Example:
            // assets with 2, 1 and 0 bedrooms give 2, 1, 0.
            var counts = assets.Select(a => ValidRooms(a).Count(r => r.Name == name)).Distinct().ToList();

            var amountFilters = new List<AmountFilter>();
            // A single shared count offers no choice, so no amounts are made.
            foreach (var count in counts.Count <= 1 ? Enumerable.Empty<int>() : counts)
            {
                // Zero is never offered, so once any amount of a name is on, assets lacking that
                // room fail; the example yields amounts 2 and 1.
                if (count == 0)
                {
                    continue;
                }

                var filterAmount = new AmountFilter(count, false);
                amountFilters.Add(filterAmount);
            }

            var areaFilter = new AreaFilter();
            var widthFilter = new WidthFilter(new Domain1D(0, double.MaxValue));
            var roomFilter = new RoomFilter(name, areaFilter, widthFilter, amountFilters);
            filter.Add(roomFilter);
        }

        RoomFilters = filter;
    }

    /// <summary>
    /// Fails only a null asset or a failed check; a null room list passes everything.
    /// </summary>
    public bool Passes(Asset.Asset asset)
    {
        if (asset == null)
        {
            return false;
        }

        if (asset.RevitRooms == null)
        {
            return true;
        }

        var checkRooms = ValidRooms(asset).ToList();
        foreach (var roomFilter in RoomFilters)
        {
            if (roomFilter.AmountFilters.None(f => f.On))
            {
                continue;
            }

            var filteredAmounts = roomFilter.AmountFilters.Where(f => f.On).Select(f => f.Amount);
            var roomCount = checkRooms.Count(r => r.Name == roomFilter.Name);
            if (!filteredAmounts.Contains(roomCount))
            {
                return false;
            }
        }

        // Only nonzero minimums apply: each room of the name must reach it, absent names are
        // skipped, and Max is never read.
        foreach (var roomAreaFilter in RoomFilters.Where(r => !Common.AlmostEqualsZero(r.AreaFilter.AreaDomain.Min)))
        {
            var rooms = checkRooms.Where(r => r.Name == roomAreaFilter.Name);
            if (rooms.None())
            {
                continue;
            }

            if (rooms.Any(r => r.Shape.Area() < roomAreaFilter.AreaFilter.AreaDomain.Min))
            {
                return false;
            }
        }

        foreach (var roomFilter in RoomFilters.Where(r => !Common.AlmostEqualsZero(r.WidthFilter.Domain.Min)))
        {
            var roomsToCheck = checkRooms.Where(r => r.Name == roomFilter.Name);
            if (roomsToCheck.None())
            {
                continue;
            }

            foreach (var roomInstance in roomsToCheck)
            {
                var width = GetRoomWidth(roomInstance);
                if (width < roomFilter.WidthFilter.Domain.Min)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Keeps rooms with a non-blank name, at least three outline points, a non-null hole list whose
    /// holes each have three or more points, and an area above 1e-5. A null along the chain makes
    /// the comparison false and drops the room.
    /// </summary>
    private static IEnumerable<RevitRoom> ValidRooms(Asset.Asset asset)
    {
        return asset.RevitRooms.Where(room => room != null &&
                                              !string.IsNullOrWhiteSpace(room.Name) &&
                                              room.Shape?.Polygon?.Points?.Length >= 3 &&
                                              room.Shape.Holes != null && room.Shape.Holes.All(hole => hole?.Points?.Length >= 3) &&
                                              room.Shape.Area() > 1e-5);
    }

    private double GetRoomWidth(RevitRoom room)
    {
        if (roomWidths.TryGetValue(room, out var width))
        {
            return width;
        }

        var cellGrid = new LargestRectangleInPolygonWithHolesCellGrid(room.Shape);
        cellGrid.LargestRectangle();
        var plines = cellGrid.LargestRectanglePolygon?.ExplodeToLines();
        // Shorter of the first two edges of the largest-rectangle polygon, so edges 3000 and 2400
        // give 2400. No rectangle, or fewer than two edges, gives 0, which fails any positive
        // minimum.
        width = plines != null && plines.Length >= 2
            ? Math.Min(plines[0].Length(), plines[1].Length())
            : 0;

        roomWidths.Add(room, width);
        return width;
    }
}
