using System.Collections.Generic;
using System.Linq;
using ML.NeuralNetwork;
using Utils;
using Dorvomex.DrawingPlan;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Settings;

namespace Dorvomex.FurniturePlacing.FurnitureLivingPlacing.DiningClassifier
{
    /// <summary>
    /// Picks the dining table for a plan: the network scores each of
    /// FurnitureLibrary.diningSizesSorted, in that order, from the plan features.
    /// </summary>
    public static class DiningClassifier
    {
        private static readonly NeuralNetwork nn =
            IO.DeserializedObjectFromFilePath<NeuralNetwork>(HP.modelDirectory + "dining_classifier.json", true);

        public static FurnitureType Compute(Plan plan)
        {
            var meta = PlanFeatures.Compute(plan).Values.ToArray();
            var scores = nn.PassForward(new Dictionary<string, Matrix> { { "meta", new Matrix(meta, meta.Length) } })
                .First().Value.Values;
            return FurnitureLibrary.diningSizesSorted[scores.ToList().IndexOf(scores.Max())];
        }
    }
}
