/*
 * Pairs an error code with a message, both empty by default.
 */
namespace TorbeFen.Archicad.Engine;

public sealed class PlaygroundErrorDto
{
    public string Code { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}
