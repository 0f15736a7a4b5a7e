using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry.Float
{
    public static class MultiDomain
    {
        /// <summary>
        /// Merges domains that overlap or touch after sorting by Min, so [0,2], [1,5], [7,8]
        /// becomes [0,5], [7,8]. Merging raises Max on the input objects themselves.
        /// </summary>
        public static IEnumerable<Domain1D> UnionDomains(IEnumerable<Domain1D> domains)
        {
            if (domains.Count() <= 1)
            {
                return domains;
            }

            var sortedDomains = domains.OrderBy(d => d.Min).ToList();

            List<Domain1D> unitedDoamin = new List<Domain1D>();

            foreach (var domain in sortedDomains)
            {
                if (!unitedDoamin.Any())
                {
                    unitedDoamin.Add(domain);
                    continue;
                }

                if (domain.Min <= unitedDoamin.Last().Max)
                {
                    unitedDoamin.Last().Max = Math.Max(unitedDoamin.Last().Max, domain.Max);
                    continue;
                }

                unitedDoamin.Add(domain);
            }

            return unitedDoamin;
        }
    }
}
