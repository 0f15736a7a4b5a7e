/*
 * Wraps a polyline as a piece of furniture, giving it a check point, YZ mirroring, rotation and a
 * deep copy that duplicates the polyline.
 */
using Dorvomex.Furnishing.Entities;
using Geometry;
using ClipperLib;
using System;
using System.Linq;
using Dorvomex.Furnishing;

namespace Dorvomex.Entities
{
    public class FurnitureLine : FurnitureBase
    {
        public PFPolyline Polyline { get; set; }

        public FurnitureLine(PFPolyline polyline, FurnitureType furnitureType)
        {
            Polyline = polyline;
            FurnitureType = furnitureType;
        }

        public FurnitureLine DeepCopy()
        {
            return new FurnitureLine(Polyline.DeepCopy(), FurnitureType);
        }

        public override PFPoint CheckPoint()
        {
            // An empty polyline gives null and a single point gives that point; otherwise the
            // result is the centroid of the longest segment offset by -11, so the point sits
            // beside the line rather than on it.
            return Polyline.Points.Length switch 
            {
                0 => null,
                1 => Polyline.Points.First().ToPFPoint(),
                _ => Polyline.ExplodeToLines().OrderByDescending(l => l.Length()).First().Offset(-11).Centroid().ToPFPoint(),
            };
        }

        public override void MirrorYZ()
        {
            Polyline.MirrorYZ();
            // Mirroring reverses the orientation of the points, so reversing the order keeps the
            // side that the signed offset in CheckPoint picks.
            Polyline.Reverse();
        }

        public void Rotate(IntPoint anchor, double angle)
        {
            Polyline.Rotate(anchor, angle);
        }
    }
}
