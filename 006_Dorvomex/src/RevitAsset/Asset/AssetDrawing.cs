/*
 * The float-coordinate drawing of an asset, kept as four lists: display polygons, display
 * polylines, fit polygons and fit polylines. Every operation walks all four lists and changes
 * their shapes in place, so the lists stay aligned with each other. Transform chains a mirror, a
 * rotation about the origin and a translation. GetBoundingBox pools the points of all four lists.
 */
namespace Dorvomex.RevitAsset.Asset
{
    using System.Collections.Generic;
    using System.Linq;
    using Geometry.Float;
    using global::Utils;
    using ClipperLib;

    public class AssetDrawing
    {
        /// <summary>
        /// The parameterless constructor leaves these lists empty. The four-argument constructor
        /// replaces them with the given lists as they are.
        /// </summary>
        public List<Polygon2D> Polygons { get; set; } = new();
        public List<Polyline2D> Polylines { get; set; } = new();

        public List<Polygon2D> FitPolygons { get; set; } = new();
        public List<Polyline2D> FitPolylines { get; set; } = new();

        public AssetDrawing(List<Polygon2D> polygons, List<Polyline2D> polylines, List<Polygon2D> fitPolygons, List<Polyline2D> fitPolylines)
        {
            Polygons = polygons;
            Polylines = polylines;
            FitPolygons = fitPolygons;
            FitPolylines = fitPolylines;
        }

        public AssetDrawing() { }

        public Domain2D GetBoundingBox()
        {
            List<Point2D> Points = new();
            Points.AddRange(Polygons.SelectMany(p => p.Points));
            Points.AddRange(Polylines.SelectMany(p => p.Points));
            Points.AddRange(FitPolygons.SelectMany(p => p.Points));
            Points.AddRange(FitPolylines.SelectMany(p => p.Points));

            // Returns null instead of a box when none of the four lists holds a point, so callers
            // must check for null.
            if (Points.None()) return null;

            // Fit geometry points count toward the box too, so the box covers both the drawing and
            // the fit shapes.
            return new Domain2D(Points.ToArray());
        }

        public void Translate(Point2D vector)
        {
            for (int i = 0; i < Polygons.Count; i++)
            {
                Polygons[i].Translate(vector);
            }

            for (int i = 0; i < Polylines.Count; i++)
            {
                Polylines[i].Translate(vector);
            }

            for (int i = 0; i < FitPolygons.Count; i++)
            {
                FitPolygons[i].Translate(vector);
            }

            for (int i = 0; i < FitPolylines.Count; i++)
            {
                FitPolylines[i].Translate(vector);
            }
        }

        public AssetDrawing DeepCopy()
        {
            return new AssetDrawing(
                Polygons.Select(p => p.DeepCopy()).ToList(),
                Polylines.Select(p => p.DeepCopy()).ToList(),
                FitPolygons.Select(p => p.DeepCopy()).ToList(),
                FitPolylines.Select(p => p.DeepCopy()).ToList()
            );
        }

        public void MirrorYZ()
        {
            for (int i = 0; i < Polygons.Count; i++)
            {
                Polygons[i].MirrorYZ();
            }

            for (int i = 0; i < Polylines.Count; i++)
            {
                Polylines[i].MirrorYZ();
            }

            for (int i = 0; i < FitPolygons.Count; i++)
            {
                FitPolygons[i].MirrorYZ();
            }

            for (int i = 0; i < FitPolylines.Count; i++)
            {
                FitPolylines[i].MirrorYZ();
            }
        }

        /// <summary>
        /// Uses the point (0, 0) as the anchor, and Transform relies on this.
        /// </summary>
        public void Rotate(double angle)
        {
            Rotate(new Point2D(0, 0), angle);
        }

        public void Rotate(Point2D anchor, double angle)
        {
            for (int i = 0; i < Polygons.Count; i++)
            {
                Polygons[i].Rotate(anchor, angle);
            }

            for (int i = 0; i < Polylines.Count; i++)
            {
                Polylines[i].Rotate(anchor, angle);
            }

            for (int i = 0; i < FitPolygons.Count; i++)
            {
                FitPolygons[i].Rotate(anchor, angle);
            }

            for (int i = 0; i < FitPolylines.Count; i++)
            {
                FitPolylines[i].Rotate(anchor, angle);
            }
        }

        /// <summary>
        /// The order is mirror, then rotation about the origin, then translation. With a half-turn
        /// and a translation of (10, 0), a point at (1, 0) ends at (9, 0) in this order. It would
        /// end at (-11, 0) if it were translated first.
        /// </summary>
        internal void Transform(Transform transform)
        {
            if (transform.MirrorYZ)
            {
                MirrorYZ();
            }

            Rotate(transform.Rotation);
            Translate(transform.Translation);
        }
    }
}
