/*
 * Exports a model as a Strand7 text file by supplying the program name, extension and descriptions
 * to the shared writer component. Its Write packs the length scale and combinations into options
 * for Strand7Writer and returns that writer's text.
 */
using Valdelio.Core.Connectors.Strand7;
using Valdelio.Core.Loads;
using Valdelio.Core.StructuralModels;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;

namespace Valdelio.Grasshopper.Components.Connectors.Strand7
{
    /// <summary>
    /// Grasshopper component that exports a Valdelio model as a Strand7 text
    /// (<c>.txt</c>) file via the <see cref="Strand7Writer"/>, optionally merging
    /// coincident nodes and adding load combinations.
    /// </summary>
    public sealed class GH_WriteStrand7 : GH_ModelFileWriter
    {
        public GH_WriteStrand7()
            : base("Write Strand7", "WriteStrand7",
                  "Export a Valdelio model as a Strand7 text file (.txt), optionally merging coincident nodes and adding load combinations.")
        { }

        /// <summary>
        /// A fixed component id; saved Grasshopper definitions refer to the component by it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A66A2284-D94C-4F8A-A70B-672FD4C452BC");

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override string Program => "Strand7";
        protected override string Extension => ".txt";
        protected override string FileDescription => "Strand7 text file";
        protected override string CombinationsDescription => "Strand7 load case combinations";

        protected override string Write(StructuralModel model, double modelToMetres, IEnumerable<LoadCombination> combinations, out string contents)
        {
            var options = new Strand7WriteOptions { ModelLengthToMetres = modelToMetres };
            options.Combinations.AddRange(combinations);
            // The counts are of the model as passed in, after any node merge, and appear in the
            // status line, e.g. "Wrote 12 nodes and 8 elements to tower.txt."
            contents = $"{model.Nodes.Count} nodes and {model.Elements.Count} elements";
            return Strand7Writer.Write(model, options);
        }
    }
}
