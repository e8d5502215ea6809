/*
 * Merges input points that lie within a tolerance of an already kept point into groups, then emits
 * one point per group chosen by the cull mode. Points are visited in input order, and each is
 * compared only against group representatives (the first point of each group) found in its own and
 * the 26 neighbouring hash-grid cells. Grouping is therefore not transitive, and the first
 * representative found within range wins, not the nearest. The counts overload runs the groups
 * overload and reduces each group to its size; outputs and groups come out in the order of each
 * group's first input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdelio.Core.Geometry
{
    /// <summary>
    /// Collapses coincident points within a tolerance to one representative
    /// each.
    /// </summary>
    public static class PointCuller
    {
        /// <summary>
        /// Maps a point to the integer cell that holds it; with the cell edge equal to the
        /// tolerance, two points at most one tolerance apart differ by at most one cell index on
        /// each axis, which is why the 3×3×3 search below cannot miss a match.
        /// </summary>
        private struct GridIndex
        {
            public double CellSize;

            public (long, long, long) Of(Vector3 p)
            {
                // Floor rather than truncation keeps negative coordinates in their own cells: x =
                // -0.5 with cell size 1 gives index -1, not 0.
                return ((long)Math.Floor(p.X / CellSize), (long)Math.Floor(p.Y / CellSize), (long)Math.Floor(p.Z / CellSize));
            }
        }

        /// <summary>
        /// Culls duplicates and also reports how many inputs made up each
        /// output, in output order.
        /// </summary>
        public static IReadOnlyList<Vector3> Cull(IReadOnlyList<Vector3> points,
            double tolerance, PointCullMode mode, out IReadOnlyList<int> counts)
        {
            // counts[k] equals groups[k].Count, e.g. groups {0,2} and {1} give counts 2 and 1.
            var culled = Cull(points, tolerance, mode, out IReadOnlyList<IReadOnlyList<int>> groups);
            var result = new List<int>(groups.Count);
            foreach (var group in groups) result.Add(group.Count);
            counts = result;
            return culled;
        }

        /// <summary>
        /// Culls duplicates and also reports, per output, which input points
        /// collapsed onto it (both in input order).
        /// </summary>
        public static IReadOnlyList<Vector3> Cull(IReadOnlyList<Vector3> points,
            double tolerance, PointCullMode mode, out IReadOnlyList<IReadOnlyList<int>> groups)
        {
            var culled = new List<Vector3>();
            var result = new List<IReadOnlyList<int>>();
            // groups aliases the list filled at the end, so callers see it populated after return;
            // on null or empty input both outputs stay empty.
            groups = result;
            if (points == null || points.Count == 0) return culled;

            // A negative tolerance is treated as zero, which selects exact-equality matching
            // instead of the neighbour search.
            var tol = tolerance > 0.0 ? tolerance : 0.0;
            var tol2 = tol * tol;

            // Hash grid with tolerance-sized cells: a point within the
            // tolerance sits in the same cell or an adjacent one.
            var grid = new GridIndex { CellSize = tol > 1e-12 ? tol : 1.0 };

            // representatives[k], members[k] and indices[k] describe group k in parallel; cells
            // maps a grid key to the ids of groups whose representative lies in that cell.
            var representatives = new List<Vector3>();
            var members = new List<List<Vector3>>();
            var indices = new List<List<int>>();
            var cells = new Dictionary<(long, long, long), List<int>>();

            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];
                int match = -1;
                var (cx, cy, cz) = grid.Of(p);
                if (tol > 1e-12)
                {
                    // The match < 0 guards stop all three loops once a representative is found;
                    // squared distances avoid a square root.
                    for (long dx = -1; dx <= 1 && match < 0; dx++)
                    for (long dy = -1; dy <= 1 && match < 0; dy++)
                    for (long dz = -1; dz <= 1 && match < 0; dz++)
                    {
                        if (!cells.TryGetValue((cx + dx, cy + dy, cz + dz), out var cell)) continue;
                        foreach (var index in cell)
                        {
                            // The test is against the group's first point, not its later members,
                            // so a chain of points each within tolerance of the next can still
                            // split into several groups.
                            if (Distance2(representatives[index], p) <= tol2)
                            {
                                match = index;
                                break;
                            }
                        }
                    }
                }
                else if (cells.TryGetValue((cx, cy, cz), out var exact))
                {
                    // Zero tolerance is exact equality: every candidate shares
                    // the identical cell key, so one bucket suffices.
                    foreach (var index in exact)
                    {
                        if (representatives[index].Equals(p)) { match = index; break; }
                    }
                }

                if (match < 0)
                {
                    // A new group's id is its index in the parallel lists; only the representative
                    // is registered in a cell, since later points are tested against it alone.
                    match = representatives.Count;
                    representatives.Add(p);
                    members.Add(new List<Vector3> { p });
                    indices.Add(new List<int> { i });
                    if (!cells.TryGetValue((cx, cy, cz), out var cell))
                    {
                        cell = new List<int>();
                        cells[(cx, cy, cz)] = cell;
                    }
                    cell.Add(match);
                }
                else
                {
                    // Joining points are recorded in the group but never added to cells.
                    members[match].Add(p);
                    indices[match].Add(i);
                }
            }

            for (int g = 0; g < representatives.Count; g++)
            {
                var list = members[g];
                Vector3 point;
                // Average takes the mean of the members, Dominant snaps each axis separately, and
                // any other mode keeps the group's first input point.
                switch (mode)
                {
                    case PointCullMode.Average:  point = Average(list);          break;
                    case PointCullMode.Dominant: point = Dominant(list, tol);    break;
                    default:                     point = representatives[g];     break;
                }
                culled.Add(point);
                result.Add(indices[g]);
            }
            return culled;
        }

        private static double Distance2(Vector3 a, Vector3 b)
        {
            var dx = a.X - b.X;
            var dy = a.Y - b.Y;
            var dz = a.Z - b.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        private static Vector3 Average(List<Vector3> list)
        {
            double x = 0, y = 0, z = 0;
            foreach (var p in list) { x += p.X; y += p.Y; z += p.Z; }
            // n is at least 1, because every group is created holding one point.
            double n = list.Count;
            return new Vector3(x / n, y / n, z / n);
        }

        // Grid spacings tried from the coarsest to the finest when a cluster
        // has no repeated coordinate.
        private static readonly double[] ModeGridCandidates =
        {
            1e6, 1e5, 1e4, 5e3, 1e3, 5e2, 2.5e2, 1e2, 5e1, 25.0, 10.0, 5.0,
            1.0, 0.5, 0.25, 0.1, 0.05, 0.01
        };

        private static Vector3 Dominant(List<Vector3> list, double tol)
        {
            // With zero tolerance the clustering gap drops to 1e-9, so near-identical coordinates
            // still count as repeats.
            double scale = tol > 1e-12 ? tol : 1e-9;
            return new Vector3(
                SnapToMode(list.Select(p => p.X), scale),
                SnapToMode(list.Select(p => p.Y), scale),
                SnapToMode(list.Select(p => p.Z), scale));
        }

        /// <summary>
        /// Sorts one axis's values, splits them into runs no wider than eps, and returns the mean
        /// of the largest run when it has at least two values and strictly beats every other run;
        /// otherwise it snaps the overall mean to a grid.
        /// </summary>
        private static double SnapToMode(IEnumerable<double> values, double eps)
        {
            var all = values.ToList();
            if (all.Count == 1) return all[0];

            var sorted = all.OrderBy(v => v).ToList();
            var centres = new List<double>();
            var clusterCounts = new List<int>();
            double sum = sorted[0];
            double last = sorted[0];
            int count = 1;
            for (int i = 1; i < sorted.Count; i++)
            {
                // A value joins the current run when it is within eps of the run's first value,
                // because last is reset only when a new run starts.
                if (sorted[i] - last <= eps)
                {
                    sum += sorted[i];
                    count++;
                }
                else
                {
                    centres.Add(sum / count);
                    clusterCounts.Add(count);
                    sum = sorted[i];
                    last = sorted[i];
                    count = 1;
                }
            }
            centres.Add(sum / count);
            clusterCounts.Add(count);

            // On equal counts the earliest run, the one with the smallest values, is kept.
            int mode = 0;
            for (int c = 1; c < clusterCounts.Count; c++)
                if (clusterCounts[c] > clusterCounts[mode]) mode = c;

            int runnerUp = 0;
            for (int c = 0; c < clusterCounts.Count; c++)
                if (c != mode && clusterCounts[c] > runnerUp) runnerUp = clusterCounts[c];

            // Example with eps 0.1: values 1.0, 1.0, 3.0 give runs of 2 and 1, and since 2 > 1 the
            // result is 1.0; values 1.0 and 3.0 give counts 1 and 1 and fall through.
            if (clusterCounts[mode] >= 2 && clusterCounts[mode] > runnerUp)
                return centres[mode];

            // No single repeated coordinate: snap the mean onto the coarsest
            // grid whose nearest value lies within the tolerance.
            var mean = all.Average();
            // Trace for 1.0, 3.0 with eps 0.1: the mean is 2.0, every spacing from 1e6 down to 5.0
            // rounds it to 0 (off by 2), and spacing 1.0 gives 2.0 exactly, which is returned; if
            // no spacing lands within eps, the raw mean is returned.
            foreach (var candidate in ModeGridCandidates)
            {
                var snapped = Math.Round(mean / candidate) * candidate;
                if (Math.Abs(snapped - mean) <= eps) return snapped;
            }
            return mean;
        }
    }
}
