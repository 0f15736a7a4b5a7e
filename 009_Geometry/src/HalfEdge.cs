/*
 * Splits a set of line segments into the closed faces they enclose. The constructor turns the
 * deduplicated lines into a graph whose nodes are unique points and whose edges come in directed
 * pairs, one in each direction per line. ConstructCycles walks those directed edges, greedily
 * chaining unused edges by angle until every edge belongs to one cycle. ConstructPolygons maps
 * each cycle to a polygon, and ConstructInternalPolygons orients, sorts and simplifies them,
 * dropping the largest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Utils;
using Utils.Graph;

namespace Geometry
{
    public class HalfEdge
    {
        public Graph<IntPoint, Edge> Graph { get; }

        public HalfEdge(IEnumerable<PFLine> lines)
        {
            var withoutDuplicates = Geo.RemoveDuplicates(lines.ToList());
            // Points are made unique by coordinates, keeping the first of each group; IndexOf
            // below finds that kept point because ClipperLib IntPoint equality compares X and Y.
            var points = withoutDuplicates.SelectMany(l => l.Points).GroupBy(p => (p.X, p.Y)).Select(g => g.First()).ToList();
            var edges = withoutDuplicates.Select(l => new Edge(points.IndexOf(l.Points[0]), points.IndexOf(l.Points[1]))).ToList();

            // Reverse edges are appended after all forward ones, so for n lines edge k and edge k
            // + n are the same line in opposite directions; three lines give six edges.
            edges.AddRange(withoutDuplicates.Select(l => new Edge(points.IndexOf(l.Points[1]), points.IndexOf(l.Points[0]))).ToList());

            Graph = new Graph<IntPoint, Edge>(points, edges);
        }

        public IEnumerable<PFPolygon> ConstructInternalPolygons()
        {
            var polygons = ConstructPolygons().ToList();

            for (var i = 0; i < polygons.Count; i++)
            {
                polygons[i].MakeCCW();
            }

            var sorted = polygons.OrderBy(p => p.Area()).ToList();
            sorted.RemoveLast(); // Largest polygon is the outside border, so its area should be removed
            sorted.ForEach(p => p.Simplify());
            return sorted;
        }

        public IEnumerable<PFPolygon> ConstructPolygons()
        {
            // Each edge contributes its From node, so a cycle of k edges becomes a polygon with k
            // vertices.
            return ConstructCycles().Select(l => new PFPolygon(l.Select(p => Graph.Nodes[Graph.Edges[p].From])));
        }

        private IEnumerable<List<int>> ConstructCycles()
        {
            var cycles = new List<List<int>>();

            // Every edge added to a cycle is excluded from later candidates, so no edge is shared
            // between cycles. The loop ends once all edges are used, and each pass adds at least
            // its seed edge.
            while (cycles.Sum(p => p.Count) < Graph.Edges.Count)
            {
                // The seed is the lowest-index edge not yet in any cycle.
                cycles.Add(new List<int> { Enumerable.Range(0, Graph.Edges.Count).Except(cycles.SelectMany(p => p)).First() });

                while (true)
                {
                    var currentCycle = cycles.Last();
                    var candidates = GetEdgeCandidates(cycles, currentCycle);

                    if (candidates.None())
                    {
                        break;
                    }

                    var candidate = candidates.First();

                    var currentFirstPoint = Graph.Nodes[Graph.Edges[currentCycle.First()].From];
                    var currentLastPoint = Graph.Nodes[Graph.Edges[currentCycle.Last()].To];

                    // Closing is only considered once the chain has come back to its start node.
                    // The candidate's angle is compared with the first edge's, and if it is
                    // smaller the cycle stops here rather than running past its start.
                    if (Geo.SamePoint(currentFirstPoint, currentLastPoint))
                    {
                        var angle = Geo.Angle(currentFirstPoint, Graph.Nodes[Graph.Edges[currentCycle.Last()].From], Graph.Nodes[Graph.Edges[candidate].To]);
                        var firstAngle = Geo.Angle(currentFirstPoint, Graph.Nodes[Graph.Edges[currentCycle.Last()].From], Graph.Nodes[Graph.Edges[currentCycle.First()].To]);

                        if (angle < firstAngle) // Can't pick the next candidate since it would create an invalid cycle
                        {
                            break;
                        }
                    }

                    currentCycle.Add(candidate);
                }
            }

            return cycles;
        }

        /// <summary>
        /// Candidates include the reverse of the last edge if it is still unused. The descending
        /// order puts first the edge with the largest Geo.Angle, measured from the last edge's
        /// endpoints to the candidate's end, and ConstructCycles takes only that one.
        /// </summary>
        private IOrderedEnumerable<int> GetEdgeCandidates(List<List<int>> cycles, List<int> currentCycle)
        {
            // Fetch edge candidates that anchor at the last edge's to attribute, and are not included in any cycle
            return Enumerable.Range(0, Graph.Edges.Count).Except(cycles.SelectMany(c => c)).Where(i => Graph.Edges[i].From == Graph.Edges[currentCycle.Last()].To).
            // Order by angle so that only the candidates that follow the current edge is added
            OrderByDescending(edge => Geo.Angle(Graph.Nodes[Graph.Edges[currentCycle.Last()].To], Graph.Nodes[Graph.Edges[currentCycle.Last()].From], Graph.Nodes[Graph.Edges[edge].To]));
        }
    }
}
