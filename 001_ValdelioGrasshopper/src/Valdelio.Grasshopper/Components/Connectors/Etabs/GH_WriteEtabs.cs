/*
 * Supplies the ETABS parts of the shared model-file writer: the program name, the file extension,
 * the texts, a model check and the write step. CheckModel warns when the supports use more than
 * one restraint case. Write passes the model, the length factor and the combinations to
 * EtabsWriter and returns its text with a short summary.
 */
using Valdelio.Core.Connectors.Etabs;
using Valdelio.Core.Loads;
using Valdelio.Core.StructuralModels;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdelio.Grasshopper.Components.Connectors.Etabs
{
    /// <summary>
    /// Grasshopper component that exports a Valdelio model as a CSI ETABS <c>.e2k</c>
    /// text file via the <see cref="EtabsWriter"/>, optionally merging coincident
    /// nodes and adding load combinations.
    /// </summary>
    public sealed class GH_WriteEtabs : GH_ModelFileWriter
    {
        public GH_WriteEtabs()
            : base("Write ETABS", "WriteETABS",
                  "Export a Valdelio model as a CSI ETABS .e2k text file, optionally merging coincident nodes and adding load combinations.")
        { }

        public override Guid ComponentGuid => new Guid("E09DF02A-31A0-48BA-B315-46538BD4243E");

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override string Program => "ETABS";
        protected override string Extension => ".e2k";
        protected override string FileDescription => ".e2k file";
        protected override string CombinationsDescription => "ETABS COMBO lines";

        protected override void CheckModel(StructuralModel model)
        {
            // Counts the distinct FreedomCase values over all supports; none or one gives no
            // warning.
            int freedomCases = model.Supports.Select(s => s.FreedomCase).Distinct().Count();
            if (freedomCases > 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"The supports use {freedomCases} restraint cases; ETABS takes one set of restraints, so only the first case is written.");
        }

        /// <summary>
        /// modelToMetres becomes ModelLengthToMetres. The returned string is the .e2k text, and
        /// contents gets the point, element and story counts, with the stories being the rows
        /// EtabsWriter reports.
        /// </summary>
        protected override string Write(StructuralModel model, double modelToMetres, IEnumerable<LoadCombination> combinations, out string contents)
        {
            var options = new EtabsWriteOptions { ModelLengthToMetres = modelToMetres };
            options.Combinations.AddRange(combinations);
            string text = EtabsWriter.Write(model, options, out IReadOnlyList<EtabsStoryRow> stories);
            contents = $"{model.Nodes.Count} points, {model.Elements.Count} elements and {stories.Count} stories";
            return text;
        }
    }
}
