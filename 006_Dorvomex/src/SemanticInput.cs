/*
 * Cleans a floor boundary and internal walls into room walls, non-room walls and room polygons.
 * The constructor simplifies the boundary in place and removes duplicate points. It then divides
 * the walls and polygonises the room walls through WallsToRooms. CleanPolygons records whether
 * that polygonisation produced no room that contains another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;

namespace Dorvomex
{
    public class SemanticInput
    {
        private readonly List<PFPolyline> internalWalls;

        public IEnumerable<PFLine> NonRoomWalls { get; set; }
        public List<PFPolygon> Rooms { get; set; }
        public List<PFLine> RoomWalls { get; set; }
        public PFPolygon Boundary { get; set; }
        public bool CleanPolygons { get; set; }

        public SemanticInput(PFPolygon boundary, List<PFPolyline> internalWalls)
        {
            boundary.Simplify();
            boundary.RemoveDuplicatePoints();

            Boundary = boundary;
            this.internalWalls = internalWalls;
            var fullWalls = DivideWalls();
            var roomWalls = fullWalls.Item1;
            // RoomWalls leaves out walls overlapping the boundary. WallsToRooms still receives the
            // full room-wall set including boundary edges, which it needs to close the outer
            // rooms.
            RoomWalls = RemoveWallsOnBoundary(roomWalls).ToList();
            NonRoomWalls = fullWalls.Item2;

            var polygonData = WallsToRooms.Compute(roomWalls);
            CleanPolygons = polygonData.Item1;
            Rooms = polygonData.Item2;
        }

        private IEnumerable<PFLine> RemoveWallsOnBoundary(IEnumerable<PFLine> walls)
        {
            foreach (var wall in walls)
            {
                var intersection = wall.AxisAlignedOverlap(Boundary);
                if (!intersection.Item3)
                    yield return wall;
            }
        }

        /// <summary>
        /// Breaks each wall polyline into segments and clips them to the boundary, dropping
        /// zero-length pieces. Segments lying fully on the boundary are also dropped, because
        /// DivideWalls adds the boundary edges itself.
        /// </summary>
        private IEnumerable<PFLine> ExplodeAndTrimOutsideWalls()
        {
           var lines = internalWalls.SelectMany(w => w.ExplodeToLines())
                                    .SelectMany(l => l.ClipWithPolygon(Boundary))
                                    .Where(l => l.Length() > 0);
            foreach (var line in lines)
            {
                if (!line.LiesFullyOnAxisAlignedPolygon(Boundary))
                    yield return line;
            }
        }

        public Tuple<IEnumerable<PFLine>, IEnumerable<PFLine>> DivideWalls()
        {
            var allWalls = ExplodeAndTrimOutsideWalls().ToList();

            allWalls.AddRange(Boundary.ExplodeToLines());

            // Overlapping collinear walls are merged, then split where they cross and
            // deduplicated. SplitByCellBounding then separates walls that bound a cell from the
            // rest.
            var splitWalls = allWalls.AxisAlignedLineUnion()
                                     .ToList()
                                     .SplitLinesWithEachOther()
                                     .RemoveDuplicates()
                                     .ToList();
            var (roomWalls, nonRoomWalls) = splitWalls.SplitByCellBounding();
            return new Tuple<IEnumerable<PFLine>, IEnumerable<PFLine>>(roomWalls, nonRoomWalls);
        }
    }
}
