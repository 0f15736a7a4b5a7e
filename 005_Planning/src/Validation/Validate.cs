using System;
using Geometry;

namespace Planning.Validation
{
    /// <summary>
    /// Checks the (rotated) input boundary before library plans are fitted onto it.
    /// </summary>
    public static class Validate
    {
        // The apartment sizes the library covers, in the libraries' unit (GeometryUnits).
        const double minimalArea = 10 * GeometryUnits.PerSquareMetre;
        const double maximalArea = 250 * GeometryUnits.PerSquareMetre;

        /// <summary>
        /// Item1 tells whether plans can be fitted; Item2 is the message for the user.
        /// </summary>
        public static Tuple<bool, string> ValidateInput(PFPolygon boundary)
        {
            if (boundary.Points.Length < 4)
            {
                return Tuple.Create(false, "The boundary needs at least four corners.");
            }
            if (!boundary.AxisAligned())
            {
                return Tuple.Create(false, "The boundary must be orthogonal.");
            }

            var area = Math.Abs(boundary.Area());
            if (area < minimalArea)
            {
                return Tuple.Create(false, "The boundary is too small: it needs at least 10 m².");
            }
            if (area > maximalArea)
            {
                return Tuple.Create(false, "The boundary is too large: it may have at most 250 m².");
            }

            return Tuple.Create(true, "");
        }
    }
}
