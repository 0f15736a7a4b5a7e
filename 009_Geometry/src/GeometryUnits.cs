using System;

namespace Geometry
{
    public static class GeometryUnits
    {
        public const int PerMillimetre = 1000;
        public const int PerMetre = 1000000;
        /// <summary>
        /// Cast to double before multiplying so the product (10^12) does not overflow int
        /// arithmetic.
        /// </summary>
        public const double PerSquareMetre = PerMetre * (double)PerMetre;

        public static int Millimetres(double value)
        {
            // Throws OverflowException above about 2,147,483 mm; 1.2345 mm becomes 1235 units.
            return checked((int)Math.Round(value * PerMillimetre));
        }

        public static long Metres(double value)
        {
            // Long range fits far larger metre values; 0.5 m becomes 500000 units.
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
