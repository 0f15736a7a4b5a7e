/*
 * 2x2 max pooling over [height, width, channels] inputs. Each input pixel is folded into output
 * cell (i / 2, j / 2) by keeping the larger of that cell's current value and the pixel. Forward
 * fills a new output one channel at a time. ForwardSparse folds only the listed pixels into an
 * existing result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utils;

namespace ML.NeuralNetwork.Layers;

public class MaxPooling2D : ILayer
{
    public string Name { get; set; }

    public int[] ForwardDims(IList<int[]> dims)
    {
        var input = dims[0];
        return new[] { HalfDimension(input[0]), HalfDimension(input[1]), input[2] };
    }

    public Matrix Forward(IList<Matrix> inputs)
    {
        var incoming = inputs[0];

        var outgoing = new Matrix(new[]
            { HalfDimension(incoming.Dimensions[0]), HalfDimension(incoming.Dimensions[1]), incoming.Dimensions[2] });

        for (var i = 0; i < incoming.Dimensions[2]; i++)
        {
            Forward(incoming, i, outgoing);
        }

        return outgoing;
    }

    /// <summary>
    /// Rounds up, so 7 gives 4 and 8 gives 4; with an odd size, the last output row or column is
    /// fed by a single input row or column.
    /// </summary>
    private static int HalfDimension(int inputDimension)
    {
        var result = inputDimension / 2;
        if (inputDimension % 2 == 0)
        {
            return result;
        }

        return result + 1;
    }

    private void Forward(Matrix input, int z, Matrix result)
    {
        for (var i = 0; i < input.Dimensions[0]; i++)
        {
            for (var j = 0; j < input.Dimensions[1]; j++)
            {
                MaxPoolPixel(input, z, result, i, j);
            }
        }
    }

    private static void MaxPoolPixel(Matrix input, int z, Matrix result, int i, int j)
    {
        var resultIndex = result.ToIndex(i / 2, j / 2, z);
        var inputIndex = input.ToIndex(i, j, z);
        result.Values[resultIndex] = Math.Max(result.Values[resultIndex], input.Values[inputIndex]);
    }

    public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
    {
        var incoming = matrices[0];

        var locations2D = new int[locations.Count][];
        var count = 0;
        foreach (var location in locations)
        {
            var indexes = Matrix.FlatIndexToIndexes(location, incoming.Dimensions.Take(2).ToArray());
            var x = indexes[0];
            var y = indexes[1];
            locations2D[count] = new[] { x, y };
            count++;
        }

        // Locations index the input's height and width. Channels run in parallel, and each channel
        // writes only its own output cells. Existing values are compared against rather than
        // cleared, so a cell's value can only rise here.
        Parallel.For(0, incoming.Dimensions[2], i =>
        {
            for (var j = 0; j < locations2D.Length; j++)
            {
                MaxPoolPixel(incoming, i, existingResult, locations2D[j][0], locations2D[j][1]);
            }
        });
    }
}
