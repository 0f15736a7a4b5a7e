/*
 * Equality for double arrays via Common.AlmostEquals; the constant zero hash makes hashed
 * collections call Equals for each candidate.
 */
using System.Collections.Generic;

namespace Utils.Comparers
{
    public class ToleranceEqualityComparer : IEqualityComparer<double[]>
    {
        public bool Equals(double[] a, double[] b)
        {
            return Common.AlmostEquals(a, b);
        }

        public int GetHashCode(double[] obj)
        {
            return 0;
        }
    }
}
