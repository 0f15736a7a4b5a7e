/*
 * Applies activation functions to layer outputs. ReLU and Sigmoid act on single values and SoftMax
 * acts on a vector. Activate switches on ActivationType and rewrites a matrix's values, and each
 * layer that has an activation calls it at the end of its forward pass.
 */
using System;
using System.Linq;
using Utils;
using Utils.Graph;

namespace ML.NeuralNetwork;

public static class Activations
{
    public static double ReLU(double value)
    {
        return Math.Max(0, value);
    }

    public static double Sigmoid(double value)
    {
        return 1 / (1 + Math.Exp(-value));
    }

    /// <summary>
    /// Each value is exponentiated, then divided by the sum of the exponentials so the outputs add
    /// up to 1; for example, [1, 1, 1] gives a third each.
    /// </summary>
    public static double[] SoftMax(double[] values)
    {
        var expValues = new double[values.Length];
        var sum = 0.0;
        for (var i = 0; i < values.Length; i++)
        {
            expValues[i] = Math.Exp(values[i]);
        }

        sum = expValues.Sum();
        for (var i = 0; i < values.Length; i++)
        {
            expValues[i] /= sum;
        }

        return expValues;
    }

    internal static void Activate(Matrix result, ActivationType activationType)
    {
        switch (activationType)
        {
            case ActivationType.Linear:
                break;
            case ActivationType.ReLU:
                result.Values.MapForLoop(ReLU);
                break;
            case ActivationType.Sigmoid:
                result.Values.MapForLoop(Sigmoid);
                break;
            case ActivationType.SoftMax:
            {
                // A 1D result is normalized as one vector. A 3D result gets a separate SoftMax
                // over the last axis at each (i, j) position. Any other rank is left unchanged.
                if (result.Dimensions.Length == 1)
                {
                    result.Values = SoftMax(result.Values);
                }
                else if (result.Dimensions.Length == 3)
                {
                    for (var i = 0; i < result.Dimensions[0]; i++)
                    for (var j = 0; j < result.Dimensions[1]; j++)
                    {
                        var slice = new Matrix(
                            SoftMax(result.Get2DSlice(i, j, i + 1, j + 1, 0, result.Dimensions[2]).Values),
                            new[] { 1, 1, result.Dimensions[2] });
                        result.Set2DSlice(i, j, slice);
                    }
                }

                break;
            }
        }
    }
}
