/*
 * Base for components that export a structural model as one text file for another program. A
 * button press or the Write toggle triggers a solve, which reads the model, lets the subclass warn
 * about what its format can't hold, resolves the output path, optionally merges nodes and parses
 * load combinations from CSV text. It then hands everything to the subclass's Write and saves the
 * returned text to the file. The parameter-index fields are filled at registration and used in the
 * solve, and the one-shot write flag is shared between the button action and the solve.
 */
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.IO;

namespace Valdelio.Grasshopper.Components.Connectors
{
    /// <summary>
    /// A component that exports a Valdelio model as one text file of another program,
    /// optionally merging coincident nodes and adding load combinations; the format's
    /// component names the program, the file's extension and how the text is written.
    /// </summary>
    public abstract class GH_ModelFileWriter : GH_ValdelioComponent
    {
        /// <summary>
        /// These are the indices returned by the parameter managers; the solve reads and sets data
        /// only through them.
        /// </summary>
        private int _inputModel;
        private int _inputPath;
        private int _inputWrite;
        private int _inputTolerance;
        private int _inputCombos;
        private int _outputPath;
        private int _outputStatus;

        /// <summary>
        /// Set by the Write button and consumed by the next solve, so one press writes at most
        /// once.
        /// </summary>
        private bool _requestWrite;

        protected GH_ModelFileWriter(string name, string nickname, string description)
            : base(name, nickname, description, Globals.RibbonCategoryName)
        { }

        /// <summary>The program's name, as the messages use it.</summary>
        protected abstract string Program { get; }

        /// <summary>The written file's extension, with its dot.</summary>
        protected abstract string Extension { get; }

        /// <summary>What the file is, as the path parameters describe it.</summary>
        protected abstract string FileDescription { get; }

        /// <summary>What the combinations become in the file.</summary>
        protected abstract string CombinationsDescription { get; }

        /// <summary>The file's text, and what it holds for the status line.</summary>
        protected abstract string Write(StructuralModel model, double modelToMetres, IEnumerable<LoadCombination> combinations, out string contents);

        /// <summary>Warns of what the format can't hold of the model.</summary>
        protected virtual void CheckModel(StructuralModel model) { }

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap("onb");

        public override void CreateAttributes()
        {
            // Two buttons under the component body: Select Folder runs SelectFolder and Write runs
            // RequestWrite on a left click.
            m_attributes = new ActionButtonsComponentAttributes(this,
                ("Select Folder", SelectFolder),
                ("Write", RequestWrite));
        }

        public void SelectFolder() => ConnectFolderToInput(_inputPath);

        public void RequestWrite()
        {
            _requestWrite = true;
            // Expiring the solution forces a new SolveInstance, which sees the flag even when no
            // input changed.
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            _inputModel = pManager.AddGenericParameter("Model", "M",
                "The Valdelio model to export.", GH_ParamAccess.item);

            _inputPath = pManager.AddTextParameter("File Path", "P",
                $"Folder or path of the {FileDescription} to create; a folder takes the model's name.", GH_ParamAccess.item);
            // The path may be left out here; when a write is asked for, TryGetOutputPath then
            // stops the solve with an error.
            pManager[_inputPath].Optional = true;

            _inputWrite = pManager.AddBooleanParameter("Write", "W",
                "Toggle on to write the file.", GH_ParamAccess.item, false);

            _inputTolerance = pManager.AddNumberParameter("Merge Tolerance", "T",
                "Nodes closer than this (model units) are merged before writing. 0 (default) writes the model as given.",
                GH_ParamAccess.item, 0.0);
            pManager[_inputTolerance].Optional = true;

            _inputCombos = pManager.AddTextParameter("Combinations", "LC",
                "Load combinations as CSV text (the Combinations output of a read component), written as " + CombinationsDescription + ".",
                GH_ParamAccess.item);
            pManager[_inputCombos].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            _outputPath = pManager.AddTextParameter("File Path", "F",
                $"Path of the written {FileDescription}.", GH_ParamAccess.item);

            _outputStatus = pManager.AddTextParameter("Status", "S",
                "What was written.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            if (!PreviewGuard.EnsureAvailable(this)) return;

            // The flag is cleared before any later step can fail, so a press that ends in an error
            // does not write again on the next solve.
            bool write = _requestWrite;
            _requestWrite = false;

            IGH_Goo goo = null;
            da.GetData(_inputModel, ref goo);
            string path = string.Empty;
            bool doWrite = false;
            double tolerance = 0.0;
            da.GetData(_inputPath, ref path);
            da.GetData(_inputWrite, ref doWrite);
            da.GetData(_inputTolerance, ref tolerance);

            // Without the toggle or a pressed button, the solve ends here and the outputs stay
            // empty.
            if (!doWrite && !write) return;

            StructuralModel model = ModelHelper.GetModel(goo);
            if (model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is empty or not a Valdelio model.");
                return;
            }

            CheckModel(model);

            // A folder becomes the folder plus the model's name and the extension, and a path
            // without an extension gets one. A missing folder ends the solve with the helper's
            // message.
            if (!ModelHelper.TryGetOutputPath(path, model, Extension, out string resolved, out string error))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                return;
            }

            string mergeNote = string.Empty;
            if (tolerance > 0.0)
            {
                // The merged model replaces the input for every step below. For example, tolerance
                // 5 with 3 merged nodes and 1 collapsed element adds " Merged 3 coincident node(s)
                // within 5; 1 element(s) collapsed and were dropped." to the status.
                model = StructuralModel.NodeMerger.Merge(model, tolerance, out int merged, out int collapsed, PointCullMode.Oldest);
                if (merged > 0)
                    mergeNote = $" Merged {merged} coincident node(s) within {tolerance}" +
                                (collapsed > 0 ? $"; {collapsed} element(s) collapsed and were dropped" : string.Empty) + ".";
            }

            var combinations = new List<LoadCombination>();
            string combosCsv = string.Empty;
            da.GetData(_inputCombos, ref combosCsv);
            if (!string.IsNullOrWhiteSpace(combosCsv))
            {
                LoadCombinationTable combos = LoadCombinationTable.FromCsv(combosCsv);
                // Text with no combination in it only warns; the file is still written, just
                // without combinations.
                if (combos.Combinations.Count == 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Combinations text holds no load combination; none are written.");
                combinations.AddRange(combos.Combinations);
            }

            try
            {
                // The model-to-metres factor comes from the active document's units, or 0.001 when
                // there is no document.
                string text = Write(model, ModelHelper.GetModelUnitScaleToMeters(), combinations, out string contents);
                // Any existing file at this path is replaced.
                File.WriteAllText(resolved, text);

                da.SetData(_outputPath, resolved);
                da.SetData(_outputStatus,
                    $"Wrote {contents} to {Path.GetFileName(resolved)}.{mergeNote}");
                Message = "Written";
            }
            catch (Exception ex)
            {
                // Any exception from Write or from saving becomes an error that names the program.
                // In that case no output is set and the message is not changed to Written.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{Program} export failed: {ex.Message}");
            }
        }
    }
}
