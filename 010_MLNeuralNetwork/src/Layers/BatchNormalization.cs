/*
 * Applies stored batch-normalization weights per channel. Weights holds four rows per channel,
 * giving row0 * (x - row2) / sqrt(row3 + 0.001) + row1. Forward normalizes a deep copy of the
 * whole input, so the input is left unchanged. ForwardSparse rewrites only selected offsets of an
 * existing result, reading each value from the input at the same index. Both treat the values as
 * one contiguous block per channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Utils.Graph;

namespace ML.NeuralNetwork.Layers;

public class BatchNormalization : ILayer
{
    public string Name { get; set; }
    public Matrix Weights { get; set; }

    public int[] ForwardDims(IList<int[]> dims)
    {
        return dims[0];
    }

    public Matrix Forward(IList<Matrix> matrices)
    {
        var incoming = matrices[0];
        var outgoing = new Matrix(incoming.Values.DeepCopyArray(), incoming.Dimensions);

        Normalize(outgoing);

        return outgoing;
    }

    private void Normalize(Matrix result)
    {
        // Channel i owns indexes i * stride up to (i + 1) * stride; with 12 values and 3 channels,
        // stride is 4 and channel 1 covers indexes 4 to 7.
        var stride = result.Values.Length / Weights.Dimensions[1];
        for (var i = 0; i < Weights.Dimensions[1]; i++)
        {
            for (var j = i * stride; j < (i + 1) * stride; j++)
            {
                result.Values[j] = (Weights.Values[Weights.ToIndex(0, i)] * (result.Values[j] -
                                                                             Weights.Values[
                                                                                 Weights.ToIndex(2, i)]) /
                                    Math.Sqrt(Weights.Values[Weights.ToIndex(3, i)] + 1e-3)) +
                                   Weights.Values[Weights.ToIndex(1, i)];
            }
        }
    }

    /// <summary>
    /// Normalizes the input into the existing result at only the given offsets inside each channel
    /// block. Every location must be smaller than stride.
    /// </summary>
    public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
    {
        var stride = existingResult.Values.Length / Weights.Dimensions[1];
        var list = locations.ToList();

        for (var i = 0; i < Weights.Dimensions[1]; i++)
        {
            var gamma = Weights.Values[Weights.ToIndex(0, i)];
            var beta = Weights.Values[Weights.ToIndex(1, i)];
            var meanPart = Weights.Values[Weights.ToIndex(2, i)];
            // The per-channel terms are computed once outside the location loop; the 0.001 keeps
            // the divisor above zero when row 3 is 0.
            var sqrtPart = Math.Sqrt(Weights.Values[Weights.ToIndex(3, i)] + 1e-3);
            for (var j = 0; j < list.Count; j++)
            {
                var location = list[j];
                var index = i * stride + location;
                existingResult.Values[index] = gamma *
                                               (matrices[0].Values[index] -
                                                meanPart) / sqrtPart + beta;
            }
        }
    }
}
