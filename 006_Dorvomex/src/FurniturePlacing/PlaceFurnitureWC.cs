/*
 * Proposes toilet positions at the midpoints of a room's shortest boundary walls. When any wall is
 * shorter than minWidthToiletWall, the walls kept by KeepLongLines at that threshold are used
 * instead. Positions are ordered farthest from the entrance first, and those nearer than 500 are
 * dropped. Each position becomes its own single-toilet set turned perpendicular to the wall, and a
 * room without an entrance gets none.
 */
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Utils;

namespace Dorvomex.FurniturePlacing
{
    public static class PlaceFurnitureWC
    {
        public static List<FurnitureSet> Compute(Entities.Room room)
        {
            var sets = new List<FurnitureSet>();
            if (room.Entrance == null) return sets;

            var shortestSegments = ShortestSegments(room.Boundary.ExplodeToLines());
            var axialSegments = shortestSegments.OrderByDescending(p => Geo.Distance(p, room.Entrance.Point.ToIntPoint())).Where(p => Geo.Distance(p, room.Entrance.Point.ToIntPoint()) >= 500).ToList();

            foreach (var segment in axialSegments)
            {
                var wc = new FurniturePoint(new PFPoint(segment), FurnitureType.Toilet, false, room.Boundary.FindRotationPerpVector(segment));
                sets.Add(new FurnitureSet(new List<FurniturePoint> { wc }, new List<FurnitureLine>(), new List<Furnishing.Entities.FurnitureCorner>()));
            }
            return sets;
        }

        private static IEnumerable<IntPoint> ShortestSegments(PFLine[] boundarySegments)
        {
            var minLength = boundarySegments.MinIfAny(s => s.Length());
            IEnumerable<PFLine> shortestSegments;
            if (minLength < Settings.Furnish.minWidthToiletWall)
            {
                shortestSegments = boundarySegments.KeepLongLines(Settings.Furnish.minWidthToiletWall).ToList();
            }
            else
            {
                // EqualDoubles collects every segment tied with the minimum length, so several
                // equal short walls each give a candidate.
                shortestSegments = boundarySegments.ToList().FindAll(s => Common.EqualDoubles(minLength, s.Length()));
            }
            return shortestSegments.Select(l => l.Centroid());
        }
    }
}
