using RhinoGeometry = Rhino.Geometry;

namespace Valdelio.RhinoShared;

/// <summary>
/// End extension: extends a line along its direction until it reaches the first target curve.
/// </summary>
public static class CurveExtender
{
    private const double DirectionEpsilon = 1e-9;   // minimum distance ahead of the start point that counts as a hit.

    /// <summary>
    /// Nearest intersection ahead of <paramref name="p"/> along <paramref name="dir"/> of the probe
    /// p → p + dir·(maxExtension or a large cap) with any target, each target extended at both ends.
    /// </summary>
    public static bool TryExtendEnd(RhinoGeometry.Point3d p, RhinoGeometry.Vector3d dir,
                                    IReadOnlyList<RhinoGeometry.Curve> targets,
                                    double tolerance, double maxExtension, out RhinoGeometry.Point3d result)
    {
        result = p;
        if (targets is null || targets.Count == 0)
        {
            return false;
        }

        if (!dir.Unitize())
        {
            return false;
        }

        // A non-positive maxExtension means effectively unbounded. Targets are then left
        // unextended, because ExtendedTarget ignores lengths of 1e9 or more.
        double limit = maxExtension > 0 ? maxExtension : 1e12;
        var probe = new RhinoGeometry.LineCurve(p, p + dir * limit);
        return Solve(p, dir, probe, targets, tolerance, limit, limit, out result);
    }

    /// <summary>
    /// Index-seeded variant for repeated passes over one model. Same probe math and nearest-hit
    /// policy as the list overload; candidates are the indexed curves near the probe segment,
    /// excluding <paramref name="excludeIndex"/>.
    /// </summary>
    public static bool TryExtendEnd(RhinoGeometry.Point3d p, RhinoGeometry.Vector3d dir,
                                    CurveTargetIndex index, int excludeIndex,
                                    double tolerance, double maxExtension, out RhinoGeometry.Point3d result)
    {
        result = p;
        if (index is null)
        {
            return false;
        }

        if (!dir.Unitize())
        {
            return false;
        }

        // Without a limit, the probe reaches just past the farthest corner of all indexed curves.
        double limit = maxExtension > 0 ? maxExtension : SeedSpan(p, index.Bounds);
        var tip = p + dir * limit;
        var box = new RhinoGeometry.BoundingBox(new[] { p, tip });
        // The box grows by the extension length because Solve lengthens each target by that much
        // at both ends. A target within that reach but outside the probe's own box must still be
        // found.
        box.Inflate(Math.Max(limit, Math.Max(tolerance, 1e-6)));
        var candidates = index.Near(box)
            .Where(hit => hit != excludeIndex && index.Curves[hit] is not null)
            .Select(hit => index.Curves[hit])
            .ToList();
        if (candidates.Count == 0)
        {
            return false;
        }

        var probe = new RhinoGeometry.LineCurve(p, tip);
        return Solve(p, dir, probe, candidates, tolerance, limit, limit, out result);
    }

    private static double SeedSpan(RhinoGeometry.Point3d p, RhinoGeometry.BoundingBox bounds)
    {
        if (!bounds.IsValid)
        {
            // An empty index has invalid bounds, so the unbounded length is used.
            return 1e12;
        }

        double span = 0.0;
        foreach (var corner in bounds.GetCorners())
        {
            span = Math.Max(span, p.DistanceTo(corner));
        }

        // The extra unit keeps the probe tip beyond the farthest corner.
        return span + 1.0;
    }

