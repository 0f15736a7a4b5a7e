/*
 * Same-size 2D convolution over [height, width, channels] inputs. The constructor flattens each
 * filter's kernel once into weightVectors. Each output pixel is then one dot product per filter
 * against the flattened padded input window, plus that filter's bias. Forward computes the rows in
 * parallel and then applies the activation. ForwardSparse recomputes only the listed pixels and
 * merges them into an existing result.
 */
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Utils;

namespace ML.NeuralNetwork.Layers;

using System.Collections.Generic;
using Utils;

public class Conv2D : ILayer
{
    private readonly int padding;
    private readonly double[][] weightVectors;
    public Matrix Weights { get; set; }
    public double[] Biases { get; set; }
    public string Name { get; set; }

    public ActivationType ActivationType { get; set; }

    public Conv2D(Matrix weights, double[] biases, string name)
    {
        Weights = weights;
        Biases = biases;
        Name = name;
        // A kernel of 3 gives padding 1 and a kernel of 5 gives padding 2, which keeps the output
        // height and width equal to the input's.
        padding = (Weights.Dimensions[0] - 1) / 2;
        // One flattened kernel per output channel, indexed by the last weight dimension;
        // ComputePixel pairs each one element by element with the flattened window.
        weightVectors = new double[Weights.Dimensions[3]][];
        for (var k = 0; k < Weights.Dimensions[3]; k++)
        {
            var weightKernel = Weights.Get3DSlice(k);
            weightVectors[k] = weightKernel.Values;
        }
    }

    public int[] ForwardDims(IList<int[]> dims)
    {
        var input = dims[0];
        return new[] { input[0], input[1], Weights.Dimensions[3] };
    }

    public Matrix Forward(IList<Matrix> matrices)
    {
        var incomingMatrix = matrices[0];
        var incomingPadded = incomingMatrix.Pad2D(padding);

        var result = new Matrix(new[]
            { incomingMatrix.Dimensions[0], incomingMatrix.Dimensions[1], Weights.Dimensions[3] });

        PassForward(incomingPadded, result);
        Activations.Activate(result, ActivationType);
        return result;
    }

    private void PassForward(Matrix incomingPadded, Matrix result)
    {
        // Rows run in parallel; each iteration writes only its own output row, so iterations never
        // write the same cell.
        Parallel.For(padding, incomingPadded.Dimensions[0] - padding, i =>
        {
            for (var j = padding; j < incomingPadded.Dimensions[1] - padding; j++)
            {
                ComputePixel(incomingPadded, result, i, j);
            }
        });
    }

    private void ComputePixel(Matrix incomingPadded, Matrix result, int x, int y)
    {
        // x and y are centre coordinates in the padded input; subtracting padding gives both the
        // window's top-left corner there and the output pixel's position.
        var realInputX = x - padding;
        var realInputY = y - padding;
        
        var inputSlice = incomingPadded.Get2DSlice(realInputX, realInputY,
            x + padding + 1, y + padding + 1).Values;
        for (var z = 0; z < weightVectors.Length; z++)
        {
            var weightVector = weightVectors[z];

            var value = Matrix.DotProduct(inputSlice, weightVector);
            value += Biases[z];
            result.Values[result.ToIndex(realInputX, realInputY, z)] = value;
        }
    }

    public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
    {
        var matrixIn = matrices[0];
        var incomingPadded = matrixIn.Pad2D(padding);

        var locations2D = new int[locations.Count][];
        var count = 0;
        foreach (var location in locations)
        {
            // Locations are flat indexes over the input's height and width; they are converted to
            // 2D and shifted into padded coordinates to match ComputePixel.
            var indexes = Matrix.FlatIndexToIndexes(location, matrixIn.Dimensions.Take(2).ToArray());
            var x = indexes[0] + padding;
            var y = indexes[1] + padding;
            locations2D[count] = new[] { x, y };
            count++;
        }

        // A scratch matrix of the output shape receives the recomputed pixels, so existingResult's
        // other values stay untouched.
        var computed = new Matrix(existingResult.Dimensions.ToArray());
        Parallel.For(0, locations2D.Length, i =>
        {
            ComputePixel(incomingPadded, computed, locations2D[i][0], locations2D[i][1]);
        });

        // Activation is applied to the recomputed pixels only, which are then copied into the
        // existing result.
        Activations.Activate(computed, ActivationType);
        foreach (var location2D in locations2D)
        {
            for (var z = 0; z < weightVectors.Length; z++)
            {
                var index = existingResult.ToIndex(location2D[0] - padding, location2D[1] - padding, z);
                existingResult.Values[index] = computed.Values[index];
            }
        }
    }
}
