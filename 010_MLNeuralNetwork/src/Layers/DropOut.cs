/*
 * Identity layer: Forward returns the same input matrix instance rather than a copy, and
 * ForwardSparse copies those values into the existing result.
 */
using System.Collections.Generic;
using Utils;

namespace ML.NeuralNetwork.Layers;

public class DropOut : ILayer
{
    public string Name { get; set; }

    public int[] ForwardDims(IList<int[]> dims)
    {
        return dims[0];
    }

    public Matrix Forward(IList<Matrix> matrices)
    {
        return matrices[0];
    }

    public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
    {
        Forward(matrices).Values.CopyTo(existingResult.Values, 0);
    }
}
