/*
 * Fully connected layer. A deep copy of the input gets an extra axis at position 1 and is
 * multiplied by Weights. Biases are then added element by element, and the result is squeezed and
 * activated. ForwardDims reports [rows of Weights, 1] without reading the input, and ForwardSparse
 * recomputes everything.
 */
using System.Collections.Generic;
using Utils;

namespace ML.NeuralNetwork.Layers;

public class Dense : ILayer
{
    public string Name { get; set; }
    public Matrix Weights { get; set; }
    public double[] Biases { get; set; }
    public ActivationType ActivationType { get; set; }

    public int[] ForwardDims(IList<int[]> dims)
    {
        return new[] { Weights.Dimensions[0], 1 };
    }

    public Matrix Forward(IList<Matrix> inputs)
    {
        var inputMatrix = inputs[0].DeepCopy();
        inputMatrix.ExpandDims(1);
        var result = Matrix.MatrixMultiplication(inputMatrix, Weights);
        result.ElementWiseAddition(Biases);
        result.Squeeze();
        
        Activations.Activate(result, ActivationType);
        return result;
    }

    public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
    {
        Forward(matrices).Values.CopyTo(existingResult.Values, 0);
    }
}
