using System.Collections.Generic;

namespace Valdelio.Core.Analysis
{
    // Results of a linear-static analysis: node displacements and support reactions keyed by node id, plus
    // member end-force vectors keyed by element id.

    /// <summary>Everything a linear-static run produces: nodal displacements and reactions plus per-member end-force vectors.</summary>
    public sealed class AnalysisResult
    {
        /// <summary>Node id to [Tx, Ty, Tz, Rx, Ry, Rz].</summary>
        public Dictionary<int, double[]> Displacements { get; } = new Dictionary<int, double[]>();
        /// <summary>Support node id to [Fx, Fy, Fz, Mx, My, Mz].</summary>
        public Dictionary<int, double[]> Reactions { get; } = new Dictionary<int, double[]>();
        /// <summary>Element id to its member end-force vector.</summary>
        public Dictionary<int, double[]> MemberEndForces { get; } = new Dictionary<int, double[]>();
        /// <summary>Total number of equations in the solved system, for reporting.</summary>
        public int EquationCount { get; internal set; }
        /// <summary>Solver warnings for the chat summary.</summary>
        public List<string> Warnings { get; } = new List<string>();
    }
}
