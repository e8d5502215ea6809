using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Valdelio.RhinoShared;

/// <summary>
/// Rewrites the node positions of the curves' control polygons so that each
/// node moves onto its nearest target point. Works on the control polygon
/// (polyline vertices of a polyline, Rhino's native control points of a NURBS),
/// so polyline pieces and NURBS pieces are handled uniformly.
/// </summary>
public static class CurvePointProjector
{
    /// <summary>
    /// One curve's slice [StartIndex, StartIndex + PointCount) of the flattened node list. The
    /// NURBS is the copy rewritten in place and is null for polylines.
    /// </summary>
    private readonly struct CurveSpan
    {
        private readonly int _startIndex;
        private readonly int _pointCount;
        private readonly bool _isPolyline;
        private readonly NurbsCurve _nurbs;

        public CurveSpan(int start, int count, bool isPolylineCurve, NurbsCurve nurbs)
        {
            _startIndex = start; _pointCount = count; _isPolyline = isPolylineCurve; _nurbs = nurbs;
        }

        public int StartIndex() => _startIndex;

        public int PointCount() => _pointCount;

        public bool IsPolyline() => _isPolyline;

        public NurbsCurve GetSourceNurbs() => _nurbs;

        /// <summary>
        /// Used for null or unconvertible curves. PointCount 0 makes the rebuild copy them as they
        /// are.
        /// </summary>
        public static CurveSpan Empty() => new CurveSpan(0, 0, false, null);
    }

    /// <summary>
    /// Projects the polygon nodes onto their nearest target point. Each node is
    /// moved at most once (its nearest target), so the segmentation of the curve
    /// is preserved. Curves without any node inside the snap radius are returned
    /// unchanged (duplicates).
    /// </summary>
    public static List<Curve> Project(
        IReadOnlyList<Curve> curves,
        IReadOnlyList<Point3d> targets,
        double maxDistance,
        out bool[] changed,
        out int movedPoints)
    {
        // A null curve list counts as empty. changed always has one entry per input curve.
        int curveCount = curves?.Count ?? 0;
        changed = new bool[curveCount];
        movedPoints = 0;
        var result = new List<Curve>(curveCount);
        if (curveCount == 0) return result;

        // --- flatten control polygons ---
        var allPoints = new List<Point3d>();
        var ranges = new CurveSpan[curveCount];
        for (int c = 0; c < curveCount; c++)
        {
            var curve = curves[c];
            if (curve == null) { ranges[c] = CurveSpan.Empty(); continue; }

            int start = allPoints.Count;
            if (curve.TryGetPolyline(out var polyline) && polyline.Count >= 2)
            {
                for (int i = 0; i < polyline.Count; i++) allPoints.Add(polyline[i]);
                ranges[c] = new CurveSpan(start, polyline.Count, true, null);
            }
            else
            {
                var nc = curve.ToNurbsCurve();
                if (nc == null) { ranges[c] = CurveSpan.Empty(); continue; }
                // This duplicate is the one whose points get rewritten, so the input curve is not
                // edited through it.
                nc = (NurbsCurve)nc.Duplicate();

                int count = nc.Points.Count;
                for (int i = 0; i < count; i++) allPoints.Add(nc.Points[i].Location);
                ranges[c] = new CurveSpan(start, count, false, nc);
            }
        }

        if (targets == null || targets.Count == 0 || allPoints.Count == 0)
        {
            for (int c = 0; c < curveCount; c++) result.Add(curves[c]?.DuplicateCurve());
            return result;
        }

        // --- nearest target per node ---
        int[][] nearest = RTree.Point3dKNeighbors(targets, allPoints, 1)?.ToArray();

        // maxDistance <= 0 disables the radius, so every node snaps to its nearest target.
        bool useRadius = maxDistance > 0;
        double maxSq = maxDistance * maxDistance;
        // A node within ZeroTolerance of its target still takes the target position but is not
        // counted as moved, so it alone never marks a curve changed.
        double moveThresholdSq = Rhino.RhinoMath.ZeroTolerance * Rhino.RhinoMath.ZeroTolerance;
        var projected = new Point3d[allPoints.Count];
        var moved = new bool[allPoints.Count];

        for (int i = 0; i < allPoints.Count; i++)
        {
            var p = allPoints[i];
            int best = nearest != null && i < nearest.Length && nearest[i] != null && nearest[i].Length > 0
                ? nearest[i][0] : -1;
            if (best < 0) { projected[i] = p; continue; }

            var target = targets[best];
            double sq = p.DistanceToSquared(target);
            // For example, maxDistance 2 gives maxSq 4: a node 1.5 away snaps, and a node 2.5 away
            // stays.
            if (useRadius && sq > maxSq) { projected[i] = p; continue; }

            projected[i] = target;
            moved[i] = sq > moveThresholdSq;
        }

        // --- rebuild curves ---
        for (int c = 0; c < curveCount; c++)
        {
            var range = ranges[c];
            if (range.PointCount() == 0) { result.Add(curves[c]?.DuplicateCurve()); continue; }

            bool anyMoved = false;
            for (int i = 0; i < range.PointCount(); i++)
                if (moved[range.StartIndex() + i]) { anyMoved = true; movedPoints++; }

            changed[c] = anyMoved;
            // Unchanged curves are returned as duplicates, so every output curve is separate from
            // its input.
            if (!anyMoved) { result.Add(curves[c].DuplicateCurve()); continue; }

            if (range.IsPolyline())
            {
                var pts = new Point3d[range.PointCount()];
                for (int i = 0; i < range.PointCount(); i++) pts[i] = projected[range.StartIndex() + i];
                result.Add(new PolylineCurve(pts));
            }
            else
            {
                var nc = range.GetSourceNurbs();
                for (int i = 0; i < range.PointCount(); i++)
                    nc.Points.SetPoint(i, projected[range.StartIndex() + i], nc.Points[i].Weight);
                result.Add(nc);
            }
        }

        return result;
    }
}
