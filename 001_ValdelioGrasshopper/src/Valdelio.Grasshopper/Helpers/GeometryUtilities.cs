/*
 * Geometry helpers shared by the centreline and mid-surface paths. They pull vertex points out of
 * meshes and brep-like geometry, turn such geometry into a single mesh, normalise a tolerance
 * value and find a display label for an input item. Breps, extrusions and surfaces are all handled
 * through a Brep, and other geometry types give an empty point list or a null mesh.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using Localization;

namespace Valdelio.Grasshopper.Helpers
{
    internal static class GeometryUtilities
    {
        /// <summary>
        /// Brep vertices are topological corners, not control or mesh points, so a box gives 8
        /// points. Mesh vertices are returned as stored, widened from single-precision Point3f.
        /// </summary>
        public static List<Point3d> GetVertexPoints(GeometryBase geometry)
        {
            List<Point3d> list = new List<Point3d>();
            switch (geometry)
            {
                case Mesh mesh:
                    foreach (Point3f point3f in mesh.Vertices)
                    {
                        list.Add(point3f);
                    }
                    return list;
                case Brep brep:
                    foreach (BrepVertex vertex in brep.Vertices)
                    {
                        list.Add(vertex.Location);
                    }
                    return list;
                case Extrusion extrusion:
                {
                    // Extrusions and surfaces are first converted to breps; a null conversion
                    // leaves the list empty.
                    Brep brep = extrusion.ToBrep();
                    if (brep != null)
                    {
                        foreach (BrepVertex vertex in brep.Vertices)
                        {
                            list.Add(vertex.Location);
                        }
                    }
                    return list;
                }
                case Surface surface:
                {
                    Brep brep = surface.ToBrep();
                    if (brep != null)
                    {
                        foreach (BrepVertex vertex in brep.Vertices)
                        {
                            list.Add(vertex.Location);
                        }
                    }
                    return list;
                }
                default:
                    return list;
            }
        }

        public static Mesh ConvertToMesh(GeometryBase geometry)
        {
            // Meshes are returned directly, without remeshing.
            if (geometry is Mesh mesh)
            {
                return mesh;
            }

            Brep brep = geometry as Brep
                        ?? (geometry as Extrusion)?.ToBrep()
                        ?? (geometry as Surface)?.ToBrep();
            if (brep == null)
            {
                return null;
            }

            try
            {
                // Coarse parameters keep the face count low. Every non-null piece is appended into
                // one mesh, and a result with no faces counts as failure.
                Mesh[] pieces = Mesh.CreateFromBrep(brep, MeshingParameters.Coarse);
                if (pieces == null)
                {
                    return null;
                }

                Mesh joined = new Mesh();
                foreach (Mesh piece in pieces)
                {
                    if (piece != null)
                    {
                        joined.Append(piece);
                    }
                }

                return joined.Faces.Count > 0 ? joined : null;
            }
            catch
            {
                // Any meshing exception becomes a null result, which callers count as a failed
                // item.
                return null;
            }
        }

        /// <summary>
        /// Zero, negative and NaN values all fail the value &gt; 0 test, so each becomes 1.0. A
        /// value of 0.5 passes through unchanged.
        /// </summary>
        public static double PositiveOrDefault(double value)
        {
            return value > 0 ? value : 1.0;
        }

        /// <summary>
        /// Labels are looked up in this order: the referenced Rhino object's user strings for four
        /// keys in turn, then its object name, then a fallback prefix followed by the index (index
        /// 3 gives the prefix plus "3"). Only objects found in the active document can supply the
        /// first two. Any exception during lookup falls through to the fallback.
        /// </summary>
        public static string GetObjectName(IGH_GeometricGoo goo, int index)
        {
            try
            {
                // Guid.Empty means the goo carries no document reference, so the lookup is
                // skipped.
                Guid id = goo?.ReferenceID ?? Guid.Empty;
                if (id != Guid.Empty)
                {
                    var obj = Rhino.RhinoDoc.ActiveDoc?.Objects.Find(id);
                    if (obj != null)
                    {
                        string[] keys = { StringTable.TextValue127(), StringTable.TextValue128(), StringTable.TextValue129(), StringTable.TextValue130() };
                        foreach (string k in keys)
                        {
                            // The first key with a non-blank value wins.
                            string value = obj.Attributes.GetUserString(k);
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                return value;
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(obj.Attributes.Name))
                        {
                            return obj.Attributes.Name;
                        }
                    }
                }
            }
            catch
            {
            }

            return StringTable.TextValue131() + index;
        }
    }
}
