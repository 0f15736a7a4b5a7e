/*
 * Turns a JSON request holding candidate rooms, site input and settings into a furnished drawing.
 * Complete first installs the request settings globally, then derives a cache key. On a miss it
 * rebuilds the plan, matches candidate rooms to plan rooms, places doors, applies door overrides,
 * restores retained furnishing and furnishes the remaining rooms. Plans are kept in a cache of at
 * most 24 entries, and the per-room furniture variant is chosen on each call, after the lookup.
 */
using ClipperLib;
using Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Dorvomex;
using Dorvomex.DoorPlacing;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.FurniturePlacing;
using Dorvomex.Settings;
using static Geometry.GeometryUnits;

namespace Playground.Engine;

public sealed class CompletionEngine
{
    public object Complete(JObject request)
    {
        var candidate = (JObject)request["candidate"]!;
        var input = (JObject)request["input"]!;
        var settings = (JObject)request["settings"]!;

        // A missing variants object becomes an empty JObject, so later index lookups yield null
        // rather than throwing.
        var variants = request["variants"] as JObject ?? [];
        var retainedState = request["furnishingState"] as JObject ?? variants["furnishingState"] as JObject;

        var changed = ((JArray?)request["affectedRooms"] ?? []).Select(value => (int)value!).ToHashSet();
        var doorOverrides = variants["doorOverrides"] as JObject ?? [];

        // Only 1 to 32 candidate rooms are accepted.
        if (candidate?["rooms"] is not JArray candidateRooms
            || candidateRooms.Count is < 1 or > 32
            || input is null || settings is null)
        {
            throw new ArgumentException("Missing plan geometry or settings.");
        }

        // Must run before CompletionCacheKey.Create, which reads the global settings this assigns,
        // so the key matches this request's settings.
        ApplySettings(settings);
        var lockContinuation = request["continuation"] as JObject;
        if (lockContinuation is not null)
            LockedRoomCompletion.Validate(lockContinuation, candidate, input, settings);
        var geometryInput = InputGeometry.Read(input, candidate["entrance"]);
        var apiEntrance = request["apiEntrance"] as JObject;
        var roomFunctions = new HashSet<string>(StringComparer.Ordinal)
        {
            "Living", "Bed", "Bath", "WC", "Kitchen", "Storage",
            "Circulation", "WalkInCloset", "FuseBox", "Shaft"
        };

        var visualKey = CompletionCacheKey.Create(candidate, input, doorOverrides, settings["doorWidths"]);
        var retainedKey = visualKey;

        if (apiEntrance is not null)
            retainedKey += ":entrance:" + Hash(apiEntrance);

        if (lockContinuation is not null)
            retainedKey += ":locks:" + Hash(lockContinuation);

        // Variant numbers enter the key only when retained furnishing state is present; otherwise
        // requests differing only in variants share one cached plan, and variants are applied
        // after the lookup.
        if (retainedState is not null)
            retainedKey += Hash(retainedState) + ":" + string.Join(",", changed.Order()) + ":"
                           + string.Join(",", Enumerable.Range(0, candidateRooms.Count)
                               .Select(index => Math.Max(0, (int?)variants[index.ToString()] ?? 0)));

