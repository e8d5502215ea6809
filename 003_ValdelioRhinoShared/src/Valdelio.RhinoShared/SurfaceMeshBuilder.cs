/*
 * Turns Breps into one stitched mesh, and separately re-meshes flat regions of an existing mesh so
 * that given curves and points become mesh edges and vertices. In MeshSurfaces the breps are first
 * intersected pairwise. The resulting seam curves, coincident edge spans and forced points are
 * sampled into one shared SpatialPointIndex. Each Brep edge is then sampled once into that index,
 * so both faces of an edge reference the same vertex ids. Every face becomes a FacePatch that is
 * meshed in parallel in 2D by SurfaceMesher; patches are stitched through those shared ids, welded
 * and deduplicated. ConstrainMesh groups coplanar faces into regions, remeshes affected regions in
 * parallel as PlanarPatch objects, and copies the other regions unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Spatial;
using Valdelio.Core.Meshing;
using Localization;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using CV = Valdelio.Core.Geometry.Vector3;

namespace Valdelio.RhinoShared;

/// <summary>
/// Builds a mesh directly from Brep surface geometry. Planar faces are meshed in
/// their own plane, curved faces in a length-scaled parameter space, and vertices
/// are evaluated back on the surface. Faces are meshed in parallel and stitched
/// through shared edge samples.
/// </summary>
public static class SurfaceMeshBuilder
{
    /// <summary>
    /// Totals and diagnostics returned by MeshSurfaces. FaceSourceBrep is appended only when a face
    /// is kept, and welding and duplicate removal compact it together with the face list, so entry
    /// i always describes Mesh.Faces[i].
    /// </summary>
    public sealed class Result
    {
        public Mesh? Mesh;
        public int VertexCount;
        public int TriangleCount;
        public int QuadCount;
        public int FacesMeshed;
        /// <summary>
        /// Counts faces for which no patch could be built, faces whose patch building threw, and
        /// patches whose mesher call produced no output.
        /// </summary>
        public int FacesFailed;
        /// <summary>
        /// Number of intersection curves and coincident edge spans found between breps, counted
        /// before they are split at crossings; caller inclusion curves are not included.
        /// </summary>
        public int SeamCurves;
        public double Milliseconds;
        public readonly List<string> Warnings = new();
        /// <summary>
        /// One formatted entry per pipeline stage, in the order the stages ran; each entry holds
        /// the duration of that stage only.
        /// </summary>
        public readonly List<string> StageTimes = new();
        /// <summary>Input brep index behind every mesh face (parallel to Mesh.Faces), for layer assignment up-stream.</summary>
        public readonly List<int> FaceSourceBrep = new();
    }

    /// <summary>
    /// Output of ConstrainMesh. The mesh mixes remeshed regions with faces copied unchanged from
    /// the input, and each flat region counts either as remeshed or as unchanged.
    /// </summary>
    public sealed class ConstrainResult
    {
        public Mesh? Mesh;
        public int PatchesRemeshed;
        public int PatchesUnchanged;
        public int VertexCount;
        public int TriangleCount;
        public int QuadCount;
        public double Milliseconds;
        /// <summary>Input face index nearest to every output face.</summary>
        public readonly List<int> FaceSourceFace = new();
        public readonly List<string> Warnings = new();
        public readonly List<string> StageTimes = new();
    }

    /// <summary>
    /// Per-face work item. It is built sequentially; then exactly one parallel worker writes
    /// MesherOutput or FailureMessage, and the stitching loop reads them after the parallel loop
    /// has finished.
    /// </summary>
    private sealed class FacePatch
    {
        public PlanarMeshInput MeshInput = null!;
        public int[] SourceVertices = null!;        // input node -> global point index
        /// <summary>
        /// Evaluates a mesher vertex that has no source point (Source &lt; 0) back to 3D, either in
        /// the face plane or on the surface.
        /// </summary>
        public Func<Vec2, Point3d> PointFromUv = null!;
        /// <summary>
        /// Set when the face normal points against the normal of the 2D frame used for meshing;
        /// stitching then reverses every output face of this patch.
        /// </summary>
        public bool FlipOrientation;
        public int SourceBrepIndex;        // index of the source solid (for layer assignment)
        public MeshResult? MesherOutput;
        public string? FailureMessage;
    }

    /// <summary>
    /// One flat region of a ConstrainMesh input. BoundaryLoops stays null when the region cannot or
    /// need not be remeshed, and the region's original faces are then copied. Result and Error are
    /// written by the parallel remesh worker.
    /// </summary>
    private sealed class PlanarPatch
    {
        public List<int> FaceIndices = null!;
        public Plane Plane;
        public double TargetSize;
        /// <summary>
        /// Median region edge length (TargetSize) divided by the refinement factor; curves are
        /// sampled at this spacing.
        /// </summary>
        public double EdgeLength;
        public double Grading;
        public double Tolerance;
        public bool Quads;
        public bool RefineBoundary;
        public List<List<Point3d>>? BoundaryLoops;
        public List<List<Point3d>>? CurveSamples;
        public List<Point3d>? Points;
        public List<Point3d[]>? Result;
        public Func<bool>? ShouldCancel;
        public string? Error;
        public double MaxAspect = 4.0;
    }

    /// <summary>
    /// Meshes every Brep surface. Inclusion points and curves grade the size field
    /// and are embedded as mesh vertices/constraints (points are snapped onto the
    /// nearest surface).
    /// </summary>
    public static Result MeshSurfaces(IReadOnlyList<Brep> breps,
        IReadOnlyList<Point3d>? inclusionPoints, IReadOnlyList<Curve>? inclusionCurves,
        MesherOptions options, double tolerance,
        CancellationToken cancel = default, Action<double, string>? progress = null)
    {
        // Overwrites ShouldCancel on the caller's options object so that SurfaceMesher can poll
        // the token from inside the parallel meshing.
        options.ShouldCancel = () => cancel.IsCancellationRequested;
        var sw = Stopwatch.StartNew();
        var stage = Stopwatch.StartNew();
        var result = new Result();
        // Records the time since the previous Stage call and restarts the stage timer, so each
        // entry is one step's duration rather than a running total.
        void Stage(string name)
        {
            result.StageTimes.Add($"{name}{StringTable.GetString254()}{stage.ElapsedMilliseconds}{StringTable.GetString256()}");
            stage.Restart();
        }
        // Invalid breps are filtered out first, so every brep index used later, including the
        // values stored in FaceSourceBrep, refers to this filtered list and not to the caller's
        // list.
        breps = (breps ?? new List<Brep>()).Where(b => b != null && b.IsValid).ToList();
        inclusionPoints ??= new List<Point3d>();
        inclusionCurves = (inclusionCurves ?? new List<Curve>()).Where(c => c != null).ToList();

        if (breps.Count == 0)
        {
            result.Warnings.Add(StringTable.GetString221());
            result.Mesh = new Mesh();
            return result;
        }

        // --- target length / minimum size -------------------------------------
        double targetSize = options.TargetSize > 0 ? options.TargetSize : 1.0;
        double minSize = options.MinSize;
        // A non-positive tolerance falls back to 0.001.
        double geomTol = tolerance > 0 ? tolerance : 0.001;
        // Cylinders are rebuilt before the face-to-brep map is filled, because that map is keyed
        // by BrepFace objects and a rebuilt brep brings new face objects.
        breps = breps.Select(b => RebuildAsCylinder(b, geomTol)).ToList();
        // intTol is the merge distance of the shared point index, kept at or below 0.35 of the
        // minimum size so merged points never swallow whole elements. Example: geomTol 0.001 and
        // minSize 0.01 give min(0.002, 0.0035) = 0.002; with minSize 0.004 the cap becomes 0.0014
        // and the warning below fires because 0.002 > 0.0014.
        double intTol = Math.Min(2.0 * geomTol, 0.35 * minSize);
        if (2.0 * geomTol > 0.35 * minSize)
            result.Warnings.Add(StringTable.GetString222() + geomTol.ToString(StringTable.GetString223())
                + StringTable.GetString224() + minSize.ToString(StringTable.GetString211())
                + StringTable.GetString225());

        // Lets each patch be tagged with the index of the brep its face came from.
        Dictionary<BrepFace, int> faceSourceBrep = new();
        for (int bi = 0; bi < breps.Count; bi++)
            foreach (BrepFace f in breps[bi].Faces)
                faceSourceBrep[f] = bi;

        progress?.Invoke(0.05, StringTable.GetString226());

        // Inclusion curves are duplicated and always flagged as seams, so they are sampled at
        // minimum size and become sources of the size field.
        var seamCurves = new List<(Curve Curve, bool IsSeam)>(inclusionCurves.Select(c => (c.DuplicateCurve(), true)));
        var extraPoints = new List<Point3d>(inclusionPoints);
        var pairs = new List<(int A, int B)>();
        // only brep pairs whose bounding boxes overlap are intersected
        if (breps.Count > 1)
        {
            // Self-overlap search of the brep bounding boxes, padded by 2*geomTol; keeping only
            // e.Id < e.IdB drops self-hits and reports each unordered pair once.
            var rtree = new RTree();
            for (int i = 0; i < breps.Count; i++) rtree.Insert(breps[i].GetBoundingBox(false), i);

            RTree.SearchOverlaps(rtree, rtree, 2.0 * geomTol, (_, e) =>
            {
                if (e.Id < e.IdB) pairs.Add((e.Id, e.IdB));
            });
        }

        // Each parallel iteration writes only its own slot k, so no locking is needed; a failed
        // intersection leaves the default (null, null) tuple, which the loop below skips.
        var surfaceResults = new (Curve[]? Curves, Point3d[]? Points)[pairs.Count];
        Parallel.For(0, pairs.Count, new ParallelOptions { CancellationToken = cancel }, k =>
        {
            if (!Intersection.BrepBrep(breps[pairs[k].A], breps[pairs[k].B], geomTol,
                    out Curve[] curves, out Point3d[] pts))
                return;
            surfaceResults[k] = (curves, pts);
        });

        // Results are consumed sequentially in pair order, so the order of seamCurves does not
        // depend on thread scheduling.
        for (int k = 0; k < surfaceResults.Length; k++)
        {
            (Curve[]? curves, Point3d[]? pts) = surfaceResults[k];
            if (curves != null)
            {
                foreach (var c in curves)
                {
                    // Intersection curves no longer than geomTol are discarded.
                    if (c == null || c.GetLength() <= geomTol) continue;
                    // An intersection curve whose start, middle and end all lie on edges of both
                    // breps is marked non-seam. Any other crossing is a seam, which is sampled at
                    // minimum size and grades the size field.
                    bool covered = OnAnyEdge(c, breps[pairs[k].A], geomTol)
                        && OnAnyEdge(c, breps[pairs[k].B], geomTol);
                    seamCurves.Add((c, !covered));
                }
            }
            // Isolated intersection points become forced points.
            if (pts != null) extraPoints.AddRange(pts);

            // Edges of the two breps that touch without the surfaces crossing are found
            // separately. Spans already matched by an intersection curve of the same pair are
            // skipped so the same line is not added twice.
            foreach (Curve shared in FindCoincidentEdgeSpans(
                         breps[pairs[k].A], breps[pairs[k].B], targetSize, geomTol))
            {
                if (!OnAnyCurve(shared, curves, geomTol))
                    seamCurves.Add((shared, false));
            }
        }
        // Counted before splitting, so splitting at crossings does not change this number.
        result.SeamCurves = seamCurves.Count - inclusionCurves.Count;
        Stage(StringTable.GetString227());
        // Splitting comes before sampling so every crossing lies at a curve end and becomes a
        // shared vertex; crossings involving a seam are also appended to extraPoints.
        seamCurves = SplitCurvesAtIntersections(seamCurves, geomTol, intTol, extraPoints);
        Stage(StringTable.GetString228());
        progress?.Invoke(0.15, StringTable.GetString229());

        // --- size field + per-face 2D meshing ---------------------------------
        var vertexIndex = new SpatialPointIndex(intTol);
        // sizeCurves holds each sampled curve as ids in vertexIndex, and isSeamCurve stays
        // index-parallel to it; MergeNearbyCurveVertices removes entries from both together.
        // vertexIndex returns one id for points within intTol, which is what lets separate faces
        // and curves share vertices.
        var sizeCurves = new List<int[]>();
        var isSeamCurve = new List<bool>();
        var sizePts = new List<CV>();
        // The first pass handles seam curves only. Their minimum-size samples become size-field
        // sources, so this pass must finish before SizeField3 is constructed below.
        foreach (var entry in seamCurves)
        {
            if (!entry.IsSeam)
                continue;
            List<Point3d> poly = SampleCurveBySize(entry.Curve, _ => minSize);
            // A curve that yields fewer than two samples is skipped.
            if (poly.Count < 2)
                continue;

            sizeCurves.Add(poly.Select(vertexIndex.FindOrAddPoint).ToArray());
            isSeamCurve.Add(true);
            sizePts.AddRange(poly.Select(ToVector3));
        }

        var inclusionIds = new List<int>();
        // Each extra point (caller inclusion points, brep intersection points, seam crossings)
        // gets a shared id and is also a size-field source.
        foreach (Point3d pt in extraPoints)
        {
            inclusionIds.Add(vertexIndex.FindOrAddPoint(pt));
            sizePts.Add(ToVector3(pt));
        }

        // The size field is built only from seam samples and forced points, together with
        // targetSize, minSize and the grading; non-seam curves and brep edges query it but do not
        // feed it.
        var sizeField = new SizeField3(sizePts, targetSize, minSize, options.Grading);

        // The second pass samples non-seam curves by the size field, or at minSize when
        // RefineBoundary is set; these add no size sources.
        foreach (var entry in seamCurves)
        {
            if (entry.IsSeam)
                continue;
            Curve c = entry.Curve;
            List<Point3d> poly;
            if (!options.RefineBoundary)
                poly = SampleCurveBySize(c, p => sizeField.SizeAt(ToVector3(p)));
            else
                poly = SampleCurveBySize(c, _ => minSize);
            if (poly.Count < 2)
                continue;

            sizeCurves.Add(poly.Select(vertexIndex.FindOrAddPoint).ToArray());
            isSeamCurve.Add(false);
        }

        // curve vertices, inclusion points and brep vertices are forced points on the edges
        var globalPts = new List<int>(inclusionIds);
        // Every size-curve vertex joins the forced points, so edges passing through a curve vertex
        // get a sample exactly there.
        foreach (int[] curve in sizeCurves)
            globalPts.AddRange(curve);
        foreach (Brep brep in breps)
            foreach (BrepVertex v in brep.Vertices)
                globalPts.Add(vertexIndex.FindOrAddPoint(v.Location));
        // Duplicates occur when several curves share a vertex or when a point merged into an
        // existing id.
        globalPts = globalPts.Distinct().ToList();

        // The tree stores the position k in globalPts, not the vertex id; SampleEdge maps each hit
        // back through globalPts.
        RTree? globalPtTree = null;
        if (globalPts.Count > 0)
        {
            globalPtTree = new RTree();
            for (var k = 0; k < globalPts.Count; k++)
                globalPtTree.Insert(vertexIndex.GetPoint(globalPts[k]), k);
        }
        progress?.Invoke(0.25, StringTable.GetString230());

        // every brep edge is sampled once, so both faces of an edge share its points
        var edgeSamples = new Dictionary<BrepEdge, int[]>();
        foreach (Brep brep in breps)
        {
            foreach (BrepEdge edge in brep.Edges)
            {
                cancel.ThrowIfCancellationRequested();
                // With RefineBoundary every edge is sampled at the fixed minSize; otherwise the
                // spacing comes from the size field. In both cases forced points within 2*geomTol
                // of the edge are inserted.
                edgeSamples[edge] = options.RefineBoundary
                    ? SampleEdge(edge, null, minSize, vertexIndex, globalPtTree, globalPts, geomTol, minSize)
                    : SampleEdge(edge, sizeField, 0.0, vertexIndex, globalPtTree, globalPts, geomTol, minSize);
            }
        }

        // Merging must follow edge sampling because free curve vertices snap onto edge samples and
        // edge endpoints. Smoothing comes after merging, so vertices that merging left shared by
        // several curves are held fixed.
        MergeNearbyCurveVertices(sizeCurves, isSeamCurve, edgeSamples, inclusionIds, vertexIndex, sizeField, geomTol);
        SmoothCurveVertices(sizeCurves, edgeSamples, inclusionIds, vertexIndex);
        Stage(StringTable.GetString231());

        // Curve boxes are built only now, because merging can drop or rewrite curves and smoothing
        // moves vertex positions.
        RTree? curveTree = null;
        if (sizeCurves.Count > 0)
        {
            curveTree = new RTree();
            for (int i = 0; i < sizeCurves.Count; i++)
            {
                BoundingBox box = BoundingBox.Empty;
                foreach (int id in sizeCurves[i])
                    box.Union(vertexIndex.GetPoint(id));
                curveTree.Insert(box, i);
            }
        }
        // The point tree stores the index into inclusionIds; the face search maps hits back to
        // vertex ids.
        RTree? pointTree = null;
        if (inclusionIds.Count > 0)
        {
            pointTree = new RTree();
            for (int i = 0; i < inclusionIds.Count; i++)
                pointTree.Insert(vertexIndex.GetPoint(inclusionIds[i]), i);
        }
        progress?.Invoke(0.35, StringTable.GetString232());

        var patches = new List<FacePatch>();
        foreach (Brep brep in breps)
        {
            foreach (BrepFace face in brep.Faces)
            {
                cancel.ThrowIfCancellationRequested();
                // Candidates are gathered by box overlap only; BuildFacePatch still tests each
                // point against the face itself. A null patch or an exception counts the face as
                // failed and the loop continues with the next face.
                try
                {
                    BoundingBox box = face.GetBoundingBox(false);
                    box.Inflate(2.0 * geomTol);
                    var nearbyCurves = new List<int>();
                    curveTree?.Search(box, (_, e) => nearbyCurves.Add(e.Id));
                    var nearbyPoints = new List<int>();
                    pointTree?.Search(box, (_, e) => nearbyPoints.Add(inclusionIds[e.Id]));
                    FacePatch? patch = BuildFacePatch(face, box, edgeSamples, sizeCurves, isSeamCurve,
                        nearbyCurves, nearbyPoints, vertexIndex, geomTol);
                    if (patch != null)
                    {
                        // A face missing from the map falls back to source 0.
                        patch.SourceBrepIndex = faceSourceBrep.TryGetValue(face, out int source) ? source : 0;
                        patches.Add(patch);
                    }
                    else
                    {
                        result.FacesFailed++;
                    }
                }
                catch (Exception ex)
                {
                    result.FacesFailed++;
                    result.Warnings.Add(StringTable.GetString233() + ex.Message);
                }
            }
        }
        Stage(StringTable.GetString234());

        // The completed counter is shared by all workers and incremented with Interlocked.
        // Progress may therefore be reported from several threads, in any order, over the range
        // 0.4 to 0.9.
        int completed = 0;
        Parallel.ForEach(patches, new ParallelOptions { CancellationToken = cancel }, patch =>
        {
            try
            {
                patch.MesherOutput = SurfaceMesher.Mesh(patch.MeshInput, options);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so Parallel.ForEach stops. Any other exception is
                // stored on the patch and reported during stitching instead of aborting the other
                // faces.
                throw;
            }
            catch (Exception ex)
            {
                patch.FailureMessage = ex.Message;
            }
            int done = Interlocked.Increment(ref completed);
            progress?.Invoke(0.4 + 0.5 * done / Math.Max(1, patches.Count),
                $"{StringTable.GetString257()}{done}{StringTable.GetString14()}{patches.Count}");
        });
        // Catches a cancellation that arrives after the last worker finished, before stitching
        // starts.
        cancel.ThrowIfCancellationRequested();
        Stage(StringTable.GetString235());
        progress?.Invoke(0.92, StringTable.GetString236());

        // --- stitch the face meshes through the shared global points ----------
        var meshVertices = new List<Point3d>();
        // meshVertexIndex maps a global vertex id to its output index. Every patch that uses the
        // same global point therefore reuses one output vertex, and this is the only place where
        // the face meshes are joined.
        var faces = new List<MeshFace>();
        var meshVertexIndex = new Dictionary<int, int>();
        foreach (FacePatch patch in patches)
        {
            if (patch.MesherOutput == null)
            {
                result.FacesFailed++;
                if (patch.FailureMessage != null)
                    result.Warnings.Add(StringTable.GetString237() + patch.FailureMessage);
                continue;
            }

            MeshResult output = patch.MesherOutput;
            // Per-patch cache from mesher vertex index to output index; -1 means not yet resolved.
            var localMap = new int[output.Vertices.Count];
            for (int i = 0; i < localMap.Length; i++)
                localMap[i] = -1;

            // Mesher vertices that came from an input point (Source >= 0) map through
            // SourceVertices to a global id and are shared across patches. Vertices created by the
            // mesher (Source < 0) are evaluated on this face via PointFromUv and get a new output
            // vertex that no other patch uses.
            int ResolveVertex(int local)
            {
                if (localMap[local] >= 0)
                    return localMap[local];
                int source = output.Source[local];
                if (source >= 0)
                {
                    int global = patch.SourceVertices[source];
                    if (!meshVertexIndex.TryGetValue(global, out int index))
                    {
                        index = meshVertices.Count;
                        meshVertices.Add(vertexIndex.GetPoint(global));
                        meshVertexIndex[global] = index;
                    }
                    return localMap[local] = index;
                }
                int added = meshVertices.Count;
                meshVertices.Add(patch.PointFromUv(output.Vertices[local]));
                return localMap[local] = added;
            }

            foreach (int[] face in output.Faces)
            {
                // Array.Reverse flips the face array inside the mesher output in place.
                if (patch.FlipOrientation)
                    Array.Reverse(face);
                int n = face.Length;
                var mapped = new int[n];
                for (int i = 0; i < n; i++)
                    mapped[i] = ResolveVertex(face[i]);
                // Drops consecutive repeats, including the wrap from last to first, which appear
                // when two local vertices resolve to one global point. Example: mapped (4,4,7,9)
                // gives the ring 4,7,9, a triangle; (4,4,7,7) gives 4,7 and the face is dropped.
                var ring = new List<int>(4);
                for (int i = 0; i < n; i++)
                    if (mapped[i] != mapped[(i + 1) % n])
                        ring.Add(mapped[i]);
                if (ring.Count < 3)
                    continue;
                faces.Add(ring.Count == 4
                    ? new MeshFace(ring[0], ring[1], ring[2], ring[3])
                    : new MeshFace(ring[0], ring[1], ring[2]));
                // Appended only for kept faces, so FaceSourceBrep stays parallel to faces.
                result.FaceSourceBrep.Add(patch.SourceBrepIndex);
            }
            result.FacesMeshed++;
            // These totals are the mesher's own counts, taken before faces are dropped here or by
            // welding and duplicate removal.
            result.TriangleCount += output.TriangleCount;
            result.QuadCount += output.QuadCount;
        }

        // Example radius: geomTol 0.001 and minSize 0.01 give max(0.002, 0.005) = 0.005. Welding
        // and duplicate removal must run before BuildMesh, and both compact FaceSourceBrep
        // together with faces.
        WeldCloseVertices(meshVertices, faces, result.FaceSourceBrep, Math.Max(2.0 * geomTol, 0.5 * minSize));
        RemoveDuplicateFaces(faces, result.FaceSourceBrep);
        result.Mesh = BuildMesh(meshVertices, faces);
        // Welding remaps face indices but does not shorten meshVertices, so this is the length of
        // the list passed to BuildMesh.
        result.VertexCount = meshVertices.Count;
        Stage(StringTable.GetString238());

        sw.Stop();
        result.Milliseconds = sw.Elapsed.TotalMilliseconds;

        return result;
    }

    /// <summary>
    /// Merges vertices closer than <paramref name="radius"/> and drops faces that collapse.
    /// </summary>
    private static void WeldCloseVertices(List<Point3d> vertices, List<MeshFace> faces, List<int>? faceSources, double radius)
    {
        // A non-positive radius or an empty vertex list leaves vertices and faces untouched.
        if (radius <= 0 || vertices.Count == 0)
            return;

        // The cell size equals the radius, so any vertex within radius of p lies in p's cell or
        // one of its 26 neighbours, and only those 27 cells are searched.
        double inverseCellSize = 1.0 / radius;
        (long, long, long) CellOf(Point3d p) =>
            ((long)Math.Floor(p.X * inverseCellSize), (long)Math.Floor(p.Y * inverseCellSize), (long)Math.Floor(p.Z * inverseCellSize));

        var grid = new Dictionary<(long, long, long), List<int>>();
        var target = new int[vertices.Count];
        double radiusSq = radius * radius;
        // Greedy in index order: each vertex maps to the first earlier representative found within
        // radius, which is not necessarily the nearest. Only representatives enter the grid, so
        // every target maps to itself and no chains form.
        for (int i = 0; i < vertices.Count; i++)
        {
            Point3d p = vertices[i];
            var (cx, cy, cz) = CellOf(p);
            int match = i;
            // The match == i tests end all three cell loops once a match is found; the break below
            // only leaves the current bucket.
            for (int dx = -1; dx <= 1 && match == i; dx++)
                for (int dy = -1; dy <= 1 && match == i; dy++)
                    for (int dz = -1; dz <= 1 && match == i; dz++)
                    {
                        if (!grid.TryGetValue((cx + dx, cy + dy, cz + dz), out var bucket))
                            continue;
                        foreach (int j in bucket)
                        {
                            if (vertices[j].DistanceToSquared(p) <= radiusSq)
                            {
                                match = j;
                                break;
                            }
                        }
                    }
            target[i] = match;
            if (match == i)
            {
                if (!grid.TryGetValue((cx, cy, cz), out var own))
                    grid[(cx, cy, cz)] = own = new List<int>();
                own.Add(i);
            }
        }

        // When nothing merged, the faces are left exactly as they were.
        bool changed = false;
        for (int i = 0; i < target.Length; i++)
        {
            if (target[i] != i)
            {
                changed = true;
                break;
            }
        }
        if (!changed)
            return;

        // Faces are compacted in place, with kept as the write index; faceSources entries move in
        // the same step, so entry kept still describes face kept.
        int kept = 0;
        for (int i = 0; i < faces.Count; i++)
        {
            MeshFace face = faces[i];
            int a = target[face.A];
            int b = target[face.B];
            int c = target[face.C];
            int d = target[face.D];
            MeshFace welded;
            // Welded quads may shrink to triangles; a triangle with any repeated corner is
            // dropped.
            if (face.IsQuad)
            {
                int[]? ring = CollapseQuad(a, b, c, d);
                if (ring == null)
                    continue;
                welded = ring.Length == 4 ? new MeshFace(ring[0], ring[1], ring[2], ring[3]) : new MeshFace(ring[0], ring[1], ring[2]);
            }
            else
            {
                if (a == b || b == c || a == c)
                    continue;
                welded = new MeshFace(a, b, c);
            }
            faces[kept] = welded;
            if (faceSources != null && i < faceSources.Count)
                faceSources[kept] = faceSources[i];
            kept++;
        }
        faces.RemoveRange(kept, faces.Count - kept);
        if (faceSources != null && kept < faceSources.Count)
            faceSources.RemoveRange(kept, faceSources.Count - kept);
    }

    /// <summary>
    /// Removes repeated faces whose edges are all shared with other faces.
    /// </summary>
    private static void RemoveDuplicateFaces(List<MeshFace> faces, List<int>? faceSources)
    {
        // Counts how many faces use each undirected edge, keyed by the ordered vertex pair;
        // degenerate edges are not counted.
        var edgeUseCounts = new Dictionary<(int, int), int>();

        void AddEdge(int a, int b, int delta)
        {
            if (a == b)
                return;
            var key = a < b ? (a, b) : (b, a);
            edgeUseCounts.TryGetValue(key, out int count);
            edgeUseCounts[key] = count + delta;
        }

        void AddFace(MeshFace face, int delta)
        {
            if (face.IsQuad)
            {
                AddEdge(face.A, face.B, delta);
                AddEdge(face.B, face.C, delta);
                AddEdge(face.C, face.D, delta);
                AddEdge(face.D, face.A, delta);
                return;
            }
            AddEdge(face.A, face.B, delta);
            AddEdge(face.B, face.C, delta);
            AddEdge(face.C, face.A, delta);
        }

        // Looks up the normalized key of an edge that has already been counted.
        int EdgeCount(int a, int b) => a >= b ? edgeUseCounts[(b, a)] : edgeUseCounts[(a, b)];

        bool IsCoveredFace(MeshFace face)
        {
            if (face.IsQuad)
                return EdgeCount(face.A, face.B) >= 2 && EdgeCount(face.B, face.C) >= 2
                    && EdgeCount(face.C, face.D) >= 2 && EdgeCount(face.D, face.A) >= 2;
            return EdgeCount(face.A, face.B) >= 2 && EdgeCount(face.B, face.C) >= 2 && EdgeCount(face.C, face.A) >= 2;
        }

        foreach (MeshFace face in faces)
            AddFace(face, 1);

        // A face is keyed by its sorted corner set, with -1 as the fourth entry of a triangle, so
        // a triangle never matches a quad. The first face with a given set is always kept. A later
        // repeat is dropped only if, with its own edges removed from the counts, each of its edges
        // is still used at least twice; otherwise it is kept and its counts are restored.
        var seen = new HashSet<(int, int, int, int)>();
        int kept = 0;
        for (int i = 0; i < faces.Count; i++)
        {
            MeshFace face = faces[i];
            int a = face.A;
            int b = face.B;
            int c = face.C;
            int d = face.IsQuad ? face.D : -1;
            SortFour(ref a, ref b, ref c, ref d);
            if (!seen.Add((a, b, c, d)))
            {
                AddFace(face, -1);
                if (IsCoveredFace(face))
                    continue;
                AddFace(face, 1);
            }
            faces[kept] = face;
            if (faceSources != null && i < faceSources.Count)
                faceSources[kept] = faceSources[i];
            kept++;
        }
        faces.RemoveRange(kept, faces.Count - kept);
        if (faceSources != null && kept < faceSources.Count)
            faceSources.RemoveRange(kept, faceSources.Count - kept);
    }

    /// <summary>
    /// Five compare-swaps sort four values ascending. Example: (3,1,2,-1) becomes (1,3,-1,2), then
    /// (-1,3,1,2), then (-1,2,1,3), and finally (-1,1,2,3).
    /// </summary>
    private static void SortFour(ref int a, ref int b, ref int c, ref int d)
    {
        OrderPair(ref a, ref b);
        OrderPair(ref c, ref d);
        OrderPair(ref a, ref c);
        OrderPair(ref b, ref d);
        OrderPair(ref b, ref c);
    }

    /// <summary>
    /// Removes consecutive repeated corners and a trailing corner equal to the first, and returns
    /// null when fewer than three remain. Example: (5,5,7,9) gives [5,7,9]; (5,7,7,5) gives
    /// [5,7,5], then [5,7], then null.
    /// </summary>
    private static int[]? CollapseQuad(int a, int b, int c, int d)
    {
        var vertices = new List<int>(4);
        void AppendDistinct(int v)
        {
            if (vertices.Count == 0 || vertices[vertices.Count - 1] != v)
                vertices.Add(v);
        }
        AppendDistinct(a);
        AppendDistinct(b);
        AppendDistinct(c);
        AppendDistinct(d);
        while (vertices.Count > 1 && vertices[vertices.Count - 1] == vertices[0])
            vertices.RemoveAt(vertices.Count - 1);
        if (vertices.Count < 3)
            return null;
        return vertices.ToArray();
    }

    /// <summary>
    /// Splits a mesh built by <see cref="MeshSurfaces"/> into one mesh per source brep.
    /// </summary>
    public static List<Mesh> SplitBySource(Result result, int sourceCount)
    {
        // One vertex list, face list and index map per source; a vertex used by faces of several
        // sources is copied into each of their meshes.
        var vertices = new List<Point3d>[sourceCount];
        var faces = new List<MeshFace>[sourceCount];
        var maps = new Dictionary<int, int>[sourceCount];
        for (int s = 0; s < sourceCount; s++)
        {
            vertices[s] = new List<Point3d>();
            faces[s] = new List<MeshFace>();
            maps[s] = new Dictionary<int, int>();
        }

        Mesh mesh = result.Mesh!;
        // Taking the minimum guards against the face list and the source list having different
        // lengths; faces whose source index is outside 0..sourceCount-1 are left out.
        int count = Math.Min(mesh.Faces.Count, result.FaceSourceBrep.Count);
        for (int i = 0; i < count; i++)
        {
            int source = result.FaceSourceBrep[i];
            if (source < 0 || source >= sourceCount)
                continue;
            List<Point3d> points = vertices[source];
            Dictionary<int, int> map = maps[source];

            // Assigns compact per-source vertex indices in first-use order.
            int Map(int index)
            {
                if (map.TryGetValue(index, out int mapped))
                    return mapped;
                mapped = points.Count;
                points.Add(mesh.Vertices.Point3dAt(index));
                map[index] = mapped;
                return mapped;
            }

            MeshFace face = mesh.Faces[i];
            faces[source].Add(face.IsQuad
                ? new MeshFace(Map(face.A), Map(face.B), Map(face.C), Map(face.D))
                : new MeshFace(Map(face.A), Map(face.B), Map(face.C)));
        }

        var meshes = new List<Mesh>(sourceCount);
        for (int s = 0; s < sourceCount; s++)
            meshes.Add(BuildMesh(vertices[s], faces[s]));
        return meshes;
    }

    /// <summary>
    /// Snaps free curve vertices onto nearby edge, endpoint or inclusion vertices so
    /// that nearly coincident constraints do not force tiny elements.
    /// </summary>
    private static void MergeNearbyCurveVertices(List<int[]> curves, List<bool> isSeamCurve,
        Dictionary<BrepEdge, int[]> edgeSamples, List<int> inclusionIds, SpatialPointIndex vertexIndex,
        SizeField3 sizeField, double tolerance)
    {
        if (curves.Count == 0)
            return;

        // Rank 1 is a vertex that lies only on size curves, rank 2 an edge sample, and rank 3 an
        // edge endpoint or inclusion point; Raise keeps the highest rank seen for an id.
        var rank = new Dictionary<int, int>();
        void Raise(int id, int level)
        {
            if (!rank.TryGetValue(id, out int old) || level > old)
                rank[id] = level;
        }

        foreach (int[] curve in curves)
            foreach (int id in curve)
                Raise(id, 1);
        foreach (int[] samples in edgeSamples.Values)
        {
            if (samples.Length == 0)
                continue;
            foreach (int id in samples)
                Raise(id, 2);
            Raise(samples[0], 3);
            Raise(samples[samples.Length - 1], 3);
        }
        foreach (int id in inclusionIds)
            Raise(id, 3);

        // The grid cell is 0.3 of the largest size in the field, with a small floor so the
        // division is defined.
        double cellSize = Math.Max(0.3 * sizeField.HMax, 1e-9);
        (int, int, int) CellOf(Point3d p) =>
            ((int)Math.Floor(p.X / cellSize), (int)Math.Floor(p.Y / cellSize), (int)Math.Floor(p.Z / cellSize));

        var grid = new Dictionary<(int, int, int), List<int>>();
        foreach (int id in rank.Keys)
        {
            var cell = CellOf(vertexIndex.GetPoint(id));
            if (!grid.TryGetValue(cell, out var bucket))
                grid[cell] = bucket = new List<int>();
            bucket.Add(id);
        }

        var parents = new Dictionary<int, int>();
        // Only rank-1 vertices move. Each looks within reach = max(0.3 * local size, 2 *
        // tolerance) for the nearest other vertex, and a tie in distance goes to the higher rank.
        // Example: local size 1 and tolerance 0.001 give reach 0.3, searched over span = ceil(0.3
        // / cellSize) cells each way.
        foreach (var entry in rank)
        {
            if (entry.Value != 1)
                continue;
            int id = entry.Key;
            Point3d p = vertexIndex.GetPoint(id);
            double reach = Math.Max(0.3 * sizeField.SizeAt(ToVector3(p)), 2.0 * tolerance);
            double best = reach;
            int target = -1;
            int targetRank = 0;
            var (cx, cy, cz) = CellOf(p);
            int span = (int)Math.Ceiling(reach / cellSize);
            for (int x = cx - span; x <= cx + span; x++)
                for (int y = cy - span; y <= cy + span; y++)
                    for (int z = cz - span; z <= cz + span; z++)
                    {
                        if (!grid.TryGetValue((x, y, z), out var bucket))
                            continue;
                        foreach (int other in bucket)
                        {
                            if (other == id)
                                continue;
                            int otherRank = rank[other];
                            // A rank-1 vertex may attach only to a higher-ranked vertex or to a
                            // rank-1 vertex with a smaller id, and higher-ranked vertices never
                            // get a parent. Parent links therefore always lead to smaller ids or
                            // out of rank 1, so they cannot form a cycle.
                            if (otherRank == 1 && other > id)
                                continue;
                            double d = vertexIndex.GetPoint(other).DistanceTo(p);
                            if (d < best || d <= best && otherRank > targetRank)
                            {
                                best = d;
                                target = other;
                                targetRank = otherRank;
                            }
                        }
                    }
            if (target >= 0)
                parents[id] = target;
        }
        if (parents.Count == 0)
            return;

        // Follows parent links to the final target, taking at most eight links.
        int Resolve(int id)
        {
            int hops = 0;
            while (parents.TryGetValue(id, out int next))
            {
                if (hops++ >= 8)
                    break;
                id = next;
            }
            return id;
        }

        // The loop runs backwards so RemoveAt does not shift curves not yet visited. Snapping can
        // make neighbouring ids equal, so repeats are collapsed; a curve left with fewer than two
        // ids is removed from sizeCurves and isSeamCurve together.
        for (int k = curves.Count - 1; k >= 0; k--)
        {
            var merged = new List<int>(curves[k].Length);
            foreach (int id in curves[k])
            {
                int resolved = Resolve(id);
                if (merged.Count == 0 || merged[merged.Count - 1] != resolved)
                    merged.Add(resolved);
            }
            if (merged.Count >= 2)
            {
                curves[k] = merged.ToArray();
            }
            else
            {
                curves.RemoveAt(k);
                isSeamCurve.RemoveAt(k);
            }
        }
    }

    /// <summary>
    /// Moves free interior curve vertices halfway toward the midpoint of their
    /// neighbours where the adjacent segments differ strongly in length.
    /// </summary>
    private static void SmoothCurveVertices(List<int[]> curves, Dictionary<BrepEdge, int[]> edgeSamples,
        List<int> inclusionIds, SpatialPointIndex vertexIndex)
    {
        // Fixed vertices are inclusion points, the two ends of every edge sample array, and any id
        // that occurs more than once across all curves, such as junctions and the closing vertex
        // of a closed curve.
        var fixedIds = new HashSet<int>(inclusionIds);
        foreach (int[] samples in edgeSamples.Values)
        {
            if (samples.Length == 0)
                continue;
            fixedIds.Add(samples[0]);
            fixedIds.Add(samples[samples.Length - 1]);
        }
        var seen = new HashSet<int>();
        foreach (int[] curve in curves)
            foreach (int id in curve)
                if (!seen.Add(id))
                    fixedIds.Add(id);

        // Three passes, each reading positions already moved earlier in the same pass. A vertex
        // moves only when its longer neighbouring segment is at least 1.35 times the shorter.
        // Example: prev at 0, vertex at 1 and next at 3 on a line give a ratio of 2 and a midpoint
        // of 1.5, so the vertex moves to 1.25.
        for (int pass = 0; pass < 3; pass++)
        {
            foreach (int[] curve in curves)
            {
                for (int i = 1; i + 1 < curve.Length; i++)
                {
                    int id = curve[i];
                    if (fixedIds.Contains(id))
                        continue;
                    Point3d prev = vertexIndex.GetPoint(curve[i - 1]);
                    Point3d cur = vertexIndex.GetPoint(id);
                    Point3d next = vertexIndex.GetPoint(curve[i + 1]);
                    double dPrev = cur.DistanceTo(prev);
                    double dNext = cur.DistanceTo(next);
                    if (dPrev <= 1e-12 || dNext <= 1e-12 || Math.Max(dPrev, dNext) / Math.Min(dPrev, dNext) < 1.35)
                        continue;
                    var mid = new Point3d(0.5 * (prev.X + next.X), 0.5 * (prev.Y + next.Y), 0.5 * (prev.Z + next.Z));
                    // SetPoint changes the stored position of the id, so every list that holds
                    // this id sees the move.
                    vertexIndex.SetPoint(id, new Point3d(cur.X + 0.5 * (mid.X - cur.X), cur.Y + 0.5 * (mid.Y - cur.Y), cur.Z + 0.5 * (mid.Z - cur.Z)));
                }
            }
        }
    }

    /// <summary>
    /// Splits the curves at their mutual crossings; crossings involving a seam curve
    /// are also recorded as forced points.
    /// </summary>
    private static List<(Curve Curve, bool IsSeam)> SplitCurvesAtIntersections(List<(Curve Curve, bool IsSeam)> curves,
        double tolerance, double minSpacing, List<Point3d> points)
    {
        int count = curves.Count;
        if (count < 2)
            return curves;

        var tree = new RTree();
        for (int i = 0; i < count; i++)
            tree.Insert(curves[i].Curve.GetBoundingBox(false), i);
        var overlaps = new List<(int, int)>();
        // The same self-overlap pattern as for breps: curve boxes padded by 2*tolerance, each
        // unordered pair reported once.
        RTree.SearchOverlaps(tree, tree, 2.0 * tolerance, (_, e) =>
        {
            if (e.Id < e.IdB) overlaps.Add((e.Id, e.IdB));
        });
        if (overlaps.Count == 0)
            return curves;

        // Split parameters per curve, created only when a curve gets its first split.
        var splits = new List<double>?[count];
        foreach (var (i, j) in overlaps)
        {
            CurveIntersections events = Intersection.CurveCurve(curves[i].Curve, curves[j].Curve, tolerance, tolerance);
            if (events == null)
                continue;
            foreach (IntersectionEvent ev in events)
            {
                // Overlap events are skipped; only point crossings cut curves.
                if (ev.IsOverlap)
                    continue;
                if (curves[i].IsSeam || curves[j].IsSeam)
                    points.Add(ev.PointA);
                // Both curves are cut at the crossing so that the crossing becomes an endpoint of
                // a piece on each side.
                AddSplit(curves[i].Curve, ev.ParameterA, minSpacing, ref splits[i]);
                AddSplit(curves[j].Curve, ev.ParameterB, minSpacing, ref splits[j]);
            }
        }

        var output = new List<(Curve Curve, bool IsSeam)>(count);
        for (int k = 0; k < count; k++)
        {
            List<double>? parameters = splits[k];
            if (parameters == null || parameters.Count == 0)
            {
                output.Add(curves[k]);
                continue;
            }
            // Parameters are sorted and deduplicated within 1e-9 before splitting. A failed split
            // keeps the whole curve, pieces no longer than tolerance are dropped, and every piece
            // keeps the seam flag of its parent.
            parameters.Sort();
            var distinct = new List<double>();
            foreach (double t in parameters)
                if (distinct.Count == 0 || t - distinct[distinct.Count - 1] > 1e-9)
                    distinct.Add(t);
            Curve[] pieces = curves[k].Curve.Split(distinct);
            if (pieces == null || pieces.Length == 0)
            {
                output.Add(curves[k]);
                continue;
            }
            foreach (Curve piece in pieces)
                if (piece != null && piece.GetLength() > tolerance)
                    output.Add((piece, curves[k].IsSeam));
        }
        return output;
    }

    /// <summary>
    /// Ignores a crossing within minSpacing of either curve end, so no sliver piece is cut off next
    /// to an end. Example: with minSpacing 0.002, a crossing 0.001 from the start adds no split.
    /// </summary>
    private static void AddSplit(Curve curve, double t, double minSpacing, ref List<double>? splits)
    {
        Point3d p = curve.PointAt(t);
        if (p.DistanceTo(curve.PointAtStart) <= minSpacing || p.DistanceTo(curve.PointAtEnd) <= minSpacing)
            return;
        (splits ??= new List<double>()).Add(t);
    }

    /// <summary>
    /// Returns the spans of brep edges of <paramref name="a"/> and <paramref name="b"/>
    /// that lie on top of each other.
    /// </summary>
    private static List<Curve> FindCoincidentEdgeSpans(Brep a, Brep b, double targetSize, double tolerance)
    {
        var spans = new List<Curve>();
        foreach (BrepEdge edgeA in a.Edges)
        {
            BoundingBox boxA = edgeA.GetBoundingBox(false);
            boxA.Inflate(2.0 * tolerance);
            foreach (BrepEdge edgeB in b.Edges)
            {
                BoundingBox boxB = edgeB.GetBoundingBox(false);
                if (!BoxesOverlap(boxA, boxB))
                    continue;
                // The shorter edge is sampled and tested against the longer one, so a matching
                // span is measured along the edge that lies fully on the other.
                bool aShorter = edgeA.GetLength() <= edgeB.GetLength();
                Curve? shorter = (aShorter ? edgeA : edgeB).DuplicateCurve();
                Curve? longer = (aShorter ? edgeB : edgeA).DuplicateCurve();
                if (shorter == null || longer == null)
                    continue;
                double length = shorter.GetLength();
                if (length <= tolerance)
                    continue;
                // The sample count is clamped to 8..128, with a spacing of max(targetSize/2,
                // 4*tolerance). Example: length 10, targetSize 1 and tolerance 0.001 give
                // ceil(10/0.5) = 20 segments, so DivideByCount returns 21 parameters.
                int count = Math.Max(8, Math.Min(128, (int)Math.Ceiling(length / Math.Max(targetSize / 2.0, 4.0 * tolerance))));
                double[] ts = shorter.DivideByCount(count, true);
                if (ts == null || ts.Length < 2)
                    continue;
                int runStart = -1;
                // A run is a sequence of consecutive samples within 2*tolerance of the longer
                // edge. The loop goes one step past the last sample so a run still open at the end
                // is flushed; a run of a single sample is ignored.
                for (int i = 0; i <= ts.Length; i++)
                {
                    bool near = false;
                    if (i < ts.Length)
                    {
                        Point3d p = shorter.PointAt(ts[i]);
                        near = longer.ClosestPoint(p, out double t) && longer.PointAt(t).DistanceTo(p) <= 2.0 * tolerance;
                    }
                    if (near)
                    {
                        if (runStart < 0)
                            runStart = i;
                    }
                    else if (runStart >= 0)
                    {
                        int runEnd = i - 1;
                        if (runEnd > runStart)
                        {
                            // The run is extended halfway into the neighbouring gaps, except at
                            // the ends of the edge. Example: with ts[i] = 0.5*i, a run over
                            // samples 3..6 is trimmed from 1.25 to 3.25.
                            double t0 = runStart > 0 ? 0.5 * (ts[runStart - 1] + ts[runStart]) : ts[runStart];
                            double t1 = runEnd < ts.Length - 1 ? 0.5 * (ts[runEnd] + ts[runEnd + 1]) : ts[runEnd];
                            Curve? piece = shorter.Trim(t0, t1);
                            if (piece != null && piece.GetLength() > tolerance)
                                spans.Add(piece);
                        }
                        runStart = -1;
                    }
                }
            }
        }
        return spans;
    }

    /// <summary>
    /// True only when the start, domain midpoint and end of the curve each lie within 2*tolerance
    /// of some curve in others; a null or empty array gives false.
    /// </summary>
    private static bool OnAnyCurve(Curve curve, Curve[]? others, double tolerance)
    {
        if (others == null || others.Length == 0)
            return false;
        foreach (Point3d p in new[] { curve.PointAtStart, curve.PointAt(curve.Domain.ParameterAt(0.5)), curve.PointAtEnd })
        {
            bool found = false;
            foreach (Curve other in others)
            {
                if (other != null && other.ClosestPoint(p, out double t) && other.PointAt(t).DistanceTo(p) <= 2.0 * tolerance)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Same three-point test against the edges of a brep; an inflated edge box rejects a point
    /// before the more expensive closest-point query runs.
    /// </summary>
    private static bool OnAnyEdge(Curve curve, Brep brep, double tolerance)
    {
        foreach (Point3d p in new[] { curve.PointAtStart, curve.PointAt(curve.Domain.ParameterAt(0.5)), curve.PointAtEnd })
        {
            bool found = false;
            foreach (BrepEdge edge in brep.Edges)
            {
                BoundingBox box = edge.GetBoundingBox(false);
                box.Inflate(2.0 * tolerance);
                if (box.Contains(p) && edge.ClosestPoint(p, out double t) && edge.PointAt(t).DistanceTo(p) <= 2.0 * tolerance)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Replaces a single-face NURBS brep that is a cylinder by an exact cylinder brep.
    /// </summary>
    private static Brep RebuildAsCylinder(Brep brep, double tolerance)
    {
        // Only a brep made of one untrimmed NURBS face that fits a cylinder within max(tolerance,
        // 1e-5) is rebuilt; in every other case the input brep is returned unchanged.
        if (brep == null || brep.Faces.Count != 1)
            return brep!;
        BrepFace face = brep.Faces[0];
        if (!face.IsSurface)
            return brep;
        Surface surface = face.UnderlyingSurface();
        if (surface is not NurbsSurface)
            return brep;
        if (!surface.TryGetCylinder(out Cylinder cylinder, Math.Max(tolerance, 1e-5)))
            return brep;
        Vector3d axis = cylinder.Axis;
        if (!axis.Unitize())
            return brep;
        Point3d origin = cylinder.BasePlane.Origin;
        Interval domainV = surface.Domain(1);
        double midU = surface.Domain(0).Mid;
        // The two ends of the V domain at mid U are projected onto the unitized axis; these
        // heights become the height range of the rebuilt cylinder.
        double h0 = (surface.PointAt(midU, domainV.Min) - origin) * axis;
        double h1 = (surface.PointAt(midU, domainV.Max) - origin) * axis;
        // The original brep is kept when the two heights are within 10*tolerance, or when the
        // surface is not closed in the first direction.
        if (Math.Abs(h1 - h0) <= 10.0 * tolerance)
            return brep;
        if (!surface.IsClosed(0))
            return brep;
        cylinder.Height1 = Math.Min(h0, h1);
        cylinder.Height2 = Math.Max(h0, h1);
        Brep rebuilt = cylinder.ToBrep(false, false);
        // A rebuild that fails, is invalid or does not have a single face keeps the original.
        if (rebuilt == null || !rebuilt.IsValid || rebuilt.Faces.Count != 1)
            return brep;
        return rebuilt;
    }

    /// <summary>
    /// Builds the 2D meshing input of one brep face: planar faces in their plane,
    /// curved faces in length-scaled parameter space.
    /// </summary>
    private static FacePatch? BuildFacePatch(BrepFace face, BoundingBox box, Dictionary<BrepEdge, int[]> edgeSamples,
        List<int[]> sizeCurves, List<bool> isSeamCurve, List<int> nearbyCurves, List<int> nearbyPoints,
        SpatialPointIndex vertexIndex, double tolerance)
    {
        Surface surface = face.UnderlyingSurface();
        double periodU = 0.0;
        double periodV = 0.0;
        double scaleU = 1.0;
        double scaleV = 1.0;
        // Planarity is tested with max(tolerance, 1e-6); a plane found here selects the planar
        // branch.
        bool curved = !surface.TryGetPlane(out Plane frame, Math.Max(tolerance, 1e-6));
        Func<Point3d, Vec2> projectPoint;
        Func<Vec2, Point3d> pointFromUv;
        Vector3d referenceNormal;
        if (!curved)
        {
            // Coordinates in the orthonormal frame, so 2D distances equal 3D distances within the
            // plane.
            projectPoint = p =>
            {
                Vector3d d = p - frame.Origin;
                return new Vec2(d * frame.XAxis, d * frame.YAxis);
            };
            pointFromUv = uv => frame.Origin + frame.XAxis * uv.X + frame.YAxis * uv.Y;
            referenceNormal = frame.ZAxis;
        }
        else
        {
            // The parameter space is scaled per direction by the mean first-derivative length at
            // 3x3 quarter-point samples, so uv distances approximate arc lengths. Example:
            // derivative lengths averaging 10 along u on the domain [0,1] give scaleU 10, so the
            // whole u range spans about 10 units. A closed direction gets a period equal to domain
            // length times scale.
            Surface? sourceSurface = surface.Duplicate() as Surface;
            Interval domainU = surface.Domain(0);
            Interval domainV = surface.Domain(1);
            double sumU = 0.0;
            double sumV = 0.0;
            int samples = 0;
            for (int i = 1; i <= 3; i++)
            {
                for (int j = 1; j <= 3; j++)
                {
                    double u = domainU.ParameterAt(i / 4.0);
                    double v = domainV.ParameterAt(j / 4.0);
                    if (surface.Evaluate(u, v, 1, out Point3d _, out Vector3d[] derivatives) && derivatives.Length >= 2)
                    {
                        sumU += derivatives[0].Length;
                        sumV += derivatives[1].Length;
                        samples++;
                    }
                }
            }
            scaleU = samples > 0 && sumU > 1e-12 ? sumU / samples : 1.0;
            scaleV = samples > 0 && sumV > 1e-12 ? sumV / samples : 1.0;
            if (surface.IsClosed(0))
                periodU = domainU.Length * scaleU;
            if (surface.IsClosed(1))
                periodV = domainV.Length * scaleV;

            // Copies of the scales, domain and periods used by the lambdas below.
            double su = scaleU, sv = scaleV;
            double minU = domainU.Min, lengthU = domainU.Length;
            double minV = domainV.Min, lengthV = domainV.Length;
            double wrapU = periodU, wrapV = periodV;
            // Projects a 3D point by closest point on the surface and scales the parameters; the
            // success flag of ClosestPoint is not checked.
            projectPoint = p =>
            {
                surface.ClosestPoint(p, out double u, out double v);
                return new Vec2(u * su, v * sv);
            };
            // Removes the scaling and wraps a closed direction back into its domain before
            // evaluating, so seam copies that lie outside the domain still evaluate on the
            // surface.
            pointFromUv = uv =>
            {
                double u = uv.X / su;
                double v = uv.Y / sv;
                if (wrapU > 0)
                    u = minU + PositiveModulo(u - minU, lengthU);
                if (wrapV > 0)
                    v = minV + PositiveModulo(v - minV, lengthV);
                return sourceSurface!.PointAt(u, v);
            };
            // The reference normal is Su x Sv at the domain centre, with the world Z axis used
            // when evaluation yields no derivatives.
            surface.Evaluate(domainU.ParameterAt(0.5), domainV.ParameterAt(0.5), 1, out Point3d _, out Vector3d[] centerDerivatives);
            referenceNormal = centerDerivatives != null && centerDerivatives.Length >= 2
                ? Vector3d.CrossProduct(centerDerivatives[0], centerDerivatives[1])
                : Vector3d.ZAxis;
        }

        double midU = face.Domain(0).ParameterAt(0.5);
        double midV = face.Domain(1).ParameterAt(0.5);
        // Compared at the middle of the face domain; face.NormalAt reflects the face's own
        // orientation, so a reversed face gets FlipOrientation.
        bool flip = face.NormalAt(midU, midV) * referenceNormal < 0.0;

        var input = new PlanarMeshInput();
        var pointIndicesByVertex = new Dictionary<int, List<int>>();
        var sourceVertices = new List<int>();
        // Squared merge distance between 2D copies of one vertex, growing with the period.
        // Example: without a period it is (1e-6)^2 + 1e-18 = 2e-12, about 1.4e-6 in distance; a
        // period of 100 gives (1.01e-4)^2.
        double mergeTolerance = Math.Pow(1e-6 * (1.0 + Math.Max(periodU, periodV)), 2.0) + 1e-18;

        // One global vertex can own several 2D points, for example copies on either side of a
        // periodic seam. A new point is added only when no existing copy of that vertex lies
        // within mergeTolerance, and sourceVertices records the global id of each 2D point.
        int FindOrAddVertex(int vertex, Vec2 uv)
        {
            if (!pointIndicesByVertex.TryGetValue(vertex, out var indices))
                pointIndicesByVertex[vertex] = indices = new List<int>();
            foreach (int index in indices)
                if (Vec2.DistanceSq(input.Points[index], uv) <= mergeTolerance)
                    return index;
            int added = input.Points.Count;
            input.Points.Add(uv);
            sourceVertices.Add(vertex);
            indices.Add(added);
            return added;
        }

        int ProjectAndAddVertex(int vertex) => FindOrAddVertex(vertex, projectPoint(vertexIndex.GetPoint(vertex)));

        foreach (BrepLoop loop in face.Loops)
        {
            var ring = new List<int>();
            if (!curved)
            {
                // A loop whose edges have no usable samples is skipped; when that loop is the
                // outer one, the face ends up with no outer loop and returns null.
                List<int>? chain = ChainLoopVertices(loop, edgeSamples);
                if (chain == null)
                    continue;
                foreach (int vertex in chain)
                {
                    int index = ProjectAndAddVertex(vertex);
                    if (ring.Count == 0 || ring[ring.Count - 1] != index)
                        ring.Add(index);
                }
            }
            else
            {
                // The trim gives a reference uv for each vertex; the vertex itself is still placed
                // by projecting its 3D point.
                List<(int Vertex, Vec2 Uv)>? trimSamples = SampleLoopInParameterSpace(loop, edgeSamples, scaleU, scaleV);
                if (trimSamples == null)
                    continue;
                foreach ((int vertex, Vec2 uv) in trimSamples)
                {
                    // At a singularity the closest-point parameters are not unique, so the trim uv
                    // is used instead. The projection is then moved by whole periods to the copy
                    // nearest the trim. Example: period P, trim x 0.1, projected x P-0.05 gives
                    // round(-1 + 0.15/P) = -1, so x becomes -0.05.
                    Vec2 onSurface = projectPoint(vertexIndex.GetPoint(vertex));
                    if (surface.IsAtSingularity(onSurface.X / scaleU, onSurface.Y / scaleV, false))
                        onSurface = uv;
                    if (periodU > 0)
                        onSurface = new Vec2(onSurface.X + periodU * Math.Round((uv.X - onSurface.X) / periodU), onSurface.Y);
                    if (periodV > 0)
                        onSurface = new Vec2(onSurface.X, onSurface.Y + periodV * Math.Round((uv.Y - onSurface.Y) / periodV));
                    int index = FindOrAddVertex(vertex, onSurface);
                    if (ring.Count == 0 || ring[ring.Count - 1] != index)
                        ring.Add(index);
                }
            }
            // A ring that returns to its first index loses the repeated end.
            while (ring.Count > 1 && ring[ring.Count - 1] == ring[0])
                ring.RemoveAt(ring.Count - 1);
            if (curved && ring.Count >= 3)
                SubdivideSeamSegments(ring, input, sourceVertices, pointIndicesByVertex);
            // A degenerate hole is skipped; a degenerate outer loop makes the whole face fail.
            if (ring.Count < 3)
            {
                if (loop.LoopType != BrepLoopType.Outer)
                    continue;
                return null;
            }
            if (loop.LoopType == BrepLoopType.Outer)
                input.OuterLoops.Add(ring.ToArray());
            else
                input.HoleLoops.Add(ring.ToArray());
        }
        if (input.OuterLoops.Count == 0)
            return null;

        // on periodic surfaces interior vertices are shifted into the period of the boundary
        Func<int, int> mapVertex = ProjectAndAddVertex;
        // Points added after the loops, namely interior constraint vertices and points, are moved
        // by whole periods to the copy nearest the centre of the boundary's bounding box. Example:
        // boundary x from -5 to 5, period 10, projected x 9 gives round(-0.9) = -1, so x becomes
        // -1.
        if (curved && (periodU > 0 || periodV > 0) && input.Points.Count > 0)
        {
            double minX = double.MaxValue, maxX = double.MinValue;
            double minY = double.MaxValue, maxY = double.MinValue;
            foreach (Vec2 p in input.Points)
            {
                if (p.X < minX) minX = p.X;
                if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (p.Y > maxY) maxY = p.Y;
            }
            double centerU = 0.5 * (minX + maxX);
            double centerV = 0.5 * (minY + maxY);
            mapVertex = vertex =>
            {
                Vec2 uv = projectPoint(vertexIndex.GetPoint(vertex));
                if (periodU > 0)
                    uv = new Vec2(uv.X + periodU * Math.Round((centerU - uv.X) / periodU), uv.Y);
                if (periodV > 0)
                    uv = new Vec2(uv.X, uv.Y + periodV * Math.Round((centerV - uv.Y) / periodV));
                return FindOrAddVertex(vertex, uv);
            };
        }

        // Each nearby size curve is cut into runs of consecutive vertices that lie inside the face
        // box and on the face; each run becomes a constraint polyline, and runs of seam curves
        // also make their vertices critical.
        var critical = new List<int>();
        foreach (int curveIndex in nearbyCurves)
        {
            bool isSeam = isSeamCurve[curveIndex];
            var run = new List<int>();
            foreach (int vertex in sizeCurves[curveIndex])
            {
                Point3d p = vertexIndex.GetPoint(vertex);
                if (box.Contains(p) && IsOnFace(face, surface, p, tolerance))
                {
                    run.Add(vertex);
                }
                else
                {
                    AddConstraintRun(run, input, isSeam ? critical : null, mapVertex);
                    run.Clear();
                }
            }
            AddConstraintRun(run, input, isSeam ? critical : null, mapVertex);
        }
        // Nearby forced points that lie on the face become critical vertices.
        foreach (int vertex in nearbyPoints)
        {
            Point3d p = vertexIndex.GetPoint(vertex);
            if (IsOnFace(face, surface, p, tolerance))
                critical.Add(mapVertex(vertex));
        }
        // A vertex can appear in several runs and as a point, hence Distinct.
        input.Critical = critical.Distinct().ToList();

        return new FacePatch
        {
            MeshInput = input,
            SourceVertices = sourceVertices.ToArray(),
            PointFromUv = pointFromUv,
            FlipOrientation = flip,
        };
    }

    private static double PositiveModulo(double value, double period)
    {
        // Result lies in [0, period) for a positive period. Example: value -0.5 and period 2 give
        // -0.5 - 2 * floor(-0.25) = 1.5.
        return value - period * Math.Floor(value / period);
    }

    /// <summary>
    /// Subdivides loop segments that join two copies of the same vertex (across a
    /// periodic seam) into pieces of the median loop segment length.
    /// </summary>
    private static void SubdivideSeamSegments(List<int> ring, PlanarMeshInput input, List<int> sourceVertices,
        Dictionary<int, List<int>> pointIndicesByVertex)
    {
        // Segment lengths of the ring in scaled 2D; their median is the target piece length, and a
        // near-zero median leaves the ring unchanged.
        int n = ring.Count;
        var lengths = new double[n];
        for (int i = 0; i < n; i++)
        {
            Vec2 a = input.Points[ring[i]];
            Vec2 b = input.Points[ring[(i + 1) % n]];
            lengths[i] = Math.Sqrt(Vec2.DistanceSq(a, b));
        }
        var sorted = (double[])lengths.Clone();
        Array.Sort(sorted);
        double median = sorted[sorted.Length / 2];
        if (median <= 1e-12)
            return;

        // The loop runs backwards so that inserting after k does not shift segments not yet
        // visited. A segment is split only when its two ends are different 2D copies of one global
        // vertex. Example: median 1 and length 3.2 give 3 pieces, adding points at t = 1/3 and
        // 2/3.
        for (int k = n - 1; k >= 0; k--)
        {
            int from = ring[k];
            int to = ring[(k + 1) % ring.Count];
            if (from == to || sourceVertices[from] != sourceVertices[to])
                continue;
            Vec2 a = input.Points[from];
            Vec2 b = input.Points[to];
            int pieces = (int)Math.Round(Math.Sqrt(Vec2.DistanceSq(a, b)) / median);
            if (pieces < 2)
                continue;
            int vertex = sourceVertices[from];
            var inserted = new List<int>(pieces - 1);
            for (int i = 1; i < pieces; i++)
            {
                double t = (double)i / pieces;
                int index = input.Points.Count;
                input.Points.Add(new Vec2(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t));
                // Inserted points carry the same source vertex, so stitching maps all of them to
                // one 3D point, and faces that collapse there lose their repeated corners.
                sourceVertices.Add(vertex);
                pointIndicesByVertex[vertex].Add(index);
                inserted.Add(index);
            }
            ring.InsertRange(k + 1, inserted);
        }
    }

    private static void AddConstraintRun(List<int> run, PlanarMeshInput input, List<int>? critical, Func<int, int> mapVertex)
    {
        // A run with fewer than two vertices, or fewer than two distinct mapped ids, adds no
        // constraint.
        if (run.Count < 2)
            return;
        int[] ids = run.Select(mapVertex).Distinct().ToArray();
        if (ids.Length < 2)
            return;
        input.Constraints.Add(ids);
        critical?.AddRange(ids);
    }

    private static bool IsOnFace(BrepFace face, Surface surface, Point3d point, double tolerance)
    {
        // A point counts as on the face when its closest surface point is within 2*tolerance and
        // that parameter is not exterior to the trims, so boundary points count as well.
        if (!surface.ClosestPoint(point, out double u, out double v))
            return false;
        if (surface.PointAt(u, v).DistanceTo(point) > 2.0 * tolerance)
            return false;
        return face.IsPointOnFace(u, v) != PointFaceRelation.Exterior;
    }

    /// <summary>
    /// Walks the trims of a loop and pairs every shared edge sample with its scaled
    /// parameter-space position.
    /// </summary>
    private static List<(int Vertex, Vec2 Uv)>? SampleLoopInParameterSpace(BrepLoop loop,
        Dictionary<BrepEdge, int[]> edgeSamples, double scaleU, double scaleV)
    {
        var samples = new List<(int Vertex, Vec2 Uv)>();
        foreach (BrepTrim trim in loop.Trims)
        {
            BrepEdge edge = trim.Edge;
            if (edge == null || !edgeSamples.TryGetValue(edge, out int[]? ids) || ids.Length < 2)
                continue;
            // A reversed trim walks the edge samples in the opposite order, matching the trim
            // direction.
            int[] ordered = ids;
            if (trim.IsReversed())
            {
                ordered = (int[])ids.Clone();
                Array.Reverse(ordered);
            }
            Interval domain = trim.Domain;
            // A closed edge whose sample array does not repeat its start needs one more segment,
            // and its start id is appended again at the trim end so the loop returns to its start
            // in uv.
            bool closedEdge = edge.IsClosed && ordered[0] != ordered[ordered.Length - 1];
            int segments = Math.Max(1, closedEdge ? ordered.Length : ordered.Length - 1);
            // uv positions are spread evenly over the trim domain by sample index, not by arc
            // length. Example: 5 ids on an open edge give 4 segments, at 0, 0.25, 0.5, 0.75 and 1
            // of the trim domain.
            for (int i = 0; i < ordered.Length; i++)
            {
                Point3d uv = trim.PointAt(domain.ParameterAt((double)i / segments));
                samples.Add((ordered[i], new Vec2(uv.X * scaleU, uv.Y * scaleV)));
            }
            if (closedEdge)
            {
                Point3d end = trim.PointAt(domain.T1);
                samples.Add((ordered[0], new Vec2(end.X * scaleU, end.Y * scaleV)));
            }
        }
        // Fewer than three samples cannot form a loop, so null is returned.
        if (samples.Count < 3)
            return null;
        return samples;
    }

    /// <summary>
    /// Chains the edge samples of a loop into one vertex sequence.
    /// </summary>
    private static List<int>? ChainLoopVertices(BrepLoop loop, Dictionary<BrepEdge, int[]> edgeSamples)
    {
        var pieces = new List<int[]>();
        foreach (BrepTrim trim in loop.Trims)
        {
            BrepEdge edge = trim.Edge;
            if (edge == null || !edgeSamples.TryGetValue(edge, out int[]? ids) || ids.Length < 2)
                continue;
            // A two-sample array whose ends are the same id carries no shape and is left out.
            if (ids[0] != ids[ids.Length - 1] || ids.Length >= 3)
                pieces.Add(ids);
        }
        if (pieces.Count == 0)
            return null;

        var chain = new List<int>(pieces[0]);
        var remaining = new List<int[]>(pieces.Skip(1));
        // Pieces are joined greedily by matching end ids, ignoring trim order and direction, and
        // are reversed when needed. When nothing fits the tail, the chain is reversed and its
        // other end is tried; when that also fails, the remaining pieces are dropped.
        while (remaining.Count > 0)
        {
            int tail = chain[chain.Count - 1];
            int found = -1;
            bool reversed = false;
            for (int i = 0; i < remaining.Count; i++)
            {
                if (remaining[i][0] == tail)
                {
                    found = i;
                    reversed = false;
                    break;
                }
                if (remaining[i][remaining[i].Length - 1] == tail)
                {
                    found = i;
                    reversed = true;
                    break;
                }
            }
            if (found < 0)
            {
                chain.Reverse();
                tail = chain[chain.Count - 1];
                for (int i = 0; i < remaining.Count; i++)
                {
                    if (remaining[i][0] == tail)
                    {
                        found = i;
                        reversed = false;
                        break;
                    }
                    if (remaining[i][remaining[i].Length - 1] == tail)
                    {
                        found = i;
                        reversed = true;
                        break;
                    }
                }
                if (found < 0)
                    break;
            }
            int[] piece = remaining[found];
            remaining.RemoveAt(found);
            if (reversed)
            {
                piece = (int[])piece.Clone();
                Array.Reverse(piece);
            }
            // Starts at 1 because piece[0] equals the current tail.
            for (int i = 1; i < piece.Length; i++)
                chain.Add(piece[i]);
        }
        return chain;
    }

    /// <summary>
    /// Samples a brep edge by size and inserts the forced points that lie on it.
    /// </summary>
    private static int[] SampleEdge(BrepEdge edge, SizeField3? sizeField, double fixedSize, SpatialPointIndex vertexIndex,
        RTree? pointTree, List<int> globalPts, double tolerance, double minSize)
    {
        Curve curve = edge.DuplicateCurve();
        List<Point3d> samples = fixedSize > 0
            ? SampleCurveBySize(curve, _ => fixedSize)
            : SampleCurveBySize(curve, p => sizeField!.SizeAt(ToVector3(p)));

        // Anchors are forced points within 2*tolerance of the edge, with their curve parameter and
        // vertex id.
        var anchors = new List<(double T, Point3d Point, int Id)>();
        if (pointTree != null)
        {
            BoundingBox box = curve.GetBoundingBox(false);
            box.Inflate(2.0 * tolerance);
            var hits = new List<int>();
            pointTree.Search(box, (_, e) => hits.Add(e.Id));
            foreach (int hit in hits)
            {
                int id = globalPts[hit];
                Point3d p = vertexIndex.GetPoint(id);
                if (curve.ClosestPoint(p, out double t) && curve.PointAt(t).DistanceTo(p) <= 2.0 * tolerance)
                    anchors.Add((t, p, id));
            }
            // Sorted by parameter. Neighbours closer than 0.25*minSize are merged into one entry,
            // and the survivor is whichever has the lower vertex id.
            anchors.Sort((x, y) => x.T.CompareTo(y.T));
            for (int i = anchors.Count - 1; i > 0; i--)
            {
                if (anchors[i].Point.DistanceTo(anchors[i - 1].Point) < 0.25 * minSize)
                {
                    if (anchors[i].Id < anchors[i - 1].Id)
                        anchors[i - 1] = anchors[i];
                    anchors.RemoveAt(i);
                }
            }
        }

        var points = new List<Point3d>();
        void AddSamplePoint(Point3d p)
        {
            if (points.Count == 0 || points[points.Count - 1].DistanceTo(p) > 1e-12)
                points.Add(p);
        }

        if (anchors.Count == 0)
        {
            foreach (Point3d p in samples)
                AddSamplePoint(p);
        }
        else
        {
            // Samples and anchors are merged into one list by curve parameter; anchors are always
            // kept.
            var merged = new List<(double T, Point3d Point, bool IsAnchor)>();
            foreach (Point3d p in samples)
            {
                curve.ClosestPoint(p, out double t);
                merged.Add((t, p, false));
            }
            foreach (var anchor in anchors)
                merged.Add((anchor.T, anchor.Point, true));
            merged.Sort((x, y) => x.T.CompareTo(y.T));

            int last = -1;
            for (int i = 0; i < merged.Count; i++)
            {
                var sample = merged[i];
                if (sample.IsAnchor)
                {
                    AddSamplePoint(sample.Point);
                    continue;
                }
                // last is the index of the final anchor at or before this sample's parameter.
                while (last + 1 < anchors.Count && anchors[last + 1].T <= sample.T)
                    last++;
                bool isEndpoint = i == 0 || i == merged.Count - 1;
                double localSize = fixedSize > 0 ? fixedSize : sizeField!.SizeAt(ToVector3(sample.Point));
                // An interior sample lying between two anchors at most 1.6 local sizes apart is
                // dropped, since the anchors already fill that gap. Example: local size 1 and
                // anchors 1.5 apart drop every sample between them.
                if (!isEndpoint && last >= 0 && last + 1 < anchors.Count
                    && anchors[last].Point.DistanceTo(anchors[last + 1].Point) <= 1.6 * localSize)
                    continue;
                // A sample closer than 0.45 local sizes to any anchor is dropped; the edge ends
                // use the smaller limit of 0.25*minSize, so they are kept unless an anchor sits
                // almost on them.
                if (!anchors.Any(a => a.Point.DistanceTo(sample.Point) < (isEndpoint ? 0.25 * minSize : 0.45 * localSize)))
                    AddSamplePoint(sample.Point);
            }
        }

        // A degenerate result falls back to the two curve ends.
        if (points.Count < 2)
        {
            points.Clear();
            points.Add(curve.PointAtStart);
            points.Add(curve.PointAtEnd);
        }
        // Points become shared ids; a point within intTol of an existing point reuses its id.
        return points.Select(vertexIndex.FindOrAddPoint).ToArray();
    }

    /// <summary>
    /// Samples a curve with a local spacing given by <paramref name="sizeAt"/>; kinks are kept as samples.
    /// </summary>
    internal static List<Point3d> SampleCurveBySize(Curve? curve, Func<Point3d, double> sizeAt)
    {
        var points = new List<Point3d>();
        if (curve == null)
            return points;

        // Breaks at G1 discontinuities, so each kink becomes a sample and each smooth segment is
        // walked separately.
        var breaks = new List<double> { curve.Domain.T0 };
        double t = curve.Domain.T0;
        while (curve.GetNextDiscontinuity(Continuity.G1_locus_continuous, t, curve.Domain.T1, out double next))
        {
            breaks.Add(next);
            t = next;
        }
        breaks.Add(curve.Domain.T1);

        for (int i = 0; i < breaks.Count - 1; i++)
        {
            // If trimming fails, the whole curve is used for that segment.
            Curve segment = curve.Trim(breaks[i], breaks[i + 1]) ?? curve;
            double length = segment.GetLength();
            Point3d start = segment.PointAtStart;
            if (points.Count == 0 || points[points.Count - 1].DistanceTo(start) > 1e-12)
                points.Add(start);
            if (length <= 1e-12)
                continue;

            // Each step uses the size at the previous sample, and the walk stops when less than
            // 1.4 steps remain, so with a constant size the last gap is between 0.4 and 1.4 steps.
            // Example: length 10 and size 3 place samples at 0, 3, 6 and 10; the last gap is 4.
            double traveled = 0.0;
            while (true)
            {
                double step = Math.Max(sizeAt(points[points.Count - 1]), 1e-6);
                if (traveled + 1.4 * step >= length)
                    break;
                traveled += step;
                if (!segment.LengthParameter(traveled, out double s))
                    break;
                points.Add(segment.PointAt(s));
            }
            Point3d end = segment.PointAtEnd;
            if (points[points.Count - 1].DistanceTo(end) > 1e-12)
                points.Add(end);
        }
        return points;
    }

    /// <summary>
    /// Remeshes the flat regions of an existing mesh that are touched by the given
    /// curves and points, so that they become mesh edges and vertices.
    /// </summary>
    public static ConstrainResult ConstrainMesh(Mesh input, IReadOnlyList<Curve> curves, IReadOnlyList<Point3d> points,
        double refinement, double grading, double tolerance, bool refineBoundaries = false, double maxAspect = 4.0,
        CancellationToken cancel = default, Action<double, string>? progress = null)
    {
        var sw = Stopwatch.StartNew();
        var stage = Stopwatch.StartNew();
        var result = new ConstrainResult();
        void Stage(string name)
        {
            result.StageTimes.Add($"{name}{StringTable.GetString254()}{stage.ElapsedMilliseconds}{StringTable.GetString256()}");
            stage.Restart();
        }
        curves = (curves ?? new List<Curve>()).Where(c => c != null).ToList();
        points ??= new List<Point3d>();
        double geomTol = tolerance > 0 ? tolerance : 0.001;
        // refinement is clamped to at least 1 and grading to at least 0.05.
        refinement = Math.Max(1.0, refinement);
        grading = Math.Max(0.05, grading);

        if (input == null || input.Faces.Count == 0)
        {
            result.Warnings.Add(StringTable.GetString239());
            result.Mesh = new Mesh();
            return result;
        }
        if (curves.Count == 0 && points.Count == 0 && !refineBoundaries)
            result.Warnings.Add(StringTable.GetString240());

        // Works on a copy so the input is untouched; merging identical vertices lets faces that
        // only touched geometrically become topology neighbours.
        Mesh mesh = input.DuplicateMesh();
        mesh.Vertices.CombineIdentical(true, true);
        mesh.FaceNormals.ComputeFaceNormals();
        MeshTopologyEdgeList edges = mesh.TopologyEdges;
        MeshTopologyVertexList topologyVertices = mesh.TopologyVertices;

        var centers = new Point3d[mesh.Faces.Count];
        for (int i = 0; i < mesh.Faces.Count; i++)
            centers[i] = mesh.Faces.GetFaceCenter(i);

        RTree? curveTree = null;
        if (curves.Count > 0)
        {
            curveTree = new RTree();
            for (int i = 0; i < curves.Count; i++)
                curveTree.Insert(curves[i].GetBoundingBox(false), i);
        }
        RTree? pointTree = null;
        if (points.Count > 0)
        {
            pointTree = new RTree();
            for (int i = 0; i < points.Count; i++)
                pointTree.Insert(points[i], i);
        }

        // group faces into flat regions
        var regionOf = new int[mesh.Faces.Count];
        // Flood fill over shared topology edges; each face gets exactly one region index.
        for (int i = 0; i < regionOf.Length; i++)
            regionOf[i] = -1;
        var regions = new List<List<int>>();
        for (int seed = 0; seed < mesh.Faces.Count; seed++)
        {
            if (regionOf[seed] >= 0)
                continue;
            var region = new List<int>();
            var stack = new Stack<int>();
            stack.Push(seed);
            regionOf[seed] = regions.Count;
            Vector3d normal = mesh.FaceNormals[seed];
            Point3d origin = centers[seed];
            while (stack.Count > 0)
            {
                int face = stack.Pop();
                region.Add(face);
                foreach (int edge in edges.GetEdgesForFace(face))
                {
                    foreach (int neighbour in edges.GetConnectedFaces(edge))
                    {
                        if (regionOf[neighbour] >= 0)
                            continue;
                        // Neighbours are compared with the seed's normal and plane, not with each
                        // other, so a slowly curving surface cannot drift into one region. A dot
                        // product of 0.9995 allows about 1.8 degrees.
                        if ((Vector3d)mesh.FaceNormals[neighbour] * normal < 0.9995)
                            continue;
                        if (Math.Abs((centers[neighbour] - origin) * normal) > Math.Max(2.0 * geomTol, 1e-6))
                            continue;
                        regionOf[neighbour] = regions.Count;
                        stack.Push(neighbour);
                    }
                }
            }
            regions.Add(region);
        }
        Stage(StringTable.GetString241());
        progress?.Invoke(0.15, StringTable.GetString242());

        Func<bool> shouldCancel = () => cancel.IsCancellationRequested;
        // Curve samples are cached by curve index and rounded spacing, so regions with the same
        // edge length reuse them; patch building runs sequentially, so the cache needs no locking.
        var sampleCache = new Dictionary<(int CurveIndex, double TargetSize), List<Point3d>>();
        var patches = new List<PlanarPatch>();
        foreach (List<int> region in regions)
        {
            cancel.ThrowIfCancellationRequested();
            PlanarPatch? patch = null;
            try
            {
                patch = BuildPlanarPatch(mesh, edges, topologyVertices, region, curves, curveTree, points, pointTree,
                    refinement, grading, geomTol, refineBoundaries, sampleCache);
            }
            catch (Exception ex)
            {
                result.Warnings.Add(StringTable.GetString243() + ex.Message);
            }
            // A failed or skipped region becomes a patch without boundary loops, which copies its
            // original faces.
            patch ??= new PlanarPatch { FaceIndices = region };
            if (patch.BoundaryLoops != null)
            {
                patch.ShouldCancel = shouldCancel;
                patch.MaxAspect = maxAspect;
            }
            patches.Add(patch);
        }
        Stage(StringTable.GetString244());

        // Only regions with boundary loops are remeshed in parallel; the others keep their faces.
        var remeshable = patches.Where(p => p.BoundaryLoops != null).ToList();
        int completed = 0;
        Parallel.ForEach(remeshable, new ParallelOptions { CancellationToken = cancel }, patch =>
        {
            try
            {
                patch.Result = RemeshPatch(patch);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // A failed remesh clears Result, so its original faces are copied and the error is
                // reported.
                patch.Result = null;
                patch.Error = ex.Message;
            }
            int done = Interlocked.Increment(ref completed);
            progress?.Invoke(0.2 + 0.7 * done / Math.Max(1, remeshable.Count),
                $"{StringTable.GetString258()}{done}{StringTable.GetString14()}{remeshable.Count}");
        });
        cancel.ThrowIfCancellationRequested();
        Stage(StringTable.GetString245());
        progress?.Invoke(0.92, StringTable.GetString236());

        var outputVertices = new List<Point3d>();
        var faces = new List<MeshFace>();
        // Exact-position merging at 1e-9 joins remeshed regions to unchanged neighbours, because
        // RemeshPatch reuses the original boundary coordinates.
        var vertexIndex = new SpatialPointIndex(1e-9);
        var vertexMap = new Dictionary<int, int>();
        int AddOutputVertex(Point3d p)
        {
            int id = vertexIndex.FindOrAddPoint(p);
            if (vertexMap.TryGetValue(id, out int index))
                return index;
            index = outputVertices.Count;
            outputVertices.Add(vertexIndex.GetPoint(id));
            vertexMap[id] = index;
            return index;
        }

        foreach (PlanarPatch patch in patches)
        {
            if (patch.Error != null)
                result.Warnings.Add(StringTable.GetString243() + patch.Error);
            if (patch.Result != null)
            {
                foreach (Point3d[] face in patch.Result)
                {
                    if (face.Length == 4)
                    {
                        faces.Add(new MeshFace(AddOutputVertex(face[0]), AddOutputVertex(face[1]), AddOutputVertex(face[2]), AddOutputVertex(face[3])));
                        result.QuadCount += 1;
                    }
                    else
                    {
                        faces.Add(new MeshFace(AddOutputVertex(face[0]), AddOutputVertex(face[1]), AddOutputVertex(face[2])));
                        result.TriangleCount += 1;
                    }
                }
                result.PatchesRemeshed++;
            }
            else
            {
                foreach (int faceIndex in patch.FaceIndices)
                {
                    MeshFace face = mesh.Faces[faceIndex];
                    if (face.IsQuad)
                    {
                        faces.Add(new MeshFace(AddOutputVertex(mesh.Vertices.Point3dAt(face.A)), AddOutputVertex(mesh.Vertices.Point3dAt(face.B)),
                            AddOutputVertex(mesh.Vertices.Point3dAt(face.C)), AddOutputVertex(mesh.Vertices.Point3dAt(face.D))));
                        result.QuadCount += 1;
                    }
                    else
                    {
                        faces.Add(new MeshFace(AddOutputVertex(mesh.Vertices.Point3dAt(face.A)), AddOutputVertex(mesh.Vertices.Point3dAt(face.B)),
                            AddOutputVertex(mesh.Vertices.Point3dAt(face.C))));
                        result.TriangleCount += 1;
                    }
                }
                result.PatchesUnchanged++;
            }
        }

        Mesh output = BuildMesh(outputVertices, faces);
        Stage(StringTable.GetString238());
        progress?.Invoke(0.96, StringTable.GetString246());

        var outputCenters = new Point3d[output.Faces.Count];
        for (int i = 0; i < output.Faces.Count; i++)
            outputCenters[i] = output.Faces.GetFaceCenter(i);
        // Each output face is assigned the input face whose centre is nearest to its own centre,
        // or 0 when no neighbour is found.
        foreach (int[] nearest in RTree.Point3dKNeighbors(centers, outputCenters, 1))
            result.FaceSourceFace.Add(nearest != null && nearest.Length != 0 ? nearest[0] : 0);
        Stage(StringTable.GetString247());

        result.Mesh = output;
        result.VertexCount = output.Vertices.Count;
        sw.Stop();
        result.Milliseconds = sw.Elapsed.TotalMilliseconds;
        return result;
    }

    /// <summary>
    /// Collects the boundary, nearby curves and points of one flat face region.
    /// Returns null when the region is not flat or has nothing to embed.
    /// </summary>
    private static PlanarPatch? BuildPlanarPatch(Mesh mesh, MeshTopologyEdgeList topologyEdgeList,
        MeshTopologyVertexList topologyVertexList, List<int> faceIndices, IReadOnlyList<Curve> curves,
        RTree? curveSpatialIndex, IReadOnlyList<Point3d> points, RTree? pointSpatialIndex,
        double refinement, double grading, double tolerance, bool refineBoundaries,
        Dictionary<(int CurveIndex, double TargetSize), List<Point3d>> sampleCache)
    {
        // A region whose face normals sum to zero cannot define a plane and is not remeshed.
        var normal = Vector3d.Zero;
        foreach (int faceIndex in faceIndices)
            normal += (Vector3d)mesh.FaceNormals[faceIndex];
        if (!normal.Unitize())
            return null;

        // The plane passes through the first face centre; every region vertex must lie within
        // max(2*tolerance, 1e-6) of it, or the region is left as is.
        var plane = new Plane(mesh.Faces.GetFaceCenter(faceIndices[0]), normal);
        var faceVertexIndices = new HashSet<int>();
        foreach (int faceIndex in faceIndices)
        {
            var face = mesh.Faces[faceIndex];
            faceVertexIndices.Add(face.A);
            faceVertexIndices.Add(face.B);
            faceVertexIndices.Add(face.C);
            if (face.IsQuad)
                faceVertexIndices.Add(face.D);
        }

        var verticesTolerance = Math.Max(2.0 * tolerance, 1e-6);
        var bounds = BoundingBox.Empty;
        foreach (int vertexIndex in faceVertexIndices)
        {
            var v = mesh.Vertices.Point3dAt(vertexIndex);
            if (Math.Abs(plane.DistanceTo(v)) > verticesTolerance)
                return null;
            bounds.Union(v);
        }
        bounds.Inflate(2.0 * tolerance);

        // curves and points are searched per region so only local ones are embedded
        var localPoints = new List<Point3d>();
        pointSpatialIndex?.Search(bounds, (_, e) => localPoints.Add(points[e.Id]));
        var localCurves = new List<int>();
        curveSpatialIndex?.Search(bounds, (_, e) => localCurves.Add(e.Id));
        // A region with no nearby curves or points is skipped unless boundaries are to be refined.
        if (localPoints.Count == 0 && localCurves.Count == 0 && !refineBoundaries)
            return null;

        // median topology edge length of the region
        var faceEdgeIndices = new HashSet<int>();
        foreach (int faceIndex in faceIndices)
            foreach (int edgeIndex in topologyEdgeList.GetEdgesForFace(faceIndex))
                faceEdgeIndices.Add(edgeIndex);
        var faceEdgeLengths = faceEdgeIndices.Select(i => topologyEdgeList.EdgeLine(i).Length).OrderBy(l => l).ToList();
        if (faceEdgeLengths.Count == 0)
            return null;
        // The median topology edge length sets the scale. Example: median 2 and refinement 4 give
        // edgeLength 0.5.
        double medianEdge = faceEdgeLengths[faceEdgeLengths.Count / 2];
        if (medianEdge <= 1e-9)
            return null;
        double edgeLength = medianEdge / refinement;

        var loops = ExtractBoundaryLoops(mesh, faceIndices, topologyEdgeList, topologyVertexList);
        if (loops == null || loops.Count == 0)
            return null;

        var curveSamples = new List<List<Point3d>>();
        foreach (int curveIndex in localCurves)
        {
            // Rounding to 9 decimals keeps equal spacings on one cache key.
            var key = (curveIndex, Math.Round(edgeLength, 9));
            if (!sampleCache.TryGetValue(key, out var samples))
                sampleCache[key] = samples = SampleCurveBySize(curves[curveIndex], _ => edgeLength);
            curveSamples.Add(samples);
        }

        // Quads are requested when more than half the region's faces are quads. Example: 3 quads
        // out of 5 faces gives 6 > 5.
        int quadCount = faceIndices.Count(i => mesh.Faces[i].IsQuad);
        return new PlanarPatch
        {
            FaceIndices = faceIndices,
            Plane = plane,
            TargetSize = medianEdge,
            EdgeLength = edgeLength,
            Grading = grading,
            Tolerance = tolerance,
            Quads = quadCount * 2 > faceIndices.Count,
            RefineBoundary = refineBoundaries,
            BoundaryLoops = loops,
            CurveSamples = curveSamples,
            Points = localPoints,
        };
    }

    /// <summary>
    /// Meshes a flat region in its plane with the curves and points as constraints.
    /// </summary>
    private static List<Point3d[]>? RemeshPatch(PlanarPatch patch)
    {
        Plane frame = patch.Plane;
        var input = new PlanarMeshInput();
        var pointIndices = new Dictionary<Point3d, int>();
        var sourcePoints = new List<Point3d>();

        Vec2 ToPlanePoint(Point3d p)
        {
            Vector3d d = p - frame.Origin;
            return new Vec2(d * frame.XAxis, d * frame.YAxis);
        }

        Point3d ToWorldPoint(Vec2 uv) => frame.Origin + frame.XAxis * uv.X + frame.YAxis * uv.Y;

        // Points are deduplicated by exact Point3d equality; sourcePoints keeps the original
        // coordinates so output corners can reuse them exactly.
        int AddSourcePoint(Point3d p)
        {
            if (pointIndices.TryGetValue(p, out int index))
                return index;
            index = input.Points.Count;
            input.Points.Add(ToPlanePoint(p));
            pointIndices[p] = index;
            sourcePoints.Add(p);
            return index;
        }

        var rings = new List<(int[] Loop, double Area)>();
        foreach (List<Point3d> loop in patch.BoundaryLoops!)
        {
            var ring = new List<int>();
            foreach (Point3d p in loop)
            {
                int index = AddSourcePoint(p);
                if (ring.Count == 0 || ring[ring.Count - 1] != index)
                    ring.Add(index);
            }
            while (ring.Count > 1 && ring[ring.Count - 1] == ring[0])
                ring.RemoveAt(ring.Count - 1);
            if (ring.Count < 3)
                continue;
            // Shoelace formula; the sign depends on winding, so only the absolute area is kept.
            double area = 0.0;
            for (int i = 0; i < ring.Count; i++)
            {
                Vec2 a = input.Points[ring[i]];
                Vec2 b = input.Points[ring[(i + 1) % ring.Count]];
                area += a.X * b.Y - b.X * a.Y;
            }
            rings.Add((ring.ToArray(), Math.Abs(area / 2.0)));
        }
        if (rings.Count == 0)
            return null;

        // the largest loop is the outer boundary
        rings.Sort((x, y) => y.Area.CompareTo(x.Area));
        input.OuterLoops.Add(rings[0].Loop);
        // Every other loop is treated as a hole of that single outer loop.
        for (int i = 1; i < rings.Count; i++)
            input.HoleLoops.Add(rings[i].Loop);

        Vec2[] outerPolygon = input.OuterLoops[0].Select(i => input.Points[i]).ToArray();
        List<Vec2[]> holePolygons = input.HoleLoops.Select(loop => loop.Select(i => input.Points[i]).ToArray()).ToList();
        // Points within this radius of any boundary segment count as on the boundary. Example:
        // edgeLength 0.5 and tolerance 0.001 give radius 0.2 and a grid cell of 0.5.
        double neighborhoodRadius = Math.Max(0.4 * patch.EdgeLength, 2.0 * patch.Tolerance);
        double gridCellSize = Math.Max(neighborhoodRadius, patch.EdgeLength);
        var segmentGrid = new Dictionary<(int, int), List<(Vec2, Vec2)>>();

        (int, int) GridCellOf(double x, double y) => ((int)Math.Floor(x / gridCellSize), (int)Math.Floor(y / gridCellSize));

        // Each boundary segment is registered in every grid cell its bounding box covers.
        void IndexSegments(int[] loop)
        {
            for (int i = 0; i < loop.Length; i++)
            {
                Vec2 a = input.Points[loop[i]];
                Vec2 b = input.Points[loop[(i + 1) % loop.Length]];
                var (x0, y0) = GridCellOf(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
                var (x1, y1) = GridCellOf(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
                for (int x = x0; x <= x1; x++)
                {
                    for (int y = y0; y <= y1; y++)
                    {
                        if (!segmentGrid.TryGetValue((x, y), out var entries))
                            segmentGrid[(x, y)] = entries = new List<(Vec2, Vec2)>();
                        entries.Add((a, b));
                    }
                }
            }
        }

        foreach (int[] loop in input.OuterLoops)
            IndexSegments(loop);
        foreach (int[] loop in input.HoleLoops)
            IndexSegments(loop);

        bool IsNearBoundary(Vec2 p)
        {
            // The cell size is never smaller than the radius, so a 3x3 block of cells covers the
            // whole search disk.
            var (cx, cy) = GridCellOf(p.X, p.Y);
            double radiusSq = neighborhoodRadius * neighborhoodRadius;
            for (int x = cx - 1; x <= cx + 1; x++)
            {
                for (int y = cy - 1; y <= cy + 1; y++)
                {
                    if (!segmentGrid.TryGetValue((x, y), out var entries))
                        continue;
                    foreach (var (a, b) in entries)
                        if (DistanceToSegmentSquared(p, a, b) <= radiusSq)
                            return true;
                }
            }
            return false;
        }

        // 0 = outside, 1 = inside, 2 = on the boundary
        int ClassifyPoint(Point3d p, out Vec2 uv)
        {
            // Points off the plane by more than tolerance are outside; the near-boundary test
            // comes before the polygon tests, so a point just outside the boundary still returns
            // 2.
            uv = default;
            if (Math.Abs(frame.DistanceTo(p)) > patch.Tolerance)
                return 0;
            uv = ToPlanePoint(p);
            if (IsNearBoundary(uv))
                return 2;
            if (!PointInPolygon(outerPolygon, uv))
                return 0;
            foreach (Vec2[] hole in holePolygons)
                if (PointInPolygon(hole, uv))
                    return 0;
            return 1;
        }

        bool hasConstraints = false;
        var critical = new List<int>();

        void AddConstraintPolyline(List<Point3d> run)
        {
            if (run.Count < 2)
                return;
            // Run points become input points and constraint vertices, and every one is marked
            // critical.
            int[] ids = run.Select(AddSourcePoint).Distinct().ToArray();
            if (ids.Length < 2)
                return;
            input.Constraints.Add(ids);
            critical.AddRange(ids);
            hasConstraints = true;
        }

        // Inside samples form constraint runs, broken wherever the curve leaves the interior.
        // Near-boundary samples are collected as 2D critical points, but only when a curve has at
        // least two of them.
        foreach (List<Point3d> samples in patch.CurveSamples!)
        {
            var run = new List<Point3d>();
            var crossings = new List<Vec2>();
            foreach (Point3d p in samples)
            {
                int kind = ClassifyPoint(p, out Vec2 uv);
                if (kind == 1)
                {
                    run.Add(p);
                }
                else
                {
                    AddConstraintPolyline(run);
                    run.Clear();
                    if (kind == 2)
                        crossings.Add(uv);
                }
            }
            AddConstraintPolyline(run);
            if (crossings.Count >= 2)
            {
                input.CriticalPoints.AddRange(crossings);
                hasConstraints = true;
            }
        }
        // An interior point becomes a critical input vertex; a near-boundary point becomes a 2D
        // critical point only.
        foreach (Point3d p in patch.Points!)
        {
            int kind = ClassifyPoint(p, out Vec2 uv);
            if (kind == 1)
            {
                critical.Add(AddSourcePoint(p));
                hasConstraints = true;
            }
            else if (kind == 2)
            {
                input.CriticalPoints.Add(uv);
                hasConstraints = true;
            }
        }
        // A region with nothing to embed and no boundary refinement returns null and keeps its
        // original faces.
        if (!hasConstraints && !patch.RefineBoundary)
            return null;

        input.Critical = critical.Distinct().ToList();
        // Refinement is set to TargetSize/EdgeLength, which is the clamped refinement factor
        // passed to ConstrainMesh.
        var options = new MesherOptions
        {
            TargetSize = patch.TargetSize,
            Refinement = patch.TargetSize / patch.EdgeLength,
            Regularity = 0.0,
            Grading = patch.Grading,
            MaxAspect = patch.MaxAspect,
            Quads = patch.Quads,
            RefineBoundary = patch.RefineBoundary,
            ShouldCancel = patch.ShouldCancel,
        };
        MeshResult meshed = SurfaceMesher.Mesh(input, options);

        var faces = new List<Point3d[]>(meshed.Faces.Count);
        foreach (int[] face in meshed.Faces)
        {
            var corners = new Point3d[face.Length];
            for (int i = 0; i < face.Length; i++)
            {
                int source = meshed.Source[face[i]];
                // Mesher vertices from input points reuse the exact original 3D coordinates; new
                // vertices are mapped back through the plane.
                corners[i] = source >= 0 ? sourcePoints[source] : ToWorldPoint(meshed.Vertices[face[i]]);
            }
            faces.Add(corners);
        }
        return faces;
    }

    /// <summary>
    /// Returns the closed boundary polylines of a face region, or null when the
    /// boundary cannot be traced.
    /// </summary>
    private static List<List<Point3d>>? ExtractBoundaryLoops(Mesh mesh, List<int> faces,
        MeshTopologyEdgeList topologyEdges, MeshTopologyVertexList topologyVertices)
    {
        var faceSet = new HashSet<int>(faces);
        var edgesByVertex = new Dictionary<int, List<int>>();
        var boundaryEdges = new HashSet<int>();
        var regionEdges = new HashSet<int>();
        foreach (int face in faces)
            foreach (int edge in topologyEdges.GetEdgesForFace(face))
                regionEdges.Add(edge);

        // A boundary edge is an edge with exactly one connected face inside the region; its two
        // end vertices index it for the walk.
        foreach (int edge in regionEdges)
        {
            if (topologyEdges.GetConnectedFaces(edge).Count(faceSet.Contains) != 1)
                continue;
            boundaryEdges.Add(edge);
            var ends = topologyEdges.GetTopologyVertices(edge);
            AddToBucket(edgesByVertex, ends.I, edge);
            AddToBucket(edgesByVertex, ends.J, edge);
        }
        if (boundaryEdges.Count < 3)
            return null;

        Point3d VertexPoint(int topologyVertex) =>
            mesh.Vertices.Point3dAt(topologyVertices.MeshVertexIndices(topologyVertex)[0]);

        var loops = new List<List<Point3d>>();
        var visited = new HashSet<int>();
        // Each loop starts at an unvisited boundary edge and follows the first unvisited edge at
        // each vertex until it returns to the start. A vertex with no unvisited edge, or a loop
        // that does not close, makes the whole extraction fail.
        foreach (int edge in boundaryEdges)
        {
            if (visited.Contains(edge))
                continue;
            var ends = topologyEdges.GetTopologyVertices(edge);
            int start = ends.I;
            int current = ends.J;
            var loop = new List<Point3d> { VertexPoint(start), VertexPoint(current) };
            visited.Add(edge);
            // The guard caps the walk at the number of boundary edges plus four steps.
            int guard = boundaryEdges.Count + 4;
            while (current != start && guard-- > 0)
            {
                if (!edgesByVertex.TryGetValue(current, out var incident))
                    return null;
                int next = -1;
                foreach (int candidate in incident)
                {
                    if (!visited.Contains(candidate))
                    {
                        next = candidate;
                        break;
                    }
                }
                if (next < 0)
                    return null;
                visited.Add(next);
                var pair = topologyEdges.GetTopologyVertices(next);
                current = pair.I == current ? pair.J : pair.I;
                loop.Add(VertexPoint(current));
            }
            if (current != start)
                return null;
            // The last point equals the start and is removed; loops with fewer than three points
            // are discarded.
            loop.RemoveAt(loop.Count - 1);
            if (loop.Count >= 3)
                loops.Add(loop);
        }
        return loops;
    }

    private static void AddToBucket(Dictionary<int, List<int>> buckets, int key, int value)
    {
        if (!buckets.TryGetValue(key, out var bucket))
            buckets[key] = bucket = new List<int>();
        bucket.Add(value);
    }

    private static double DistanceToSegmentSquared(Vec2 p, Vec2 a, Vec2 b)
    {
        // Projects p onto segment ab, clamps the parameter to [0,1] and returns the squared
        // distance; a zero-length segment uses the distance to a.
        Vec2 ab = b - a;
        double lengthSq = Vec2.Dot(ab, ab);
        if (lengthSq <= 0.0)
            return Vec2.DistanceSq(p, a);
        double t = Vec2.Dot(p - a, ab) / lengthSq;
        if (t < 0.0)
            t = 0.0;
        else if (t > 1.0)
            t = 1.0;
        return Vec2.DistanceSq(p, a + ab * t);
    }

    private static bool PointInPolygon(Vec2[] polygon, Vec2 p)
    {
        // Even-odd rule: counts edge crossings of a ray from p toward +X, and each crossing
        // toggles inside.
        bool inside = false;
        for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
        {
            if (polygon[i].Y > p.Y != polygon[j].Y > p.Y)
            {
                double x = polygon[j].X + (p.Y - polygon[j].Y) / (polygon[i].Y - polygon[j].Y) * (polygon[i].X - polygon[j].X);
                if (p.X < x)
                    inside = !inside;
            }
        }
        return inside;
    }

    public static Mesh BuildMesh(List<Point3d> vertices, List<MeshFace> faces)
    {
        var mesh = new Mesh();
        // Vertices are stored in double precision, so positions are not rounded to single
        // precision; normals are computed after the faces are added.
        mesh.Vertices.UseDoublePrecisionVertices = true;
        mesh.Vertices.AddVertices(vertices);
        mesh.Faces.AddFaces(faces);
        mesh.Normals.ComputeNormals();
        return mesh;
    }

    private static CV ToVector3(Point3d p)
    {
        return new CV(p.X, p.Y, p.Z);
    }

    private static bool BoxesOverlap(BoundingBox a, BoundingBox b)
    {
        // Inclusive on all three axes, so boxes that only touch count as overlapping.
        return a.Min.X <= b.Max.X && a.Max.X >= b.Min.X
            && a.Min.Y <= b.Max.Y && a.Max.Y >= b.Min.Y
            && a.Min.Z <= b.Max.Z && a.Max.Z >= b.Min.Z;
    }

    internal static void OrderPair(ref int a, ref int b)
    {
        // Swaps the two values when they are out of order, leaving a <= b.
        if (a > b)
        {
            int t = a;
            a = b;
            b = t;
        }
    }
}
