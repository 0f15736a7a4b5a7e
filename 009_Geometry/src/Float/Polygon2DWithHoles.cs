/*
 * Pairs an outer polygon with hole polygons and answers area, line hits, rotation, containment and
 * clipping by delegating to each part.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Geometry.Float
{
    public class Polygon2DWithHoles
    {
        public Polygon2D Polygon { get; set; }
        public IList<Polygon2D> Holes { get; set; }

        public Polygon2DWithHoles(Polygon2D polygon, IList<Polygon2D> holes)
        {
            Polygon = polygon;
            Holes = holes;
        }

        public double Area()
        {
            // Hole areas are subtracted as Polygon2D.Area returns them, so outer and hole areas
            // must share a sign. With no holes, zero is subtracted.
            return Polygon.Area() - Holes.Sum(h => h.Area());
        }
        
        public IEnumerable<Point2D> Intersects(Line2D line)
        {
            // Hits on the outer boundary come first, then each hole's, and none are sorted along
            // the line.
            var polyIntersects = Polygon.Intersection(line);
            foreach (var polyIntersect in polyIntersects)
            {
                yield return polyIntersect;
            }

            var holesIntersects = Holes.SelectMany(h => h.Intersection(line));
            foreach (var holeIntersect in holesIntersects)
            {
                yield return holeIntersect;
            }
        }

        public void Rotate(double v)
        {
            Polygon.Rotate(v);
            for (int i = 0; i < Holes.Count; i++)
            {
                Holes[i].Rotate(v);
            }
        }

        internal IEnumerable<Polygon2D> ClipIntersection(Polygon2D polygon)
        {
            // Clips the outer boundary first, then subtracts every hole from each resulting piece
            // with ClipDifference. Because the Select is deferred, the holes are converted again
            // for each piece, and nothing runs until the result is enumerated.
            var result = Polygon.ClipIntersection(polygon);
            var pfPolygonsHoles = Holes.Select(h => h.ToPFPolygon());
            foreach (var polygon2D in result)
            {
                var pfPolygons = polygon2D.ToPFPolygon().ClipDifference(pfPolygonsHoles);

                foreach (var pfPolygon in pfPolygons)
                {
                    yield return pfPolygon.ToPolygon2D();
                }
            }
        }

        public List<Line2D> AllLines()
        {
            var lines = new List<Line2D>();
            lines.AddRange(Polygon.ExplodeToLines());
            lines.AddRange(Holes.SelectMany(h => h.ExplodeToLines()));

            return lines;
        }

        public bool Contains(Point2D point)
        {
            var insideOuter = Polygon.Contains(point);
            // This shortcut gives the same answer as the general test. A point inside any hole is
            // outside the shape.
            if (Holes.None())
                return insideOuter;
            return insideOuter && Holes.None(h => h.Contains(point));
        }
    }
}
