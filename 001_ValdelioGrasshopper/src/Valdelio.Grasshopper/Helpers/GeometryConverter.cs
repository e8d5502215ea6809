/*
 * Converts Grasshopper goo into RhinoCommon breps, curves, points and meshes. The input can be
 * plain Rhino geometry or a GH_GeometryAssignment wrapper around a structural assignment object.
 * Each Try method checks for the wrapper first. A wrapper holding the matching assignment kind is
 * rebuilt from its stored coordinates and also returned as the assignment, while a wrapper of
 * another kind fails without trying plain conversion. Anything else goes through GH_Convert with
 * both primary and secondary conversion allowed, and the assignment stays null.
 * CreateBrepFromPoints and the Vector3/Point3d helpers supply the coordinate work shared by these
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Types;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Raw = Valdelio.Core.Geometry;

namespace Valdelio.Grasshopper.Helpers
{
    internal static class GeometryConverter
    {
        public static bool TryGetBrep(IGH_Goo goo, double tolerance, out Brep brep, out SurfaceAssignment assignment)
        {
            brep = null;
            assignment = null;
            if (goo is GH_GeometryAssignment wrapped)
            {
                // For a surface assignment, the assignment is returned even when no brep can be
                // built from its boundary. Callers must therefore go by the return value, not by
                // whether assignment is non-null.
                if (wrapped.Value is SurfaceAssignment surface)
                {
                    assignment = surface;
                    brep = CreateBrepFromPoints(surface.BoundaryPoints, tolerance);
                }
                return brep != null;
            }

            Brep plain = null;
            if (GH_Convert.ToBrep(goo, ref plain, GH_Conversion.Both) && plain != null)
            {
                brep = plain;
                return true;
            }

            return false;
        }

        public static bool TryGetCurve(IGH_Goo goo, out Curve curve, out CurveAssignment assignment)
        {
            curve = null;
            assignment = null;
            if (goo is GH_GeometryAssignment wrapped)
            {
                // A polyline needs at least two points. A null or shorter point list leaves curve
                // null, and the method returns false.
                if (wrapped.Value is CurveAssignment curveAssignment
                    && curveAssignment.Points != null
                    && curveAssignment.Points.Count >= 2)
                {
                    assignment = curveAssignment;
                    curve = new PolylineCurve(curveAssignment.Points.Select(ToPoint3d));
                }
                return curve != null;
            }

            Curve plain = null;
            if (GH_Convert.ToCurve(goo, ref plain, GH_Conversion.Both) && plain != null)
            {
                curve = plain;
                return true;
            }

            return false;
        }

        public static bool TryGetPoint(IGH_Goo goo, out Point3d location, out PointAssignment assignment)
        {
            // Point3d.Unset is the location whenever false is returned.
            location = Point3d.Unset;
            assignment = null;
            if (goo is GH_GeometryAssignment wrapped)
            {
                if (wrapped.Value is PointAssignment point)
                {
                    assignment = point;
                    location = ToPoint3d(point.Point);
                    return true;
                }

                return false;
            }

            Point3d pt = Point3d.Unset;
            if (GH_Convert.ToPoint3d(goo, ref pt, GH_Conversion.Both))
            {
                location = pt;
                return true;
            }

            return false;
        }

        public static bool TryGetMesh(IGH_Goo goo, out Mesh mesh, out SurfaceAssignment assignment)
        {
            mesh = null;
            assignment = null;
            if (goo is GH_GeometryAssignment wrapped)
            {
                if (wrapped.Value is SurfaceAssignment surface)
                {
                    assignment = surface;
                    // The shell geometry conversion is tried first. The boundary-point mesh below
                    // is only a fallback for when it yields null.
                    mesh = ShellGeometry.ToMesh(surface);
                    if (mesh == null && surface.BoundaryPoints != null && surface.BoundaryPoints.Count >= 3)
                    {
                        mesh = new Mesh();
                        // Double-precision vertices keep the coordinates as given instead of
                        // rounding them to single precision.
                        mesh.Vertices.UseDoublePrecisionVertices = true;
                        foreach (Raw.Vector3 point in surface.BoundaryPoints)
                        {
                            mesh.Vertices.Add(ToPoint3d(point));
                        }

                        int count = surface.BoundaryPoints.Count;
                        if (count == 3)
                        {
                            mesh.Faces.AddFace(0, 1, 2);
                        }
                        else if (count == 4)
                        {
                            mesh.Faces.AddFace(0, 1, 2, 3);
                        }
                        else
                        {
                            // More than four points are fanned from vertex 0 into count − 2
                            // triangles. For 6 points these are (0,1,2), (0,2,3), (0,3,4) and
                            // (0,4,5).
                            for (int i = 1; i + 1 < count; i++)
                            {
                                mesh.Faces.AddFace(0, i, i + 1);
                            }
                        }
                    }
                    if (mesh == null)
                    {
                        // Unlike TryGetBrep, this clears the assignment when no mesh results, so a
                        // false return always comes with a null assignment.
                        assignment = null;
                    }
                }
                return mesh != null;
            }

            Mesh plain = null;
            if (GH_Convert.ToMesh(goo, ref plain, GH_Conversion.Both) && plain != null)
            {
                mesh = plain;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a planar brep from a boundary polygon. Three or four corners go to
        /// Brep.CreateFromCornerPoints, and larger polygons become a plane trimmed by the closed
        /// outline. Returns null for a null list or fewer than 3 points, and for larger polygons
        /// whose points give a zero normal.
        /// </summary>
        public static Brep CreateBrepFromPoints(IReadOnlyList<Raw.Vector3> boundary, double tolerance)
        {
            if (boundary == null || boundary.Count < 3)
            {
                return null;
            }

            // A non-positive tolerance falls back to 0.001 for the corner-point builder.
            double tol = tolerance > 0 ? tolerance : 0.001;
            Point3d[] points = new Point3d[boundary.Count];
            for (int i = 0; i < boundary.Count; i++)
            {
                points[i] = ToPoint3d(boundary[i]);
            }

            int count = points.Length;
            // A repeated closing point is dropped so the last corner is not counted twice. For
            // example, a closed square given as 5 points becomes 4 and takes the corner-point
            // path. The count > 3 guard keeps at least three points.
            if (count > 3 && points[0].DistanceTo(points[count - 1]) <= 1e-12)
            {
                count--;
            }

            if (count == 3)
            {
                return Brep.CreateFromCornerPoints(points[0], points[1], points[2], tol);
            }

            if (count == 4)
            {
                return Brep.CreateFromCornerPoints(points[0], points[1], points[2], points[3], tol);
            }

            // Edge-by-edge sums build a normal whose length is twice the polygon area and whose
            // direction follows the winding, while cx, cy and cz total the vertices for their
            // average. For (0,0,0), (1,0,0), (1,1,0), (0,1,0), only sumXY is non-zero, at 2, so
            // the normal is +Z.
            double sumYZ = 0;
            double sumZX = 0;
            double sumXY = 0;
            double cx = 0;
            double cy = 0;
            double cz = 0;
            for (int i = 0; i < count; i++)
            {
                Point3d current = points[i];
                Point3d next = points[(i + 1) % count];
                sumYZ += (current.Y - next.Y) * (current.Z + next.Z);
                sumZX += (current.Z - next.Z) * (current.X + next.X);
                sumXY += (current.X - next.X) * (current.Y + next.Y);
                cx += current.X;
                cy += current.Y;
                cz += current.Z;
            }

            Vector3d normal = new Vector3d(sumYZ, sumZX, sumXY);
            // Unitize fails on a zero vector, which is what collinear or fully degenerate outlines
            // produce.
            if (!normal.Unitize())
            {
                return null;
            }

            // The plane passes through the vertex average, which lies in the polygon's plane when
            // the points are coplanar.
            Plane plane = new Plane(new Point3d(cx / count, cy / count, cz / count), normal);
            Polyline outline = new Polyline(points.Take(count));
            // The first point is repeated so that the trimming curve is closed.
            outline.Add(outline[0]);
            return Brep.CreateTrimmedPlane(plane, outline.ToPolylineCurve());
        }

        /// <summary>
        /// These are plain component-wise copies between the core Vector3 type and Rhino points; no
        /// unit or axis change is applied.
        /// </summary>
        public static Point3d ToPoint3d(Raw.Vector3 vector)
        {
            return new Point3d(vector.X, vector.Y, vector.Z);
        }

        public static Raw.Vector3 ToVector3(Point3d point)
        {
            return new Raw.Vector3(point.X, point.Y, point.Z);
        }
    }
}
