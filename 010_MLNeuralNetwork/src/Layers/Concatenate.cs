/*
 * Joins its inputs along the last axis: the flat value arrays are appended in input order, and the
 * output shape copies every leading dimension from the first input.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace ML.NeuralNetwork.Layers;

public class Concatenate : ILayer
{
    public string Name { get; set; }

    public int[] ForwardDims(IList<int[]> dims)
    {
        return ConcatenateDimensions(dims);
    }

    public Matrix Forward(IList<Matrix> inputs)
    {
        var outgoingArray = inputs.Select(m => m.Values).ConcatenateArrays();
        var dimensions = ConcatenateDimensions(inputs.Select(i => i.Dimensions).ToList());
        return new Matrix(outgoingArray, dimensions);
    }

    private int[] ConcatenateDimensions(IList<int[]> inputs)
    {
        var outgoingLength = inputs[0].Length;
        var dimensions = new int[outgoingLength];
        for (var i = 0; i < dimensions.Length - 1; i++)
        {
            dimensions[i] = inputs[0][i];
        }

        // Only the last axis is summed, so [4, 4, 3] and [4, 4, 5] give [4, 4, 8].
        dimensions[^1] = inputs.Sum(input => input.Last());
        return dimensions;
    }

    public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
    {
        Forward(matrices).Values.CopyTo(existingResult.Values, 0);
    }
}
