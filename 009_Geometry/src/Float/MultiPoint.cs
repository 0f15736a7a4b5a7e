/*
 * Base class for shapes stored as a Points array. Its transforms change the contained Point2D
 * objects in place. Subclasses supply the edges, the nearest point, the distances, the parameter
 * evaluation and the length.
 */
using System.Linq;

namespace Geometry.Float
{
    public abstract class MultiPoint
    {
        public Point2D[] Points { get; set; }

        /// <summary>
        /// Rotates about the origin. The angle is in radians, as Point2D.Rotate uses Math.Cos and
        /// Math.Sin.
        /// </summary>
        public void Rotate(double angle)
        {
            Rotate(new Point2D(0, 0), angle);
        }

        /// <summary>
        /// This is the mean of the vertices, not the area centroid, so a repeated vertex weighs
        /// twice. An empty Points array makes Average throw.
        /// </summary>
        public Point2D Centroid()
        {
            var x = Points.Average(p => p.X);
            var y = Points.Average(p => p.Y);

            return new Point2D(x, y);
        }

        /// <summary>
        /// Each vertex is replaced by the point CPPoint returns, not moved in place.
        /// </summary>
        public void RoughProjectionPolygon(Polygon2D polygon)
        {
            for (int i = 0; i < Points.Length; i++)
            {
                Points[i] = polygon.CPPoint(Points[i]);
            }
        }
        protected Point2D[] DeepCopyPoints()
        {
            return Points.Select(point => point.DeepCopy()).ToArray();
        }

        public void Rotate(Point2D anchor, double angle)
        {
            foreach (var point in Points)
                point.Rotate(anchor, angle);
        }

        /// <summary>
        /// Negates X, mirroring across the Y axis.
        /// </summary>
        public void MirrorYZ()
        {
            for (int i = 0; i < Points.Length; i++)
            {
                Points[i].X *= -1;
            }
        }

        public void Translate(Point2D vector)
        {
            for (int i = 0; i < Points.Length; i++)
            {
                Points[i].Translate(vector);
            }
        }

        public abstract Line2D[] ExplodeToLines();

        public abstract Point2D CPPoint(Point2D point);

        public abstract double Distance(Point2D point);

        public abstract double Distance(Line2D line);

        public abstract double Evaluate(Point2D point);

        public abstract double Length();
    }
}