        if (!plans.TryGetValue(retainedKey, out var canonical))
        {
            var boundary = geometryInput.Boundary;
            var roomPolygons = candidateRooms.Select(room =>
                InputGeometry.Polygon(room["polygon"])).ToList();

            var roomFunctionsInOrder = candidateRooms.Select(room => (string)room["function"]!).ToList();

            if (roomFunctionsInOrder.Any(type => !roomFunctions.Contains(type)))
                throw new ArgumentException("Unknown room function.");

            // Room edges are pooled, zero-length edges dropped and duplicates removed, so a wall
            // shared by two rooms appears once.
            var lines = Geo.RemoveDuplicates(roomPolygons.SelectMany(polygon => polygon.ExplodeToLines())
                .Where(line => line.Length() > 0).ToList());

            var facades = boundary.FilterOnFullContainment(lines).Select(line => line.ToPolyline());
            var parser = new ParseInput(boundary, facades, geometryInput.Facades, geometryInput.Entrance.ToIntPoint());
            var plan = parser.MakePlanGeometry(false, roomFunctionsInOrder, roomPolygons);

            // Reconstruction must succeed and produce exactly one plan room per candidate room.
            if (plan is null || !plan.Meta.ParsedInputToRoomsCorrectly || plan.Rooms.Length != candidateRooms.Count)
                throw new ArgumentException("The plugin could not reconstruct these rooms.");

            var isApiEntranceMirrored = false;

            // When ApiEntrancePlacement picks a position different from the input entrance, the
            // plan is rebuilt there; the mirrored flag is stored now and applied only after
            // DoorPlacer.Compute.
            if (apiEntrance is not null)
            {
                var (apiPosition, mirrored) = ApiEntrancePlacement.Select(
                    plan, geometryInput.Entrance.ToIntPoint(), (double)apiEntrance["maxShift"]!);

                isApiEntranceMirrored = mirrored;
                if (!Geo.SamePoint(apiPosition, geometryInput.Entrance.ToIntPoint()))
                    plan = new ParseInput(boundary, facades, geometryInput.Facades, apiPosition)
                        .MakePlanGeometry(false, roomFunctionsInOrder, roomPolygons);
            }

            // Maps candidate room i to the plan room with the same boundary; candidates [A, B]
            // against plan rooms [B, A] give [1, 0]. Each entry must be found and distinct.
            var indexes = roomPolygons.Select(polygon =>
                Array.FindIndex(plan.Rooms, room => room.Boundary.Same(polygon))).ToArray();

            if (indexes.Any(index => index < 0) ||
                indexes.Distinct().Count() != candidateRooms.Count)
                throw new ArgumentException("Room correspondence was lost.");

            DoorPlacer.Compute(plan);

            if (apiEntrance is not null)
            {
                plan.Entrance.Mirrored = isApiEntranceMirrored;
                plan.Rooms[plan.EntranceRoomIndex].Entrance.Mirrored = isApiEntranceMirrored;
                EntranceClearance.Validate(plan, true);
            }

            // Override keys are candidate indices and are translated through indexes to plan
            // rooms.
            foreach (var door in doorOverrides.Properties())
            {
                var roomIndex = int.Parse(door.Name);

                if (roomIndex < 0 || roomIndex >= indexes.Length)
                    throw new ArgumentException("Unknown room.");

                ApplyDoorOverride(plan, indexes[roomIndex], door.Value["location"]);
            }

            // Returns the plan room indices whose furnishing was restored; these are skipped by
            // FurniturePlacer and by variant selection below.
            var retained = FurnishingState.Restore(
                plan, indexes, retainedState, visualKey, changed, variants);

            if (lockContinuation is not null)
                EntranceClearance.Validate(plan, false);

            if (lockContinuation is not null)
                LockedRoomCompletion.EnsureConnected(plan);

            if (PublicBathroomAccess.IsRequired(plan) &&
                !PublicBathroomAccess.IsSatisfied(plan))
                throw new ArgumentException(
                    "At least one bathroom must connect to the living room or a hallway.");

            FurniturePlacer.Compute(plan,
                Enumerable.Range(0, plan.Rooms.Length).Where(index => !retained.Contains(index)));

            // Oldest keys are evicted first once more than 24 plans are cached.
            canonical = new CachedPlan(plan, indexes, retained);
            plans.Add(retainedKey, canonical);
            planOrder.Enqueue(retainedKey);
            while (planOrder.Count > 24) plans.Remove(planOrder.Dequeue());
        }

        // Runs on hits as well, so the cached plan is mutated on each call. Variant 5 with 3
        // options gives option 2; negative or missing gives 0, and rooms with no options get 0.
        for (var i = 0; i < canonical.RoomIndices.Length; i++)
        {
            if (canonical.RetainedRooms.Contains(canonical.RoomIndices[i])) continue;

            var designer = canonical.Plan.Rooms[canonical.RoomIndices[i]].FurnitureDesigner;
            var requested = Math.Max(0, (int?)variants[i.ToString()] ?? 0);

            designer.PreferredFurnitureOption =
                designer.FurnitureOptions.Count == 0 ? 0 : requested % designer.FurnitureOptions.Count;
        }

