using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace Valdelio.RhinoShared;

/// <summary>
/// Stufe 6: classifies each analytical element role-driven --- curve -> beam, area -> shell ---
/// and assembles a Core StructuralModel: welded nodes, one material/section property per section/thickness and
/// material, and one finite element per curve segment / area face.
/// </summary>
public static class AnalyticalModelAssembler
{
    public sealed class Result
    {
        public StructuralModel Model = null!;             // initialised to a named, empty model by Assemble()

        public int Nodes;
        public int Beams;
        public int Shells;
        public int BeamsWithoutSection;
        public int AreasWithoutThickness;

        private readonly List<string> _log = new List<string>();
        public List<string> Log => _log;
    }

    /// <param name="elements">analytical elements; null entries are skipped.</param>
    /// <param name="tolerance">welding tolerance in model units; the cell size of the spatial hash is at least 1e-6.</param>
    public static Result Assemble(IEnumerable<AnalyticalModelBuilder.AnalyticalElement>? elements, string name, double tolerance = 1.0)
    {
        var result = new Result { Model = new StructuralModel(string.IsNullOrWhiteSpace(name) ? "Analytisches Modell" : name) };
        // With null input, the result is a named empty model with zero counts and an empty log.
        if (elements == null) return result;

        double tol = Math.Max(tolerance, 1e-6);
        // spatial hash: cell key = floor(pt / tol) per component; coincidence is tested over the 27 neighbouring cells
        var grid = new Dictionary<long, List<Node>>();
        int nodeCounter = 0;

        // properties, de-duplicated: one per (section / thickness / type) + material
        var materials     = new Dictionary<string, Material>(StringComparer.Ordinal);
        var sectionProps  = new Dictionary<string, BeamSectionProperty>(StringComparer.Ordinal);
        var shellProps    = new Dictionary<string, ShellSectionProperty>(StringComparer.Ordinal);
        int matCounter = 0, propCounter = 0, elementCounter = 0;

        Node GetOrAddNode(Point3d p)
        {
            // Cell coordinates are floor(coordinate / tol); with tol = 1, x = 2.5 falls in cell 2.
            // A point within tol of p is at most one cell away on each axis, so the 27
            // neighbouring cells cover every candidate.
            long cx = (long)Math.Floor(p.X / tol), cy = (long)Math.Floor(p.Y / tol), cz = (long)Math.Floor(p.Z / tol);
            for (long dx = -1; dx <= 1; dx++)
            for (long dy = -1; dy <= 1; dy++)
            for (long dz = -1; dz <= 1; dz++)
                if (grid.TryGetValue(HashCellKey(cx + dx, cy + dy, cz + dz), out var bucket))
                    foreach (var ex in bucket)
                    {
                        double ddx = ex.Position.X - p.X, ddy = ex.Position.Y - p.Y, ddz = ex.Position.Z - p.Z;
                        // The test uses the caller's tolerance, while cells are sized by the
                        // clamped tol; with the default 1.0, points up to 1.0 apart share one
                        // node.
                        if (ddx * ddx + ddy * ddy + ddz * ddz <= tolerance * tolerance) return ex;
                    }
            var node = result.Model.Add(new Node(++nodeCounter, p.X, p.Y, p.Z));
            // A new node is filed only in its own cell. Keys of different cells can collide and
            // share a bucket; the distance test above still decides coincidence.
            long k = HashCellKey(cx, cy, cz);
            if (!grid.TryGetValue(k, out var list)) { list = new List<Node>(); grid[k] = list; }
            list.Add(node);
            return node;
        }

        Material GetOrAddMaterial(SolidAssignment? a)
        {
            Material m = (a?.Property as SolidProperty)?.Material ?? null!;
            string mKey = m?.Name ?? "∅";
            if (materials.TryGetValue(mKey, out var existing))
                return existing;
            Material created;
            if (m == null)
                created = result.Model.Add(new Material(++matCounter, "∅", 1.0, 0.2, 0.0, MaterialType.Other));
            else
                created = result.Model.Add(new Material(++matCounter, m.Name, m.YoungsModulus, m.PoissonsRatio, m.Density, m.Type));
            materials[mKey] = created;
            return created;
        }

        BeamSectionProperty GetOrAddBeamSection(SolidAssignment? a)
        {
            var sp = (a?.Property as SolidProperty);
            var mat = GetOrAddMaterial(a);
            // The NUL separator keeps pairs such as ("A", "BC") and ("AB", "C") from producing the
            // same key.
            string key = (sp?.Section?.Designation ?? sp?.TypeLabel ?? "Stab") + "\0" + mat.Name;
            return sectionProps.TryGetValue(key, out var p)
                ? p
                : sectionProps[key] = result.Model.Add(new BeamSectionProperty(++propCounter, sp?.Section?.Designation ?? sp?.TypeLabel ?? "Stab", mat, sp?.Section));
        }

        ShellSectionProperty GetOrAddShellSection(SolidAssignment? a, double thickness)
        {
            var mat = GetOrAddMaterial(a);
            double t = thickness > 0 ? thickness : 0.0;
            // Thicknesses that agree to four decimals share one property; 0.20001 and 0.2 both
            // give "0.2". Non-positive input is stored as 0.
            string key = t.ToString("0.0###") + "\0" + mat.Name;
            return shellProps.TryGetValue(key, out var p)
                ? p
                : shellProps[key] = result.Model.Add(new ShellSectionProperty(++propCounter,
                    t > 0 ? $"Schale {t:0.0#}" : "Schale", mat, t));
        }

        foreach (var ae in elements)
        {
            if (ae == null) continue;
            // An element with both an axis and an area becomes beams only.
            if (ae.Axis != null)
            {
                var bp = GetOrAddBeamSection(ae.Source);
                // This is counted per beam element, so a four-segment polyline without a section
                // adds four.
                bool noSection = bp.Section == null;
                foreach (var (a, b) in CurveSegments(ae.Axis))
                {
                    var n1 = GetOrAddNode(a); var n2 = GetOrAddNode(b);
                    // A segment shorter than the welding distance collapses to one node and is
                    // dropped without being counted. A closed non-polyline curve ends here too,
                    // because its start and end coincide.
                    if (ReferenceEquals(n1, n2)) continue; // zero-length segment after welding
                    result.Model.Add(new BeamElement(++elementCounter, n1, n2, bp));
                    ++result.Beams;
                    if (noSection) ++result.BeamsWithoutSection;
                }
            }
            else if (ae.HasArea)
            {
                var shProp = GetOrAddShellSection(ae.Source, ae.Thickness);
                // This counts areas, not the shell elements they produce.
                if (ae.Thickness <= 0) ++result.AreasWithoutThickness;
                // Passing GetOrAddNode lets shell corners weld with beam end nodes into one shared
                // node set.
                result.Shells += AddShells(result.Model, ae, shProp, GetOrAddNode, ref elementCounter);
            }
        }

        // Node ids start at 1 and are never reused, so the counter equals the number of nodes
        // added.
        result.Nodes = nodeCounter;

        var log = result.Log;
        log.Add($"Modell übernommen: {result.Nodes:N0} Knoten, {result.Beams:N0} Stabelemente, {result.Shells:N0} Schalenelemente · {result.Model.Materials.Count} Materialien, {result.Model.Properties.Count} Eigenschaften");
        if (result.BeamsWithoutSection > 0)
            log.Add($"  Hinweis: {result.BeamsWithoutSection:N0} Stabelemente ohne Profilzuordnung übernommen (Eigenschaft = Material + Linientyp) – sie lassen sich in Stufe 7 bemessen, wenn ein Profil zugewiesen ist.");
        if (result.AreasWithoutThickness > 0)
            log.Add($"  Hinweis: {result.AreasWithoutThickness:N0} Flächen ohne Dickenzuordnung mit Standarddicke übernommen.");
        return result;
    }