    private static bool Solve(RhinoGeometry.Point3d p, RhinoGeometry.Vector3d dir, RhinoGeometry.Curve probe,
                              IEnumerable<RhinoGeometry.Curve> targets, double tolerance,
                              double maxDistance, double targetExtension, out RhinoGeometry.Point3d result)
    {
        result = p;

        var bestT = double.MaxValue;
        var found = false;
        foreach (var target in targets)
        {
            if (target is null)
            {
                continue;
            }

            var extendedTarget = ExtendedTarget(target, targetExtension);
            var events = RhinoGeometry.Intersect.Intersection.CurveCurve(probe, extendedTarget, tolerance, tolerance);
            if (events is null)
            {
                continue;
            }

            foreach (var e in events)
            {
                // Signed distance of the hit along dir. Hits behind p or within 1e-9 of it are
                // rejected, so a target already touching the start point does not count.
                double t = (e.PointA - p) * dir;
                if (t <= DirectionEpsilon || t > maxDistance)
                {
                    continue;
                }

                // The nearest hit over all targets wins. Equal distances keep the first one found.
                if (t < bestT)
                {
                    bestT = t;
                    result = e.PointA;
                    found = true;
                }
            }
        }

        return found;
    }

    private static RhinoGeometry.Curve ExtendedTarget(RhinoGeometry.Curve curve, double length)
    {
        // Targets are not extended for non-positive or huge lengths. When extension fails, the
        // plain curve is used.
        if (length <= 0 || length >= 1e9)
        {
            return curve;
        }

        // Extend the target linearly at both ends so hits just beyond its ends still register.
        return curve.Extend(RhinoGeometry.CurveEnd.Both, length, RhinoGeometry.CurveExtensionStyle.Line) ?? curve;
    }

    /// <summary>
    /// Moves one end of a curve to <paramref name="target"/>. Lines and polylines get the end point
    /// replaced; other curves are extended to the target, or joined with a straight extension when that fails.
    /// </summary>
    public static RhinoGeometry.Curve ExtendRawEnd(RhinoGeometry.Curve curve, RhinoGeometry.CurveEnd end,
                                                   RhinoGeometry.Point3d target, double joinTolerance)
    {
        var existing = end == RhinoGeometry.CurveEnd.Start ? curve.PointAtStart : curve.PointAtEnd;
        // An end already at the target returns the same instance, not a copy.
        if (existing.DistanceTo(target) <= 1e-12)
        {
            return curve;
        }

        var other = end == RhinoGeometry.CurveEnd.Start ? curve.PointAtEnd : curve.PointAtStart;

        RhinoGeometry.Curve extended;
        if (curve is RhinoGeometry.LineCurve line)
        {
            var segment = line.Line;
            if (end == RhinoGeometry.CurveEnd.Start) { segment.From = target; } else { segment.To = target; }

            extended = new RhinoGeometry.LineCurve(segment);
        }
        else if (curve is RhinoGeometry.PolylineCurve polyline)
        {
            var points = new RhinoGeometry.Point3d[polyline.PointCount];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = polyline.Point(i);
            }

            points[end == RhinoGeometry.CurveEnd.Start ? 0 : points.Length - 1] = target;
            extended = new RhinoGeometry.PolylineCurve(points);
        }
        else
        {
            // Other curve types are extended to reach the target. If that fails, a straight piece
            // is joined on. If the join does not give exactly one curve, the input is returned
            // unchanged.
            var extendedEnd = curve.Extend(end, RhinoGeometry.CurveExtensionStyle.Line, target);
            if (extendedEnd is not null)
            {
                extended = extendedEnd;
            }
            else
            {
                var extension = new RhinoGeometry.LineCurve(existing, target);
                var joined = RhinoGeometry.Curve.JoinCurves(new[] { curve, extension }, joinTolerance);
                extended = joined is { Length: 1 } ? joined[0] : curve;
            }
        }

        // Keep the original direction: the untouched end must stay at the same side.
        bool wrongWay = end == RhinoGeometry.CurveEnd.Start
            ? extended.PointAtStart.DistanceTo(other) < extended.PointAtEnd.DistanceTo(other)
            : extended.PointAtEnd.DistanceTo(other) < extended.PointAtStart.DistanceTo(other);
        if (wrongWay)
        {
            extended.Reverse();
        }

        return extended;
    }
}
