// Stand-in for Rhino.Geometry (RhinoCommon): the points, transforms and curves 003_TorbeFenGH calls,
// with plain math for each member. Written from 003's callers; not RhinoCommon's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    /// <summary>
    /// Plain vector math stands in for RhinoCommon's points, vectors, planes and 4x4 transforms,
    /// whose products compose right to left, so Rotation and Mirror move the centre to the origin,
    /// act there and move back. Curves here are polylines known only by their vertices: Contains
    /// projects them and the test point into the plane, reports Coincident within tolerance of an
    /// edge, and otherwise counts the edges crossed by a ray toward +u; AreaMassProperties halves
    /// the length of the summed vertex cross products.
    /// </summary>
    public struct Point3d
    {
        public double X, Y, Z;

        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Point3d Origin => new Point3d(0, 0, 0);

        internal double DistanceTo(Point3d other)
        {
            return Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));
        }

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.######},{1:0.######},{2:0.######}", X, Y, Z);
    }

    public struct Vector3d
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        internal static Vector3d YAxis => new Vector3d(0, 1, 0);

        internal double Dot(Vector3d other) => X * other.X + Y * other.Y + Z * other.Z;

        internal Vector3d Cross(Vector3d o) => new Vector3d(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);

        internal double Length => Math.Sqrt(Dot(this));

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.######},{1:0.######},{2:0.######}", X, Y, Z);
    }

    public struct Plane
    {
        internal Point3d Origin { get; set; }
        internal Vector3d XAxis { get; set; }
        internal Vector3d YAxis { get; set; }

        public static Plane WorldXY => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis };

        /// <summary>Coordinates of a point in this plane's axes (axes are unit length).</summary>
        internal (double u, double v) Project(Point3d p)
        {
            var d = p - Origin;
            return (d.Dot(XAxis), d.Dot(YAxis));
        }
    }

    /// <summary>A 4x4 matrix acting on points as column vectors (x, y, z, 1).</summary>
    public struct Transform
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;

        public static Transform Identity => new Transform { M00 = 1, M11 = 1, M22 = 1, M33 = 1 };

        public static Transform Translation(Vector3d motion)
        {
            var t = Identity;
            t.M03 = motion.X;
            t.M13 = motion.Y;
            t.M23 = motion.Z;
            return t;
        }

        /// <summary>Rotation about the Z axis through <paramref name="center"/>.</summary>
        public static Transform Rotation(double angleRadians, Point3d center)
        {
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians);
            var r = Identity;
            r.M00 = c; r.M01 = -s;
            r.M10 = s; r.M11 = c;
            return Translation(new Vector3d(center.X, center.Y, center.Z)) * r * Translation(new Vector3d(-center.X, -center.Y, -center.Z));
        }

        /// <summary>Reflection in the plane through <paramref name="pointOnMirrorPlane"/> with the given normal.</summary>
        public static Transform Mirror(Point3d pointOnMirrorPlane, Vector3d normalToMirrorPlane)
        {
            var n = normalToMirrorPlane;
            double len = n.Length;
            double x = n.X / len, y = n.Y / len, z = n.Z / len;
            var m = Identity;
            m.M00 = 1 - 2 * x * x; m.M01 = -2 * x * y; m.M02 = -2 * x * z;
            m.M10 = -2 * y * x; m.M11 = 1 - 2 * y * y; m.M12 = -2 * y * z;
            m.M20 = -2 * z * x; m.M21 = -2 * z * y; m.M22 = 1 - 2 * z * z;
            var p = pointOnMirrorPlane;
            return Translation(new Vector3d(p.X, p.Y, p.Z)) * m * Translation(new Vector3d(-p.X, -p.Y, -p.Z));
        }

        double this[int r, int c]
        {
            get
            {
                switch (r * 4 + c)
                {
                    case 0: return M00; case 1: return M01; case 2: return M02; case 3: return M03;
                    case 4: return M10; case 5: return M11; case 6: return M12; case 7: return M13;
                    case 8: return M20; case 9: return M21; case 10: return M22; case 11: return M23;
                    case 12: return M30; case 13: return M31; case 14: return M32; default: return M33;
                }
            }
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var v = new double[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    for (int k = 0; k < 4; k++)
                        v[r * 4 + c] += a[r, k] * b[k, c];
            return new Transform
            {
                M00 = v[0], M01 = v[1], M02 = v[2], M03 = v[3], M10 = v[4], M11 = v[5], M12 = v[6], M13 = v[7],
                M20 = v[8], M21 = v[9], M22 = v[10], M23 = v[11], M30 = v[12], M31 = v[13], M32 = v[14], M33 = v[15],
            };
        }

        public override string ToString()
        {
            var t = this;
            return string.Join(", ", Enumerable.Range(0, 4).Select(r => "R" + r + "=(" +
                string.Join(",", Enumerable.Range(0, 4).Select(c => (Math.Round(t[r, c], 6) + 0.0).ToString("0.######", CultureInfo.InvariantCulture))) + ")"));
        }
    }

    public abstract class GeometryBase
    {
        /// <summary>
        /// GeometryBase here has only ObjectType; RhinoCommon's also carries transforming,
        /// duplication and bounding boxes.
        /// </summary>
        public abstract ObjectType ObjectType { get; }
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; }

        public override ObjectType ObjectType => ObjectType.Point;

        public override string ToString() => "Point (" + Location + ")";
    }

    public enum PointContainment
    {
        Unset,
        Inside,
        Outside,
        Coincident,
    }

    public abstract class Curve : GeometryBase
    {
        public override ObjectType ObjectType => ObjectType.Curve;

        /// <summary>The corner points the curve runs through, in order.</summary>
        internal abstract IReadOnlyList<Point3d> Vertices { get; }

        public Point3d PointAtStart => Vertices[0];

        internal bool IsClosed => Vertices.Count > 2 && Vertices[0].DistanceTo(Vertices[Vertices.Count - 1]) <= RhinoMath.ZeroTolerance;

        /// <summary>
        /// Where <paramref name="testPoint"/> lies against this closed curve, both seen in
        /// <paramref name="plane"/>: within <paramref name="tolerance"/> of the curve is Coincident.
        /// Unset for an open curve.
        /// </summary>
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed)
                return PointContainment.Unset;
            var (px, py) = plane.Project(testPoint);
            // Only the vertices are read, so only polylines can be tested here; RhinoCommon tests
            // any closed planar curve.
            var pts = Vertices.Select(plane.Project).ToList();
            bool inside = false;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                var (ax, ay) = pts[i];
                var (bx, by) = pts[i + 1];
                double dx = bx - ax, dy = by - ay, lenSq = dx * dx + dy * dy;
                double t = lenSq == 0 ? 0 : Math.Clamp(((px - ax) * dx + (py - ay) * dy) / lenSq, 0, 1);
                double ex = ax + t * dx - px, ey = ay + t * dy - py;
                if (Math.Sqrt(ex * ex + ey * ey) <= tolerance)
                    return PointContainment.Coincident;
                if ((ay > py) != (by > py) && px < ax + (py - ay) * dx / dy)
                    inside = !inside;
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }
    }

    public class PolylineCurve : Curve
    {
        readonly List<Point3d> points;

        public PolylineCurve(IEnumerable<Point3d> points)
        {
            this.points = points.ToList();
        }

        internal override IReadOnlyList<Point3d> Vertices => points;

        public override string ToString() => "Polyline Curve (" + string.Join(" ", points.Select(p => "(" + p + ")")) + ")";
    }

    public class AreaMassProperties
    {
        /// <summary>
        /// Only Area is filled here; RhinoCommon's AreaMassProperties also gives the centroid and
        /// moments.
        /// </summary>
        public double Area { get; private set; }

        /// <summary>Area enclosed by a closed planar curve; null for an open curve.</summary>
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed)
                return null;
            var pts = closedPlanarCurve.Vertices;
            var sum = new Vector3d(0, 0, 0);
            for (int i = 0; i < pts.Count - 1; i++)
            {
                var c = (pts[i] - Point3d.Origin).Cross(pts[i + 1] - Point3d.Origin);
                sum = new Vector3d(sum.X + c.X, sum.Y + c.Y, sum.Z + c.Z);
            }
            return new AreaMassProperties { Area = sum.Length / 2 };
        }
    }
}
