/*
 * Treats edges as unordered node pairs and answers neighbour and connectivity questions by
 * scanning the edge list. RemoveDuplicateEdges swaps in a new list, so the list passed to the
 * constructor keeps its duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Graph
{
    public class UndirectedGraph<T, T2> : Graph<T, T2>
        where T2 : Edge
    {
        public UndirectedGraph(IList<T> nodes, IList<T2> edges) : base(nodes, edges)
        {
        }

        public void RemoveDuplicateEdges()
        {
            var edges = new List<T2>();
            for (int e = 0; e < Edges.Count; e++)
            {
                bool include = true;
                // Keeps the first of any pair matching either way round; edges 0→1, 1→0, 1→2
                // reduce to 0→1, 1→2.
                for (int i = 0; i < e; i++)
                {
                    if (Edges[i].SameUndirected(Edges[e]))
                        include = false;
                }

                if (include)
                    edges.Add(Edges[e]);
            }
            Edges = edges;
        }
        /// <summary>
        /// Each matching edge yields its far end, so repeated edges repeat a neighbour and a
        /// self-loop yields the node itself twice.
        /// </summary>
        public IEnumerable<int> ConnectingNodeIndexes(int nodeIndex)
        {
            foreach (var edge in Edges)
            {
                if (edge.From == nodeIndex)
                {
                    yield return edge.To;
                }
                if (edge.To == nodeIndex)
                {
                    yield return edge.From;
                }
            }
        }

        public Dictionary<int, HashSet<int>> CreateLookup()
        {
            Dictionary<int, HashSet<int>> ret = new Dictionary<int, HashSet<int>>();
            for (int i = 0; i < Nodes.Count; i++)
            {
                // The set removes repeated neighbours, and every node index gets a key, even one
                // with no edges.
                ret.Add(i, this.ConnectingNodeIndexes(i).ToHashSet());
            }
            return ret;
        }


        public bool IsConnectedNodeIndexSet(IEnumerable<int> nodeIndexes)
        {
            var indexes = new HashSet<int>(nodeIndexes);
            // An empty or one-node set counts as connected.
            if (indexes.Count <= 1)
                return true;

            var visited = new HashSet<int>();
            var stack = new Stack<int>();
            stack.Push(indexes.First());

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (visited.Add(current))
                {
                    foreach (var edge in Edges.Where(e => e.Contains(current)))
                    {
                        var otherNode = edge.From == current ? edge.To : edge.From;
                        // Only steps onto nodes inside the set, so with edges 0-1 and 1-2 the set
                        // {0,2} is not connected.
                        if (indexes.Contains(otherNode) && !visited.Contains(otherNode))
                        {
                            stack.Push(otherNode);
                        }
                    }
                }
            }

            // Connected exactly when the search from one member reached all of them.
            return visited.Count == indexes.Count;
        }


        public bool ContainsEdge(int nodeIndex1, int nodeIndex2)
        {
            return Edges.Any(e => (e.From == nodeIndex1 && e.To == nodeIndex2) ||
            (e.From == nodeIndex2 && e.To == nodeIndex1));
        }

    }
}
