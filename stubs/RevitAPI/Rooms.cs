// Stand-in for the Revit API rooms and plan topology (Autodesk.Revit.DB, .DB.Architecture): plan
// circuits found from the room-bounding walls and room boundary lines of a level, and rooms with their
// boundary segments, as 011_JalneTix calls them. Written from 011's callers; not Autodesk's code.
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public enum SpatialElementBoundaryLocation
    {
        Finish,
        Center,
    }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; }
    }

    public class BoundarySegment
    {
        private readonly Curve curve;

        internal BoundarySegment(Curve curve)
        {
            this.curve = curve;
        }

        public Curve GetCurve() => curve;
    }

    /// <summary>An element with boundary loops (walls are lines, so Finish and Center give the same loops here).</summary>
    public class SpatialElement : Element
    {
        internal List<List<Curve>> Loops = new List<List<Curve>>();

        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
            => Loops.Select(loop => (IList<BoundarySegment>)loop.Select(c => new BoundarySegment(c)).ToList()).ToList();

        internal override IEnumerable<XYZ> GeometryPoints => Loops.SelectMany(l => l.SelectMany(c => c.Tessellate()));
    }

    /// <summary>
    /// The closed areas of a level: each bounded face of the plan graph made by the level's
    /// room-bounding walls and room boundary lines (split where they cross or touch; dangling ends
    /// dropped). A loose island inside a face is not a hole of that face here.
    /// </summary>
    public class PlanTopology
    {
        private const double Tolerance = 1e-6;

        public PlanCircuitSet Circuits { get; }

        internal PlanTopology(Document document, Level level)
        {
            var walls = document.Elements.OfType<Wall>().Where(w => w.LevelId == level.Id)
                .Where(w => w.get_Parameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING)?.AsValueString() != "No")
                .Select(w => (w.Location as LocationCurve)?.Curve);
            var lines = document.Elements.OfType<ModelCurve>().Where(m => m.IsRoomSeparation && m.LevelId == level.Id).Select(m => m.GeometryCurve);
            var segments = walls.Concat(lines).Where(c => c != null)
                .Select(c => (c.GetEndPoint(0), c.GetEndPoint(1))).ToList();
            Circuits = new PlanCircuitSet();
            foreach (var face in Faces(Split(segments)))
                Circuits.Items.Add(new PlanCircuit(level, face.Select(p => new XYZ(p.X, p.Y, level.Elevation)).ToList()));
        }

        /// <summary>Cuts each segment at every point where another segment crosses or touches it.</summary>
        private static List<(XYZ, XYZ)> Split(List<(XYZ a, XYZ b)> segments)
        {
            var result = new List<(XYZ, XYZ)>();
            foreach (var (a, b) in segments)
            {
                var d = b - a;
                var cuts = new List<double> { 0, 1 };
                foreach (var (c, e) in segments)
                {
                    var f = e - c;
                    double denominator = d.X * f.Y - d.Y * f.X;
                    if (Math.Abs(denominator) > Tolerance)
                    {
                        double t = ((c.X - a.X) * f.Y - (c.Y - a.Y) * f.X) / denominator;
                        double u = ((c.X - a.X) * d.Y - (c.Y - a.Y) * d.X) / denominator;
                        if (t > Tolerance && t < 1 - Tolerance && u > -Tolerance && u < 1 + Tolerance)
                            cuts.Add(t);
                    }
                    else
                        foreach (var p in new[] { c, e })
                        {
                            double t = (p - a).Dot(d) / d.Dot(d);
                            if (t > 0 && t < 1 && ((a + t * d) - p).Length < Tolerance)
                                cuts.Add(t);
                        }
                }
                var sorted = cuts.OrderBy(t => t).ToList();
                for (int i = 1; i < sorted.Count; i++)
                    if ((sorted[i] - sorted[i - 1]) * d.Length > Tolerance)
                        result.Add((a + sorted[i - 1] * d, a + sorted[i] * d));
            }
            return result;
        }

        /// <summary>Walks the bounded faces of the planar graph, each counter-clockwise (face on the left).</summary>
        private static List<List<XYZ>> Faces(List<(XYZ a, XYZ b)> segments)
        {
            var nodes = new List<XYZ>();
            int NodeOf(XYZ p)
            {
                int i = nodes.FindIndex(n => (n - p).Length < 1e-4);
                if (i >= 0)
                    return i;
                nodes.Add(p);
                return nodes.Count - 1;
            }
            var neighbours = new Dictionary<int, HashSet<int>>();
            foreach (var (a, b) in segments)
            {
                int i = NodeOf(a), j = NodeOf(b);
                if (i == j)
                    continue;
                foreach (var (from, to) in new[] { (i, j), (j, i) })
                {
                    if (!neighbours.ContainsKey(from))
                        neighbours[from] = new HashSet<int>();
                    neighbours[from].Add(to);
                }
            }
            // Dangling ends bound nothing: drop nodes with one neighbour until none is left.
            int loose;
            while ((loose = neighbours.Keys.FirstOrDefault(k => neighbours[k].Count < 2, -1)) >= 0)
            {
                foreach (var n in neighbours[loose])
                    neighbours[n].Remove(loose);
                neighbours.Remove(loose);
            }
            double Angle(int from, int to) => Math.Atan2(nodes[to].Y - nodes[from].Y, nodes[to].X - nodes[from].X);
            var visited = new HashSet<(int, int)>();
            var faces = new List<List<XYZ>>();
            foreach (var start in neighbours.SelectMany(kv => kv.Value.Select(to => (kv.Key, to))).ToList())
            {
                if (visited.Contains(start))
                    continue;
                var face = new List<XYZ>();
                var edge = start;
                while (visited.Add(edge))
                {
                    var (from, at) = edge;
                    face.Add(nodes[from]);
                    double back = Angle(at, from);
                    // Next edge: the first one clockwise from the way back.
                    int next = neighbours[at].OrderBy(n => n == from ? 2 * Math.PI : ((back - Angle(at, n)) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI)).First();
                    edge = (at, next);
                }
                // Points cut only by a dangling end lie on a straight run: leave them out.
                face = face.Where((p, i) => Math.Abs((p - face[(i + face.Count - 1) % face.Count]).Cross(face[(i + 1) % face.Count] - p).Z) > Tolerance).ToList();
                if (face.Count > 2 && SignedArea(face) > Tolerance)
                    faces.Add(face);
            }
            return faces;
        }

        internal static double SignedArea(IList<XYZ> loop)
            => loop.Select((p, i) => p.X * loop[(i + 1) % loop.Count].Y - loop[(i + 1) % loop.Count].X * p.Y).Sum() / 2;
    }

    public class PlanCircuitSet : IEnumerable<PlanCircuit>
    {
        internal readonly List<PlanCircuit> Items = new List<PlanCircuit>();

        public IEnumerator<PlanCircuit> GetEnumerator() => Items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PlanCircuit
    {
        internal readonly Level Level;
        internal readonly List<XYZ> Loop;

        internal PlanCircuit(Level level, List<XYZ> loop)
        {
            Level = level;
            Loop = loop;
        }

        /// <summary>
        /// A point inside the circuit: on a horizontal line just above the lowest corner, the middle
        /// between the first two crossings with the loop.
        /// </summary>
        public UV GetPointInside()
        {
            var ys = Loop.Select(p => p.Y).Distinct().OrderBy(y => y).ToList();
            double y = (ys[0] + ys[1]) / 2;
            var xs = Loop.Select((p, i) => (p, q: Loop[(i + 1) % Loop.Count]))
                .Where(s => (s.p.Y - y) * (s.q.Y - y) < 0)
                .Select(s => s.p.X + (y - s.p.Y) / (s.q.Y - s.p.Y) * (s.q.X - s.p.X))
                .OrderBy(x => x).ToList();
            return new UV((xs[0] + xs[1]) / 2, y);
        }

        internal List<Curve> Curves() => Loop.Select((p, i) => (Curve)Line.CreateBound(p, Loop[(i + 1) % Loop.Count])).ToList();
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        internal Room()
        {
        }
    }
}
