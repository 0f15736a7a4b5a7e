/*
 * Upsamples by two with a transposed convolution. Each input pixel produces a 2x2 output block per
 * filter. Each cell of that block is the dot product of the pixel's channel vector with one of
 * four precomputed weight vectors, plus the filter's bias. Forward visits pixels one after another
 * and then activates. ForwardSparse recomputes only the listed input pixels and copies their
 * blocks into an existing result. The output shape is [2 * height, 2 * width, filters].
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Utils;

namespace ML.NeuralNetwork.Layers;

public class Conv2DTranspose : ILayer
{
    private readonly double[][][] weightVectors;
    public Matrix Weights { get; set; }
    public double[] Biases { get; set; }
    public string Name { get; set; }

    public ActivationType ActivationType { get; set; }

    public Conv2DTranspose(Matrix weights, double[] biases, string name)
    {
        Weights = weights;
        Biases = biases;
        Name = name;

        // For each filter k, the kernel slice is split at the four (i, j) positions of a 2x2 grid
        // and stored at i * 2 + j; entry i * 2 + j feeds output offset (i, j) inside each block.
        weightVectors = new double[Weights.Dimensions[3]][][];
        for (var k = 0; k < Weights.Dimensions[3]; k++)
        {
            var weightKernel = Weights.Get3DSlice(k);
            var list = new double[4][];

            for (var i = 0; i < 2; i++)
            {
                for (var j = 0; j < 2; j++)
                {
                    list[i * 2 + j] = weightKernel.Get2DSlice(i, j, i + 1, j + 1).Values;
                }
            }

            weightVectors[k] = list;
        }
    }

    public Matrix Forward(IList<Matrix> matrices)
    {
        var incomingMatrix = matrices[0];

        var result = new Matrix(new[]
            { incomingMatrix.Dimensions[0] * 2, incomingMatrix.Dimensions[1] * 2, Weights.Dimensions[3] });

        PassForwardVectorized(incomingMatrix, result);
        Activations.Activate(result, ActivationType);
        return result;
    }

    public int[] ForwardDims(IList<int[]> dims)
    {
        var input = dims[0];
        return new[] { input[0] * 2, input[1] * 2, Weights.Dimensions[3] };
    }

    private void PassForwardVectorized(Matrix matrixIn, Matrix matrixOut)
    {
        for (var i = 0; i < matrixIn.Dimensions[0]; i++)
        {
            for (var j = 0; j < matrixIn.Dimensions[1]; j++)
            {
                ComputePixel(matrixIn, matrixOut, i, j);
            }
        }
    }

    private void ComputePixel(Matrix matrixIn, Matrix matrixOut, int i, int j)
    {
        // The input pixel's full channel vector; the same vector is dotted with all four weight
        // vectors.
        var inputSlice = matrixIn.Get2DSlice(i, j, i + 1, j + 1).Values;
        for (var k = 0; k < Weights.Dimensions[3]; k++)
        {
            // Calculate the convolution for the current pixel
            matrixOut.Values[matrixOut.ToIndex(i * 2, j * 2, k)] =
                Matrix.DotProduct16(weightVectors[k][0], inputSlice) + Biases[k];
            matrixOut.Values[matrixOut.ToIndex(i * 2, j * 2 + 1, k)] =
                Matrix.DotProduct16(weightVectors[k][1], inputSlice) + Biases[k];
            matrixOut.Values[matrixOut.ToIndex(i * 2 + 1, j * 2, k)] =
                Matrix.DotProduct16(weightVectors[k][2], inputSlice) + Biases[k];
            matrixOut.Values[matrixOut.ToIndex(i * 2 + 1, j * 2 + 1, k)] =
                Matrix.DotProduct16(weightVectors[k][3], inputSlice) + Biases[k];
        }
    }

    public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
    {
        var incoming = matrices[0];

        var locations2D = new int[locations.Count][];
        var count = 0;
        foreach (var location in locations)
        {
            // Locations are flat indexes over the input's height and width; unlike Conv2D, no
            // padding shift is needed because ComputePixel reads only the pixel itself.
            var indexes = Matrix.FlatIndexToIndexes(location, incoming.Dimensions.Take(2).ToArray());
            var x = indexes[0];
            var y = indexes[1];
            locations2D[count] = new[] { x, y };
            count++;
        }
        var fresh = new Matrix(existingResult.Dimensions.ToArray());
        Parallel.For(0, locations2D.Length, i =>
        {
            ComputePixel(incoming, fresh, locations2D[i][0], locations2D[i][1]);
        });

        // Activates the freshly computed blocks, then copies only those blocks into the result.
        Activations.Activate(fresh, ActivationType);
        // An input pixel at (3, 5) owns output rows 6 and 7 and columns 10 and 11, so the blocks
        // of distinct locations never overlap and can be copied in parallel.
        Parallel.For(0, locations2D.Length, i =>
        {
            for (var k = 0; k < Weights.Dimensions[3]; k++)
            {
                for (var dx = 0; dx < 2; dx++)
                {
                    for (var dy = 0; dy < 2; dy++)
                    {
                        var index = existingResult.ToIndex(locations2D[i][0] * 2 + dx, locations2D[i][1] * 2 + dy, k);
                        existingResult.Values[index] = fresh.Values[index];
                    }
                }
            }
        });
    }
}
