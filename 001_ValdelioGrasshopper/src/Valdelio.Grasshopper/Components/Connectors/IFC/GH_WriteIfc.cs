/*
 * Writes a Valdelio model to an IFC text file while the Write toggle is on, or once after the
 * Write button sets a one-shot flag. The model input is resolved through ModelHelper, and the
 * output path is resolved or derived with an .ifc extension. A positive tolerance first merges
 * nearby nodes into a new model. IfcWriter then produces the file text using the document's unit
 * scale to metres. The path and a summary of member and material counts are output, plus a merge
 * note when any nodes merged.
 */
using Valdelio.Core.Connectors.Ifc;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;
using System;

namespace Valdelio.Grasshopper.Components.Connectors.IFC
{
    /// <summary>
    /// Grasshopper component that exports a Valdelio model as IFC via
    /// the <see cref="IfcWriter"/>.
    /// </summary>
    public sealed class GH_WriteIfc : GH_ValdelioComponent
    {
        /// <summary>
        /// Parameter indices from the Register methods, used to read inputs and set outputs in
        /// SolveInstance.
        /// </summary>
        private int _inputModel;
        private int _inputPath;
        private int _inputName;
        private int _inputWrite;
        private int _inputTolerance;
        private int _outputPath;
        private int _outputSummary;

        /// <summary>
        /// Set by the Write button and cleared at the start of the next solve.
        /// </summary>
        private bool _requestWrite;

        public GH_WriteIfc()
            : base("Write IFC", "WriteIFC",
                  "Export a Valdelio model as an IFC 2x3 (ISO-10303-21) file.",
                  Globals.RibbonCategoryName)
        { }

        public override Guid ComponentGuid => new Guid("76E28C6A-6C3E-4B2D-9BF0-3B4D5A1E9F07");

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap("onb");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        public override void CreateAttributes()
        {
            m_attributes = new ActionButtonsComponentAttributes(this,
                ("Select Folder", SelectFolder),
                ("Write", RequestWrite));
        }

        /// <summary>
        /// Connects a chosen folder to the File Path input through _inputPath.
        /// </summary>
        public void SelectFolder() => ConnectFolderToInput(_inputPath);

        public void RequestWrite()
        {
            _requestWrite = true;
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            _inputModel = pManager.AddGenericParameter("Model", "M",
                "The Valdelio model to export - any Valdelio solver or post component.",
                GH_ParamAccess.item);

            _inputPath = pManager.AddTextParameter("File Path", "F",
                "Path of the .ifc file to create.",
                GH_ParamAccess.item);
            // Optional, because an empty path goes on to ModelHelper.TryGetOutputPath, which
            // either resolves it or returns the error shown.
            pManager[_inputPath].Optional = true;

            _inputName = pManager.AddTextParameter("Project Name", "N",
                "IFC project name recorded in the file header.",
                GH_ParamAccess.item, StringTable.TextValue1());

            _inputWrite = pManager.AddBooleanParameter("Write", "W",
                "Toggle on to write the IFC file.",
                GH_ParamAccess.item, false);

            _inputTolerance = pManager.AddNumberParameter("Tolerance", "T",
                "0 (default) exports exactly as given. A positive value welsds nodes closer than this (project units) on the way out, snapping imported line work onto shared node coordinates so adjacent members frame into one corner the way a site-pickup or STL file does by default. Pick this to match the audit tolerance you mean to chase (typical: 0.5 - 10.0), not a value like 0.001: only genuine coordinate noise should ever be this small, and 1 micron weld tolerances are about two orders of magnitude finer than real-world drawing scripts introduce. Any coordinate bit-equal to 0 is left alone (a footing's dig-down edge is a real structural feature, not midpoint noise).",
                GH_ParamAccess.item, 0.0);
            pManager[_inputName].Optional = true;
            pManager[_inputTolerance].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            _outputPath = pManager.AddTextParameter("File Path", "F",
                "Path of the written .ifc file.",
                GH_ParamAccess.item);

            _outputSummary = pManager.AddTextParameter("Summary", "S",
                "Exported member/material counts, or error.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            if (!PreviewGuard.EnsureAvailable(this)) return;

            // Consumed before any return, so one press writes at most once.
            bool write = _requestWrite;
            _requestWrite = false;

            IGH_Goo model = null;
            // The return value is not checked; whatever this leaves in model, including null, is
            // handed to ModelHelper.GetModel.
            da.GetData(_inputModel, ref model);

            string path = string.Empty;
            // The default name used when no name is supplied.
            string name = StringTable.TextValue1();
            bool doWrite = false;
            double tolerance = 0.0;
            da.GetData(_inputPath, ref path);
            da.GetData(_inputName, ref name);
            da.GetData(_inputWrite, ref doWrite);
            da.GetData(_inputTolerance, ref tolerance);

            // Nothing is resolved or written unless the toggle is on or the button was pressed.
            if (!doWrite && !write) return;

            var core = ModelHelper.GetModel(model);
            if (core == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is empty.");
                return;
            }

            if (!ModelHelper.TryGetOutputPath(path, core, ".ifc", out string resolved, out string error))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                return;
            }

            string mergeNote = string.Empty;
            // Only a positive tolerance merges nodes, and the merged model replaces core for the
            // export and for the summary counts. For example, 4 merged and 2 affected give the
            // note " 4 coincident node(s) merged within 0.5 (2 element(s) affected)."
            if (tolerance > 0)
            {
                core = Valdelio.Core.StructuralModels.StructuralModel.NodeMerger.Merge(core, tolerance, out int merged, out int affected);
                if (merged > 0)
                {
                    string scope = $" {merged} coincident node(s) merged within {tolerance}";
                    // When no elements are affected, a fixed string from StringTable is used
                    // instead of the count.
                    string touched = affected > 0 ? $" ({affected} element(s) affected)" : StringTable.TextValue62();
                    mergeNote = scope + touched + ".";
                }
            }

            try
            {
                // A blank name falls back to the same default as the input, so the header always
                // gets a name.
                string ifc = IfcWriter.Write(core, new IfcWriteOptions
                {
                    ModelLengthToMetres = ModelHelper.GetModelUnitScaleToMeters(),
                    ProjectName = string.IsNullOrWhiteSpace(name) ? StringTable.TextValue1() : name
                });
                // Writes the whole text at once and replaces any existing file at the resolved
                // path.
                System.IO.File.WriteAllText(resolved, ifc);
                da.SetData(_outputPath, resolved);
                // Counts are taken from core after any merge, so they describe what was written.
                da.SetData(_outputSummary,
                    $"Exported {core.Elements.Count} members, {core.Materials.Count} materials " +
                    $"as IFC4 to {System.IO.Path.GetFileName(resolved)}.{mergeNote}");
                Message = "Written";
            }
            catch (System.Exception ex)
            {
                // A failed write leaves the outputs unset and the message unchanged.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"IFC export failed: {ex.Message}");
            }
        }
    }
}
