// Stand-in for Rhino/Grasshopper: Grasshopper's data trees, branches of goo under paths such as {1;0}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>
    {
        public GH_Path(params int[] indices) { Indices = indices.ToArray(); }
        public int[] Indices { get; }
        public int Length => Indices.Length;
        public int this[int index] => Indices[index];

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Length, other.Length); i++)
                if (Indices[i] != other.Indices[i]) return Indices[i].CompareTo(other.Indices[i]);
            return Length.CompareTo(other.Length);
        }

        public override bool Equals(object obj) => obj is GH_Path p && CompareTo(p) == 0;
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", Indices) + "}";
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int DataCount { get; }
        IList get_Branch(GH_Path path);
    }

    /// <summary>Branches kept in path order, as Grasshopper sorts them.</summary>
    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly SortedDictionary<GH_Path, List<T>> branches = new SortedDictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths => branches.Keys.ToList();
        public IList<List<T>> Branches => branches.Values.ToList();
        public int DataCount => branches.Values.Sum(b => b.Count);
        public bool PathExists(GH_Path path) => branches.ContainsKey(path);
        public List<T> get_DataList(GH_Path path) => branches.TryGetValue(path, out var b) ? b : null;
        public IList get_Branch(GH_Path path) => get_DataList(path);

        /// <summary>
        /// Append and Insert are internal in this stub, so a plug-in cannot fill a GH_Structure
        /// itself; in Grasshopper both are public.
        /// </summary>
        internal void Append(T data, GH_Path path) => Insert(data, path, int.MaxValue);

        /// <summary>Puts the item at that index of the branch, or at its end.</summary>
        internal void Insert(T data, GH_Path path, int index)
        {
            if (!branches.TryGetValue(path, out var branch)) branches[path] = branch = new List<T>();
            branch.Insert(Math.Min(Math.Max(index, 0), branch.Count), data);
        }
    }
}
