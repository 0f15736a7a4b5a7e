/*
 * Halves the first axis by taking the maximum of each adjacent pair, one channel at a time;
 * ForwardSparse recomputes the whole output.
 */
using System;
using System.Collections.Generic;

namespace ML.NeuralNetwork.Layers;

using System.Linq;
using Utils;

public class MaxPooling1D : ILayer
{
    public string Name { get; set; }

    public int[] ForwardDims(IList<int[]> dims)
    {
        var input = dims[0];
        return new[] { input[0] / 2, input[1] };
    }

    public Matrix Forward(IList<Matrix> inputs)
    {
        var incoming = inputs[0];
        var outgoing = new Matrix(new[] { incoming.Dimensions[0] / 2, incoming.Dimensions[1] });

        for (var j = 0; j < incoming.Dimensions[1]; j++)
        {
            Forward(incoming, j, outgoing);
        }


        return outgoing;
    }

    private void Forward(Matrix input, int z, Matrix result)
    {
        // With integer halving, an input length of 7 gives 3 outputs fed by indexes 0 to 5, so a
        // trailing odd element is never read; each element is folded in by comparing it with the
        // value already in its output cell.
        for (var i = 0; i < result.Dimensions[0] * 2; i++)
        {
            var resultIndex = result.ToIndex(i / 2, z);
            var inputIndex = input.ToIndex(i, z);
            result.Values[resultIndex] = Math.Max(result.Values[resultIndex], input.Values[inputIndex]);
        }
    }

    public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
    {
        Forward(matrices).Values.CopyTo(existingResult.Values, 0);
    }
}
