/*
 * Visits every element position of an array of any rank, calling the action with the array and the
 * current index tuple. ForEach drives an ArrayTraverse cursor that steps through indices like an
 * odometer, with the first dimension changing fastest: a 2x3 array goes
 * (0,0),(1,0),(0,1),(1,1),(0,2),(1,2).
 */
using System;

namespace Utils.ArrayExtensions
{
    public static class ArrayExtensions
    {
        public static void ForEach(this Array array, Action<Array, int[]> action)
        {
            // Without this guard an empty array would still get one call at all-zero indices.
            if (array.LongLength == 0) return;
            ArrayTraverse walker = new ArrayTraverse(array);
            // The same Position array is passed on every call and changed in place by Step, so an
            // action that keeps indices must copy them.
            do action(array, walker.Position);
            while (walker.Step());
        }
    }
    internal class ArrayTraverse
    {
        public int[] Position;
        private int[] maxLengths;

        public ArrayTraverse(Array array)
        {
            maxLengths = new int[array.Rank];
            for (int i = 0; i < array.Rank; ++i)
            {
                maxLengths[i] = array.GetLength(i) - 1;
            }
            Position = new int[array.Rank];
        }

        public bool Step()
        {
            for (int i = 0; i < Position.Length; ++i)
            {
                if (Position[i] < maxLengths[i])
                {
                    Position[i]++;
                    for (int j = 0; j < i; j++)
                    {
                        Position[j] = 0;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
