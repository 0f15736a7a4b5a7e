/*
 * Holds a floor plan made of an outer boundary, facades, wall lists and an array of rooms,
 * together with the operations that fill in and query those rooms. The geometry constructor
 * derives back walls from the boundary and facades, builds one generic room per boundary polygon,
 * and picks the entrance room. Later calls assign room functions, place doors and compute
 * furniture options for each function. Rotate and Translate walk every geometry object reachable
 * from the plan and share one reference-identity visited set, so an object reachable from several
 * places moves once; when an AssetPlan is set, both hand the work to it instead. PlanMeta carries
 * per-plan flags and values.
 */
using ClipperLib;
using Dorvomex.DoorPlacing;
using Utils;
using Dorvomex.Furnishing.Entities;
using Dorvomex.FurniturePlacing;
using Dorvomex.FurniturePlacing.FurnitureLivingPlacing;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using System;
using Dorvomex.DoorPlacing.PlacePoint;
using Dorvomex.Settings;
using Dorvomex.Library;
using Dorvomex.PlanLibrary;
using Dorvomex.PlanLibrary.Meta;
using Dorvomex.RevitAsset.Asset;
using Dorvomex.Furnishing;
using Dorvomex.DrawingPlan;

namespace Dorvomex.Entities
{
    /// <summary>
    /// Rooms are addressed by position throughout: EntranceRoomIndex, every roomIndex argument and
    /// the roomTypes array all index into Rooms, so rooms are replaced in place and never
    /// reordered.
    /// </summary>
    public class Plan : PlanBase
    {
        /// <summary>
        /// Backing field for Raster; null means the raster has not been built yet.
        /// </summary>
        private PlanRaster raster;
        public PFPolyline[] BackWall { get; set; }
        public Room[] Rooms { get; set; }
        /// <summary>
        /// Index of the first room whose boundary lies within 0.1 of the entrance point, or 0 when
        /// no room is that close.
        /// </summary>
        public int EntranceRoomIndex { get; set; }
        public List<PFLine> NonRoomWall { get; set; }
        public List<PFLine> InteriorWall { get; set; }
        public List<PFLine> VirtualDividers { get; set; }
        public DrawingPlan.Drawing Drawing { get; set; }
        public PlanMeta Meta { get; }
        internal bool DoorsAndFurnitureComputed { get; set; }

        /// <summary>
        /// The raster is built from the plan on first read and then cached. Rotate and Translate do
        /// not clear it, so after moving the plan it reflects the old geometry until the setter
        /// replaces it or sets it to null.
        /// </summary>
        public PlanRaster Raster
        {
            get
            {
                if (raster == null)
                {
                    raster = new PlanRaster(this);
                }

                return raster;
            }
            set => raster = value;
        }
        /// <summary>
        /// When non-null, Rotate and Translate hand the work to this and touch nothing else. The
        /// AssetPlan constructor sets only this property.
        /// </summary>
        public AssetPlan AssetPlan { get; set; }

        /// <summary>
        /// Rotates the whole plan about anchor. The angle is also added to furniture orientations
        /// modulo 2π, so it is in radians. Plan-level geometry goes first, then each room and its
        /// door and furniture options, and the drawing last.
        /// </summary>
        public void Rotate(IntPoint anchor, double angle)
        {
            if (AssetPlan != null)
            {
                AssetPlan.Rotate(anchor.ToPoint2D(), angle);
                return;
            }

            // Reference equality matters here: with value equality, two distinct but equal-valued
            // lines would count as one, and the second would never be rotated.
            var visited = new HashSet<object>(new global::Utils.ReferenceEqualityComparer());

            RotateGeometry(Boundary, anchor, angle, visited);
            RotateGeometryCollection(Facades, anchor, angle, visited);
            RotateFurniturePoint(Entrance, anchor, angle, visited);
            RotateGeometryCollection(BackWall, anchor, angle, visited);
            RotateGeometryCollection(NonRoomWall, anchor, angle, visited);
            RotateGeometryCollection(InteriorWall, anchor, angle, visited);
            RotateGeometryCollection(VirtualDividers, anchor, angle, visited);

            // Rooms must be non-null at this point; null entries inside it are skipped by
            // RotateRoom.
            foreach (var room in Rooms)
            {
                RotateRoom(room, anchor, angle, visited);
            }

            if (Drawing != null && visited.Add(Drawing))
            {
                Drawing.Rotate(anchor, angle);
            }
        }

