/*
 * Holds the settings for a SAP2000 import, along with a result that carries the converted
 * StructuralModel, the parsed source, warnings, unresolved section names, a skipped-element count
 * and load combinations. SkippedElements and LoadCombinations have internal setters, so only this
 * assembly assigns them. Warnings and UnresolvedSections, by contrast, are exposed as mutable
 * collections that callers add to directly. Summary turns these counts into text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Valdelio.Core.Loads;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Sap2000
{
    public sealed class Sap2000ImportOptions
    {
        public bool IncludeFrames { get; set; } = true;

        public bool IncludeAreas { get; set; } = true;

        public bool IncludeSupports { get; set; } = true;

        public double DefaultPoisson { get; set; } = 0.2;

        public double TargetLengthToMillimetres { get; set; } = 1.0;
    }

    public sealed class Sap2000ImportResult
    {
        private readonly List<string> _warnings = new List<string>();
        /// <summary>
        /// Being a set, the same section name added twice counts once in Summary.
        /// </summary>
        private readonly HashSet<string> _unresolvedSections = new HashSet<string>();
        private int _skippedElements;
        /// <summary>
        /// Starts as an empty table rather than null, so LoadCombinations.Combinations can be read
        /// before an import assigns a table.
        /// </summary>
        private LoadCombinationTable _loadCombinations = new LoadCombinationTable(null, null);

        public Sap2000ImportResult(StructuralModel model, Sap2000Model source)
        {
            Model = model;
            Source = source;
        }

        public StructuralModel Model { get; }

        public Sap2000Model Source { get; }

        public List<string> Warnings => _warnings;

        public HashSet<string> UnresolvedSections => _unresolvedSections;

        public int SkippedElements
        {
            get => _skippedElements;
            internal set => _skippedElements = value;
        }

        public LoadCombinationTable LoadCombinations
        {
            get => _loadCombinations;
            internal set => _loadCombinations = value;
        }

        /// <summary>
        /// The first two lines always appear. The combination, skipped and unresolved lines are
        /// added only when their counts are positive: with 0 combinations, 0 skipped and 2
        /// unresolved, the output has three lines. The final Trim removes the trailing newline.
        /// </summary>
        public string Summary()
        {
            var text = new StringBuilder();
            text.Append(
                $"{Model.Name}: {Model.Nodes.Count} node(s), {Model.Elements.Count} element(s){Environment.NewLine}");
            text.Append(
                $"{Model.Materials.Count} material(s), {Model.Properties.Count} section(s), {Model.Supports.Count} restraint(s){Environment.NewLine}");
            if (LoadCombinations.Combinations.Count > 0)
            {
                text.Append(
                    $"{LoadCombinations.Combinations.Count} load combination(s){Environment.NewLine}");
            }

            if (SkippedElements > 0)
            {
                text.Append($"{SkippedElements} element(s) skipped (unsupported type){Environment.NewLine}");
            }

            if (UnresolvedSections.Count > 0)
            {
                text.Append($"{UnresolvedSections.Count} unresolved section definition(s){Environment.NewLine}");
            }

            return text.ToString().Trim();
        }
    }
}
