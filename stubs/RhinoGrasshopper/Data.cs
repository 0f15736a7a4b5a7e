// Stand-in for Grasshopper.Kernel.Data: the tree path and data tree 003_TorbeFenGH calls.
// Written from 003's callers; not Grasshopper's code.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>The address of a branch in a data tree, e.g. {0;2}.</summary>
    public class GH_Path
    {
        readonly int[] indices;

        public GH_Path(params int[] indices)
        {
            this.indices = indices.ToArray();
        }

        public GH_Path AppendElement(int element) => new GH_Path(indices.Append(element).ToArray());

        public override bool Equals(object obj) => obj is GH_Path other && indices.SequenceEqual(other.indices);

        public override int GetHashCode() => indices.Aggregate(17, (h, i) => h * 31 + i);

        public override string ToString() => "{" + string.Join(";", indices) + "}";
    }

    /// <summary>A data tree: branches of goo, each under a path, kept in the order they were added.</summary>
    public class GH_Structure<T> where T : IGH_Goo
    {
        readonly List<GH_Path> paths = new List<GH_Path>();
        readonly List<List<T>> branches = new List<List<T>>();

        /// <summary>Adds <paramref name="data"/> to the branch at <paramref name="path"/>, making the branch if needed.</summary>
        public void Append(T data, GH_Path path)
        {
            int index = paths.IndexOf(path);
            if (index < 0)
            {
                paths.Add(path);
                branches.Add(new List<T>());
                index = paths.Count - 1;
            }
            branches[index].Add(data);
        }

        public int PathCount => paths.Count;

        public IList<GH_Path> Paths => paths.AsReadOnly();

        public bool IsEmpty => branches.All(b => b.Count == 0);

        public IEnumerable<T> NonNulls => branches.SelectMany(b => b).Where(item => item != null);

        /// <summary>The branch at the given position, or null past the end.</summary>
        public IList get_Branch(int index) => index >= 0 && index < branches.Count ? branches[index] : null;
    }
}