    /// <summary>Adds the shell elements of an <see cref="AnalyticalModelBuilder.AnalyticalElement"/>: one element for a 3- or 4-corner boundary, otherwise one per non-degenerate mesh face; returns the number added.</summary>
    private static int AddShells(StructuralModel model, AnalyticalModelBuilder.AnalyticalElement ae, ShellSectionProperty prop, Func<Point3d, Node> welded, ref int counter)
    {
        var mesh = ae.AreaMesh;
        // A supplied AreaMesh takes precedence, and Area is only meshed when AreaMesh is null.
        if (mesh == null && ae.Area != null)
        {
            var poly = PlanarQuadBoundary(ae.Area);
            if (poly != null)
            {
                var nodes = poly.Select(welded).ToArray();
                model.Add(new ShellElement(++counter, nodes, prop));
                return 1;
            }
            mesh = ShellMesh(ae.Area);
        }
        if (mesh == null) return 0;
        int n = 0;
        for (int i = 0; i < mesh.Faces.Count; i++)
        {
            var f = mesh.Faces[i];
            Node[] faceNodes = f.IsQuad
                ? new[] { welded(mesh.Vertices[f.A]), welded(mesh.Vertices[f.B]), welded(mesh.Vertices[f.C]), welded(mesh.Vertices[f.D]) }
                : new[] { welded(mesh.Vertices[f.A]), welded(mesh.Vertices[f.B]), welded(mesh.Vertices[f.C]) };
            if (faceNodes.Distinct().Count() == faceNodes.Length)           // skip degenerate (repeated-vertex) faces
            {
                model.Add(new ShellElement(++counter, faceNodes, prop));
                ++n;
            }
        }
        return n;
    }

