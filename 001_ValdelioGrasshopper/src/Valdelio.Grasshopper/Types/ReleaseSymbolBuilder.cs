using Rhino;
using Rhino.Geometry;
using CVector3 = Valdelio.Core.Geometry.Vector3;

namespace Valdelio.Grasshopper.Types;

/// <summary>
/// Pure geometry builder for member-end release flags. No state, no UI logic. Returns free-floating curves
/// and breps placed near the first and last spine points of the edge:
/// released rotations (Rx/Ry/Rz) map to a sphere or to circles; released translations (Ux/Uy/Uz) map to a box or to
/// open squares. The local axes are x along the member, y along the projection of the orientation perpendicular to x,
/// z = x × y.
/// </summary>
public static class ReleaseSymbolBuilder
{
    /// <summary>
    /// Build release-symbol geometry for one shape edge. Returns an empty list if any input is unusable.
    /// </summary>
    /// <param name="points">Ordered spine points of the edge (≥ 2).</param>
    /// <param name="orientation">Member orientation vector.</param>
    /// <param name="rotationDegrees">Rotation about the local member x-axis, in degrees.</param>
    /// <param name="start">Release flags at the first point: [Ux, Uy, Uz, Rx, Ry, Rz], &quot;true&quot; means released.</param>
    /// <param name="end">Release flags at the last point in the same convention.</param>
    /// <param name="scale">World-space size of a single symbol element. Symbols are inset from each end by 1.5 × scale, at most 40% of the edge length.</param>
    public static List<GeometryBase> Build(IReadOnlyList<CVector3> points, CVector3 orientation, double rotationDegrees, IReadOnlyList<bool> start, IReadOnlyList<bool> end, double scale)
    {
        List<GeometryBase> output = new();
        // Unusable input gives an empty list, never null.
        if (points == null || points.Count < 2 || scale <= 0)
        {
            return output;
        }

        List<Point3d> rhinoPoints = new(points.Count);
        foreach (CVector3 v in points)
        {
            rhinoPoints.Add(new Point3d(v.X, v.Y, v.Z));
        }

        // Total edge length for clamping the symbol inset per end.
        double totalLength = 0.0;
        for (int i = 1; i < rhinoPoints.Count; i++)
        {
            totalLength += rhinoPoints[i].DistanceTo(rhinoPoints[i - 1]);
        }

        if (totalLength < 1e-9)
        {
            return output;
        }

        // Local axes (x along the member, y perpendicular to x toward the orientation, z = x × y), then spin
        // y and z about x by rotationDegrees.
        Vector3d xAxis = new(rhinoPoints[^1] - rhinoPoints[0]);
        if (!xAxis.Unitize())
        {
            xAxis = Vector3d.XAxis;
        }

        Vector3d orientationV = new(orientation.X, orientation.Y, orientation.Z);
        if (!orientationV.Unitize())
        {
            orientationV = Vector3d.ZAxis;
        }

        // Projects the orientation off x. If the orientation is parallel to x, y falls back to x ×
        // X, then x × Y, so the frame always has a usable y.
        Vector3d yAxis = orientationV - (orientationV * xAxis) * xAxis;
        if (!yAxis.Unitize())
        {
            yAxis = Vector3d.CrossProduct(xAxis, Vector3d.XAxis);
            if (!yAxis.Unitize())
            {
                yAxis = Vector3d.CrossProduct(xAxis, Vector3d.YAxis);
                yAxis.Unitize();
            }
        }

        Vector3d zAxis = Vector3d.CrossProduct(xAxis, yAxis);

        // The spin applies only to direction vectors, so the origin used as the rotation centre
        // does not move them.
        if (Math.Abs(rotationDegrees) > 1e-9)
        {
            Transform rotation = Transform.Rotation(RhinoMath.ToRadians(rotationDegrees), xAxis, Point3d.Origin);
            yAxis.Transform(rotation);
            zAxis.Transform(rotation);
        }

        // For example, scale 0.2 on an edge of length 10 gives an inset of 0.3. On an edge of
        // length 0.5 the 40% cap gives 0.2, so the two symbol centres never cross.
        double inset = Math.Min(scale * 1.5, totalLength * 0.4);

        // Start symbols move along +x from the first point, and end symbols along −x from the
        // last.
        AppendEndSymbols(output, rhinoPoints[0] + xAxis * inset, xAxis, yAxis, zAxis, start, scale);
        AppendEndSymbols(output, rhinoPoints[^1] - xAxis * inset, xAxis, yAxis, zAxis, end, scale);

        return output;
    }

    private static void AppendEndSymbols(List<GeometryBase> output, Point3d center, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis, IReadOnlyList<bool> flags, double scale)
    {
        // With fewer than six flags, nothing is drawn at this end. Flags beyond the sixth are
        // ignored.
        if (flags == null || flags.Count < 6)
        {
            return;
        }

        bool ux = flags[0], uy = flags[1], uz = flags[2];
        bool rx = flags[3], ry = flags[4], rz = flags[5];

        // Rotations → spheres (solid when all three are set, circles for singletons).
        if (rx && ry && rz)
        {
            // When all three rotations are released, one sphere of radius scale replaces the three
            // circles.
            output.Add(new Sphere(center, scale).ToBrep());
        }
        else
        {
            if (rx)
            {
                output.Add(BuildRotationOutline(center, xAxis, scale));
            }
            if (ry)
            {
                output.Add(BuildRotationOutline(center, yAxis, scale));
            }
            if (rz)
            {
                output.Add(BuildRotationOutline(center, zAxis, scale));
            }
        }

        // Translations → box oriented in the axis plane, open squares for singletons.
        if (ux && uy && uz)
        {
            Plane plane = new(center, xAxis, yAxis);
            // The box spans 2 × scale along each axis, centred on the symbol point. The return
            // skips the single-axis squares.
            output.Add(new Box(plane, new Interval(-scale, scale), new Interval(-scale, scale), new Interval(-scale, scale)).ToBrep());
            return;
        }

        if (ux)
        {
            output.Add(BuildTranslationOutline(center, xAxis, scale));
        }
        if (uy)
        {
            output.Add(BuildTranslationOutline(center, yAxis, scale));
        }
        if (uz)
        {
            output.Add(BuildTranslationOutline(center, zAxis, scale));
        }
    }

    /// <summary>
    /// Free rotation symbol: a circle in the plane perpendicular to the released axis.
    /// </summary>
    private static Curve BuildRotationOutline(Point3d center, Vector3d normal, double radius)
    {
        // The released axis is the circle's normal, so a released Rx gives a circle around the
        // member.
        Circle circle = new(new Plane(center, normal), radius);
        return circle.ToNurbsCurve();
    }

    /// <summary>
    /// Free translation symbol: a closed square sitting in the plane perpendicular to the released axis.
    /// </summary>
    private static Curve BuildTranslationOutline(Point3d center, Vector3d normal, double halfSize)
    {
        Plane plane = new(center, normal);
        Vector3d half1 = plane.XAxis * halfSize;
        // The square's edges follow the plane's own in-plane axes, which need not line up with the
        // member's y or z. The side length is 2 × halfSize.
        Vector3d half2 = plane.YAxis * halfSize;

        // The fifth corner repeats the first so that the polyline is closed.
        Point3d[] corners = new[]
        {
            center - half1 - half2,
            center + half1 - half2,
            center + half1 + half2,
            center - half1 + half2,
            center - half1 - half2,
        };

        return new PolylineCurve(new Polyline(corners));
    }
}
