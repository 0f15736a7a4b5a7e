/*
 * Works on sets of Domain ranges, read through their Va and Vb bounds. UnionDomains sorts by Va
 * and merges overlapping or touching ranges. Both IntersectDomains overloads collect pairwise
 * intersections and then pass them through UnionDomains, so the results come back sorted and
 * merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Utils;

public static class MultiDomain
{
    /// <summary>
    /// With zero or one domain, the input is returned as it is. Otherwise, e.g. [1,3], [2,5], [7,8]
    /// become [1,5], [7,8]. Merging writes Vb on Domain objects taken from the input, so the
    /// caller's objects change.
    /// </summary>
    public static IEnumerable<Domain> UnionDomains(IEnumerable<Domain> domains)
    {
        if (domains.Count() <= 1)
        {
            return domains;
        }
        var sortedDomains = domains.OrderBy(d => d.Va).ToList();
        List<Domain> toReturn = new List<Domain>();
        foreach (var d in sortedDomains)
        {
            if (!toReturn.Any())
            {
                toReturn.Add(d);
            }
            else if (d.Va <= toReturn.Last().Vb)
            {
                toReturn.Last().Vb = Math.Max(toReturn.Last().Vb, d.Vb);
            }
            else if (d.Va > toReturn.Last().Vb)
            {
                toReturn.Add(d);
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Intersects every domain with each later one in the list, so the result covers the places
    /// where at least two input domains overlap.
    /// </summary>
    public static IEnumerable<Domain> IntersectDomains(IEnumerable<Domain> domains)
    {
        var list = domains.ToList();
        List<Domain> toReturn = new List<Domain>();
        for (int i = 0; i < list.Count; i++)
        {
            toReturn.AddRange(list[i].Intersection(list.Skip(i+1).ToList()));
        }
        return UnionDomains(toReturn);
    }

    public static IEnumerable<Domain> IntersectDomains(IEnumerable<Domain> domainsA, IEnumerable<Domain> domainsB)
    {
        List<Domain> toReturn = new List<Domain>();
        foreach (var i in domainsA)
        {
            foreach (var j in domainsB)
            {
                var intersection = i.Intersection(j);
                // Only overlaps whose Range() is above zero are kept.
                if (intersection.Range() > 0)
                {
                    toReturn.Add(intersection);
                }
            }
        }
        return UnionDomains(toReturn);
    }
}