        /// <summary>
        /// Rotates everything a room reaches: its boundary, its wall lists, its entrance, and every
        /// furniture and door option, not just the preferred ones. All alternatives therefore stay
        /// aligned with the moved room. A null or already visited room returns at once.
        /// </summary>
        private static void RotateRoom(Room room, IntPoint anchor, double angle, ISet<object> visited)
        {
            if (room == null || !visited.Add(room))
            {
                return;
            }

            RotateGeometry(room.Boundary, anchor, angle, visited);
            RotateGeometryCollection(room.Facade, anchor, angle, visited);
            RotateGeometryCollection(room.BackWall, anchor, angle, visited);
            RotateGeometryCollection(room.InternalWall, anchor, angle, visited);
            RotateGeometryCollection(room.NonRoomWall, anchor, angle, visited);
            RotateDoorPoint(room.Entrance, anchor, angle, visited);

            // Rooms without a designer or without options are skipped by the null-conditional
            // check.
            if (room.FurnitureDesigner?.FurnitureOptions != null)
            {
                foreach (var furnitureSet in room.FurnitureDesigner.FurnitureOptions)
                {
                    RotateFurnitureSet(furnitureSet, anchor, angle, visited);
                }
            }

            if (room.DoorDesigner?.DoorOptions != null)
            {
                foreach (var doorLine in room.DoorDesigner.DoorOptions)
                {
                    RotateDoorLine(doorLine, anchor, angle, visited);
                }
            }
        }

        /// <summary>
        /// Points, Polys and Corners are iterated without null checks, so a set must have all three
        /// collections, although their elements may be null.
        /// </summary>
        private static void RotateFurnitureSet(FurnitureSet furnitureSet, IntPoint anchor, double angle, ISet<object> visited)
        {
            if (furnitureSet == null || !visited.Add(furnitureSet))
            {
                return;
            }

            foreach (var furniturePoint in furnitureSet.Points)
            {
                RotateFurniturePoint(furniturePoint, anchor, angle, visited);
            }

            foreach (var furnitureLine in furnitureSet.Polys)
            {
                RotateFurnitureLine(furnitureLine, anchor, angle, visited);
            }

            foreach (var furnitureCorner in furnitureSet.Corners)
            {
                RotateFurnitureCorner(furnitureCorner, anchor, angle, visited);
            }
        }

        /// <summary>
        /// Moves the point and turns its orientation. The visited check on the FurniturePoint comes
        /// first, so the orientation changes only once even when the same Point object was already
        /// moved through another owner.
        /// </summary>
        private static void RotateFurniturePoint(FurniturePoint furniturePoint, IntPoint anchor, double angle, ISet<object> visited)
        {
            if (furniturePoint == null || !visited.Add(furniturePoint))
            {
                return;
            }

            if (furniturePoint.Point != null && visited.Add(furniturePoint.Point))
            {
                furniturePoint.Point.Rotate(anchor, angle);
            }

            // Example: rotation 5.0 plus angle 1.5 gives 6.5, which reduces to about 0.217 after
            // subtracting 2π. C# % keeps the sign of the dividend, so -1.0 plus -0.5 stays at
            // -1.5.
            furniturePoint.Rotation = (furniturePoint.Rotation + angle) % (2.0 * Math.PI);
        }

        private static void RotateFurnitureLine(FurnitureLine furnitureLine, IntPoint anchor, double angle, ISet<object> visited)
        {
            if (furnitureLine == null || !visited.Add(furnitureLine))
            {
                return;
            }

            RotateGeometry(furnitureLine.Polyline, anchor, angle, visited);
        }

