/*
 * Runs the Archicad engine through its console entry point, EngineRunner and LicenseKeyService for
 * status and activation, then calls the fit, program prediction, generate and playground paths
 * directly through the geometry, settings and plan mappers, and ends with the error replies. No
 * test stores a licence that passes, so every EngineRunner job ends at the licence refusal. The
 * planning paths are therefore called with a fixed valid LicenseStatusDto, in the order
 * EngineRunner uses after its check. The static constructor redirects the config and data folders
 * and sets the model directory before any test runs. The generate tests point the static endpoints
 * at a local GenerationServer.
 */
using System.Diagnostics;
using System.Text.Json;
using Geometry;
using GenerationService;
using TorbeFen.Archicad.Engine;
using Xunit;

namespace Archicad.Tests;

/// <summary>
/// Licence files land in a temporary AppData and no test writes a licence or key that passes the
/// check. The jobs behind the check run the calls EngineRunner makes after it, with the generation
/// stand-in started on 127.0.0.1.
/// </summary>
public class ArchicadEngineTests
{
    /// <summary>
    /// Test output folder; the engine dll and the Assets and examples folders are looked up under
    /// it.
    /// </summary>
    private static readonly string Base = AppContext.BaseDirectory;
    /// <summary>
    /// One temporary folder per test run, holding the licence folders, the request and response
    /// files and the configured service folder; the tests do not delete it.
    /// </summary>
    private static readonly string Home = Directory.CreateTempSubdirectory("archicad-tests").FullName;
    /// <summary>
    /// Passes the format check that refuses "PFAC_short", so the key tests reach the unconfigured
    /// and unreachable cases.
    /// </summary>
    private const string Key = "PFAC_0123456789abcdefghijklmnopqrstuvwxyzABCDEFG";

    /// <summary>The licence status EngineRunner hands on after the check (type 0).</summary>
    private static readonly LicenseStatusDto License = new() { Valid = true, Email = "ada@example.com" };

