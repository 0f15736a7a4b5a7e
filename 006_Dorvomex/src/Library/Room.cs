/*
 * A room's function, boundary polygon and furniture sets. Mirror, rotate, translate and scale move
 * the boundary and each furniture set in place with the same parameters, and DeepCopy makes an
 * independent copy.
 */
using Dorvomex.Furnishing.Entities;
using Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Dorvomex.PlanLibrary;
using Dorvomex.Entities;
using Utils;

namespace Dorvomex.Library
{
    public class Room : RoomBase
    {
        public List<FurnitureSet> Furniture { get; set; }

        public Room(string roomFunction, PFPolygon boundary, List<FurnitureSet> furniture)
        {
            RoomFunction = roomFunction;
            Boundary = boundary;
            Furniture = furniture;
        }

        internal void MirrorYZ()
        {
            Boundary.MirrorYZ();
            // Mirroring reverses the boundary's winding, so the boundary is re-oriented
            // counter-clockwise. The furniture is mirrored without any re-orientation.
            Boundary.MakeCCW();
            Furniture.ForEach(f =>
            {
                f.MirrorYZ();
            });
        }

        internal void Rotate(IntPoint rotationAnchor, double rotationDouble)
        {
            Boundary.Rotate(rotationAnchor, rotationDouble);
            Furniture.ForEach(f =>
            {
                f.Rotate(rotationAnchor, rotationDouble);
            });
        }

        internal void Translate(IntPoint vector)
        {
            Boundary.Translate(vector);
            Furniture.ForEach(f =>
            {
                f.Translate(vector);
            });
        }

        internal void Scale(IntPoint originBB, Tuple<double, double> scaler, long snappingDistance = 1)
        {
            Boundary.Scale(originBB, scaler.Item1, scaler.Item2, snappingDistance);
            Furniture.ForEach(f =>
            {
                f.Scale(originBB, scaler, snappingDistance);
            });
        }

        /// <summary>
        /// The boundary and each furniture set are copied into a new list, so the copy can be
        /// transformed independently. The function string is shared.
        /// </summary>
        public Room DeepCopy()
        {
            return new Room(
                RoomFunction,
                Boundary.DeepCopy(),
                Furniture.Select(f => f.DeepCopy()).ToList()
            );
        }
    }
}
