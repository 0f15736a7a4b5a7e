/*
 * Models a graph edge as two node indices, with checks for directed and undirected equality,
 * shared endpoints and membership; EdgeCluster holds a list of edge positions.
 */
using System.Collections.Generic;

namespace Utils.Graph
{
    public class Edge
    {
        public int From { get; set; }
        public int To { get; set; }

        public Edge(int from, int to)
        {
            From = from;
            To = to;
        }

        public bool Same(Edge other)
        {
            return other.From == From && other.To == To;
        }

        public bool SameUndirected(Edge other)
        {
            // Also matches the reversed pair, so 2→5 equals 5→2.
            return Same(other) || (other.To == From && other.From == To);
        }

        public int[] NodeIndices()
        {
            return new int[] { From, To };
        }

        public bool Connects(Edge other)
        {
            // True when the two edges share any endpoint, including when both are the same edge.
            return From == other.From || From == other.To || To == other.From || To == other.To;
        }

        public bool Contains(int node)
        {
            return From == node || To == node;
        }
    }

    public class EdgeCluster
    {
        public List<int> EdgeIndexes { get; set; }

        public EdgeCluster(List<int> edgeIndexes)
        {
            this.EdgeIndexes = edgeIndexes;
        }
    }
}
