/*
 * A point tagged with flags about its surroundings: facade, back wall, boundary, door, convex
 * corner and kitchen, all set by the constructor.
 */
using ClipperLib;

namespace Dorvomex.Furnishing.FurniturePlacing.FurnitureLivingPlacing
{
    public class EnrichedPoint
    {
        public IntPoint Point { get; set; }
        public bool Facade { get; set; }
        public bool BackWall { get; set; }
        public bool Boundary { get; set; }
        public bool Door { get; set; }
        public bool ConvexCorner { get; set; }
        public bool Kitchen { get; set; }
        /// <summary>
        /// Candidate is not a constructor argument and starts false.
        /// </summary>
        public bool Candidate { get; set; }


        public EnrichedPoint(IntPoint point, bool facade, bool backWall, bool boundary, bool door, bool convexCorner, bool kitchen)
        {
            Point = point;
            Facade = facade;
            BackWall = backWall;
            Boundary = boundary;
            Door = door;
            ConvexCorner = convexCorner;
            Kitchen = kitchen;
        }
    }
    

}
