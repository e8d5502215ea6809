using System;
using System.IO;
using Grasshopper.Kernel.Types;
using Rhino;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Types;

namespace Valdelio.Grasshopper.Helpers
{
    /// <summary>
    /// Shared steps of the connector components that write a model to a file.
    /// </summary>
    internal static class ModelHelper
    {
        /// <summary>The model a model input holds, or null.</summary>
        public static StructuralModel GetModel(object value) => value switch
        {
            GH_Model goo => goo.Value,
            StructuralModel model => model,
            IGH_Goo goo => goo.ScriptVariable() as StructuralModel,
            _ => null
        };

        /// <summary>
        /// Turns a path input into the file to write: a folder gets the model's name and
        /// <paramref name="extension"/>, a file name without an extension gets the extension.
        /// Fails with a message when no path is given or its folder does not exist; on success
        /// <paramref name="errorOrFolder"/> holds the folder.
        /// </summary>
        public static bool TryGetOutputPath(string path, StructuralModel model, string extension, out string resolved, out string errorOrFolder)
        {
            resolved = null;
            if (string.IsNullOrWhiteSpace(path))
            {
                errorOrFolder = "No output path: give a folder or a file path (Select Folder).";
                return false;
            }

            string candidate = path.Trim();
            if (Directory.Exists(candidate))
            {
                string name = string.IsNullOrWhiteSpace(model?.Name) ? "model" : model.Name.Trim();
                foreach (char c in Path.GetInvalidFileNameChars())
                    name = name.Replace(c, '_');
                candidate = Path.Combine(candidate, name.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ? name : name + extension);
            }
            else if (!Path.HasExtension(candidate))
            {
                candidate += extension;
            }

            string folder = Path.GetDirectoryName(Path.GetFullPath(candidate));
            if (!Directory.Exists(folder))
            {
                errorOrFolder = "The output folder does not exist: " + folder;
                return false;
            }

            resolved = candidate;
            errorOrFolder = folder;
            return true;
        }

        /// <summary>
        /// Metres per length unit of the active Rhino document; without a document, models are in
        /// millimetres, as the read components give them.
        /// </summary>
        public static double GetModelUnitScaleToMeters()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            return doc is null ? 0.001 : RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Meters);
        }
    }
}
