using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Loads;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Analysis
{
    /// <summary>
    /// Solves the linear-elastic structure once per distinct load case and then assembles load
    /// <b>combinations</b> by factoring (linear superposition) rather than re-solving per combination.
    /// </summary>
    public static class CombinationSolver
    {
        /// <summary>
        /// Returns, for each combination (in input order), the factored <see cref="AnalysisResult"/>.
        /// Each distinct case referenced by any combination is solved exactly once.
        /// </summary>
        public static List<(string, AnalysisResult)> Solve(
            StructuralModel model,
            SolverUnits units,
            IReadOnlyList<LoadCombination> combinations)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            // A null combination list is treated as empty, so the result is an empty list rather
            // than an exception.
            var combos = combinations ?? Array.Empty<LoadCombination>();

            // Distinct cases referenced across all combinations, preserving first-seen order.
            var caseNames = combos
                .SelectMany(c => c.Factors.Keys)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Case-insensitive keys let factors such as "Dead" and "DEAD" share a single solve.
            var perCase = new Dictionary<string, AnalysisResult>(StringComparer.OrdinalIgnoreCase);
            var analysis = new LinearAnalysis();
            foreach (var name in caseNames) perCase[name] = analysis.SolveCase(model, units, name, 1);

            var output = new List<(string, AnalysisResult)>(combos.Count);
            foreach (var combo in combos)
            {
                var rc = new AnalysisResult();
                var warnings = new HashSet<string>();
                foreach (var f in combo.Factors)
                {
                    // Zero factors are skipped. A combination whose factors are all zero yields an
                    // empty result with a default EquationCount.
                    if (!perCase.TryGetValue(f.Key, out var sub) || f.Value == 0) continue;
                    Accumulate(rc.Displacements, sub.Displacements, f.Value);
                    Accumulate(rc.Reactions, sub.Reactions, f.Value);
                    Accumulate(rc.MemberEndForces, sub.MemberEndForces, f.Value);
                    foreach (var w in sub.Warnings) warnings.Add(w);
                    // Every case is solved against the same model, so the value from the last
                    // contributing case is used.
                    rc.EquationCount = sub.EquationCount;
                }
                rc.Warnings.AddRange(warnings);
                output.Add((combo.Name, rc));
            }
            return output;
        }

        private static void Accumulate(Dictionary<int, double[]> acc,
            Dictionary<int, double[]> src, double factor)
        {
            foreach (var kv in src)
            {
                // The accumulator array takes the length of the first contributing source. Later
                // arrays only add over the shorter of the two lengths.
                if (!acc.TryGetValue(kv.Key, out var dst)) { dst = new double[kv.Value.Length]; acc[kv.Key] = dst; }
                // For example, a factor of 1.35 on 2.0 plus 1.5 on 1.0 accumulates to 4.2.
                for (int i = 0; i < Math.Min(dst.Length, kv.Value.Length); i++) dst[i] += factor * kv.Value[i];
            }
        }
    }
}
