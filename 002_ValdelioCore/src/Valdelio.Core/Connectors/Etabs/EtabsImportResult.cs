/*
 * Holds the outcome of one import: the converted model, the parsed ETABS source, and the
 * collections the importing code fills. Warnings keep their order, while unresolved section names
 * are de-duplicated by a set. Load combinations, the levels CSV and the skipped count can be set
 * only within the assembly. Summary builds multi-line text from the model's counts and adds the
 * combination, skipped and unresolved lines only when each is nonzero.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// Outcome of an ETABS .e2k import, with its warnings, unresolved section
    /// references and the count of skipped elements.
    /// </summary>
    public sealed class EtabsImportResult
    {
        public EtabsImportResult(StructuralModels.StructuralModel model, EtabsModel source)
        {
            Model = model;
            Source = source;
        }

        public StructuralModels.StructuralModel Model { get; }
        public EtabsModel Source { get; }
        public List<string> Warnings { get; } = new List<string>();
        public HashSet<string> UnresolvedSections { get; } = new HashSet<string>();
        /// <summary>
        /// Defaults to a table built from two nulls, so the property is non-null until code in the
        /// assembly assigns something else.
        /// </summary>
        public Loads.LoadCombinationTable LoadCombinations { get; internal set; } = new Loads.LoadCombinationTable(null, null);
        public string LevelsCsv { get; internal set; } = string.Empty;
        public int SkippedElements { get; internal set; }

        public string Summary()
        {
            var text = new StringBuilder();
            text.Append($"Imported {Model.Name}: {Model.Nodes.Count} nodes, {Model.Elements.Count} elements.\n");
            text.Append($"{Model.Materials.Count} materials, {Model.Properties.Count} sections.\n");
            text.Append($"{Model.Supports.Count} support conditions.\n");
            if (LoadCombinations.Combinations.Count > 0)
                text.Append($"{LoadCombinations.Combinations.Count} load combinations.\n");
            if (SkippedElements > 0)
                text.Append($"{SkippedElements} unsupported elements skipped.\n");
            if (UnresolvedSections.Count > 0)
                text.Append($"{UnresolvedSections.Count} unresolved section references.\n");
            // Trim removes the final "\n" that every appended line ends with.
            return text.ToString().Trim();
        }
    }
}
