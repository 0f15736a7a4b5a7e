/*
 * Layer contract over input lists: ForwardDims maps input shapes to one output shape, and Forward
 * maps input matrices to one matrix.
 */
using System.Collections.Generic;
using Utils;

namespace ML.NeuralNetwork.Layers
{
    public interface ILayer
    {
        string Name { get; set; }
        int[] ForwardDims(IList<int[]> dims);
        Matrix Forward(IList<Matrix> matrices);
        void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult);
    }
}
