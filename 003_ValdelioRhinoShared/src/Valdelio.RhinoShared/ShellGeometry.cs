using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.StructuralModels;
using Rhino.Geometry;
using RhinoMesh = Rhino.Geometry.Mesh;

namespace Valdelio.RhinoShared;

/// <summary>
/// Reconstructs Rhino geometry for recorded shell assignments.
/// </summary>
public static class ShellGeometry
{
    /// <summary>
    /// The assignment's own geometry reflected back into Rhino: the exact source mesh when it was a
    /// MeshGeometry, otherwise the boundary loop as a closed PolylineCurve.
    /// </summary>
    public static GeometryBase? ToRhino(SurfaceAssignment? sa)
    {
        if (sa == null)
        {
            return null;
        }

        var mesh = ToMesh(sa);
        // The source mesh takes precedence; the boundary curve is used only when the geometry is
        // not a MeshGeometry or has no faces.
        return mesh != null ? (GeometryBase)mesh : BoundaryCurve(sa);
    }

    public static RhinoMesh? ToMesh(SurfaceAssignment? sa)
    {
        if (sa?.Geometry is not MeshGeometry m || m.Faces.Count == 0)
        {
            return null;
        }

        var mesh = new RhinoMesh();
        foreach (var v in m.Vertices)
        {
            mesh.Vertices.Add(v.X, v.Y, v.Z);
        }

        // Triangles/quads go in directly; larger polygons are fanned from their first vertex.
        foreach (var face in m.Faces)
        {
            if (face.Count == 3)
            {
                mesh.Faces.AddFace(face[0], face[1], face[2]);
            }
            else if (face.Count == 4)
            {
                mesh.Faces.AddFace(face[0], face[1], face[2], face[3]);
            }
            else
            {
                // A face of n indices yields n-2 triangles, e.g. five gives 0-1-2, 0-2-3, 0-3-4.
                // Faces of fewer than three indices add nothing.
                for (var i = 1; i + 1 < face.Count; i++)
                {
                    mesh.Faces.AddFace(face[0], face[i], face[i + 1]);
                }
            }
        }

        mesh.Normals.ComputeNormals();
        // Compact drops vertices that no face references, so vertex indices may differ from the
        // source list.
        mesh.Compact();
        return mesh;
    }

    /// <summary>The boundary ring as a closed polyline (ring closed if not already), or null.</summary>
    public static PolylineCurve? BoundaryCurve(SurfaceAssignment? sa)
    {
        // Two points are enough here: A,B becomes the closed polyline A,B,A.
        if (sa?.BoundaryPoints == null || sa.BoundaryPoints.Count < 2)
        {
            return null;
        }

        var pts = sa.BoundaryPoints.Select(p => new Point3d(p.X, p.Y, p.Z)).ToList();
        // Endpoints within 1e-6 count as already closed, so no duplicate closing point is
        // appended.
        if (pts.First().DistanceTo(pts.Last()) > 1e-6)
        {
            pts.Add(pts[0]);
        }

        return new PolylineCurve(pts);
    }

    /// <summary>
    /// Every polygon of the shell as snapshot vertex rings: the exact source faces for a
    /// MeshGeometry, else the boundary loop as one ring.
    /// </summary>
    public static List<IReadOnlyList<Vector3>> FacePolygons(SurfaceAssignment? sa)
    {
        var rings = new List<IReadOnlyList<Vector3>>();
        if (sa == null)
        {
            return rings;
        }

        // An empty mesh falls through to the boundary, matching ToMesh.
        if (sa.Geometry is MeshGeometry m && m.Faces.Count > 0)
        {
            foreach (var face in m.Faces)
            {
                if (face.Count >= 3)
                {
                    rings.Add(face.Select(i => m.Vertices[i]).ToList());
                }
            }

            return rings;
        }

        // Unlike BoundaryCurve this needs three points, and the ring is returned as stored, not
        // explicitly closed.
        if (sa.BoundaryPoints is { Count: >= 3 })
        {
            rings.Add(sa.BoundaryPoints.ToList());
        }

        return rings;
    }
}