        private static void RotateFurnitureCorner(FurnitureCorner furnitureCorner, IntPoint anchor, double angle, ISet<object> visited)
        {
            if (furnitureCorner == null || !visited.Add(furnitureCorner))
            {
                return;
            }

            RotateGeometry(furnitureCorner.Line, anchor, angle, visited);
        }

        /// <summary>
        /// Only the door's position is rotated; the DoorPoint's other values are left as they are.
        /// </summary>
        private static void RotateDoorPoint(DoorPoint doorPoint, IntPoint anchor, double angle, ISet<object> visited)
        {
            if (doorPoint == null || !visited.Add(doorPoint))
            {
                return;
            }

            if (doorPoint.Point != null && visited.Add(doorPoint.Point))
            {
                doorPoint.Point.Rotate(anchor, angle);
            }
        }

        private static void RotateDoorLine(DoorLine doorLine, IntPoint anchor, double angle, ISet<object> visited)
        {
            if (doorLine == null || !visited.Add(doorLine))
            {
                return;
            }

            RotateGeometry(doorLine.Line, anchor, angle, visited);
        }

        /// <summary>
        /// A null collection is ignored; null elements are ignored by RotateGeometry.
        /// </summary>
        private static void RotateGeometryCollection<T>(IEnumerable<T> geometries, IntPoint anchor, double angle, ISet<object> visited)
            where T : PFMultiPoint
        {
            if (geometries == null)
            {
                return;
            }

            foreach (var geometry in geometries)
            {
                RotateGeometry(geometry, anchor, angle, visited);
            }
        }

        /// <summary>
        /// Every rotation path for a multi-point geometry ends here. The visited set stops a
        /// geometry shared by several owners from being turned twice.
        /// </summary>
        private static void RotateGeometry(PFMultiPoint geometry, IntPoint anchor, double angle, ISet<object> visited)
        {
            if (geometry != null && visited.Add(geometry))
            {
                geometry.Rotate(anchor, angle);
            }
        }

        /// <summary>
        /// Mirrors Rotate with the same traversal order, AssetPlan short-circuit and visited rule.
        /// A translation has no orientation to update, so furniture rotation is left alone.
        /// </summary>
        public void Translate(IntPoint vector)
        {
            if (AssetPlan != null)
            {
                AssetPlan.Translate(vector.ToPoint2D());
                return;
            }

            var visited = new HashSet<object>(new global::Utils.ReferenceEqualityComparer());

            TranslateGeometry(Boundary, vector, visited);
            TranslateGeometryCollection(Facades, vector, visited);
            TranslateFurniturePoint(Entrance, vector, visited);
            TranslateGeometryCollection(BackWall, vector, visited);
            TranslateGeometryCollection(NonRoomWall, vector, visited);
            TranslateGeometryCollection(InteriorWall, vector, visited);
            TranslateGeometryCollection(VirtualDividers, vector, visited);

            // As in Rotate, Rooms must not be null here.
            foreach (var room in Rooms)
            {
                TranslateRoom(room, vector, visited);
            }

            if (Drawing != null && visited.Add(Drawing))
            {
                Drawing.Translate(vector);
            }
        }

        private static void TranslateRoom(Room room, IntPoint vector, ISet<object> visited)
        {
            if (room == null || !visited.Add(room))
            {
                return;
            }

            TranslateGeometry(room.Boundary, vector, visited);
            TranslateGeometryCollection(room.Facade, vector, visited);
            TranslateGeometryCollection(room.BackWall, vector, visited);
            TranslateGeometryCollection(room.InternalWall, vector, visited);
            TranslateGeometryCollection(room.NonRoomWall, vector, visited);
            TranslateDoorPoint(room.Entrance, vector, visited);

            if (room.FurnitureDesigner?.FurnitureOptions != null)
            {
                foreach (var furnitureSet in room.FurnitureDesigner.FurnitureOptions)
                {
                    TranslateFurnitureSet(furnitureSet, vector, visited);
                }
            }

            if (room.DoorDesigner?.DoorOptions != null)
            {
                foreach (var doorLine in room.DoorDesigner.DoorOptions)
                {
                    TranslateDoorLine(doorLine, vector, visited);
                }
            }
        }

