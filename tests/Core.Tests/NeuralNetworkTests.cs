/*
 * Checks two neural network paths: a model read from a JSON file and run forward on one named
 * input, and the sparse forward pass of several layer types writing into a matrix the test
 * allocates. The expected values are worked out by hand from weights 1 and -1 and bias 0.5.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ML.NeuralNetwork;
using ML.NeuralNetwork.Layers;
using Utils;
using Xunit;

namespace Core.Tests;

public class NeuralNetworkTests
{
    // input "x" (2 values) -> Dense (1 output, 2 inputs) with sigmoid, in the JSON form the model loader reads
    private const string ModelJson = @"{""Dag"":{""Nodes"":[
        {""$type"":""ML.NeuralNetwork.Layers.Input, ML.NeuralNetwork"",""Name"":""x""},
        {""$type"":""ML.NeuralNetwork.Layers.Dense, ML.NeuralNetwork"",""Name"":""dense"",
         ""Weights"":{""Values"":[1.0,-1.0],""Dimensions"":[1,2]},""Biases"":[0.5],""ActivationType"":1}],
        ""Edges"":[{""From"":0,""To"":1}]}}";

    [Fact]
    public void NetworkLoadedFromJsonPassesForward()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, ModelJson);
        var network = IO.DeserializedObjectFromFilePath<NeuralNetwork>(path, true);

        // The dictionary key must match the Input layer's name "x" from the JSON.
        var output = network.PassForward(new Dictionary<string, Matrix> { { "x", new Matrix(new[] { 2.0, 1.0 }) } });

        var value = output.Values.Single().Values.Single();
        // 1*2 + (-1)*1 + 0.5 = 1.5, passed through the sigmoid and compared to six decimal places.
        Assert.Equal(1 / (1 + System.Math.Exp(-1.5)), value, 6);
    }

    [Fact]
    public void SparseForwardFillsTheCallersResultMatrix()
    {
        var x = new Matrix(new[] { 2.0, 1.0 });
        var dense = new Dense { Weights = new Matrix(new[] { 1.0, -1.0 }, 1, 2), Biases = new[] { 0.5 }, ActivationType = ActivationType.Linear };
        // Each tuple pairs a layer with its inputs and its hand-computed output. For example, Add
        // sums x with itself to give 4 and 2.
        var layers = new (ILayer Layer, Matrix[] Inputs, double[] Expected)[]
        {
            (new Input("x"), new[] { x }, new[] { 2.0, 1.0 }),
            (new DropOut(), new[] { x }, new[] { 2.0, 1.0 }),
            (new Reshape { TargetShape = new[] { 2, 1 } }, new[] { x }, new[] { 2.0, 1.0 }),
            (new Add(), new[] { x, x }, new[] { 4.0, 2.0 }),
            (dense, new[] { x }, new[] { 1.5 }),
        };
        foreach (var (layer, inputs, expected) in layers)
        {
            // The caller owns this matrix and the assertion reads it back, so each layer must fill
            // it in place.
            var result = new Matrix(new double[expected.Length]);
            layer.ForwardSparse(inputs, new HashSet<int> { 0 }, result);
            Assert.Equal(expected, result.Values);
        }
    }
}
