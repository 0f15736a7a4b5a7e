/*
 * Checks a boundary given as a list of points and returns whether it is usable, plus a message for
 * the user that is empty when it passes. Points are arrays whose third element is read as z.
 */
using System;
using System.Collections.Generic;

namespace Utils.InputFeedback
{
    public static class Feedback
    {
        private const string errorBoundaryTooBig = "The boundary is too big. Try a smaller boundary.";
        private const string errorBoundaryTooSmall = "The boundary is too small. Try a larger boundary.";
        private const string errorBoundaryNoArea = "The boundary has no area. Try a different boundary.";
        private const string errorNotOnXYPlane = "The boundary is not on a XY plane. Try redrawing the boundary on the XY plane.";
        private const string errorNotAxisAligned = "The boundary is not axis aligned. Try an axis-aligned boundary.";
        private const string errorNotClosed = "The boundary is not closed. Try a closed boundary.";
        private const string errorNotPolyline = "The boundary is not a polyline. Try a boundary without any curve segments";
        private const string warningBoundarySelfIntersecting = "The boundary is self-intersecting. Try redrawing the curve so it does not self intersect.";
        private const string warningNotAxisAligned = "Warning: the boundary is not axis aligned. Try an axis-aligned boundary for potentially better results.";

        public static Tuple<bool, string> OkPolygon(List<double[]> points)
        {
            // Checked first, so a list of fewer than three points reports no area before flatness
            // is tested.
            if (points.Count < 3)
            {
                return Tuple.Create(false, errorBoundaryNoArea);
            }

            if (!Flat(points))
                return Tuple.Create(false, errorNotOnXYPlane);

            return Tuple.Create(true, "");
        }


        private static bool Flat(List<double[]> points)
        {
            // Each z is compared with the first point's z, not the previous one, so steps of
            // 0.0000006 per point pass at the second point but fail at the third.
            double lastZ = 0;
            for (int i = 0; i < points.Count; i++)
            {
                if (i == 0)
                {
                    lastZ = points[i][2];
                    continue;
                }

                if (!EqualDoubles(lastZ, points[i][2]))
                    return false;
            }
            return true;
        }

        private static bool EqualDoubles(double a, double b)
        {
            // Strict bounds make the tolerance an open interval, so a difference of exactly
            // 0.000001 counts as unequal.
            if (b > a - 0.000001 && b < a + 0.000001)
                return true;
            return false;
        }

    }
}
