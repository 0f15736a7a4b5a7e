/*
 * Reshapes a deep copy of its input to TargetShape, leaving the input untouched; ForwardDims
 * returns TargetShape whatever the incoming shape, and ForwardSparse recomputes the whole output.
 */
using System.Collections.Generic;
using Utils;

namespace ML.NeuralNetwork.Layers;

public class Reshape : ILayer
{
    public string Name { get; set; }
    public int[] TargetShape { get; set; }

    public int[] ForwardDims(IList<int[]> dims)
    {
        return TargetShape;
    }

    public Matrix Forward(IList<Matrix> matrices)
    {
        Matrix incoming = matrices[0].DeepCopy();
        incoming.ReShape(TargetShape);
        return incoming;
    }

    public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
    {
        Forward(matrices).Values.CopyTo(existingResult.Values, 0);
    }
}
