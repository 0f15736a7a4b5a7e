/*
 * Decides whether a request is usable: it requires units of "m", requires the program and options
 * to be present, and bounds both list sizes and coordinates.
 */
using System;
using System.Linq;

namespace TorbeFen.Archicad.Engine;

public static class PlaygroundRequestValidator
{
    public static bool IsValid(PlaygroundRequestDto request)
    {
        var geometry = request.Geometry;
        if (geometry is null || geometry.Units != "m" || request.Program is null || request.Options is null)
        {
            return false;
        }

        // A null list fails its count pattern, so a missing boundary, facade list or room list
        // rejects the request, while an empty room list passes.
        if (geometry.Boundary is not { Count: >= 4 and <= 64 }
            || !geometry.Boundary.All(IsPoint)
            || !IsPoint(geometry.Entrance)
            || geometry.Facades is not { Count: >= 1 and <= 64 }
            || !geometry.Facades.All(facade => facade is { Count: >= 2 and <= 64 } && facade.All(IsPoint))
            || geometry.RequiredRooms is not { Count: <= 32 })
        {
            return false;
        }

        return geometry.RequiredRooms.All(room =>
            room is not null
            && IsPoint(room.Location)
            && !string.IsNullOrWhiteSpace(room.Function));
    }

    /// <summary>
    /// A point must be exactly two finite coordinates, each within one million in absolute value,
    /// so NaN, infinity and 3-D arrays fail.
    /// </summary>
    private static bool IsPoint(double[]? point)
        => point is { Length: 2 }
           && point.All(value => double.IsFinite(value) && Math.Abs(value) <= 1_000_000);
}
