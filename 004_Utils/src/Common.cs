/*
 * Independent extension and static helpers, grouped loosely by purpose. Numeric helpers round,
 * clamp and compare doubles within a tolerance; EqualDoubles, with a default tolerance of
 * 0.000001, underlies AlmostEquals, Normalize and the array comparison. Collection helpers wrap
 * indexes, pair, chunk, rotate, bin, sort by keys and build one-hot encodings, and others pack
 * bits into a ushort or read and write properties by name through reflection. The only shared
 * state is the bytesInInt constant. Several helpers return a sentinel on empty input instead of
 * throwing: -1 for indexes, and double.MaxValue or double.MinValue for MinIfAny and MaxIfAny.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Utils;

public static class Common
{
        public const int bytesInInt = 4;

        /// <summary>
        /// Returns double.MaxValue for an empty sequence, so callers can compare against it without
        /// catching the InvalidOperationException that Min throws; the sequence is enumerated
        /// twice, once by None and once by Min.
        /// </summary>
        public static double MinIfAny<T>(this IEnumerable<T> iEnumerable, Func<T, double> selector)
        {
            if (iEnumerable.None())
                return double.MaxValue;
            return iEnumerable.Min(selector);
        }
        /// <summary>
        /// Mirror of MinIfAny: an empty sequence yields double.MinValue.
        /// </summary>
        public static double MaxIfAny<T>(this IEnumerable<T> iEnumerable, Func<T, double> selector)
        {
            if (iEnumerable.None())
                return double.MinValue;
            return iEnumerable.Max(selector);
        }
        /// <summary>
        /// Builds a domain from value scaled down and up by the fraction, so value 200 with 0.1
        /// gives 180 to 220; Domain orders its ends, so a negative offset gives the same domain.
        /// </summary>
        public static Domain DomainFromCenter(long value, double percentageOffset)
        {
            var vb = (value * (1 + percentageOffset)).ToRoundedLong();
            var va = (value * (1 - percentageOffset)).ToRoundedLong();
            return new Domain(va, vb);
        }
        /// <summary>
        /// Math.Round with no mode rounds midpoints to the even neighbour, so 2.5 becomes 2 and 3.5
        /// becomes 4; the int and byte versions below round the same way.
        /// </summary>
        public static long ToRoundedLong(this double value)
        {
            return (long)(Math.Round(value));
        }
        public static int ToRoundedInt(this double d)
        {
            return ((int)Math.Round(d));
        }
        public static byte ToRoundedByte(this double d)
        {
            return ((byte)Math.Round(d));
        }
        public static double ToDouble(this int i)
        {
            return (double)i;
        }
        public static bool AlmostEquals(this double a, double b)
        {
            return EqualDoubles(a, b);
        }
        public static bool AlmostEquals(this double a, double b, double epsilon)
        {
            return EqualDoubles(a, b, epsilon);
        }
        /// <summary>
        /// Keeps the first value of each cluster in input order, comparing each new value only with
        /// the values already kept. With epsilon 1, the input 0, 0.6, 1.2 keeps 0 and 1.2, because
        /// 0.6 is within 1 of 0 and 1.2 is not.
        /// </summary>
        public static List<double> DistinctWithEpsilon(this IEnumerable<double> values, double epsilon)
        {
            List<double> distinctValues = new List<double>();

            foreach (var value in values)
            {
                if (!distinctValues.Any(d => d.AlmostEquals(value, epsilon)))
                {
                    distinctValues.Add(value);
                }
            }
            
            return distinctValues;
        }
        /// <summary>
        /// The upper bound is exclusive: Steps(0, 10, 3) yields 0, 3, 6 and 9.
        /// </summary>
        public static IEnumerable<int> Steps(int min, int max, int stepSize)
        {
            for (var i = min; i < max; i+=stepSize)
            {
                yield return i;
            }
        }
        public static bool None<T>(this IEnumerable<T> iEnumerable)
        {
            return !iEnumerable.Any();
        }
        public static bool None<T>(this IEnumerable<T> iEnumerable, Func<T, bool> predicate)
        {
            return !iEnumerable.Any(predicate);
        }
        public static void RemoveLast<T>(this IList<T> collection)
        {
            if (collection.Any())
                collection.RemoveAt(collection.Count-1);
        }
        public static byte[] ToByteArray(this double[] array)
        {
            byte[] bytes = new byte[array.Length];
            for(int i = 0; i < array.Length; i++)
            {
                bytes[i] = array[i].ToRoundedByte();
            }
            return bytes;
        }
        /// <summary>
        /// Lazy: indexes are read only while the result is enumerated, and each one yields
        /// collection[index], so repeated indexes and any order are allowed.
        /// </summary>
        public static IEnumerable<T> SelectByIndexes<T>(this IList<T> collection, IEnumerable<int> indexes)
        {
            foreach (var index in indexes)
            {
                yield return collection[index];
            }
        }
        /// <summary>
        /// BitArray stores bits[i] as bit i, and CopyTo packs bit 0 into the lowest bit of the
        /// first byte. BitConverter then reads the two bytes in machine byte order, so on
        /// little-endian hardware {true, false, true} gives 5. Arrays with more than 16 entries
        /// don't fit the two-byte buffer, and CopyTo throws.
        /// </summary>
        public static ushort ToUShort(this bool[] bits) {
            var a = new BitArray(bits);
            var bytes = new byte[2]; 
            a.CopyTo(bytes, 0);
            return BitConverter.ToUInt16(bytes, 0);
        }
        public static bool[] ToBoolArray(this ushort u)
        {
            // Inverse of ToUShort: bits[i] is bit i counting from the least significant, so 5
            // gives true, false, true followed by thirteen false.
            var bits = new bool[16];
            for(int i = 0; i < 16; i++){
                bits[i] = ((u >> i) & 1) == 1;
            }
            return bits;
        }
        public static int ToInt(this bool b)
        {
            return (b ? 1 : 0);
        }
        public static string RemoveSafely(this string s, int index)
        {
            // Cuts the string down to its first index characters when it is longer, so "hello"
            // with 3 gives "hel"; strings of length index or shorter come back unchanged.
            return s.Length > index ? s.Remove(index) : s;
        }
        public static void Populate<T>(this T[] arr, T value )
        {
            for (int i = 0; i < arr.Length; i++ )
            {
                arr[i] = value;
            }
        }
        /// <summary>
        /// Yields each consecutive pair, so a, b, c gives (a, b) and (b, c), and fewer than two
        /// items yield nothing. The isFirst flag, not a check against default(T), keeps a first
        /// item that equals default from being skipped.
        /// </summary>
        public static IEnumerable<Tuple<T, T>> Pairs<T>(this IEnumerable<T> iEnumerable)
        {
            var previous = default(T);
            var isFirst = true;
            foreach (var next in iEnumerable)
            {
                if (!isFirst)
                    yield return Tuple.Create(previous, next);
                previous = next;
                isFirst = false;
            }
        }
        /// <summary>
        /// Counts the values into binCount equal-width bins between the list's minimum and maximum;
        /// an empty list throws at Min.
        /// </summary>
        public static int[] Bin(List<double> values, int binCount)
        {
            var counts = new int[binCount];
            var valueLower = values.Min();
            // The floor of 0.000001 avoids a division by zero when all values are equal; every
            // value then lands in bin 0.
            var valueDomain = Math.Max(values.Max()-valueLower, 0.000001);
            foreach (var value in values)
            {
                var valueIndex = (int)Math.Floor((value-valueLower)/ valueDomain * counts.Length);
                // The maximum maps to index binCount, one past the end, so it is clamped into the
                // last bin. Values 0, 5, 10 with two bins map to indexes 0, 1 and 2→1, giving
                // counts [1, 2].
                valueIndex = Math.Min(valueIndex, counts.Length - 1);
                counts[valueIndex]++;
            }

            return counts;
        }
        /// <summary>
        /// Array.Sort(keys, items) reorders the copied items together with their keys in ascending
        /// key order, so items a, b, c with keys 3, 1, 2 give b, c, a; reverse then gives
        /// descending order. Array.Sort is unstable, so items with equal keys may come out in any
        /// order.
        /// </summary>
        public static List<T> SortListByOtherList<T>(this IEnumerable<T> toSort, IEnumerable<double> sorter, bool reverse = false)
        {
            var sorterArray = sorter.ToArray();
            var toSortArray = toSort.ToArray();
            Array.Sort(sorterArray, toSortArray);
            if(reverse)
            {
                toSortArray = toSortArray.Reverse().ToArray();
            }
            return toSortArray.ToList();

        }
        public static int[] DeepCopyArray(this int[] arr)
        {
            var newArr = new int[arr.Length];
            for (int i = 0; i < arr.Length; i++) {
                newArr[i] = arr[i];
            }

            return newArr;
        }
        public static string[] DeepCopyArray(this string[] arr)
        {
            return arr.Select(a => (string)a.Clone()).ToArray();
        }
        public static T[] DeepCopyArray<T>(this T[] arr) where T : unmanaged
        {
            var newArr = new T[arr.Length];
            for(int i = 0; i < arr.Length; i++)
            {
                newArr[i] = arr[i];
            }

            return newArr;
        }
        /// <summary>
        /// Snaps to the nearest multiple of snappingDistance: 17 with 5 gives 3.4, which rounds to
        /// 3, so 15. A midpoint rounds to even, so 25 with 10 gives 2.5, which rounds to 2, so 20.
        /// </summary>
        public static long NearestValue(long value, long snappingDistance)
        {
            var rounded = (long)Math.Round((double)value / snappingDistance);
            return rounded * snappingDistance;
        }
        /// <summary>
        /// Clamps into [minValue, maxValue], then maps that range linearly onto [-1, 1]: 5 in 0..10
        /// gives 0.5 * 2 - 1 = 0. A range within the 0.000001 tolerance of zero returns -1 instead
        /// of dividing.
        /// </summary>
        public static double Normalize(double value, double minValue, double maxValue)
        {
            value = CapValue(value, minValue, maxValue);
            var range = maxValue - minValue;
            if (!EqualDoubles(range, 0))
                return (value - minValue) / range * 2 - 1;
            return -1;
        }
        public static bool AlmostEquals(this double[] a, double[] b)
        {
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (!EqualDoubles(a[i], b[i]))
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Both bounds are strict, so values exactly one tolerance apart are not equal.
        /// </summary>
        public static bool EqualDoubles(this double a, double b)
        {
            return b > (a - 0.000001) && b < (a + 0.000001);
        }
        public static bool AlmostEqualsZero(this double d)
        {
            return EqualDoubles(d, 0);
        }
        public static bool AlmostEqualsZero(this double d, double epsilon)
        {
            return EqualDoubles(d, 0, epsilon);
        }
        public static bool EqualDoubles(this double a, double b, double tolerance)
        {
            return b > (a - tolerance) && b < (a + tolerance);
        }
        public static void SwapValues<T>(this T[] source, long index1, long index2)
        {
            var temp = source[index1];
            source[index1] = source[index2];
            source[index2] = temp;
        }
        public static T CapValue<T>(this T value, T minDomain, T maxDomain) where T : IComparable
        {
            if (value.CompareTo(minDomain) < 0)
                return minDomain;
            if (value.CompareTo(maxDomain) > 0)
                return maxDomain;
            return value;
        }
        public static double[] OneHot(int index, int length)
        {
            var newArr = new double[length];
            newArr[index] = 1;
            return newArr;
        }
        /// <summary>
        /// Emits 1 for each element that valueToSearch.Equals and 0 for the rest, one entry per
        /// element, so repeated matching values give several ones.
        /// </summary>
        public static IEnumerable<double> OneHot<T>(T valueToSearch, Array values)
        {
            var oneHotEncoding = new List<double>();
            foreach (var val in values)
            {
                if (valueToSearch.Equals(val))
                    oneHotEncoding.Add(1);
                else
                    oneHotEncoding.Add(0);
            }

            return oneHotEncoding;
        }
        /// <summary>
        /// Byte version of the encoding; unmatched positions keep the array's default of 0.
        /// </summary>
        public static byte[] OneHotToByte<T>(T valueToSearch, T[] values)
        {
            var oneHotEncoding = new byte[values.Length];
            for(int i = 0; i < values.Length; i++)
            {
                if (valueToSearch.Equals(values[i]))
                    oneHotEncoding[i] = 1;
            }

            return oneHotEncoding;
        }
        public static int DayInt()
        {
            return DayInt(DateTime.Now);
        }
        /// <summary>
        /// Whole days elapsed since a fixed reference day, truncated toward zero by the int cast;
        /// days before it give zero or negative values.
        /// </summary>
        public static int DayInt(DateTime date)
        {
            return (int)(date - new DateTime(2020, 1, 1)).TotalDays;
        }

        /// <summary>
        /// Wraps only when the next index equals count exactly, so 4 with count 5 gives 0.
        /// </summary>
        public static int NextIndexWrap(this int currentIndex, int count)
        {
            var next = currentIndex + 1;
            return next != count ? next : 0;
        }
        /// <summary>
        /// C# % keeps the sign of its left operand, so a negative sum gives a negative index; 3
        /// with offset 4 and count 5 gives 2.
        /// </summary>
        public static int NextIndexWrap(int currentIndex, int count, int offset)
        {
            return (currentIndex + offset) % count;
        }

        /// <summary>
        /// Index 0 wraps to count - 1; any other index just decreases by one.
        /// </summary>
        public static int PrevIndexWrap(int currentIndex, int count)
        {
            return currentIndex == 0 ? (count - 1) : currentIndex - 1;
        }
        /// <summary>
        /// Returns the wrapped neighbour: after the last element comes the first, and Prev of index
        /// 0 is the last.
        /// </summary>
        public static T Next<T>(this IReadOnlyList<T> iReadOnlyList, int currentIndex)
        {
            var next = NextIndexWrap(currentIndex, iReadOnlyList.Count());
            return iReadOnlyList[next];
        }
        public static T Prev<T>(this IReadOnlyList<T> iReadOnlyList, int currentIndex)
        {

            var prev = PrevIndexWrap(currentIndex, iReadOnlyList.Count());
            return iReadOnlyList[prev];
        }
        /// <summary>
        /// Returns the index of the first maximum, because only strictly greater values replace it.
        /// The maxIndex == -1 test makes the first element win whatever the default(T) it was
        /// compared with. Empty input gives -1.
        /// </summary>
        public static int MaxIndex<T>(this IEnumerable<T> sequence)
            where T : IComparable<T>
        {
            var maxIndex = -1;
            var maxValue = default(T); // Immediately overwritten anyway

            var index = 0;
            foreach (var value in sequence)
            {
                if (value.CompareTo(maxValue) > 0 || maxIndex == -1)
                {
                    maxIndex = index;
                    maxValue = value;
                }

                index++;
            }

            return maxIndex;
        }
        /// <summary>
        /// Same contract as MaxIndex for the minimum, with an optional comparer: -1 on empty input,
        /// the earliest index on ties. Seeding from the first element means no default value is
        /// ever compared.
        /// </summary>
        public static int MinIndex<T>(
            this IEnumerable<T> source,
            IComparer<T> comparer = null)
        {
            comparer ??= Comparer<T>.Default;
            using (var iterator = source.GetEnumerator())
            {
                if (!iterator.MoveNext())
                    return -1;

                var minIndex = 0;
                var min = iterator.Current;
                var index = 0;

                while (iterator.MoveNext())
                {
                    ++index;
                    if (comparer.Compare(iterator.Current,  min) < 0)
                    {
                        minIndex = index;
                        min = iterator.Current;
                    }
                }

                return minIndex;
            }
        }
        public static int FindIndex<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            var i = 0;
            foreach (var item in items)
            {
                if (predicate.Invoke(item))
                    return i;
                i++;
            }
            return -1;
        }
        public static void SafeAdd<T1, T2>(this T1 items, T2 itemToAdd) where T1 : ICollection<T2>, new()
        {
            if (items == null)
                items = new T1();
            items.Add(itemToAdd);
        }
        public static void SafeAdd<T1, T2>(this T1 items, IEnumerable<T2> itemsToAdd) where T1 : ICollection<T2>, new()
        {
            foreach (var itemToAdd in itemsToAdd)
            {
                SafeAdd(items, itemToAdd);
            }
        }
        /// <summary>
        /// Trims the list in place to at most count items; a shorter list is left unchanged.
        /// </summary>
        public static void Cap<T>(this List<T> list, int count)
        {
            if (list.Count > count)
                list.RemoveRange(count, list.Count - count);
        }
        /// <summary>
        /// Holds each item back until MoveNext shows that another follows, so the last item is
        /// never yielded; empty and single-item sources yield nothing.
        /// </summary>
        public static IEnumerable<T> TakeAllButLast<T>(this IEnumerable<T> source)
        {
            var it = source.GetEnumerator();
            var hasRemainingItems = false;
            var isFirst = true;
            var item = default(T);

            do
            {
                hasRemainingItems = it.MoveNext();
                if (hasRemainingItems)
                {
                    if (!isFirst) yield return item;
                    item = it.Current;
                    isFirst = false;
                }
            } while (hasRemainingItems);
        }
        /// <summary>
        /// Reads a public instance property by name through reflection. An unknown name gives null
        /// instead of throwing, and SetValueProperty likewise does nothing for unknown names.
        /// </summary>
        public static object GetValueProperty(this object instance, string propertyName)
        {
            return instance.GetPropertyInfo(propertyName)?.GetValue(instance);
        }
        public static void SetValueProperty(this object instance, string propertyName, object value)
        {
            instance.GetPropertyInfo(propertyName)?.SetValue(instance, value);
        }
        static PropertyInfo GetPropertyInfo(this object instance, string propertyName)
        {
            return instance.GetType().GetProperty(propertyName);
        }
        public static T[] ConcatenateArrays<T>(this IEnumerable<T[]> arrays)
        {
            return arrays.SelectMany(a => a).ToArray();
        }
        public static T[] ConcatenateArrays<T>(T[] a, T[] b)
        {
            return a.Concat(b).ToArray();
        }
        public static List<T> ConcatenateLists<T>(IEnumerable<List<T>> lists)
        {
            var combinedList = new List<T>();
            foreach (var list in lists)
            {
                combinedList.AddRange(list);
            }
            return combinedList;
        }
        /// <summary>
        /// Because the test is Distinct().Count() == 1, an empty sequence returns false and a
        /// single item returns true.
        /// </summary>
        public static bool AllSame<T>(this IEnumerable<T> list)
        {
            return list.Distinct().Count() == 1;
        }
        public static IEnumerable<T2> GetFlattenedValues<T1, T2>(this Dictionary<T1, T2[]> dictionary)
        {
            foreach (var values in dictionary.Values)
                foreach (var value in values)
                    yield return value;
        }
        /// <summary>
        /// When size exceeds the length, the same array is returned rather than a copy. Otherwise a
        /// new array of the first size items is built, even when size equals the length.
        /// </summary>
        public static T[] Cap<T>(this T[] array, int size)
        {
            if (size > array.Length)
                return array;
            var newArray = new T[size];
            for (var i = 0; i < size; i++)
            {
                newArray[i] = array[i];
            }

            return newArray;
        }
        public static string WrapInQuotes(this string toWrap)
        {
            return "\"" + toWrap + "\"";
        }
        public static void MapForLoop<T>(this T[] array, Func<T, T> func)
        {
            for(int i = 0; i < array.Length; i++)
                array[i] = func.Invoke(array[i]);
        }
        public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> iEnumerable)
        {
            return iEnumerable.SelectMany(i => i);
        }
        /// <summary>
        /// Matching keys are collected into a list first, so removal doesn't change the dictionary
        /// while its Keys are being enumerated.
        /// </summary>
        public static void RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dict,
                                                            Func<TValue, bool> predicate)
        {
            foreach (var key in dict.Keys.Where(k => predicate(dict[k])).ToList())
                dict.Remove(key);
        }
        public static HashSet<T> UnionMultiple<T>(this IEnumerable<HashSet<T>> multiple)
        {
            var unioned = new HashSet<T>();
            foreach (var item in multiple)
            {
                unioned.UnionWith(item);
            }
            return unioned;
        }
        public static int IndexOfLastElement<T>(this IReadOnlyCollection<T> values)
        {
            return values.Count - 1;
        }
        public static T[] ToFlattenedArray<T>(this IEnumerable<IEnumerable<T>> iEnumerable)
        {
            return iEnumerable.Flatten().ToArray();
        }
        /// <summary>
        /// Produces ordered selections of length items without reuse: 1, 2, 3 with length 2 gives
        /// six sequences, such as 1,2 and 2,1. Reuse is checked by value with Contains, so equal
        /// values in the list count as one, and 1, 1 with length 2 gives none. Results are built
        /// lazily by recursion from length - 1.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GetPermutations<T>(this IEnumerable<T> list, int length)
        {
            if (length == 1) return list.Select(t => new[]{t});

            return (from t in GetPermutations(list, length - 1)
                from t2 in list.Where(e => !t.Contains(e))
                select t.Concat(new[] { t2 }));
        }
        public static List<T> ListFromSingleElement<T>(T element)
        {
            return new List<T> {element};
        }
        public static int[] RangeArrayFromCount(int count)
        {
            var range = new int[count];
            for (int i = 0; i < count; i++)
            {
                range[i] = i;
            }

            return range;
        }
        public static IEnumerable<int> RangeFromCount(int count)
        {
            return Enumerable.Range(0, count);
        }
        /// <summary>
        /// Returns the index of the first element nearest to value, because only strictly smaller
        /// differences replace it; a null or empty list gives -1.
        /// </summary>
        public static int IndexNearest(this IList<double> list, double value)
        {
            if (list == null || list.Count == 0)
                return -1;

            var nearestIndex = 0;
            var nearestDifference = Math.Abs(list[0] - value);

            for (var i = 1; i < list.Count; i++)
            {
                var difference = Math.Abs(list[i] - value);
                if (difference >= nearestDifference) continue;
                nearestDifference = difference;
                nearestIndex = i;
            }

            return nearestIndex;
        }
        /// <summary>
        /// Lists every contiguous run of integers within start..end inclusive: 2..4 gives [2],
        /// [2,3], [2,3,4], [3], [3,4], [4], that is n(n+1)/2 runs for n values. The last outer
        /// pass, where startIndex equals rangeLength, adds nothing because its inner loop doesn't
        /// run.
        /// </summary>
        public static List<List<int>> GetAllDomainsEndsInclusive(int start, int end)
        {
            var allPossibleDomains = new List<List<int>>();
            var rangeLength = end - start + 1;
            for (var startIndex = 0; startIndex <= rangeLength; startIndex++)
            {
                for (var currentLength = 1; currentLength <= (rangeLength - startIndex); currentLength++)
                {
                    var currentRange = Enumerable.Range(start+startIndex, currentLength).ToList();
                    allPossibleDomains.Add(currentRange);
                }
            }

            return allPossibleDomains;
        }
        /// <summary>
        /// Slices source into consecutive chunks of the given sizes: five items with sizes 2, 2, 2
        /// give chunks of 2, 2 and a short final 1. Enumeration stops once the source is used up,
        /// so extra sizes are ignored, and sizes that sum short leave the remaining items out.
        /// </summary>
        public static IEnumerable<T[]> ChunkBySizes<T>(this T[] source, IEnumerable<int> sizes)
        {
            var index = 0;

            foreach (var size in sizes)
            {
                var chunk = source.Skip(index).Take(size).ToArray();
                yield return chunk;
                index += size;
                if (index >= source.Length) break;
            }
        }
        /// <summary>
        /// Counts by the runtime type of each element, not by T, so each derived type gets its own
        /// entry.
        /// </summary>
        public static Dictionary<Type, int> CreateTypeCountDictionary<T>(this IEnumerable<T> ienumerable)
        {
            var dict = new Dictionary<Type, int>();
            foreach (var element in ienumerable)
            {
                var type = element.GetType();
                if(dict.ContainsKey(type))
                    dict[type] += 1;
                else
                    dict[type] = 1;
            }

            return dict;
        }
        /// <summary>
        /// Rotates left by shift: a, b, c, d with shift 1 gives b, c, d, a. The source is
        /// enumerated twice.
        /// </summary>
        public static IEnumerable<T> CreateShiftedWrapped<T>(this IEnumerable<T> source, int shift)
        {
            return source.Skip(shift).Concat(source.Take(shift));
        }
        /// <summary>
        /// The column count comes from the first row, so every row needs at least that many items,
        /// and an empty outer array throws at source[0].
        /// </summary>
        public static T[][] Transpose<T>(this T[][] source)
        {
            var rowCount = source.Length;
            var colCount = source[0].Length;

            var transposed = new T[colCount][];
            for (var c = 0; c < colCount; c++)
            {
                transposed[c] = new T[rowCount];
                for (var r = 0; r < rowCount; r++)
                {
                    transposed[c][r] = source[r][c];
                }
            }

            return transposed;
        }
        /// <summary>
        /// Values are compared with the string == operator. Once the counts match, finding every
        /// key of dict1 in dict2 with the same value is enough for the two to be equal.
        /// </summary>
        public static bool DictionariesAreEqual(Dictionary<string, string> dict1, Dictionary<string, string> dict2)
        {
            if (dict1.Count != dict2.Count)
                return false;

            foreach (var kvp in dict1)
            {
                var key = kvp.Key;
                var value1 = kvp.Value;

                if (!dict2.TryGetValue(key, out var value2) || value1 != value2)
                {
                    return false;
                }
            }

            return true;
        }
}
