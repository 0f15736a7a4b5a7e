/*
 * Plain-double helpers for 2D angles, distances and the cross-product determinant, which Geo wraps
 * for IntPoint arguments.
 */
using System;

namespace Geometry
{
    public static class GenericUtils
    {
        // Make sure it's positive and in range [0, 90) degrees
        public static double EnsurePositiveAngle(double angle)
        {
            // Example: -π/4 becomes 7π/4 after adding 2π, and 7π/4 mod π/2 leaves π/4.
            return Math.Abs(angle + 2 * Math.PI) % (Math.PI / 2);
        }

        /// <summary>
        /// Gives the signed angle from a to b in (-π, π] as atan2(cross, dot). For example, a=(1,0)
        /// and b=(0,1) give det 1, dot 0 and π/2.
        /// </summary>
        public static double AngleBetween(double aX, double aY, double bX, double bY)
        {
            var det = Determinant(aX, aY, bX, bY);
            var dot = aX * bX + aY * bY;
            return Math.Atan2(det, dot);
        }

        /// <summary>
        /// Gives the counterclockwise angle at p1 from ray p1→p2 to ray p1→p3. The difference of
        /// two atan2 values lies in (-2π, 2π), so adding 2π once puts it in [0, 2π).
        /// </summary>
        public static double Angle(double p1x, double p1y, double p2x, double p2y, double p3x, double p3y)
        {
            var a1 = p2x - p1x;
            var b1 = p2y - p1y;
            var a2 = p3x - p1x;
            var b2 = p3y - p1y;
            var angle = Math.Atan2(b2, a2) - Math.Atan2(b1, a1);
            if (angle < 0) { angle += 2 * Math.PI; }
            return angle;
        }

        public static double Distance(double aX, double aY, double bX, double bY)
        {
            return Math.Sqrt(Math.Pow(bX - aX, 2) + Math.Pow(bY - aY, 2));
        }

        public static double Determinant(double x1, double y1, double x2, double y2)
        {
            return x1 * y2 - x2 * y1;
        }
    }
}
