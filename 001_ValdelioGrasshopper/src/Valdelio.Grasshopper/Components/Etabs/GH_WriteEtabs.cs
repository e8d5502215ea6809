using Valdelio.Core.Connectors.Etabs;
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
using System.Linq;

namespace Valdelio.Grasshopper.Components.Connectors.Etabs
{
    /// <summary>
    /// Grasshopper component that exports a Valdelio model as a CSI ETABS <c>.e2k</c>
    /// text file via the <see cref="EtabsWriter"/>, optionally merging coincident
    /// nodes and adding load combinations.
    /// </summary>
    public sealed class GH_WriteEtabs : GH_ValdelioComponent
    {
        private int _inputModel;
        private int _inputPath;
        private int _inputWrite;
        private int _inputTolerance;
        private int _inputCombos;
        private int _outputPath;
        private int _outputStatus;

        private bool _requestWrite;

        public GH_WriteEtabs()
            : base("Write ETABS", "WriteETABS",
                  "Export a Valdelio model as a CSI ETABS .e2k text file, optionally merging coincident nodes and adding load combinations.",
                  Globals.RibbonCategoryName)
        { }

        public override Guid ComponentGuid => new Guid("E09DF02A-31A0-48BA-B315-46538BD4243E");

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap("onb");

        public override GH_Exposure Exposure => GH_Exposure.primary;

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
                "Folder or path of the .e2k file to create; a folder takes the model's name.", GH_ParamAccess.item);
            pManager[_inputPath].Optional = true;

            _inputWrite = pManager.AddBooleanParameter("Write", "W",
                "Toggle on to write the file.", GH_ParamAccess.item, false);

            _inputTolerance = pManager.AddNumberParameter("Merge Tolerance", "T",
                "Nodes closer than this (model units) are merged before writing. 0 (default) writes the model as given.",
                GH_ParamAccess.item, 0.0);
            pManager[_inputTolerance].Optional = true;

            _inputCombos = pManager.AddTextParameter("Combinations", "LC",
                "Load combinations as CSV text (the Combinations output of a read component), written as ETABS COMBO lines.",
                GH_ParamAccess.item);
            pManager[_inputCombos].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            _outputPath = pManager.AddTextParameter("File Path", "F",
                "Path of the written .e2k file.", GH_ParamAccess.item);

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

            int freedomCases = model.Supports.Select(s => s.FreedomCase).Distinct().Count();
            if (freedomCases > 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"The supports use {freedomCases} restraint cases; ETABS takes one set of restraints, so only the first case is written.");

            if (!ModelHelper.TryGetOutputPath(path, model, ".e2k", out string resolved, out string error))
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

            var options = new EtabsWriteOptions { ModelLengthToMetres = ModelHelper.GetModelUnitScaleToMeters() };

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
                string text = EtabsWriter.Write(model, options, out IReadOnlyList<EtabsStoryRow> stories);
                File.WriteAllText(resolved, text);

                da.SetData(_outputPath, resolved);
                da.SetData(_outputStatus,
                    $"Wrote {model.Nodes.Count} points, {model.Elements.Count} elements and {stories.Count} stories to {Path.GetFileName(resolved)}.{mergeNote}");
                Message = "Written";
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"ETABS export failed: {ex.Message}");
            }
        }
    }
}