        /// <summary>
        /// The line and corner checks are written inline here, whereas Rotate uses separate
        /// helpers; the visited behaviour is the same.
        /// </summary>
        private static void TranslateFurnitureSet(FurnitureSet furnitureSet, IntPoint vector, ISet<object> visited)
        {
            if (furnitureSet == null || !visited.Add(furnitureSet))
            {
                return;
            }

            foreach (var furniturePoint in furnitureSet.Points)
            {
                TranslateFurniturePoint(furniturePoint, vector, visited);
            }

            foreach (var furnitureLine in furnitureSet.Polys)
            {
                if (furnitureLine != null && visited.Add(furnitureLine))
                {
                    TranslateGeometry(furnitureLine.Polyline, vector, visited);
                }
            }

            foreach (var furnitureCorner in furnitureSet.Corners)
            {
                if (furnitureCorner != null && visited.Add(furnitureCorner))
                {
                    TranslateGeometry(furnitureCorner.Line, vector, visited);
                }
            }
        }

        /// <summary>
        /// Only the position moves; the Rotation value is unchanged because a shift does not alter
        /// orientation.
        /// </summary>
        private static void TranslateFurniturePoint(FurniturePoint furniturePoint, IntPoint vector, ISet<object> visited)
        {
            if (furniturePoint != null && visited.Add(furniturePoint))
            {
                TranslatePoint(furniturePoint.Point, vector, visited);
            }
        }

        private static void TranslateDoorPoint(DoorPoint doorPoint, IntPoint vector, ISet<object> visited)
        {
            if (doorPoint != null && visited.Add(doorPoint))
            {
                TranslatePoint(doorPoint.Point, vector, visited);
            }
        }

        /// <summary>
        /// Points get their own visited check, so a point shared by a furniture point and a door
        /// point moves once.
        /// </summary>
        private static void TranslatePoint(PFPoint point, IntPoint vector, ISet<object> visited)
        {
            if (point != null && visited.Add(point))
            {
                point.Translate(vector);
            }
        }

        private static void TranslateDoorLine(DoorLine doorLine, IntPoint vector, ISet<object> visited)
        {
            if (doorLine != null && visited.Add(doorLine))
            {
                TranslateGeometry(doorLine.Line, vector, visited);
            }
        }

        private static void TranslateGeometryCollection<T>(IEnumerable<T> geometries, IntPoint vector, ISet<object> visited)
            where T : PFMultiPoint
        {
            if (geometries == null)
            {
                return;
            }

            foreach (var geometry in geometries)
            {
                TranslateGeometry(geometry, vector, visited);
            }
        }

        private static void TranslateGeometry(PFMultiPoint geometry, IntPoint vector, ISet<object> visited)
        {
            if (geometry != null && visited.Add(geometry))
            {
                geometry.Translate(vector);
            }
        }

        /// <summary>
        /// The order of steps matters. BackWall needs Boundary and Facades. MakeUnknownRooms passes
        /// Facades, BackWall and NonRoomWall to every Room, so those must already be set.
        /// FindEntranceRoom reads Entrance.
        /// </summary>
        public Plan(PFPolygon boundary, FurniturePoint entrance, PFPolyline[] facades, List<PFLine> nonRoomWall,
            List<PFLine> interiorWall, List<PFLine> virtualDividers, List<PFPolygon> roomBoundaries, bool fromLibrary)
        {
            Boundary = boundary;
            Facades = facades;
            // Back walls are the result of AxisAlignedDifferenceLineLevel between the boundary and
            // the facade polylines.
            BackWall = boundary.AxisAlignedDifferenceLineLevel(Facades).ToArray();
            Entrance = entrance;
            NonRoomWall = nonRoomWall;
            InteriorWall = interiorWall;
            VirtualDividers = virtualDividers;
            MakeUnknownRooms(roomBoundaries);
            EntranceRoomIndex = FindEntranceRoom(roomBoundaries);
            Meta = new PlanMeta(fromLibrary);
        }
        /// <summary>
        /// Only AssetPlan is set. Rooms, Boundary and the other lists stay null, and because Meta
        /// has no setter it stays null too. Of the methods here, only Rotate and Translate guard
        /// for this case.
        /// </summary>
        public Plan(AssetPlan assetPlan)
        {
            AssetPlan = assetPlan;
        }
        /// <summary>
        /// Builds a Drawing from the plan's current state, replacing any earlier one.
        /// </summary>
        public void MakeDrawing()
        {
            Drawing = new DrawingPlan.Drawing(this);
        }
        /// <summary>
        /// Returns the first matching index, so an entrance lying on a wall shared by rooms 1 and 2
        /// picks 1. It falls back to 0 when nothing is within 0.1, including when the list is
        /// empty.
        /// </summary>
        private int FindEntranceRoom(List<PFPolygon> roomBoundaries)
        {
            for (int i = 0; i < roomBoundaries.Count; i++)
            {
                if (roomBoundaries[i].Distance(Entrance.Point.ToIntPoint()) < 0.1)
                    return i;
            }

            return 0;
        }

