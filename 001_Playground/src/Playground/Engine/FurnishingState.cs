/*
 * Saves a plan's furnishing results as versioned JSON and later reapplies them to rooms whose
 * inputs have not changed. Capture records, for each position in indices, the room's entrance
 * door, its furniture option sets and, for living rooms, boundary and virtual-entrance data, with
 * coordinates converted to metres, next to the input context. Restore compares the saved context
 * with the current one, copies furniture back into qualifying rooms, then restores or re-places
 * each room's door through RetainedDoorPlacement. Inside the JSON, rooms are addressed by their
 * position in indices; on the plan, they are addressed by plan index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using Newtonsoft.Json.Linq;
using Dorvomex.DoorPlacing.PlacePoint;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Furnishing.Entities;
using Dorvomex.FurniturePlacing;

namespace Playground.Engine;

/// <summary>Stores reusable furniture and lets valid inputs reuse it.</summary>
public static class FurnishingState
{
    /// <summary>
    /// The context string must be JSON text, since JObject.Parse throws otherwise; Restore later
    /// compares its settings, geometry, rooms and doorOverrides parts.
    /// </summary>
    public static JObject Capture(Plan plan, int[] indices, string context)
    {
        var roomIndices = new RoomIndexMap(indices, plan.Rooms.Length);
        return new JObject
        {
            ["version"] = 1,
            ["context"] = JObject.Parse(context),
            ["rooms"] = new JArray(indices.Select(index => CaptureRoom(plan, index, roomIndices)))
        };
    }

    private static JObject CaptureRoom(Plan plan, int index, RoomIndexMap indices)
    {
        Room room = plan.Rooms[index];
        // Finds which room the entrance leads to by taking the first door option whose line lies
        // within 1 unit of the entrance point; the plan's entrance room and rooms without an
        // entrance get -1.
        int connectedIndex = room.Entrance != null && index != plan.EntranceRoomIndex
            ? room.DoorDesigner.DoorOptions.FirstOrDefault(option => option.Line.Distance(room.Entrance.Point.ToIntPoint()) <= 1)?.IndexConnectingRoom ?? -1
            : -1;
        // The door array holds [x, y, inwards, mirrored, door type, connected room], and each
        // option set holds [points, polys, corners], with each point stored as [type, x, y,
        // rotation, mirrored, snapToWall, rotationAddition]. ReadDoor, RestoreDoor and ReadOptions
        // read these back by position, so the orders must stay in step.
        var saved = new JObject
        {
            // The connected room index is stored in the array below.
            ["door"] = room.Entrance == null ? null : new JArray(Point(room.Entrance.Point.ToIntPoint()).Concat(new JToken[]
            {
                new JValue(room.Entrance.Inwards), new JValue(room.Entrance.Mirrored),
                new JValue((int)room.Entrance.DoorType), new JValue(indices[connectedIndex])
            })),
            ["options"] = new JArray(room.FurnitureDesigner.FurnitureOptions.Select(set => new JArray
            {
                new JArray(set.Points.Select(point => new JArray
                {
                    (int)point.FurnitureType,
                    GeometryUnits.ToMetres(point.Point.X),
                    GeometryUnits.ToMetres(point.Point.Y),
                    point.Rotation,
                    point.Mirrored,
                    point.SnapToWall,
                    point.RotationAddition
                })),
                new JArray(set.Polys.Select(poly => new JArray { (int)poly.FurnitureType, Points(poly.Polyline.Points) })),
                new JArray(set.Corners.Select(corner => new JArray
                {
                    (int)corner.FurnitureType, Points(corner.Line.Points), corner.Mirrored
                }))
            }))
        };
        if (room is LivingRoom living)
        {
            Dorvomex.FurniturePlacing.FurnitureLivingPlacing.LivingRepresentation representation = living.LivingRepresentation;
            saved["living"] = new JArray
            {
                Points(representation.BoundaryWithNonRoomWalls.Points),
                Points(representation.BoundaryWithoutHallwayWithNonRoomWalls.Points),
                new JArray(representation.VirtualEntrances.Select(line => Points(line.Points)))
            };
        }
        return saved;
    }

    /// <summary>
    /// Returns the plan indices of rooms whose furniture was reapplied; affectedRooms and the keys
    /// of variants are positions in indices, not plan indices. Any mismatch in the checks below
    /// returns an empty set and leaves the plan untouched.
    /// </summary>
    public static HashSet<int> Restore(
        Plan plan, int[] indices, JObject state, string context, ISet<int> affectedRooms, JObject variants)
    {
        var restored = new HashSet<int>();
        if (state == null || (int?)state["version"] != 1 ||
            !(state["rooms"] is JArray savedRooms) || savedRooms.Count != indices.Length ||
            state["context"] is not JObject previousContext)
            return restored;

        JObject currentContext = JObject.Parse(context);
        // A change to global settings or geometry invalidates every room, so nothing is reused.
        if (!JToken.DeepEquals(previousContext["settings"], currentContext["settings"]) ||
            !JToken.DeepEquals(previousContext["geometry"], currentContext["geometry"]))
            return restored;
        if (!(previousContext["rooms"] is JArray previousRooms) || previousRooms.Count != indices.Length)
            return restored;
        FurnishingStateValidation.Validate(state, indices.Length);
        // A room function change in any position also discards the whole state.
        if (Enumerable.Range(0, indices.Length).Any(index =>
                !JToken.DeepEquals(previousRooms[index]["function"], currentContext["rooms"][index]["function"])))
            return restored;

        // Door overrides are keyed by position as a string; a changed override is tolerated only
        // when that room is already marked affected.
        int[] changedOverrides = Enumerable.Range(0, indices.Length)
            .Where(index => !JToken.DeepEquals(previousContext["doorOverrides"]?[index.ToString()], currentContext["doorOverrides"]?[index.ToString()]))
            .ToArray();
        if (changedOverrides.Any(index => !affectedRooms.Contains(index)))
            return restored;

        // Saved doors are collected for all positions before any furniture changes, indexed by
        // plan index so RetainedDoorPlacement can look them up; unused slots stay null.
        DoorPoint[] savedDoors = new DoorPoint[plan.Rooms.Length];
        for (int index = 0; index < indices.Length; index++)
            savedDoors[indices[index]] = ReadDoor(state["rooms"][index]["door"]);

        // Furniture is reused only when the room is not affected and its own context entry is
        // deeply equal to the saved one.
        for (int index = 0; index < indices.Length; index++)
            if (!affectedRooms.Contains(index) && JToken.DeepEquals(previousRooms[index], currentContext["rooms"][index]))
            {
                var saved = (JObject)state["rooms"][index];
                // A missing variant counts as 0 and negatives are clamped to 0.
                RestoreFurniture(
                    plan, indices[index], saved,
                    Math.Max(0, (int?)variants[index.ToString()] ?? 0));
                restored.Add(indices[index]);
            }

        var doorPlacement = new RetainedDoorPlacement(plan, restored, savedDoors);
        for (int index = 0; index < indices.Length; index++)
        {
            int roomIndex = indices[index];
            JToken saved = state["rooms"][index]["door"];
            // First tries to put the saved door back exactly; this only fails when a non-entrance
            // room no longer has a matching door option.
            if (saved is JArray && RestoreDoor(plan, roomIndex, saved, indices))
                continue;
            // A room saved without a door stays doorless if its furniture was reused or it
            // currently has no entrance.
            if (saved is not JArray && (restored.Contains(roomIndex) || plan.Rooms[roomIndex].Entrance == null))
            {
                plan.Rooms[roomIndex].Entrance = null;
                continue;
            }
            // Otherwise the door is placed again around the current furniture, passing the saved
            // door and the connected room's plan index, or -1 when none was stored.
            int connectedIndex = saved is JArray values ? (int)values[5] : -1;
            if (!doorPlacement.TryPlace(
                roomIndex, savedDoors[roomIndex], connectedIndex >= 0 ? indices[connectedIndex] : -1))
                throw new ArgumentException("No door position fits around the current furniture.");
        }
        // Called after every room has its door, so option filtering sees the final doors.
        doorPlacement.KeepCompatibleOptions();
        return restored;
    }

    /// <summary>
    /// Returns null for a room saved without a door.
    /// </summary>
    internal static DoorPoint ReadDoor(JToken saved)
    {
        if (saved is not JArray values) return null;
        return new DoorPoint(
            InputGeometry.Point(new JArray { values[0], values[1] }).ToPFPoint(),
            (bool)values[2], (bool)values[3], (FurnitureType)(int)values[4]);
    }

    /// <summary>
    /// The requested variant wraps around the option count: with 3 options, a request of 5 selects
    /// option 2. An empty option list selects 0.
    /// </summary>
    internal static void RestoreFurniture(Plan plan, int index, JObject saved, int requested)
    {
        Room room = plan.Rooms[index];
        room.FurnitureDesigner.FurnitureOptions = ReadOptions((JArray)saved["options"]);
        room.FurnitureDesigner.PreferredFurnitureOption = room.FurnitureDesigner.FurnitureOptions.Count == 0
            ? 0
            : requested % room.FurnitureDesigner.FurnitureOptions.Count;
        // Living data is replaced only when the room is a living room and the saved entry carries
        // it.
        if (room is LivingRoom living && saved["living"] is JArray savedLiving)
        {
            living.LivingRepresentation.BoundaryWithNonRoomWalls = InputGeometry.Polygon(savedLiving[0]);
            living.LivingRepresentation.BoundaryWithoutHallwayWithNonRoomWalls = InputGeometry.Polygon(savedLiving[1]);
            living.LivingRepresentation.VirtualEntrances = ((JArray)savedLiving[2]).Select(Line).ToList();
        }
    }

    /// <summary>
    /// Returns false when the saved door cannot be matched, leaving the entrance unchanged so the
    /// caller can re-place it.
    /// </summary>
    private static bool RestoreDoor(Plan plan, int index, JToken saved, int[] indices)
    {
        Room room = plan.Rooms[index];
        if (saved is not JArray values)
        {
            room.Entrance = null;
            return true;
        }
        var point = InputGeometry.Point(new JArray { values[0], values[1] });
        int connectionIndex = (int)values[5];
        // Outside the plan's entrance room, a door option must lie within 1 unit of the saved
        // point and connect to the same room, mapped from position to plan index; a stored -1
        // never matches.
        if (index != plan.EntranceRoomIndex &&
            !room.DoorDesigner.DoorOptions.Any(option =>
                option.Line.Distance(point) <= 1 && connectionIndex >= 0 &&
                option.IndexConnectingRoom == indices[connectionIndex])) return false;
        room.Entrance = new DoorPoint(
            point.ToPFPoint(),
            (bool)values[2], (bool)values[3], (FurnitureType)(int)values[4]);
        // Recomputes the chosen door option for the newly set entrance.
        room.UpdateBestDoorOptionIndex();
        return true;
    }

    private static List<FurnitureSet> ReadOptions(JArray options)
    {
        // More than 128 option sets, or a missing list, is rejected before any parsing.
        if (options == null || options.Count > 128)
            throw new ArgumentException("Invalid saved furnishing options.");
        return options.Select(value =>
        {
            var values = (JArray)value;
            var points = ((JArray)values[0]).Select(item =>
            {
                var point = (JArray)item;
                return new FurniturePoint(
                    InputGeometry.Point(new JArray { point[1], point[2] }).ToPFPoint(),
                    (FurnitureType)(int)point[0], (bool)point[4], (double)point[3], (bool)point[5])
                { RotationAddition = (double)point[6] };
            }).ToList();
            var polys = ((JArray)values[1]).Select(poly => new FurnitureLine(
                new PFPolyline(ReadPoints(poly[1])), (FurnitureType)(int)poly[0])).ToList();
            var corners = ((JArray)values[2]).Select(corner => new FurnitureCorner(
                Line(corner[1]), (FurnitureType)(int)corner[0], (bool)corner[2])).ToList();
            return new FurnitureSet(points, polys, corners);
        }).ToList();
    }

    /// <summary>
    /// A saved line must have exactly two points.
    /// </summary>
    private static PFLine Line(JToken line)
    {
        IntPoint[] points = ReadPoints(line);
        if (points.Length != 2) throw new ArgumentException("Invalid saved furnishing line.");
        return new PFLine(points[0], points[1]);
    }
    private static IntPoint[] ReadPoints(JToken points) => ((JArray)points).Select(InputGeometry.Point).ToArray();

    /// <summary>
    /// Coordinates are written in metres; InputGeometry.Point reads them back when restoring.
    /// </summary>
    private static JArray Points(IEnumerable<IntPoint> points) => new JArray(points.Select(Point));
    private static JArray Point(IntPoint point) => new JArray
    { GeometryUnits.ToMetres(point.X), GeometryUnits.ToMetres(point.Y) };
}
