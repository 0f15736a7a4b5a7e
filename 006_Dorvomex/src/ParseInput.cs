/*
 * Turns a floor boundary, internal wall polylines, facade polylines and an entrance point into a
 * Plan, either from a library floorplan or from the walls alone. Both routes build a SemanticInput
 * to split the walls into room and non-room walls, then give each room a type: by bounding-box
 * match against ground truth or library rooms, or by the room classifier. MakeUnfurnishedPlan and
 * MakePlanGeometry set Meta.ParsedInputToRoomsCorrectly to false and return early when rooms don't
 * line up. MakePlanFromLibraryPlan and CompletePlan check that flag before adding doors and
 * furniture. The library route copies doors and furniture out of the library plan, while the other
 * route leaves them to CompletePlan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using Dorvomex.DoorPlacing;
using Dorvomex.DoorPlacing.PlacePoint;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.FurniturePlacing;
using Dorvomex.Library;
using Dorvomex.Settings;
using static Geometry.Geo;
using static Geometry.PointExtensions;

namespace Dorvomex
{
    public class ParseInput
    {
        private readonly List<PFPolyline> internalWalls;
        private readonly PFPolyline[] facades;
        private readonly PFPolygon boundary;
        private readonly IntPoint entrance;

        /// <summary>
        /// Stores DeepCopy results rather than the caller's objects. SemanticInput simplifies the
        /// boundary it receives in place, and here it receives the stored field.
        /// </summary>
        public ParseInput(PFPolygon boundary,
                          IEnumerable<PFPolyline> internalWalls,
                          IEnumerable<PFPolyline> facades,
                          IntPoint entrance)
        {
            this.boundary = boundary.DeepCopy();
            this.internalWalls = internalWalls.Select(i => i.DeepCopy()).ToList();
            this.facades = facades.Select(i => i.DeepCopy()).ToArray();
            this.entrance = entrance;
        }

        public Plan MakeUnfurnishedPlan(LibraryFloorplan libraryPlan)
        {
            // The room count is compared twice, after the Plan is built from the library room
            // boundaries and again after MakeKnownRooms assigns types. If either count differs
            // from the library's, the plan is returned flagged as not parsed.
            var plan = BasePlanFromLibraryPlan(libraryPlan);
            if (plan.Rooms.Length != libraryPlan.Rooms.Length)
            {
                plan.Meta.ParsedInputToRoomsCorrectly = false;
                return plan;
            }

            RoomsFromLibraryPlan(libraryPlan, plan);
            if (plan.Rooms.Length != libraryPlan.Rooms.Length)
            {
                plan.Meta.ParsedInputToRoomsCorrectly = false;
                return plan;
            }

            return plan;
        }

        public Plan MakePlanFromLibraryPlan(LibraryFloorplan libraryPlan,
                                            bool alwaysAddLibraryFurnitureOption,
                                            bool computeAdditionalFurnitureOptions)
        {
            // The order matters here. Door options must exist before DoorsFromLibraryPlan reads
            // room.DoorDesigner.DoorOptions to pick a preferred index. Furniture is copied only
            // after doors and living representations are in place.
            var plan = MakeUnfurnishedPlan(libraryPlan);
            if (!plan.Meta.ParsedInputToRoomsCorrectly)
                return plan;

            DoorPlacer.ComputeDoorOptions(plan);
            DoorsFromLibraryPlan(libraryPlan, plan);
            plan.MakeLivingRepresentations(libraryPlan);
            FurnitureFromLibraryPlan(libraryPlan, plan, alwaysAddLibraryFurnitureOption);

            if (computeAdditionalFurnitureOptions)
            {
                // The raster is built from the finished rooms and stored on the plan before
                // FurniturePlacer.ComputeAdditionalOptions runs.
                var raster = new PlanRaster();
                raster.CreatePlanRasters(plan);
                plan.Raster = raster;
                FurniturePlacer.ComputeAdditionalOptions(plan);
            }

            // LibIndex is left untouched when the library plan has no Meta.
            if (libraryPlan.Meta != null)
                plan.Meta.LibIndex = libraryPlan.Meta.Id;
            return plan;
        }

        private void RoomsFromLibraryPlan(LibraryFloorplan libraryPlan, Plan plan)
        {
            // Types come from matching each plan room's bounding box against the library room
            // boundaries, in the library's own room order.
            var roomTypes =
                GetRoomTypesFromGroundTruth(plan,
                                            libraryPlan.Rooms.Select(r => r.RoomFunction).ToList(),
                                            libraryPlan.Rooms.Select(r => r.Boundary).ToList());
            plan.MakeKnownRooms(roomTypes, libraryPlan.VirtualEntrances, true);
        }

        private Plan BasePlanFromLibraryPlan(LibraryFloorplan libraryPlan)
        {
            // The SemanticInput is used here only for its wall lists. The rooms are the library
            // boundaries themselves, not SemanticInput.Rooms.
            var semanticStructure = new SemanticInput(boundary, internalWalls);
            var rooms = libraryPlan.Rooms.Select(r => r.Boundary).ToList();
            var plan = new Plan(boundary,
                                new FurniturePoint(entrance.ToPFPoint(), FurnitureType.DoorEntrance,
                                                   libraryPlan.Entrance.Mirrored),
                                facades,
                                semanticStructure.NonRoomWalls.ToList(),
                                semanticStructure.RoomWalls,
                                libraryPlan.VirtualEntrances.SelectMany(w => w.ExplodeToLines()).ToList(),
                                rooms,
                                fromLibrary: true);
            return plan;
        }

        /// <summary>
        /// Builds the geometry and typed rooms, then runs door and furniture placement and
        /// optionally the drawing. CompletePlan returns at once if the geometry step flagged a
        /// failure.
        /// </summary>
        public Plan MakePlan(bool predictRooms,
                             List<string> groundTruthRoomTypes,
                             List<PFPolygon> groundTruthBoundaryRooms,
                             bool makeDrawing = true)
        {
            var plan = MakePlanGeometry(predictRooms, groundTruthRoomTypes, groundTruthBoundaryRooms);
            CompletePlan(plan, makeDrawing);
            return plan;
        }

        public Plan MakePlanGeometry(bool predictRooms, List<string> groundTruthRoomTypes, List<PFPolygon> groundTruthBoundaryRooms)
        {
            var semanticStructure = new SemanticInput(boundary, internalWalls);
            var plan = new Plan(boundary,
                                new FurniturePoint(entrance.ToPFPoint(), FurnitureType.DoorEntrance),
                                facades, semanticStructure.NonRoomWalls.ToList(),
                                semanticStructure.RoomWalls,
                                new List<PFLine>(),
                                semanticStructure.Rooms,
                                false);

            // A failed polygonisation or a plan with no rooms stops here, before any
            // classification.
            if (!semanticStructure.CleanPolygons || plan.Rooms.Length == 0)
            {
                plan.Meta.ParsedInputToRoomsCorrectly = false;
                return plan;
            }

            string[] roomTypes;
            if (predictRooms)
            {
                // With prediction on, types come from a RoomClassifier that works on a raster
                // built from this plan, and the ground-truth lists are not read.
                var raster = new PlanRaster();
                raster.CreatePlanRasters(plan);
                var classificator = new Furnishing.ClassificationRooms.RoomClassifier(plan, raster);
                roomTypes = classificator.Classify();
            }
            else
            {
                // Ground-truth types are matched per room, so a count mismatch means the walls
                // produced a different room set. The plan is returned flagged rather than partly
                // typed.
                if (plan.Rooms.Length != groundTruthRoomTypes.Count)
                {
                    plan.Meta.ParsedInputToRoomsCorrectly = false;
                    return plan;
                }

                roomTypes = GetRoomTypesFromGroundTruth(plan, groundTruthRoomTypes, groundTruthBoundaryRooms);
            }

            // No virtual entrances exist on this route, so an empty array is passed.
            plan.MakeKnownRooms(roomTypes, new PFPolyline[] { }, false);
            return plan;
        }

        /// <summary>
        /// Returns at once for a null plan or one whose rooms failed to parse.
        /// DoorsAndFurnitureComputed makes door and furniture placement run once per plan, while
        /// the drawing is rebuilt on every call with makeDrawing true.
        /// </summary>
        public static void CompletePlan(Plan plan, bool makeDrawing = true)
        {
            if (plan == null || !plan.Meta.ParsedInputToRoomsCorrectly)
                return;

            if (!plan.DoorsAndFurnitureComputed)
            {
                DoorPlacer.Compute(plan);
                FurniturePlacer.Compute(plan);
                plan.DoorsAndFurnitureComputed = true;
            }

            if (makeDrawing)
                plan.MakeDrawing();
        }

        /// <summary>
        /// Copies the first furniture set of each matching library room into the plan room as a
        /// FurnitureSet option. A room is matched to its library room by Boundary.Same, and First
        /// throws InvalidOperationException when no library room matches or the library room has no
        /// furniture set.
        /// </summary>
        private void FurnitureFromLibraryPlan(LibraryFloorplan libraryPlan,
                                              Plan plan,
                                              bool alwaysAddOption)
        {
            bool first = true;
            for (var i = 0; i < plan.Rooms.Length; i++)
            {
                var room = plan.Rooms[i];
                var libRoom = libraryPlan.Rooms.First(r => r.Boundary.Same(room.Boundary));
                // The last FurniturePoint argument is true when the point lies within 0.00001 of
                // the room boundary or of its nearest non-room wall. For example, a point exactly
                // on the boundary gives distance 0, which is below 0.00001, so the argument is
                // true. A room with no non-room walls uses 1000 in the Min, so only the boundary
                // distance decides.
                var points = libRoom.Furniture.First().Points.Select(f => new FurniturePoint(f.Point.DeepCopy(),
                                                                                             f.FurnitureType,
                                                                                             f.Mirrored,
                                                                                             f.Rotation,
                                                                                             Math.Min(room.Boundary.Distance(f.Point.ToIntPoint()),
                                                                                                      room.NonRoomWall.Any()
                                                                                                      ? room.NonRoomWall.Min(nr => nr.Distance(f.Point.ToIntPoint()))
                                                                                                      : 1000) < 0.00001))
                                   .ToList();
                // Identifiers are copied by index, which relies on points keeping the same order
                // as the library Points list, as Select does.
                for (int j = 0; j < libRoom.Furniture.First().Points.Count; j++)
                {
                    var point = libRoom.Furniture.First().Points[j];
                    if (point.Identifier != null)
                        points[j].Identifier = point.Identifier;
                }

                var corners = libRoom.Furniture.First().Corners.Select(c => c.DeepCopy()).ToList();
                var lines = libRoom.Furniture.First().Polys.Select(f => new FurnitureLine(f.Polyline.DeepCopy(),
                                                                                          f.FurnitureType)).ToList();
                // Each copied polyline is reversed in place after copying.
                lines.ForEach(l => l.Polyline.Reverse());

                var furniture = new FurnitureSet(points, lines, corners);
                if (first | alwaysAddOption)
                    room.FurnitureDesigner.FurnitureOptions.Add(furniture);
            }
        }

        /// <summary>
        /// Sets the entrance room's door from the plan entrance. Each other room gets the single
        /// library door lying within distance 1 of its boundary. A room that sees two or more
        /// unconnected doors is skipped on that pass. Connected doors leave the candidate set, so
        /// such a room may resolve on a later pass.
        /// </summary>
        public void DoorsFromLibraryPlan(LibraryFloorplan libraryPlan, Plan plan)
        {
            // The entrance room's door is built from plan.Entrance. That room is skipped in the
            // loop below, so library doors never overwrite it.
            plan.Rooms[plan.EntranceRoomIndex].Entrance =
                new DoorPoint(plan.Entrance.Point.ToIntPoint(),
                              plan.Rooms[plan.EntranceRoomIndex].Boundary,
                              true,
                              FurnitureType.DoorEntrance);
            if (!CustomSettingsPresenter.CustomSettings.OverrideDoorDirectionsFit)
            {
                plan.Rooms[plan.EntranceRoomIndex].Entrance.Mirrored = libraryPlan.Entrance.Mirrored;
            }

            // run 20 iterations in case some libraryPlan.doors are not connected from first time (high number of doors)
            var alreadyConnectedDoors = new HashSet<int>();
            // For example, room A touches doors 0 and 1 and room B touches only door 0. If A comes
            // first, pass one skips A, and B takes door 0. On pass two, A sees only door 1 and
            // takes it. The loop ends once every door is connected or after 20 passes, and doors
            // still unmatched by then are dropped.
            for (var i = 0; alreadyConnectedDoors.Count != libraryPlan.Doors.Length && i < 20; i++)
                for (var j = 0; j < plan.Rooms.Length; j++)
                {
                    if (j == plan.EntranceRoomIndex) continue;
                    var room = plan.Rooms[j];
                    var libraryPlanContainedDoors = new List<int>();
                    for (var k = 0; k < libraryPlan.Doors.Length; k++)
                    {
                        if (alreadyConnectedDoors.Contains(k)) continue;
                        if (room.Boundary.Distance(libraryPlan.Doors[k].Point.ToIntPoint()) <= 1)
                        {
                            libraryPlanContainedDoors.Add(k);
                        }
                    }

                    if (libraryPlanContainedDoors.Count == 1)
                    {
                        var index = libraryPlanContainedDoors.First();
                        if (!CustomSettingsPresenter.CustomSettings.OverrideDoorDirectionsFit)
                        {
                            // The door's facing is tested by moving its point along the vector for
                            // its rotation. The door counts as inward when the moved point falls
                            // inside the room boundary.
                            var vectorFromRotation = RotationToVector(libraryPlan.Doors[index].Rotation);
                            var translatedPoint = Geo.TranslatePoint(libraryPlan.Doors[index].Point.ToIntPoint(), vectorFromRotation);

                            room.Entrance = new DoorPoint(libraryPlan.Doors[index].Point,
                                                          room.Boundary,
                                                          room.Boundary.Contains(translatedPoint),
                                                          libraryPlan.Doors[index].FurnitureType
                                                         );
                            room.Entrance.Mirrored = libraryPlan.Doors[index].Mirrored;
                        }
                        else
                        {
                            // With the override on, facing comes from the room-function setting,
                            // and the library mirroring is not copied.
                            room.Entrance = new DoorPoint(
                                 libraryPlan.Doors[index].Point,
                                                          room.Boundary,
                                                          CustomSettingsPresenter.CustomSettings.InwardFacingDoor(room.RoomFunction),
                                                          libraryPlan.Doors[index].FurnitureType
                                                         );
                        }
                        room.Entrance.DoorType = libraryPlan.Doors[index].FurnitureType;
                        // The preferred door option is the one whose line lies closest to the door
                        // point just set.
                        room.DoorDesigner.PreferredDoorOptionIndex = ClosestLineIndex(room.Entrance.Point.ToIntPoint(), room.DoorDesigner.DoorOptions.Select(o => o.Line).ToList());
                        alreadyConnectedDoors.Add(index);
                    }
                }
        }

        /// <summary>
        /// Gives each plan room the type of the ground-truth room whose bounding box is the same as
        /// its own. If several ground-truth boxes match, the last one in the list wins. A room with
        /// no match keeps a null entry.
        /// </summary>
        private string[] GetRoomTypesFromGroundTruth(Plan plan,
                                                     IReadOnlyList<string> groundTruthRoomTypes,
                                                     IReadOnlyList<PFPolygon> groundTruthBoundaryRooms)
        {
            var roomTypes = new string[groundTruthBoundaryRooms.Count];
            for (var i = 0; i < plan.Rooms.Length; i++)
            {
                var roomBoundary = plan.Rooms[i].Boundary;
                for (var j = 0; j < groundTruthRoomTypes.Count; j++)
                {
                    var boundingBox = new PFBoundingBox(roomBoundary);
                    var groundTruthBB = new PFBoundingBox(groundTruthBoundaryRooms[j]);
                    if (boundingBox.Same(groundTruthBB))
                        roomTypes[i] = groundTruthRoomTypes[j];
                }
            }

            return roomTypes;
        }
    }
}
