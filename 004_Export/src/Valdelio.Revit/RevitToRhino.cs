/*
 * Converts Revit geometry, which is in feet, into RhinoCommon geometry in millimetres. Points are
 * scaled by Pt, and curves become exact line curves or tessellated polylines. Solids become either
 * an exact brep or a triangle mesh. For the brep, SolidToBrep first tries to recognise a cylinder
 * and otherwise looks for a prism: it finds a pair of opposite planar faces that explain the
 * volume and extrudes one face's outline, built by LoopToCurve. SolidToBrep returns null instead
 * of approximating when the solid fits neither shape, and the mesh from SolidsToMesh/AppendSolid
 * then stands in.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Rhino.Geometry;
using Arc = Rhino.Geometry.Arc;
using Curve = Rhino.Geometry.Curve;
using Extrusion = Rhino.Geometry.Extrusion;
using Line = Autodesk.Revit.DB.Line;
using Mesh = Rhino.Geometry.Mesh;
using Plane = Rhino.Geometry.Plane;

namespace Valdelio.Revit;

/// <summary>Converts Revit geometry into Rhino (RhinoCommon) geometry.</summary>
internal static class RevitToRhino
{
    /// <summary>
    /// 304.8 mm per foot exactly; every coordinate and length in this class is multiplied by it.
    /// Example: 10 ft becomes 3048 mm.
    /// </summary>
    public const double FeetToMm = 304.8; // Revit API is always in feet

    public static Point3d Pt(XYZ p) => new(p.X * FeetToMm, p.Y * FeetToMm, p.Z * FeetToMm);

    /// <summary>
    /// Only lines keep their exact endpoints. Every other curve type is tessellated, so arcs become
    /// chords, and fewer than two tessellation points yields null.
    /// </summary>
    public static Curve? Curve(Autodesk.Revit.DB.Curve c)
    {
        if (c == null) return null;
        if (c is Line l) return new LineCurve(Pt(l.GetEndPoint(0)), Pt(l.GetEndPoint(1)));

        // Arcs/splines: tessellate into a polyline (good enough for layout studies).
        var pl = new Polyline();
        foreach (XYZ p in c.Tessellate()) pl.Add(Pt(p));
        return pl.Count < 2 ? null : new PolylineCurve(pl);
    }

    /// <summary>Exact-ish conversion for planar prismatic solids (columns, beams, slabs, walls, footings).</summary>
    public static Brep? SolidToBrep(Solid solid)
    {
        if (solid == null || solid.Volume <= 1e-9) return null;

        // Cylindrical solid (round column / pipe / circular duct)
        var cyl = TryCylinder(solid);
        if (cyl != null) return cyl;

        // Non-planar faces are not collected here; the volume check below is what rejects shapes
        // that are not straight prisms.
        var planar = new List<PlanarFace>();
        foreach (object fo in solid.Faces)
            if (fo is Face f && f is PlanarFace pf) planar.Add(pf);
        if (planar.Count < 2) return null;

        // Find a parallel (opposite) pair of faces -> prismatic thickness.
        foreach (var a in planar)
        {
            // Each planar face is tried in turn as the base, and the first face that passes every
            // check produces the result.
            XYZ na = a.FaceNormal.Normalize();
            PlanarFace? b = null;
            foreach (var c in planar)
            {
                if (ReferenceEquals(c, a)) continue;
                XYZ nc = c.FaceNormal.Normalize();
                // A dot product below -0.9995 means the normals are opposite to within about 1.8
                // degrees.
                if (na.DotProduct(nc) < -0.9995) { b = c; break; }
            }
            if (b == null) continue;

            // This is the signed gap between the two face planes, measured along face a's normal.
            double dist = b.Origin.Subtract(a.Origin).DotProduct(na);
            if (Math.Abs(dist) < 1e-7) continue;

            // Validate: distance * face area should explain the whole volume (within tolerance).
            double expected = a.Area * Math.Abs(dist);
            // Example: face area 2 sq ft and a gap of 0.5 ft expect 1 cu ft, which passes only if
            // the real volume is between 0.98 and 1.02 cu ft. A solid that is not a straight
            // extrusion of face a fails here.
            if (Math.Abs(expected - solid.Volume) > 0.02 * solid.Volume + 1e-9) continue;

            IList<CurveLoop> loops = a.GetEdgesAsCurveLoops();
            // More than one loop means the face has holes, which a single-profile extrusion could
            // not reproduce.
            if (loops == null || loops.Count != 1) continue;   // skip faces with openings

            Curve? profile = LoopToCurve(loops[0]);
            if (profile == null || !profile.IsClosed || !profile.TryGetPlane(out var pln)) continue;

            // Extrusion.Create moves along the profile plane's normal by a signed height. The sign
            // is chosen so the extrusion always runs along minus face a's normal, whichever way
            // the profile loop winds. Example: a gap of 0.5 ft gives 152.4 mm.
            double height = (pln.Normal.X * na.X + pln.Normal.Y * na.Y + pln.Normal.Z * na.Z) >= 0
                ? -Math.Abs(dist) * FeetToMm : Math.Abs(dist) * FeetToMm;

            // Circular cross-section -> exact cylinder instead of a profile loft.
            if (profile.TryGetCircle(out var circle, 0.001))
            {
                // The tolerance of 0.001 is in the curve's units, millimetres. The signed height
                // also sets the side the cylinder grows toward.
                var cb = Brep.CreateFromCylinder(new Cylinder(circle, height), true, true);
                if (cb != null) return cb;
            }

            Extrusion? ext = Extrusion.Create(profile, height, true);
            if (ext != null)
            {
                var brep = ext.ToBrep(true);
                if (brep != null) return brep;
            }
        }
        // No face pair passed every check, so the caller falls back to the mesh.
        return null;
    }

    /// <summary>Recognises a cylinder solid: exactly one cylindrical face plus flat faces, all of which
    /// must have normals aligned with the cylinder's axis and are taken as caps. Returns null for anything else.</summary>
    private static Brep? TryCylinder(Solid solid)
    {
        CylindricalFace? cyl = null;
        int cylCount = 0, otherCount = 0;
        var planar = new List<PlanarFace>();

        foreach (Face f in solid.Faces)
        {
            if (f is CylindricalFace cf) { cyl = cf; cylCount++; }
            else if (f is PlanarFace pf) planar.Add(pf);
            else otherCount++;
        }
        if (cylCount != 1 || otherCount != 0 || cyl == null || planar.Count < 2) return null;

        XYZ axis = cyl.Axis.Normalize();
        // get_Radius returns a vector, and its length is the radius in feet.
        double radius = cyl.get_Radius(0).GetLength();
        if (radius <= 1e-9) return null;

        double tMin = double.MaxValue, tMax = double.MinValue;
        foreach (var pf in planar)
        {
            if (Math.Abs(pf.FaceNormal.Normalize().DotProduct(axis)) < 0.999) return null;   // a flat face off the axis means this is not a plain cylinder
            // Each cap origin is projected onto the axis from the cylinder origin; this is valid
            // because the check above forces caps to be perpendicular to the axis. Example: caps
            // at t = -1 and 3 ft put the base at t = -1 with a height of 4 ft, which is 1219.2 mm.
            double t = pf.Origin.Subtract(cyl.Origin).DotProduct(axis);
            if (t < tMin) tMin = t;
            if (t > tMax) tMax = t;
        }
        // Caps that coincide along the axis would give a zero-height cylinder.
        if (tMax - tMin <= 1e-9) return null;

        // Anchor the base at the lowest cap so the cylinder grows upward.
        XYZ baseCenter = cyl.Origin.Add(axis.Multiply(tMin));
        var plane = new Plane(Pt(baseCenter), new Vector3d(axis.X, axis.Y, axis.Z));
        var circle = new Circle(plane, radius * FeetToMm);
        var cylinder = new Cylinder(circle, (tMax - tMin) * FeetToMm);
        return Brep.CreateFromCylinder(cylinder, capBottom: true, capTop: true);
    }

    /// <summary>
    /// Returns a full circle for an unbound arc. Otherwise it returns a PolyCurve of lines,
    /// three-point arcs and tessellated segments, appended in loop order, or null if nothing was
    /// appended.
    /// </summary>
    private static Curve? LoopToCurve(CurveLoop loop)
    {
        var curves = new List<Autodesk.Revit.DB.Curve>();
        foreach (Autodesk.Revit.DB.Curve c in loop) curves.Add(c);
        if (curves.Count == 0) return null;

        // Single full circle case
        if (curves.Count == 1 && curves[0] is Autodesk.Revit.DB.Arc wholeArc && !wholeArc.IsBound)
        {
            var plane = new Plane(Pt(wholeArc.Center), new Vector3d(wholeArc.Normal.X, wholeArc.Normal.Y, wholeArc.Normal.Z));
            return new Circle(plane, wholeArc.Radius * FeetToMm).ToNurbsCurve();
        }

        var poly = new PolyCurve();
        int added = 0;
        foreach (var c in curves)
        {
            if (c is Line l)
            {
                poly.Append(new Rhino.Geometry.Line(Pt(l.GetEndPoint(0)), Pt(l.GetEndPoint(1))));
                added++;
            }
            else if (c is Autodesk.Revit.DB.Arc a)
            {
                // The point at normalised parameter 0.5 lies on the arc, so the three-point arc
                // keeps the original sweep and direction.
                poly.Append(new Arc(Pt(a.GetEndPoint(0)), Pt(a.Evaluate(0.5, true)), Pt(a.GetEndPoint(1))));
                added++;
            }
            else
            {
                var pts = c.Tessellate();
                for (int i = 0; i + 1 < pts.Count; i++)
                {
                    poly.Append(new Rhino.Geometry.Line(Pt(pts[i]), Pt(pts[i + 1])));
                    added++;
                }
            }
        }
        return added > 0 ? poly : null;
    }

    /// <summary>
    /// All solids are merged into one mesh; a result with no faces returns null, which TrySolid
    /// treats as having no solid geometry.
    /// </summary>
    public static Mesh? SolidsToMesh(IEnumerable<Solid> solids)
    {
        var mesh = new Mesh();
        foreach (var solid in solids) AppendSolid(mesh, solid);
        if (mesh.Faces.Count == 0) return null;
        mesh.Normals.ComputeNormals();
        mesh.Compact();
        return mesh;
    }

    private static void AppendSolid(Mesh mesh, Solid solid)
    {
        foreach (object fo in solid.Faces)
        {
            if (fo is not Face face) continue;
            // Each face is triangulated on its own, so vertices along shared edges are duplicated
            // between faces rather than welded.
            Autodesk.Revit.DB.Mesh? fm = face.Triangulate(); // map-free overload
            if (fm == null) continue;

            // Triangle indices from Revit are local to each face mesh, so they are offset by the
            // vertex count already present. Example: with 120 existing vertices, the triangle
            // (0,1,2) becomes (120,121,122).
            int baseIdx = mesh.Vertices.Count;
            foreach (XYZ v in fm.Vertices) mesh.Vertices.Add(Pt(v));
            for (int i = 0; i < fm.NumTriangles; i++)
            {
                MeshTriangle t = fm.get_Triangle(i);
                mesh.Faces.AddFace(baseIdx + (int)t.get_Index(0), baseIdx + (int)t.get_Index(1), baseIdx + (int)t.get_Index(2));
            }
        }
    }
}
