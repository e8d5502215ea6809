/*
 * Picks an importer from a file path's extension and runs it. It then wraps the importer's model,
 * summary text and warnings in one ImportOutcome, so callers need not know which of the four
 * formats was read. FormatOf is the only place an extension is mapped to a format, so CanImport
 * and Import agree on which files are accepted. The length factor is passed unchanged into each
 * importer's options.
 */
using System.Collections.Generic;
using System.Linq;

using System.IO;
using Valdelio.Core.Connectors.Etabs;
using Valdelio.Core.Connectors.Strand7;
using Valdelio.Core.Ifc;
using Valdelio.Core.Sap2000;
using Valdelio.Core.StructuralModels;

namespace Valdelio.RhinoShared
{
    public sealed class ImportOutcome
    {
        public ImportOutcome(StructuralModel model, string summary, IReadOnlyList<string> warnings)
        {
            Model = model;
            // A null summary becomes an empty string and null warnings become an empty list, so
            // readers need no null checks on these two; Model is stored as given.
            Summary = summary ?? string.Empty;
            Warnings = warnings ?? new List<string>();
        }
        public StructuralModel Model { get; }
        public string Summary { get; }
        public IReadOnlyList<string> Warnings { get; }
    }

    public static class ModelImport
    {
        public static readonly string[] IfcExtensions = new[] { ".ifc" };
        /// <summary>
        /// Both .e2k and .xml files are sent to the ETABS importer; an extension listed in two
        /// arrays would go to whichever format FormatOf tests first.
        /// </summary>
        public static readonly string[] EtabsExtensions = new[] { ".e2k", ".xml" };
        public static readonly string[] Sap2000Extensions = new[] { ".s2k", ".sdb" };
        public static readonly string[] Strand7Extensions = new[] { ".st7", ".strand7" };

        public static ModelFormat FormatOf(string path)
        {
            // Lower-casing makes the match case-insensitive, so "Model.IFC" is read as IFC; a path
            // without an extension yields an empty string, which matches no array and gives
            // Unknown.
            string extension = (Path.GetExtension(path) ?? string.Empty).ToLowerInvariant();
            if (IfcExtensions.Contains(extension)) return ModelFormat.Ifc;
            if (EtabsExtensions.Contains(extension)) return ModelFormat.Etabs;
            if (Sap2000Extensions.Contains(extension)) return ModelFormat.Sap2000;
            if (Strand7Extensions.Contains(extension)) return ModelFormat.Strand7;
            return ModelFormat.Unknown;
        }

        public static bool CanImport(string path) => FormatOf(path) != ModelFormat.Unknown;

        public static ImportOutcome? Import(string path, double targetLengthToMillimetres)
        {
            switch (FormatOf(path))
            {
                case ModelFormat.Ifc:
                {
                    IfcImportResult result = IfcImporter.ImportFile(path, new IfcImportOptions { TargetLengthToMillimetres = targetLengthToMillimetres });
                    return new ImportOutcome(result.Model, result.Summary(), result.Warnings);
                }
                case ModelFormat.Etabs:
                {
                    EtabsImportResult result = EtabsImporter.ImportFile(path, new EtabsImportOptions { TargetLengthToMillimetres = targetLengthToMillimetres });
                    return new ImportOutcome(result.Model, result.Summary(), result.Warnings);
                }
                case ModelFormat.Sap2000:
                {
                    Sap2000ImportResult result = Sap2000Importer.ImportFile(path, new Sap2000ImportOptions { TargetLengthToMillimetres = targetLengthToMillimetres });
                    return new ImportOutcome(result.Model, result.Summary(), result.Warnings);
                }
                case ModelFormat.Strand7:
                {
                    Strand7ImportResult result = Strand7Importer.ImportFile(path, new Strand7ImportOptions { TargetLengthToMillimetres = targetLengthToMillimetres });
                    return new ImportOutcome(result.Model, result.Summary(), result.Warnings);
                }
                // Unknown extensions give null rather than throwing, so callers either test
                // CanImport first or check the result.
                default:
                    return null;
            }
        }
    }
}
