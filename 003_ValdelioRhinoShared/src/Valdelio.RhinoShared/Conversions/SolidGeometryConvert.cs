using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Valdelio.Core.Connectors.Ifc;
using Valdelio.Core.Geometry;
using Rhino.Geometry;

namespace Valdelio.RhinoShared;

/// <summary>
/// Converts <see cref="SolidGeometry"/> from the core connector model into live
/// Rhino geometry. Results are cached per <see cref="SolidGeometry"/> instance using
/// a <see cref="ConditionalWeakTable{TKey,TValue}"/>, so the same source geometry
/// produces ONE Rhino object that is shared by reference across every caller that
/// converts it. The cache keys are held weakly, so a cached Rhino result lives only
/// as long as its source geometry.
/// </summary>
public static class SolidGeometryConvert
{
    /// <summary>
    /// Only non-null results are ever stored: ToRhino returns before Add when a build yields null,
    /// so a failed conversion is retried on every call. Values are shared by reference, so callers
    /// must not mutate them.
    /// </summary>
    private static readonly ConditionalWeakTable<SolidGeometry, GeometryBase?> s_cache = new();
    /// <summary>
    /// This one lock guards both the default table and the tolerance dictionary, including the
    /// check-then-add sequence in ToRhino.
    /// </summary>
    private static readonly object s_cacheLock = new();

    /// <summary>
    /// Changing this does not invalidate results already cached under a null tolerance. Those keep
    /// whatever tolerance they were built with. ToRhinoBrep's coplanar merge always uses this
    /// value, even when an explicit model tolerance is given.
    /// </summary>
    public static double DefaultTolerance { get; set; } = 0.001;

    // Per-tolerance caches so a Rhino object converted with an explicit tolerance
    // for the same source geometry is kept separate from one built without one.
    private static readonly Dictionary<double, ConditionalWeakTable<SolidGeometry, GeometryBase?>> s_toleranceCaches = new();

    /// <summary>
    /// Returns the weak-key cache to use for a given model tolerance. A null tolerance maps
    /// to the default cache; an explicit tolerance gets its own dedicated cache.
    /// </summary>
    private static ConditionalWeakTable<SolidGeometry, GeometryBase?> CacheFor(double? modelTolerance)
    {
        // An explicit tolerance equal to DefaultTolerance still gets its own table, separate from
        // this null-tolerance cache.
        if (modelTolerance == null)
            return s_cache;
        lock (s_cacheLock)
        {
            // Keys compare by exact double value, so 0.001 and 0.0010001 get separate tables.
            // Nothing here ever removes a table from the dictionary.
            if (!s_toleranceCaches.TryGetValue(modelTolerance.Value, out var cache))
            {
                cache = new ConditionalWeakTable<SolidGeometry, GeometryBase?>();
                s_toleranceCaches[modelTolerance.Value] = cache;
            }
            return cache;
        }
    }

    /// <summary>
    /// Converts a shared source geometry to Rhino without an explicit tolerance.
    /// </summary>
    public static GeometryBase? ToRhino(SolidGeometry? geometry)
        => ToRhino(geometry, null);

    /// <summary>
    /// A per-geometry <c>SolidGeometry → GeometryBase</c> converter bound to one model
    /// tolerance. When <paramref name="modelTolerance"/> is non-positive it binds the
    /// conversion without an explicit tolerance.
    /// </summary>
    public static Func<SolidGeometry, GeometryBase?> WithTolerance(double modelTolerance)
    {
        // Zero, negative and NaN all fail this test, so they share the default cache and
        // DefaultTolerance.
        double? tol = modelTolerance > 0d ? modelTolerance : (double?)null;
        return geometry => ToRhino(geometry, tol);
    }

