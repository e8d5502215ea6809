// Stand-in for Grasshopper's data trees (GH_Path, GH_Structure<T>): ordered branches of goo addressed by paths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>
    /// Keeps tree data as lists of goo keyed by paths and holds the branches in path order. Paths
    /// compare index by index and then by length, so {0;1} sorts before {1} and {0} sorts before
    /// {0;0}. An empty or null index list becomes {0}.
    /// </summary>
    public sealed class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
    {
        private readonly int[] _indices;

        public GH_Path(params int[] indices)
        {
            _indices = indices == null || indices.Length == 0 ? new[] { 0 } : (int[])indices.Clone();
        }

        public int Length => _indices.Length;
        public int this[int index] => _indices[index];
        public int[] Indices => (int[])_indices.Clone();

        public GH_Path AppendElement(int index) => new GH_Path(_indices.Concat(new[] { index }).ToArray());

        public int CompareTo(GH_Path other)
        {
            if (other == null) return 1;
            for (int i = 0; i < Math.Min(_indices.Length, other._indices.Length); i++)
            {
                int c = _indices[i].CompareTo(other._indices[i]);
                if (c != 0) return c;
            }
            return _indices.Length.CompareTo(other._indices.Length);
        }

        public bool Equals(GH_Path other) => other != null && _indices.SequenceEqual(other._indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => _indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", _indices) + "}";
    }

    public interface IGH_Structure
    {
        int DataCount { get; }
        int PathCount { get; }
        IList<GH_Path> Paths { get; }
        IList<IGH_Goo> Branch(GH_Path path);
        List<IGH_Goo> Branch(int index);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        void EnsurePath(GH_Path path);
    }

    public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
    {
        private readonly SortedDictionary<GH_Path, List<T>> _branches = new SortedDictionary<GH_Path, List<T>>();

        public GH_Structure()
        {
        }

        public int DataCount => _branches.Values.Sum(b => b.Count);
        public int PathCount => _branches.Count;
        public IList<GH_Path> Paths => _branches.Keys.ToList();
        public IList<List<T>> Branches => _branches.Values.ToList();

        public void Append(T data) => Append(data, _branches.Count == 0 ? new GH_Path(0) : _branches.Keys.Last());

        public void Append(T data, GH_Path path)
        {
            EnsureBranch(path).Add(data);
        }

        public void AppendRange(IEnumerable<T> data, GH_Path path)
        {
            EnsureBranch(path).AddRange(data);
        }

        public void Clear() => _branches.Clear();

        public void EnsurePath(GH_Path path) => EnsureBranch(path);

        private List<T> EnsureBranch(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var branch))
            {
                branch = new List<T>();
                _branches[path] = branch;
            }
            return branch;
        }

        public List<T> get_Branch(GH_Path path) => _branches.TryGetValue(path, out var branch) ? branch : null;

        public List<T> get_Branch(int index) => _branches.Values.ElementAt(index);

        public IEnumerable<T> AllData(bool skipNulls) => _branches.Values.SelectMany(b => b).Where(g => !skipNulls || g != null);

        IList<IGH_Goo> IGH_Structure.Branch(GH_Path path) => get_Branch(path)?.Cast<IGH_Goo>().ToList() ?? new List<IGH_Goo>();
        List<IGH_Goo> IGH_Structure.Branch(int index) => get_Branch(index).Cast<IGH_Goo>().ToList();
        IEnumerable<IGH_Goo> IGH_Structure.AllData(bool skipNulls) => AllData(skipNulls).Cast<IGH_Goo>();

        public IEnumerator<T> GetEnumerator() => AllData(false).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => "Tree (Branches: " + PathCount + ", Items: " + DataCount + ")";
    }
}
