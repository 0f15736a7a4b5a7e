/*
 * Adds the kitchen count and corner count to the plan's feature dictionary, evaluates it with
 * NN.PassForward and multiplies the result by GeometryUnits.PerMetre before returning it.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Converters;
using Dorvomex.Entities;

namespace Dorvomex.FurniturePlacing.FurnitureLivingPlacing.KitchenRegressor
{
    public static class KitchenRegressor
    {
        public static double Compute(Plan plan, int cornerCount, int amount)
        {
            SortedDictionary<string, double> planFeatures = PlanFeatures.Compute(plan);
            planFeatures.Add("kitchen_count", 1.0 * amount);
            planFeatures.Add("kitchen_corners", 1.0 * cornerCount);
            return NN.PassForward(planFeatures) * Geometry.GeometryUnits.PerMetre;
        }
    }
}
