/*
 * Holds nodes and index-based edges and derives edge groupings from them. Edges refer to nodes by
 * position in Nodes, and the clustering and cycle test refer to edges by position in Edges, so
 * reordering either list invalidates earlier results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Graph
{
    public class Graph<T, T2>
        where T2 : Edge
    {
        public IList<T> Nodes { get; set; }
        public IList<T2> Edges { get; set; }

        public Graph(IList<T> nodes, IList<T2> edges)
        {
            Nodes = nodes;
            Edges = edges;
        }

        public IEnumerable<int> NodesInEdges()
        {
            // Endpoints are not deduplicated; a node appears once per edge touching it.
            return Edges.SelectMany(e => new int[] { e.From, e.To });
        }

        public IEnumerable<int> NodesInEdgesByIndexes(IEnumerable<int> indexes)
        {
            return indexes.SelectMany(i => new int[] { Edges[i].From, Edges[i].To });
        }

        public DefaultDictionary<int, HashSet<int>> MakeNodeIndexToEdgeIndexMapping()
        {
            DefaultDictionary<int, HashSet<int>> ret = new DefaultDictionary<int, HashSet<int>>();
            for (int i = 0; i < Edges.Count; i++)
            {
                var edge = Edges[i];
                ret[edge.From].Add(i);
                // A self-loop adds its index once, since the set drops the repeat.
                ret[edge.To].Add(i);
            }
            return ret;
        }

        public List<EdgeCluster> CreateEdgeClusters()
        {
            List<EdgeCluster> edgeClusters = new List<EdgeCluster>();

            // Loops until every edge index sits in some cluster; with no edges it returns an empty
            // list at once.
            while (edgeClusters.Sum(c => c.EdgeIndexes.Count) != Edges.Count)
            {
                List<int> newCluster = new List<int>();

                // Seeds each cluster with the lowest edge index not yet clustered.
                var startIndex = Enumerable.Range(0, Edges.Count).Except(edgeClusters.SelectMany(c => c.EdgeIndexes)).First();
                newCluster.Add(startIndex);
                while (true)
                {
                    var connectedEdgeIndexes =
                        Enumerable.Range(0, Edges.Count).Except(edgeClusters.SelectMany(c => c.EdgeIndexes)).Except(newCluster).Where(edgeIndex =>
                        newCluster.Any(ei => Edges[ei].Connects(Edges[edgeIndex])));
                    if (!connectedEdgeIndexes.Any())
                    {
                        edgeClusters.Add(new EdgeCluster(newCluster));
                        break;
                    }
                    // Grows the cluster by every unclustered edge sharing an endpoint with it;
                    // edges 0→1, 1→2 and 5→6 end as clusters {0,1} and {2}.
                    newCluster = newCluster.Union(connectedEdgeIndexes).ToList();
                }
            }

            return edgeClusters;
        }

        public bool IsCycle(EdgeCluster cluster)
        {
            var edgesInCluster = Common.SelectByIndexes(Edges, cluster.EdgeIndexes);
            // A triangle passes because each of its three nodes lies on exactly two edges, while a
            // path fails at its ends.
            return new HashSet<int>(edgesInCluster.SelectMany(e => e.NodeIndices())).All(n => edgesInCluster.Count(e => e.Contains(n)) == 2);
        }
    }

}
