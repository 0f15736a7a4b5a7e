/*
 * For each vertex of the boundary polygon, records whether probe points placed a short way along
 * its two adjacent edges lie on any facade or back-wall polyline. The constructor stores the
 * inputs and fills TouchesExternal right away, so the flags exist as soon as the object does.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Dorvomex.Entities
{
    class CornerSnapper
    {
        /// <summary>
        /// Indexed by vertex and then by probe: [i][0] is the probe toward the previous vertex and
        /// [i][1] the probe toward the next vertex.
        /// </summary>
        public bool[][] TouchesExternal { get; set; }
        readonly Geometry.PFPolygon boundary;
        readonly List<Geometry.PFPolyline> facade;
        readonly List<Geometry.PFPolyline> backWall;

        public CornerSnapper(Geometry.PFPolygon boundary, List<Geometry.PFPolyline> facade, List<Geometry.PFPolyline> backWall)
        {
            this.boundary = boundary;
            this.facade = facade;
            this.backWall = backWall;
            FindSnaps();
        }

        private void FindSnaps()
        {
            TouchesExternal = new bool[boundary.Points.Length][];
            for(int i = 0; i < boundary.Points.Length; i++)
            {
                var checkPoint = boundary.Points[i];
                // Probe distance in geometry units; for example, a vertex at (0,0) with its
                // previous vertex at (100,0) gets the probe (10,0).
                var scale = 10.0;
                var checkPoints = new List<ClipperLib.IntPoint>
                {
                    Geometry.Geo.TranslatePoint(checkPoint, Geometry.Geo.ScaleVectorToAbsoluteLength(Geometry.Geo.VectorTwoPoint(checkPoint, boundary.Points.Prev(i)), scale)),
                    Geometry.Geo.TranslatePoint(checkPoint, Geometry.Geo.ScaleVectorToAbsoluteLength(Geometry.Geo.VectorTwoPoint(checkPoint, boundary.Points.Next(i)), scale)),
                };
            
                TouchesExternal[i] = new bool[2];
                for (int j = 0; j < checkPoints.Count; j++)
                    TouchesExternal[i][j] = (facade.Any(f => f.Touches(checkPoints[j])) || backWall.Any(b => b.Touches(checkPoints[j])));
            }
        }
    }
}
