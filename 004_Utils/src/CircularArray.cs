/*
 * A List whose GetSubArray yields items from start up to end exclusive, taking every index modulo
 * Count, so GetSubArray(-1, 2) on three items yields the last, first and second.
 */
using System.Collections.Generic;

namespace Utils;

public class CircularArray<T> : List<T>
{
    public IEnumerable<T> GetSubArray(int start, int end)
    {
        for(int i = start; i<end;i++)
        {
            yield return this[Mod(i, Count)];
        }
    }

    static int Mod (int i, int n) {
        return (i % n + n) % n;
    }
}
