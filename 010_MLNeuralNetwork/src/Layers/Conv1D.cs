/*
 * Same-length 1D convolution: the input is padded, each filter slides along the first axis with
 * its bias added, and the activation then runs over the [length, filters] output. ForwardSparse
 * ignores its locations and copies in a full recomputation.
 */
using System.Collections.Generic;
using Utils;

namespace ML.NeuralNetwork.Layers;

internal class Conv1D : ILayer
{
    private readonly int padding;
    public Matrix Weights { get; set; }
    public double[] Biases { get; set; }
    public string Name { get; set; }

    public ActivationType ActivationType { get; set; }

    public Conv1D(Matrix weights, double[] biases, string name)
    {
        Weights = weights;
        Biases = biases;
        Name = name;
        // Padding is half the kernel width rounded down, so a width of 5 gives padding 2 and the
        // output keeps the input length.
        padding = (Weights.Dimensions[0] - 1) / 2;
    }

    public int[] ForwardDims(IList<int[]> dims)
    {
        var input = dims[0];
        return new[] { input[0], Weights.Dimensions[2] };
    }

    public Matrix Forward(IList<Matrix> matrices)
    {
        var matrixIn = matrices[0];
        var matrixInPadded = matrixIn.Pad1D(padding);
        var matrixOut = new Matrix(new[] { matrixIn.Dimensions[0], Weights.Dimensions[2] });

        PassForward(matrixInPadded, matrixOut);
        Activations.Activate(matrixOut, ActivationType);
        return matrixOut;
    }

    private void PassForward(Matrix matrixInPadded, Matrix matrixOut)
    {
        for (var i = 0; i < Weights.Dimensions[2]; i++)
        {
            ConvolveFilter(matrixInPadded, matrixOut, i);
        }
    }

    private void ConvolveFilter(Matrix matrixInPadded, Matrix matrixOut, int filterIndex)
    {
        // x walks only the unpadded positions of the padded input, and x - padding maps each one
        // back to its output row.
        for (var x = padding; x < matrixInPadded.Dimensions[0] - padding; x++)
        {
            matrixOut.Values[matrixOut.ToIndex(x - padding, filterIndex)] = ConvolvePixel(matrixInPadded, filterIndex, x);
        }
    }

    private double ConvolvePixel(Matrix matrixIn, int filterIndex, int x)
    {
        // The window spans padding positions on each side of x, which matches the kernel width
        // when that width is odd.
        var inputSlice = matrixIn.Get1DSlice(x - padding, x + padding + 1);
        var weightSlice = Weights.Get2DSlice(filterIndex);

        return Matrix.SumElementWise(inputSlice, weightSlice) + Biases[filterIndex];
    }

    public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
    {
        Forward(matrices).Values.CopyTo(existingResult.Values, 0);
    }
}
