using System.Collections.Generic;
using System.IO;
using System.Linq;
using ML.NeuralNetwork;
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

        var output = network.PassForward(new Dictionary<string, Matrix> { { "x", new Matrix(new[] { 2.0, 1.0 }) } });

        var value = output.Values.Single().Values.Single();
        // 1 × 2 + (−1) × 1 + 0.5 = 1.5, and sigmoid(1.5) ≈ 0.817574, checked to 6 decimals.
        Assert.Equal(1 / (1 + System.Math.Exp(-1.5)), value, 6);
    }
}
