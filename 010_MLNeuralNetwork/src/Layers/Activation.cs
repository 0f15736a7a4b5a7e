/*
 * A layer that passes its first input through Activations.Activate with the configured
 * ActivationType and keeps the input's shape.
 */
using System.Collections.Generic;
using Utils;

namespace ML.NeuralNetwork.Layers;

public class Activation : ILayer
{
    public string Name { get; set; }
    public ActivationType ActivationType { get; set; }

    public Matrix Forward(IList<Matrix> matrices)
    {
        var incoming = matrices[0];
        var result = new Matrix(incoming.Values, incoming.Dimensions);
        Activations.Activate(result, ActivationType);
        return result;
    }

    public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
    {
        // The incoming values are copied into the caller's matrix, which is then activated in place.
        var incoming = matrices[0];
        // The locations set is not used, so the whole matrix is rewritten, not only the changed
        // positions.
        System.Array.Copy(incoming.Values, existingResult.Values, incoming.Values.Length);
        Activations.Activate(existingResult, ActivationType);
    }

    public int[] ForwardDims(IList<int[]> dims)
    {
        return dims[0];
    }
}
