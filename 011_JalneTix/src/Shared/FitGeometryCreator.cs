/*
 * Turns a set of 2D line segments into a FitGeometry made of one boundary polygon plus entrance
 * polylines. The segments are joined into a connectivity graph and split into edge clusters. Each
 * cluster that forms a cycle becomes a polygon, and each other cluster becomes an open polyline.
 * The largest polygon by area is the boundary and the remaining polygons are holes. Each failure
 * returns null with false feedback and a user message; success returns true feedback with an empty
 * message.
 */
using System.Collections.Generic;
using System.Linq;
using Geometry.Float;
using Dorvomex.RevitAsset.Asset;
using Utils.Graph;
using Utils;

namespace JalneTix.Shared;

public static class FitGeometryCreator
{
    private const double distanceEntranceBoundary = 102; // Entrances at most 100 mm away from boundary, + 2 mm buffer because of floating point error. (4" + 0.1")

    public static FitGeometry Create(IList<Line2D> lines, out ThingWithString<bool> feedback)
    {
        var connectivityGraph = Line2D.CreateConnectivityGraph(lines, 0.01);
        var clusters = connectivityGraph.CreateEdgeClusters();
        // The cycles query is lazy, so IsCycle runs again each time it is enumerated below.
        var cycles = clusters.Where(cluster => connectivityGraph.IsCycle(cluster));
        if (cycles.None())
        {
            feedback = new ThingWithString<bool>(false, "Error, couldn't added asset. Please ensure that the model lines are forming a closed polygon around the asset");
            return null;
        }
        var clustersWithNoCycle = clusters.Where(cluster => !connectivityGraph.IsCycle(cluster));
        var polygons = cycles.Select(cluster => PolygonFromCycle(connectivityGraph, cluster.EdgeIndexes)).ToList();
        var polylines = clustersWithNoCycle.Select(cluster => PolylineFromCluster(connectivityGraph, cluster.EdgeIndexes)).ToList();
        // Polygons are made counterclockwise before they are ordered by Area().
        polygons.ForEach(p => p.MakeCCW());
        var polygonsOrderedByArea = polygons.OrderByDescending(p => p.Area());
        // The earlier check guarantees at least one cycle, so First() has an element to return.
        Polygon2D boundary = polygonsOrderedByArea.First();
        var holes = polygonsOrderedByArea.Skip(1).Select(p => p.ToPolyline());
        // A hole is judged only by the centroid of its first segment. For example, a second closed
        // loop whose first segment midpoint is 50 from the boundary is rejected here.
        if (holes.Any(p => boundary.Distance(p.ExplodeToLines()[0].Centroid()) <= distanceEntranceBoundary))
        {
            feedback = new ThingWithString<bool>(false, "Error, couldn't added asset. Please ensure that select only 1 closed boundary from model lines, and model lines outside of the boundary as entrance lines");
            return null;
        }
        var entranceCandidates = polylines.Concat(holes).ToList();
        var entranceMainLines = new List<Polyline2D>();
        // A segment from (0,0) to (0,40) has centroid (0,20), and its candidate qualifies if that
        // point is at most 102 from the boundary.
        var entranceSubLines = entranceCandidates.Where(p => boundary.Distance(p.ExplodeToLines()[0].Centroid()) <= distanceEntranceBoundary).ToList();
        if (entranceSubLines.None())
        {
            feedback = new ThingWithString<bool>(false, "Error, couldn't added asset. Please ensure that you also select a model line, outside of the boundary polygon, but closer than 100mm or 4″, as entrance");
            return null;
        }
        var result = new FitGeometry(boundary, entranceMainLines, entranceSubLines);
        feedback = new ThingWithString<bool>(true, "");
        return result;
    }

    /// <summary>
    /// Starts at a node with exactly one connection and keeps stepping to a neighbour not yet
    /// visited. For a chain A–B–C starting at A, the order is A, B, C. First() throws if there is
    /// no such end node or no unvisited neighbour.
    /// </summary>
    private static Polyline2D PolylineFromCluster(UndirectedGraph<Point2D, Edge> connectivityGraph, List<int> edgeIndexes)
    {
        // The set drops node indexes shared by consecutive edges, so the loop stops at the count
        // of distinct nodes.
        var nodeIndexes = new HashSet<int>(connectivityGraph.NodesInEdgesByIndexes(edgeIndexes));
        var nodeIndexWith1Connectivity = nodeIndexes.Where(n => connectivityGraph.ConnectingNodeIndexes(n).Count() == 1).First();

        var nodeIndexesSortedByConnectivity = new List<int>() { nodeIndexWith1Connectivity };
        while (nodeIndexesSortedByConnectivity.Count != nodeIndexes.Count)
        {
            int lastNode = nodeIndexesSortedByConnectivity.Last();
            int connectedNode = connectivityGraph.ConnectingNodeIndexes(lastNode).Except(nodeIndexesSortedByConnectivity).First();
            nodeIndexesSortedByConnectivity.Add(connectedNode);
        }

        var points = connectivityGraph.Nodes.SelectByIndexes(nodeIndexesSortedByConnectivity).ToList();
        return new Polyline2D(points);
    }

    private static Polygon2D PolygonFromCycle(UndirectedGraph<Point2D, Edge> graph, List<int> edgeCluster)
    {
        var sortedEdgeClusterByConnectivity = SortEdgesByConnectivityCycle(graph, edgeCluster);
        // Taking the From node of each chained edge lists each cycle vertex once, in travel order.
        var nodeIndexes = sortedEdgeClusterByConnectivity.Select(edgeIndex => graph.Edges[edgeIndex].From).ToList();
        return new Polygon2D(graph.Nodes.SelectByIndexes(nodeIndexes));
    }

    /// <summary>
    /// Starting from the cluster's first edge, each next edge is the one whose From equals the
    /// previous edge's To. For example, edges 0:(1→2), 1:(2→3) and 2:(3→1) give the order 0, 1, 2.
    /// </summary>
    private static List<int> SortEdgesByConnectivityCycle(UndirectedGraph<Point2D, Edge> graph, List<int> edgeCluster)
    {
        var edgesSortedByConnectivityCycle = new List<int>();
        edgesSortedByConnectivityCycle.Add(edgeCluster[0]);
        while (edgesSortedByConnectivityCycle.Count != edgeCluster.Count)
        {
            var edge = graph.Edges[edgesSortedByConnectivityCycle.Last()];
            int nodeIndexToSearchFrom = edge.To;
            int edgeIndex = edgeCluster.Where(edgeIndex => graph.Edges[edgeIndex].From == nodeIndexToSearchFrom).First();
            edgesSortedByConnectivityCycle.Add(edgeIndex);
        }
        return edgesSortedByConnectivityCycle;
    }
}
