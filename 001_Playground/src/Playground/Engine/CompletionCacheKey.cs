/*
 * Builds a compact JSON string that identifies a completion request for caching. It covers room
 * functions and polygons, boundary, facade segments, entrance, the current global settings and
 * door overrides, sorted so that equivalent inputs give the same string.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dorvomex.Settings;

namespace Playground.Engine;

public static class CompletionCacheKey
{
    public static string Create(
        JObject candidate, JObject input, JObject overrides, JToken? apiDoorWidths = null)
    {
        var source = (JArray)input["boundary"]!;
        // Facade edge index i is the boundary segment from vertex i to vertex i+1, wrapping at the
        // end; with 4 vertices, index 3 gives vertices 3 and 0.
        var facades = ((JArray)input["facadeEdges"]!).Select(index =>
        {
            var first = Point(source[(int)index!]);
            var second = Point(source[((int)index + 1) % source.Count]);

            // Sorting the endpoints by compact JSON makes a segment's key independent of
            // direction; the outer sort removes dependence on facade order.
            return new JArray(new[] { first, second }
                .OrderBy(point => point.ToString(Formatting.None), StringComparer.Ordinal));
        }).OrderBy(line => line.ToString(Formatting.None), StringComparer.Ordinal);

        var doorOverrides = new JObject();

        // Names are parsed as integers to sort numerically (2 before 10) and to normalise keys, so
        // "02" becomes "2"; a non-numeric name throws.
        foreach (var door in overrides.Properties().OrderBy(door => int.Parse(door.Name)))
        {
            doorOverrides[int.Parse(door.Name).ToString()] = Point(door.Value["location"]);
        }

        // Read from the static presenter, so the key reflects whatever settings were last assigned
        // there.
        var settings = Dorvomex.Settings.CustomSettingsPresenter.CustomSettings;

        var payload = new JObject
        {
            ["rooms"] = new JArray(((JArray)candidate["rooms"]!).Select(room => new JObject
            {
                ["function"] = room["function"]!.DeepClone(), ["polygon"] = Polygon(room["polygon"])
            })),
            ["geometry"] = new JObject
            {
                ["boundary"] = Polygon(source),
                ["facades"] = new JArray(facades),
                ["entrance"] = Point(candidate["entrance"] ?? input["entrance"])
            },
            ["settings"] = new JArray(
                settings.SelectedWallWidthExterior, settings.SelectedWallWidthInterior,
                settings.MaximizeDoubleBeds, settings.DoorOpensInsideCirculation,
                settings.DoorOpensInsideLiving, settings.DoorOpensInsideBed, settings.DoorOpensInsideBath,
                settings.DoorOpensInsideToilet, settings.DoorOpensInsideStorage),
            ["doorOverrides"] = doorOverrides
        };

        // Only whether apiDoorWidths is present matters; the widths written come from Furniture.
        if (apiDoorWidths is not null)
        {
            payload["doorWidths"] = new JArray(Furniture.doorWidths
                .OrderBy(item => item.Key).Select(item => new JArray(item.Key.ToString(), item.Value)));

            payload["entranceDoorWidth"] = Furniture.entranceDoorWidth;
        }

        return payload.ToString(Formatting.None);
    }

    private static JArray Polygon(JToken? value) => new(((JArray)value!).Select(Point));

    private static JArray Point(JToken? value)
    {
        var point = InputGeometry.Point(value!);

        return new JArray(point.X, point.Y);
    }
}
