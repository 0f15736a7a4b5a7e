/*
 * Completes batches of API plan candidates. ApiPlanCompletion checks the batch size and the door
 * widths, writes the widths into the global furnishing settings, runs the completion engine once
 * per candidate with the request's entrance, and restores every setting it saved in a finally
 * block. ApiEntrancePlacement.Select picks a point for the entrance on the boundary. It finds the
 * edge nearest the requested point, merges collinear overlapping edges into one run, and then
 * tries shifts along that run, nearest first, until an entrance opening fits. Both classes use
 * ValidationMessage, which Complete reports as ENTRANCE_BLOCKED.
 */
using System.Collections.Generic;
using ClipperLib;
using Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Settings;

namespace Playground.Engine;

/// <summary>Chooses the nearest collision-free integer entrance placement for API completion.</summary>
public static class ApiEntrancePlacement
{
    /// <summary>Displayed when no sufficiently clear placement exists inside the approved adjustment limit.</summary>
    public const string ValidationMessage = "No collision-free entrance opening and door swing fit within the allowed movement. Increase options.maxEntranceShift or try another layout.";

    /// <summary>Finds the nearest collision-free entrance, trying the unmirrored opening before the mirrored one at each shift.</summary>
    public static (IntPoint Point, bool Mirrored) Select(Plan plan, IntPoint requested, double maxShift)
    {
        PFLine boundaryLine = plan.Boundary.ExplodeToLines().MinBy(line => line.Distance(requested))!;
        // An edge counts as vertical only when both ends share X. Every other edge is treated as
        // horizontal and measured along X.
        bool vertical = boundaryLine.Start().X == boundaryLine.End().X;
        long lower = Math.Min(Coordinate(boundaryLine.Start(), vertical), Coordinate(boundaryLine.End(), vertical));
        long upper = Math.Max(Coordinate(boundaryLine.Start(), vertical), Coordinate(boundaryLine.End(), vertical));
        // An edge is collinear when both of its endpoints share the requested point's offset
        // across the shift axis.
        PFLine[] collinear = plan.Boundary.ExplodeToLines().Where(line => Offset(line.Start(), vertical) == Offset(requested, vertical) && Offset(line.End(), vertical) == Offset(requested, vertical)).ToArray();
        // Edges are merged by repeated passes until the span stops growing, because an edge may
        // touch the run only after another edge has extended it. For example, take the span 0–100
        // with edges visited as 150–200 and then 100–150. The first pass skips 150–200 and grows
        // the span to 150. The second pass takes 150–200, so the span becomes 0–200.
        bool extended = true;
        while (extended)
        {
            (long, long) before = (lower, upper);
            foreach (PFLine other in collinear)
            {
                long otherLower = Math.Min(Coordinate(other.Start(), vertical), Coordinate(other.End(), vertical));
                long otherUpper = Math.Max(Coordinate(other.Start(), vertical), Coordinate(other.End(), vertical));
                if (otherLower <= upper && otherUpper >= lower)
                {
                    lower = Math.Min(lower, otherLower);
                    upper = Math.Max(upper, otherUpper);
                }
            }
            extended = before != (lower, upper);
        }

        long limit = GeometryUnits.Metres(maxShift);
        // Shifts are clamped both by the movement limit and by the merged run. If the run ends 200
        // units below the requested point and the limit is 500, the minimum is max(-500, -200) =
        // -200.
        long minimum = Math.Max(-limit, lower - Coordinate(requested, vertical));
        long maximum = Math.Min(limit, upper - Coordinate(requested, vertical));
        // The walls and both openings are built once, at the requested point. Each probe later
        // tests a translated copy of an opening.
        PFPolygon[] walls = EntranceClearance.Walls(plan, requested);
        PFPolygon[] openings = new[] { false, true }.Select(mirrored => EntranceClearance.Opening(plan.Boundary, requested, mirrored, true)).ToArray();
        // The two bounds and a shift of zero are always candidates, even when maxShift is 0.
        SortedSet<long> candidates = new SortedSet<long> { minimum, maximum, 0 };
        PFPolygon[] obstacles = walls.Concat(plan.Rooms.Select(room => room.Boundary)).ToArray();
        if (maxShift > 0)
        {
            foreach (PFPolygon opening in openings)
            {
                foreach (PFPolygon obstacle in obstacles)
                {
                    // Contacts are found both ways. One set is an opening vertex meeting an
                    // obstacle edge. The other is an obstacle vertex meeting an opening edge;
                    // those offsets are negated, because moving the obstacle by d is the same as
                    // moving the opening by -d.
                    foreach (double raw in ContactOffsets(opening, obstacle, vertical).Concat(ContactOffsets(obstacle, opening, vertical).Select(value => -value)))
                    {
                        // Contact offsets are rounded to whole units and kept only inside the
                        // allowed range.
                        long shift = (long)Math.Round(raw);
                        if (shift >= minimum && shift <= maximum)
                        {
                            candidates.Add(shift);
                        }
                    }
                }
            }
        }

        long[] ordered = candidates.ToArray();
        // Exact wall-contact offsets can be locally stable while still colliding with straight walls that have another matching endpoint. Probe the midpoint of each interval between such offsets once, rather than taking an unbounded walk across the plan.
        HashSet<long> probes = new HashSet<long>(ordered);
        foreach (long candidate in ordered)
        {
            foreach (long adjacent in new[] { -1L, 1L })
            {
                if (candidate + adjacent >= minimum && candidate + adjacent <= maximum)
                {
                    probes.Add(candidate + adjacent);
                }
            }
        }
        // Midpoints are added between neighbouring candidates. For the candidates -200, 0, 40 and
        // 500 this adds -100, 20 and 270.
        for (int i = 1; i < ordered.Length; i++)
        {
            probes.Add(ordered[i - 1] + ((ordered[i] - ordered[i - 1]) / 2));
        }

        // Probes are tried by distance from the requested point, and at equal distance the
        // negative shift comes first: -5 is tried before 5.
        foreach (long shift in probes.OrderBy(Math.Abs).ThenBy(static value => value))
        {
            IntPoint point = new IntPoint(requested.X + (vertical ? 0L : shift), requested.Y + (vertical ? shift : 0L));
            // Only rooms whose boundary lies within 0.1 mm of the shifted point are tested. For
            // each such room the unmirrored opening is tried before the mirrored one.
            foreach (Room room in plan.Rooms.Where(room => room.Boundary.Distance(point) <= GeometryUnits.Millimetres(0.1)))
            {
                for (int i = 0; i < openings.Length; i++)
                {
                    PFPolygon shifted = openings[i].DeepCopy();
                    shifted.Translate(new IntPoint(point.X - requested.X, point.Y - requested.Y));
                    if (EntranceClearance.IsClear(room.Boundary, walls, shifted))
                    {
                        // Index 1 in openings is the mirrored opening.
                        return (point, i == 1);
                    }
                }
            }
        }
        // No probe in any touching room gave a clear opening.
        throw new ArgumentException(ValidationMessage);
    }

