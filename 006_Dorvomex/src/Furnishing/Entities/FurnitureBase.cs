/*
 * Abstract base for furniture: stores its type and requires each subclass to implement MirrorYZ
 * and CheckPoint.
 */
using ClipperLib;
using Geometry;
using Utils;

namespace Dorvomex.Furnishing.Entities
{
    public abstract class FurnitureBase
    {
        public FurnitureType FurnitureType { get; set; }

        protected FurnitureBase() { }
        public abstract void MirrorYZ();
        public abstract PFPoint CheckPoint();


    }
}
