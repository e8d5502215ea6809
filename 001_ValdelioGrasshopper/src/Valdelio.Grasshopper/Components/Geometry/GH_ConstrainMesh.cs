/*
 * Merges one or more input meshes into a single mesh, has SurfaceMeshBuilder.ConstrainMesh make it
 * conform to feature curves and points, and then splits the result back into one mesh per input
 * group. CaptureInputs reads the parameters and packs a ConstraintInputs snapshot.
 * InputFingerprint reduces that snapshot to a string key. Compute runs the builder with a
 * cancellation token and progress callback and returns a ConstraintOutput, which EmitResult writes
 * to the outputs. Refinement and grading come from wired inputs when present, otherwise from two
 * on-canvas sliders whose values are saved with the document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;
using Rhino;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Components.Geometry
{
    /// <summary>
    /// Every face of the combined mesh is tagged with a group index, so each output mesh can be
    /// traced back to the input group it came from.
    /// </summary>
    public sealed class GH_ConstrainMesh : GH_BackgroundComponent, ISliderComponent
    {
        /// <summary>
        /// Parameter positions are recorded at registration, and all later reads and writes go
        /// through these fields instead of literal indices.
        /// </summary>
        private int _meshInputIndex;
        private int _curveInputIndex;
        private int _pointInputIndex;
        private int _curveRefinementInputIndex;
        private int _gradingInputIndex;
        private int _refineBoundariesInputIndex;
        private int _maxAspectInputIndex;
        private int _toleranceInputIndex;
        private int _meshOutputIndex;
        private int _nakedEdgeOutputIndex;
        private int _infoOutputIndex;
        /// <summary>
        /// Built lazily on the first access to Sliders and reused afterwards.
        /// </summary>
        private ComponentSlider[]? _sliders;
        /// <summary>
        /// The stored values are what the sliders edit and what Write/Read persist. They apply only
        /// while the matching input has no wire.
        /// </summary>
        private double _storedCurveRefinement = 3.0;
        private double _storedGrading = 0.35;
        /// <summary>
        /// Effective values after clamping in CaptureInputs: refinement is at least 1 and grading
        /// lies in [0.05, 2]. The sliders show these while their input is wired.
        /// </summary>
        private double _curveRefinement = 3.0;
        private double _grading = 0.35;

        public GH_ConstrainMesh()
            : base(
                StringTable.StringAt2085(),
                StringTable.StringAt2086(),
                StringTable.StringAt2087(),
                StringTable.dyt())
        {
        }

        public override Guid ComponentGuid => new Guid(StringTable.StringAt2088());
        protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.StringAt2089());
        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override void CreateAttributes()
        {
            m_attributes = new SliderComponentAttributes(this);
        }

        /// <summary>
        /// SourceCount counts wires only, so a slider is overridden exactly when something is
        /// connected to its input.
        /// </summary>
        private bool CurveRefinementInputConnected => Params.Input[_curveRefinementInputIndex].SourceCount > 0;

        private bool GradingInputConnected => Params.Input[_gradingInputIndex].SourceCount > 0;

        /// <summary>
        /// While its input is wired, a slider's getter shows the effective value, but its setter
        /// still writes only the stored value. Dragging it then has no effect on the solve until
        /// the wire is removed. The slider ranges start at 0, but CaptureInputs raises refinement 0
        /// to 1 and grading 0 to 0.05.
        /// </summary>
        public IReadOnlyList<ComponentSlider> Sliders => _sliders ??= new ComponentSlider[]
        {
            new ComponentSlider(
                StringTable.CachedText471(),
                0,
                20,
                1,
                () => CurveRefinementInputConnected ? _curveRefinement : _storedCurveRefinement,
                v => _storedCurveRefinement = v,
                () => CurveRefinementInputConnected),
            new ComponentSlider(
                StringTable.CachedText675(),
                0,
                2,
                2,
                () => GradingInputConnected ? _grading : _storedGrading,
                v => _storedGrading = v,
                () => GradingInputConnected)
        };

        /// <summary>
        /// Only the stored slider values are persisted, because the effective values are recomputed
        /// on every solve.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetDouble(StringTable.StringAt2090(), _storedCurveRefinement);
            writer.SetDouble(StringTable.StringAt2091(), _storedGrading);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // When a key is absent, TryGetDouble leaves the field at its initializer, 3.0 or 0.35.
            reader.TryGetDouble(StringTable.StringAt2090(), ref _storedCurveRefinement);
            reader.TryGetDouble(StringTable.StringAt2091(), ref _storedGrading);
            return base.Read(reader);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The mesh input is generic, so any goo that GeometryConverter.TryGetMesh accepts can
            // be wired, including items that carry an assignment.
            _meshInputIndex = pManager.AddGenericParameter(
                StringTable.StringAt2092(),
                StringTable.TextValue171(),
                StringTable.StringAt2093(),
                GH_ParamAccess.list);

            _curveInputIndex = pManager.AddGenericParameter(
                StringTable.StringAt2094(),
                StringTable.CachedText353(),
                StringTable.StringAt2095(),
                GH_ParamAccess.list);
            pManager[_curveInputIndex].Optional = true;

            _pointInputIndex = pManager.AddGenericParameter(
                StringTable.StringAt2096(),
                StringTable.TextValue291(),
                StringTable.StringAt2097(),
                GH_ParamAccess.list);
            pManager[_pointInputIndex].Optional = true;

            // Refinement and grading have no default value, so with nothing wired CaptureInputs
            // falls back to the slider values.
            _curveRefinementInputIndex = pManager.AddNumberParameter(
                StringTable.StringAt2098(),
                StringTable.CachedText471(),
                StringTable.StringAt2099(),
                GH_ParamAccess.item);
            pManager[_curveRefinementInputIndex].Optional = true;

            _gradingInputIndex = pManager.AddNumberParameter(
                StringTable.StringAt2100(),
                StringTable.CachedText675(),
                StringTable.StringAt2101(),
                GH_ParamAccess.item);
            pManager[_gradingInputIndex].Optional = true;

            _refineBoundariesInputIndex = pManager.AddBooleanParameter(
                StringTable.StringAt2102(),
                StringTable.StringAt2103(),
                StringTable.StringAt2104(),
                GH_ParamAccess.item,
                false);
            // The default of 4.0 matches the fallback in CaptureInputs, and the value is later
            // raised to at least 1.5.
            _maxAspectInputIndex = pManager.AddNumberParameter(
                StringTable.StringAt2105(),
                StringTable.StringAt2106(),
                StringTable.StringAt2107(),
                GH_ParamAccess.item,
                4.0);
            // A tolerance of 0 (the default) or any negative value means the document tolerance is
            // used.
            _toleranceInputIndex = pManager.AddNumberParameter(
                StringTable.dyx(),
                StringTable.CachedText401(),
                StringTable.StringAt2108(),
                GH_ParamAccess.item,
                0.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The mesh output holds one entry per input group, ordered by group index.
            _meshOutputIndex = pManager.AddMeshParameter(
                StringTable.StringAt2092(),
                StringTable.TextValue171(),
                StringTable.StringAt2109(),
                GH_ParamAccess.list);
            _nakedEdgeOutputIndex = pManager.AddCurveParameter(
                StringTable.StringAt2110(),
                StringTable.TextValue237(),
                StringTable.StringAt2111(),
                GH_ParamAccess.list);
            _infoOutputIndex = pManager.AddTextParameter(
                StringTable.LookupString826(),
                StringTable.LookupString827(),
                StringTable.StringAt2112(),
                GH_ParamAccess.list);
        }

        protected override object? CaptureInputs(IGH_DataAccess da)
        {
            // Returns null before any data is read when PreviewGuard reports that it is
            // unavailable.
            if (!PreviewGuard.EnsureAvailable(this))
            {
                return null;
            }

            // These locals repeat the parameter defaults, so they stay usable if GetData leaves
            // them untouched.
            var tolerance = 0.0;
            var maxAspect = 4.0;
            var refineBoundaries = false;
            da.GetData(_toleranceInputIndex, ref tolerance);
            da.GetData(_refineBoundariesInputIndex, ref refineBoundaries);
            da.GetData(_maxAspectInputIndex, ref maxAspect);

            // A non-positive tolerance is replaced by the active document's model tolerance, or by
            // 0.001 when no document is open.
            if (tolerance <= 0)
            {
                tolerance = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 1e-3;
            }

            // A wired value replaces the stored one for this solve only. For example, a wired
            // refinement of 0.4 becomes 1.0, and a grading of 5 becomes 2.0 while -1 becomes 0.05.
            var curveRefinement = _storedCurveRefinement;
            var grading = _storedGrading;
            if (CurveRefinementInputConnected)
            {
                da.GetData(_curveRefinementInputIndex, ref curveRefinement);
            }
            if (GradingInputConnected)
            {
                da.GetData(_gradingInputIndex, ref grading);
            }
            // These writes also change what the sliders display on the canvas.
            _curveRefinement = Math.Max(1.0, curveRefinement);
            _grading = Math.Max(0.05, Math.Min(2.0, grading));

            var meshGoos = new List<IGH_Goo?>();
            var curveGoos = new List<IGH_Goo?>();
            var pointGoos = new List<IGH_Goo?>();
            da.GetDataList(_meshInputIndex, meshGoos);
            da.GetDataList(_curveInputIndex, curveGoos);
            da.GetDataList(_pointInputIndex, pointGoos);

            // Double-precision vertices keep the Point3d coordinates copied from each source mesh
            // at full precision.
            var combined = new Mesh();
            combined.Vertices.UseDoublePrecisionVertices = true;
            // surfaceIndices records, for each combined face in order, the group it belongs to.
            // surfaceCount is the number of groups handed out so far.
            var surfaceIndices = new List<int>();
            var surfaceCount = 0;
            var surfaceAssignmentIndex = -1;

            foreach (var goo in meshGoos)
            {
                if (goo == null)
                {
                    continue;
                }
                if (!GeometryConverter.TryGetMesh(goo, out var mesh, out var assignment))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.StringAt2113());
                    continue;
                }

                int surfaceIndex;
                // All surface-assigned meshes share one group, created on first sight, while every
                // other mesh gets a new group. For inputs [A plain, B surface, C plain, D surface]
                // the groups are A=0, B=1, C=2, D=1, and surfaceCount ends at 3.
                if (assignment is SurfaceAssignment)
                {
                    if (surfaceAssignmentIndex < 0)
                    {
                        surfaceAssignmentIndex = surfaceCount++;
                    }
                    surfaceIndex = surfaceAssignmentIndex;
                }
                else
                {
                    surfaceIndex = surfaceCount++;
                }

                // The offset shifts face indices into the combined vertex list. If the first mesh
                // has 10 vertices, the second mesh's vertex 0 becomes 10. Vertices are appended
                // without welding, so coincident edges of different inputs stay separate in the
                // combined mesh.
                var offset = combined.Vertices.Count;
                for (var vertexIndex = 0; vertexIndex < mesh.Vertices.Count; vertexIndex++)
                {
                    combined.Vertices.Add(mesh.Vertices.Point3dAt(vertexIndex));
                }
                for (var faceIndex = 0; faceIndex < mesh.Faces.Count; faceIndex++)
                {
                    var face = mesh.Faces[faceIndex];
                    if (face.IsQuad)
                    {
                        combined.Faces.AddFace(face.A + offset, face.B + offset, face.C + offset, face.D + offset);
                    }
                    else
                    {
                        combined.Faces.AddFace(face.A + offset, face.B + offset, face.C + offset);
                    }
                    // One entry is added per face, which keeps FaceOwners aligned with combined
                    // face indices.
                    surfaceIndices.Add(surfaceIndex);
                }
            }

            // Null items are skipped silently and unconvertible items trigger a warning. If no
            // faces remain at all, the solve stops here with a warning.
            if (combined.Faces.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.StringAt2114());
                return null;
            }

            // Curves and points that fail conversion are dropped without a warning, unlike meshes.
            var featureCurves = new List<Curve>();
            foreach (var goo in curveGoos)
            {
                if (goo != null && GeometryConverter.TryGetCurve(goo, out var c, out _))
                {
                    featureCurves.Add(c);
                }
            }

            var points = new List<Point3d>();
            foreach (var goo in pointGoos)
            {
                if (goo != null && GeometryConverter.TryGetPoint(goo, out var p, out _))
                {
                    points.Add(p);
                }
            }

            // MaxAspect is clamped here to at least 1.5, while refinement and grading were already
            // clamped above.
            return new ConstraintInputs
            {
                Mesh = combined,
                FaceOwners = surfaceIndices,
                InputCount = surfaceCount,
                Curves = featureCurves,
                Points = points,
                Refinement = _curveRefinement,
                Grading = _grading,
                AbsoluteTolerance = tolerance,
                MaxAspect = Math.Max(1.5, maxAspect),
                RefineBoundaries = refineBoundaries
            };
        }

        /// <summary>
        /// Vertices are sampled rather than all hashed. With 1000 vertices the stride is 15, so
        /// indices 0, 15, …, 990 (67 points) are added. Curves contribute only their count and
        /// bounding boxes, while points are added individually.
        /// </summary>
        protected override string? InputFingerprint(object inputs)
        {
            var input = (ConstraintInputs)inputs;
            var fingerprint = new FingerprintBuilder();
            fingerprint.Add(input.Mesh.Vertices.Count);
            fingerprint.Add(input.Mesh.Faces.Count);
            fingerprint.Add(input.InputCount);
            fingerprint.Add(input.Mesh.GetBoundingBox(false));
            var stride = Math.Max(1, input.Mesh.Vertices.Count / 64);
            for (var i = 0; i < input.Mesh.Vertices.Count; i += stride)
            {
                fingerprint.Add(input.Mesh.Vertices.Point3dAt(i));
            }
            fingerprint.Add(input.Refinement);
            fingerprint.Add(input.Grading);
            fingerprint.Add(input.AbsoluteTolerance);
            fingerprint.Add(input.RefineBoundaries);
            fingerprint.Add(input.MaxAspect);
            fingerprint.Add(input.Curves.Count);
            fingerprint.Add(input.Points.Count);
            foreach (var curve in input.Curves)
            {
                fingerprint.Add(curve.GetBoundingBox(false));
            }
            foreach (var point in input.Points)
            {
                fingerprint.Add(point);
            }
            return fingerprint.ToString();
        }

        protected override object Compute(object inputs, CancellationToken cancel)
        {
            var input = (ConstraintInputs)inputs;
            // The progress callback forwards the builder's reports into the component's background
            // progress.
            var conforming = SurfaceMeshBuilder.ConstrainMesh(
                input.Mesh,
                input.Curves,
                input.Points,
                input.Refinement,
                input.Grading,
                input.AbsoluteTolerance,
                input.RefineBoundaries,
                input.MaxAspect,
                cancel,
                (progress, text) => ReportBackgroundProgress(progress, text));

            // An empty conforming mesh is reported by throwing, not by returning an empty output.
            if (conforming.Mesh == null || conforming.Mesh.Faces.Count == 0)
            {
                throw new InvalidOperationException(StringTable.StringAt2115());
            }

            // This stopwatch times only the split and finalize stages. conforming.Milliseconds
            // holds the builder's own time.
            var buildSurfaceMeshStopwatch = Stopwatch.StartNew();
            ReportBackgroundProgress(0.97, StringTable.StringAt2116());

            // The array is sized by InputCount, so a group that loses all its faces still gets an
            // entry in the output list.
            var faceIndicesBySurface = new List<int>[input.InputCount];
            for (var i = 0; i < faceIndicesBySurface.Length; i++)
            {
                faceIndicesBySurface[i] = new List<int>();
            }

            for (var newFaceIndex = 0; newFaceIndex < conforming.Mesh.Faces.Count; newFaceIndex++)
            {
                // FaceSourceFace maps a new face to the combined input face it came from, and a
                // missing or out-of-range entry falls back to group 0. For example, new face 5
                // with source 12 and FaceOwners[12] = 1 goes to group 1.
                var sourceFaceIndex = newFaceIndex < conforming.FaceSourceFace.Count
                    ? conforming.FaceSourceFace[newFaceIndex]
                    : 0;
                var surfaceIndex = sourceFaceIndex >= 0 && sourceFaceIndex < input.FaceOwners.Count
                    ? input.FaceOwners[sourceFaceIndex]
                    : 0;
                faceIndicesBySurface[surfaceIndex].Add(newFaceIndex);
            }

            // The output order follows the group index, matching the order groups were first
            // assigned in CaptureInputs.
            var meshesOut = faceIndicesBySurface
                .Select(indices => ExtractSurfaceMesh(conforming.Mesh, indices))
                .ToList();

            var buildSurfaceMeshMilliseconds = buildSurfaceMeshStopwatch.ElapsedMilliseconds;
            buildSurfaceMeshStopwatch.Restart();
            ReportBackgroundProgress(0.99, StringTable.StringAt2117());
            // Naked edges are taken from the whole conforming mesh, not from each extracted group
            // mesh.
            var naked = conforming.Mesh.GetNakedEdges();
            var finalizeMilliseconds = buildSurfaceMeshStopwatch.ElapsedMilliseconds;
            // The element count is triangles plus quads. The total time adds the builder's time to
            // the two local stage times.
            var elementCount = conforming.TriangleCount + conforming.QuadCount;
            var totalMilliseconds = conforming.Milliseconds + buildSurfaceMeshMilliseconds + finalizeMilliseconds;
            // The numbers are formatted with the current culture, and the builder's stage timings
            // are appended after the fourth line.
            var infoLines = new List<string>
            {
                $"{conforming.PatchesRemeshed}{StringTable.StringAt2118()}{conforming.PatchesUnchanged}{StringTable.StringAt2119()}",
                $"{conforming.VertexCount}{StringTable.TextValue280()}{elementCount}{StringTable.StringAt2120()}{conforming.QuadCount}{StringTable.StringAt2121()}{conforming.TriangleCount}{StringTable.StringAt2122()}",
                $"{StringTable.StringAt2123()}{input.Refinement.ToString(StringTable.TextValue170(), CultureInfo.CurrentCulture)}{StringTable.StringAt2124()}{input.Grading.ToString(StringTable.TextValue117(), CultureInfo.CurrentCulture)}{StringTable.StringAt2125()}{input.AbsoluteTolerance.ToString(StringTable.StringAt2126(), CultureInfo.CurrentCulture)}",
                StringTable.StringAt2127(),
            };
            infoLines.AddRange(conforming.StageTimes);
            infoLines.Add($"{StringTable.StringAt2128()}{buildSurfaceMeshMilliseconds}{StringTable.StringAt2129()}");
            infoLines.Add($"{StringTable.StringAt2130()}{finalizeMilliseconds}{StringTable.StringAt2129()}");
            infoLines.Add($"{StringTable.StringAt2131()}{totalMilliseconds.ToString(StringTable.TextValue137(), CultureInfo.CurrentCulture)}{StringTable.StringAt2129()}");

            return new ConstraintOutput
            {
                PatchMeshes = meshesOut,
                NakedEdges = naked == null
                    ? new List<Curve>()
                    : naked.Select(c => (Curve)new PolylineCurve(c)).ToList(),
                Warnings = conforming.Warnings.ToList(),
                StageReport = infoLines,
                Summary = $"{elementCount.ToString(StringTable.CachedText422(), CultureInfo.CurrentCulture)}{StringTable.StringAt2132()}{totalMilliseconds.ToString(StringTable.TextValue137(), CultureInfo.CurrentCulture)}{StringTable.StringAt2129()}"
            };
        }

        protected override void EmitResult(IGH_DataAccess da, object result)
        {
            // Builder warnings are raised only here, when results are written, not during Compute.
            var completed = (ConstraintOutput)result;
            foreach (var warning in completed.Warnings)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warning);
            }
            da.SetDataList(_meshOutputIndex, completed.PatchMeshes);
            da.SetDataList(_nakedEdgeOutputIndex, completed.NakedEdges);
            da.SetDataList(_infoOutputIndex, completed.StageReport);
            // Message shows the element count and total time under the component.
            Message = completed.Summary;
        }

        /// <summary>
        /// Copies the given faces into a standalone mesh whose vertices are only those the faces
        /// use, numbered in order of first use. Faces [(7,3,9),(3,9,12)] become vertices [7,3,9,12]
        /// and faces (0,1,2),(1,2,3).
        /// </summary>
        private static Mesh ExtractSurfaceMesh(Mesh source, List<int> sourceFaceIndices)
        {
            var vertexMap = new Dictionary<int, int>();
            var vertices = new List<Point3d>();
            var faces = new List<MeshFace>(sourceFaceIndices.Count);

            // Each shared source vertex is mapped once, so adjacent faces in the submesh stay
            // connected.
            int MapVertex(int sourceVertexIndex)
            {
                if (vertexMap.TryGetValue(sourceVertexIndex, out var mappedIndex))
                {
                    return mappedIndex;
                }

                mappedIndex = vertices.Count;
                vertices.Add(source.Vertices.Point3dAt(sourceVertexIndex));
                vertexMap[sourceVertexIndex] = mappedIndex;
                return mappedIndex;
            }

            foreach (var faceIndex in sourceFaceIndices)
            {
                var face = source.Faces[faceIndex];
                faces.Add(face.IsQuad
                    ? new MeshFace(MapVertex(face.A), MapVertex(face.B), MapVertex(face.C), MapVertex(face.D))
                    : new MeshFace(MapVertex(face.A), MapVertex(face.B), MapVertex(face.C)));
            }

            return SurfaceMeshBuilder.BuildMesh(vertices, faces);
        }

        /// <summary>
        /// Snapshot passed from CaptureInputs to InputFingerprint and Compute. FaceOwners is
        /// indexed by combined face, and InputCount sizes the group array.
        /// </summary>
        private sealed class ConstraintInputs
        {
            public Mesh Mesh = null!;
            public List<int> FaceOwners = null!;
            public int InputCount;
            public List<Curve> Curves = null!;
            public List<Point3d> Points = null!;
            public double Refinement;
            public double Grading;
            public double AbsoluteTolerance;
            public double MaxAspect;
            public bool RefineBoundaries;
        }

        /// <summary>
        /// Result handed from Compute to EmitResult. PatchMeshes is indexed by group, and
        /// StageReport fills the info output.
        /// </summary>
        private sealed class ConstraintOutput
        {
            public List<Mesh> PatchMeshes = null!;
            public List<Curve> NakedEdges = null!;
            public List<string> StageReport = null!;
            public List<string> Warnings = null!;
            public string Summary = null!;
        }
    }
}
