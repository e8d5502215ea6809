/*
 * Adds nodes to a curve at given points and returns the rebuilt curve plus the points actually
 * added. A curve that reads as a polyline with at least two vertices goes through
 * PolylineNodeInserter with converted coordinates. Any other curve is split at the closest-point
 * parameters of the targets and joined back into one curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Valdelio.Core.Geometry;

namespace Valdelio.RhinoShared;

/// <summary>
/// Inserts point locations into a polyline (node creation) while preserving
/// the original polyline vertices, and handles other curves by splitting and rejoining.
/// </summary>
public static class CurveNodes
{
    public static Curve Insert(Curve curve, IReadOnlyList<Point3d> points, double mergeTolerance, out List<Point3d> inserted)
    {
        inserted = new List<Point3d>();
        if (curve == null || points == null || points.Count == 0) return curve;

        // A non-positive merge tolerance falls back to 1e-6, so the duplicate checks below always
        // have a positive radius.
        double merge = mergeTolerance > 0 ? mergeTolerance : 1e-6;

        // Fast path: pure polylines use the geometric node inserter
        if (curve.TryGetPolyline(out var polyline) && polyline.Count >= 2)
        {
            var originalVertices = polyline
                .Select(p => new Valdelio.Core.Geometry.Vector3(p.X, p.Y, p.Z))
                .ToList();
            var targetVertices = points
                .Select(p => new Valdelio.Core.Geometry.Vector3(p.X, p.Y, p.Z))
                .ToList();

            var updated = PolylineNodeInserter.Insert(originalVertices, targetVertices, merge, out var ins);
            inserted = ins.Select(v => new Point3d(v.X, v.Y, v.Z)).ToList();

            return new PolylineCurve(updated.Select(v => new Point3d(v.X, v.Y, v.Z)));
        }

        // Other curves: split at the closest-point parameters and rejoin
        var existing = new List<Point3d> { curve.PointAtStart, curve.PointAtEnd };
        var ts = new List<double>();

        foreach (var p in points)
        {
            if (!curve.ClosestPoint(p, out double t)) continue;

            var cp = curve.PointAt(t);
            // A target whose closest point lies within the merge distance of either curve end, or
            // of a point already accepted, is skipped; with merge 0.01, a point landing 0.005 from
            // the start adds nothing.
            if (InDuplicates(cp, existing, merge) || InDuplicates(cp, inserted, merge)) continue;

            ts.Add(t);
            inserted.Add(cp);
        }

        if (ts.Count == 0) return curve;

        // Targets can arrive in any order, so the parameters are sorted to run along the curve
        // before splitting.
        ts.Sort();
        var split = curve.Split(ts);
        if (split == null || split.Length == 0)
        {
            // The split failed, so the inserted list is emptied to match the unchanged curve that
            // is returned.
            inserted.Clear();
            return curve;
        }

        var joined = Curve.JoinCurves(split, Math.Max(merge, 1e-6));
        // Anything other than exactly one joined piece returns the input curve.
        if (joined == null || joined.Length != 1) return curve;

        return joined[0];
    }

    private static bool InDuplicates(Point3d p, List<Point3d> values, double tol)
    {
        foreach (var v in values)
            if (v.DistanceTo(p) <= tol) return true;
        return false;
    }
}
