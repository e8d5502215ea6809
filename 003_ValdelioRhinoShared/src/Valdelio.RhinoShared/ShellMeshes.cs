using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Rhino.Geometry;
using RhinoMesh = Rhino.Geometry.Mesh;

namespace Valdelio.RhinoShared;

/// <summary>
/// Builds display meshes for the shell elements of a structural model. Triangles and quads go in
/// directly, larger polygons are fanned; vertices are shared via node id.
/// </summary>
public static class ShellMeshes
{
    /// <summary>
    /// One mesh per section property, ordered by property name. Empty when the model has no
    /// shells with geometry.
    /// </summary>
    public static List<RhinoMesh> PerProperty(StructuralModel model, out List<string> propertyNames)
    {
        var meshes = new List<RhinoMesh>();
        propertyNames = new List<string>();
        // Every area element must be a ShellElement; Cast throws otherwise.
        foreach (var group in model.AreaElements.Cast<ShellElement>()
                     .GroupBy(s => s.Property)
                     .OrderBy(g => g.Key?.Name, StringComparer.OrdinalIgnoreCase))
        {
            var mesh = Build(group);
            // Names are added only alongside a mesh so both lists stay index-aligned.
            if (mesh != null)
            {
                meshes.Add(mesh);
                propertyNames.Add(group.Key?.Name ?? "Shell");
            }
        }

        return meshes;
    }

    public static RhinoMesh? Build(IEnumerable<ShellElement> shells)
    {
        var points = new List<Point3d>();
        var faces = new List<MeshFace>();
        // Maps node id to vertex index so shells sharing a node share one vertex.
        var index = new Dictionary<int, int>();
        foreach (var shell in shells)
        {
            var nodes = shell.Nodes;
            if (nodes.Count == 3)
            {
                faces.Add(new MeshFace(Vertex(nodes[0]), Vertex(nodes[1]), Vertex(nodes[2])));
            }
            else if (nodes.Count == 4)
            {
                faces.Add(new MeshFace(Vertex(nodes[0]), Vertex(nodes[1]), Vertex(nodes[2]), Vertex(nodes[3])));
            }
            else
            {
                // Polygon: fan from the first node.
                for (var i = 1; i + 1 < nodes.Count; i++)
                {
                    faces.Add(new MeshFace(Vertex(nodes[0]), Vertex(nodes[i]), Vertex(nodes[i + 1])));
                }
            }
        }

        if (faces.Count == 0)
        {
            return null;
        }

        var mesh = SurfaceMeshBuilder.BuildMesh(points, faces);
        mesh.Compact();
        return mesh;

        // The first node seen with an id fixes its position; later nodes with that id reuse it.
        int Vertex(Core.Geometry.Node n)
        {
            if (index.TryGetValue(n.Id, out var i))
            {
                return i;
            }

            i = points.Count;
            points.Add(new Point3d(n.Position.X, n.Position.Y, n.Position.Z));
            index[n.Id] = i;
            return i;
        }
    }
}
