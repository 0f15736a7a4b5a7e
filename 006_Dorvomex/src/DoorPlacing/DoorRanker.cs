/*
 * Scores door candidates with a sum of decision trees loaded from JSON and turns the scores into
 * weights. Load parses the file into flat per-tree arrays, and its feature list must equal
 * DoorGeometry.FeatureNames. AddCandidates spaces candidate points along each of the room's door
 * lines with Positions and scores each one through Score on DoorGeometry.Features. It then adds
 * each point, with a softmax weight, to the line it lies on.
 */
using ClipperLib;
using Geometry;
using Newtonsoft.Json.Linq;
using Utils;
using Dorvomex.Entities;
using Dorvomex.Furnishing.DoorPlacing;

namespace Dorvomex.DoorPlacing;

public class DoorRanker
{
    private readonly float[][] thresholds;
    private readonly int[] nodeStart, leafStart, feature, threshold, left, right, leaf;
    private readonly double leafScale;

    private DoorRanker(JObject model)
    {
        // SequenceEqual fails on any difference in count or order, and Score reads inputs by
        // position.
        if (!((JArray)model["features"]).Select(x => (string)x).ToArray().SequenceEqual(DoorGeometry.FeatureNames))
        {
            throw new InvalidDataException("door_ranker.json was trained on other features than DoorGeometry computes.");
        }

        int[] Starts(int[] counts)
        {
            // Exclusive prefix sum: per-tree counts [3,5,2] give start offsets [0,3,8] into the
            // flat node and leaf arrays.
            int[] starts = new int[counts.Length];
            for (int i = 1; i < starts.Length; i++)
            {
                starts[i] = starts[i - 1] + counts[i - 1];
            }

            return starts;
        }

        thresholds = ((JArray)model["thresholds"]).Select(t => t.Select(x => (float)x).ToArray()).ToArray();
        nodeStart = Starts(Ints("n_nodes"));
        leafStart = Starts(Ints("n_leaves"));
        feature = Ints("f");
        threshold = Ints("t");
        left = Ints("l");
        right = Ints("r");
        leaf = Ints("v");
        leafScale = (double)model["leaf_scale"];

        // Ints is declared after it is used above, which works because a local function is visible
        // throughout the constructor.
        int[] Ints(string key) => ((JArray)model[key]).Select(x => (int)x).ToArray();
    }

    /// <summary>
    /// Returns null when the file is missing, so callers must check the result before using it.
    /// </summary>
    public static DoorRanker Load(string path) => !File.Exists(path)
        ? null
        : new DoorRanker(JObject.Parse(File.ReadAllText(path)));

    /// <summary>
    /// Scores every candidate position on the room's door lines and adds each one
    /// to its line, weighted by a softmax over all of the room's candidates.
    /// </summary>
    public void AddCandidates(Plan plan, int roomIndex, DoorGeometry geometry)
    {
        // Needs at least one door option: with none, scores is empty and Max throws.
        List<DoorLine> lines = plan.Rooms[roomIndex].DoorDesigner.DoorOptions;
        List<Tuple<int, IntPoint>> candidates = new List<Tuple<int, IntPoint>>();
        for (int i = 0; i < lines.Count; i++)
        {
            candidates.AddRange(Positions(lines[i].Line).Select(p => Tuple.Create(i, p)));
        }

        // Softmax with the max subtracted.
        double[] scores = candidates
            .Select(c => Score(geometry.Features(roomIndex, c.Item1, c.Item2)))
            .ToArray();
        // Subtracting the max keeps each exponent at or below 0, so Exp cannot overflow. The
        // weights sum to 1 over the whole room, not per line: scores 2 and 1 give 1/1.368 = 0.731
        // and 0.368/1.368 = 0.269.
        double max = scores.Max();
        double sum = scores.Sum(s => Math.Exp(s - max));
        for (int i = 0; i < candidates.Count; i++)
        {
            lines[candidates[i].Item1].Candidates.Add(
                new DoorCandidate(candidates[i].Item2.ToPFPoint(), Math.Exp(scores[i] - max) / sum));
        }
    }

    /// <summary>
    /// Positions every 100 mm measured from both ends of the line plus its midpoint,
    /// skipping any that lies within 30 mm of a position already taken.
    /// </summary>
    private static List<IntPoint> Positions(PFLine line)
    {
        IntPoint start = line.Start(), end = line.End();
        double length = Geometry.Geo.Distance(start, end);
        List<IntPoint> points = new List<IntPoint>();
        void Add(double t)
        {
            // A line shorter than Mm(1) maps every t to its start, so it yields a single position.
            IntPoint q = length < DoorGeometry.Mm(1)
                ? start
                : new IntPoint((long)Math.Round(start.X + (end.X - start.X) * t / length),
                               (long)Math.Round(start.Y + (end.Y - start.Y) * t / length));
            if (points.All(p => Geometry.Geo.Distance(p, q) > DoorGeometry.Mm(30)))
            {
                points.Add(q);
            }
        }

        // Example for length 250: t = 0, 100 and 200 add 0, 250, 100, 150, 200 and 50; the
        // midpoint 125 lies 25 from 100 and is dropped.
        for (double t = 0; t <= length + 1e-6; t += DoorGeometry.Mm(100))
        {
            Add(t);
            Add(length - t);
        }

        Add(length / 2);
        return points;
    }

    private double Score(float[] x)
    {
        int[] bins = new int[thresholds.Length];
        for (int f = 0; f < thresholds.Length; f++)
        {
            float[] edges = thresholds[f];
            // Lower-bound binary search: bins[f] becomes the count of edges strictly below x[f],
            // so the edges must be ascending. With edges [1,2,3], x = 2 gives 1 and x = 5 gives 3.
            int lo = 0, hi = edges.Length;
            while (lo < hi)
            {
                int mid = (lo + hi) >> 1;
                if (x[f] <= edges[mid])
                {
                    hi = mid;
                }
                else
                {
                    lo = mid + 1;
                }
            }

            bins[f] = lo;
        }

        long sum = 0;
        for (int t = 0; t < nodeStart.Length; t++)
        {
            // Node indices are relative to the tree's start, and splits compare bin numbers rather
            // than raw values. A negative child marks a leaf, and ~node maps -1 to leaf 0 and -3
            // to leaf 2.
            int n = nodeStart[t], node = 0;
            while (node >= 0)
            {
                node = bins[feature[n + node]] <= threshold[n + node] ? left[n + node] : right[n + node];
            }

            sum += leaf[leafStart[t] + ~node];
        }

        // The leaves are integers summed exactly in a long and scaled once by leaf_scale.
        return sum * leafScale;
    }
}
