/*
 * Runs one engine request by dispatching on its action name. "status" and "activate" skip the
 * license gate, and every other action first needs a valid license. The two playground actions
 * hand their payload to PlaygroundGenerator. For fit, predict and generate, the geometry is mapped
 * into local integer millimetres, and static settings are written: the options and license data,
 * the model directory, and for generate the try count. Only then does the chosen planner run.
 * Because those settings are static, each geometry action overwrites the values left by the
 * previous call.
 */
using ClipperLib;
using System.Text.Json;
using Geometry;
using Planning;
using Dorvomex.PlanLibrary.Meta;
using PlanPredict = Planning.Generate.PredictProgram;

namespace TorbeFen.Archicad.Engine;

public sealed class EngineRunner
{
    private const string PlanLibraryFileName = "plan_lib_compressed.txt";
    private readonly string baseDirectory;
    private readonly LicenseService licenseService = new();

    public EngineRunner(string baseDirectory)
    {
        this.baseDirectory = baseDirectory;
    }

    public async Task<EngineResponse> RunAsync(EngineRequest request)
    {
        // JSON can set "options" to null explicitly; replacing it keeps every later read of
        // Options non-null.
        request.Options ??= new PlanOptionsDto();
        // Matching ignores case and surrounding spaces, so " PlaygroundGenerate " selects
        // "playgroundgenerate".
        var action = (request.Action ?? string.Empty).Trim().ToLowerInvariant();
        if (action == "status")
        {
            return new EngineResponse { Ok = true, License = licenseService.Check() };
        }
        if (action == "activate")
        {
            if (request.License == null)
            {
                return EngineResponse.Failure("The activation details are missing.");
            }
            var activation = licenseService.Activate(request.License);
            return new EngineResponse { Ok = activation.Valid, Feedback = activation.Feedback, License = activation };
        }

        // The license is checked again on each call for every action past this point, not cached
        // from an earlier status call.
        var engineLicense = licenseService.Check();
        if (!engineLicense.Valid)
        {
            // When the check gives no feedback text, a default message is used instead, so the
            // failure is never blank.
            return EngineResponse.Failure(
                engineLicense.Feedback.Length == 0 ? "A valid TorbeFen license is required." : engineLicense.Feedback,
                engineLicense);
        }
        if (action == "playgroundgenerate")
        {
            return request.Request == null
                ? EngineResponse.Failure("The generation request is missing.", engineLicense)
                : await PlaygroundGenerator.GenerateAsync(request.Request, engineLicense).ConfigureAwait(false);
        }
        if (action == "playgroundgeneratelocked")
        {
            return request.Locked is { ValueKind: JsonValueKind.Object } locked
                ? await PlaygroundGenerator.GenerateLockedAsync(locked, engineLicense).ConfigureAwait(false)
                : EngineResponse.Failure("The locked plan is missing.", engineLicense);
        }
        // An unknown action without geometry stops here with this message rather than the
        // unknown-action message below.
        if (request.Geometry == null)
        {
            return EngineResponse.Failure("Refresh the Archicad selection before running TorbeFen.", engineLicense);
        }

        // Bad boundary, facade or entrance input makes Map throw InvalidDataException; nothing
        // here catches it, so it reaches the caller.
        var geometry = GeometryMapper.Map(request.Geometry);
        // Options and license data go into shared static settings before any planner runs, so they
        // must be written first.
        SettingsMapper.Apply(request.Options, engineLicense.Email, engineLicense.Type, geometry.ExteriorWallWidth);
        ConfigureModels();

        return action switch
        {
            "fit" => Fit(geometry, request.Options, engineLicense),
            "predict" => Predict(geometry, request.Options, engineLicense),
            "generate" => await GenerateAsync(geometry, request.Options, request.SpatialOverrides, engineLicense, request.PredictProgram).ConfigureAwait(false),
            _ => EngineResponse.Failure("Unknown action '" + request.Action + "'.", engineLicense)
        };
    }

    /// <summary>
    /// Reports a suggested room program only; no spatial overrides are applied and no plans are
    /// built.
    /// </summary>
    private static EngineResponse Predict(
        GeometryContext geometry,
        PlanOptionsDto options,
        LicenseStatusDto license)
    {
        if (!NormalizedGenerateGeometry.TryCreate(geometry, out var normalized, out var error))
            return EngineResponse.Failure(error, license);
        return new EngineResponse
        {
            Ok = true,
            License = license,
            Program = PredictProgram(normalized, options.Country)
        };
    }

    private EngineResponse Fit(GeometryContext geometry, PlanOptionsDto options, LicenseStatusDto license)
    {
        var assets = Path.Combine(baseDirectory, "Assets");
        // Captured before planning so the mapper can compare plans against the entrance that was
        // asked for.
        var entrance = geometry.Entrance.ToIntPoint();
        var result = new FindPlans(
            geometry.Boundary,
            new[] { geometry.Entrance },
            Array.Empty<PFLine>(),
            geometry.Facades,
            assets,
            geometry.BoundaryFloat,
            PlanLibraryFileName).Compute();
        // ResultCount is clamped to 1–30, so 0 gives one plan and 50 gives thirty.
        var plans = PlanMapper.Map(result.Plans, geometry.WorldOrigin, entrance,
            Math.Clamp(options.ResultCount, 1, 30), geometry.CreateEntranceDoor, geometry.EntranceWallGuid);
        return new EngineResponse
        {
            Ok = plans.Count > 0,
            Feedback = plans.Count > 0 ? string.Empty : result.Feedback,
            License = license,
            Plans = plans
        };
    }

