/*
 * Collects beams, surface outlines and points from Rhino geometry and passes them, with an
 * existing model, to StructuralModel.FromGeometry. Curves become straight beam segments, and each
 * brep or surface face contributes its outer loop as a point outline. Each mesh face becomes a
 * three- or four-corner outline, and points and point-cloud members are taken as they are. A
 * non-positive tolerance falls back to 1e-3.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Valdelio.Core.Geometry;
using Valdelio.Core.StructuralModels;

namespace Valdelio.RhinoShared;

/// <summary>
/// Converts scene geometry (polylines, NURBS curves, polysurfaces, meshes, points)
/// into a <see cref="StructuralModel"/>.
/// </summary>
public static class GeometryModelConverter
{
    public static StructuralModel ToModel(IEnumerable<GeometryBase> geometry, StructuralModel existing, double tol)
    {
        var beams = new List<(Vector3 start, Vector3 end)>();
        var surfaces = new List<IReadOnlyList<Vector3>>();
        var points = new List<Vector3>();

        if (tol <= 0) tol = 1e-3;

        foreach (var go in geometry)
        {
            if (go == null) continue;

            // The try wraps a single item, so a conversion failure drops only that object; null
            // entries and unlisted geometry types add nothing.
            try
            {
                switch (go)
                {
                    case Curve crv:
                        AddCurve(crv, beams, tol);
                        break;
                    case Brep brep:
                        AddBrep(brep, surfaces, tol);
                        break;
                    case Surface sf:
                        // A plain surface is turned into a brep so that its outline goes through
                        // the same loop tessellation.
                        AddBrep(sf.ToBrep(), surfaces, tol);
                        break;
                    case Mesh mesh:
                        AddMesh(mesh, surfaces);
                        break;
                    case Point pt:
                        points.Add(ToVector(pt.Location));
                        break;
                    case PointCloud cloud:
                        foreach (var p in cloud)
                            points.Add(ToVector(p.Location));
                        break;
                }
            }
            catch
            {
                // Skip geometry that fails to convert
            }
        }

        return StructuralModel.FromGeometry(existing, beams, surfaces, points, 400.0, 300.0, 200.0);
    }

    private static Vector3 ToVector(Point3d p) => new Vector3(p.X, p.Y, p.Z);

    private static void AddCurve(Curve crv, List<(Vector3 start, Vector3 end)> beams, double tol)
    {
        // Preserve explicit polyline segmentation.
        if (crv.TryGetPolyline(out var pl))
        {
            // Each polyline segment becomes one beam, and segments no longer than tol are dropped,
            // so repeated vertices add no zero-length beams.
            for (int i = 0; i < pl.Count - 1; i++)
            {
                if (pl[i].DistanceTo(pl[i + 1]) > tol)
                    beams.Add((ToVector(pl[i]), ToVector(pl[i + 1])));
            }

            return;
        }

        if (crv.IsLinear(tol))
        {
            beams.Add((ToVector(crv.PointAtStart), ToVector(crv.PointAtEnd)));
            return;
        }

        // Other curves get one segment per roughly three units of length, clamped to 1..24. A
        // length of 20 gives round(6.67) = 7 divisions, so 8 parameters and 7 beams; a length of
        // 100 is capped at 24.
        int divisions = Math.Max(1, Math.Min(24, (int)Math.Round(crv.GetLength() / 3.0)));
        var ts = crv.DivideByCount(divisions, includeEnds: true);
        if (ts == null || ts.Length < 2)
        {
            beams.Add((ToVector(crv.PointAtStart), ToVector(crv.PointAtEnd)));
            return;
        }

        for (int i = 0; i < ts.Length - 1; i++)
            beams.Add((ToVector(crv.PointAt(ts[i])), ToVector(crv.PointAt(ts[i + 1]))));

        // A closed curve also gets a beam from the last division point back to the first.
        if (crv.IsClosed)
            beams.Add((ToVector(crv.PointAt(ts[ts.Length - 1])), ToVector(crv.PointAt(ts[0]))));
    }

    private static void AddBrep(Brep brep, List<IReadOnlyList<Vector3>> surfaces, double tol)
    {
        if (brep == null) return;

        foreach (var face in brep.Faces)
        {
            // Only the outer loop is used, so holes do not appear in the outline; faces yielding
            // fewer than three points are dropped.
            var loop = face.OuterLoop?.To3dCurve();
            if (loop == null) continue;

            var loopPoints = TessellateLoop(loop, tol);
            if (loopPoints.Count >= 3)
                surfaces.Add(loopPoints);
        }
    }

    private static List<Vector3> TessellateLoop(Curve crv, double tol)
    {
        var pts = new List<Vector3>();
        if (crv.TryGetPolyline(out var pl))
        {
            int count = pl.Count;
            // A last vertex within tol of the first is left out, so a square given as five points
            // yields four corners.
            if (pl.Count > 1 && pl[0].DistanceTo(pl[pl.Count - 1]) < tol)
                count = pl.Count - 1;

            for (int i = 0; i < count; i++)
                pts.Add(ToVector(pl[i]));

            return pts;
        }

        // Other loops get one point per roughly two units of length, clamped to 3..32 divisions.
        // Ends are excluded on closed curves so the seam point is not listed twice.
        int divisions = Math.Max(3, Math.Min(32, (int)Math.Round(crv.GetLength() / 2.0)));
        var ts = crv.DivideByCount(divisions, includeEnds: !crv.IsClosed);
        if (ts == null) return pts;

        foreach (var t in ts)
            pts.Add(ToVector(crv.PointAt(t)));

        return pts;
    }

    private static void AddMesh(Mesh mesh, List<IReadOnlyList<Vector3>> surfaces)
    {
        if (mesh == null) return;

        var verts = mesh.Vertices;
        foreach (var face in mesh.Faces)
        {
            // Each face becomes its own outline, and vertices shared between faces are repeated
            // rather than merged.
            var corners = new List<Vector3>(4)
            {
                ToVector(verts[face.A]),
                ToVector(verts[face.B]),
                ToVector(verts[face.C])
            };

            if (face.IsQuad)
                corners.Add(ToVector(verts[face.D]));

            surfaces.Add(corners);
        }
    }
}