    // Returns movement required to make the entrance opening meet an adjacent wall or door.
    private static IEnumerable<double> ContactOffsets(PFPolygon moving, PFPolygon obstacle, bool vertical)
    {
        foreach (IntPoint point in moving.Points)
        {
            foreach (PFLine line in obstacle.ExplodeToLines())
            {
                double lower = Cross(line.Start(), vertical), upper = Cross(line.End(), vertical), value = Cross(point, vertical);
                if (value < Math.Min(lower, upper) || value > Math.Max(lower, upper))
                {
                    continue;
                }

                if (lower == upper)
                {
                    yield return Parallel(line.Start(), vertical) - Parallel(point, vertical);
                    yield return Parallel(line.End(), vertical) - Parallel(point, vertical);
                }
                else
                {
                    yield return Parallel(line.Start(), vertical) + (((value - lower) / (upper - lower)) * (Parallel(line.End(), vertical) - Parallel(line.Start(), vertical))) - Parallel(point, vertical);
                }
            }
        }
    }

    /// <summary>
    /// Coordinate and Parallel read the position along the shift axis, and Offset and Cross read
    /// the position across it. They differ only in returning long or double.
    /// </summary>
    private static long Coordinate(IntPoint point, bool vertical) => vertical ? point.Y : point.X;
    private static long Offset(IntPoint point, bool vertical) => vertical ? point.X : point.Y;
    private static double Cross(IntPoint point, bool vertical) => vertical ? point.X : point.Y;
    private static double Parallel(IntPoint point, bool vertical) => vertical ? point.Y : point.X;
}

/// <summary>Completes candidates with one fixed API entrance and command-scoped furnishing settings.</summary>
public sealed class ApiPlanCompletion
{
    /// <summary>
    /// A single engine instance serves every candidate in every batch handled by this object.
    /// </summary>
    private readonly CompletionEngine engine = new CompletionEngine();

