/*
 * Carries the outcome of an IFC import: the structural model, a warnings list, and counters that
 * only this assembly can set. Summary turns these into one line of text. It starts with the model
 * name and the solid and material counts. It then adds each counter only when that counter is
 * above zero, and ends with the assembly's last write time when that can be read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Valdelio.Core.Connectors.Ifc;
using Valdelio.Core.Geometry;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Ifc
{
    public sealed class IfcImportResult
    {
        /// <summary>
        /// Set once in the constructor. Summary reads Name, Solids and Materials from it, so
        /// Summary needs a non-null model.
        /// </summary>
        private readonly StructuralModel _model;
        private readonly List<string> _warnings = new List<string>();

        public IfcImportResult(StructuralModel model)
        {
            _model = model;
        }

        public StructuralModel Model => _model;

        /// <summary>
        /// Returns the same list instance each time, so callers add warnings to it directly.
        /// </summary>
        public List<string> Warnings => _warnings;

        public int SkippedElements { get; internal set; }

        public double LengthUnitMillimetres { get; internal set; }

        public Vector3 CoordinateOffset { get; internal set; }

        /// <summary>
        /// Null until the importer assigns it.
        /// </summary>
        public IfcFile File { get; internal set; } = null;

        public int DeferredSolids { get; internal set; }

        public int Instances { get; internal set; }

        public int BlockDefinitions { get; internal set; }

        public int ExtrusionSolids { get; internal set; }

        public int DistantSolids { get; internal set; }

        public int FilteredElements { get; internal set; }

        public int DrapedElements { get; internal set; }

        public string Summary()
        {
            var sb = new StringBuilder();
            // The format strings come from lookup calls. Each one's placeholders must fit the
            // arguments passed here, or string.Format throws FormatException.
            sb.Append(string.Format(f.kj.fmz(),
                Model.Name, Model.Solids.Count, Model.Materials.Count));
            if (DeferredSolids > 0)
                sb.Append(string.Format(f.kj.fna(), DeferredSolids));
            if (Instances > 0)
                sb.Append(string.Format(f.kj.fnb(), Instances, BlockDefinitions));
            if (SkippedElements > 0)
                sb.Append(string.Format(f.kj.fnc(), SkippedElements));
            if (FilteredElements > 0)
                sb.Append(string.Format(f.kj.fnd(), FilteredElements));
            // The period closes the counts part. The draped, distant, offset and build-stamp parts
            // are appended after it.
            sb.Append('.');
            if (DrapedElements > 0)
                sb.Append(string.Format(f.kj.fne(), DrapedElements));
            if (DistantSolids > 0)
                sb.Append(string.Format(f.kj.fnf(), DistantSolids));
            // A zero-length offset is left out. Otherwise X and Y go into one formatted part and Z
            // into a second.
            if (CoordinateOffset.Length > 0.0)
                sb.Append(string.Format(f.kj.fng(), CoordinateOffset.X, CoordinateOffset.Y) +
                          string.Format(f.kj.fnh(), CoordinateOffset.Z));
            // Location can be empty, for example for an assembly loaded from memory, so the stamp
            // is skipped then. Any error here is swallowed so that Summary still returns the text.
            try
            {
                // Tag the build so a stale assembly becomes visible in any report.
                var assemblyPath = typeof(IfcImportResult).Assembly.Location;
                if (!string.IsNullOrEmpty(assemblyPath) && System.IO.File.Exists(assemblyPath))
                    sb.Append(string.Format(f.kj.fni(),
                        System.IO.File.GetLastWriteTime(assemblyPath)));
            }
            catch { /* file stamp is diagnostic only */ }
            return sb.ToString();
        }
    }
}
