/*
 * Decides whether two lists hold matching elements, using a caller-supplied comparer with a
 * tolerance, optionally allowing the second list to be rotated, reversed, or both. Circular checks
 * first collect candidate offsets where b matches a's first element, then confirm each candidate
 * with a full pass through SameWithOffset. CircularReflectedMatchIndex also reports which offset
 * matched and whether b had to be reversed. Lists of different lengths never match.
 */
using System.Collections;

namespace Utils;

public static class Similarity
{
    public const double defaultEpsilon = 0.00001;
    public static bool SameCircularReflected<T>(IReadOnlyList<T> a, IReadOnlyList<T> b, Func<T,T,double,bool> comparer, double epsilon = defaultEpsilon)
    {
        var reflectedB = b.Reverse().ToList();
		return SameCircular(a, b, comparer, epsilon) || SameCircular(a, reflectedB, comparer, epsilon);
    }

    // returns same, index, wasReflected
    public static Tuple<bool, int, bool> CircularReflectedMatchIndex<T>(IReadOnlyList<T> a, IReadOnlyList<T> b, Func<T,T,double,bool> comparer, double epsilon = defaultEpsilon)
    {
        var forwards = CircularMatchIndex(a, b, comparer, epsilon);
        if (forwards.Item1)
        {
            return Tuple.Create(true, forwards.Item2, false);
        }
        // reflect b, check again
        var reflectedB = b.Reverse().ToList();
        var reversed = CircularMatchIndex(a, reflectedB, comparer, epsilon);
        // Converts the offset found in reversed b back into a position in the original b; e.g. a
        // count of 4 and offset 1 give 4 - 1 - 1 = 2.
        int index = reflectedB.Count - reversed.Item2 - 1;
        return Tuple.Create(reversed.Item1, index, true);
    }

    // returns same, startIndex
    static Tuple<bool, int, bool> CircularMatchIndex<T>(IReadOnlyList<T> a, IReadOnlyList<T> b, Func<T,T,double,bool> comparer, double epsilon = defaultEpsilon)
    {
        if (a.Count != b.Count)
        {
            return Tuple.Create(false, 0, false);
        }
        foreach(var i in IndicesOfSame(a, b, comparer, epsilon))
        {
            if (SameWithOffset(a, b, comparer, i, epsilon))
            {
                return Tuple.Create(true, i, false);
            }
        }
        return Tuple.Create(false, 0, false);
    }

    public static bool SameReflected<T>(IReadOnlyList<T> a, IReadOnlyList<T> b, Func<T,T,double,bool> comparer, double epsilon = defaultEpsilon)
    {
        var reflectedB = b.Reverse().ToList();
		return Same(a, b, comparer, epsilon) || Same(a, reflectedB, comparer, epsilon);
    }

    public static bool Same<T>(IReadOnlyList<T> a, IReadOnlyList<T> b, Func<T,T,double,bool> comparer, double epsilon = defaultEpsilon)
    {
        if (a.Count != b.Count)
        {
            return false;
        }
        return SameWithSameLength(a,b,comparer, epsilon);
    }

    public static bool SameWithSameLength<T>(IReadOnlyList<T> a, IReadOnlyList<T> b, Func<T,T,double,bool> comparer, double epsilon = defaultEpsilon)
    {
        for (int i = 0; i < a.Count; i++)
        {
            if (!comparer(a[i], b[i], epsilon))
            {
                return false;
            }
        }
        return true;
    }

    public static bool SameCircular<T>(IReadOnlyList<T> a, IReadOnlyList<T> b, Func<T,T,double,bool> comparer, double epsilon = defaultEpsilon)
    {
        if (a.Count != b.Count)
        {
            return false;
        }

        foreach(var i in IndicesOfSame(a, b, comparer, epsilon))
        {
            if (SameWithOffset(a, b, comparer, i, epsilon))
            {
                return true;
            }
        }
        return false;
    }

    static bool SameWithOffset<T>(IReadOnlyList<T> a, IReadOnlyList<T> b, Func<T,T,double,bool> comparer, int startIndex, double epsilon = defaultEpsilon)
    {
        for (int i = 0; i < a.Count; i++)
        {
            // The index into b comes from Common.NextIndexWrap, applied to i, b's count and the
            // candidate start.
            var rotatedIndex = Common.NextIndexWrap(i, b.Count, startIndex); 
            if (!comparer(a[i], b[rotatedIndex], epsilon))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Yields every position in b whose element matches a[0]; with empty lists nothing is yielded,
    /// so the circular checks return false.
    /// </summary>
    static IEnumerable<int> IndicesOfSame<T>(IReadOnlyList<T> a, IReadOnlyList<T> b, Func<T,T,double,bool> comparer, double epsilon = defaultEpsilon)
    {
        for (int i = 0; i < a.Count; i++)
        {
            if (comparer(a[0], b[i], epsilon))
            {
                yield return i;
            }
        }
    }
}
