using Valdelio.Core.Connectors.Strand7;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.IO;

namespace Valdelio.Grasshopper.Components.Connectors.Strand7
{
    /// <summary>
    /// Grasshopper component that exports a Valdelio model as a Strand7 text
    /// (<c>.txt</c>) file via the <see cref="Strand7Writer"/>, optionally merging
    /// coincident nodes and adding load combinations.
    /// </summary>
    public sealed class GH_WriteStrand7 : GH_ValdelioComponent
    {
        private int _inputModel;
        private int _inputPath;
        private int _inputWrite;
        private int _inputTolerance;
        private int _inputCombos;
        private int _outputPath;
        private int _outputStatus;

        private bool _requestWrite;

        public GH_WriteStrand7()
            : base("Write Strand7", "WriteStrand7",
                  "Export a Valdelio model as a Strand7 text file (.txt), optionally merging coincident nodes and adding load combinations.",
                  Globals.RibbonCategoryName)
        { }

        public override Guid ComponentGuid => new Guid("A66A2284-D94C-4F8A-A70B-672FD4C452BC");

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap("onb");

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public override void CreateAttributes()
        {
            m_attributes = new ActionButtonsComponentAttributes(this,
                ("Select Folder", SelectFolder),
                ("Write", RequestWrite));
        }

        public void SelectFolder() => ConnectFolderToInput(_inputPath);

        public void RequestWrite()
        {
            _requestWrite = true;
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            _inputModel = pManager.AddGenericParameter("Model", "M",
                "The Valdelio model to export.", GH_ParamAccess.item);

            _inputPath = pManager.AddTextParameter("File Path", "P",
                "Folder or path of the Strand7 text file to create; a folder takes the model's name.", GH_ParamAccess.item);
            pManager[_inputPath].Optional = true;

            _inputWrite = pManager.AddBooleanParameter("Write", "W",
                "Toggle on to write the file.", GH_ParamAccess.item, false);

            _inputTolerance = pManager.AddNumberParameter("Merge Tolerance", "T",
                "Nodes closer than this (model units) are merged before writing. 0 (default) writes the model as given.",
                GH_ParamAccess.item, 0.0);
            pManager[_inputTolerance].Optional = true;

            _inputCombos = pManager.AddTextParameter("Combinations", "LC",
                "Load combinations as CSV text (the Combinations output of a read component), written as Strand7 load case combinations.",
                GH_ParamAccess.item);
            pManager[_inputCombos].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            _outputPath = pManager.AddTextParameter("File Path", "F",
                "Path of the written Strand7 text file.", GH_ParamAccess.item);

            _outputStatus = pManager.AddTextParameter("Status", "S",
                "What was written.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            if (!PreviewGuard.EnsureAvailable(this)) return;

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

            if (!doWrite && !write) return;

            StructuralModel model = ModelHelper.GetModel(goo);
            if (model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is empty or not a Valdelio model.");
                return;
            }

            if (!ModelHelper.TryGetOutputPath(path, model, ".txt", out string resolved, out string error))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                return;
            }

            string mergeNote = string.Empty;
            if (tolerance > 0.0)
            {
                model = StructuralModel.NodeMerger.Merge(model, tolerance, out int merged, out int collapsed, PointCullMode.Oldest);
                if (merged > 0)
                    mergeNote = $" Merged {merged} coincident node(s) within {tolerance}" +
                                (collapsed > 0 ? $"; {collapsed} element(s) collapsed and were dropped" : string.Empty) + ".";
            }

            var options = new Strand7WriteOptions { ModelLengthToMetres = ModelHelper.GetModelUnitScaleToMeters() };

            string combosCsv = string.Empty;
            da.GetData(_inputCombos, ref combosCsv);
            if (!string.IsNullOrWhiteSpace(combosCsv))
            {
                LoadCombinationTable combos = LoadCombinationTable.FromCsv(combosCsv);
                if (combos.Combinations.Count == 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Combinations text holds no load combination; none are written.");
                options.Combinations.AddRange(combos.Combinations);
            }

            try
            {
                string text = Strand7Writer.Write(model, options);
                File.WriteAllText(resolved, text);

                da.SetData(_outputPath, resolved);
                da.SetData(_outputStatus,
                    $"Wrote {model.Nodes.Count} nodes and {model.Elements.Count} elements to {Path.GetFileName(resolved)}.{mergeNote}");
                Message = "Written";
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Strand7 export failed: {ex.Message}");
            }
        }
    }
}
