// Stand-in for the Revit API geometry (Autodesk.Revit.DB): points, transforms, planes, lines and boxes
// that 011_JalneTix calls, with plain vector math. Written from 011's callers; not Autodesk's code.
// Lengths are in feet, as in Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Gives the geometry types plain vector math: a transform keeps three basis columns and an
    /// origin, and a location moves by applying a transform to its point or curve.
    /// </summary>
    public class XYZ
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(double s, XYZ a) => new XYZ(s * a.X, s * a.Y, s * a.Z);
        public static XYZ operator /(XYZ a, double s) => new XYZ(a.X / s, a.Y / s, a.Z / s);

        internal double Dot(XYZ b) => X * b.X + Y * b.Y + Z * b.Z;
        internal XYZ Cross(XYZ b) => new XYZ(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        internal double Length => Math.Sqrt(Dot(this));
        internal XYZ Normalized => this / Length;

        public override string ToString() => FormattableString.Invariant($"({X:0.###}, {Y:0.###}, {Z:0.###})");
    }

    public class UV
    {
        public double U { get; }
        public double V { get; }

        public UV(double u, double v)
        {
            U = u;
            V = v;
        }
    }

    /// <summary>A linear map (three basis columns) plus an origin.</summary>
    public class Transform
    {
        private XYZ bx = XYZ.BasisX, by = XYZ.BasisY, bz = XYZ.BasisZ, origin = new XYZ(0, 0, 0);

        public static Transform Identity => new Transform();

        public static Transform CreateTranslation(XYZ vector) => new Transform { origin = vector };

        /// <summary>Turns by angle (radians, counter-clockwise seen from the axis tip) about an axis through the origin.</summary>
        public static Transform CreateRotation(XYZ axis, double angle)
        {
            XYZ u = axis.Normalized;
            XYZ Turn(XYZ v) => Math.Cos(angle) * v + Math.Sin(angle) * u.Cross(v) + (u.Dot(v) * (1 - Math.Cos(angle))) * u;
            return new Transform { bx = Turn(XYZ.BasisX), by = Turn(XYZ.BasisY), bz = Turn(XYZ.BasisZ) };
        }

        public static Transform CreateReflection(Plane plane)
        {
            XYZ n = plane.Normal;
            XYZ Mirror(XYZ v) => v - (2 * v.Dot(n)) * n;
            return new Transform { bx = Mirror(XYZ.BasisX), by = Mirror(XYZ.BasisY), bz = Mirror(XYZ.BasisZ), origin = (2 * plane.Origin.Dot(n)) * n };
        }

        /// <summary>this.Multiply(right) applies right first, then this.</summary>
        public Transform Multiply(Transform right) => new Transform
        {
            bx = OfVector(right.bx), by = OfVector(right.by), bz = OfVector(right.bz), origin = OfPoint(right.origin)
        };

        public XYZ OfPoint(XYZ point) => origin + OfVector(point);

        internal XYZ OfVector(XYZ v) => v.X * bx + v.Y * by + v.Z * bz;
    }

    public class Plane
    {
        internal XYZ Normal { get; private set; }
        internal XYZ Origin { get; private set; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane { Normal = normal.Normalized, Origin = origin };
    }

    public abstract class Curve
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }
        /// <summary>Shortest distance from the point to the bound curve.</summary>
        public abstract double Distance(XYZ point);
        public abstract IList<XYZ> Tessellate();
        internal abstract Curve Transformed(Transform transform);
    }

    public class Line : Curve
    {
        private readonly XYZ start, end;

        private Line(XYZ start, XYZ end)
        {
            this.start = start;
            this.end = end;
        }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            // Only lines shorter than 1e-9 feet are rejected here, while Revit throws for any line
            // under the application's short curve tolerance, a far larger length, so much shorter
            // lines pass in this stub.
            if ((endpoint2 - endpoint1).Length < 1e-9)
                throw new ArgumentException("Curve length is too small.");
            return new Line(endpoint1, endpoint2);
        }

        public override XYZ GetEndPoint(int index) => index == 0 ? start : index == 1 ? end : throw new ArgumentOutOfRangeException(nameof(index));
        public override double Length => (end - start).Length;

        public override double Distance(XYZ point)
        {
            XYZ d = end - start;
            double t = Math.Clamp((point - start).Dot(d) / d.Dot(d), 0, 1);
            return (point - (start + t * d)).Length;
        }

        public override IList<XYZ> Tessellate() => new List<XYZ> { start, end };
        internal override Curve Transformed(Transform transform) => new Line(transform.OfPoint(start), transform.OfPoint(end));
    }

    public class CurveArray : IEnumerable<Curve>
    {
        private readonly List<Curve> curves = new List<Curve>();

        public void Append(Curve curve) => curves.Add(curve);
        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }

        internal static BoundingBoxXYZ Around(IEnumerable<XYZ> points)
        {
            var p = points.ToList();
            if (p.Count == 0)
                return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(p.Min(q => q.X), p.Min(q => q.Y), p.Min(q => q.Z)),
                Max = new XYZ(p.Max(q => q.X), p.Max(q => q.Y), p.Max(q => q.Z))
            };
        }
    }

    /// <summary>A screen rectangle in pixels.</summary>
    public class Rectangle
    {
        /// <summary>
        /// With no constructor or setter, every side of a Rectangle here reads 0, whereas Revit's
        /// Rectangle takes its four sides in a constructor and lets them be set.
        /// </summary>
        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }

    public class Mesh
    {
        public IList<XYZ> Vertices { get; } = new List<XYZ>();
    }

    public class Location
    {
        /// <summary>Moves the element; false for an element without a point or curve location.</summary>
        public bool Move(XYZ translation) => Apply(Transform.CreateTranslation(translation));

        internal virtual bool Apply(Transform transform) => false;
        internal virtual Location Copy() => new Location();
        internal virtual IEnumerable<XYZ> Points => Enumerable.Empty<XYZ>();
    }

    public class LocationPoint : Location
    {
        /// <summary>
        /// Here the point changes only through Move; Revit's LocationPoint.Point can also be set
        /// directly.
        /// </summary>
        public XYZ Point { get; private set; }

        public LocationPoint(XYZ point)
        {
            Point = point;
        }

        internal override bool Apply(Transform transform)
        {
            Point = transform.OfPoint(Point);
            return true;
        }

        internal override Location Copy() => new LocationPoint(Point);
        internal override IEnumerable<XYZ> Points => new[] { Point };
    }

    public class LocationCurve : Location
    {
        public Curve Curve { get; private set; }

        public LocationCurve(Curve curve)
        {
            Curve = curve;
        }

        internal override bool Apply(Transform transform)
        {
            Curve = Curve.Transformed(transform);
            return true;
        }

        internal override Location Copy() => new LocationCurve(Curve);
        internal override IEnumerable<XYZ> Points => Curve.Tessellate();
    }
}
