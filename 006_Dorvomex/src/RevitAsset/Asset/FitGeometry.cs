/*
 * The fitting geometry of an asset: a boundary polygon plus facade and entrance polylines in float
 * coordinates. Each operation applies to the boundary and then to every facade and entrance
 * polyline in place. Transform chains a mirror, a rotation and a translation, and DeepCopy gives
 * an independent copy to transform.
 */
using System.Collections.Generic;
using System.Linq;
using Geometry.Float;

namespace Dorvomex.RevitAsset.Asset
{
    public class FitGeometry
    {
        public Polygon2D Boundary { get; set; }
        public List<Polyline2D> Facades { get; set; }
        public List<Polyline2D> EntrancePolylines { get; set; }

        /// <summary>
        /// Leaves Boundary, Facades and EntrancePolylines null until they are set, so the other
        /// methods can only run after that.
        /// </summary>
        public FitGeometry()
        {
        } // needed for deserialization

        public FitGeometry(Polygon2D boundary, List<Polyline2D> facades, List<Polyline2D> entrancePolylines)
        {
            Boundary = boundary;
            Facades = facades;
            EntrancePolylines = entrancePolylines;
        }

        public FitGeometry DeepCopy()
        {
            var boundaryCopy = Boundary.DeepCopy();
            var facadesCopy = Facades.Select(f => f.DeepCopy()).ToList();
            var entranceCopy = EntrancePolylines.Select(e => e.DeepCopy()).ToList();

            return new FitGeometry(boundaryCopy, facadesCopy, entranceCopy);
        }

        public void MirrorYZ()
        {
            Boundary.MirrorYZ();

            for (int i = 0; i < Facades.Count; i++)
            {
                Facades[i].MirrorYZ();
            }

            for (int i = 0; i < EntrancePolylines.Count; i++)
            {
                EntrancePolylines[i].MirrorYZ();
            }
        }

        /// <summary>
        /// Passes the angle alone to each shape, with no anchor. The overload below rotates
        /// everything about the given point.
        /// </summary>
        public void Rotate(double rotation)
        {
            Boundary.Rotate(rotation);

            for (int i = 0; i < Facades.Count; i++)
            {
                Facades[i].Rotate(rotation);
            }

            for (int i = 0; i < EntrancePolylines.Count; i++)
            {
                EntrancePolylines[i].Rotate(rotation);
            }
        }

        public void Rotate(Point2D anchor, double rotation)
        {
            Boundary.Rotate(anchor, rotation);

            for (int i = 0; i < Facades.Count; i++)
            {
                Facades[i].Rotate(anchor, rotation);
            }

            for (int i = 0; i < EntrancePolylines.Count; i++)
            {
                EntrancePolylines[i].Rotate(anchor, rotation);
            }
        }

        public void Translate(Point2D vector)
        {
            Boundary.Translate(vector);

            for (int i = 0; i < Facades.Count; i++)
            {
                Facades[i].Translate(vector);
            }

            for (int i = 0; i < EntrancePolylines.Count; i++)
            {
                EntrancePolylines[i].Translate(vector);
            }
        }

        /// <summary>
        /// Uses the same order as AssetDrawing.Transform: mirror only when flagged, then rotation,
        /// then translation. An Asset's two geometry parts therefore receive the operations in the
        /// same sequence, and changing the order here alone would misalign them.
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
