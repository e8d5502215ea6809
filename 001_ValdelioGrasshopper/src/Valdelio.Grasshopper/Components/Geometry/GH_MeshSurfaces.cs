/*
 * Turns surfaces, with optional guide points and curves, into quad-dominant meshes, with three
 * slider settings that wired inputs override. CaptureInputs reads and validates the inputs,
 * settles each setting from its slider or wire, converts the geometry and packs it all into a
 * MeshInputs. InputFingerprint reduces that package to a string, and Compute takes a cancellation
 * token, runs SurfaceMeshBuilder, splits the result per source and finds open edges. EmitResult
 * then writes meshes, edge curves and a text report to the outputs. CaptureInputs stores the
 * clamped values it used in the effective fields, and the sliders display those values when wired.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using Valdelio.Core.Meshing;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Properties;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Components.Geometry
{
    /// <summary>
    /// Surfaces (+points, +curves) -> quad-dominant mesh, driven by sliders for
    /// refinement, grading and regularity that wired inputs override.
    /// </summary>
    public sealed class GH_MeshSurfaces : GH_BackgroundComponent, ISliderComponent
    {
        /// <summary>
        /// Values set by the sliders and saved with the document by Write and Read. They hold no
        /// clamping of their own until CaptureInputs copies them.
        /// </summary>
        private double _refinement = 3.0;
        private double _regularity;
        private double _gradeStrength = 0.35;
        /// <summary>
        /// Written only by CaptureInputs, after clamping. The sliders show these when their input
        /// is wired, so the slider reports the value last used rather than its own stored one. They
        /// are not saved, so after loading they keep these defaults until the next solve.
        /// </summary>
        private double _effectiveRefinement = 3.0;
        private double _effectiveRegularity;
        private double _effectiveGrading = 0.35;

        public GH_MeshSurfaces()
          : base(
              Strings.MeshSurfaces_Name,
              Strings.MeshSurfaces_NickName,
              Strings.MeshSurfaces_Description,
              PluginInfo.ParametricQuadMeshingCategory
            )
        { }

        /// <summary>
        /// Grasshopper matches saved components to their class by this GUID, so changing it breaks
        /// existing documents.
        /// </summary>
        public override Guid ComponentGuid => new Guid("9f3088c0-0c02-4cc4-9c05-9a4c2aa52a6c");

        protected override Bitmap Icon => ResourceBitmaps.LoadBitmap("valdelio_icon");

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override void CreateAttributes()
        {
            m_attributes = new SliderComponentAttributes(this);
        }

        /// <summary>
        /// These count connections, not data. A wire that carries nothing still counts as wired,
        /// GetData leaves the slider value in place, and the slider shows that value clamped.
        /// </summary>
        private bool RefinementWired => Params.Input[_iRefinement].SourceCount > 0;
        private bool RegularityWired => Params.Input[_iRegularity].SourceCount > 0;
        private bool GradingWired => Params.Input[_iGrading].SourceCount > 0;

        // Sliders; wired inputs override them and the slider then shows the used value.
        public IReadOnlyList<ComponentSlider> Sliders => _sliders ??= new ComponentSlider[]
        {
            new ComponentSlider(
                Strings.inputs_Refinement_NickName, 0, 20, 1,
                () => RefinementWired ? _effectiveRefinement : _refinement,
                v => _refinement = v,
                () => RefinementWired),
            new ComponentSlider(
                Strings.Inputs_GradeStrength_NickName, 0, 2, 2,
                () => GradingWired ? _effectiveGrading : _gradeStrength,
                v => _gradeStrength = v,
                () => GradingWired),
            new ComponentSlider(
                Strings.Inputs_Regularity_NickName, 0, 1, 2,
                () => RegularityWired ? _effectiveRegularity : _regularity,
                v => _regularity = v,
                () => RegularityWired),
        };
        /// <summary>
        /// Backing array for Sliders, built once on first read by the ??= assignment. Each slider
        /// reads the effective value while its input is wired and its stored field otherwise. It
        /// only ever writes the stored field, so a drag made while wired changes the saved value
        /// but not what is used or shown.
        /// </summary>
        private ComponentSlider[]? _sliders;

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Only the slider fields are saved, under these keys, which must match the ones in
            // Read.
            writer.SetDouble("Refinement", _refinement);
            writer.SetDouble("Regularity", _regularity);
            writer.SetDouble("GradeStrength", _gradeStrength);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetDouble leaves the field unchanged when a key is absent, so files without these
            // keys load with the field initial values.
            reader.TryGetDouble("Refinement", ref _refinement);
            reader.TryGetDouble("Regularity", ref _regularity);
            reader.TryGetDouble("GradeStrength", ref _gradeStrength);
            return base.Read(reader);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The returned indices are kept in fields and used by every later GetData call. The
            // order of these calls sets the component's input layout.
            _iSurfaces = pManager.AddGenericParameter(Strings.shared_Surfaces_Name, Strings.shared_Surfaces_NickName, Strings.shared_Surfaces_Description, GH_ParamAccess.list);
            _iPoints = pManager.AddGenericParameter(Strings.Inputs_Points_Name, Strings.Inputs_Points_NickName, Strings.Inputs_Points_Description, GH_ParamAccess.list);
            pManager[_iPoints].Optional = true;
            _iPolylines = pManager.AddGenericParameter(Strings.shared_Curves_Name, Strings.shared_Curves_NickName, Strings.shared_Curves_Description, GH_ParamAccess.list);
            pManager[_iPolylines].Optional = true;
            // A target size default of 1.0 and a tolerance default of 0 are used. A tolerance of
            // zero or less is replaced in CaptureInputs.
            _iTargetSize = pManager.AddNumberParameter(Strings.inputs_TargetSize_Name, Strings.inputs_TargetSize_NickName, Strings.inputs_TargetSize_Description, GH_ParamAccess.item, 1.0);
            _iRefinement = pManager.AddNumberParameter(Strings.inputs_Refinement_Name, Strings.inputs_Refinement_NickName, Strings.inputs_Refinement_Description, GH_ParamAccess.item);
            pManager[_iRefinement].Optional = true;
            _iRegularity = pManager.AddNumberParameter(Strings.inputs_Regularity_Name, Strings.Inputs_Regularity_NickName, Strings.Inputs_Regularity_Description, GH_ParamAccess.item);
            pManager[_iRegularity].Optional = true;
            _iGrading = pManager.AddNumberParameter(Strings.inputs_GradeStrength_Name, Strings.Inputs_GradeStrength_NickName, Strings.Inputs_GradeStrength_Description, GH_ParamAccess.item);
            pManager[_iGrading].Optional = true;
            _iQuads = pManager.AddBooleanParameter(Strings.inputs_Quads_Name, Strings.inputs_Quads_NickName, Strings.inputs_Quads_Description, GH_ParamAccess.item, false);
            _iRefineBdry = pManager.AddBooleanParameter(Strings.inputs_RefineBoundary_Name, Strings.inputs_RefineBoundary_NickName, Strings.inputs_RefineBoundary_Description, GH_ParamAccess.item, false);
            _iMaxAspect = pManager.AddNumberParameter(Strings.inputs_MaxAspect_Name, Strings.inputs_MaxAspect_NickName, Strings.inputs_MaxAspect_Description, GH_ParamAccess.item, 4.0);
            _iTol = pManager.AddNumberParameter(Strings.inputs_Tolerance_Name, Strings.inputs_Tolerance_NickName, Strings.inputs_Tolerance_Description, GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Mesh and edge outputs are lists. The report output gets one string per line of the
            // report built in Compute.
            _oMeshes = pManager.AddMeshParameter(Strings.outputs_Mesh_Name, Strings.outputs_Mesh_NickName, Strings.outputs_Mesh_Description, GH_ParamAccess.list);
            _oNakedEdges = pManager.AddCurveParameter(Strings.outputs_NakedEdges_Name, Strings.Outputs_NakedEdges_NickName, Strings.Outputs_NakedEdges_Description, GH_ParamAccess.list);
            _oLog = pManager.AddTextParameter(Strings.outputs_Report_Name, Strings.Outputs_Report_NickName, Strings.Outputs_Report_Description, GH_ParamAccess.list);
        }

        private int _iSurfaces, _iPoints, _iPolylines;
        private int _iTargetSize, _iRefinement, _iRegularity, _iGrading, _iQuads, _iRefineBdry, _iMaxAspect, _iTol;
        private int _oMeshes, _oNakedEdges, _oLog;

        /// <summary>
        /// Returns null and skips the solve when PreviewGuard reports false, when target size is
        /// not positive, or when no input converts to a brep.
        /// </summary>
        protected override object? CaptureInputs(IGH_DataAccess da)
        {
            if (!PreviewGuard.EnsureAvailable(this)) return null;
            // The locals start at the same defaults as the registered inputs, so any read that
            // yields nothing leaves a usable value.
            double targetSize = 1.0, tol = 0.0, maxAspect = 4.0;
            da.GetData(_iTargetSize, ref targetSize);
            bool quads = false, refineBoundary = false;
            da.GetData(_iQuads, ref quads);
            da.GetData(_iRefineBdry, ref refineBoundary);
            da.GetData(_iMaxAspect, ref maxAspect);
            da.GetData(_iTol, ref tol);
            if (targetSize <= 0.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Strings.meshsurface_InvalidTargetLength);
                return null;
            }
            // A tolerance of zero or less becomes the larger of the model absolute tolerance
            // (0.001 without an active document) and a twentieth of target size. For example,
            // target 1.0 with model tolerance 0.001 gives 0.05.
            if (tol <= 0) tol = Math.Max(RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001, targetSize / 20.0);

            // Slider values, overridden by connected inputs.
            double refinement = _refinement, reg = _regularity, strength = _gradeStrength;
            if (RefinementWired) da.GetData(_iRefinement, ref refinement);
            if (RegularityWired) da.GetData(_iRegularity, ref reg);
            if (GradingWired) da.GetData(_iGrading, ref strength);
            // The clamps apply to slider values as well as wired ones. Refinement gets a floor of
            // 1 but no upper cap, regularity is held to [0, 1] and grading to [0.05, 2]. A wired
            // grading of 0 becomes 0.05, and the grading slider then shows 0.05.
            _effectiveRefinement = Math.Max(1.0, refinement);
            _effectiveRegularity = Math.Max(0.0, Math.Min(1.0, reg));
            _effectiveGrading = Math.Max(0.05, Math.Min(2.0, strength));

            var surfList = new List<IGH_Goo>();
            var pointList = new List<IGH_Goo>();
            var polyList = new List<IGH_Goo>();
            da.GetDataList(_iSurfaces, surfList);
            da.GetDataList(_iPoints, pointList);
            da.GetDataList(_iPolylines, polyList);

            // Unwrap breps.
            var breps = new List<Brep>();
            // Null items are skipped without a message. Each item that fails conversion adds one
            // warning and is dropped, while the rest go on.
            foreach (IGH_Goo o in surfList)
            {
                if (o == null) continue;
                if (GeometryConverter.TryGetBrep(o, tol, out Brep b, out _)) breps.Add(b);
                else AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Strings.common_GooExtractFailed);
            }
            // Points and curves that fail conversion are dropped without any message.
            var boundaryPts = new List<Point3d>();
            foreach (IGH_Goo o in pointList)
            {
                if (o != null && GeometryConverter.TryGetPoint(o, out Point3d p, out _)) boundaryPts.Add(p);
            }
            var polylines = new List<Curve>();
            foreach (IGH_Goo o in polyList)
            {
                if (o != null && GeometryConverter.TryGetCurve(o, out Curve c, out _)) polylines.Add(c);
            }

            // Only an empty brep list stops the solve. Having no points or curves is fine.
            if (breps.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Strings.meshsurface_no_valid_surface);
                return null;
            }
            // MaxAspect has a floor of 1.5, so an input of 1.0 is sent as 1.5. The other settings
            // were clamped above.
            var options = new MesherOptions
            {
                TargetSize = targetSize,
                Refinement = _effectiveRefinement,
                Regularity = _effectiveRegularity,
                Grading = _effectiveGrading,
                Quads = quads,
                RefineBoundary = refineBoundary,
                MaxAspect = Math.Max(1.5, maxAspect),
            };
            // Tolerance travels outside Options because Compute passes it to MeshSurfaces as a
            // separate argument.
            return new MeshInputs
            {
                Breps = breps,
                Points = boundaryPts,
                Curves = polylines,
                targetSize = targetSize,
                tolerance = tol,
                Options = options
            };
        }

        /// <summary>
        /// Combines the list counts, every scalar setting, and for each brep its face count, edge
        /// count and rough bounding box. It adds each curve's bounding box and each point's
        /// coordinates. It reads no surface or curve shape beyond these values.
        /// </summary>
        protected override string InputFingerprint(object inputs)
        {
            var c = (MeshInputs)inputs;
            var fp = new FingerprintBuilder();
            fp.Add(c.Breps.Count);
            fp.Add(c.Points.Count);
            fp.Add(c.Curves.Count);
            fp.Add(c.targetSize);
            fp.Add(c.tolerance);
            fp.Add(c.Options.Refinement);
            fp.Add(c.Options.Regularity);
            fp.Add(c.Options.Grading);
            fp.Add(c.Options.Quads);
            fp.Add(c.Options.RefineBoundary);
            fp.Add(c.Options.MaxAspect);
            foreach (Brep b in c.Breps)
            {
                fp.Add(b.Faces.Count);
                fp.Add(b.Edges.Count);
                // Passing false asks RhinoCommon for the fast bounding box, not the tight one.
                fp.Add(b.GetBoundingBox(false));
            }
            foreach (Curve pl in c.Curves)
            {
                fp.Add(pl.GetBoundingBox(false));
            }
            foreach (Point3d p in c.Points)
            {
                fp.Add(p);
            }
            return fp.ToString();
        }

        protected override object Compute(object inputs, CancellationToken cancel)
        {
            var c = (MeshInputs)inputs;
            // Progress from the builder is forwarded as given. The later steps report 0.94 and
            // 0.97 themselves.
            var build = SurfaceMeshBuilder.MeshSurfaces(
                c.Breps, c.Points, c.Curves, c.Options, c.tolerance, cancel,
                (fraction, text) => ReportBackgroundProgress(fraction, text));
            // A null mesh or a mesh with no faces ends the run with an exception, so no outputs
            // are built.
            if (build.Mesh is null || build.Mesh.Faces.Count == 0)
            {
                throw new InvalidOperationException(Strings.meshsurface_FaceGeometryInvalid);
            }

            // The stopwatch times only the split and the naked-edge search. The builder's own
            // Milliseconds is added to these for the total.
            var sw = Stopwatch.StartNew();
            ReportBackgroundProgress(0.94, Strings.meshsurface_Status_AssigningMesh);
            List<Mesh> split = SurfaceMeshBuilder.SplitBySource(build, c.Breps.Count);
            long tSplit = sw.ElapsedMilliseconds; sw.Restart();

            ReportBackgroundProgress(0.97, Strings.meshsurface_Status_CheckingEdges);
            // GetNakedEdges may return null. That case is handled when the output is built below.
            Polyline[]? naked = build.Mesh.GetNakedEdges();
            long tNaked = sw.ElapsedMilliseconds;
            // Element count is triangles plus quads. For example, 120 quads and 8 triangles give
            // 128.
            int elementCount = build.TriangleCount + build.QuadCount;
            double elapsedMs = build.Milliseconds + tSplit + tNaked;

            // Five fixed lines come first: faces meshed (or the failed count), mesh counts, seam
            // curves, the settings actually used, and a fixed heading line. Stage timings and
            // totals follow after them.
            var report = new List<string>
            {
                string.Format(Strings.MeshSurfaces_BackgroundResult1,
                    build.FacesMeshed,
                    build.FacesFailed > 0 ? string.Format(Strings.meshsurface_Report_Failed, build.FacesFailed) : Strings.common_Succeeded),
                string.Format(Strings.MeshSurfaces_BackgroundResult2,
                    build.VertexCount, elementCount, build.QuadCount, build.TriangleCount),
                string.Format(Strings.MeshSurfaces_BackgroundResult3, build.SeamCurves),
                string.Format(Strings.MeshSurfaces_BackgroundResult4,
                    c.targetSize, c.Options.Refinement, c.Options.Grading, c.Options.Regularity),
                Strings.MeshSurfaces_BackgroundResult5,
            };
            // The builder's per-stage lines go first, then the two timings measured here, then the
            // total.
            report.AddRange(build.StageTimes);
            report.Add(string.Format(Strings.meshsurface_Report_SplitBySurface, tSplit));
            report.Add(string.Format(Strings.meshsurface_Report_FindOpenEdges, tNaked));
            report.Add(string.Format(Strings.meshsurface_Report_Total, elapsedMs));

            return new MeshOutputs
            {
                Meshes = split,
                nakedEdges = naked?.Select(pl => (Curve)new PolylineCurve(pl)).ToList() ?? new List<Curve>(),
                warnings = build.Warnings.ToList(),
                stageMessages = report,
                message = string.Format(Strings.meshsurface_Status_MeshesWithStages, elementCount, elapsedMs)
            };
        }

        /// <summary>
        /// The builder's warnings become runtime warnings before the outputs are set. Message puts
        /// the element count and total time on the component.
        /// </summary>
        protected override void EmitResult(IGH_DataAccess da, object result)
        {
            var b = (MeshOutputs)result;
            foreach (string warning in b.warnings)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warning);
            }
            da.SetDataList(_oMeshes, b.Meshes);
            da.SetDataList(_oNakedEdges, b.nakedEdges);
            da.SetDataList(_oLog, b.stageMessages);
            Message = b.message;
        }

        /// <summary>
        /// Carries what CaptureInputs gathered to InputFingerprint and Compute, which both cast
        /// their object argument back to this type.
        /// </summary>
        private sealed class MeshInputs
        {
            public List<Brep> Breps;
            public List<Point3d> Points;
            public List<Curve> Curves;
            public MesherOptions Options;
            public double targetSize;
            public double tolerance;
        }

        /// <summary>
        /// Carries Compute's results to EmitResult, which casts its argument back to this type.
        /// </summary>
        private sealed class MeshOutputs
        {
            public List<Mesh> Meshes;
            public List<Curve> nakedEdges;
            public List<string> stageMessages;
            public List<string> warnings;
            public string message;
        }
    }
}