    /// <summary>A single face bounded by one closed 3- or 4-point polyline loop yields its corner points, emitted as one shell --- no triangulation artefact. Everything else returns null and falls back to the mesh path.</summary>
    private static List<Point3d>? PlanarQuadBoundary(Brep? brep)
    {
        if (brep == null || brep.Faces.Count != 1 || brep.Faces[0].Loops.Count != 1) return null;
        var c = brep.Faces[0].Loops[0].To3dCurve();
        if (c == null || !c.TryGetPolyline(out var poly) || !poly.IsClosed) return null;
        // A closed quad returns five points, so k = 4.
        int k = poly.Count - 1;                                            // TryGetPolyline repeats the closing vertex
        if (k < 3 || k > 4) return null;
        var pts = new List<Point3d>(k);
        for (int i = 0; i < k; i++) pts.Add(poly[i]);
        return pts;
    }

    /// <summary>Mesh of a shell face set; null when meshing delivers nothing usable.</summary>
    private static Mesh? ShellMesh(Brep? brep)
    {
        if (brep == null) return null;
        try
        {
            // Any meshing exception yields null, and the area then contributes no shells.
            var meshes = Mesh.CreateFromBrep(brep, MeshingParameters.Coarse);
            if (meshes == null) return null;
            var combined = new Mesh();
            foreach (var m in meshes) if (m != null) combined.Append(m);
            return combined.Faces.Count > 0 ? combined : null;
        }
        catch { return null; }
    }

    /// <summary>A curve as a chain of point pairs: its segments for polyline curves (bends stay nodes), the single start–end chord otherwise.</summary>
    private static IEnumerable<(Point3d, Point3d)> CurveSegments(Curve c)
    {
        // Non-polyline curves such as arcs become a single start–end chord, so their curvature is
        // not kept.
        if (c is PolylineCurve pl && pl.PointCount > 2)
        {
            for (int i = 1; i < pl.PointCount; i++)
                yield return (pl.Point(i - 1), pl.Point(i));
        }
        else yield return (c.PointAtStart, c.PointAtEnd);
    }

    /// <summary>Hash key of a spatial-hash cell from its three cell coordinates.</summary>
    internal static long HashCellKey(long x, long y, long z) => x * 73856093L ^ y * 19349663L ^ z * 83492791L;
}
