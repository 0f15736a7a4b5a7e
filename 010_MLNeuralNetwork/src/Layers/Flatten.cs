/*
 * Flattens a 2D or 3D matrix into a 1D one whose length is the product of the input dimensions.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace ML.NeuralNetwork.Layers;

public class Flatten : ILayer
{
    public string Name { get; set; }

    public int[] ForwardDims(IList<int[]> dims)
    {
        return new[] { dims[0].Aggregate(1, (product, dim) => product * dim) };
    }

    public Matrix Forward(IList<Matrix> matrices)
    {
        Matrix incoming = matrices[0];
        var result = new Matrix(new double[incoming.Values.Length], new[] { incoming.Values.Length });

        var index = 0;
        // For 3D input the second axis is outermost, then the first, with channels innermost; in a
        // [2, 3, 4] input, element (1, 0, 2) lands at (0 * 2 + 1) * 4 + 2 = 6.
        if (incoming.Dimensions.Length == 3)
        {
            for (var x = 0; x < incoming.Dimensions[1]; x++)
            {
                for (var y = 0; y < incoming.Dimensions[0]; y++)
                {
                    for (var z = 0; z < incoming.Dimensions[2]; z++)
                    {
                        result.Values[index++] = incoming.Values[incoming.ToIndex(y, x, z)];
                    }
                }
            }
        }
        else
        {
            // Any input that is not 3D is read as 2D, in plain row order.
            for (var y = 0; y < incoming.Dimensions[0]; y++)
            {
                for (var z = 0; z < incoming.Dimensions[1]; z++)
                {
                    result.Values[index++] = incoming.Values[incoming.ToIndex(y, z)];
                }
            }
        }

        return result;
    }

    public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
    {
        Forward(matrices).Values.CopyTo(existingResult.Values, 0);
    }
}
