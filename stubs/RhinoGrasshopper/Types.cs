// Stand-in for Grasshopper.Kernel.Types: the goo wrappers 003_TorbeFenGH calls.
// Written from 003's callers; not Grasshopper's code.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>A value held in a Grasshopper parameter or tree.</summary>
    public interface IGH_Goo
    {
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo() { }

        protected GH_Goo(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public override string ToString() => Value?.ToString() ?? "<null>";
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double value) : base(value) { }
    }

    public class GH_Integer : GH_Goo<int>
    {
    }

    public class GH_Point : GH_Goo<Point3d>, IGH_GeometricGoo
    {
        public GH_Point() { }
        public GH_Point(Point3d value) : base(value) { }
    }

    public class GH_Curve : GH_Goo<Curve>, IGH_GeometricGoo
    {
        public GH_Curve(Curve value) : base(value) { }
    }
}