    /// <summary>
    /// Converts a shared source geometry to Rhino using <paramref name="modelTolerance"/>.
    /// The result is cached per source <see cref="SolidGeometry"/> in the cache for that
    /// tolerance (see <see cref="CacheFor"/>).
    /// </summary>
    public static GeometryBase? ToRhino(SolidGeometry? geometry, double? modelTolerance)
    {
        if (geometry == null)
            return null;

        var cache = CacheFor(modelTolerance);

        // ConditionalWeakTable matches keys by reference identity, not by Equals.
        lock (s_cacheLock)
        {
            if (cache.TryGetValue(geometry, out var cached))
                return cached;
        }

        // Build outside the lock. Two concurrent builders may race; the loser's result
        // is discarded in favor of whichever got inserted first.
        var converted = BuildRhinoGeometry(geometry, modelTolerance);
        // Null results are not cached; see s_cache.
        if (converted == null)
            return null;

        lock (s_cacheLock)
        {
            // Re-check before Add, because Add throws if another thread inserted this key while we
            // were building.
            if (cache.TryGetValue(geometry, out var raced))
                return raced;
            cache.Add(geometry, converted);
            return converted;
        }
    }

    /// <summary>
    /// Results can be Mesh, Brep, Extrusion or null, depending on the source type and on which
    /// fallback succeeds. A polyhedral B-rep whose Brep is null or invalid is rebuilt from scratch
    /// as a plain Mesh.
    /// </summary>
    private static GeometryBase? BuildRhinoGeometry(SolidGeometry geometry, double? modelTolerance)
        => geometry switch
        {
            MeshGeometry mg => ToRhinoMesh(mg),

            PolyhedralBrepGeometry pg => ToRhinoBrep(pg) is Brep brep && brep.IsValid
                ? brep
                : (GeometryBase?)BuildMesh(pg.Vertices, pg.Faces, pg.FaceHoles),

            ExtrudedGeometry eg => ToRhinoExtrusion(eg, modelTolerance),

            CompoundGeometry cg => CreateCompoundGeometry(cg, modelTolerance),

            IfcDeferredGeometry dg => IfcBrepBuilder.Build(dg, IfcTolerance(dg, modelTolerance)),

            // The shared definition is converted once (cached per SolidGeometry above),
            // then a per-instance duplicate gets the occurrence placement applied.
            InstanceGeometry ig => ToRhinoInstance(ig, modelTolerance),

            _ => null
        };

    /// <summary>
    /// Converts every part of a compound and appends the Brep (or Extrusion-as-Brep) results
    /// into one Brep. Returns null when no part produced a face.
    /// </summary>
    private static Brep? CreateCompoundGeometry(CompoundGeometry cg, double? modelTolerance)
    {
        var compound = new Brep();

        foreach (var part in cg.Parts)
        {
            // Parts go through ToRhino, so each part is also cached on its own under the same
            // tolerance.
            var converted = ToRhino(part, modelTolerance);
            // Parts that convert to a Mesh or null contribute nothing to the compound.
            if (converted is Brep partBrep)
            {
                compound.Append(partBrep);
            }
            else if (converted is Extrusion partExtrusion)
            {
                var extrusionBrep = partExtrusion.ToBrep();
                if (extrusionBrep != null)
                    compound.Append(extrusionBrep);
            }
        }

        return compound.Faces.Count > 0 ? compound : null;
    }

    /// <summary>
    /// Converts the shared source <paramref name="ig"/>.<see cref="InstanceGeometry.Definition"/>
    /// (cached once per SolidGeometry) and applies the occurrence placement
    /// (<see cref="ToRhinoTransform"/>) to a fresh per-instance duplicate, forwarding the same
    /// modelTolerance.
    /// </summary>
    private static GeometryBase? ToRhinoInstance(InstanceGeometry ig, double? modelTolerance)
    {
        // Uses the same tolerance so the definition shares the same cache table as direct
        // conversions.
        var definition = ToRhino(ig.Definition, modelTolerance);
        if (definition == null)
            return null;

        // The definition is the shared cached object. Transforming it in place would move every
        // other instance and corrupt the cache.
        var instance = definition.Duplicate();
        instance.Transform(ToRhinoTransform(ig));
        return instance;
    }

