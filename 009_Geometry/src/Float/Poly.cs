/*
 * Base for point chains whose queries are built from the segments ExplodeToLines returns: the
 * nearest point, distances to points, lines and other shapes, and a 0-to-1 position along the
 * boundary. Subclasses supply the edges, copying and simplification.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Utils;

namespace Geometry.Float
{
    public abstract class Poly : MultiPoint
    {
        private const double Epsilon = 1e-05;

        public abstract Poly DeepCopyPoly();

        public abstract void Simplify();

        protected Poly(IEnumerable<Point2D> points)
        {
            Points = points.ToArray();
        }

        /// <summary>
        /// A vertex is dropped when it is Same as the point Points.Next gives for it, so only the
        /// last of a run of equal points is kept. For example, A, A, B becomes A, B.
        /// </summary>
        public void RemoveDuplicateVertices()
        {
            var pts = new List<Point2D>();

            for (var i = 0; i < Points.Length; i++)
            {
                if (!Points[i].Same(Points.Next(i)))
                {
                    pts.Add(Points[i]);
                }
            }

            Points = pts.ToArray();
        }

        public override Point2D CPPoint(Point2D point)
        {
            var edges = ExplodeToLines();
            if (!edges.Any())
            {
                return null;
            }

            // The nearest edge is chosen and its own closest point returned. On ties, the first
            // edge wins.
            var nearestLine = edges.OrderBy(l => l.Distance(point)).First();
            return nearestLine.CPPoint(point);
        }

        public override double Distance(Point2D point)
        {
            return ExplodeToLines().Min(l => l.Distance(point));
        }

        public override double Distance(Line2D line)
        {
            return ExplodeToLines().Min(l => l.Distance(line));
        }

        /// <summary>
        /// Walks the edges adding their lengths until it reaches one within 0.01 of the point, then
        /// adds the distance from that edge's start and divides by Length. For a unit square whose
        /// Length is 4, the midpoint of the second edge gives (1 + 0.5) / 4 = 0.375. A point far
        /// from every edge gets the full sum of edge lengths.
        /// </summary>
        public override double Evaluate(Point2D point)
        {
            double totalLength = this.Length();
            if (Math.Abs(totalLength) < Epsilon)
            {
                return 0;
            }
            var edges = ExplodeToLines();

            double distance = 0;

            foreach (var edge in edges)
            {
                if (edge.Distance(point) < 0.01)
                {
                    distance += edge.Start().Distance(point);
                    break;
                }

                distance += edge.Length();
            }

            return distance / totalLength;
        }

        protected bool CornerPoint(int i)
        {
            var a = GeoFloat.AnglePoint(Points, i);
            // A vertex is a corner unless the angle GeoFloat.AnglePoint measures there equals π, a
            // straight continuation.
            return (!double.Pi.EqualDoubles(a));
        }

        /// <summary>
        /// The smallest distance over every pair of edges. It stays double.MaxValue when either
        /// shape has no edges.
        /// </summary>
        public double Distance(Poly b)
        {
            var lines = ExplodeToLines();
            var otherLines = b.ExplodeToLines();
            double distance = double.MaxValue;

            for (int i = 0; i < lines.Length; i++)
            {
                for (int j = 0; j < otherLines.Length; j++)
                {
                    var d2 = lines[i].Distance(otherLines[j]);
                    distance = Math.Min(distance, d2);
                }
            }
            return distance;
        }

        public double Distance(IEnumerable<Poly> polys)
        {
            return polys.Min(this.Distance);
        }
    }
}
