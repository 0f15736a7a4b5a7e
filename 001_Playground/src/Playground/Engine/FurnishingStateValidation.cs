/*
 * Checks the shape and value ranges of a saved furnishing state held as JSON, and throws an
 * ArgumentException with one shared message at the first problem it finds. Validate checks the top
 * level and each room, hands the context object to ValidateContext and each furnishing option to
 * ValidateOption, and all of these rest on the Array, Integer, Number, Boolean and Point helpers.
 * Point and Polygon also call InputGeometry, whose own error messages then surface instead of the
 * shared one. Geometry stored in internal units is checked here by range only, while metre
 * coordinates also go through InputGeometry.Point.
 */
using Newtonsoft.Json.Linq;
using Dorvomex.Furnishing;

namespace Playground.Engine;

/// <summary>
/// Lightweight schema check for a saved furnishing state.
/// </summary>
public static class FurnishingStateValidation
{
    private const string Message = "Invalid saved furnishing state. Reopen the original design and try again.";

    public static void Validate(JObject state, int roomCount)
    {
        // roomCount must be 1 to 32 and version must be the integer 1. Every room-count check
        // below uses this same roomCount, so the rooms arrays in the state and in its context must
        // both have exactly that many entries.
        if (state == null || roomCount is < 1 or > 32 || Integer(state["version"], minimum: 1, maximum: 1) != 1)
            Fail();

        var rooms = Array(state["rooms"], roomCount, roomCount);
        if (state["context"] is not JObject context)
            throw new ArgumentException(Message);
        ValidateContext(context, roomCount);

        foreach (var roomValue in rooms)
        {
            if (roomValue is not JObject room)
                throw new ArgumentException(Message);

            // A missing door key fails, but an explicit JSON null is accepted, and the room is
            // then checked without a door.
            if (room["door"] == null)
                Fail();

            if (room["door"]!.Type != JTokenType.Null)
            {
                // A door has six entries: x and y, two flags, a type from the door set, and an
                // integer from -1 to roomCount - 1. With roomCount 3, the last entry may be -1, 0,
                // 1 or 2.
                var door = Array(room["door"], 6, 6);
                // The two loose coordinates are wrapped into a two-element array so they go
                // through the same metre point check as any other point.
                Point(new JArray(door[0], door[1]));
                Boolean(door[2]);
                Boolean(door[3]);
                if (!Dorvomex.Settings.Furniture.doors.Contains(Type(door[4])))
                    Fail();
                Integer(door[5], -1, roomCount - 1);
            }

            foreach (var value in Array(room["options"], 0, 128))
                ValidateOption(value);

            // The living block is optional; when present it must be a triple of two polygons and a
            // list of two-point virtual entrances.
            if (room["living"] != null)
            {
                var living = Array(room["living"], 3, 3);
                Polygon(living[0]);
                Polygon(living[1]);
                foreach (var virtualEntrance in Array(living[2], 0, 128))
                    Points(virtualEntrance, 2, 2);
            }
        }
    }

    private static void ValidateContext(JObject context, int roomCount)
    {
        // There must be exactly nine settings: two integer lengths in internal units, bounded by
        // 100–600 mm and 50–400 mm, then a 0 or 1 value, then six booleans at indices 3 to 8.
        var settings = Array(context["settings"], 9, 9);
        Integer(settings[0], Geometry.GeometryUnits.Millimetres(100), Geometry.GeometryUnits.Millimetres(600));
        Integer(settings[1], Geometry.GeometryUnits.Millimetres(50), Geometry.GeometryUnits.Millimetres(400));
        Integer(settings[2], minimum: 0, maximum: 1);
        for (int index = 3; index < settings.Count; index++)
            Boolean(settings[index]);

        if (context["geometry"] is not JObject geometry || context["doorOverrides"] is not JObject doorOverrides)
            throw new ArgumentException(Message);

        Points(geometry["boundary"], 4, 64, internalUnits: true);
        Point(geometry["entrance"], internalUnits: true);
        foreach (var facade in Array(geometry["facades"], 1, 64))
            Points(facade, 2, 2, internalUnits: true);

        foreach (var value in Array(context["rooms"], roomCount, roomCount))
        {
            if (value is not JObject room || room["function"] is not JToken function || function.Type != JTokenType.String)
                throw new ArgumentException(Message);
            Points(room["polygon"], 4, 64, internalUnits: true);
        }

        // Each door override key must parse as an integer room index below roomCount, and its
        // value must be a point in internal units.
        foreach (var entry in doorOverrides.Properties())
        {
            if (!int.TryParse(entry.Name, out int roomIndex) || roomIndex < 0 || roomIndex >= roomCount)
                Fail();
            Point(entry.Value, internalUnits: true);
        }
    }

