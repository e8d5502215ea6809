/*
 * Finds where a ray from a point first meets any of a set of planes or BREPs, and returns that
 * nearest hit point. The list overload wraps the BREPs in a SurfaceExtendIndex and forwards to the
 * index overload. That overload solves each plane in closed form, then intersects a finite line
 * segment with the BREPs whose boxes the index finds near that segment. Both passes share one
 * running best distance, so the closest hit along the ray wins whichever kind of target it came
 * from.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Collections.Generic;

namespace Valdelio.RhinoShared
{
    /// <summary>
    /// Extends a point along a direction until it hits the nearest plane or surface.
    /// </summary>
    public static class SurfaceExtender
    {
        /// <summary>
        /// Builds a <see cref="SurfaceExtendIndex"/> from the given BREPs and extends against it.
        /// </summary>
        public static bool TryExtendEnd(
            Point3d p,
            Vector3d dir,
            IReadOnlyList<Brep> surfaces,
            IReadOnlyList<Plane> planes,
            double tolerance,
            double maxExtension,
            out Point3d result)
        {
            return TryExtendEnd(p, dir, new SurfaceExtendIndex(surfaces), planes, tolerance, maxExtension, out result);
        }

        /// <summary>
        /// Intersects the ray from p along dir with the planes and the indexed surfaces and keeps the nearest hit.
        /// For a plane, t = ((planeOrigin - p) · n) / (dir · n); only hits with t &gt; 0 within the maximum extension count.
        /// </summary>
        public static bool TryExtendEnd(
            Point3d p,
            Vector3d dir,
            SurfaceExtendIndex surfaces,
            IReadOnlyList<Plane> planes,
            double tolerance,
            double maxExtension,
            out Point3d result)
        {
            result = p;
            // Unitizing makes t and the later projections true distances along the ray; a zero
            // vector fails here and returns false with result left as p.
            if (!dir.Unitize()) return false;
            var hasSurf = surfaces != null && surfaces.HasAny;
            var hasPln = planes != null && planes.Count > 0;
            if (!hasSurf && !hasPln) return false;

            var bestT = double.MaxValue;
            var best = p;
            var have = false;

            if (hasPln)
            {
                // A non-positive maxExtension leaves plane hits uncapped.
                var tMax = maxExtension > 0 ? maxExtension : double.MaxValue;
                foreach (var pl in planes)
                {
                    if (!pl.IsValid) continue;
                    var n = pl.Normal;
                    var den = dir * n;
                    // A ray nearly parallel to the plane is skipped, since a near-zero den would
                    // make t huge or undefined.
                    if (System.Math.Abs(den) < 1e-12) continue;
                    var t = (pl.Origin - p) * n / den;
                    // The small positive bound drops the start point itself and hits behind it.
                    // Example: p at the origin, dir +Z, plane z = 5 with normal +Z gives den = 1,
                    // t = 5 and best = (0,0,5).
                    if (t > 1e-9 && t <= tMax && t < bestT)
                    {
                        bestT = t;
                        best = p + dir * t;
                        have = true;
                    }
                }
            }

            if (hasSurf)
            {
                // Surface intersection needs a finite segment, so without a cap its length comes
                // from the index bounds.
                var maxLen = maxExtension > 0 ? maxExtension : Estimate(p, surfaces.Bounds);
                var line = new LineCurve(p, p + dir * maxLen);
                surfaces.Search(line.GetBoundingBox(false), tolerance, brep =>
                {
                    if (Rhino.Geometry.Intersect.Intersection.CurveBrep(line, brep, tolerance, out _, out var pts) && pts != null)
                    {
                        foreach (var hp in pts)
                        {
                            // Projecting onto the unit dir turns the hit into a distance along the
                            // ray, comparable with the plane t values.
                            var u = (hp - p) * dir;
                            if (u > 1e-9 && u <= maxLen && u < bestT)
                            {
                                bestT = u;
                                best = hp;
                                have = true;
                            }
                        }
                    }

                    // This pass intersects each face's untrimmed surface; the ClosestPoint test
                    // drops points farther than tolerance from the BREP, such as those in
                    // trimmed-away areas.
                    foreach (var f in brep.Faces)
                    {
                        var cs = Rhino.Geometry.Intersect.Intersection.CurveSurface(line, f.UnderlyingSurface(), tolerance, tolerance);
                        if (cs == null)
                        {
                            continue;
                        }

                        foreach (var ev in cs)
                        {
                            var o = brep.ClosestPoint(ev.PointB);
                            if (o.DistanceTo(ev.PointB) > tolerance)
                            {
                                continue;
                            }
                            var u = (ev.PointA - p) * dir;
                            if (u > 1e-9 && u <= maxLen && u < bestT)
                            {
                                bestT = u;
                                best = ev.PointA;
                                have = true;
                            }
                        }
                    }
                });
            }

            result = best;
            return have;
        }

        private static double Estimate(Point3d a, BoundingBox b)
        {
            // Invalid bounds fall back to a very long segment.
            if (!b.IsValid) return 1e12;
            double m = 0;
            foreach (var c in b.GetCorners())
                m = System.Math.Max(m, a.DistanceTo(c));
            // Adding 1 carries the segment past the farthest corner. Example: p at the origin with
            // the farthest corner 10 away gives a length of 11.
            return m + 1;
        }
    }
}
