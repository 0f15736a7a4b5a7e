using System;
using Dorvomex.Library;

namespace Planning
{
    /// <summary>
    /// One variation of a library plan placed on the input: plan Index, quarter-turn Rotation,
    /// Mirrored, and the CornerIndex of the bounding box snapped onto the same corner of the input
    /// box. fitGeometry is that placement unscaled; FindPlans fills in the best Scaler, its
    /// BestFitGeometry and AllowedDimensions, and finally the transformed LibraryPlan.
    /// </summary>
    public class LibraryPlanTransformer
    {
        public LibraryPlanFitGeometry fitGeometry { get; }
        public int Index { get; }
        public int CornerIndex { get; }
        public bool Mirrored { get; }
        public int Rotation { get; }

        public Tuple<double, double> Scaler { get; set; }
        public LibraryPlanFitGeometry BestFitGeometry { get; set; }
        public bool AllowedDimensions { get; set; }
        public LibraryFloorplan LibraryPlan { get; set; }

        public LibraryPlanTransformer(LibraryPlanFitGeometry fitGeometry, int planIndex, int cornerIndex, bool mirrored, int rotation)
        {
            this.fitGeometry = fitGeometry;
            Index = planIndex;
            CornerIndex = cornerIndex;
            Mirrored = mirrored;
            Rotation = rotation;
        }
    }
}
