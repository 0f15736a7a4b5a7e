/*
 * A floorplan made of an entrance, a boundary polygon, facades, rooms, internal walls, virtual
 * entrances, doors and metadata. Rotate, Translate, MirrorYz and Scale each apply one operation
 * with the same parameters to every geometric part in place, so the parts keep their positions
 * relative to each other. DeepCopy clones the geometry so a plan can be transformed without
 * touching the original. AllRooms builds a room list in which each living room is cut along
 * dividers into one living room and circulation rooms.
 */
using Dorvomex.Furnishing.Entities;
using Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvomex.PlanLibrary;
using Utils;
using ClipperLib;
using Dorvomex.Entities;
using Dorvomex.PlanLibrary.Meta;

namespace Dorvomex.Library
{
    public class LibraryFloorplan : PlanBase
    {
        public Room[] Rooms { get; set; }
        public Geometry.PFPolyline[] InternalWalls { get; set; }
        /// <summary>
        /// The segments of these lines act as dividers in AllRooms for every living room, wherever
        /// they lie. MirrorYz also reverses their point order.
        /// </summary>
        public Geometry.PFPolyline[] VirtualEntrances { get; set; }
        public FurniturePoint[] Doors { get; set; }
        public Meta Meta { get; set; }

        public LibraryFloorplan(FurniturePoint entrance, PFPolygon boundary, Geometry.PFPolyline[] facades, Room[] rooms, Geometry.PFPolyline[] internalWalls, Geometry.PFPolyline[] virtualEntrances, FurniturePoint[] doors, Meta meta)
        {
            Entrance = entrance;
            Boundary = boundary;
            Facades = facades;
            Rooms = rooms;
            InternalWalls = internalWalls;
            VirtualEntrances = virtualEntrances;
            Doors = doors;
            Meta = meta;
        }

        /// <summary>
        /// The integer rotation is converted once by Geo.OrthogonalIntRotationToRotation, and that
        /// same angle and anchor are used for every part. Rooms pass the angle on to their
        /// furniture.
        /// </summary>
        public void Rotate(IntPoint rotationAnchor, int rotation)
        {
            double rotationDouble = Geometry.Geo.OrthogonalIntRotationToRotation(rotation);
            Entrance.Rotate(rotationAnchor, rotationDouble);
            Boundary.Rotate(rotationAnchor, rotationDouble);
            foreach (var facade in Facades)
            {
                facade.Rotate(rotationAnchor, rotationDouble);
            }
            foreach (var room in Rooms)
            {
                room.Rotate(rotationAnchor, rotationDouble);
            }
            foreach (var internalWall in InternalWalls)
            {
                internalWall.Rotate(rotationAnchor, rotationDouble);
            }
            foreach (var virtualEntrance in VirtualEntrances)
            {
                virtualEntrance.Rotate(rotationAnchor, rotationDouble);
            }
            foreach (var door in Doors)
            {
                door.Rotate(rotationAnchor, rotationDouble);
            }
        }

        /// <summary>
        /// The entrance and doors are moved through their Point, while polygons, polylines and
        /// rooms move themselves. Everything shifts by the same vector.
        /// </summary>
        public void Translate(IntPoint vector)
        {
            Entrance.Point.Translate(vector);
            Boundary.Translate(vector);
            foreach (var facade in Facades)
            {
                facade.Translate(vector);
            }
            foreach (var room in Rooms)
            {
                room.Translate(vector);
            }
            foreach (var internalWall in InternalWalls)
            {
                internalWall.Translate(vector);
            }
            foreach (var virtualEntrance in VirtualEntrances)
            {
                virtualEntrance.Translate(vector);
            }
            foreach (var door in Doors)
            {
                door.Point.Translate(vector);
            }
        }

