/*
 * Carries one generated layout: its rooms, an optional entrance, and a seed.
 */
namespace TorbeFen.Archicad.Engine;

public sealed class PlaygroundCandidateDto
{
    public List<PlaygroundRoomDto> Rooms { get; set; } = new();
    public double[]? Entrance { get; set; }
    public int Seed { get; set; }
}
