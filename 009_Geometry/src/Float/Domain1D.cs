/*
 * Models a closed numeric interval from Min to Max and supports building, splitting, intersecting
 * and subtracting intervals. Intersection and subtraction first test overlap with a strict
 * inequality, so intervals that only touch at an end count as disjoint. They then pick one of the
 * containment or partial-overlap cases. The list form of Subtract merges the removed intervals
 * through MultiDomain.UnionDomains, then cuts each merged piece out of every remaining fragment in
 * turn.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ClipperLib;
using Utils;

namespace Geometry.Float
{
    public class Domain1D
    {
        public double Min { get; set; }
        public double Max { get; set; }

        public Domain1D()
        {
        }

        public Domain1D(double min, double max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// The sequence is enumerated twice, once for each bound, and an empty sequence makes Min
        /// throw.
        /// </summary>
        public Domain1D(IEnumerable<double> values)
        {
            Min = values.Min();
            Max = values.Max();
        }

        public Domain1D(Domain1D a, Domain1D b)
        {
            Min = Math.Min(a.Min, b.Min);
            Max = Math.Max(a.Max, b.Max);
        }

        public double Range()
        {
            return Max - Min;
        }

        /// <summary>
        /// With center 10 and percentageOffset 0.2 the result is 8 to 12.
        /// </summary>
        public static Domain1D FromCenter(double center, double percentageOffset)
        {
            return new Domain1D(center * (1 - percentageOffset), center * (1 + percentageOffset));
        }

        /// <summary>
        /// Each piece has width Range()/n and starts where the previous one ends; for 0 to 10 and n
        /// = 4 the pieces are 0–2.5, 2.5–5, 5–7.5 and 7.5–10.
        /// </summary>
        public Domain1D[] Split(int n)
        {
            var increment = Range() / n;
            var result = new Domain1D[n];

            for (var i = 0; i < n; i++)
            {
                var a = Min + (increment * i);
                var b = Min + (increment * (i + 1));
                result[i] = new Domain1D(a, b);
            }

            return result;
        }

        /// <summary>
        /// Lazily yields only intersections whose width is not near zero, so touching or disjoint
        /// domains are left out.
        /// </summary>
        public IEnumerable<Domain1D> Intersection(List<Domain1D> domains)
        {
            foreach (var domain in domains)
            {
                var intersection = Intersection(domain);
                if (!intersection.Empty())
                {
                    yield return intersection;
                }
            }
        }

        private bool Empty()
        {
            return Range().AlmostEqualsZero();
        }

        public Domain1D Intersection(Domain1D other)
        {
            if (!Overlaps(other))
            {
                // The default instance spans 0 to 0, which Empty reports as empty.
                return new Domain1D();
            }

            if (other.Contains(this))
            {
                return this;
            }

            if (Contains(other))
            {
                return other;
            }

            // Here the other domain sticks out on the low side: this 3 to 8 with other 0 to 5
            // gives 3 to 5. The fall-through case is overlap on the high side.
            if (other.Min <= Min && other.Max < Max)
            {
                return new Domain1D(Min, other.Max);
            }

            return new Domain1D(other.Min, Max);
        }

        private bool Contains(Domain1D other)
        {
            return Min <= other.Min && Max >= other.Max;
        }

        private bool Overlaps(Domain1D other)
        {
            var unionDomain = new Domain1D(this, other);
            // Two intervals overlap when their hull is shorter than their summed widths: 0–5 and
            // 3–8 give 8 < 10, while 0–1 and 1–2 give 2, which is not less than 2.
            return unionDomain.Range() < Range() + other.Range();
        }

        public List<Domain1D> Subtract(List<Domain1D> others)
        {
            // Starts from this whole domain; each merged piece of others replaces the list with
            // what survives cutting that piece from every fragment.
            var result = new List<Domain1D> { this };
            if (!others.Any())
            {
                return result;
            }

            foreach (var other in MultiDomain.UnionDomains(others).ToList())
            {
                var newResult = new List<Domain1D>();
                foreach (var d in result)
                {
                    newResult.AddRange(d.Subtract(other));
                }

                result = newResult;
            }

            return result;
        }

        public List<Domain1D> Subtract(Domain1D other)
        {
            if (!Overlaps(other))
            {
                return new List<Domain1D> { this };
            }

            // Strict containment is required to split in two, so a removed piece sharing an end
            // with this domain falls to the one-sided cases; 0–10 minus 3–4 gives 0–3 and 4–10.
            if (FullyContains(other))
            {
                return new List<Domain1D> { new Domain1D(Min, other.Min), new Domain1D(other.Max, Max) };
            }

            if (other.Contains(this))
            {
                return new List<Domain1D>();
            }

            // 0–10 minus 0–4 reaches this branch and keeps 4–10; overlap on the high side, such as
            // 6–10, falls through and keeps 0–6.
            if (other.Min <= Min && other.Max < Max)
            {
                return new List<Domain1D> { new Domain1D(other.Max, Max) };
            }

            return new List<Domain1D> { new Domain1D(Min, other.Min) };
        }

        private bool FullyContains(Domain1D other)
        {
            return Min < other.Min && Max > other.Max;
        }
    }
}
