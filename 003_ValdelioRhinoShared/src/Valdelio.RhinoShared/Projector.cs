using System.Collections.Generic;
using Valdelio.Core.Geometry;
using Rhino.Geometry;
using Rhino;

namespace Valdelio.RhinoShared;

/// <summary>
/// Projects points and the control points / vertices of geometry onto the targets of a
/// <see cref="ProjectionIndex"/>.
/// </summary>
public static class Projector
{
    /// <summary>The nearest projection of <paramref name="p"/> within <paramref name="tolerance"/>, or <paramref name="p"/> itself.</summary>
    public static Point3d ProjectPoint(Point3d p, ProjectionIndex index, Vector3d? direction, double tolerance)
        => ProjectPoint(p, index, direction, tolerance, out _);

    /// <summary>
    /// Only results within tolerance count, and ties keep the first candidate. moved is false when
    /// the nearest projection lies within ZeroTolerance of p.
    /// </summary>
    public static Point3d ProjectPoint(Point3d p, ProjectionIndex index, Vector3d? direction, double tolerance, out bool moved)
    {
        double best = double.MaxValue;
        var bestPt = p;
        bool found = false;

        foreach (var t in index.Candidates(p))
        {
            if (t.TryProject(p, direction, tolerance, out var cp, out double dist) && dist <= tolerance && dist < best)
            {
                best = dist; bestPt = cp; found = true;
            }
        }

        moved = found && bestPt.DistanceTo(p) > RhinoMath.ZeroTolerance;
        return found ? bestPt : p;
    }

    /// <summary>
    /// Returns a copy of <paramref name="geometry"/> whose control points or vertices have been
    /// projected. The source is left untouched: the caller owns the replacement.
    /// Returns <paramref name="geometry"/> unchanged for geometry types this does not handle.
    /// </summary>
    public static GeometryBase ProjectControlPoints(GeometryBase geometry, ProjectionIndex index, Vector3d? direction, double tolerance)
        => ProjectControlPoints(geometry, index, direction, tolerance, out _);

    /// <param name="changed">True when the returned geometry is positionally different (some point moved).</param>
    public static GeometryBase ProjectControlPoints(GeometryBase geometry, ProjectionIndex index, Vector3d? direction, double tolerance, out bool changed)
    {
        changed = false;
        switch (geometry)
        {
            case Point pt:
                return new Point(ProjectPoint(pt.Location, index, direction, tolerance, out changed));
            case Curve c:
                return ProjectCurve(c, index, direction, tolerance, ref changed);
            case Brep b:
                return ProjectBrep(b, index, direction, tolerance, ref changed);
            case Surface s:
                // Convert first: control points are edited on a NurbsSurface.
                return ProjectNurbsSurface(s.ToNurbsSurface(), index, direction, tolerance, ref changed) ?? geometry;
            case Mesh m:
                return ProjectMesh(m, index, direction, tolerance, ref changed);
            default:
                return geometry;
        }
    }

    private static Curve ProjectCurve(Curve c, ProjectionIndex index, Vector3d? direction, double tolerance, ref bool changed)
    {
        // Any curve that is a polyline comes back as a PolylineCurve, whatever its original type.
        if (c.TryGetPolyline(out var pl))
        {
            var projected = new Polyline(pl.Count);
            foreach (var pt in pl)
            {
                projected.Add(ProjectPoint(pt, index, direction, tolerance, out var moved));
                changed |= moved;
            }

            return new PolylineCurve(projected);
        }

        var nurbs = c.ToNurbsCurve();
        if (nurbs == null)
        {
            return c;
        }

        // Edited on a duplicate; weights are kept and only locations move.
        nurbs = (NurbsCurve)nurbs.Duplicate();
        for (var i = 0; i < nurbs.Points.Count; i++)
        {
            var cp = nurbs.Points[i];
            var q = ProjectPoint(cp.Location, index, direction, tolerance, out var moved);
            changed |= moved;
            nurbs.Points.SetPoint(i, q, cp.Weight);
        }

        return nurbs;
    }

    private static Surface ProjectNurbsSurface(NurbsSurface? s, ProjectionIndex index, Vector3d? direction, double tolerance, ref bool changed)
    {
        if (s == null)
        {
            // Callers test for null.
            return null!;
        }

        s = (NurbsSurface)s.Duplicate();
        for (var iu = 0; iu < s.Points.CountU; iu++)
        {
            for (var iv = 0; iv < s.Points.CountV; iv++)
            {
                var cp = s.Points.GetControlPoint(iu, iv);
                var q = ProjectPoint(cp.Location, index, direction, tolerance, out var moved);
                changed |= moved;
                s.Points.SetControlPoint(iu, iv, new ControlPoint(q, cp.Weight));
            }
        }

        return s;
    }

    private static GeometryBase ProjectBrep(Brep b, ProjectionIndex index, Vector3d? direction, double tolerance, ref bool changed)
    {
        // Only untrimmed breps get per-face control-point edits; trimmed faces are
        // returned untouched so trimming boundaries are never invalidated.
        foreach (var face in b.Faces)
        {
            // One trimmed face returns the whole brep unchanged, with changed left false.
            if (!face.IsSurface)
            {
                return b;
            }
        }

        var faces = new List<Brep>();
        foreach (var face in b.Faces)
        {
            var src = face.UnderlyingSurface().ToNurbsSurface();
            var proj = ProjectNurbsSurface(src, index, direction, tolerance, ref changed);
            var brep = proj == null ? null : Brep.CreateFromSurface(proj);
            if (brep != null)
            {
                faces.Add(brep);
            }
        }

        if (faces.Count == 0)
        {
            return b;
        }

        // One face -> that brep itself; several -> joined back into a single brep.
        if (faces.Count == 1)
        {
            return faces[0];
        }

        // The join tolerance is fixed and does not follow the projection tolerance.
        var joined = Brep.JoinBreps(faces, 1e-6);
        if (joined is { Length: 1 })
        {
            return joined[0];
        }

        // Joining gave several pieces or none, so they are appended into one brep that may be
        // disjoint.
        var merged = new Brep();
        foreach (var piece in (IEnumerable<Brep>?)joined ?? faces)
        {
            merged.Append(piece);
        }

        return merged;
    }

    private static Mesh ProjectMesh(Mesh m, ProjectionIndex index, Vector3d? direction, double tolerance, ref bool changed)
    {
        var dup = m.DuplicateMesh();
        for (var i = 0; i < dup.Vertices.Count; i++)
        {
            var q = ProjectPoint(new Point3d(dup.Vertices[i]), index, direction, tolerance, out var moved);
            changed |= moved;
            dup.Vertices.SetVertex(i, q.X, q.Y, q.Z);
        }

        // Normals are rebuilt because vertices moved.
        dup.RebuildNormals();
        return dup;
    }
}
