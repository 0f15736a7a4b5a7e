/*
 * Data shapes the engine returns: license status from both license paths, and a generated plan
 * with its measurements, elements and preview geometry.
 */
namespace TorbeFen.Archicad.Engine;

public sealed class LicenseStatusDto
{
    public bool Valid { get; set; }

    public bool Exists { get; set; }

    public int Type { get; set; }

    public string Plan { get; set; } = "None";

    /// <summary>
    /// Stays -1 on statuses not built by ToDto, such as key-mode failures and activation input
    /// errors.
    /// </summary>
    public int TrialDaysLeft { get; set; } = -1;

    public string Feedback { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    /// <summary>
    /// "legacy" unless the status comes from the key path, which sets "key".
    /// </summary>
    public string Mode { get; set; } = "legacy";

    public bool KeyActivationAvailable { get; set; }

    public DateTimeOffset? ValidUntil { get; set; }

    public bool CancelAtPeriodEnd { get; set; }
}

public sealed class PlanDto
{
    public string Id { get; set; } = string.Empty;

    public double Efficiency { get; set; }

    public List<PointDto> Boundary { get; set; } = new();

    public List<RoomDto> Rooms { get; set; } = new();

    public List<SegmentDto> Walls { get; set; } = new();

    public double WallLengthMetres { get; set; }

    public double DaylightPenetrationIndex { get; set; }

    public List<DoorDto> Doors { get; set; } = new();

    public List<FurnitureDto> Furniture { get; set; } = new();

    public List<RunFurnitureDto> RunFurniture { get; set; } = new();

    /// <summary>
    /// Each inner list is one polygon or polyline given as its ordered points.
    /// </summary>
    public List<List<PointDto>> PreviewRoomPolygons { get; set; } = new();

    public List<List<PointDto>> PreviewWallPolygons { get; set; } = new();

    public List<List<PointDto>> PreviewFurniturePolylines { get; set; } = new();

    public List<List<PointDto>> PreviewFurniturePolygons { get; set; } = new();

    public List<List<PointDto>> PreviewDoorPolylines { get; set; } = new();

    public List<List<PointDto>> PreviewWindowFramePolygons { get; set; } = new();

    public List<List<PointDto>> PreviewGlassPolygons { get; set; } = new();
}
