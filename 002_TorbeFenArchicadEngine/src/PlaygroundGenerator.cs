/*
 * Converts a metre-based apartment request into integer-millimetre planning input, runs several
 * seeded generation attempts in parallel against an HTTP generation service, and turns the
 * returned rooms back into metre candidates with duplicate layouts removed. All coordinates are
 * shifted so the boundary's bounding-box corner becomes the origin, and the same origin is handed
 * to every attempt so its results can be shifted back. Each attempt normalises its rooms with
 * CanonicalRing and sorts them into a fingerprint that identifies identical layouts. When no
 * attempt succeeds, the attempts' codes and feedback are folded into one error response. A second
 * path forwards a locked-plan JSON document to another endpoint after clamping its attempt budget
 * and setting the license email.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

using ClipperLib;

using Geometry;

using Planning.Generate.Input;

using Utils;

namespace TorbeFen.Archicad.Engine;

public static class PlaygroundGenerator
{
    /// <summary>
    /// Shared by all concurrent attempts; a request exceeding 45 seconds surfaces as
    /// TaskCanceledException, which AttemptAsync reports as WORKER_UNAVAILABLE.
    /// </summary>
    private static readonly HttpClient Client = new()
    {
        Timeout = TimeSpan.FromSeconds(45),
    };

    /// <summary>
    /// Used only by GenerateLockedAsync, where a single request carries the whole attempt budget,
    /// hence the longer 150-second limit.
    /// </summary>
    private static readonly HttpClient LockedClient = new()
    {
        Timeout = TimeSpan.FromSeconds(150),
    };

    private const double MillimetresPerMetre = 1000;

    /// <summary>
    /// Compared with an ordinal StartsWith against each attempt's feedback, so the monthly limit is
    /// recognised even when the service reports a different error code.
    /// </summary>
    private const string UsageLimitPrefix = "Monthly attempt limit reached.";

    /// <summary>
    /// Public and not readonly, so callers can replace either address and every later request uses
    /// the new value.
    /// </summary>
    public static string LockedGenerationEndpoint =
        "https://locked-generator.example/";

    public static string GenerationEndpoint =
        "https://generator.example/deploystage/myresource/";

    public static async Task<EngineResponse> GenerateAsync(
        PlaygroundRequestDto request,
        LicenseStatusDto license)
    {
        // Checked first because the conversion below reads the boundary and entrance without
        // further guards.
        if (!PlaygroundRequestValidator.IsValid(request))
        {
            return Failure(
                "INVALID_GEOMETRY",
                "The apartment outline, entrance or façades are missing.",
                license);
        }

        var geometry = request.Geometry;
        var fullBoundary = geometry.Boundary.Select(ToMillimetres).ToList();
        // X and Y minima are taken separately, so the origin is the bounding-box corner and need
        // not be a vertex: boundary (2.5,1),(6,1),(6,4) gives origin (2500,1000) and (6,4) becomes
        // (3500,3000).
        var origin = new IntPoint(
            fullBoundary.Min(point => point.X),
            fullBoundary.Min(point => point.Y));

        // Rounds to whole millimetres, then subtracts the shared origin, so boundary, facades,
        // entrance and room locations all use one frame.
        IntPoint ToPlanningPoint(double[] point)
        {
            var millimetres = ToMillimetres(point);
            return new IntPoint(millimetres.X - origin.X, millimetres.Y - origin.Y);
        }

        Geometry.PFPolygon boundary = new(geometry.Boundary.Select(ToPlanningPoint));
        boundary.RemoveDuplicatePoints();
        boundary.MakeCCW();

        // Facades with fewer than two points are dropped silently rather than failing the request.
        var facades = geometry.Facades
            .Where(facade => facade.Count >= 2)
            .Select(facade => new Geometry.PFPolyline(facade.Select(ToPlanningPoint)))
            .ToList();
        PFPoint entrance = new(ToPlanningPoint(geometry.Entrance));
        // Only required rooms with exactly two coordinates and a non-blank function become
        // overrides; the function name is trimmed.
        var overrides = geometry.RequiredRooms
            .Where(room => room.Location?.Length == 2 && !string.IsNullOrWhiteSpace(room.Function))
            .Select(room => new Override(room.Function.Trim(), new PFPoint(ToPlanningPoint(room.Location!))))
            .ToList();

        // Missing program keys fall back to each minimum, so an empty program asks for one bath
        // and nothing else; a request for 7 beds is cut to 4.
        Planning.Generate.Input.Program program = new(
            Count(request, "beds", 0, 4),
            Count(request, "baths", 1, 4),
            Count(request, "wc", 0, 1),
            Count(request, "storage", 0, 1),
            Count(request, "kitchen", 0, 1),
            Count(request, "walkInCloset", 0, 1),
            Count(request, "fuseBox", 0, 1),
            Count(request, "shaft", 0, 1));

        var workerGeometry = new Planning.Generate.Input.Geometry(boundary, facades, entrance, overrides);
        // Lookup is trimmed and case-insensitive; a null or unknown country becomes "Other".
        var preferences = new Preferences(
            program,
            Countries.TryGetValue(request.Country?.Trim() ?? string.Empty, out var country)
                ? country
                : "Other");

        // License type 0 caps attempts at 16 and other types at 24, with at least 1; asking for 30
        // on type 0 gives 16, run as seeds 0 to 15.
        var attempts = Math.Clamp(request.Options.Candidates, 1, license.Type == 0 ? 16 : 24);
        // Attempts run concurrently; each gets its own Settings carrying its seed, while geometry
        // and preferences are shared.
        var results = await Task.WhenAll(Enumerable.Range(0, attempts).Select(seed => AttemptAsync(
            new Planning.Generate.Input.Input(
                workerGeometry,
                preferences,
                new Settings(request.Options.AdjustEntrance, seed),
                license.Email),
            seed,
            origin))).ConfigureAwait(false);

        var candidates = new List<PlaygroundCandidateDto>();
        var seen = new HashSet<string>();
        // Ordering by seed before HashSet.Add keeps the lowest-seeded copy of each identical
        // layout.
        foreach (var result in results
                     .Where(result => result.Candidate != null)
                     .OrderBy(result => result.Seed))
        {
            if (seen.Add(result.Fingerprint))
            {
                candidates.Add(result.Candidate!);
            }
        }

        // A single successful attempt is enough; failures of the other attempts are then ignored.
        if (candidates.Count > 0)
        {
            return new EngineResponse
            {
                Ok = true,
                License = license,
                Units = "m",
                Candidates = candidates,
                RequestedAttempts = attempts,
            };
        }

        // The usage limit outranks every other failure, even when only one attempt hit it.
        var usageLimit = results.FirstOrDefault(result => result.Code == "MONTHLY_USAGE_LIMIT_REACHED" ||
                                                          result.Feedback.StartsWith(UsageLimitPrefix, StringComparison.Ordinal));
        if (usageLimit != null)
        {
            return Failure("MONTHLY_USAGE_LIMIT_REACHED", usageLimit.Feedback, license);
        }

        // results[0] always exists because attempts is at least 1.
        if (results.All(result => result.Code == "WORKER_UNAVAILABLE"))
        {
            return Failure("INFERENCE_SERVICE_UNAVAILABLE", results[0].Feedback, license);
        }

        var distinctFeedback = results.Select(result => result.Feedback).Distinct().ToList();
        // A service message is passed on only when every attempt failed with the same non-empty
        // feedback and none returned an unreadable response; otherwise a generic message is used.
        return distinctFeedback.Count == 1 &&
               distinctFeedback[0].Length > 0 &&
               results.All(result => result.Code != "INVALID_WORKER_RESPONSE")
            ? Failure("GENERATION_FAILED", distinctFeedback[0], license)
            : Failure("NO_VALID_CANDIDATES", "No generation attempt produced a valid layout.", license);
    }

    /// <summary>
    /// Performs one POST for one seed and returns an Attempt carrying either a candidate and
    /// fingerprint or feedback and an error code.
    /// </summary>
    private static async Task<Attempt> AttemptAsync(
        Planning.Generate.Input.Input input,
        int seed,
        IntPoint origin)
    {
        try
        {
            using var content = new StringContent(
                IO.Serialize(new Total(input), true),
                Encoding.UTF8,
                "application/json");
            using var response = await Client.PostAsync(
                GenerationEndpoint,
                content).ConfigureAwait(false);
            var payload = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var output = IO.SafeDeserialize<Planning.Generate.Output.Output>(payload, true, out var parsed);
            // An unreadable body is described as unreadable on a success status, or by its HTTP
            // status otherwise.
            if (!parsed || output == null)
            {
                return Failed(
                    seed,
                    response.IsSuccessStatusCode
                        ? "The generation service returned an unreadable response."
                        : $"The generation service returned {(int)response.StatusCode} {response.ReasonPhrase}.",
                    "INVALID_WORKER_RESPONSE");
            }

            // A readable body with a failure status or ok false uses the service's trimmed
            // feedback and errorCode, defaulting to GENERATION_FAILED.
            if (!response.IsSuccessStatusCode || !output.ok)
            {
                return Failed(
                    seed,
                    string.IsNullOrWhiteSpace(output.feedback)
                        ? "The generation service rejected the request."
                        : output.feedback.Trim(),
                    output.errorCode ?? "GENERATION_FAILED");
            }

            var rooms = new List<(string Function, List<IntPoint> Polygon)>();
            // A null room map or null polygon array counts as empty, which leads to the no-rooms
            // failure below.
            foreach (var (function, polygons) in output.Rooms ?? new Dictionary<string, Geometry.PFPolygon[]>())
            {
                var roomPolygons = polygons ?? Array.Empty<Geometry.PFPolygon>();
                for (var index = 0; index < roomPolygons.Length; index++)
                {
                    var points = roomPolygons[index]?.Points ?? Array.Empty<IntPoint>();
                    var ring = CanonicalRing(points);
                    // One room with fewer than four vertices after normalisation rejects the whole
                    // attempt, so triangles and degenerate rings never reach a candidate.
                    if (ring.Count < 4)
                    {
                        return Failed(
                            seed,
                            "The generation service returned invalid room geometry.",
                            "INVALID_WORKER_RESPONSE");
                    }

                    rooms.Add((function, ring));
                }
            }

            if (rooms.Count == 0)
            {
                return Failed(seed, "The generation service returned no rooms.", "INVALID_WORKER_RESPONSE");
            }

            // Sorting by ordinal key makes the fingerprint independent of the order in which the
            // service lists rooms.
            rooms.Sort((first, second) => string.CompareOrdinal(
                Key(first.Function, first.Polygon),
                Key(second.Function, second.Polygon)));
            var candidate = new PlaygroundCandidateDto
            {
                Seed = seed,
                Rooms = rooms.Select(room => new PlaygroundRoomDto
                {
                    Function = room.Function,
                    Polygon = room.Polygon.Select(point => ToMetres(point.X, point.Y, origin)).ToList(),
                }).ToList(),
                Entrance = output.Entrance == null
                    ? null
                    : ToMetres(output.Entrance.X, output.Entrance.Y, origin),
            };

            // The fingerprint is built in planning millimetres, so two seeds collide only when
            // every function and vertex matches exactly.
            return new Attempt(
                seed,
                candidate,
                string.Join("|", rooms.Select(room => Key(room.Function, room.Polygon))),
                string.Empty,
                string.Empty);
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException)
        {
            return Failed(
                seed,
                "The generation service could not be reached. Check the connection and try again.",
                "WORKER_UNAVAILABLE");
        }
    }

    /// <summary>
    /// Gives one list for the same polygon whatever its start vertex, direction, repeated points or
    /// collinear vertices, which is what makes layout fingerprints comparable.
    /// </summary>
    private static List<IntPoint> CanonicalRing(IEnumerable<IntPoint> points)
    {
        var ring = new List<IntPoint>();
        foreach (var point in points)
        {
            // Collapses consecutive duplicate points.
            if (ring.Count == 0 || !Same(ring[^1], point))
            {
                ring.Add(point);
            }
        }

        // Drops an explicit closing point equal to the first.
        if (ring.Count > 1 && Same(ring[0], ring[^1]))
        {
            ring.RemoveAt(ring.Count - 1);
        }

        var changed = true;
        // Removes one vertex whose cross product with its neighbours is zero and rescans, stopping
        // at three points; in (0,0),(5,0),(10,0),(10,10),(0,10) the vertex (5,0) gives 5*0-0*5=0
        // and is removed.
        while (changed && ring.Count > 3)
        {
            changed = false;
            for (var index = 0; index < ring.Count; index++)
            {
                var previous = ring[(index + ring.Count - 1) % ring.Count];
                var current = ring[index];
                var next = ring[(index + 1) % ring.Count];
                if ((current.X - previous.X) * (next.Y - current.Y) - (current.Y - previous.Y) * (next.X - current.X) == 0)
                {
                    ring.RemoveAt(index);
                    changed = true;
                    break;
                }
            }
        }

        // Shoelace sum, twice the signed area; (0,0),(0,10),(10,10),(10,0) sums to -200, so that
        // ring is reversed to counter-clockwise.
        var area = 0L;
        for (var index = 0; index < ring.Count; index++)
        {
            var next = ring[(index + 1) % ring.Count];
            area += ring[index].X * next.Y - next.X * ring[index].Y;
        }

        if (area < 0)
        {
            ring.Reverse();
        }

        // Rotates the ring to start at the point with the smallest X, then smallest Y; an empty
        // ring stays empty.
        var start = ring.Count == 0
            ? 0
            : ring.IndexOf(ring.OrderBy(point => point.X).ThenBy(point => point.Y).First());
        return ring.Skip(start).Concat(ring.Take(start)).ToList();
    }

    private static bool Same(IntPoint first, IntPoint second) =>
        first.X == second.X && first.Y == second.Y;

    /// <summary>
    /// Function, a colon, then "x,y" pairs joined by semicolons, for example
    /// "bath:0,0;3000,0;3000,2000;0,2000".
    /// </summary>
    private static string Key(string function, IEnumerable<IntPoint> ring) =>
        function + ":" + string.Join(";", ring.Select(point => $"{point.X},{point.Y}"));

    private static int Count(PlaygroundRequestDto request, string name, int minimum, int maximum) =>
        Math.Clamp(request.Program.TryGetValue(name, out var value) ? value : minimum, minimum, maximum);

    /// <summary>
    /// Math.Round here rounds midpoints to even; the result is absolute millimetres, before the
    /// origin shift.
    /// </summary>
    private static IntPoint ToMillimetres(double[] point) =>
        new(
            (long)Math.Round(point[0] * MillimetresPerMetre),
            (long)Math.Round(point[1] * MillimetresPerMetre));

    /// <summary>
    /// Adds the origin back before dividing: (3500,3000) with origin (2500,1000) returns [6,4].
    /// </summary>
    private static double[] ToMetres(long x, long y, IntPoint origin) =>
        [(x + origin.X) / MillimetresPerMetre, (y + origin.Y) / MillimetresPerMetre];

    /// <summary>
    /// A success has a candidate, a fingerprint and empty feedback and code; a failure has a null
    /// candidate and an empty fingerprint.
    /// </summary>
    private sealed record Attempt(
        int Seed,
        PlaygroundCandidateDto? Candidate,
        string Fingerprint,
        string Feedback,
        string Code);

    /// <summary>
    /// Case-insensitive; UK and GB both map to the same name.
    /// </summary>
    private static readonly Dictionary<string, string> Countries = new(StringComparer.OrdinalIgnoreCase)
    {
        ["NL"] = "Netherlands",
        ["DE"] = "Germany",
        ["UK"] = "United Kingdom",
        ["GB"] = "United Kingdom",
        ["SE"] = "Sweden",
        ["AT"] = "Austria",
        ["BE"] = "Belgium",
        ["CH"] = "Switzerland",
        ["DK"] = "Denmark",
        ["NO"] = "Norway",
        ["US"] = "United States",
        ["CA"] = "Canada",
        ["ES"] = "Spain",
        ["FR"] = "France",
        ["OTHER"] = "Other",
    };

    private static Attempt Failed(int seed, string feedback, string code) => new(seed, null, string.Empty, feedback, code);

    /// <summary>
    /// Parses the locked plan as mutable JSON, requires object-valued input, settings and
    /// continuation, and forwards the edited document in one request.
    /// </summary>
    public static async Task<EngineResponse> GenerateLockedAsync(
        JsonElement locked,
        LicenseStatusDto license)
    {
        // Normalise the budget at the engine boundary too, whatever the host passed.
        if (JsonNode.Parse(locked.GetRawText()) is not JsonObject root ||
            root["input"] is not JsonObject input ||
            root["settings"] is not JsonObject ||
            root["continuation"] is not JsonObject)
        {
            return Failure("INVALID_ROOM_LOCKS", "The locked plan is missing.", license);
        }
        // A missing or non-integer attempts value becomes 16 before the license cap is applied.
        var requested = input["attempts"] is JsonValue value && value.TryGetValue<int>(out var number)
            ? number
            : 16;
        input["attempts"] = Math.Clamp(requested, 1, license.Type == 0 ? 16 : 24);
        // Any email already in the document is replaced by the license email, or an empty string
        // when it has none.
        root["email"] = license.Email ?? string.Empty;

        try
        {
            using var content = new StringContent(
                root.ToJsonString(),
                Encoding.UTF8,
                "application/json");
            using var response = await LockedClient
                .PostAsync(LockedGenerationEndpoint, content)
                .ConfigureAwait(false);
            var payload = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            JsonElement result;
            try
            {
                // Clone gives an element that stays usable independently of the parsed
                // JsonDocument.
                result = JsonDocument.Parse(payload).RootElement.Clone();
            }
            catch (JsonException)
            {
                // A body that is not JSON is reported as the service being unavailable, including
                // the HTTP status.
                return Failure(
                    "INFERENCE_SERVICE_UNAVAILABLE",
                    $"The locked-room generator returned {(int)response.StatusCode} {response.ReasonPhrase}. Try again shortly.",
                    license);
            }

            // Success needs ok to be JSON true and a non-empty candidates array; the candidates
            // are passed through unchanged under Extra.
            if (result.ValueKind == JsonValueKind.Object &&
                result.TryGetProperty("ok", out var ok) &&
                ok.ValueKind == JsonValueKind.True &&
                result.TryGetProperty("candidates", out var candidates) &&
                candidates.ValueKind == JsonValueKind.Array &&
                candidates.GetArrayLength() > 0)
            {
                return new EngineResponse
                {
                    Ok = true,
                    License = license,
                    Units = "m",
                    RequestedAttempts = result.TryGetProperty("requestedAttempts", out var requestedAttempts) && requestedAttempts.TryGetInt32(out var attemptCount)
                        ? attemptCount
                        : null,
                    Extra = new Dictionary<string, JsonElement>
                    {
                        ["candidates"] = candidates,
                    },
                };
            }

            // These defaults are replaced by error.code when it is a string and by error.message
            // when it is a non-empty string.
            var code = "NO_LOCKED_ALTERNATIVES";
            var message = "No alternative fits these locks. Try unlocking an adjacent room.";
            if (result.ValueKind == JsonValueKind.Object &&
                result.TryGetProperty("error", out var error) &&
                error.ValueKind == JsonValueKind.Object)
            {
                if (error.TryGetProperty("code", out var codeElement) &&
                    codeElement.ValueKind == JsonValueKind.String)
                {
                    code = codeElement.GetString()!;
                }

                if (error.TryGetProperty("message", out var detail) &&
                    detail.ValueKind == JsonValueKind.String &&
                    detail.GetString()!.Length > 0)
                {
                    message = detail.GetString()!;
                }
            }

            return Failure(code, message, license);
        }
        catch (TaskCanceledException)
        {
            return Failure("INFERENCE_SERVICE_UNAVAILABLE", "The locked-room generator took too long. Try again shortly.", license);
        }
        catch (HttpRequestException)
        {
            return Failure("INFERENCE_SERVICE_UNAVAILABLE", "The locked-room generator could not be reached. Check your connection and try again.", license);
        }
    }

    /// <summary>
    /// The message is stored both as Feedback and in the error object.
    /// </summary>
    private static EngineResponse Failure(
        string code,
        string message,
        LicenseStatusDto license) =>
        new()
        {
            Ok = false,
            Feedback = message,
            License = license,
            Error = new PlaygroundErrorDto { Code = code, Message = message },
        };
}
