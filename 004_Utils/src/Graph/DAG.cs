/*
 * Adds direction-aware queries to the base graph, reading each edge as running From to To over
 * positions in Nodes. Every query scans the whole edge list and returns a lazy sequence, so it
 * reflects Edges as they are when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Graph
{
    public class DAG<T, T2> : Graph<T, T2>
        where T2 : Edge
    {
        public DAG(IList<T> nodes, IList<T2> edges) : base(nodes, edges)
        {
        }

        public IEnumerable<int> EndPointIndexes()
        {
            // Nodes that start no edge; this checks every edge for each node, so cost grows with
            // nodes times edges.
            return Enumerable.Range(0, Nodes.Count).Where(i => Edges.All(edge => edge.From != i));
        }

        public IEnumerable<int> GetIncoming(int nodeIndex)
        {
            foreach (var edge in Edges)
            {
                if (edge.To == nodeIndex)
                {
                    yield return edge.From;
                }
            }
        }

        public IEnumerable<int> GetOutgoing(int nodeIndex)
        {
            foreach (var edge in Edges)
            {
                if (edge.From == nodeIndex)
                {
                    yield return edge.To;
                }
            }
        }

        public IEnumerable<int> DistinctNodesFromWhichEdgesAreStarting()
        {
            // Each starting node index once, however many edges leave it.
            return Edges.Select(edge => edge.From).Distinct();
        }

        private IEnumerable<int> NodesWithIncomingEdges()
        {
            return Edges.Select(e => e.To).Distinct();
        }
        public IEnumerable<int> NodesWithoutIncomingEdges()
        {
            // With edges 0→1 and 1→2 over three nodes this yields only 0.
            return Enumerable.Range(0, Nodes.Count).Except(NodesWithIncomingEdges());
        }

        public IEnumerable<int> GetOutgoingNodeIndices(int index)
        {
            return Edges.Where(edge => edge.From == index).Select(edge => edge.To);
        }

        public IEnumerable<T2> GetOutgoingEdges(int nodeIndex)
        {
            return Edges.Where(e => e.From == nodeIndex);
        }
    }
}
