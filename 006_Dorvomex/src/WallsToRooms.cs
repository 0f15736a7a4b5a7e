/*
 * Turns wall lines into room polygons, sorted by area and then by centroid with X weighted above
 * Y, and reports whether none contains another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using static Geometry.Geo;

namespace Dorvomex
{
    public static class WallsToRooms
    {
        public static Tuple<bool, List<PFPolygon>> Compute(IEnumerable<PFLine> walls)
        {
            var rooms = Geo.LinesToInternalPolygons(walls).OrderBy(p => p.Area()).ThenBy(p => p.Centroid().X * 0.0001 + p.Centroid().Y * 0.00001).ToList();
            return Tuple.Create(!ContainsDonuts(rooms), rooms);
        }
    }
}
