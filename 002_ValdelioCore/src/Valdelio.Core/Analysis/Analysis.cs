using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valdelio.Core.Chat;
using Valdelio.Core.Loads;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Analysis
{
    /// <summary>
    /// A backend that turns a model plus a load case into displacements, reactions and member end forces.
    /// One analysis = one load case; concrete backends implement <see cref="SolveCase"/>.
    /// </summary>
    public abstract class Analysis
    {
        /// <summary>
        /// Run the linear-static analysis for the named load case.
        /// </summary>
        /// <param name="caseName">The load case to run, or null for the model's default loads.</param>
        /// <param name="freedomCase">Freedom numbering option passed to the backend.</param>
        /// <exception cref="AnalysisException">The analysis was refused for this model or case.</exception>
        public abstract AnalysisResult SolveCase(StructuralModel model, SolverUnits units, string caseName = null, int freedomCase = 1);

        /// <summary>
        /// Finds the load case of the first point load or element load whose case name matches
        /// <paramref name="name"/> (case-insensitive); returns false and the default case when none does.
        /// </summary>
        public static bool TryFindCase(StructuralModel model, string name, out LoadCase found)
        {
            // Point loads are scanned before element loads, so a point-load match wins. A null
            // name matches a load whose case name is also null.
            foreach (PointLoad pl in model.Loads)
                if (string.Equals(pl.CaseName, name, StringComparison.OrdinalIgnoreCase)) { found = pl.Case; return true; }
            foreach (Element el in model.Elements)
                foreach (Load l in el.Loads)
                    if (string.Equals(l.CaseName, name, StringComparison.OrdinalIgnoreCase)) { found = l.Case; return true; }
            // The out value must be assigned on every path. Callers should check the return value,
            // not compare this default.
            found = default;
            return false;
        }

        /// <summary>
        /// Solve one load case and return a short text summary: equation count, the worst displacement, the worst
        /// support reaction, the worst member utilisation and the number of failing members when a member check
        /// produced results, and up to three solver warnings. An analysis failure comes back as a sentence with the
        /// exception's message.
        /// </summary>
        public string RunAndSummarise(StructuralModel model, string loadCaseName, double lengthUnitMm)
        {
            // Zero, negative and NaN units all fall back to 1000 mm per model length unit.
            var units = new SolverUnits(lengthUnitMm > 0 ? lengthUnitMm : 1000d);
            // Blank names become null so the default loads run. Trimming lets " Dead " match
            // "Dead".
            loadCaseName = string.IsNullOrWhiteSpace(loadCaseName) ? null : loadCaseName.Trim();
            AnalysisResult r;
            try
            {
                r = SolveCase(model, units, loadCaseName);
            }
            catch (AnalysisException ex)
            {
                return ChatVocab.AnalysisRefusedSummaryLabel + ex.Message;
            }
            catch (Exception ex)
            {
                return ChatVocab.AnalysisFailedSummaryLabel + ex.Message;
            }

            var sb = new StringBuilder();
            sb.Append(loadCaseName != null ? ChatVocab.RanLoadCasePrefix + loadCaseName + ChatVocab.SectionHeaderSuffix : ChatVocab.RanDefaultCaseLabel);
            sb.Append(string.Format(ChatVocab.FreedomsTemplate, r.EquationCount));

            // Worst translation among the nodes, and the largest reaction.
            int worstNode = -1; double worstT = 0;
            // Only the three translations count; rotations are ignored. Only magnitudes above zero
            // are recorded, so an all-zero or empty result reports the no-freedoms label.
            foreach (KeyValuePair<int, double[]> kv in r.Displacements)
            {
                double t = Math.Sqrt(kv.Value[0] * kv.Value[0] + kv.Value[1] * kv.Value[1] + kv.Value[2] * kv.Value[2]);
                if (t > worstT) { worstT = t; worstNode = kv.Key; }
            }
            sb.Append(worstNode >= 0
                ? string.Format(ChatVocab.AnalysisWorstDisplacementTemplate, worstT, worstNode)
                : ChatVocab.AnalysisNoFreedomsLabel);

            // This is the resultant of the force components only; support moments are not
            // considered. Nothing is appended when every reaction is zero.
            double worstR = 0; int worstSupport = -1;
            foreach (KeyValuePair<int, double[]> kv in r.Reactions)
            {
                double m = Math.Sqrt(kv.Value[0] * kv.Value[0] + kv.Value[1] * kv.Value[1] + kv.Value[2] * kv.Value[2]);
                if (m > worstR) { worstR = m; worstSupport = kv.Key; }
            }
            if (worstSupport >= 0)
                sb.Append(string.Format(ChatVocab.AnalysisWorstReactionTemplate, worstR, worstSupport));

            // The member cross-section check, when it produces any results.
            Dictionary<int, BeamUtilisation> checks = BeamDesign.Check(model, r, null);
            if (checks.Count > 0)
            {
                // The sort is stable, so with tied utilisations the first member enumerated is
                // reported.
                BeamUtilisation worst = checks.Values.OrderByDescending(u => u.Combined).First();
                int failing = checks.Values.Count(u => !u.Ok);
                sb.Append(string.Format(ChatVocab.AnalysisWorstMemberTemplate, worst.Combined, worst.Governing, worst.ElementId));
                sb.Append(failing > 0
                    ? string.Format(ChatVocab.AnalysisFailingMembersTemplate, failing)
                    : ChatVocab.AnalysisMembersFittingLabel);
            }

            // Duplicates are removed before taking three, so a repeated warning does not use up
            // the slots.
            foreach (string w in r.Warnings.Distinct().Take(3))
                sb.Append(ChatVocab.WarningBulletPrefix + w);
            return sb.ToString();
        }
    }
}
