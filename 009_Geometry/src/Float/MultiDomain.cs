/*
 * Merges 1D intervals into non-overlapping ones by sorting on Min and folding each interval into
 * the last merged one when they overlap or touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry.Float
{
    public static class MultiDomain
    {
        public static IEnumerable<Domain1D> UnionDomains(IEnumerable<Domain1D> domains)
        {
            // Zero or one interval comes back as given, unsorted and not copied.
            if (domains.Count() <= 1)
            {
                return domains;
            }

            var sortedDomains = domains.OrderBy(d => d.Min).ToList();

            List<Domain1D> unitedDomains = new List<Domain1D>();

            foreach (var domain in sortedDomains)
            {
                if (!unitedDomains.Any())
                {
                    unitedDomains.Add(domain);
                    continue;
                }

                // Touching intervals merge, so [0,2], [2,5], [7,8] becomes [0,5], [7,8]. The
                // merged Max is written onto the first input object of each group, so the caller's
                // intervals are changed.
                if (domain.Min <= unitedDomains.Last().Max)
                {
                    unitedDomains.Last().Max = Math.Max(unitedDomains.Last().Max, domain.Max);
                    continue;
                }

                unitedDomains.Add(domain);
            }

            return unitedDomains;
        }
    }
}
