using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valdelio.Core.StructuralModels;
using Valdelio.Core.Loads;

namespace Valdelio.Core.Connectors.Strand7
{
    /// <summary>
    /// Everything parsed out of a .st7 file, in Valdelio's own types.
    /// </summary>
    public sealed class Strand7ImportResult
    {
        /// <summary>
        /// The imported model.
        /// </summary>
        public StructuralModel? Model { get; internal set; }

        /// <summary>
        /// Unsupported elements that were actually skipped.
        /// </summary>
        public int SkippedElements { get; internal set; }

        /// <summary>
        /// Strand7 load combination tables (LCCM), with case/enabled/factor data preserved.
        /// </summary>
        public LoadCombinationTable LoadCombinations { get; internal set; } = new LoadCombinationTable(Array.Empty<LoadCase>(), Array.Empty<LoadCombination>());

        /// <summary>
        /// Staged-construction metadata exported as a standalone CSV document.
        /// </summary>
        public string StagesCsv { get; internal set; } = string.Empty;

        /// <summary>
        /// Non-fatal problems encountered while parsing.
        /// </summary>
        public List<string> Warnings { get; } = new List<string>();

        public string Summary()
        {
            // Model must be set before calling this; a null Model throws as soon as model.Name is
            // read.
            StructuralModel model = Model!;
            StringBuilder builder = new StringBuilder();
            builder.Append(string.Format(Valdelio.Core.CoreStrings.Current.StrandModelSummary, model.Name, model.Nodes.Count, model.LineElements.Count()) +
                           string.Format(Valdelio.Core.CoreStrings.Current.StrandElementsSummary, model.AreaElements.Count(), model.Elements.Count(e => e.Type == ElementType.Link)) +
                           string.Format(Valdelio.Core.CoreStrings.Current.StrandSupportsLoadsSummary, model.Supports.Count, model.Loads.Count));
            // Optional sections are appended only when non-empty, so a plain import summarises
            // just model, elements, supports and loads.
            if (LoadCombinations.Combinations.Count > 0)
                builder.Append(string.Format(Valdelio.Core.CoreStrings.Current.StrandLoadCombinationsSummary, LoadCombinations.Combinations.Count));
            // Treats the first CSV line as a header, so "h\na\nb" splits into 3 pieces and reports
            // 2 stages. A trailing newline adds one more piece to the count.
            if (!string.IsNullOrEmpty(StagesCsv))
                builder.Append(string.Format(Valdelio.Core.CoreStrings.Current.StrandStagesSummary, StagesCsv.Split('\n').Length - 1));
            if (SkippedElements > 0)
                builder.Append(string.Format(Valdelio.Core.CoreStrings.Current.StrandSkippedSummary, SkippedElements));
            if (Warnings.Count > 0)
                builder.Append(string.Format(Valdelio.Core.CoreStrings.Current.StrandWarningsSummary, Warnings.Count));
            // Removes trailing whitespace or line breaks left by the last appended fragment.
            return builder.ToString().TrimEnd();
        }
    }
}