        /// <summary>
        /// Builds one generic Room per boundary in list order, so Rooms[i] corresponds to
        /// roomBoundaries[i].
        /// </summary>
        private void MakeUnknownRooms(List<PFPolygon> roomBoundaries)
        {
            Rooms = new Room[roomBoundaries.Count];
            for (int i = 0; i < roomBoundaries.Count; i++)
            {
                PFPolygon roomBoundary = roomBoundaries[i];
                Rooms[i] = new Room(roomBoundary, Facades, BackWall, NonRoomWall);
            }
        }

        /// <summary>
        /// Swaps in a room of the new function, then places doors for it. If door placement fails,
        /// the previous room object is put back and false is returned without furnishing. On
        /// success, best door options are refreshed and the room is furnished.
        /// </summary>
        public bool ReplaceRoomFunction(int roomIndex, string newFunction)
        {
            // Kept so the swap can be undone when DoorPlacer.Compute reports failure.
            Room originalRoom = Rooms[roomIndex];

            if (newFunction == "Living")
            {
                LivingRoom livingRoom = new LivingRoom(Rooms[roomIndex]);
                Rooms[roomIndex] = livingRoom;
            }
            else
            {
                Rooms[roomIndex] = new Room(Rooms[roomIndex])
                {
                    RoomFunction = newFunction,
                };
            }

            // Compute sees the plan with the replacement room already in place.
            if (!DoorPlacer.Compute(this, roomIndex))
            {
                Rooms[roomIndex] = originalRoom;
                return false;
            }

            // Compute is given the whole plan, so every room refreshes its best door option, not
            // only the replaced one.
            for (int i = 0; i < Rooms.Length; i++)
            {
                Rooms[i].UpdateBestDoorOptionIndex();
            }

            // Living rooms call PlaceFurnitureLiving directly. Other functions go through
            // FurnishRoom, where Storage and unknown functions leave the options as the copied
            // Room has them.
            if (newFunction == "Living")
                Rooms[roomIndex].FurnitureDesigner.FurnitureOptions = PlaceFurnitureLiving.Compute(this, roomIndex);
            else
                FurnishRoom(roomIndex, newFunction);
            return true;
        }

        /// <summary>
        /// Picks the polygon a door is guided by. The entrance room and rooms whose function the
        /// settings mark as inward-facing use their own boundary; any other room uses the boundary
        /// of the room it connects to.
        /// </summary>
        public PFPolygon GetBoundaryForDoorGuiding(int roomIndexToReplaceDoors, int indexConnectingRoom)
        {
            var currentRoom = Rooms[roomIndexToReplaceDoors];
            if (roomIndexToReplaceDoors == EntranceRoomIndex) return currentRoom.Boundary;
            if (CustomSettingsPresenter.CustomSettings.InwardFacingDoor(currentRoom.RoomFunction)) return currentRoom.Boundary;
            return Rooms[indexConnectingRoom].Boundary;
        }

