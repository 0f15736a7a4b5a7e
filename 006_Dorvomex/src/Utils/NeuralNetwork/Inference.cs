/*
 * Runs one dense layer forward: the input becomes a one-dimensional Matrix, the weights are
 * flattened with their row and column counts, and the layer's output values are returned.
 */
using System.Collections.Generic;
using ML;
using ML.NeuralNetwork;
using ML.NeuralNetwork.Layers;
using Utils;

namespace Dorvomex.Utils.NeuralNetwork
{
    public static class Inference
    {
        internal static double[] ActivationFromLayer(double[] incoming, double[,] weights, double[] bias, ActivationType activationType)
        {
            var matrix = new Matrix(incoming, new [] {incoming.Length});
            var dense = new Dense();
            dense.Weights = new Matrix(weights.Flatten(), new [] {weights.GetLength(0), weights.GetLength(1)});
            dense.Biases = bias;
            dense.ActivationType = activationType;
            return dense.Forward(new List<Matrix>() { matrix }).Values;
        }
    }
}
