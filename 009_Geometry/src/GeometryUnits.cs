using System;

namespace Geometry
{
    public static class GeometryUnits
    {
        // One unit is one millimetre, the unit of 006 and 005 that the engine hands its geometry to.
        public const int PerMillimetre = 1;
        public const int PerMetre = 1000;
        /// <summary>
        /// Cast to double before multiplying so the product (10^6 here) cannot overflow int
        /// arithmetic.
        /// </summary>
        public const double PerSquareMetre = PerMetre * (double)PerMetre;

        public static int Millimetres(double value)
        {
            // Throws OverflowException above int range; 1.6 mm becomes 2 units.
            return checked((int)Math.Round(value * PerMillimetre));
        }

        public static long Metres(double value)
        {
            // Long range fits far larger metre values; 0.5 m becomes 500 units.
            return checked((long)Math.Round(value * PerMetre));
        }

        public static double ToMillimetres(double value)
        {
            return value / PerMillimetre;
        }

        public static double ToMetres(double value)
        {
            return value / PerMetre;
        }
    }
}
