/*
 * A closed integer interval [Va, Vb]; both constructors store the smaller end in Va. Overlaps,
 * Contains and FullyContains decide the cases in Subtract and Intersection, which return new
 * Domain objects, while Stretch, MirrorYZ and ExtendInAllDirections change the instance in place.
 * The list overload of Subtract passes the others through MultiDomain.UnionDomains, then subtracts
 * each result from every remaining piece.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils;

public class Domain
{
    public Domain(long vA, long vB)
    {
        Va = Math.Min(vA, vB);
        Vb = Math.Max(vA, vB);
    }
    public Domain(Domain a, Domain b)
    {
        Va = Math.Min(a.Va, b.Va);
        Vb = Math.Max(a.Vb, b.Vb);
    }
    public long Va { get; set; }
    public long Vb { get; set; }
    public long Range()
    {
        return Vb - Va;
    }
    public bool Empty()
    {
        return Range() == 0;
    }
    public bool Contains(long i)
    {
        return i >= Va && i <= Vb;
    }
    public bool FullyContains(long i)
    {
        return i > Va && i < Vb;
    }
    public bool FullyContains(Domain other)
    {
        return this.Va < other.Va && this.Vb > other.Vb;
    }
    public bool Contains(Domain other)
    {
        return Va <= other.Va && Vb >= other.Vb;
    }
    /// <summary>
    /// Two domains overlap when the hull of both is shorter than their summed lengths: [0,5] and
    /// [3,8] give 8 &lt; 10. Touching [0,5] and [5,10] give 10 &lt; 10, which is false, and a
    /// zero-length domain inside another doesn't overlap it either.
    /// </summary>
    public bool Overlaps(Domain other)
    {
        return new Domain(this, other).Range() < (this.Range() + other.Range());
    }
    public List<Domain> Subtract(Domain other)
    {
        if (!Overlaps(other))
        {
            return new List<Domain>{this};
        }

        // The two pieces keep other's ends as their own ends: [0,10] minus [3,5] gives [0,3] and
        // [5,10].
        if (FullyContains(other))
        {
            
            return new List<Domain>{new Domain(Va, other.Va), new Domain(other.Vb, Vb)};
        }

        if (other.Contains(this))
        {
            return new List<Domain>{};
        }
        
        // Here other covers the lower end, so only the part above other.Vb is kept; the final
        // return handles other covering the upper end.
        if (other.Va <= Va && other.Vb < Vb)
        {
            return new List<Domain>{new Domain(other.Vb, Vb)};
        }

        return new List<Domain>{new Domain(Va, other.Va)};
    }
    public List<Domain> Subtract(IEnumerable<Domain> others)
    {
        var current = new List<Domain>{this};
        if (!others.Any())
            return current;
        var orderedOthers = MultiDomain.UnionDomains(others);
        foreach (var other in orderedOthers.ToList())
        {
            var newCurrent = new List<Domain>();
            foreach (var cur in current)
            {
                newCurrent.AddRange(cur.Subtract(other));
            }
            current = newCurrent;
        }

        return current;
    }
    public Domain Intersection(Domain other)
    {
        // Input that doesn't overlap gives an empty [0, 0] domain, which the list overload below
        // filters out through Empty.
        if (!Overlaps(other))
            return new Domain(0, 0);
        if (other.Contains(this))
            return this;
        if (other.Va > Va && other.Vb < Vb)
            return other;
        if (other.Va <= Va && other.Vb < Vb)
            return new Domain(this.Va, other.Vb);
        return new Domain(other.Va, this.Vb);
    }
    public Domain[] Split(int n)
    {
        // Ends are rounded and neighbouring pieces share endpoints: [0,10] split into 3 gives
        // [0,3], [3,7] and [7,10].
        var range = (double)Range() / n;
        Domain[] list = new Domain[n];
        for (int i = 0; i < n; i++) {
            var va = Va + (range * i).ToRoundedLong();
            var vb = Va + (range * (i + 1)).ToRoundedLong();
            list[i] = new Domain(va, vb);
        }

        return list;
    }
    public IEnumerable<Domain> Intersection(List<Domain> domains)
    {
        foreach (var domain in domains)
        {
            var intersection = Intersection(domain);
            if (!intersection.Empty())
                yield return intersection;
        }
    }
    public double Center()
    {
        return (Va + Vb)/2.0;
    }
    public void Stretch(long value)
    {
        if (value < Va)
            this.Va = value;
        else if (value > Vb)
            this.Vb = value;
    }
    public bool Same(Domain other)
    {
        return Va == other.Va && Vb == other.Vb;
    }
    /// <summary>
    /// Reflects the domain through zero: [2,5] becomes [-5,-2].
    /// </summary>
    public void MirrorYZ()
    {
        var oldVb = Vb;
        Vb = -Va;
        Va = -oldVb;
    }
    public void ExtendInAllDirections(int size)
    {
        Va = Va - size;
        Vb = Vb + size;
    }
}