    /// <summary>
    /// Normalizes the geometry, optionally predicts the room program and writes it into the
    /// options, then runs the generator. Plans are drawn and restored to the original geometry
    /// frame before being mapped out.
    /// </summary>
    private async Task<EngineResponse> GenerateAsync(
        GeometryContext geometry,
        PlanOptionsDto options,
        IEnumerable<SpatialOverrideDto> spatialOverrides,
        LicenseStatusDto license,
        bool predictProgram)
    {
        if (!NormalizedGenerateGeometry.TryCreate(geometry, out var normalized, out var geometryError))
            return EngineResponse.Failure(geometryError, license);
        ProgramSuggestionDto? suggestion = null;
        if (predictProgram)
        {
            suggestion = PredictProgram(normalized, options.Country);
            // Writes the predicted counts over the user's options, so the preferences built below
            // use the prediction.
            suggestion.ApplyTo(options);
        }

        // Taken from the mapped geometry before Normalize runs, so output plans are matched to the
        // user's entrance.
        var requestedEntrance = geometry.Entrance.ToIntPoint();
        var overrides = GeometryMapper.MapSpatialOverrides(spatialOverrides, geometry);
        // Pairs with Restore below; overrides are passed in so they are normalized along with the
        // geometry.
        normalized.Normalize(overrides);
        var pfGeometry = new Planning.Generate.Input.Geometry(normalized.Boundary, normalized.Facades, normalized.Entrance, overrides);
        // Beds are clamped to 0–4 and baths to 1–4, so a request for 0 baths still asks for 1.
        // Each boolean feature becomes a count of 0 or 1.
        var preferences = new Planning.Generate.Input.Preferences(
            new Planning.Generate.Input.Program(
                Math.Clamp(options.Beds, 0, 4),
                Math.Clamp(options.Baths, 1, 4),
                ToInt(options.Wc),
                ToInt(options.Storage),
                ToInt(options.Kitchen),
                ToInt(options.WalkInCloset),
                ToInt(options.FuseBox),
                0),
            NormalizeCountry(options.Country));
        var input = new Planning.Generate.Input.Input(pfGeometry, preferences, new Planning.Generate.Input.Settings(true, 0), license.Email);
        var plans = new System.Collections.ObjectModel.ObservableCollection<Dorvomex.Entities.Plan>();
        var progress = new System.Collections.ObjectModel.ObservableCollection<bool>();
        var generator = new Planning.Generate.Generate(input, plans, progress);
        // License type 0 gets 16 tries and every other type gets 24. The same number sets the
        // static maximum before the run and caps how many plans are mapped out.
        var tries = license.Type == 0 ? 16 : 24;
        Planning.Generate.Settings.maxTries = tries;
        await generator.RunMultipleAsync(tries).ConfigureAwait(false);
        // Drawings are made on the normalized plans, before Restore moves them back.
        foreach (var plan in plans)
        {
            plan.MakeDrawing();
        }
        normalized.Restore(plans);

        var output = PlanMapper.Map(plans, geometry.WorldOrigin, requestedEntrance, tries,
            geometry.CreateEntranceDoor, geometry.EntranceWallGuid);
        return new EngineResponse
        {
            Ok = output.Count > 0,
            Feedback = output.Count > 0 ? string.Empty : "No valid plan was generated. Try a simpler room program or a larger Zone.",
            License = license,
            Program = suggestion,
            Plans = output
        };
    }

    /// <summary>
    /// The predictor returns counts keyed by room name, and a missing key counts as 0. Bed counts
    /// are clamped to 0–4, bath counts to 1–4, and other rooms become present or absent. For
    /// example, {"Bath": 0, "WC": 2} gives 0 beds, 1 bath and a WC.
    /// </summary>
    private static ProgramSuggestionDto PredictProgram(NormalizedGenerateGeometry geometry, string? country)
    {
        var counts = PlanPredict.Run(
            geometry.Boundary,
            geometry.Facades,
            geometry.Entrance,
            ParseCountry(country));
        return new ProgramSuggestionDto
        {
            Beds = Math.Clamp(counts.GetValueOrDefault("Bed"), 0, 4),
            Baths = Math.Clamp(counts.GetValueOrDefault("Bath"), 1, 4),
            Wc = counts.GetValueOrDefault("WC") > 0,
            Storage = counts.GetValueOrDefault("Storage") > 0,
            Kitchen = counts.GetValueOrDefault("Kitchen") > 0,
            WalkInCloset = counts.GetValueOrDefault("WalkInCloset") > 0,
            FuseBox = counts.GetValueOrDefault("FuseBox") > 0
        };
    }

    private void ConfigureModels()
    {
        // Static and shared by all runs; a trailing separator is appended so the directory path
        // ends with one.
        Dorvomex.Settings.HP.modelDirectory = Path.Combine(baseDirectory, "Assets", "Models") + Path.DirectorySeparatorChar;
    }

    private static int ToInt(bool value) => value ? 1 : 0;

    private static string NormalizeCountry(string? country)
    {
        // Blank or missing countries become "Other"; other names keep their casing and only lose
        // surrounding spaces.
        return string.IsNullOrWhiteSpace(country) ? "Other" : country.Trim();
    }

    private static Country ParseCountry(string? country)
    {
        // Names are compared in lower case, so "  Germany " maps to DE, and any unlisted name
        // falls back to Other.
        return NormalizeCountry(country).ToLowerInvariant() switch
        {
            "netherlands" => Country.NL,
            "germany" => Country.DE,
            "united kingdom" => Country.UK,
            "belgium" => Country.BE,
            "austria" => Country.AT,
            "switzerland" => Country.CH,
            "denmark" => Country.DK,
            "sweden" => Country.SE,
            "norway" => Country.NO,
            "france" => Country.FR,
            "spain" => Country.ES,
            _ => Country.Other
        };
    }
}