        /// <summary>
        /// roomTypes must have an entry for every room, indexed like Rooms. A "Living" room becomes
        /// a LivingRoom whose representation uses the library's virtual entrances when fromLibrary
        /// is set; other rooms are copied with the new function.
        /// </summary>
        internal void MakeKnownRooms(string[] roomTypes, PFPolyline[] libraryPlanVirtualEntrances, bool fromLibrary)
        {
            for (int i = 0; i < Rooms.Length; i++)
            {
                var roomFunction = roomTypes[i];
                if (roomFunction == "Living")
                {

                    LivingRoom livingRoom = new LivingRoom(Rooms[i]);
                    if (fromLibrary)
                    {
                        // The representation is built before Rooms[i] is replaced, so while it
                        // runs the plan still holds the previous room at index i.
                        livingRoom.LivingRepresentation = new LivingRepresentation(this, i, libraryPlanVirtualEntrances);
                    }
                    else
                    {
                        livingRoom.LivingRepresentation = new LivingRepresentation(this, i);
                    }

                    Rooms[i] = livingRoom;
                }
                else
                {
                    Rooms[i] = new Room(Rooms[i])
                    {
                        RoomFunction = roomFunction
                    };
                }
            }
        }

        /// <summary>
        /// Rebuilds the representation of each Living room from the library's virtual entrances.
        /// The cast relies on Living rooms having been created as LivingRoom, which MakeKnownRooms
        /// and ReplaceRoomFunction do.
        /// </summary>
        internal void MakeLivingRepresentations(LibraryFloorplan libraryPlan)
        {
            for (int i = 0; i < Rooms.Length; i++)
            {
                if (Rooms[i].RoomFunction == "Living")
                {
                    (Rooms[i] as LivingRoom).LivingRepresentation = new LivingRepresentation(this, i, libraryPlan.VirtualEntrances);
                }
            }
        }

        /// <summary>
        /// Skips the entrance room and rooms without an entrance. A door is rebuilt when furnish is
        /// true or when its Inwards flag disagrees with the current settings. The rebuilt door
        /// keeps its point and door type, while its guiding boundary is recomputed from the
        /// preferred door option's connecting room.
        /// </summary>
        public void UpdateDoorDirections(bool furnish)
        {
            for (int i = 0; i < Rooms.Length; i++)
            {
                if (i == EntranceRoomIndex) continue;
                if (Rooms[i].Entrance == null) continue;
                if (furnish || Rooms[i].Entrance.Inwards != CustomSettingsPresenter.CustomSettings.InwardFacingDoor(Rooms[i].RoomFunction))
                {
                    Rooms[i].Entrance = new DoorPoint(Rooms[i].Entrance.Point,
                        GetBoundaryForDoorGuiding(i, Rooms[i].DoorDesigner.PreferredDoorOption().IndexConnectingRoom),
                        CustomSettingsPresenter.CustomSettings.InwardFacingDoor(Rooms[i].RoomFunction),
                        Rooms[i].Entrance.DoorType);
                }
            }
        }

        /// <summary>
        /// For each Bed room, resets the preferred option to 0 and recomputes all options, so the
        /// preference points at the first new option.
        /// </summary>
        public void UpdateBedroomFurnishing(bool furnish)
        {
            for (int i = Rooms.Length - 1; i >= 0; i--)
            {

                if (Rooms[i].RoomFunction == "Bed")
                {
                    Rooms[i].FurnitureDesigner.PreferredFurnitureOption = 0;
                    Rooms[i].FurnitureDesigner.FurnitureOptions = PlaceFurnitureBed.Compute(this, i);
                }
            }
        }

        /// <summary>
        /// Same as the bedroom update, for Bath rooms.
        /// </summary>
        public void UpdateBathrooms(bool furnish)
        {
            for (int i = 0; i < Rooms.Length; i++)
            {
                if (Rooms[i].RoomFunction == "Bath")
                {
                    Rooms[i].FurnitureDesigner.PreferredFurnitureOption = 0;
                    Rooms[i].FurnitureDesigner.FurnitureOptions = PlaceFurnitureBath.Compute(this, i);
                }
            }
        }

