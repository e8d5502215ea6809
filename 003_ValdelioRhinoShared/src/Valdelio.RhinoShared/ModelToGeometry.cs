/*
 * Turns a structural model into Rhino display geometry: each line element becomes one straight
 * LineCurve, and area elements become meshes, one per section property. Both methods return an
 * empty list for a null model and skip elements that cannot form valid geometry rather than
 * failing.
 */
using System.Collections.Generic;
using System.Linq;

using Valdelio.Core.Geometry;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Rhino.Geometry;

namespace Valdelio.RhinoShared
{
    public static class ModelToGeometry
    {
        public static List<Curve> BeamCurves(StructuralModel model)
        {
            List<Curve> result = new List<Curve>();
            if (model == null) return result;
            foreach (Element element in model.LineElements)
            {
                if (element.Nodes.Count < 2) continue;
                // Only the first and last nodes are used, so any intermediate nodes of a line
                // element are ignored and the curve is always straight.
                Point3d start = ToP(element.Nodes[0].Position);
                Point3d end = ToP(element.Nodes[element.Nodes.Count - 1].Position);
                // Coincident end points would make a degenerate line, so elements no longer than
                // 1e-9 are dropped.
                if (start.DistanceTo(end) <= 1.0e-9) continue;
                result.Add(new LineCurve(start, end));
            }
            return result;
        }

        public static List<Mesh> ShellMeshes(StructuralModel model)
        {
            List<Mesh> result = new List<Mesh>();
            if (model == null) return result;
            // Grouping by Property gives one mesh per section property; elements with a null
            // property form their own group.
            IEnumerable<IGrouping<SectionProperty, Element>> groups = model.AreaElements
                .Where((Element element) => element.Nodes.Count >= 3)
                .GroupBy((Element element) => element.Property);
            foreach (IGrouping<SectionProperty, Element> group in groups)
            {
                Mesh mesh = new Mesh();
                // Maps node Id to vertex index within the current mesh, so a node shared by
                // adjacent elements becomes a single vertex; a node used in two groups is added to
                // each group's mesh.
                Dictionary<int, int> vertexIndex = new Dictionary<int, int>();
                foreach (Element element in group)
                {
                    List<int> corners = element.Nodes
                        .Select((Node node) =>
                        {
                            int index;
                            if (vertexIndex.TryGetValue(node.Id, out index)) return index;
                            vertexIndex[node.Id] = mesh.Vertices.Count;
                            mesh.Vertices.Add(ToP(node.Position));
                            return vertexIndex[node.Id];
                        })
                        .ToList();
                    if (corners.Count == 3) mesh.Faces.AddFace(corners[0], corners[1], corners[2]);
                    else if (corners.Count == 4) mesh.Faces.AddFace(corners[0], corners[1], corners[2], corners[3]);
                    else
                    {
                        // Polygons with more than four corners are fan-triangulated from the first
                        // corner, e.g. five corners give faces (0,1,2), (0,2,3) and (0,3,4).
                        for (int i = 1; i + 1 < corners.Count; i++) mesh.Faces.AddFace(corners[0], corners[i], corners[i + 1]);
                    }
                }
                if (mesh.Faces.Count == 0) continue;
                mesh.Normals.ComputeNormals();
                mesh.Compact();
                result.Add(mesh);
            }
            return result;
        }

        private static Point3d ToP(Vector3 v) => new Point3d(v.X, v.Y, v.Z);
    }
}
