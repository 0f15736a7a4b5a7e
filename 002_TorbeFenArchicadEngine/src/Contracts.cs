/*
 * Data shapes that the engine reads from a JSON request and writes back as a JSON response.
 * EngineRequest names an action and carries the inputs that action needs: geometry, activation
 * details, plan options, room overrides, or a raw locked-plan object. EngineResponse reports
 * success, feedback, license state and any plans or candidates produced. Property initializers
 * supply the value whenever the JSON leaves a member out.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TorbeFen.Archicad.Engine;

public sealed class EngineRequest
{
    /// <summary>
    /// Defaults to "status", so a request with no action only reports the license state.
    /// </summary>
    public string Action { get; set; } = "status";
    public GeometryInputDto? Geometry { get; set; }
    public LicenseActivationDto? License { get; set; }
    public PlanOptionsDto Options { get; set; } = new();
    public List<SpatialOverrideDto> SpatialOverrides { get; set; } = new();
    public bool PredictProgram { get; set; } = false;
    public PlaygroundRequestDto? Request { get; set; }
    /// <summary>
    /// Kept as raw JSON; the runner forwards it only when its kind is Object, and any other kind
    /// gets the missing-plan failure.
    /// </summary>
    public JsonElement? Locked { get; set; }
}

public sealed class EngineResponse
{
    public bool Ok { get; set; }
    public string Feedback { get; set; } = string.Empty;
    public LicenseStatusDto? License { get; set; }
    public ProgramSuggestionDto? Program { get; set; }
    public string? Units { get; set; }
    public List<PlanDto> Plans { get; set; } = new();
    public List<PlaygroundCandidateDto>? Candidates { get; set; }
    public int? RequestedAttempts { get; set; }
    public PlaygroundErrorDto? Error { get; set; }
    /// <summary>
    /// On read, JSON properties that match no member are collected here; on write, they are emitted
    /// again as top-level properties.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Extra { get; set; }

    /// <summary>
    /// Every failure built here has no plans, and the license is included only when the caller
    /// passes it.
    /// </summary>
    public static EngineResponse Failure(string feedback, LicenseStatusDto? license = null)
        => new() { Ok = false, Feedback = feedback, License = license };
}

public sealed class GeometryInputDto
{
    /// <summary>
    /// Points are in metres. A trailing point that repeats the first is dropped, and at least three
    /// points must remain.
    /// </summary>
    public List<PointDto> Boundary { get; set; } = new();
    public List<List<PointDto>> Facades { get; set; } = new();
    public PointDto? Entrance { get; set; }
    /// <summary>
    /// In metres; the mapper turns it into millimetres clamped to 10–500, and zero or negative
    /// gives 0.
    /// </summary>
    public double ExteriorWallThickness { get; set; }
    public bool CreateEntranceDoor { get; set; }
    public string EntranceWallGuid { get; set; } = string.Empty;
}

public sealed class DoorDto
{
    public PointDto Position { get; set; } = new();
    public double Width { get; set; } = 0.9;
    public double Rotation { get; set; }
    public bool Mirrored { get; set; }
    public bool OpensInward { get; set; } = true;
    public PointDto RoomDirection { get; set; } = new();
    public string HostWallGuid { get; set; } = string.Empty;
}

public sealed class FurnitureDto
{
    public string Type { get; set; } = string.Empty;
    public PointDto Position { get; set; } = new();
    public double Rotation { get; set; }
    public bool Mirrored { get; set; }
}

public sealed class LicenseActivationDto
{
    public string Key { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
}