        /// <summary>
        /// The preference is reset after refurnishing, so an old index cannot point past a shorter
        /// new list. It is reset even for Storage and unknown functions, whose options FurnishRoom
        /// leaves untouched.
        /// </summary>
        public void ReFurnishRoom(int roomIndex)
        {
            var function = Rooms[roomIndex].RoomFunction;
            FurnishRoom(roomIndex, function);
            Rooms[roomIndex].FurnitureDesigner.PreferredFurnitureOption = 0;

        }

        /// <summary>
        /// Chooses the placer by function. WC placement takes only the room. Circulation gets an
        /// empty option list. Storage and any unrecognised function return without changing the
        /// existing options.
        /// </summary>
        private void FurnishRoom(int roomIndex, string function)
        {
            switch (function)
            {
                case "Living":
                    Rooms[roomIndex].FurnitureDesigner.FurnitureOptions = PlaceFurnitureLiving.Compute(this, roomIndex);
                    break;
                case "Bed":
                    Rooms[roomIndex].FurnitureDesigner.FurnitureOptions = PlaceFurnitureBed.Compute(this, roomIndex);
                    break;
                case "Bath":
                    Rooms[roomIndex].FurnitureDesigner.FurnitureOptions = PlaceFurnitureBath.Compute(this, roomIndex);
                    break;
                case "WC":
                    Rooms[roomIndex].FurnitureDesigner.FurnitureOptions = PlaceFurnitureWC.Compute(Rooms[roomIndex]);
                    break;
                case "Kitchen":
                    Rooms[roomIndex].FurnitureDesigner.FurnitureOptions = PlaceKitchen.ComputeKitchenRoom(this, roomIndex);
                    break;
                case "Circulation":
                    Rooms[roomIndex].FurnitureDesigner.FurnitureOptions = new List<FurnitureSet>();
                    break;
                case "Storage":
                default:
                    return;
            }
        }

        /// <summary>
        /// Converts DoorsOnRoom to integer points and drops nulls, such as a room with no entrance
        /// yet.
        /// </summary>
        internal IEnumerable<IntPoint> DoorPointsOnRoom(int roomIndex)
        {
            var doorPointsOnRoom = DoorsOnRoom(roomIndex);
            foreach (var door in doorPointsOnRoom)
            {
                if (door != null)
                    yield return door.Point.ToIntPoint();
            }
        }

        /// <summary>
        /// Lazily yields the room's own entrance first, which may be null, then the entrances of
        /// other rooms whose preferred door option connects to roomIndex. For example, if room 2's
        /// preferred option connects to room 1, DoorsOnRoom(1) yields Rooms[1].Entrance and then
        /// Rooms[2].Entrance. The entrance room's door is never yielded as a connecting door.
        /// </summary>
        public IEnumerable<DoorPoint> DoorsOnRoom(int roomIndex)
        {
            yield return Rooms[roomIndex].Entrance;
            for (int i = 0; i < Rooms.Length; i++)
            {
                if (i == roomIndex) continue;
                if (i == EntranceRoomIndex) continue;
                // The Count check runs first so PreferredDoorOption is only asked of rooms that
                // have options.
                if (Rooms[i].DoorDesigner.DoorOptions.Count > 0 && Rooms[i].DoorDesigner.PreferredDoorOption().IndexConnectingRoom == roomIndex)
                {
                    yield return Rooms[i].Entrance;
                }
            }
        }

        /// <summary>
        /// Scans from the end and returns whether indexRoom is the highest-index Bed room. With
        /// beds at 1 and 3, only 3 gives true. When there is no Bed room at all, every index gives
        /// true.
        /// </summary>
        public bool LargestBedroom(int indexRoom)
        {
            for (int i = Rooms.Length - 1; i >= 0; i--)
            {
                if (Rooms[i].RoomFunction == "Bed")
                {
                    return i == indexRoom;
                }
            }
            return true;
        }

        public IEnumerable<PFPolygon> GetRoomPolygons()
        {
            foreach (var room in Rooms)
                yield return room.Boundary;
        }
        /// <summary>
        /// Matches the function string exactly.
        /// </summary>
        public IEnumerable<PFPolygon> GetRoomPolygonsByFunction(string function)
        {
            foreach (var room in Rooms)
                if (room.RoomFunction == function)
                    yield return room.Boundary;
        }