        canonical.Plan.MakeDrawing();

        // Furnishing state is captured under visualKey, which excludes the entrance, lock and
        // retained-state parts of the cache key.
        return DrawingMapper.Map(canonical.Plan, canonical.RoomIndices,
            FurnishingState.Capture(canonical.Plan, canonical.RoomIndices, visualKey));
    }

    /// <summary>
    /// Moves one room's door to the door option nearest a clicked point. The entrance room is
    /// rejected, and the point must be within 650 mm of an option. The door goes at the point
    /// CPPoint returns on that option's line; the existing door type is kept, or DoubleDoor if the
    /// room has no entrance yet.
    /// </summary>
    private static void ApplyDoorOverride(Plan plan, int index, JToken? location)
    {
        if (index < 0 || index >= plan.Rooms.Length || index == plan.EntranceRoomIndex)
            throw new ArgumentException("This room has no movable internal door.");

        var room = plan.Rooms[index];
        var point = InputGeometry.Point(location);
        var option = room.DoorDesigner.DoorOptions.MinBy(candidate => candidate.Line.Distance(point));

        if (option is null || option.Line.Distance(point) > Millimetres(650))
            throw new ArgumentException("Choose a highlighted door segment.");

        var cp = option.Line.CPPoint(point);
        var area = plan.GetBoundaryForDoorGuiding(index, option.IndexConnectingRoom);

        room.Entrance = new Dorvomex.DoorPlacing.PlacePoint.DoorPoint(
            cp, area, CustomSettingsPresenter.CustomSettings.InwardFacingDoor(
                room.RoomFunction), room.Entrance?.DoorType ?? FurnitureType.DoubleDoor);

        room.UpdateBestDoorOptionIndex();
    }

    /// <summary>
    /// Replaces the global CustomSettingsPresenter settings with a fresh CustomSettings built from
    /// the request. Wall widths are given in metres and clamped: exterior 0.8 becomes 0.6, interior
    /// 0.01 becomes 0.05; a missing width keeps the default. doubleBeds is 0 only when explicitly
    /// false, and a missing door swing keeps its default.
    /// </summary>
    private static void ApplySettings(JObject settings)
    {
        var swings = settings["doorSwings"] as JObject ?? [];

        var app = new CustomSettings { Revit = false };
        app.SelectedWallWidthExterior = checked((int)Metres(
            Math.Clamp((double?)settings["exterior"] ?? ToMetres(app.SelectedWallWidthExterior), .1, .6)));

        app.SelectedWallWidthInterior = checked((int)Metres(
            Math.Clamp((double?)settings["interior"] ?? ToMetres(app.SelectedWallWidthInterior), .05, .4)));

        app.MaximizeDoubleBeds = (bool?)settings["doubleBeds"] != false ? 1 : 0;
        app.DoorOpensInsideCirculation = (bool?)swings["Circulation"] ?? app.DoorOpensInsideCirculation;
        app.DoorOpensInsideLiving = (bool?)swings["Living"] ?? app.DoorOpensInsideLiving;
        app.DoorOpensInsideBed = (bool?)swings["Bed"] ?? app.DoorOpensInsideBed;
        app.DoorOpensInsideBath = (bool?)swings["Bath"] ?? app.DoorOpensInsideBath;
        app.DoorOpensInsideToilet = (bool?)swings["WC"] ?? app.DoorOpensInsideToilet;
        app.DoorOpensInsideStorage = (bool?)swings["Storage"] ?? app.DoorOpensInsideStorage;

        CustomSettingsPresenter.CustomSettings = app;
    }

    /// <summary>
    /// Hashes compact JSON, so the same properties in a different order give a different uppercase
    /// hex digest.
    /// </summary>
    private static string Hash(JObject value) => Convert.ToHexString(
        SHA256.HashData(Encoding.UTF8.GetBytes(value.ToString(Formatting.None))));

    /// <summary>
    /// Cache shared across calls on this instance; planOrder records insertion order for eviction.
    /// </summary>
    private readonly Dictionary<string, CachedPlan> plans = [];
    private readonly Queue<string> planOrder = [];
}
