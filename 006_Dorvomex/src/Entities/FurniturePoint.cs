/*
 * Places a piece of furniture at a point with a facing angle in radians and a mirror flag, and
 * keeps both in step when the point is rotated or mirrored. CheckPoint lies 11 units from the
 * point in the facing direction, matching the offset used for line furniture.
 */
using Dorvomex.Furnishing.Entities;
using Geometry;
using ClipperLib;
using System;
using Dorvomex.Furnishing;

namespace Dorvomex.Entities
{
    public class FurniturePoint : FurnitureBase
    {
        public PFPoint Point { get; set; }
        public double Rotation { get; set; }
        public bool Mirrored { get; set; }
        public double RotationAddition { get; set; }
        /// <summary>
        /// Only the five-argument constructor sets this, so objects built by the JSON constructor
        /// or by DeepCopy keep the default true.
        /// </summary>
        public bool SnapToWall { get; set; } = true; 

        public Furnishing.Entities.Block.BlockIdentifier Identifier { get; set; }

        public FurniturePoint(PFPoint point, FurnitureType furnitureType, bool mirrored, double rotation, bool snapToWall)
        {
            Point = point;
            FurnitureType = furnitureType;
            Mirrored = mirrored;
            Rotation = rotation;
            SnapToWall = snapToWall;
        }

        /// <summary>
        /// Used for JSON deserialisation; it leaves SnapToWall at true and Identifier unset.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public FurniturePoint(PFPoint point, FurnitureType furnitureType, bool mirrored = false, double rotation = 0)
        {
            Point = point;
            FurnitureType = furnitureType;
            Mirrored = mirrored;
            Rotation = rotation;
        }

        public void Rotate(IntPoint anchor, double angle)
        {
            Point.Rotate(anchor, angle);
            // Wraps sums of 2π or more back below 2π; for example, 1.5π plus π gives 0.5π. A
            // negative sum stays negative, because C# % keeps the sign of the dividend.
            Rotation = (Rotation + angle) % (2 * Math.PI);
        }

        public FurniturePoint DeepCopy()
        {
            // Only External furniture carries its Identifier into the copy. RotationAddition and
            // SnapToWall are not passed, so the copy has 0 and true.
            return FurnitureType switch
            {
                FurnitureType.External => new FurniturePoint(Point.DeepCopy(), FurnitureType, Mirrored, Rotation) { Identifier = Identifier },
                _ => new FurniturePoint(Point.DeepCopy(), FurnitureType, Mirrored, Rotation),
            };
        }

        public override PFPoint CheckPoint()
        {
            IntPoint offset = Geo.ScaleVector(Geo.RotationToVector(Rotation), 11);
            return Geo.TranslatePoint(Point.ToIntPoint(), offset).ToPFPoint();
        }

        public override void MirrorYZ()
        { 
            Point.MirrorYZ();

            Mirrored = !Mirrored;

            // Reflecting across the YZ plane negates the angle, and adding 2π before % maps an
            // angle in [0, 2π) back into that range; for example, 0.25π becomes 1.75π and 0 stays
            // 0.
            Rotation = ((Rotation *= -1) + (2 * Math.PI)) % (2 * Math.PI);
        }
    }
}
