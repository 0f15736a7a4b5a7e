/*
 * Splits edges into groups that share endpoints and returns each group as a set of positions in
 * the edge list. Edges are added one at a time, and each merges whichever existing groups it
 * touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Graph
{
    public static class Utils
    {
        public static List<HashSet<int>> GroupEdgesByConnectivity<T>(IList<T> edges)
            where T : Edge
        {
            List<HashSet<int>> connectedEdgeGroups = new List<HashSet<int>>();
            for (int i = 0; i < edges.Count; i++)
            {
                var edge = edges[i];

                List<int> indicesOfConnectedGroups = new List<int>();
                // Scanning groups from the end puts matches in descending order, so the RemoveAt
                // calls below don't shift indices still to be removed.
                for (int j = connectedEdgeGroups.Count - 1; j >= 0; j--)
                {
                    var group = connectedEdgeGroups[j];
                    var indices = Common.SelectByIndexes(edges, group).SelectMany(e => e.NodeIndices());
                    if (indices.Contains(edge.From) || indices.Contains(edge.To))
                    {
                        indicesOfConnectedGroups.Add(j);
                    }
                }

                if (Common.None(indicesOfConnectedGroups))
                {
                    connectedEdgeGroups.Add(new HashSet<int> { i });
                    continue;
                }
                if (indicesOfConnectedGroups.Count == 1)
                {
                    connectedEdgeGroups[indicesOfConnectedGroups[0]].Add(i);
                    continue;
                }

                // Joins every touched group with the new edge; for edges 0→1, 2→3 then 1→2, the
                // third merges {0} and {1} into {0,1,2}.
                var newSingleGroup = Common.UnionMultiple(Common.SelectByIndexes(connectedEdgeGroups, indicesOfConnectedGroups));
                newSingleGroup.Add(i);
                foreach (var index in indicesOfConnectedGroups)
                {
                    connectedEdgeGroups.RemoveAt(index);
                }
                connectedEdgeGroups.Add(newSingleGroup);
            }
            return connectedEdgeGroups;
        }
    }
}
