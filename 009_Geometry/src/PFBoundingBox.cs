/*
 * Axis-aligned box held as two Domains, one per axis. Point-based constructors seed both domains
 * from the first point and stretch them over the rest. Measurements, containment and overlap tests
 * delegate to each Domain and combine the two axes. MirrorYZ and ExtendAllDirections change the
 * box in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Utils;

namespace Geometry
{
    public class PFBoundingBox
    {
        public Domain X { get; set; }
        public Domain Y { get; set; }
        
        /// <summary>
        /// The first point makes both domains zero-width at that point, and later points widen
        /// them. With no points, X and Y stay null.
        /// </summary>
        private void StretchWithPoints(IEnumerable<IntPoint> points)
        {
            var first = true;
            
            foreach (var point in points)
            {
                if (first)
                {
                    first = false;
                    X = new Domain(point.X, point.X);
                    Y = new Domain(point.Y, point.Y);
                }
                else
                {
                    Stretch(point);
                }
            }
        }

        /// <summary>
        /// Needs X and Y already set, which the first point in StretchWithPoints guarantees.
        /// </summary>
        private void Stretch(IntPoint point)
        {
            X.Stretch(point.X);
            Y.Stretch(point.Y);
        }

        public PFBoundingBox(IEnumerable<IntPoint> points)    
        {
            StretchWithPoints(points);
        }

        public PFBoundingBox(PFMultiPoint multiPoint)
        {
            StretchWithPoints(multiPoint.Points);
        }
        
        public PFBoundingBox(IEnumerable<PFMultiPoint> polys)    
        {
            StretchWithPoints(polys.SelectMany(poly => poly.Points));
        }

        /// <summary>
        /// Both points go through the same stretching as a point list, rather than being used
        /// directly as minimum and maximum.
        /// </summary>
        public PFBoundingBox(IntPoint a, IntPoint b)
        {
            StretchWithPoints(new[] {a, b});
        }

        /// <summary>
        /// Creates a zero box with area and sides of 0, which LargestRectangleInPolygon uses as its
        /// starting best.
        /// </summary>
        public PFBoundingBox()
        {
            X = new Domain(0, 0);
            Y = new Domain(0, 0);   
        }

        public PFBoundingBox(long xMin, long yMin, long xMax, long yMax)
        {
            X = new Domain(xMin, xMax);
            Y = new Domain(yMin, yMax);
        }

        public IntPoint Centroid()
        {
            var cx = X.Center().ToRoundedLong();
            var cy = Y.Center().ToRoundedLong();

            return new IntPoint(cx, cy);
        }

        /// <summary>
        /// Returns the product of the two ranges as a long; for example, ranges 4 and 3 give 12.
        /// </summary>
        public long Area()
        {
            var dx = DiffX();
            var dy = DiffY();

            return dx * dy;
        }

        public long DiffX()
        {
            return X.Range();
        }

        public long DiffY()
        {
            return Y.Range();
        }

        /// <summary>
        /// Used by LargestRectangleInPolygon when the shorter side, rather than the area, is
        /// maximised.
        /// </summary>
        public long MinSize()
        {
            return Math.Min(DiffX(), DiffY());
        }

        public long MaxSize()
        {
            return Math.Max(DiffX(), DiffY());
        }

        public bool Same(PFBoundingBox other)
        {
            return X.Same(other.X) && Y.Same(other.Y);
        }

        public PFPolygon ToPolygon()
        {
            return new PFPolygon(Corners());
        }

        public bool Contains(IntPoint p)
        {
            return X.Contains(p.X) && Y.Contains(p.Y);
        }

        public bool ContainsExcludingBounds(IntPoint p)
        {
            return X.FullyContains(p.X) && Y.FullyContains(p.Y);
        }

        /// <summary>
        /// True when any point passes the single-point test; an empty list gives false.
        /// </summary>
        public bool ContainsExcludingBounds(IEnumerable<IntPoint> points)
        {
            return points.Any(ContainsExcludingBounds);
        }

        /// <summary>
        /// Corners are listed in order around the box, starting at (X.Va, Y.Va), so consecutive
        /// corners share a side in ToPolygon.
        /// </summary>
        public IntPoint[] Corners()
        {
            return new[] { new IntPoint(X.Va, Y.Va), new IntPoint(X.Vb, Y.Va), 
                new IntPoint(X.Vb, Y.Vb), new IntPoint(X.Va, Y.Vb)};
        }

        public bool Overlaps(PFBoundingBox other)
        {
            return X.Overlaps(other.X) && Y.Overlaps(other.Y);
        }

        /// <summary>
        /// Only the X domain is mirrored; Y is left as it is.
        /// </summary>
        public void MirrorYZ()
        {
            X.MirrorYZ();
        }

        public void ExtendAllDirections(int size)
        {
            X.ExtendInAllDirections(size);
            Y.ExtendInAllDirections(size);
        }

        /// <summary>
        /// True when either side is strictly longer than size.
        /// </summary>
        public bool ExceedsDim(int size)
        {
            return DiffX() > size || DiffY() > size;
        }
    }
}
