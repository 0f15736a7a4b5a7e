/*
 * Holds a polygon together with a colour string, both settable after construction, for debug
 * display.
 */
using Geometry;
using Dorvomex.Entities;

namespace Dorvomex
{
    public class DebugPolygon
    {
        public DebugPolygon(string color, PFPolygon polygon)
        {
            Color = color;
            Polygon = polygon;
        }

        public PFPolygon Polygon{ get; set; }
        public string Color { get; set; }
    }
}
