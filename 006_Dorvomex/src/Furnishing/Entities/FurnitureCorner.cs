/*
 * A furniture piece laid along a line, with a flag recording whether it is mirrored. Mirroring
 * flips the line, reverses it and toggles the flag; DeepCopy copies the line so a copy can be
 * moved alone.
 */
using System;
using ClipperLib;
using Geometry;
using Utils;

namespace Dorvomex.Furnishing.Entities
{
    public class FurnitureCorner : FurnitureBase
    {
        public PFLine Line { get; set; }
        public bool Mirrored { get; set; }

        public FurnitureCorner(PFLine line, FurnitureType furnitureType, bool mirrored)
        {
            FurnitureType = furnitureType;
            Line = line;
            Mirrored = mirrored;
        }
        public override void MirrorYZ()
        {
            Line.MirrorYZ();
            // restore direction
            Line.Reverse();
            Mirrored = !Mirrored;
        }
        public FurnitureCorner DeepCopy()
        {
            return new FurnitureCorner(Line.DeepCopy(), FurnitureType, Mirrored);
        }


        public override PFPoint CheckPoint()
        {
            // The check point is the centroid of the line offset by 11 units.
            return Line.Offset(11).Centroid().ToPFPoint();
        }
        public void Rotate(IntPoint anchor, double angle)
        {
            Line.Rotate(anchor, angle);
        }
    }
}
