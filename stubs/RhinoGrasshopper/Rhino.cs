// Stand-in for Rhino (RhinoCommon): the document, tolerance and unit members 003_TorbeFenGH calls.
// Written from 003's callers; not RhinoCommon's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino
{
    public enum UnitSystem
    {
        Millimeters = 2,
        Meters = 4,
    }

    public static class RhinoMath
    {
        /// <summary>2^-32, the smallest length treated as non-zero.</summary>
        public const double ZeroTolerance = 2.3283064365386963e-10;

        /// <summary>Factor that turns a length in <paramref name="from"/> units into <paramref name="to"/> units.</summary>
        public static double UnitScale(UnitSystem from, UnitSystem to)
        {
            return MetersPerUnit(from) / MetersPerUnit(to);
        }

        static double MetersPerUnit(UnitSystem units)
        {
            switch (units)
            {
                case UnitSystem.Millimeters: return 0.001;
                case UnitSystem.Meters: return 1.0;
                default: return 1.0;
            }
        }
    }

    /// <summary>
    /// A model document. This host has no open document unless it sets <see cref="ActiveDoc"/>.
    /// </summary>
    public class RhinoDoc
    {
        /// <summary>The open document, or null; set by the host.</summary>
        public static RhinoDoc ActiveDoc { get; set; }

        public double ModelAbsoluteTolerance { get; } = 0.001;

        public UnitSystem ModelUnitSystem { get; } = UnitSystem.Meters;

        public Rhino.DocObjects.Tables.InstanceDefinitionTable InstanceDefinitions { get; } = new Rhino.DocObjects.Tables.InstanceDefinitionTable();
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The block definitions of a document, by name (names compare without case).</summary>
    public class InstanceDefinitionTable
    {
        readonly List<InstanceDefinition> definitions = new List<InstanceDefinition>();

        public InstanceDefinition Find(string instanceDefinitionName)
        {
            return definitions.FirstOrDefault(d => string.Equals(d.Name, instanceDefinitionName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Adds a definition and returns its index, or -1 when the name is taken or blank.</summary>
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry)
        {
            if (string.IsNullOrWhiteSpace(name) || Find(name) != null)
                return -1;
            definitions.Add(new InstanceDefinition(name));
            return definitions.Count - 1;
        }
    }
}

namespace Rhino.DocObjects
{
    public class InstanceDefinition
    {
        internal InstanceDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public enum ObjectType
    {
        Point = 1,
        Curve = 4,
    }
}
