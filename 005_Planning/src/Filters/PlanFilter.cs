using System;
using Geometry;
using Utils;

namespace Planning.Filters
{
    /// <summary>
    /// Filter of the plan library used by FindPlans. Its spatial part is set by Input from the
    /// rotated input boundary.
    /// </summary>
    public class PlanFilter
    {
        public SpatialFilter SpatialFilter { get; set; }
    }

    /// <summary>
    /// The library plan sizes (in the library's own orientation) that can reach the input size
    /// when scaled by a factor between the minimal and maximal fit scaling. A plan side d scaled by
    /// s reaches the input side D when d = D / s, so d lies in [D / maximal, D / minimal]; the area
    /// likewise lies in [A / maximal², A / minimal²]. The ends are left unsnapped: FindPlans rounds
    /// them to the index keys (1 m, 1 m²).
    /// </summary>
    public class SpatialFilter
    {
        public Domain AreaDomain { get; }
        public Domain XSizeDomain { get; }
        public Domain YSizeDomain { get; }

        public SpatialFilter(PFPolygon boundary, double minimalScaling, double maximalScaling)
        {
            var boundingBox = boundary.MakeBoundingBox();
            AreaDomain = ScaledDomain(Math.Abs(boundary.Area()), minimalScaling * minimalScaling, maximalScaling * maximalScaling);
            XSizeDomain = ScaledDomain(boundingBox.DiffX(), minimalScaling, maximalScaling);
            YSizeDomain = ScaledDomain(boundingBox.DiffY(), minimalScaling, maximalScaling);
        }

        static Domain ScaledDomain(double inputValue, double minimalScaling, double maximalScaling)
        {
            return new Domain((long)Math.Floor(inputValue / maximalScaling), (long)Math.Ceiling(inputValue / minimalScaling));
        }
    }
}
