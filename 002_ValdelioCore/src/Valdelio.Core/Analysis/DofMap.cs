using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Analysis
{
    /// <summary>
    /// Assigns the 6 dofs per node (Tx,Ty,Tz,Rx,Ry,Rz) to equation numbers: free dofs 0..n-1,
    /// restrained dofs -1. Also records the support spring stiffness per equation.
    /// </summary>
    public sealed class DofMap
    {
        public const int DofPerNode = 6;
        public const int Restrained = -1;

        private readonly Dictionary<int, int> nodeIndexById;   // node id -> position in NodeIds
        private readonly int[] equationsFlat;                  // [nodeIndex*6 + localDof] -> eq or -1
        private readonly List<(int eq, double stiffness)> springDiagonals;

        private DofMap(int[] nodeIds, Dictionary<int, int> nodeIndexById, int[] equationsFlat,
            int equationCount, List<(int, double)> springs)
        {
            NodeIds = nodeIds;
            this.nodeIndexById = nodeIndexById;
            this.equationsFlat = equationsFlat;
            EquationCount = equationCount;
            springDiagonals = springs;
        }

        /// <summary>Node ids in a stable order (assignment order = ascending node id).</summary>
        public IReadOnlyList<int> NodeIds { get; }
        public int EquationCount { get; }

        /// <summary>Equation number of a node/local-dof pair, or -1 for a restrained dof.</summary>
        public int Equation(int nodeId, int localDof)
        {
            if (localDof < 0 || localDof >= DofPerNode) throw new ArgumentOutOfRangeException(nameof(localDof));
            if (!nodeIndexById.TryGetValue(nodeId, out int ni))
                throw new ArgumentException($"Node {nodeId} is not part of this DofMap.", nameof(nodeId));
            // For example, node index 2 with localDof 4 reads flat slot 2*6+4 = 16.
            return equationsFlat[ni * DofPerNode + localDof];
        }
        public bool IsRestrained(int nodeId, int localDof) => Equation(nodeId, localDof) == Restrained;

        /// <summary>Every restrained dof as (nodeId, localDof) pairs (used for reaction extraction).</summary>
        public IEnumerable<(int, int)> RestrainedDofs()
        {
            // Ordering by index yields pairs in ascending node id, the same order in which
            // equations were numbered.
            foreach (var kv in nodeIndexById.OrderBy(k => k.Value))
                for (int d = 0; d < DofPerNode; d++)
                    if (equationsFlat[kv.Value * DofPerNode + d] == Restrained) yield return (kv.Key, d);
        }

        /// <summary>
        /// Diagonal stiffness added to free dofs by rotational/translational springs:
        /// equation -> total spring stiffness.
        /// </summary>
        public IReadOnlyList<(int, double)> SpringDiagonals() => springDiagonals;

        /// <summary>
        /// Builds the map for a given freedom case from all model nodes.
        /// </summary>
        public static DofMap Build(StructuralModel model, SolverUnits units, int freedomCase = 1)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));

            // Sorting ids makes equation numbering independent of the order of model.Nodes.
            int[] nodeIds = model.Nodes.Select(n => n.Id).OrderBy(i => i).ToArray();
            var nodeIndexById = new Dictionary<int, int>(nodeIds.Length);
            for (int i = 0; i < nodeIds.Length; i++) nodeIndexById[nodeIds[i]] = i;

            int n = nodeIds.Length;
            // Restraint flags from the supports matching this freedom case (in internal units).
            var restrained = new bool[n * DofPerNode];
            var spring = new double[n * DofPerNode];
            foreach (var s in model.Supports)
            {
                // Supports belonging to other freedom cases have no effect on this map.
                if (s.FreedomCase != freedomCase) continue;
                // Supports on nodes that are not in the model are ignored rather than rejected.
                if (!nodeIndexById.TryGetValue(s.Node.Id, out int ni)) continue;
                int o = ni * DofPerNode;
                // Several supports on one node combine: any one of them restrains a dof, and their
                // spring values are summed below.
                if (s.Tx) restrained[o + 0] = true;
                if (s.Ty) restrained[o + 1] = true;
                if (s.Tz) restrained[o + 2] = true;
                if (s.Rx) restrained[o + 3] = true;
                if (s.Ry) restrained[o + 4] = true;
                if (s.Rz) restrained[o + 5] = true;
                spring[o + 0] += units.TransSpringToInternal(s.Kx);
                spring[o + 1] += units.TransSpringToInternal(s.Ky);
                spring[o + 2] += units.TransSpringToInternal(s.Kz);
                spring[o + 3] += units.RotSpringToInternal(s.Krx);
                spring[o + 4] += units.RotSpringToInternal(s.Kry);
                spring[o + 5] += units.RotSpringToInternal(s.Krz);
            }

            var equationsFlat = new int[n * DofPerNode];
            var springs = new List<(int, double)>();
            int eq = 0;
            // Equations are numbered node-major, then dof. For example, if node index 0 is fully
            // free and node index 1 has Tx restrained, node 1's Ty gets equation 6.
            for (int i = 0; i < equationsFlat.Length; i++)
            {
                // Springs on restrained dofs are discarded here, because only free dofs receive an
                // equation.
                if (restrained[i]) equationsFlat[i] = Restrained;
                else
                {
                    equationsFlat[i] = eq;
                    // At most one entry is added per equation, in ascending order, and zero totals
                    // are omitted.
                    if (spring[i] != 0) springs.Add((eq, spring[i]));
                    eq++;
                }
            }
            return new DofMap(nodeIds, nodeIndexById, equationsFlat, eq, springs);
        }
    }
}
