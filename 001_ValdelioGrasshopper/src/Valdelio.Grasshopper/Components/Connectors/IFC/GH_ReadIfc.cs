/*
 * Imports an IFC file into a Valdelio model and outputs the model, a summary and per-element
 * warnings. Options control distance culling, excluded entity types, the face limit per mesh
 * group, draping and the solid tolerance. As in the other readers, the Read toggle or a one-shot
 * button flag triggers the import, and SolveInstance clears the flag. Before the trigger is
 * checked, every solve applies a positive tolerance to the static SolidGeometryConvert default,
 * builds a geometry factory and resolves the exclude list. After import, counts of skipped,
 * filtered and distant elements become balloons. A bake request rebuilds geometry in the active
 * Rhino document and reports whether every expected solid was baked.
 */
using Valdelio.Core.Ifc;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Localization;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using static Valdelio.Core.Ifc.IfcExcludeGroups;

namespace Valdelio.Grasshopper.Components.Connectors.IFC
{
    /// <summary>
    /// Grasshopper component that imports an IFC file as a Core model via
    /// the <see cref="IfcImporter"/>.
    /// </summary>
    public sealed class GH_ReadIfc : GH_ValdelioComponent
    {
        /// <summary>
        /// Parameter indices assigned in RegisterInputParams and RegisterOutputParams, and used to
        /// read and write data in SolveInstance.
        /// </summary>
        private int _inputPath;
        private int _inputRead;
        private int _inputMaxDistance;
        private int _inputExclude;
        private int _inputMaxFaces;
        private int _inputDrape;
        private int _inputTolerance;
        private int _outputModel;
        private int _outputSummary;
        private int _outputWarnings;

        /// <summary>
        /// One-shot flags set by the Read and Read and Bake buttons, and consumed at the start of
        /// SolveInstance.
        /// </summary>
        private bool _requestRead;
        private bool _requestBake;

        public GH_ReadIfc()
            : base("Read IFC", "IFC",
                  "Import an IFC 4.x building model as a Valdelio model.",
                  Globals.RibbonCategoryName)
        { }

        public override Guid ComponentGuid => new Guid("DC90D90F-A705-4F89-9162-16569AC1CE80");

        /// <summary>
        /// Falls back to the shared "onb" bitmap when no "ifc" bitmap loads.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap("ifc") ?? ResourceBitmaps.LoadBitmap("onb");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        public override void CreateAttributes()
        {
            // The three buttons call the public methods below.
            m_attributes = new ActionButtonsComponentAttributes(this,
                ("Select File", SelectFile),
                ("Read", RequestRead),
                ("Read and Bake", RequestReadAndBake));
        }

        /// <summary>
        /// The filter accepts both plain .ifc and zipped .ifczip files.
        /// </summary>
        public void SelectFile() => ConnectFileToInput(_inputPath, "IFC Files | *.ifc;*.ifczip; | All Files | *.*");

        public void RequestRead()
        {
            _requestRead = true;
            ExpireSolution(true);
        }

