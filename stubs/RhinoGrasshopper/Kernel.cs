// Stand-in for Grasshopper.Kernel: the component base, its parameters, data access, conversions
// and assembly info that 003_TorbeFenGH calls. Written from 003's callers; not Grasshopper's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Components register their parameters from the base constructor. Each Add call appends a bare
    /// nickname entry to Params.Input or Params.Output and returns its index. Runtime messages are
    /// kept in a list until cleared. GH_Convert turns a few raw and goo types into geometry,
    /// points, numbers or integers.
    /// </summary>
    public enum GH_ParamAccess
    {
        item,
        list,
    }

    public enum GH_RuntimeMessageLevel
    {
        Warning,
        Error,
    }

    public enum GH_Conversion
    {
        Both,
    }

    /// <summary>One registered input or output of a component.</summary>
    public interface IGH_Param
    {
        string NickName { get; }
        bool Optional { get; set; }
    }

    internal class GH_Param : IGH_Param
    {
        public string NickName { get; set; }
        public bool Optional { get; set; }
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public abstract class GH_ParamManager
    {
        readonly List<IGH_Param> target;

        internal GH_ParamManager(List<IGH_Param> target)
        {
            this.target = target;
        }

        int Add(string nickname)
        {
            target.Add(new GH_Param { NickName = nickname });
            return target.Count - 1;
        }

        /// <summary>
        /// Name, description and access are ignored here, and every parameter is the same untyped
        /// kind; Grasshopper builds a typed parameter with its access.
        /// </summary>
        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname);
        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname);
        public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname);
        public int AddTransformParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname);
    }

    public class GH_InputParamManager : GH_ParamManager
    {
        internal GH_InputParamManager(GH_Component owner) : base(owner.Params.Input) { }
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
        internal GH_OutputParamManager(GH_Component owner) : base(owner.Params.Output) { }
    }

    /// <summary>What a component reads its inputs from and writes its outputs to during one solve.</summary>
    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int paramIndex, object data);
        bool SetDataList(int paramIndex, IEnumerable data);
    }

    public abstract class GH_Component
    {
        readonly List<Tuple<GH_RuntimeMessageLevel, string>> messages = new List<Tuple<GH_RuntimeMessageLevel, string>>();

        /// <summary>Registers the inputs and outputs, as the host does when it creates a component.</summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Category = category;
            SubCategory = subCategory;
            Params = new GH_ComponentParamServer();
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public GH_ComponentParamServer Params { get; }

        public abstract Guid ComponentGuid { get; }

        protected internal virtual System.Drawing.Bitmap Icon => null;

        protected internal abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected internal abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected internal abstract void SolveInstance(IGH_DataAccess DA);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            messages.Add(Tuple.Create(level, text));
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            return messages.Where(m => m.Item1 == level).Select(m => m.Item2).ToList();
        }

        public void ClearRuntimeMessages()
        {
            messages.Clear();
        }
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual System.Drawing.Bitmap Icon => null;
        public virtual string Description => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
    }

    public static class GH_Convert
    {
        /// <summary>The geometry inside a goo or the object itself; null when it holds none.</summary>
        public static GeometryBase ToGeometryBase(object data)
        {
            switch (data)
            {
                case GeometryBase geometry: return geometry;
                case Point3d point: return new Point(point);
                case GH_Curve curve: return curve.Value;
                case GH_Point point: return new Point(point.Value);
                default: return null;
            }
        }

        public static bool ToGHPoint(object data, GH_Conversion conversion_level, ref GH_Point target)
        {
            switch (data)
            {
                case Point3d p: target = new GH_Point(p); return true;
                case GH_Point p: target = new GH_Point(p.Value); return true;
                case Point p: target = new GH_Point(p.Location); return true;
                default: return false;
            }
        }

        public static bool ToGHNumber(object data, GH_Conversion conversion_level, ref GH_Number target)
        {
            switch (data)
            {
                case double d: target = new GH_Number(d); return true;
                case GH_Number n: target = new GH_Number(n.Value); return true;
                case int i: target = new GH_Number(i); return true;
                case GH_Integer i: target = new GH_Number(i.Value); return true;
                default: return false;
            }
        }

        /// <summary>Integers convert as they are; numbers are rounded.</summary>
        public static bool ToInt32(object data, out int destination, GH_Conversion conversion_level)
        {
            // conversion_level is ignored and only these four types convert; in Grasshopper the
            // level sets which conversions are tried.
            destination = 0;
            switch (data)
            {
                case int i: destination = i; return true;
                case GH_Integer i: destination = i.Value; return true;
                case double d: destination = (int)Math.Round(d); return true;
                case GH_Number n: destination = (int)Math.Round(n.Value); return true;
                default: return false;
            }
        }
    }
}