    /// <summary>
    /// An option is a triple of plain objects, line-based objects and corners. Each list may hold
    /// up to 128 entries, but together they may not exceed 128, so 100 objects plus 29 corners
    /// fails.
    /// </summary>
    private static void ValidateOption(JToken value)
    {
        var option = Array(value, 3, 3);
        var objects = Array(option[0], 0, 128);
        var lineObjects = Array(option[1], 0, 128);
        var corners = Array(option[2], 0, 128);
        if (objects.Count + lineObjects.Count + corners.Count > 128)
            Fail();

        foreach (var entryValue in objects)
        {
            // Object entries have seven fields. Entries 3 and 6 may be any finite numbers, but
            // their sum must also be finite, so two values of 1e308 each pass alone and fail
            // together.
            var entry = Array(entryValue, 7, 7);
            ObjectType(entry[0]);
            Point(new JArray(entry[1], entry[2]));
            double rotation = Number(entry[3]);
            Boolean(entry[4]);
            Boolean(entry[5]);
            if (!double.IsFinite(rotation + Number(entry[6])))
                Fail();
        }

        foreach (var entryValue in lineObjects)
        {
            var entry = Array(entryValue, 2, 2);
            // Line-based entries must use a type that has a depth in the line-based table, the
            // reverse of the ObjectType rule, and must carry a polyline of 2 to 64 metre points.
            if (!Dorvomex.Settings.Furniture.lineBasedFurnitureDepth.ContainsKey(Type(entry[0])))
                Fail();
            Points(entry[1], 2, 64);
        }

        foreach (var cornerValue in corners)
        {
            var corner = Array(cornerValue, 3, 3);
            ObjectType(corner[0]);
            Points(corner[1], 2, 2);
            Boolean(corner[2]);
        }
    }

    /// <summary>
    /// Accepts a furniture type only if it is neither a door type nor a line-based type; those
    /// kinds are kept in their own lists.
    /// </summary>
    private static void ObjectType(JToken value)
    {
        var type = Type(value);
        if (Dorvomex.Settings.Furniture.doors.Contains(type) || Dorvomex.Settings.Furniture.lineBasedFurnitureDepth.ContainsKey(type))
            Fail();
    }

    /// <summary>
    /// Reads an integer from 0 to 49 and also requires it to name a defined FurnitureType member,
    /// so any gaps in the enum within that range still fail.
    /// </summary>
    private static FurnitureType Type(JToken value)
    {
        int raw = Integer(value, minimum: 0, maximum: 49);
        if (!Enum.IsDefined(typeof(FurnitureType), raw))
            Fail();
        return (FurnitureType)raw;
    }

    /// <summary>
    /// Checks for 4 to 64 metre points here, then lets InputGeometry.Polygon reject outlines that
    /// are not axis-aligned once reoriented.
    /// </summary>
    private static void Polygon(JToken value)
    {
        Points(value, 4, 64);
        InputGeometry.Polygon(value);
    }

    private static void Points(JToken value, int minimum, int maximum, bool internalUnits = false)
    {
        foreach (var point in Array(value, minimum, maximum))
            Point(point, internalUnits);
    }

    private static void Point(JToken value, bool internalUnits = false)
    {
        var point = Array(value, 2, 2);
        foreach (JToken coordinate in point)
        {
            // Internal-unit coordinates must be integers within plus or minus 100 m, the limit
            // InputGeometry.Point puts on metres; other coordinates are any finite number and are
            // then checked by InputGeometry.Point.
            if (internalUnits)
                Integer(coordinate, minimum: -(int)Geometry.GeometryUnits.Metres(100), maximum: (int)Geometry.GeometryUnits.Metres(100));
            else
                Number(coordinate);
        }

        if (!internalUnits)
            InputGeometry.Point(point);
    }

    /// <summary>
    /// Only tokens typed as JSON integers pass, so 2.0 fails even though it equals 2. The range
    /// test runs on the double value before the cast to int.
    /// </summary>
    private static int Integer(JToken? value, int minimum, int maximum)
    {
        if (value?.Type != JTokenType.Integer)
            throw new ArgumentException(Message);
        double number = Number(value);
        if (number < minimum || number > maximum)
            Fail();
        return (int)number;
    }

    /// <summary>
    /// Accepts integer or float tokens and rejects NaN and infinities, which a float token can
    /// hold.
    /// </summary>
    private static double Number(JToken? value)
    {
        if (value?.Type is not (JTokenType.Float or JTokenType.Integer))
            throw new ArgumentException(Message);

        double result = (double)value;
        if (!double.IsFinite(result))
            Fail();

        return result;
    }

    private static void Boolean(JToken? value)
    {
        if (value?.Type != JTokenType.Boolean)
            Fail();
    }

    /// <summary>
    /// Any non-array fails with the shared message, including null or a missing key, as does any
    /// length outside minimum to maximum inclusive.
    /// </summary>
    private static JArray Array(JToken? value, int minimum, int maximum)
    {
        if (value is not JArray array || array.Count < minimum || array.Count > maximum)
            throw new ArgumentException(Message);
        return array;
    }

    private static void Fail() => throw new ArgumentException(Message);
}