        public void MirrorYz()
        {
            Entrance.MirrorYZ();
            Boundary.MirrorYZ();
            foreach (var facade in Facades)
            {
                facade.MirrorYZ();
            }
            foreach (var virtualEntrance in VirtualEntrances)
            {
                virtualEntrance.MirrorYZ();
                // Only the virtual entrances get their point order reversed after mirroring. Rooms
                // re-orient their boundaries inside Room.MirrorYZ, and the other parts keep the
                // mirrored order.
                virtualEntrance.Reverse();
            }
            foreach (var room in Rooms)
            {
                room.MirrorYZ();
            }
            foreach (var internalWall in InternalWalls)
            {
                internalWall.MirrorYZ();
            }
            foreach (var door in Doors)
            {
                door.MirrorYZ();
            }
        }

        /// <summary>
        /// The two factors of scaler go separately to polygons and polylines, and as the tuple to
        /// rooms and points. snappingDistance, 1 by default, is handed unchanged to every part.
        /// </summary>
        public void Scale(IntPoint anchor, Tuple<double, double> scaler, long snappingDistance = 1)
        {
            Entrance.Point.Scale(anchor, scaler, snappingDistance);
            Boundary.Scale(anchor, scaler.Item1, scaler.Item2, snappingDistance);
            foreach (var facade in Facades)
            {
                facade.Scale(anchor, scaler.Item1, scaler.Item2, snappingDistance);
            }
            foreach (var room in Rooms)
            {
                room.Scale(anchor, scaler, snappingDistance);
            }
            foreach (var internalWall in InternalWalls)
            {
                internalWall.Scale(anchor, scaler.Item1, scaler.Item2, snappingDistance);
            }
            foreach (var virtualEntrance in VirtualEntrances)
            {
                virtualEntrance.Scale(anchor, scaler.Item1, scaler.Item2, snappingDistance);
            }
            foreach (var door in Doors)
            {
                door.Point.Scale(anchor, scaler, snappingDistance);
            }
        }

        /// <summary>
        /// Every geometric array is rebuilt from copies of its elements, so transforming the copy
        /// leaves this plan unchanged. Meta is passed as the same instance.
        /// </summary>
        public LibraryFloorplan DeepCopy()
        {
            return new LibraryFloorplan(
                Entrance.DeepCopy(),
                Boundary.DeepCopy(),
                Facades.Select(f => f.DeepCopy()).ToArray(),
                Rooms.Select(r => r.DeepCopy()).ToArray(),
                InternalWalls.Select(i => i.DeepCopy()).ToArray(),
                VirtualEntrances.Select(k => k.DeepCopy()).ToArray(),
                Doors.Select(d => d.DeepCopy()).ToArray(),
                Meta
            );
        }

        public List<RoomBase> AllRooms()
        {
            var rooms = Rooms;

            var livingRooms = rooms.Where(r => r.RoomFunction == "Living");

            var dividers = VirtualEntrances.SelectMany(v => v.ExplodeToLines()).ToList();
            // An internal wall segment counts as a divider only if its centroid lies fully inside
            // some living room boundary, so walls between other rooms never cut living rooms.
            var livingDividers = InternalWalls.SelectMany(w => w.ExplodeToLines()).Where(w => livingRooms.Any(l => l.Boundary.FullyContains(w.Centroid())));
            dividers.AddRange(livingDividers);

            // split living rooms
            var splitedLivingRooms = livingRooms.Select(l => l.Boundary.Split(dividers).OrderBy(r => r.Area()));
            // Pieces are sorted by ascending area, so the last and largest piece stays living and
            // the smaller pieces become circulation. For pieces of area 8, 20 and 40, the 40 piece
            // is Living, and the 8 and 20 pieces are Circulation.
            var onlyLivingRooms = splitedLivingRooms.Select(list => list.Last());
            var onlyCirculationRooms = splitedLivingRooms.SelectMany(list => list.TakeAllButLast());

            // create room bases with the correct function
            List<RoomBase> allRooms = new();
            // Non-living rooms are added as the original Room objects with their furniture. Split
            // pieces become new RoomBase objects that carry only a polygon and a function.
            allRooms.AddRange(rooms.Where(r => r.RoomFunction != "Living"));
            allRooms.AddRange(onlyLivingRooms.Select(r => new RoomBase(r, "Living")));
            allRooms.AddRange(onlyCirculationRooms.Select(r => new RoomBase(r, "Circulation")));

            return allRooms;
        }
    }
}