    /// <summary>Executes one fail-fast batch of independent candidate completions.</summary>
    public JObject Complete(JObject request)
    {
        // A missing candidates array, or more than 32 candidates, is rejected before any setting
        // is changed.
        if (request["candidates"] is not JArray candidates || candidates.Count is < 1 or > 32)
        {
            throw new ArgumentException("An API batch must contain between 1 and 32 candidates.");
        }
        JObject widths = request["settings"]?["doorWidths"] as JObject ?? new JObject();
        JObject entranceOptions = request["entranceOptions"] as JObject ?? new JObject();
        // Setting adjustEntrance to false forces 0 and ignores maxEntranceShift. Otherwise the
        // shift defaults to 0.5 m. NaN, infinity and values outside 0–2 are rejected.
        double maximumMovement = (bool?)entranceOptions["adjustEntrance"] == false ? 0 : (double?)entranceOptions["maxEntranceShift"] ?? .5;
        if (!double.IsFinite(maximumMovement) || maximumMovement is < 0 or > 2)
        {
            throw new ArgumentException("Entrance movement must be between 0 and 2 metres.");
        }
        // The snapshot is taken before the try, so the finally block can restore it even if a
        // width later fails validation.
        Dictionary<FurnitureType, int> previous = Dorvomex.Settings.Furniture.doorWidths.ToDictionary(item => item.Key, item => item.Value);
        int previousEntrance = Dorvomex.Settings.Furniture.entranceDoorWidth, previousWidth = Dorvomex.Settings.Furniture.doorWidth, previousCutter = Dorvomex.Settings.Furnish.widthDoorCutterKitchen;
        CustomSettings previousCustom = CustomSettingsPresenter.CustomSettings;
        try
        {
            // The default widths are 0.9, 1 and 0.7 m. A bad width throws outside the
            // per-candidate catch, so it fails the whole batch instead of one candidate.
            int interior = Width(widths, "interior", .9), entrance = Width(widths, "entrance", 1), service = Width(widths, "service", .7);
            Dorvomex.Settings.Furniture.doorWidths[FurnitureType.Door] = Dorvomex.Settings.Furniture.doorWidths[FurnitureType.SlidingDoor] = interior;
            Dorvomex.Settings.Furniture.doorWidths[FurnitureType.SmallDoor] = Dorvomex.Settings.Furniture.doorWidths[FurnitureType.MiniDoor] = service;
            // A double door is never narrower than the interior width or than its previous value.
            Dorvomex.Settings.Furniture.doorWidths[FurnitureType.DoubleDoor] = Math.Max(interior, previous[FurnitureType.DoubleDoor]);
            Dorvomex.Settings.Furniture.doorWidths[FurnitureType.DoorEntrance] = entrance;
            Dorvomex.Settings.Furniture.entranceDoorWidth = entrance;
            Dorvomex.Settings.Furniture.doorWidth = interior;
            // Kitchen cutter width is the interior door width plus 1200 mm plus 210 mm.
            Dorvomex.Settings.Furnish.widthDoorCutterKitchen = interior + GeometryUnits.Millimetres(1200) + GeometryUnits.Millimetres(210);
            JArray completed = new JArray();
            foreach (JToken candidate in candidates)
            {
                try
                {
                    // Each candidate is cloned and given the request's input entrance, which
                    // replaces any entrance it carried. The entrance is null when the input has
                    // none.
                    JObject item = (JObject)candidate.DeepClone();
                    item["entrance"] = request["input"]?["entrance"]?.DeepClone();
                    JObject value = JObject.FromObject(engine.Complete(new JObject
                    {
                        ["candidate"] = item,
                        ["input"] = request["input"]?.DeepClone(),
                        ["settings"] = request["settings"]?.DeepClone(),
                        ["variants"] = new JObject(),
                        ["apiEntrance"] = new JObject { ["maxShift"] = maximumMovement },
                    }));
                    // Furnishing output is stripped from every completed drawing before it is
                    // returned, under the short names DrawingMapper writes: the furnishing state,
                    // furniture, furniture polygons, closet lines, closet contents and their rooms.
                    foreach (string property in new[] { "r", "furniture", "p", "c", "cc", "cr" })
                    {
                        value.Remove(property);
                    }
                    completed.Add(new JObject { ["seed"] = candidate["seed"]?.DeepClone(), ["drawing"] = value });
                }
                catch (ArgumentException error)
                {
                    completed.Add(new JObject { ["seed"] = candidate["seed"]?.DeepClone(), ["error"] = error.Message, ["code"] = error.Message == ApiEntrancePlacement.ValidationMessage || error.Message == "A partition obstructs the fixed entrance opening. Try another layout or unlock an adjacent room." ? "ENTRANCE_BLOCKED" : "COMPLETION_FAILED" });
                }
            }
            return new JObject { ["completed"] = completed };
        }
        finally
        {
            // Every saved door width, the entrance and interior widths, the kitchen cutter and the
            // custom settings are put back, whether the batch succeeds or throws.
            foreach (KeyValuePair<FurnitureType, int> item in previous)
            {
                Dorvomex.Settings.Furniture.doorWidths[item.Key] = item.Value;
            }
            Dorvomex.Settings.Furniture.entranceDoorWidth = previousEntrance;
            Dorvomex.Settings.Furniture.doorWidth = previousWidth;
            Dorvomex.Settings.Furnish.widthDoorCutterKitchen = previousCutter;
            CustomSettingsPresenter.CustomSettings = previousCustom;
        }
    }

    // Resolves and validates one optional width in metres, returned in geometry units.
    private static int Width(JObject widths, string name, double fallback)
    {
        // A missing width takes its fallback in metres. The value must be finite and between .5
        // and 2. The checked cast throws if the converted value does not fit in an int.
        double value = (double?)widths[name] ?? fallback;
        if (!double.IsFinite(value) || value is < .5 or > 2)
        {
            throw new ArgumentException("Door widths must be between .5 and 2 metres.");
        }
        return checked((int)GeometryUnits.Metres(value));
    }
}