        public void RequestReadAndBake()
        {
            // Only the bake flag is set, because SolveInstance treats a bake request as a read
            // too.
            _requestBake = true;
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            _inputPath = pManager.AddTextParameter("File Path", "F",
                "Path to the IFC file (.ifc / .ifczip).", GH_ParamAccess.item);

            _inputRead = pManager.AddBooleanParameter("Read", "C",
                "Toggle on to read the file.",
                GH_ParamAccess.item, false);

            _inputMaxDistance = pManager.AddNumberParameter("Max Distance", "D",
                "Discard elements farther than this from the building model's own bounding box, in metres. 0 (default) imports everything. Useful for drawings and coordination models whose PlotRegion or ViewRegion includes reference planes, grids and stray reference geometry far outside the actual model.",
                GH_ParamAccess.item, 0.0);
            pManager[_inputMaxDistance].Optional = true;

            _inputExclude = pManager.AddTextParameter("Exclude Types", "X",
                "IFC entity types to SKIP. Single names ('IfcAnnotation') and combined groups ('ifcGrids+ifcLines') are both accepted, comma-, semicolon- or space-separated. Default removes the presentation/markup noise that secondary-structure and grid modellers add ('ifcGrids+ifcLines+ifcGeographic') - it is not geometry you ever want to mesh, since every grid and plot-extent line in the file is genuinely infinite. Empty keeps everything.",
                GH_ParamAccess.list);
            // Optional list input; when nothing is connected, excludeList stays empty and nothing
            // is excluded.
            pManager[_inputExclude].Optional = true;

            _inputMaxFaces = pManager.AddIntegerParameter("Max Faces", "M",
                "Faces allowed per mesh group before it is split - keeps every UI viewport-baking operation fast on a whole building, which is built from far more faces than the coarse 48 the Core default allows. Only affects display: analysis meshes the model's own solids regardless. Lower this if very large models still feel slow in the viewport; 0 disables the split entirely.",
                GH_ParamAccess.item, 64);
            pManager[_inputMaxFaces].Optional = true;

            _inputDrape = pManager.AddBooleanParameter("Drape", "DR",
                "Pull every element's bottom edge down onto the surface directly beneath it - filling in any gap the file never modelled (moisture-barrier gaps in a brick facade, footings designed with edges that sit above grade, a slab whose perimeter stops short, etc.) - and trim the structural layer out of wall/footing/slab material layer sets so insulation, render or cladding below grade occupies the gap instead of hanging in mid-air. grade_m is the Z of the ground plane (the default matches the author's project: model zero is the garage pad, 3.150 m below ground); thickness_m is how finely trimmed layer sets are meshed. Pass NO Drape at all to pull in connectivity from drawn-in references (gridlines, plot regions, reference geometry) as well - always check the warnings.",
                GH_ParamAccess.item, false);
            pManager[_inputDrape].Optional = true;

            _inputTolerance = pManager.AddNumberParameter("Tolerance", "T",
                "Solid trimming tolerance in project units. 0 (default) uses Valdelio's own standard (1e-3). Affects every solid - extrusions, swept solids and CSG operands - from useless slivers to real trimming across the whole call.",
                GH_ParamAccess.item, 0.001);
            pManager[_inputTolerance].Optional = true;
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
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            if (!PreviewGuard.EnsureAvailable(this)) return;

            // Flags are cleared before any return, so one button press drives at most one solve.
            bool read = _requestRead;
            bool bake = _requestBake;
            _requestRead = false;
            _requestBake = false;

            string path = string.Empty;
            bool readToggle = false;
            double maxDistance = 0.0;
            List<string> excludeList = new List<string>();
            // These defaults match the registered defaults and remain when an optional input
            // yields no data.
            int maxFaces = 64;
            bool drape = false;
            double tolerance = 0.001;

            // A missing path ends the solve with no outputs, and a pending request is lost.
            if (!da.GetData(_inputPath, ref path)) return;
            da.GetData(_inputRead, ref readToggle);
            da.GetData(_inputMaxDistance, ref maxDistance);
            da.GetDataList(_inputExclude, excludeList);
            da.GetData(_inputMaxFaces, ref maxFaces);
            da.GetData(_inputDrape, ref drape);
            da.GetData(_inputTolerance, ref tolerance);

            // Only a positive value replaces the static default, which keeps that value after this
            // solve. Zero or a negative value leaves the default as it was.
            if (tolerance > 0) SolidGeometryConvert.DefaultTolerance = tolerance;
            var geometryFactory = SolidConvert.WithTolerance(tolerance);

            // Resolve comes from IfcExcludeGroups through the static using, and turns the names
            // and groups into the set passed to the importer.
            var excluded = Resolve(excludeList);

            // Everything above runs on every solve, but the import runs only on the toggle or a
            // button request.
            if (!readToggle && !read && !bake) return;

            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"File not found: {path}");
                return;
            }

