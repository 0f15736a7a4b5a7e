/*
 * Reads plan geometry and a country from JSON, runs the program prediction and returns an
 * anonymous object with room counts clamped to fixed ranges. Geometry errors from
 * InputGeometry.Read propagate to the caller as ArgumentException.
 */
using Geometry;
using Newtonsoft.Json.Linq;

namespace Playground.Engine;

/// <summary>
/// Checked wrapper around the program prediction algorithm.
/// </summary>
public static class ProgramPrediction
{
    public static object Predict(JObject input)
    {
        var geometry = InputGeometry.Read(input);
        // The country is parsed ignoring case, and a missing value becomes OTHER. An unknown name,
        // or a numeric string that is not a defined member, falls back to Other.
        var country = Enum.TryParse((string?)input["country"] ?? "OTHER",
            true, out Dorvomex.PlanLibrary.Meta.Country parsed)
            && Enum.IsDefined(typeof(Dorvomex.PlanLibrary.Meta.Country), parsed)
            ? parsed : Dorvomex.PlanLibrary.Meta.Country.Other;

        // Plans for Uganda are predicted with Kenya's model.
        if (country == Dorvomex.PlanLibrary.Meta.Country.UG)
            country = Dorvomex.PlanLibrary.Meta.Country.KE;

        var prediction = Planning.Generate.PredictProgram.Run(
            geometry.Boundary, geometry.Facades, geometry.Entrance, country);

        return new
        {
            model = "torbefen-plugin",
            source = "program_prediction.json",
            program = new
            {
                bedrooms = Count(prediction, "Bed", 0, 4),
                bathrooms = Count(prediction, "Bath", 1, 4),
                wcs = Count(prediction, "WC", 0, 1),
                storage = Count(prediction, "Storage", 0, 1),
                kitchen = Count(prediction, "Kitchen", 0, 1),
                homeOffice = Count(prediction, "WalkInCloset", 0, 1),
                laundry = Count(prediction, "FuseBox", 0, 1)
            }
        };
    }

    /// <summary>
    /// Each function key must be present in the prediction, and its count is clamped to the given
    /// range. A predicted 0 bathrooms becomes 1, and 6 bedrooms become 4.
    /// </summary>
    private static int Count(
        IReadOnlyDictionary<string, int> prediction,
        string function,
        int minimum,
        int maximum) =>
        Math.Clamp(prediction[function], minimum, maximum);
}
