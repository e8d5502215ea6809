/*
 * Measures the volume, in cubic millimetres, and the material of curve, surface and solid
 * assignments. A beam's volume is its polyline length times its section area, a shell's is its
 * polygon area times its thickness, and a solid's comes from Rhino's volume mass properties. Model
 * lengths are scaled by modelToMm, while section area and thickness are used unscaled.
 */
using System;
using System.Collections.Generic;
using Valdelio.Core;
using Valdelio.Core.Geometry;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Types;

// The measured physical quantities of a model's pieces.
public static class Quantities
{
    public static bool TryMeasure(GeometryAssignment assignment,
        double modelToMm, out double volumeMm3, out Material material)
    {
        // The outputs are set first, so a false return still leaves zero and null.
        volumeMm3 = 0.0;
        material = null;
        // Areas scale by the square of the length factor; a factor of 1000 gives 1,000,000.
        var areaMmPerUnit2 = modelToMm * modelToMm;

        if (assignment is CurveAssignment curve)
        {
            var property = curve.Property as BeamProperty;
            material = property?.Material;
            // A length of 2 with factor 1000 and section area 5000 gives 2 × 1000 × 5000 =
            // 10,000,000. A missing section gives zero, yet the method still returns true.
            volumeMm3 = PolylineLength(curve.Points)
                * modelToMm
                * (property?.Section?.Area ?? 0.0);
            return true;
        }

        if (assignment is SurfaceAssignment surface)
        {
            var property = surface.Property as ShellProperty;
            material = property?.Material;
            var thickness = property?.Thickness ?? 0.0;
            volumeMm3 = PolygonArea(surface.BoundaryPoints)
                * areaMmPerUnit2
                * thickness;
            return true;
        }

        if (assignment is SolidAssignment solid)
        {
            material = (solid.Property as SolidProperty)?.Material;
            // A volume scales by the cube of the factor: the squared area factor times one more
            // length factor.
            volumeMm3 = SolidVolume(solid.Geometry) * areaMmPerUnit2 * modelToMm;
            return true;
        }

        // Point assignments and any other kinds are not measured.
        return false;
    }

    public static double PolylineLength(IReadOnlyList<Vector3> pts)
    {
        if (pts == null || pts.Count < 2)
            return 0.0;

        var total = 0.0;
        // Sums the segments of an open polyline, so no closing segment back to the first point is
        // added.
        for (var i = 1; i < pts.Count; i++)
        {
            var dx = pts[i].X - pts[i - 1].X;
            var dy = pts[i].Y - pts[i - 1].Y;
            var dz = pts[i].Z - pts[i - 1].Z;
            total += Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        return total;
    }

    public static double PolygonArea(IReadOnlyList<Vector3> pts)
    {
        if (pts == null || pts.Count < 3)
            return 0.0;

        double sx = 0, sy = 0, sz = 0;
        var count = pts.Count;
        // Adds up the cross products of consecutive vertices, wrapping from the last back to the
        // first. For the unit square (0,0), (1,0), (1,1), (0,1) this gives sz = 2, so the area is
        // 1.
        for (var i = 0; i < count; i++)
        {
            var a = pts[i];
            var b = pts[(i + 1) % count];
            sx += a.Y * b.Z - a.Z * b.Y;
            sy += a.Z * b.X - a.X * b.Z;
            sz += a.X * b.Y - a.Y * b.X;
        }

        return 0.5 * Math.Sqrt(sx * sx + sy * sy + sz * sz);
    }

    public static double SolidVolume(SolidGeometry geometry)
    {
        // Anything that converts to neither a Brep nor a Mesh, or whose mass properties fail,
        // counts as zero volume.
        var geom = SolidConvert.ToRhino(geometry);
        switch (geom)
        {
            case Brep brep:
            {
                var mass = VolumeMassProperties.Compute(brep);
                return mass == null ? 0.0 : mass.Volume;
            }

            case Mesh mesh:
            {
                var mass = VolumeMassProperties.Compute(mesh);
                return mass == null ? 0.0 : mass.Volume;
            }

            default:
                return 0.0;
        }
    }
}