    /// <summary>
    /// Runs once, before the first test of the class. Process.Start copies this process's
    /// environment, so the engine started as a child process also reads and writes its licence
    /// files under Home.
    /// </summary>
    static ArchicadEngineTests()
    {
        foreach (var name in new[] { "XDG_CONFIG_HOME", "XDG_DATA_HOME" })
        {
            Environment.SetEnvironmentVariable(name, Directory.CreateDirectory(Path.Combine(Home, name)).FullName);
        }
        // Needs a trailing separator. Without a model directory, typing a room as Living fails
        // because the kitchen model is not found.
        Dorvomex.Settings.HP.modelDirectory = Path.Combine(Base, "Assets", "Models") + Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Pairs a flat list into points, e.g. (0, 0, 10, 0) gives (0, 0) and (10, 0); an odd count
    /// leaves a one-item last chunk, and p[1] then throws.
    /// </summary>
    private static List<PointDto> Points(params double[] xy) => xy.Chunk(2).Select(p => new PointDto(p[0], p[1])).ToList();

    /// <summary>A 10 m x 8 m zone, facade along y = 0, entrance on the far side.</summary>
    private static GeometryInputDto Zone(double skew = 0) => new()
    {
        Boundary = Points(0, 0, 10, 0, 10 + skew, 8, 0, 8),
        Facades = [Points(0, 0, 10, 0)],
        Entrance = new PointDto(5, 8),
        ExteriorWallThickness = 0.3
    };

    /// <summary>
    /// The options don't change the geometry. They only reach SettingsMapper.Apply, which also
    /// takes the licence email, the licence type and the exterior wall width that GeometryMapper
    /// has mapped.
    /// </summary>
    private static GeometryContext Prepare(PlanOptionsDto options)
    {
        var geometry = GeometryMapper.Map(Zone());
        SettingsMapper.Apply(options, License.Email, License.Type, geometry.ExteriorWallWidth);
        return geometry;
    }

    /// <summary>
    /// Case-insensitive binding lets camelCase keys such as "action" fill EngineRequest; each call
    /// builds a new EngineRunner over Base.
    /// </summary>
    private static Task<EngineResponse> Run(string json) =>
        new EngineRunner(Base).RunAsync(JsonSerializer.Deserialize<EngineRequest>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!);

    [Fact]
    public async Task StatusAndTrialActivationEndInTheRefusal()
    {
        // Program's own entry: request file in, response file out, exit 0 for status.
        var request = Path.Combine(Home, "status.json");
        var response = Path.Combine(Home, "status-response.json");
        File.WriteAllText(request, "{\"action\":\"status\"}");
        // WaitForExit has no timeout, so a hanging engine blocks the test rather than failing it.
        var start = new ProcessStartInfo("dotnet", [Path.Combine(Base, "TorbeFen.Archicad.Engine.dll"), request, response]);
        using (var process = Process.Start(start)!)
        {
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
        // The reply is ok even though the licence is not valid: status reports the licence rather
        // than refusing.
        var status = JsonDocument.Parse(File.ReadAllText(response)).RootElement;
        Assert.True(status.GetProperty("ok").GetBoolean());
        Assert.False(status.GetProperty("license").GetProperty("valid").GetBoolean());

        // The email is sent in mixed case; the refusal's licence carries it lowercased.
        var trial = await Run("{\"action\":\"activate\",\"license\":{\"fullName\":\"Ada Lovelace\",\"email\":\"Ada@Example.com\"}}");
        Assert.False(trial.Ok);
        Assert.Equal("Couldn't validate license, please try again.", trial.Feedback);
        Assert.Equal("ada@example.com", trial.License!.Email);
        // A later status is still invalid, so the refused trial left no valid licence behind.
        Assert.False((await Run("{\"action\":\"status\"}")).License!.Valid);
    }

    [Fact]
    public async Task KeyActivationRefusesMalformedUnconfiguredAndUnreachable()
    {
        var malformed = await Run("{\"action\":\"activate\",\"license\":{\"key\":\"PFAC_short\"}}");
        Assert.Equal("Paste the complete Archicad license key from your purchase email.", malformed.Feedback);
        // A well-formed key with no license-service.json is refused. The licence is still marked
        // as key mode.
        var unconfigured = await Run("{\"action\":\"activate\",\"license\":{\"key\":\"" + Key + "\"}}");
        Assert.False(unconfigured.Ok);
        Assert.Equal("key", unconfigured.License!.Mode);
        Assert.Contains("no license service is configured", unconfigured.Feedback);

        var configured = Directory.CreateDirectory(Path.Combine(Home, "configured")).FullName;
        // The endpoint points at port 9 on the loopback address, where the test expects the
        // request to fail.
        File.WriteAllText(Path.Combine(configured, "license-service.json"), "{\"endpoint\":\"https://127.0.0.1:9/keys\"}");
        // First argument is the folder holding license-service.json, second the data folder.
        // KeyActivationAvailable shows the endpoint was read; HasCredential stays false because
        // the activation failed.
        var service = new LicenseKeyService(configured, Path.Combine(configured, "data"));
        var unreachable = await service.ActivateAsync(Key);
        Assert.False(unreachable.Valid);
        Assert.True(unreachable.KeyActivationAvailable);
        Assert.Contains("could not be reached", unreachable.Feedback);
        Assert.False(service.HasCredential);
    }

    [Fact]
    public void FitReturnsLibraryPlansForTheZone()
    {
        var geometry = Prepare(new PlanOptionsDto { ResultCount = 3 });
        // No interior lines are given; plans come from plan_lib_compressed.txt in Assets, fitted
        // to the mapped boundary and facades.
        var result = new Planning.FindPlans(geometry.Boundary, new[] { geometry.Entrance }, Array.Empty<PFLine>(), geometry.Facades,
            Path.Combine(Base, "Assets"), geometry.BoundaryFloat, "plan_lib_compressed.txt").Compute();
        // Maps up to 3 plans back from the zone's world origin; every plan's first door must take
        // the host wall guid passed here.
        var plans = PlanMapper.Map(result.Plans, geometry.WorldOrigin, geometry.Entrance.ToIntPoint(), 3, true, "wall-1");

        Assert.NotEmpty(plans);
        Assert.All(plans, plan =>
        {
            Assert.Contains(plan.Rooms, room => room.Function == "Living");
            Assert.Equal("wall-1", plan.Doors[0].HostWallGuid);
            Assert.NotEmpty(plan.PreviewWallPolygons);
            Assert.NotEmpty(plan.Furniture);
        });
    }

    [Fact]
    public void PredictGivesAProgramForTheZone()
    {
        var geometry = Prepare(new PlanOptionsDto());
        // TryCreate must succeed for the orthogonal test zone before a program can be predicted.
        Assert.True(NormalizedGenerateGeometry.TryCreate(geometry, out var normalized, out _));
        var counts = Planning.Generate.PredictProgram.Run(normalized!.Boundary, normalized.Facades, normalized.Entrance, Dorvomex.PlanLibrary.Meta.Country.NL);

        Assert.Contains("Bed", counts.Keys);
        Assert.InRange(counts["Bath"], 0, 4);
    }

    [Fact]
    public async Task GenerateCompletesThePlansTheServiceAnswers()
    {
        using var server = new GenerationServer();
        // Static setting shared by every Generate instance; set before the generator is built.
        Planning.Generate.Generate.GenerateEndpoint = server.GatewayEndpoint;
        var options = new PlanOptionsDto { Beds = 1, Baths = 1 };
        var geometry = Prepare(options);
        Assert.True(NormalizedGenerateGeometry.TryCreate(geometry, out var normalized, out _));
        var overrides = GeometryMapper.MapSpatialOverrides([new SpatialOverrideDto { RoomFunction = "Living", Location = new PointDto(2, 2) }], geometry);
        // Plans are generated on the normalized geometry, then drawn and handed to Restore before
        // PlanMapper maps them from the zone's world origin.
        normalized!.Normalize(overrides);
        var input = new Planning.Generate.Input.Input(
            new Planning.Generate.Input.Geometry(normalized.Boundary, normalized.Facades, normalized.Entrance, overrides),
            new Planning.Generate.Input.Preferences(new Planning.Generate.Input.Program(1, 1, 1, 1, 1, 0, 1, 0), "Netherlands"),
            new Planning.Generate.Input.Settings(true, 0), License.Email);
        var plans = new System.Collections.ObjectModel.ObservableCollection<Dorvomex.Entities.Plan>();
        // Made with no synchronization context, as 002's console EngineRunner makes it.
        System.Threading.SynchronizationContext.SetSynchronizationContext(null);
        var generator = new Planning.Generate.Generate(input, plans, new());
        // Asks for four attempts. At least one plan must arrive; otherwise FailureFeedback becomes
        // the assertion message.
        await generator.RunMultipleAsync(4);
        Assert.True(plans.Count > 0, generator.FailureFeedback);
        foreach (var plan in plans)
        {
            // Each plan is drawn before Restore and mapping.
            plan.MakeDrawing();
        }
        normalized.Restore(plans);
        var output = PlanMapper.Map(plans, geometry.WorldOrigin, geometry.Entrance.ToIntPoint(), 4, false, "");

        Assert.NotEmpty(output);
        Assert.All(output, plan =>
        {
            Assert.Contains(plan.Rooms, room => room.Function == "Bed");
            Assert.NotEmpty(plan.Doors);
        });
    }

    [Fact]
    public async Task PlaygroundGenerateAndLockedReturnCandidates()
    {
        using var server = new GenerationServer();
        // Both playground endpoints are static, so they point at this test's server until another
        // test sets them.
        PlaygroundGenerator.GenerationEndpoint = server.GeneratorEndpoint;
        PlaygroundGenerator.LockedGenerationEndpoint = server.LockedEndpoint;
        var request = JsonSerializer.Deserialize<EngineRequest>(File.ReadAllText(Path.Combine(Base, "examples", "playgroundgenerate.json")), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;

        var generated = await PlaygroundGenerator.GenerateAsync(request.Request!, License);
        Assert.True(generated.Ok, generated.Feedback);
        Assert.Equal(2, generated.RequestedAttempts);
        Assert.Equal(2, generated.Candidates!.Count);
        // Order() sorts the function names so the check ignores room order; each of the two
        // candidates must hold exactly these six rooms.
        Assert.All(generated.Candidates, candidate => Assert.Equal(["Bath", "Bed", "Circulation", "Living", "Storage", "WC"], candidate.Rooms.Select(room => room.Function).Order()));

        var locked = JsonDocument.Parse(File.ReadAllText(Path.Combine(Base, "examples", "playgroundgeneratelocked.json"))).RootElement.GetProperty("locked");
        var alternatives = await PlaygroundGenerator.GenerateLockedAsync(locked, License);
        Assert.True(alternatives.Ok, alternatives.Feedback);
        // The locked reply returns candidates as raw JSON under Extra; the first candidate keeps
        // room key r1 first and has three rooms.
        var rooms = alternatives.Extra!["candidates"][0].GetProperty("rooms");
        Assert.Equal("r1", rooms[0].GetProperty("roomKey").GetString());
        Assert.Equal(3, rooms.GetArrayLength());
    }

    [Fact]
    public async Task ErrorRepliesTheCodeChecks()
    {
        // Behind the gate: jobs without geometry or with an unknown action end at the licence refusal.
        foreach (var action in new[] { "fit", "generate", "bogus", "playgroundgenerate" })
        {
            // Jobs that need geometry and an unknown action end alike: not ok, a licence attached,
            // no plans.
            var refused = await Run("{\"action\":\"" + action + "\"}");
            Assert.False(refused.Ok);
            Assert.NotNull(refused.License);
            Assert.Empty(refused.Plans);
        }
        Assert.Equal("The activation details are missing.", (await Run("{\"action\":\"activate\"}")).Feedback);

        // An empty GeometryInputDto has no boundary, so Map throws before looking at the entrance.
        var missing = Assert.Throws<InvalidDataException>(() => GeometryMapper.Map(new GeometryInputDto()));
        Assert.Equal("Select one Archicad Zone with a valid boundary.", missing.Message);
        var noEntrance = Zone();
        noEntrance.Entrance = null;
        Assert.StartsWith("Select an entrance Door", Assert.Throws<InvalidDataException>(() => GeometryMapper.Map(noEntrance)).Message);
        // Zone(2) moves the far right corner to (12, 8), slanting the right edge. Map still
        // accepts it; TryCreate refuses it with the message checked next.
        Assert.False(NormalizedGenerateGeometry.TryCreate(GeometryMapper.Map(Zone(2)), out _, out var skewed));
        Assert.Equal("Generate requires an internally orthogonal Zone boundary.", skewed);

        var noRequest = await PlaygroundGenerator.GenerateAsync(new PlaygroundRequestDto(), License);
        Assert.Equal("INVALID_GEOMETRY", noRequest.Error!.Code);
        // An input with no room locks is refused with its own error code, not with an exception.
        var noLocks = await PlaygroundGenerator.GenerateLockedAsync(JsonDocument.Parse("{\"input\":{}}").RootElement, License);
        Assert.Equal("INVALID_ROOM_LOCKS", noLocks.Error!.Code);
    }
}
