using System.Collections.Generic;
using System.Linq;
using ML.NeuralNetwork;
using Utils;
using Dorvomex.Settings;

namespace Dorvomex.FurniturePlacing.FurnitureLivingPlacing.KitchenRegressor
{
    /// <summary>
    /// The kitchen-length network: the plan features, in their sorted key order, go in as the
    /// "meta" vector; its single output is the kitchen length in metres.
    /// </summary>
    public static class NN
    {
        private static readonly NeuralNetwork nn =
            IO.DeserializedObjectFromFilePath<NeuralNetwork>(HP.modelDirectory + "kitchen_regressor.json", true);

        public static double PassForward(SortedDictionary<string, double> features)
        {
            var meta = features.Values.ToArray();
            return nn.PassForward(new Dictionary<string, Matrix> { { "meta", new Matrix(meta, meta.Length) } })
                .First().Value.Values.First();
        }
    }
}
