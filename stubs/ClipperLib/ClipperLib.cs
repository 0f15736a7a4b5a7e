// Stand-in for the old ClipperLib (Clipper 4/5) API that the geometry code calls.
// Only the members used are here; the clipping and offsetting work is handed on to the Clipper2 package.
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace ClipperLib
{
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }
    }

    public enum PolyType { ptSubject, ptClip }

    public enum ClipType { ctIntersection, ctUnion, ctDifference }

    public enum PolyFillType { pftEvenOdd, pftNonZero }

    public enum JoinType { jtMiter }

    public class Clipper
    {
        private readonly Paths64 subjects = new Paths64();
        private readonly Paths64 clips = new Paths64();

        public bool AddPolygon(List<IntPoint> polygon, PolyType polyType)
        {
            (polyType == PolyType.ptSubject ? subjects : clips).Add(ToPath(polygon));
            // Always true in this stub, whereas ClipperLib returns false for a polygon it cannot
            // add, such as one with fewer than three points.
            return true;
        }

        public bool AddPolygons(List<List<IntPoint>> polygons, PolyType polyType)
        {
            foreach (var polygon in polygons) AddPolygon(polygon, polyType);
            return true;
        }

        public bool Execute(ClipType clipType, List<List<IntPoint>> solution) =>
            Execute(clipType, solution, PolyFillType.pftEvenOdd, PolyFillType.pftEvenOdd);

        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            var clipper = new Clipper64();
            clipper.AddSubject(subjects);
            clipper.AddClip(clips);
            var result = new Paths64();
            // Only subjFillType sets the fill rule, and clipFillType is never read, whereas
            // ClipperLib applies each fill type to its own polygon set.
            var ok = clipper.Execute(ToClipType(clipType), subjFillType == PolyFillType.pftNonZero ? FillRule.NonZero : FillRule.EvenOdd, result);
            solution.Clear();
            solution.AddRange(FromPaths(result));
            return ok;
        }

        /// <summary>Signed area: counter-clockwise polygons are positive.</summary>
        public static double Area(List<IntPoint> polygon) => Clipper2Lib.Clipper.Area(ToPath(polygon));

        public static List<List<IntPoint>> OffsetPolygons(List<List<IntPoint>> polygons, double delta, JoinType joinType) =>
            FromPaths(Clipper2Lib.Clipper.InflatePaths(new Paths64(polygons.Select(ToPath)), delta, Clipper2Lib.JoinType.Miter, EndType.Polygon, 2.0));

        private static Clipper2Lib.ClipType ToClipType(ClipType clipType) => clipType switch
        {
            ClipType.ctIntersection => Clipper2Lib.ClipType.Intersection,
            ClipType.ctUnion => Clipper2Lib.ClipType.Union,
            _ => Clipper2Lib.ClipType.Difference,
        };

        private static Path64 ToPath(List<IntPoint> polygon) => new Path64(polygon.Select(p => new Point64(p.X, p.Y)));

        private static List<List<IntPoint>> FromPaths(Paths64 paths) =>
            paths.Select(path => path.Select(p => new IntPoint(p.X, p.Y)).ToList()).ToList();
    }
}