    /// <summary>
    /// Converts the instance placement (X/Y/Z basis vectors + O origin) into a Rhino
    /// <see cref="Transform"/>. The X/Y/Z basis vectors become the matrix COLUMNS
    /// (not transposed) and O maps into M03/M13/M23.
    /// </summary>
    public static Transform ToRhinoTransform(InstanceGeometry ig)
    {
        // Start from identity so the bottom row stays (0,0,0,1).
        var t = Transform.Identity;

        // X basis -> Rhino matrix COLUMN 0 (M00/M10/M20) — no transpose.
        t.M00 = ig.X.X; t.M10 = ig.X.Y; t.M20 = ig.X.Z;
        // Y basis -> Rhino matrix COLUMN 1 (M01/M11/M21) — no transpose.
        t.M01 = ig.Y.X; t.M11 = ig.Y.Y; t.M21 = ig.Y.Z;
        // Z basis -> Rhino matrix COLUMN 2 (M02/M12/M22) — no transpose.
        t.M02 = ig.Z.X; t.M12 = ig.Z.Y; t.M22 = ig.Z.Z;
        // O translation.
        t.M03 = ig.O.X; t.M13 = ig.O.Y; t.M23 = ig.O.Z;

        // Example: X=(0,1,0), Y=(-1,0,0), Z=(0,0,1), O=(5,0,0) maps point (1,0,0) to
        // (0,1,0)+(5,0,0) = (5,1,0).
        return t;
    }

    /// <summary>
    /// Pre-converts a batch of shared source geometries into the Rhino cache, deduplicated
    /// BEFORE dispatch, so later <see cref="ToRhino(SolidGeometry?)"/> calls with the same
    /// instances are cache hits. Only a count > 1 engages parallelism; exceptions raised
    /// by a parallel conversion are swallowed.
    /// </summary>
    public static void WarmCache(IEnumerable<SolidGeometry?>? geometries)
        => WarmCache(geometries, null);

    public static void WarmCache(IEnumerable<SolidGeometry?>? geometries, double? modelTolerance)
    {
        if (geometries == null)
            return;

        // Deduplication uses SolidGeometry's own equality, while the cache matches by reference.
        var distinct = new HashSet<SolidGeometry>();
        foreach (var geometry in geometries)
        {
            if (geometry != null)
                distinct.Add(geometry);
        }

        // Zero or one item runs on the calling thread, and here exceptions propagate, unlike the
        // parallel path.
        if (distinct.Count <= 1)
        {
            foreach (var geometry in distinct)
                ToRhino(geometry, modelTolerance);
            return;
        }

        // Items sharing parts or definitions may build them concurrently. ToRhino's re-check keeps
        // the first inserted result.
        System.Threading.Tasks.Parallel.ForEach(distinct, geometry =>
        {
            try
            {
                ToRhino(geometry, modelTolerance);
            }
            catch
            {
                // A failed pre-conversion is ignored; the geometry is converted again on demand.
            }
        });
    }

    public static Mesh? ToRhinoMesh(MeshGeometry mg)
    {
        if (mg == null)
            return null;

        return BuildMesh(mg.Vertices, mg.Faces, mg.FaceHoles);
    }

    public static Brep? ToRhinoBrep(PolyhedralBrepGeometry pg)
    {
        if (pg == null)
            return null;

        var mesh = BuildMesh(pg.Vertices, pg.Faces, pg.FaceHoles);
        if (mesh == null)
            return null;

        var brep = Brep.CreateFromMesh(mesh, false);
        if (brep == null)
            return null;

        // IFC B-reps are tessellated planar faces, so adjacent coplanar triangulations
        // should be one Brep face. Merge them; keep the triangulated Brep if the merge fails.
        try
        {
            // The merge works on a copy so a failed or invalid merge leaves the triangulated Brep
            // untouched.
            var merged = brep.DuplicateBrep();
            if (merged.MergeCoplanarFaces(DefaultTolerance) && merged.IsValid)
                brep = merged;
        }
        catch
        {
            // Non-fatal; keep the triangulated Brep.
        }

        return brep;
    }