        /// <summary>
        /// Yields each non-entrance room's door point paired with the width looked up by its door
        /// type in the settings table. Rooms without an entrance are skipped.
        /// </summary>
        internal IEnumerable<Tuple<IntPoint, int>> GetInteriorDoors()
        {
            for (int i = 0; i < Rooms.Length; i++)
            {
                if (i == EntranceRoomIndex) continue;
                if (Rooms[i].Entrance == null) continue;
                yield return Tuple.Create(Rooms[i].Entrance.Point.ToIntPoint(), Dorvomex.Settings.Furniture.doorWidths[Rooms[i].Entrance.DoorType]);
            }
        }

        /// <summary>
        /// Returns a new list each call, with interior walls first and then non-room walls. Both
        /// lists must be non-null.
        /// </summary>
        public List<PFLine> GetAllInteriorWalls()
        {
            List<PFLine> allInteriorLines = new List<PFLine>();
            allInteriorLines.AddRange(InteriorWall);
            allInteriorLines.AddRange(NonRoomWall);
            return allInteriorLines;
        }

        /// <summary>
        /// Unlike DoorsOnRoom, this test is geometric: any non-entrance room's door whose point
        /// touches this room's boundary is yielded. Because indexRoom is not excluded, the room's
        /// own door is included when it touches its own boundary.
        /// </summary>
        public IEnumerable<DoorPoint> FindEntrancePointsOnRoom(int indexRoom)
        {
            for (int i = 0; i < Rooms.Length; i++)
            {
                if (i == EntranceRoomIndex) continue;
                if (Rooms[i].Entrance == null) continue;
                if (Rooms[indexRoom].Boundary.Touches(Rooms[i].Entrance.Point.ToIntPoint()))
                    yield return Rooms[i].Entrance;
            }
        }

        /// <summary>
        /// The plan's main entrance has no room-level DoorPoint, so it is added by hand for the
        /// entrance room.
        /// </summary>
        public List<PFPoint> FindAllEntrancePointsOnRoom(int roomIndex)
        {
            var entrances = FindEntrancePointsOnRoom(roomIndex).Select(e => e.Point).ToList();
            if (roomIndex == EntranceRoomIndex)
            {
                entrances.Add(Entrance.Point);
            }
            return entrances;
        }

        /// <summary>
        /// Living rooms are replaced by the pieces from SplitByVirtualEntrances; other rooms are
        /// yielded as they are. The cast assumes every Living room is a LivingRoom.
        /// </summary>
        public IEnumerable<RoomBase> GetSplittedRooms()
        {
            foreach (var room in Rooms)
            {
                if (room.RoomFunction == "Living")
                {
                    var splittedLivingRooms = (room as LivingRoom).SplitByVirtualEntrances();
                    foreach (var rr in splittedLivingRooms)
                    {
                        yield return rr;
                    }
                }
                else
                {
                    yield return room;
                }
            }
        }

        /// <summary>
        /// Passes the plan boundary to each matching room and skips rooms whose internal space
        /// polygon comes back null.
        /// </summary>
        public IEnumerable<PFPolygon> GetInternalRoomPolygonsByFunction(string roomFunction)
        {
            var roomsWithFunction = Rooms.Where(r => r.RoomFunction == roomFunction);
            foreach (var room in roomsWithFunction)
            {
                PFPolygon pF = room.GetInternalSpacePolygon(Boundary);
                if (pF != null)
                    yield return pF;
            }
        }
    }

    /// <summary>
    /// Per-plan values set at construction or later by callers. Only FromLibrary is set by the
    /// constructor.
    /// </summary>
    public class PlanMeta
    {
        public PlanMeta(bool fromLibrary)
        {
            FromLibrary = fromLibrary;
        }

        /// <summary>
        /// Starts true and stays so until a caller sets it to false.
        /// </summary>
        public bool ParsedInputToRoomsCorrectly { get; set; } = true;
        public bool FromLibrary { get; set; }
        public int LibIndex { get; set; }
        public Country Country { get; set; }
        public double FitScore { get; set; }
    }
}
