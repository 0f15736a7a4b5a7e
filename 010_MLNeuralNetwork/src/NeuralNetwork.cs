/*
 * Runs a network held as a DAG of layers, each identified by its node index. Callers seed named
 * input layers with matrices or shapes. The graph is then swept repeatedly, computing each layer
 * whose incoming nodes all have values, until every node has one. PassForward keeps only the
 * end-point nodes' results, while ComputeOutputDimensions uses the same scheduling with
 * ForwardDims.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Utils.Graph;
using ML.NeuralNetwork.Layers;

namespace ML.NeuralNetwork;

public class NeuralNetwork
{
    public DAG<ILayer, Edge> Dag { get; set; }

    public NeuralNetwork(DAG<ILayer, Edge> dag)
    {
        Dag = dag;
    }

    public NeuralNetwork()
    {
        
    }

    public Dictionary<int, Matrix> PassForward(Dictionary<string, Matrix> inputs)
    {
        var computed = Compute(inputs);

        var possibleEnds = Dag.EndPointIndexes();
        var matrices = new Dictionary<int, Matrix>(possibleEnds.Count());
        foreach (var possibleEndPointIndex in possibleEnds)
        {
            matrices.Add(possibleEndPointIndex, computed[possibleEndPointIndex]);
        }

        return matrices;
    }

    public Dictionary<int, Matrix> Compute(Dictionary<string, Matrix> inputs)
    {
        var computed = new Dictionary<int, Matrix>();
        foreach (var input in inputs)
        {
            // FindIndex yields -1 for a name that matches no layer.
            computed.Add(LayerNameToIndex(input.Key), input.Value);
        }

        // Every node must be reachable from the supplied inputs, or this loop keeps running.
        while (computed.Count != Dag.Nodes.Count)
        {
            ComputePassableLayers(computed);
        }

        return computed;
    }

    private void ComputePassableLayers(Dictionary<int, Matrix> computed)
    {
        // Readiness is tested lazily while the range is walked, so a later-indexed layer whose
        // inputs were filled earlier in the same sweep also runs in that sweep.
        foreach (var layer in Enumerable.Range(0, Dag.Nodes.Count).Except(computed.Keys)
                     .Where(l => Dag.GetIncoming(l).All(computed.ContainsKey)))
        {
            ComputeLayer(layer, computed);
        }
    }

    private void ComputeLayer(int layer, Dictionary<int, Matrix> computed)
    {
        // Inputs are sorted by name prefix and then by numeric suffix, giving multi-input layers
        // such as Concatenate a stable order in which conv_2 comes before conv_10.
        var incomingMatrices = Dag.GetIncoming(layer).OrderBy(i =>
                LayerNameOrderValue(Dag.Nodes[i].Name).Item1)
            .ThenBy(i => LayerNameOrderValue(Dag.Nodes[i].Name).Item2).Select(incoming => computed[incoming])
            .ToList();
        var computedLayer = Dag.Nodes[layer].Forward(incomingMatrices);

        computed.Add(layer, computedLayer);
    }

    public int LayerNameToIndex(string layerName)
    {
        return Dag.Nodes.FindIndex(layer => layer.Name == layerName);
    }

    public static Tuple<string, int> LayerNameOrderValue(string layerName)
    {
        if (char.IsDigit(layerName[^1]))
        {
            // "conv2d_12" splits into ("conv2d", 12); names ending in a non-digit get suffix 0.
            var layerNameSplit = layerName.Split('_');
            int.TryParse(layerNameSplit.Last(), out var value);
            return Tuple.Create(string.Join("_", layerNameSplit.TakeAllButLast()), value);
        }
        else
        {
            return Tuple.Create(layerName, 0);
        }
    }

    public Dictionary<int, int[]> ComputeOutputDimensions(Dictionary<string, int[]> inputs)
    {
        var computed = new Dictionary<int, int[]>();
        foreach (var input in inputs)
        {
            computed.Add(LayerNameToIndex(input.Key), input.Value);
        }

        while (computed.Count != Dag.Nodes.Count)
        {
            foreach (var layer in Enumerable.Range(0, Dag.Nodes.Count).Except(computed.Keys)
                         .Where(l => Dag.GetIncoming(l).All(computed.ContainsKey)))
            {
                // Unlike ComputeLayer, inputs here keep the order GetIncoming returns.
                var incomingMatrices = Dag.GetIncoming(layer).Select(incoming => computed[incoming]).ToList();
                var computedLayer = Dag.Nodes[layer].ForwardDims(incomingMatrices);

                computed.Add(layer, computedLayer);
            }
        }

        return computed;
    }
}