    private static Point3d ToPoint3d(Vector3 v) => new(v.X, v.Y, v.Z);
    private static Vector3d ToVector3d(Vector3 v) => new(v.X, v.Y, v.Z);

    /// <summary>
    /// Reconstructs an extruded body as a parametric Rhino Extrusion, falling back to a
    /// Brep built from planar faces. <paramref name="modelTolerance"/> is forwarded only
    /// to the fallback Brep builder.
    /// </summary>
    public static GeometryBase? ToRhinoExtrusion(ExtrudedGeometry eg)
        => ToRhinoExtrusion(eg, null);

    public static GeometryBase? ToRhinoExtrusion(ExtrudedGeometry? eg, double? modelTolerance)
    {
        if (eg == null || eg.Loops == null || eg.Loops.Count == 0)
            return null;

        // The profile is built in the XY plane at the origin; SetPathAndUp places it along the
        // path. The fallback instead builds its loops in world space.
        var firstLoopCurve = BuildProfileCurve(
            eg.Loops[0], Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

        if (firstLoopCurve != null && firstLoopCurve.IsClosed)
        {
            var extrusion = new Extrusion();
            // SetPathAndUp(base, tip, up) reconstructs true Origin and Direction vectors.
            extrusion.SetPathAndUp(
                ToPoint3d(eg.Origin),
                new Point3d(eg.Origin.X + eg.Extrusion.X, eg.Origin.Y + eg.Extrusion.Y, eg.Origin.Z + eg.Extrusion.Z),
                ToVector3d(eg.YAxis)
            );

            // True caps both ends.
            if (extrusion.SetOuterProfile(firstLoopCurve, true))
            {
                // Inner loops that fail to build or are not closed are skipped, so the extrusion
                // can lose holes without failing.
                for (var i = 1; i < eg.Loops.Count; i++)
                {
                    var innerCurve = BuildProfileCurve(
                        eg.Loops[i], Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

                    if (innerCurve != null && innerCurve.IsClosed)
                        extrusion.AddInnerProfile(innerCurve);
                }

                if (extrusion.IsValid)
                    return extrusion;
            }
        }

        // Fallback if analytic parametric properties fail
        return BuildExtrusionBrepFallback(eg, modelTolerance);
    }

    /// <summary>
    /// Fallback path: builds planar faces from the loops and extrudes them along the
    /// extrusion vector. The planar tolerance defaults to <see cref="DefaultTolerance"/>
    /// when none is supplied.
    /// </summary>
    private static Brep? BuildExtrusionBrepFallback(ExtrudedGeometry eg, double? modelTolerance = null)
    {
        var tolerance = modelTolerance ?? DefaultTolerance;
        var profiles = new List<Curve>();

        foreach (var loop in eg.Loops)
        {
            var curve = BuildProfileCurve(
                loop,
                ToPoint3d(eg.Origin),
                ToVector3d(eg.XAxis),
                ToVector3d(eg.YAxis)
            );

            if (curve != null)
                profiles.Add(curve);
        }

        if (profiles.Count == 0)
            return null;

        // Create combined planar Breps with an explicit tolerance.
        var faces = Brep.CreatePlanarBreps(profiles, tolerance);
        if (faces == null || faces.Length == 0)
            return null;

        // Only the path's direction and length matter to CreateExtrusion; the faces are already
        // positioned at eg.Origin.
        var path = new LineCurve(Point3d.Origin, Point3d.Origin + ToVector3d(eg.Extrusion));
        var finalBrep = new Brep();

        foreach (var faceBrep in faces)
        {
            // Only the first face of each planar Brep is extruded.
            if (faceBrep.Faces.Count > 0)
            {
                var extruded = faceBrep.Faces[0].CreateExtrusion(path, true);
                if (extruded != null)
                    finalBrep.Append(extruded);
            }
        }

        return finalBrep.Faces.Count > 0 ? finalBrep : null;
    }

    /// <summary>
    /// Builds a closed profile PolyCurve from an ordered vertex loop, preserving
    /// per-vertex bulge as arc or line segments.
    /// </summary>
    private static Curve? BuildProfileCurve(
        IReadOnlyList<ProfileVertex> vertices,
        Point3d origin,
        Vector3d xAxis,
        Vector3d yAxis)
    {
        var n = vertices?.Count ?? 0;
        // Fewer than two vertices cannot form a segment.
        if (n < 2)
            return null;

        var polycurve = new PolyCurve();

        for (var i = 0; i < n; i++)
        {
            var a = vertices![i];
            // Wrapping to index 0 adds the closing segment from the last vertex back to the first.
            var b = vertices[(i + 1) % n];
            var ptA = ProjectVertex(a.U, a.V, origin, xAxis, yAxis);
            var ptB = ProjectVertex(b.U, b.V, origin, xAxis, yAxis);

            // Skips zero-length segments, such as a loop that repeats its first vertex at the end.
            if (ptA.DistanceTo(ptB) < 1e-9)
                continue;

            // The bulge belongs to the segment starting at vertex a.
            if (Math.Abs(a.Bulge) < 1e-9)
            {
                polycurve.Append(new LineCurve(ptA, ptB));
                continue;
            }

            var du = b.U - a.U;
            var dv = b.V - a.V;
            var len = Math.Sqrt(du * du + dv * dv);
            var normU = -dv / len;
            var normV = du / len;

            // The midpoint is offset by bulge × half-chord along the left-hand normal of a→b.
            // Example: a=(0,0), b=(2,0), bulge 1 gives len 2, normal (0,1) and mid point (1,1), a
            // semicircle of radius 1. Negative bulge bends to the right.
            var mu = (a.U + b.U) / 2d + normU * (len / 2d * a.Bulge);
            var mv = (a.V + b.V) / 2d + normV * (len / 2d * a.Bulge);

            // Collinear points give an invalid arc, which falls back to a straight segment.
            var arc = new Arc(ptA, ProjectVertex(mu, mv, origin, xAxis, yAxis), ptB);
            if (arc.IsValid)
                polycurve.Append(new ArcCurve(arc));
            else
                polycurve.Append(new LineCurve(ptA, ptB));
        }

        // Every segment was degenerate.
        if (polycurve.SpanCount == 0)
            return null;

        // Closes any small gap left by skipped or rounded segments.
        polycurve.MakeClosed(1e-6);
        return polycurve;
    }

    private static Point3d ProjectVertex(double u, double v, Point3d origin, Vector3d xAxis, Vector3d yAxis)
        => origin + xAxis * u + yAxis * v;

    /// <summary>
    /// Builds an indexed Rhino Mesh with double-precision vertices from shared indexed buffers.
    /// Triangles and quads are kept as-is; larger polygons and polygons with holes are triangulated.
    /// </summary>
    public static Mesh? BuildMesh(IReadOnlyList<Vector3> vertices, IReadOnlyList<IReadOnlyList<int>> faces)
        => BuildMesh(vertices, faces, null);

    public static Mesh? BuildMesh(
        IReadOnlyList<Vector3>? vertices,
        IReadOnlyList<IReadOnlyList<int>>? faces,
        IReadOnlyDictionary<int, IReadOnlyList<IReadOnlyList<int>>>? faceHoles)
    {
        if (vertices == null || faces == null)
            return null;

        var mesh = new Mesh();
        // Coordinates stay in doubles; single precision would lose detail far from the origin.
        mesh.Vertices.UseDoublePrecisionVertices = true;

        // Face indices must lie in [0, vertices.Count); they are used directly against this array.
        var rhinoVertices = new Point3d[vertices.Count];
        for (var i = 0; i < rhinoVertices.Length; i++)
        {
            var v = vertices[i];
            rhinoVertices[i] = new Point3d(v.X, v.Y, v.Z);
        }

        mesh.Vertices.AddVertices(rhinoVertices);

        var meshFaces = new List<MeshFace>(faces.Count);

        for (var i = 0; i < faces.Count; i++)
        {
            var face = faces[i];

            // Faces with holes take this path even when they are triangles or quads.
            if (faceHoles != null && faceHoles.TryGetValue(i, out var holes) && holes.Count > 0)
            {
                CreateMeshFacesWithHoles(face, holes, rhinoVertices, meshFaces);
            }
            else if (face.Count == 3)
            {
                meshFaces.Add(new MeshFace(face[0], face[1], face[2]));
            }
            else if (face.Count == 4)
            {
                meshFaces.Add(new MeshFace(face[0], face[1], face[2], face[3]));
            }
            else if (face.Count > 4)
            {
                // Larger polygons are triangulated by ear clipping.
                CreateEarClippedMeshFaces(face, rhinoVertices, meshFaces);
            }
        }

        // Null when no faces survive, even if there are vertices.
        if (meshFaces.Count == 0)
            return null;

        mesh.Faces.AddFaces(meshFaces);
        mesh.Normals.ComputeNormals();

        return mesh;
    }

    /// <summary>
    /// Builds mesh faces for a polygon with holes by projecting the outer loop and hole vertices
    /// onto the polygon's local plane, tagging each point with its original index, and passing them
    /// to the ear-clipping library, which returns triangles relative to those indices.
    /// </summary>
    private static void CreateMeshFacesWithHoles(
        IReadOnlyList<int> outerRing,
        IReadOnlyList<IReadOnlyList<int>> holes,
        Point3d[] rhinoVertices,
        List<MeshFace> meshFaces)
    {
        // Compute stable local Newell normal
        var normal = Vector3d.Zero;
        // The Newell sum stays stable for non-convex or slightly non-planar rings.
        var n = outerRing.Count;
        for (var i = 0; i < n; i++)
        {
            var cur = rhinoVertices[outerRing[i]];
            var nxt = rhinoVertices[outerRing[(i + 1) % n]];
            normal.X += (cur.Y - nxt.Y) * (cur.Z + nxt.Z);
            normal.Y += (cur.Z - nxt.Z) * (cur.X + nxt.X);
            normal.Z += (cur.X - nxt.X) * (cur.Y + nxt.Y);
        }

        // Crossing with a reference axis not parallel to the normal yields an in-plane axis.
        var axis1 = Vector3d.CrossProduct(normal,
            Math.Abs(normal.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis);

        // A zero vector fails Unitize. This fallback triangulates the outer ring only and drops
        // the holes.
        if (!normal.Unitize() || !axis1.Unitize())
        {
            CreateEarClippedMeshFaces(outerRing, rhinoVertices, meshFaces);
            return;
        }

        // normal and axis1 are unit and perpendicular, so axis2 completes an orthonormal frame.
        // Dot products then give 2D coordinates; no origin shift is needed.
        var axis2 = Vector3d.CrossProduct(normal, axis1);

        Valdelio.Core.Meshing.EarClipper.PlanarVertex ProjectVertex(int idx)
        {
            var p = rhinoVertices[idx];
            return new Valdelio.Core.Meshing.EarClipper.PlanarVertex(
                p.X * axis1.X + p.Y * axis1.Y + p.Z * axis1.Z,
                p.X * axis2.X + p.Y * axis2.Y + p.Z * axis2.Z,
                idx
            );
        }

        var planarOuter = new List<Valdelio.Core.Meshing.EarClipper.PlanarVertex>(n);
        foreach (var idx in outerRing)
            planarOuter.Add(ProjectVertex(idx));

        var planarHoles = new List<IReadOnlyList<Valdelio.Core.Meshing.EarClipper.PlanarVertex>>(holes.Count);
        foreach (var hole in holes)
        {
            var holeCoords = new List<Valdelio.Core.Meshing.EarClipper.PlanarVertex>(hole.Count);
            foreach (var idx in hole)
                holeCoords.Add(ProjectVertex(idx));
            planarHoles.Add(holeCoords);
        }

        // Triangulate via the pure library — returns original point indices
        var triangles = Valdelio.Core.Meshing.EarClipper.TriangulateWithHoles(
            planarOuter, planarHoles);

        // An empty result falls back to the outer ring without holes.
        if (triangles.Count == 0)
        {
            CreateEarClippedMeshFaces(outerRing, rhinoVertices, meshFaces);
            return;
        }

        // These indices are already mesh vertex indices, unlike the ring-relative ones in
        // CreateEarClippedMeshFaces.
        foreach (var tri in triangles)
            meshFaces.Add(new MeshFace(tri[0], tri[1], tri[2]));
    }

    /// <summary>
    /// Triangulates a single planar polygon via the pure library: projects to 2D along the
    /// computed local normal, runs ear-clipping, and maps triangles back to original
    /// vertex indices. Falls back to fan triangulation only if the normal is degenerate.
    /// </summary>
    private static void CreateEarClippedMeshFaces(
        IReadOnlyList<int> ring,
        Point3d[] rhinoVertices,
        List<MeshFace> meshFaces)
    {
        var n = ring.Count;

        // Compute planar normal via Newell's method
        var normal = Vector3d.Zero;
        for (var i = 0; i < n; i++)
        {
            var cur = rhinoVertices[ring[i]];
            var nxt = rhinoVertices[ring[(i + 1) % n]];
            normal.X += (cur.Y - nxt.Y) * (cur.Z + nxt.Z);
            normal.Y += (cur.Z - nxt.Z) * (cur.X + nxt.X);
            normal.Z += (cur.X - nxt.X) * (cur.Y + nxt.Y);
        }

        var axis1 = Vector3d.CrossProduct(normal,
            Math.Abs(normal.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis);

        if (!normal.Unitize() || !axis1.Unitize())
        {
            // Fan from ring[0]. For n=5 this gives (0,1,2), (0,2,3), (0,3,4), which is n−2
            // triangles.
            for (var i = 1; i + 1 < n; i++)
                meshFaces.Add(new MeshFace(ring[0], ring[i], ring[i + 1]));
            return;
        }

        var axis2 = Vector3d.CrossProduct(normal, axis1);

        var ux = new double[n];
        var vy = new double[n];

        for (var i = 0; i < n; i++)
        {
            var p = rhinoVertices[ring[i]];
            ux[i] = p.X * axis1.X + p.Y * axis1.Y + p.Z * axis1.Z;
            vy[i] = p.X * axis2.X + p.Y * axis2.Y + p.Z * axis2.Z;
        }

        // Triangulate via the pure library — indices are relative to the ring
        var triangles = Valdelio.Core.Meshing.EarClipper.Triangulate(ux, vy);

        // The library returns positions within ring; map them back to mesh vertex indices.
        foreach (var tri in triangles)
            meshFaces.Add(new MeshFace(ring[tri[0]], ring[tri[1]], ring[tri[2]]));
    }

    /// <summary>
    /// The tolerance an IFC deferred geometry is built with: the given model tolerance
    /// (or <see cref="DefaultTolerance"/> when none is given) divided by
    /// <see cref="IfcDeferredGeometry.Scale"/>. When the scale is missing or not positive,
    /// the tolerance is returned unscaled.
    /// </summary>
    public static double IfcTolerance(IfcDeferredGeometry? dg)
        => IfcTolerance(dg, null);

    public static double IfcTolerance(IfcDeferredGeometry? dg, double? modelTolerance)
    {
        var tolerance = modelTolerance ?? DefaultTolerance;
        // The negated comparison also catches NaN. Example: tolerance 0.001 with Scale 0.001 gives
        // 1.0.
        if (dg == null || !(dg.Scale > 1e-12))
            return tolerance;
        return tolerance / dg.Scale;
    }
}
