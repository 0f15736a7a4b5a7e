/*
 * Abstract base holding a plan's boundary polygon, facade polylines and entrance point.
 */
using Geometry;
using Dorvomex.Entities;

namespace Dorvomex.Furnishing.Entities
{
    public abstract class PlanBase
    {
        public PFPolygon Boundary { get; set; }
        public PFPolyline[] Facades { get; set; }
        public FurniturePoint Entrance { get; set; }
    }
}
