/*
 * Holds a point sequence as an array of integer points and gives shared operations to the shapes
 * derived from it. The transforms Rotate, MirrorYZ, Translate and Scale each build a new array and
 * assign it to Points. Reverse and RoughProjectionPolygon change the existing array in place.
 * Transform runs three steps in a fixed order: reflect, then rotate about the origin, then
 * translate. Subclasses supply the geometry that depends on how the points connect, such as
 * distance, length, projection and splitting into lines, and the helpers here build on those
 * methods.
 */
using ClipperLib;
using System;
using System.Linq;
using Utils;

namespace Geometry
{
    public abstract class PFMultiPoint
    {
        public IntPoint[] Points { get; set; }

        #region Utils
        /// <summary>
        /// An empty Points array makes First throw, and End behaves the same way.
        /// </summary>
        public IntPoint Start() { return Points.First(); }

        public IntPoint End() { return Points.Last(); }

        public int IndexClosestPoint(IntPoint point)
        {
            { return Geo.ClosestPointIndex(point, Points); }
        }

        public IntPoint ClosestVertex(IntPoint point)
        {
            // OrderBy is stable, so when two vertices tie the one earlier in the array wins. An
            // empty array returns a default IntPoint instead of throwing.
            return Points.OrderBy(p => Geo.Distance(p, point)).FirstOrDefault();
        }

        public IntPoint FurthestPoint(IntPoint point)
        {
            return Points.OrderByDescending(p => Geo.Distance(p, point)).FirstOrDefault();
        }

        public void Rotate(IntPoint anchor, double angle)
        {
            Points = Points.Select(point => Geo.RotatePoint(anchor, point, angle)).ToArray();
        }

        public virtual void MirrorYZ()
        {
            // Negates X only, which reflects the shape across the Y axis.
            Points = Points.Select(point => new IntPoint(-point.X, point.Y)).ToArray();
        }

        public void Translate(IntPoint vector)
        {
            Points = Points.Select(point => new IntPoint(point.X + vector.X, point.Y + vector.Y)).ToArray();
        }

        public void Reverse()
        {
            Array.Reverse(Points);
        }

        public void Scale(IntPoint anchor, double scaleFactorX, double scaleFactorY, long snappingDistance = 1L)
        {
	        Points = Points.Select(point => Geo.ScalePoint(point, anchor, scaleFactorX, scaleFactorY, snappingDistance)).ToArray();
        }

        public void Transform(Transform t)
        {
            // Reflection must run before rotation, because mirroring then rotating generally gives
            // a different shape from rotating then mirroring.
            if (t.Reflection) MirrorYZ();
            Rotate(Geo.origin, t.Rotation);
	        Translate(t.Translation);
        }

        
        public IntPoint Centroid()
        {
            // This is the mean of the vertices, not an area centroid, so repeated vertices pull
            // it. For (0,0),(4,0),(4,0) the mean X is 8/3 rather than 2.
            var cx = (Points.Average(p => p.X)).ToRoundedLong();
            var cy = (Points.Average(p => p.Y)).ToRoundedLong();
            return new IntPoint(cx, cy);
        }

        public PFBoundingBox MakeBoundingBox()
        {
            return new PFBoundingBox(this);
        }

        public bool Touches(IntPoint point)
        {
            // Relies on the subclass Distance and counts as touching when that distance equals
            // zero under EqualDoubles.
            return Utils.Common.EqualDoubles(Distance(point), 0);
        }

        public double Distance(PFPoint point)
        {
            return this.Distance(point.ToIntPoint());
        }

        public abstract bool AxisAligned();
        public abstract double Distance(IntPoint point);
        public abstract double Length();
        public abstract IntPoint CPPoint(IntPoint point);
        public abstract IntPoint PointOnRelativeLength(double v);
        public abstract double Evaluate(IntPoint point);
        public abstract PFLine[] ExplodeToLines();

        public void RoughProjectionPolygon(PFPolygon polygon)
        {
            // Each vertex moves to its closest point on the polygon on its own, so the edges
            // between vertices are not projected.
            for (int i = 0; i < Points.Length; i++)
            {
                Points[i] = polygon.CPPoint(Points[i]);
            }
        }
        
        /// <summary>
        /// Builds a new array so the copy and the original never share storage.
        /// </summary>
        protected IntPoint[] DeepCopyPoints() { return Points.Select(point => new IntPoint(point.X, point.Y)).ToArray(); }

        #endregion

        #region Domain and bbox
        
        public Domain XDomain()
        {
            return DomainByDimension(p => p.X);
        }

        public Domain YDomain()
        {
            return DomainByDimension(p => p.Y);
        }

        public Domain DomainByDimension(Func<IntPoint, long> selector)
        {
            // Min and Max throw on an empty Points array.
            return new Domain(Points.Min(selector), Points.Max(selector));
        }
        
        public double[] Distances()
        {
            // Each entry is the distance from the vertex average in Centroid to the vertex at the
            // same index.
            var distances = new double[Points.Length];
            var centroid = Centroid();
            for (int i = 0; i < Points.Length; i++)
            {
                distances[i] = Geo.Distance(centroid, Points[i]);
            }
            return distances;
        }
        #endregion
        
    }
}
