/*
 * Applies dimensional filters to the plan lists of solver results, changing the results in place.
 * ReadFilters pulls filters from a Grasshopper input and drops the empty ones. Apply replaces each
 * result's plans with the filtered list and marks results that are left with no plans.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Utils;
using Dorvomex;
using Dorvomex.Drawing;
using Dorvomex.Entities;
using Dorvomex.Furnishing.Entities.Block;
using Dorvomex.PlanFiltering;
using RhinoUtils;
using Dorvomex.Furnishing;
using Planning;
using Plan = Dorvomex.Entities.Plan;
using Result = Planning.Result;

namespace TorbeFenGH {
    internal static class DimensionalFilterResultFilter {
        private const string AllFilteredFeedback = "All plans were filtered out by dimensional filters.";

        internal static List<DimensionalFilter> ReadFilters(IGH_DataAccess DA, int index) {
            var filters = new List<DimensionalFilter>();
            DA.GetDataList(index, filters);
            // Null filters and filters without constraints are dropped because they would not
            // change the output.
            return filters.Where(filter => filter != null && filter.HasConstraints).ToList();
        }

        internal static void Apply(Result[] results, IEnumerable<DimensionalFilter> filters) {
            // Filters are checked again here, so callers may pass an unfiltered list or null.
            var activeFilters = (filters ?? Enumerable.Empty<DimensionalFilter>())
                .Where(filter => filter != null && filter.HasConstraints)
                .ToList();
            if (!activeFilters.Any() || results == null)
                return;

            foreach (var result in results) {
                if (result?.Plans is null)
                    continue;

                var inputPlanCount = result.Plans.Count;
                result.Plans = DimensionalFilter.Apply(result.Plans, activeFilters);
                // Only a result that had plans, lost all of them, and reported success or nothing
                // gets the message. For example, 5 plans filtered to 0 with "Successful" becomes
                // AllFilteredFeedback, while an existing error message is kept.
                if (inputPlanCount > 0 && !result.Plans.Any() && IsSuccessfulFeedback(result.Feedback))
                    result.Feedback = AllFilteredFeedback;
            }
        }

        private static bool IsSuccessfulFeedback(string feedback) {
            return string.IsNullOrWhiteSpace(feedback) || feedback == "Successful";
        }
    }
}
