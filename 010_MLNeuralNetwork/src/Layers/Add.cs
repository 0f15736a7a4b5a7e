/*
 * Sums its inputs element by element, accumulating each one into a new matrix shaped like the
 * first, so all inputs are expected to share that shape; the sparse path recomputes the full sum.
 */
using System.Collections.Generic;
using Utils;

namespace ML.NeuralNetwork.Layers;

public class Add : ILayer
{
    public string Name { get; set; }

    public int[] ForwardDims(IList<int[]> dims)
    {
        return dims[0];
    }

    public Matrix Forward(IList<Matrix> matrices)
    {
        var result = new Matrix(matrices[0].Dimensions);
        foreach (var matrix in matrices)
        {
            result += matrix;
        }

        return result;
    }

    public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
    {
        Forward(matrices).Values.CopyTo(existingResult.Values, 0);
    }
}
