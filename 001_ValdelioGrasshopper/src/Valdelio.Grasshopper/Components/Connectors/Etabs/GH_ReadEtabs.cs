/*
 * Imports an ETABS .e2k model into a Valdelio model and outputs the model, a summary, warnings,
 * load combinations and a story table. The import runs while the Read toggle is on, or once after
 * a button calls RequestRead or RequestReadAndBake. Each of those methods sets a one-shot flag and
 * expires the solution, and SolveInstance consumes the flag. Lengths are scaled from the active
 * Rhino document's units to millimetres. A bake request also adds the imported model's geometry to
 * the active document.
 */
using Valdelio.Core.Connectors.Etabs;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;
using System.IO;

namespace Valdelio.Grasshopper.Components.Connectors.Etabs
{
    /// <summary>
    /// Grasshopper component that imports a CSI ETABS <c>.e2k</c> model via
    /// the <see cref="EtabsImporter"/>.
    /// </summary>
    public sealed class GH_ReadEtabs : GH_ValdelioComponent
    {
        /// <summary>
        /// Parameter indices returned by the Register methods; SelectFile and SolveInstance rely on
        /// them, so registration must have run first.
        /// </summary>
        private int _inputPath;
        private int _inputRead;
        private int _inputAreas;
        private int _outputModel;
        private int _outputSummary;
        private int _outputWarnings;
        private int _outputCombos;
        private int _outputLevels;

        /// <summary>
        /// One-shot requests set by the button methods and cleared at the start of the next
        /// SolveInstance.
        /// </summary>
        private bool _requestRead;
        private bool _requestBake;

        public GH_ReadEtabs()
            : base("Read ETABS", "ETABS",
                  "Import a CSI ETABS .e2k model as a Valdelio model.",
                  Globals.RibbonCategoryName)
        { }

        public override Guid ComponentGuid => new Guid("A1F7B186-7B37-4E5F-A0F0-6C7E2B346AF6");

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap("onb");

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override void CreateAttributes()
        {
            m_attributes = new ReadEtabsComponentAttributes(this);
        }

        /// <summary>
        /// Connects a file chosen with the .e2k/.$2k filter to the File Path input, found through
        /// _inputPath.
        /// </summary>
        public void SelectFile() => ConnectFileToInput(_inputPath, "ETABS Exchange Files | *.e2k;*.$2k; | All Files | *.*");

        public void RequestRead()
        {
            _requestRead = true;
            ExpireSolution(true);
        }

        public void RequestReadAndBake()
        {
            // Only the bake flag is set, because the bake flag alone also passes the read check in
            // SolveInstance.
            _requestBake = true;
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            _inputPath = pManager.AddTextParameter("File Path", "F",
                "Path to the .e2k file.", GH_ParamAccess.item);

            _inputRead = pManager.AddBooleanParameter("Read", "C",
                "Toggle on to read the file.",
                GH_ParamAccess.item, false);

            _inputAreas = pManager.AddBooleanParameter("Include Areas", "A",
                "Include walls/slabs as 4-node shell elements (needs 2 AUTOMESH joints per area). Turn off for grids and unmeshed models.",
                GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            _outputModel = pManager.AddGenericParameter("Model", "M",
                "The imported model - connect to Analyze, Triangles or Bake Model.",
                GH_ParamAccess.item);

            _outputSummary = pManager.AddTextParameter("Summary", "S",
                "Element and section counts.",
                GH_ParamAccess.item);

            _outputWarnings = pManager.AddTextParameter("Warnings", "W",
                "Per-element warnings.",
                GH_ParamAccess.list);

            _outputCombos = pManager.AddTextParameter("Combos", "LC",
                "The model's load combinations (SAP2000 COMBO '...' DEFINITION lines), semicolon-delimited - wire into Analyze's Name input.",
                GH_ParamAccess.item);

            _outputLevels = pManager.AddTextParameter("Stories", "L",
                "The model's story heights (SAP2000 TABLE \"STORY DEFINITIONS\"), semicolon-delimited, storyIndex|name|height|iaStyle.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            if (!PreviewGuard.EnsureAvailable(this)) return;

            // Copy and clear the flags before any early return, so a button press triggers at most
            // one import even if that solve stops for a missing path.
            bool read = _requestRead;
            bool bake = _requestBake;
            _requestRead = false;
            _requestBake = false;

            string path = string.Empty;
            bool readToggle = false;
            bool areas = true;

            // With no path supplied, the component returns without outputs, and a pending request
            // is dropped.
            if (!da.GetData(_inputPath, ref path)) return;
            da.GetData(_inputRead, ref readToggle);
            da.GetData(_inputAreas, ref areas);

            // The import runs only if the toggle is on or a button asked for it.
            if (!readToggle && !read && !bake) return;

            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"File not found: {path}");
                return;
            }

            try
            {
                ReportProgress(0.0, $"Reading {Path.GetFileName(path)}...");

                var options = new EtabsImportOptions
                {
                    IncludeAreas = areas,
                    TargetLengthToMillimetres = LengthScaleToMillimetres()
                };

                // Failures thrown from here skip every output below and land in the catch.
                var result = EtabsImporter.ImportFile(path, options);
                da.SetData(_outputModel, new GH_Model(result.Model));
                da.SetData(_outputSummary, result.Summary());
                da.SetDataList(_outputWarnings, result.Warnings);
                da.SetData(_outputCombos, result.LoadCombinations.ToCsv());
                da.SetData(_outputLevels, result.LevelsCsv);

                // Each warning is also shown as a Remark balloon as well as on the list output.
                foreach (string warning in result.Warnings)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, warning);

                if (bake)
                {
                    // Shells are baked as surfaces under the "ETABS" prefix, and
                    // ReportPhaseProgress receives the baker's done/total counts.
                    var bakeResult = ModelBaker.Bake(RhinoDoc.ActiveDoc, result.Model,
                        new BakeOptions { Prefix = "ETABS", ShellsAsSurfaces = true },
                        SolidConvert.ToRhino, ReportPhaseProgress
                    );
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                        $"Baked {bakeResult.Count} geometry objects.");
                    Message = $"Baked {bakeResult.Count}";
                }
            }
            catch (Exception ex)
            {
                // If the bake throws, the model outputs set above stay set, and only the error is
                // added.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"ETABS import failed: {ex.Message}");
            }
            finally
            {
                // Runs on both success and failure; the early returns above never started
                // progress.
                ClearProgress();
            }
        }

        /// <summary>
        /// Gives the factor from the document's model units to millimetres; for example, metres
        /// give 1000. Without an active document, 1.0 is used, so lengths are treated as
        /// millimetres.
        /// </summary>
        private static double LengthScaleToMillimetres()
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return 1.0;
            return RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Millimeters);
        }

        /// <summary>
        /// Turns a done/total count into a fraction and a whole-percent label. For example, done 3
        /// and total 8 give 0.375 and "Baking 37%" through integer division. A total of 0 gives 0
        /// rather than dividing by zero.
        /// </summary>
        private void ReportPhaseProgress(int done, int total)
        {
            double progress = total > 0 ? (double)done / total : 0.0;
            ReportProgress(progress, $"Baking {(total > 0 ? 100 * done / total : 0)}%");
        }
    }
}
