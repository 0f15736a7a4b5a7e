/*
 * Models an open chain of points: edges join only consecutive vertices, with no closing edge, and
 * Simplify keeps both endpoints fixed.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;
using ClipperLib;

namespace Geometry.Float
{
    public class Polyline2D : Poly
    {
        public Polyline2D(IEnumerable<Point2D> points) : base(points)
        {
        }

        public override Line2D[] ExplodeToLines()
        {
            // n points give n - 1 segments. With no points the array size is -1, which throws.
            Line2D[] result = new Line2D[Points.Length - 1];
            for (int i = 0; i < Points.Length - 1; i++)
            {
                result[i] = new Line2D(Points[i], Points.Next(i));
            }

            return result;
        }
        public override double Length()
        {
            var sum = 0.0d;
            // A single point yields length zero.
            for (int i = 0; i < Points.Length - 1; i++)
            {
                var l = Points[i].Distance(Points[i + 1]);
                sum += l;
            }

            return sum;
        }

        public override void Simplify()
        {
            // The first and last points are always kept, and only interior points go through
            // CornerPoint. An empty polyline throws on First.
            var newPoints = new List<Point2D> { Points.First() };
            for (int i = 1; i < Points.Length - 1; i++)
            {
                if (CornerPoint(i))
                    newPoints.Add(Points[i]);
            }
            newPoints.Add(Points.Last());

            Points = newPoints.ToArray();
            RemoveDuplicateVertices();
        }
        
        public override Poly DeepCopyPoly()
        {
            return DeepCopy();
        }

        public Polyline2D DeepCopy()
        {
            return new Polyline2D(DeepCopyPoints());
        }
        public PFPolyline ToPFPolyline()
        {
            return new PFPolyline(Points.Select(p => p.ToIntPoint()));
        }
    }
}
