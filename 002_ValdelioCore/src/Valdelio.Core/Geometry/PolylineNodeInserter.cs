using System;
using System.Collections.Generic;

namespace Valdelio.Core.Geometry
{
    /// <summary>
    /// Splits a polyline at points that lie on its edges. Each candidate is
    /// projected onto its closest edge and inserted there, ordered along the
    /// edge; the first and last points of the polyline are kept.
    /// </summary>
    public static class PolylineNodeInserter
    {
        /// <param name="polyline">Points in order; a closed ring repeats its
        /// first point last.</param>
        /// <param name="points">Candidate node points.</param>
        /// <param name="mergeTolerance">A projected candidate within this
        /// distance of a known point is skipped, so corners are not
        /// duplicated.</param>
        public static List<Vector3> Insert(IReadOnlyList<Vector3> polyline,
            IReadOnlyList<Vector3> points, double mergeTolerance)
            => Insert(polyline, points, mergeTolerance, out _);

        /// <param name="inserted">The points that actually landed on an edge
        /// and were added.</param>
        public static List<Vector3> Insert(IReadOnlyList<Vector3> polyline,
            IReadOnlyList<Vector3> points, double mergeTolerance, out List<Vector3> inserted)
        {
            inserted = new List<Vector3>();
            // A null polyline gives an empty list, and inserted stays empty.
            if (polyline == null) return new List<Vector3>();
            // With no candidates, or fewer than two points, a copy of the polyline is returned
            // unchanged.
            if (points == null || points.Count == 0 || polyline.Count < 2)
                return new List<Vector3>(polyline);

            var tol = mergeTolerance > 0.0 ? mergeTolerance : 0.0;
            // A closed ring gets its closing edge only because the first point is repeated last.
            int edges = polyline.Count - 1;          // number of segments
            var perEdge = new List<(double t, Vector3 p)>[edges];
            for (int i = 0; i < edges; i++)
                perEdge[i] = new List<(double, Vector3)>();

            // Seeded with the vertices and grown with each insertion, so candidates at a vertex
            // are skipped and two candidates projecting to the same spot are inserted once.
            var knownPoints = new List<Vector3>(polyline);
            foreach (var candidate in points)
            {
                // Closest edge; ties keep the earlier edge (strict <).
                int bestEdge = -1;
                double bestT = 0.0;
                double bestDist = double.MaxValue;
                Vector3 bestPoint = candidate;
                for (int i = 0; i < edges; i++)
                {
                    ProjectToSegment(polyline[i], polyline[i + 1], candidate, out double t, out Vector3 q, out double d);
                    if (d < bestDist)
                    {
                        bestDist = d;
                        bestEdge = i;
                        bestT = t;
                        bestPoint = q;
                    }
                }
                // There is no distance limit: a candidate far from the polyline is still inserted
                // at its clamped projection unless that coincides with a known point.
                if (bestEdge >= 0 && !Coincides(bestPoint, knownPoints, tol))
                {
                    perEdge[bestEdge].Add((bestT, bestPoint));
                    knownPoints.Add(bestPoint);
                    inserted.Add(bestPoint);
                }
            }

            var result = new List<Vector3>(polyline.Count + inserted.Count);
            for (int i = 0; i < edges; i++)
            {
                result.Add(polyline[i]);
                if (perEdge[i].Count > 0)
                {
                    // Sorting by t orders the inserted points from the edge's start towards its
                    // end.
                    perEdge[i].Sort((a, b) => a.t.CompareTo(b.t));
                    foreach (var entry in perEdge[i]) result.Add(entry.p);
                }
            }
            // Each edge contributes only its start vertex, so the final vertex is added once here.
            result.Add(polyline[polyline.Count - 1]);
            return result;
        }

        private static bool Coincides(Vector3 p, List<Vector3> known, double tol)
        {
            if (tol <= 0.0)
            {
                foreach (var q in known) if (q.Equals(p)) return true;
                return false;
            }
            double t2 = tol * tol;
            foreach (var q in known)
            {
                double dx = q.X - p.X, dy = q.Y - p.Y, dz = q.Z - p.Z;
                if (dx * dx + dy * dy + dz * dz <= t2) return true;
            }
            return false;
        }

        /// <summary>
        /// Closest point on segment ab to p with its parameter t∈[0,1].
        /// </summary>
        private static void ProjectToSegment(Vector3 a, Vector3 b, Vector3 p,
            out double t, out Vector3 q, out double dist)
        {
            double vx = b.X - a.X, vy = b.Y - a.Y, vz = b.Z - a.Z;
            double len2 = vx * vx + vy * vy + vz * vz;
            // A zero-length segment projects to a, avoiding division by len2.
            if (len2 <= 1e-18)
            {
                t = 0.0;
                q = a;
                dist = Distance(a, p);
                return;
            }
            double wx = p.X - a.X, wy = p.Y - a.Y, wz = p.Z - a.Z;
            // For example, a = (0,0,0), b = (10,0,0) and p = (3,4,0) give t = 0.3, q = (3,0,0) and
            // dist = 4.
            t = (wx * vx + wy * vy + wz * vz) / len2;
            if (t < 0.0) t = 0.0;
            else if (t > 1.0) t = 1.0;
            q = new Vector3(a.X + vx * t, a.Y + vy * t, a.Z + vz * t);
            dist = Distance(q, p);
        }

        private static double Distance(Vector3 a, Vector3 b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
