// Stand-in for the product's plan-generation services (generation-gateway and generator hosts):
// reads the Total(Input) body 005 Generate and 002 PlaygroundGenerator post and answers an Output
// with rooms split from that request's own outline and program (StripLayout).
using Planning.Generate.Input;
using Planning.Generate.Output;
using Utils;

namespace GenerationService;

public static class Generator
{
    public static string Answer(string body)
    {
        var input = IO.SafeDeserialize<Total>(body, true, out var ok)?.body;
        if (!ok || input?.Geometry?.Boundary == null || input.Preferences?.Program == null)
        {
            return IO.Serialize(new Output { ok = false, feedback = "The generation request could not be read.", errorCode = "INVALID_REQUEST" }, true);
        }
        var program = input.Preferences.Program;
        var functions = StripLayout.Functions(program.Beds, program.Baths, program.WC, program.Storage, program.WalkInCloset);
        var entrance = input.Geometry.Entrance.ToIntPoint();
        // The try index is the seed; the first strip order from it that puts every required room
        // (override) in a room of its function is used, else the seed's own order.
        var layouts = Enumerable.Range(input.Settings.TryIndex, 2 * functions.Count)
            .Select(seed => StripLayout.Split(new[] { input.Geometry.Boundary }, entrance, functions, seed, true));
        var rooms = layouts.FirstOrDefault(layout => input.Geometry.Overrides.All(required =>
                        layout.Any(room => room.Function == required.RoomFunction && room.Polygon.Contains(required.Location.ToIntPoint()))))
                    ?? layouts.First();
        return IO.Serialize(new Output
        {
            ok = true,
            feedback = string.Empty,
            Rooms = rooms.GroupBy(room => room.Function).ToDictionary(group => group.Key, group => group.Select(room => room.Polygon).ToArray()),
            Entrance = input.Geometry.Entrance
        }, true);
    }
}