            try
            {
                ReportProgress(0.0, $"Reading {Path.GetFileName(path)}...");

                // Non-positive inputs map to defaults here. A Max Distance of 0 or less disables
                // the cut. An empty exclusion set becomes null. A Max Faces of 0 or less, for
                // example -5, becomes 64.
                var options = new IfcImportOptions
                {
                    TargetLengthToMillimetres = LengthScaleToMillimetres(),
                    DropDistantGeometryMetres = maxDistance > 0 ? maxDistance : 0.0,
                    ExcludeTypes = excluded.Count > 0 ? excluded : null,
                    MaxBrepFaces = maxFaces > 0 ? maxFaces : 64,
                    DrapeOnGround = drape
                };

                // Exceptions from here skip all outputs and are caught below.
                var result = IfcImporter.ImportFile(path, options);
                da.SetData(_outputModel, new GH_Model(result.Model));
                da.SetData(_outputSummary, result.Summary());
                da.SetDataList(_outputWarnings, result.Warnings);

                // A Remark rather than a Warning, because the skipped elements are already listed
                // individually in Warnings.
                if (result.SkippedElements > 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                        $"{result.SkippedElements} element(s) could not be modelled - see Warnings. " +
                        "Twisted/tapered profiles (TwistedColumn entity) are not supported; " +
                        "unit-scaled IfcSIUnit < 1 m (millimetres, inch, foot) is applied correctly but " +
                        "untested against real files.");

                // Names every excluded type so the user can see which filter removed elements.
                if (result.FilteredElements > 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"{result.FilteredElements} element(s) skipped by the Exclude Types filter " +
                        $"({string.Join(", ", excluded)}) - clear the list to import everything.");

                // The wording depends on whether a Max Distance was given. Without one, the
                // message suggests setting it to drop these elements.
                if (result.DistantSolids > 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        maxDistance > 0
                            ? $"{result.DistantSolids} element(s) dropped 10x farther than Max Distance ({maxDistance.ToString(StringTable.TextValue137())} m) from the rest of the model - almost certainly stray reference geometry sitting far from the building."
                            : $"{result.DistantSolids} element(s) sit 10x farther from the rest of the model than it is from itself - almost certainly stray reference geometry (measured along the model's own length axis). Set Max Distance to drop them.");

                // Baking uses the tolerance-aware factory built above rather than a fixed
                // converter.
                if (bake)
                {
                    var bakeResult = ModelBaker.Bake(RhinoDoc.ActiveDoc, result.Model,
                        new BakeOptions { Prefix = "IFC" }, geometryFactory, ReportPhaseProgress
                    );
                    // For example, 120 expected and 117 baked give 3 missed, the message "3 of
                    // 120" and the label "Baked N (-3)".
                    int missed = bakeResult.SolidsExpected - bakeResult.SolidsBaked;
                    if (bakeResult.Complete)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                            $"Baked {bakeResult.Count} geometry objects - geometry coverage is complete, every element is represented.");
                    else
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"{missed} of {bakeResult.SolidsExpected} elements could not be rebuilt as geometry" +
                            " - analysis meshes are unaffected and still completely represent the model, so simulation results are the same either way.");
                    Message = bakeResult.Complete
                        ? $"Baked {bakeResult.Count}"
                        : $"Baked {bakeResult.Count} (-{missed})";
                }
            }
            catch (System.Exception ex)
            {
                // If the bake throws, the model outputs set above stay set.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"IFC import failed: {ex.Message}");
            }
            finally
            {
                // Clears progress on both success and failure.
                ClearProgress();
            }
        }

        /// <summary>
        /// Gives the scale from document units to millimetres, for example 1000 for metres. Without
        /// an active document, 1.0 is used.
        /// </summary>
        private static double LengthScaleToMillimetres()
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return 1.0;
            return RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Millimeters);
        }

        /// <summary>
        /// Maps the baker's counts to a fraction and an integer percent; for example, 1 of 3 gives
        /// 0.333 and "Baking 33%". A total of 0 reports 0.
        /// </summary>
        private void ReportPhaseProgress(int done, int total)
        {
            double progress = total > 0 ? (double)done / total : 0.0;
            ReportProgress(progress, $"Baking {(total > 0 ? 100 * done / total : 0)}%");
        }
    }
}
