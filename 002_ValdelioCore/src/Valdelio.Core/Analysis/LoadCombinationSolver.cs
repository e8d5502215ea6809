/*
 * Runs one linear solve per load case, then merges the per-case results into a single
 * load-combination result. SolveCases keys each result by case name, ignoring case. Combine looks
 * up each combination factor by name in that map, so the combination's case names must match the
 * solved cases. The public Combine collects the weighted cases. The private overload then merges
 * displacements, reactions and member end forces in the same way, id by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Loads;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Analysis
{
    /// <summary>
    /// Solves load cases and combines the results into load-combination results. Combinations scale and
    /// superimpose the per-case solutions:
    /// <list type="bullet">
    /// <item><description><see cref="LoadCombinationType.RangeAdd"/> and <see cref="LoadCombinationType.Envelope"/> take,
    /// per entry, the per-case value of largest magnitude (sign preserved) — the governing-state envelope.</description></item>
    /// <item><description><see cref="LoadCombinationType.AbsoluteAdd"/> sums absolute values.</description></item>
    /// <item><description><see cref="LoadCombinationType.SRSS"/> takes the square root of the sum of squares.</description></item>
    /// <item><description>All other types add the scaled per-case results.</description></item>
    /// </list>
    /// </summary>
    public static class LoadCombinationSolver
    {
        /// <summary>Elastically solves a load case per prescribed load case.</summary>
        public static Dictionary<string, AnalysisResult> SolveCases(StructuralModel model, SolverUnits units, IEnumerable<LoadCase> cases, int freedomCase = 1)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            // With case-insensitive keys, a case whose name differs only in letter case overwrites
            // the earlier result.
            var results = new Dictionary<string, AnalysisResult>(StringComparer.OrdinalIgnoreCase);
            // A null sequence yields an empty dictionary rather than an exception.
            foreach (LoadCase loadCase in cases ?? Enumerable.Empty<LoadCase>())
            {
                results[loadCase.Name] = LinearAnalysis.Solve(model, units, loadCase, freedomCase);
            }
            return results;
        }

        /// <summary>Combines per-case analysis results into the load-combination result.</summary>
        public static AnalysisResult Combine(IReadOnlyDictionary<string, AnalysisResult> caseResults, LoadCombination combo)
        {
            if (caseResults == null) throw new ArgumentNullException(nameof(caseResults));
            if (combo == null) throw new ArgumentNullException(nameof(combo));

            var parts = new List<(double Factor, AnalysisResult Result)>();
            foreach (KeyValuePair<string, double> part in combo.Factors)
            {
                // Zero factors are dropped, and so is any factor whose case has no result.
                if (part.Value == 0) continue;
                if (caseResults.TryGetValue(part.Key, out AnalysisResult result)) parts.Add((part.Value, result));
            }

            // The equation count comes from the first contributing case. With no contributing case
            // it is 0 and all three result maps stay empty.
            var combined = new AnalysisResult { EquationCount = parts.Count > 0 ? parts[0].Result.EquationCount : 0 };
            Combine(parts, combo.Type, r => r.Displacements, combined.Displacements);
            Combine(parts, combo.Type, r => r.Reactions, combined.Reactions);
            Combine(parts, combo.Type, r => r.MemberEndForces, combined.MemberEndForces);
            return combined;
        }

        private static void Combine(
            List<(double Factor, AnalysisResult Result)> parts,
            LoadCombinationType type,
            Func<AnalysisResult, Dictionary<int, double[]>> selector,
            Dictionary<int, double[]> target)
        {
            // The first pass collects every id and the widest value array across all cases. An
            // entry missing from some cases still appears once in the output, sized to that width.
            var ids = new HashSet<int>();
            int width = 0;
            foreach ((double factor, AnalysisResult result) in parts)
            {
                foreach (KeyValuePair<int, double[]> entry in selector(result))
                {
                    ids.Add(entry.Key);
                    width = Math.Max(width, entry.Value.Length);
                }
            }

            foreach (int id in ids)
            {
                double[] sum = new double[width];
                var best = new double[width];
                // Starting at negative infinity lets the first scaled value win even when it is
                // zero.
                for (int k = 0; k < width; k++) best[k] = double.NegativeInfinity;

                foreach ((double factor, AnalysisResult result) in parts)
                {
                    if (!selector(result).TryGetValue(id, out double[] values)) continue;
                    // Shorter arrays only contribute their own slots. Slots beyond them keep
                    // whatever the other cases put there, or 0.
                    for (int k = 0; k < width && k < values.Length; k++)
                    {
                        double scaled = factor * values[k];
                        switch (type)
                        {
                            case LoadCombinationType.AbsoluteAdd:
                                sum[k] += Math.Abs(scaled);
                                break;
                            case LoadCombinationType.SRSS:
                                sum[k] += scaled * scaled;
                                break;
                            case LoadCombinationType.Envelope:
                            case LoadCombinationType.RangeAdd:
                                // For example, factors 1.2 and 1.5 on values 10 and -9 scale to 12
                                // and -13.5. Since 13.5 > 12, the slot keeps -13.5 with its sign.
                                if (Math.Abs(scaled) > best[k]) { best[k] = Math.Abs(scaled); sum[k] = scaled; }
                                break;
                            default:
                                sum[k] += scaled;
                                break;
                        }
                    }
                }

                // Squares are accumulated first and rooted once. For example, scaled values 3 and
                // 4 give sqrt(9 + 16) = 5.
                if (type == LoadCombinationType.SRSS)
                {
                    for (int k = 0; k < width; k++) sum[k] = Math.Sqrt(sum[k]);
                }
                // Any existing entry in the target for this id is replaced, not merged.
                target[id] = sum;
            }
        }
    }
}
