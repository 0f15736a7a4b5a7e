// Stand-in for the product's plan-generation backend (not available here): the room layout it
// answers with. Rooms are computed from the request's own outline and program: a corridor along
// the outline side nearest the entrance and one strip per room beside it; the seed changes the
// strip order. No trained model, no canned answer.
using ClipperLib;
using Geometry;

namespace GenerationService;

public static class StripLayout
{
    private const long CorridorDepth = 1200;

    /// <summary>Room functions for a program, largest first: Living, beds, baths, WC, storage.</summary>
    public static List<string> Functions(int beds, int baths, int wc, int storage, int walkInCloset)
    {
        var functions = new List<string> { "Living" };
        functions.AddRange(Enumerable.Repeat("Bed", beds));
        functions.AddRange(Enumerable.Repeat("Bath", Math.Max(1, baths)));
        functions.AddRange(Enumerable.Repeat("WC", wc));
        functions.AddRange(Enumerable.Repeat("Storage", storage));
        functions.AddRange(Enumerable.Repeat("WalkInCloset", walkInCloset));
        return functions;
    }

    /// <summary>
    /// Splits the region parts (integer mm) into strips, one per function, running across the side nearest
    /// the entrance; with a corridor, a Circulation strip first runs along that side.
    /// </summary>
    public static List<(string Function, PFPolygon Polygon)> Split(IList<PFPolygon> region, IntPoint entrance, IList<string> functions, int seed, bool corridor)
    {
        var box = new PFBoundingBox(region);
        long x0 = box.X.Va, x1 = box.X.Vb, y0 = box.Y.Va, y1 = box.Y.Vb;
        // Side nearest the entrance: 0 bottom, 1 top, 2 left, 3 right.
        var distances = new[] { Math.Abs(entrance.Y - y0), Math.Abs(entrance.Y - y1), Math.Abs(entrance.X - x0), Math.Abs(entrance.X - x1) };
        var side = Array.IndexOf(distances, distances.Min());
        var alongX = side < 2;
        var rooms = new List<(string, PFPolygon)>();
        if (corridor)
        {
            var (c0, c1) = side switch { 0 => (y0, y0 + CorridorDepth), 1 => (y1 - CorridorDepth, y1), 2 => (x0, x0 + CorridorDepth), _ => (x1 - CorridorDepth, x1) };
            AddPieces(rooms, region, "Circulation", alongX ? Rectangle(x0, c0, x1, c1) : Rectangle(c0, y0, c1, y1));
            if (alongX) { if (side == 0) y0 += CorridorDepth; else y1 -= CorridorDepth; }
            else { if (side == 2) x0 += CorridorDepth; else x1 -= CorridorDepth; }
        }
        var order = functions.Skip(seed % functions.Count).Concat(functions.Take(seed % functions.Count)).ToList();
        if (seed / functions.Count % 2 == 1)
        {
            order.Reverse();
        }
        var start = alongX ? x0 : y0;
        var length = (alongX ? x1 : y1) - start;
        var total = order.Sum(Weight);
        var position = start;
        for (var index = 0; index < order.Count; index++)
        {
            // Widths in proportion to the room's weight, snapped to 100 mm; the last strip takes the rest.
            var end = index == order.Count - 1 ? start + length : position + (long)Math.Round(length * Weight(order[index]) / total / 100) * 100;
            AddPieces(rooms, region, order[index], alongX ? Rectangle(position, y0, end, y1) : Rectangle(x0, position, x1, end));
            position = end;
        }
        return rooms;
    }

    private static double Weight(string function) => function switch
    {
        "Living" => 3.0,
        "Bed" => 2.2,
        "Bath" => 1.4,
        _ => 0.8
    };

    private static void AddPieces(List<(string, PFPolygon)> rooms, IList<PFPolygon> region, string function, PFPolygon strip)
    {
        foreach (var piece in region.SelectMany(part => part.ClipIntersection(strip)).Where(piece => Math.Abs(piece.Area()) > 0))
        {
            piece.MakeCCW();
            rooms.Add((function, piece));
        }
    }

    private static PFPolygon Rectangle(long x0, long y0, long x1, long y1) =>
        new(new[] { new IntPoint(x0, y0), new IntPoint(x1, y0), new IntPoint(x1, y1), new IntPoint(x0, y1) });
}
