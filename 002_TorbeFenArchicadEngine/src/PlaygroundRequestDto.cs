/*
 * Describes a layout request as nested mutable objects: boundary and facade coordinates as double
 * arrays, an optional entrance, required rooms with optional locations, a program of named counts,
 * and a country defaulting to OTHER.
 */
namespace TorbeFen.Archicad.Engine;

public sealed class PlaygroundRequestDto
{
    public PlaygroundGeometryDto Geometry { get; set; } = new();
    public PlaygroundOptionsDto Options { get; set; } = new();
    public Dictionary<string, int> Program { get; set; } = new();
    public string Country { get; set; } = "OTHER";
}

public sealed class PlaygroundGeometryDto
{
    public string Units { get; set; } = "m";
    public List<double[]> Boundary { get; set; } = new();
    public List<List<double[]>> Facades { get; set; } = new();
    public double[]? Entrance { get; set; }
    public List<PlaygroundRequiredRoomDto> RequiredRooms { get; set; } = new();
}

public sealed class PlaygroundRequiredRoomDto
{
    public string Function { get; set; } = string.Empty;
    public double[]? Location { get; set; }
}
public sealed class PlaygroundOptionsDto
{
    public bool AdjustEntrance { get; set; }
    /// <summary>
    /// Defaults to sixteen candidates, with entrance adjustment off.
    /// </summary>
    public int Candidates { get; set; } = 16;
}
