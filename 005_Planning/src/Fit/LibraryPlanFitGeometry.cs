using System;
using System.Linq;
using ClipperLib;
using Geometry;

namespace Planning
{
    /// <summary>
    /// The parts of a library plan that the fit is scored on: boundary, entrance point and facades.
    /// Transformed like LibraryFloorplan (MirrorYz, Rotate by quarter turns, Translate, Scale), so
    /// a variation can be scored before the whole plan is transformed. The constructor copies its
    /// arguments, so transforming never moves the library plan they came from.
    /// </summary>
    public class LibraryPlanFitGeometry
    {
        public PFPolygon Boundary { get; }
        public PFPoint Entrance { get; }
        public PFPolyline[] Facades { get; }

        /// <summary>
        /// Without facades; used when the input has none, as the score then ignores them.
        /// </summary>
        public LibraryPlanFitGeometry(PFPolygon boundary, PFPoint entrance)
            : this(boundary, entrance, new PFPolyline[0])
        {
        }

        public LibraryPlanFitGeometry(PFPolygon boundary, PFPoint entrance, PFPolyline[] facades)
        {
            Boundary = boundary.DeepCopy();
            Entrance = entrance.DeepCopy();
            Facades = facades.Select(f => f.DeepCopy()).ToArray();
        }

        public LibraryPlanFitGeometry DeepCopy()
        {
            return new LibraryPlanFitGeometry(Boundary, Entrance, Facades);
        }

        public void MirrorYz()
        {
            Entrance.MirrorYZ();
            Boundary.MirrorYZ();
            foreach (var facade in Facades)
            {
                facade.MirrorYZ();
            }
        }

        /// <summary>
        /// The rotation is a number of quarter turns, as in LibraryFloorplan.Rotate.
        /// </summary>
        public void Rotate(IntPoint rotationAnchor, int rotation)
        {
            double rotationDouble = Geo.OrthogonalIntRotationToRotation(rotation);
            Entrance.Rotate(rotationAnchor, rotationDouble);
            Boundary.Rotate(rotationAnchor, rotationDouble);
            foreach (var facade in Facades)
            {
                facade.Rotate(rotationAnchor, rotationDouble);
            }
        }

        public void Translate(IntPoint vector)
        {
            Entrance.Translate(vector);
            Boundary.Translate(vector);
            foreach (var facade in Facades)
            {
                facade.Translate(vector);
            }
        }

        public void Scale(IntPoint anchor, Tuple<double, double> scaler, long snappingDistance = 1)
        {
            Entrance.Scale(anchor, scaler, snappingDistance);
            Boundary.Scale(anchor, scaler.Item1, scaler.Item2, snappingDistance);
            foreach (var facade in Facades)
            {
                facade.Scale(anchor, scaler.Item1, scaler.Item2, snappingDistance);
            }
        }
    }
}
