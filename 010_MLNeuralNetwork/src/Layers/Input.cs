/*
 * Passes data through unchanged: both the dimension and the forward calls return only the first
 * entry of their list and ignore the rest.
 */
using System.Collections.Generic;
using Utils;

namespace ML.NeuralNetwork.Layers
{
    public class Input: ILayer
    {
        public string? Name { get; set; }

        public Input(string name)
        {
            Name = name;
        }

        public int[] ForwardDims(IList<int[]> dims)
        {
            return dims[0];
        }

        public Matrix Forward(IList<Matrix> input)
        {
            return input[0];
        }

        public void ForwardSparse(IList<Matrix> matrices, HashSet<int> locations, Matrix existingResult)
        {
            // The locations set is not used, so every value of the first input is copied into
            // existingResult starting at index 0.
            Forward(matrices).Values.CopyTo(existingResult.Values, 0);
        }
    }
}
