/*
 * Names a room function and lists its polygon as coordinate arrays.
 */
namespace TorbeFen.Archicad.Engine;

public sealed class PlaygroundRoomDto
{
    public string Function { get; set; } = string.Empty;
    public List<double[]> Polygon { get; set; } = new();
}
