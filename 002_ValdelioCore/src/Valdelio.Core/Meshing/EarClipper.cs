using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;

namespace Valdelio.Core.Meshing
{
    /// <summary>
    /// Static ear-clipping triangulator. Triangulate returns index triples into its input arrays,
    /// and TriangulateWithHoles returns triples of PlanarVertex.Id values.
    /// </summary>
    public static class EarClipper
    {
        public readonly struct PlanarVertex
        {
            public readonly double X;
            public readonly double Y;
            public readonly int Id;

            public PlanarVertex(double x, double y, int id)
            {
                X = x;
                Y = y;
                Id = id;
            }
        }

        /// <summary>
        /// Triangulates a simple polygon using the Ear Clipping algorithm.
        /// Handles both Counter-Clockwise (CCW) and Clockwise (CW) winding.
        /// Returns indexes to vertices in the original list relative to the input sequence.
        /// </summary>
        public static List<int[]> Triangulate(IReadOnlyList<double> px, IReadOnlyList<double> py)
        {
            var triangles = new List<int[]>();
            int count = px?.Count ?? 0;
            // Returns an empty list when there are fewer than three points, when py is null, or
            // when the two lists differ in length.
            if (count < 3 || py == null || py.Count != count) return triangles;

            // Handle simple triangle case directly
            if (count == 3)
            {
                // Three points come back in input order, with no winding correction.
                triangles.Add(new int[] { 0, 1, 2 });
                return triangles;
            }

            // Compute coordinate extent and an absolute 'consistent zero' for collinearity tests.
            double maxAbs = 0.0;
            for (int i = 0; i < count; i++)
            {
                if (Math.Abs(px[i]) > maxAbs) maxAbs = Math.Abs(px[i]);
                if (Math.Abs(py[i]) > maxAbs) maxAbs = Math.Abs(py[i]);
            }
            // This is a distance threshold that grows with coordinate size. For example,
            // coordinates up to 1000 give (1001) * 1e-7, about 1.0e-4.
            double absZero = (maxAbs + 1.0) * 1e-7; // global absolute epsilon floor for collinear float error

            // 1. Determine Signed Area to check CCW or CW winding at the output flip
            double signedArea = 0.0;
            for (int i = 0; i < count; i++)
            {
                int next = (i + 1) % count;
                // The shoelace sum is twice the area, and only its sign is used. A sum of exactly
                // zero counts as CCW.
                signedArea += (px[i] * py[next] - px[next] * py[i]);
            }
            bool wasCW = signedArea < 0;

            // work on physical copies to avoid modifying original input arrays.
            // We track original vertex indexes to correctly report triangles.
            var workingIndices = new List<int>(count);
            if (wasCW)
            {
                // A CW input is walked in reverse so the clipper always sees CCW order. Orient
                // flips each triangle back afterwards.
                for (int i = count - 1; i >= 0; i--) workingIndices.Add(i);
            }
            else
            {
                for (int i = 0; i < count; i++) workingIndices.Add(i);
            }

            // REMOVE MERGED / COLLINEAR REDUNDANT ANCHOR POINTS
            // This prevents zero-length edges or geometric folding artifacts which cause missing surface triangles.
            PruneCollinearVertices(workingIndices, px, py, absZero);

            if (workingIndices.Count < 3)
                return triangles;

            // 2. Remove clip ears iteratively
            int loops = 0;
            // Each pass removes at most one vertex, so this bound is never reached on a normal
            // run. For example, 10 vertices give 104.
            int maxLoops = (workingIndices.Count * workingIndices.Count) + 4;

            while (workingIndices.Count > 3 && loops++ < maxLoops)
            {
                bool removed = false;
                int remaining = workingIndices.Count;

                for (int i = 0; i < remaining; i++)
                {
                    // Neighbours wrap around, so vertex 0's predecessor is the last entry.
                    int prevIdx = workingIndices[(i + remaining - 1) % remaining];
                    int currIdx = workingIndices[i];
                    int nextIdx = workingIndices[(i + 1) % remaining];

                    double x1 = px[prevIdx], y1 = py[prevIdx];
                    double x2 = px[currIdx], y2 = py[currIdx];
                    double x3 = px[nextIdx], y3 = py[nextIdx];

                    // Cross product of edges (Pi - P_{i-1}) and (P_{i+1} - Pi).
                    // In original CCW loop, all convex ears have positive cross product.
                    // Concave (reflex) corners have negative cross product.
                    double cross = (x2 - x1) * (y3 - y1) - (y2 - y1) * (x3 - x1);

                    // Only convex corners (cross > 0) can be ears.
                    if (cross > 0.0)
                    {
                        // Check if any remaining vertex lies inside triangle (prev, curr, next)
                        bool isTriangleEmpty = true;
                        for (int j = 0; j < remaining; j++)
                        {
                            int testIdx = workingIndices[j];
                            // Vertices are skipped by index, not by position. A duplicate point at
                            // another index is still tested and can block the ear.
                            if (testIdx == prevIdx || testIdx == currIdx || testIdx == nextIdx) continue;

                            // Contains counts boundary points as inside, so a vertex lying on the
                            // candidate's edge blocks it.
                            if (Contains(px[testIdx], py[testIdx], x1, y1, x2, y2, x3, y3))
                            {
                                isTriangleEmpty = false;
                                break;
                            }
                        }

                        if (isTriangleEmpty)
                        {
                            triangles.Add(Orient(prevIdx, currIdx, nextIdx, wasCW));
                            // Removing shifts the list, so the scan restarts from the top instead
                            // of continuing with i.
                            workingIndices.RemoveAt(i);
                            removed = true;
                            break; // Restart searching for ears from top
                        }
                    }
                }

                // If no ear is found, the remaining vertices go to the fan below.
                if (!removed)
                {
                    // No ear found: stop to prevent infinite loops.
                    break;
                }
            }

            // Final cleanup: Add remaining 3 vertices
            if (workingIndices.Count == 3)
            {
                triangles.Add(Orient(workingIndices[0], workingIndices[1], workingIndices[2], wasCW));
            }
            else if (workingIndices.Count > 3)
            {
                // Last resort fan triangulation from start vertex
                for (int fi = 1; fi < workingIndices.Count - 1; fi++)
                {
                    triangles.Add(Orient(workingIndices[0], workingIndices[fi], workingIndices[fi + 1], wasCW));
                }
            }

            return triangles;
        }

        /// <summary>
        /// Triangulates a planar polygon with optional holes by bridging each hole
        /// into a visible vertex of the outer boundary.
        /// The resulting stitched polygon is ear-clipped.
        /// Returns triangles referencing vertex IDs of the input vertices.
        /// </summary>
        public static List<int[]> TriangulateWithHoles(
            IReadOnlyList<PlanarVertex> outer,
            IReadOnlyList<IReadOnlyList<PlanarVertex>> holes)
        {
            var triangles = new List<int[]>();
            // Returns an empty list when outer is null or has fewer than three vertices.
            if (outer == null || outer.Count < 3) return triangles;

            // 1. Degenerate short-circuit for zero-hole contour
            if (holes == null || holes.Count == 0)
            {
                var ox = new double[outer.Count];
                var oy = new double[outer.Count];
                for (int i = 0; i < outer.Count; i++)
                {
                    ox[i] = outer[i].X;
                    oy[i] = outer[i].Y;
                }

                // Triangulate returns positions in ox/oy, which are mapped back to Ids here.
                var localTris = Triangulate(ox, oy);
                foreach (var t in localTris)
                {
                    triangles.Add(new[] { outer[t[0]].Id, outer[t[1]].Id, outer[t[2]].Id });
                }
                return triangles;
            }

            // 2. Normalize winding to CCW for outer loop
            var outerVerts = new List<PlanarVertex>(outer);
            // The outer loop is made CCW and every hole CW, so that splicing a hole in keeps one
            // consistently wound boundary.
            if (AreaOf(outerVerts) < 0)
            {
                outerVerts.Reverse();
            }

            // 3. Filter and normalize inner hole loops to CW
            var innerLoops = new List<List<PlanarVertex>>();
            foreach (var hole in holes)
            {
                // Null holes and holes with fewer than three vertices are dropped without error.
                if (hole == null || hole.Count < 3) continue;
                var h = new List<PlanarVertex>(hole);
                if (AreaOf(h) > 0)
                {
                    h.Reverse();
                }
                innerLoops.Add(h);
            }

            // Reached only when every hole was dropped. outerVerts is already CCW at this point.
            if (innerLoops.Count == 0)
            {
                var ox = new double[outerVerts.Count];
                var oy = new double[outerVerts.Count];
                for (int i = 0; i < outerVerts.Count; i++)
                {
                    ox[i] = outerVerts[i].X;
                    oy[i] = outerVerts[i].Y;
                }

                var localTris = Triangulate(ox, oy);
                foreach (var t in localTris)
                {
                    triangles.Add(new[] { outerVerts[t[0]].Id, outerVerts[t[1]].Id, outerVerts[t[2]].Id });
                }
                return triangles;
            }

            // 4. Stitch holes in descending order of their right-most X-extent
            innerLoops.Sort((a, b) => MaxX(b).CompareTo(MaxX(a)));

            foreach (var loop in innerLoops)
            {
                // Each stitch grows outerVerts by loop.Count + 2.
                StitchHoleIntoV(outerVerts, loop);
            }

            // 5. Triangulate the stitched boundary polygon
            TriangulateSimplePolygon(outerVerts, triangles);

            return triangles;
        }

        /// <summary>
        /// Bridges one hole loop into the current outer V boundary list by casting a ray from the
        /// hole's rightmost vertex and choosing a visible outer partner vertex M.
        /// Chain is V[0..M] + H[k..end] + H[start..k] + V[M..end].
        /// </summary>
        private static void StitchHoleIntoV(List<PlanarVertex> v, List<PlanarVertex> loop)
        {
            // 1. Hole rightmost vertex index
            int ci = 0;
            for (int i = 1; i < loop.Count; i++)
            {
                // The strict comparison keeps the first vertex when several share the maximum X.
                if (loop[i].X > loop[ci].X) ci = i;
            }
            var hpoint = loop[ci];

            // 2. Ray intersection from hole rightmost vertex
            int n = v.Count;
            double nearestX = double.PositiveInfinity;
            int i0 = -1;

            for (int i = 0; i < n; i++)
            {
                var a = v[i];
                var b = v[(i + 1) % n];
                // The half-open test counts a vertex lying exactly at the ray's height once. It
                // also guarantees a.Y != b.Y, so the division below is never by zero.
                if ((a.Y <= hpoint.Y && b.Y > hpoint.Y) || (b.Y <= hpoint.Y && a.Y > hpoint.Y))
                {
                    double t = (hpoint.Y - a.Y) / (b.Y - a.Y);
                    double x = a.X + t * (b.X - a.X);
                    // The ray points toward +X. The 1e-12 tolerance accepts a hit at the hole
                    // point's own X.
                    if (x >= (hpoint.X - 1e-12) && x < nearestX)
                    {
                        nearestX = x;
                        i0 = i;
                    }
                }
            }

            // If no edge crosses the ray, the nearest vertex by squared distance becomes the
            // bridge partner.
            if (i0 < 0)
            {
                // No edge crossed by the ray: bridge to the nearest outer vertex
                int j1 = 0;
                double d1 = double.PositiveInfinity;
                for (int i = 0; i < n; i++)
                {
                    double dx = v[i].X - hpoint.X;
                    double dy = v[i].Y - hpoint.Y;
                    double d2 = (dx * dx) + (dy * dy);
                    if (d2 < d1)
                    {
                        d1 = d2;
                        j1 = i;
                    }
                }
                SpliceChain(v, loop, ci, j1);
                return;
            }

            // 3. Segment endpoints (a, b)
            var a0 = v[i0];
            var b0 = v[(i0 + 1) % n];
            double ny = hpoint.Y;
            // On equal X the later endpoint, (i0 + 1) % n, is chosen.
            int j = a0.X > b0.X ? i0 : (i0 + 1) % n; // segment vertex with max X
            var vj = v[j];

            // 4. Visibility cone scan
            double gx = nearestX;
            double gy = ny;
            double mx = vj.X;
            double my = vj.Y;

            int jstar = j;
            double thetaMin = double.PositiveInfinity;
            double dOuterSq = double.PositiveInfinity;

            for (int i = 0; i < n; i++)
            {
                if (i == j) continue;
                var pv = v[i];
                var pvPrev = v[(i + n - 1) % n];
                var pvNext = v[(i + 1) % n];

                // Only reflex corners can block visibility; skip convex ones
                bool convex = (((pv.X - pvPrev.X) * (pvNext.Y - pvPrev.Y) - (pv.Y - pvPrev.Y) * (pvNext.X - pvPrev.X)) >= 0);
                if (convex) continue;

                // Containment check inside triangle (H, G, Mj)
                if (!Contains(pv.X, pv.Y, hpoint.X, hpoint.Y, gx, gy, mx, my)) continue;

                // Prefer the smallest angle to the ray, then the nearest vertex
                double aAng = Math.Atan2(Math.Abs(pv.Y - hpoint.Y), pv.X - hpoint.X);
                double dA = ((pv.X - hpoint.X) * (pv.X - hpoint.X)) + ((pv.Y - hpoint.Y) * (pv.Y - hpoint.Y));

                // Angles within 1e-12 of each other are ties, and the closer vertex wins.
                if (aAng < thetaMin - 1e-12 || (Math.Abs(aAng - thetaMin) <= 1e-12 && dA < dOuterSq))
                {
                    thetaMin = aAng;
                    dOuterSq = dA;
                    jstar = i;
                }
            }

            // 5. Rebuild stitched polygon V
            SpliceChain(v, loop, ci, jstar);
        }

        /// <summary>Splices hole cavity loop into V at bridge indices. Plain concatenation.</summary>
        private static void SpliceChain(List<PlanarVertex> v, List<PlanarVertex> h, int ci, int i1)
        {
            // The result is v.Count + h.Count + 2 long, because h[ci] and v[i1] each appear twice.
            // For example, v of 4, i1 = 1, a hole of 3 and ci = 2 give v0 v1 h2 h0 h1 h2 v1 v2 v3.
            var vNew = new List<PlanarVertex>(v.Count + h.Count + 2);
            for (int k = 0; k <= i1; k++) vNew.Add(v[k]);
            // k runs up to h.Count inclusive, so the hole loop closes back at h[ci].
            for (int k = 0; k <= h.Count; k++) vNew.Add(h[(ci + k) % h.Count]);
            for (int k = i1; k < v.Count; k++) vNew.Add(v[k]);

            // The list is rewritten in place so the caller's reference sees the stitched boundary.
            v.Clear();
            v.AddRange(vNew);
        }

        /// <summary>
        /// Ear-clips a simple polygon loop directly to triangles referencing V.Id tags.
        /// </summary>
        private static void TriangulateSimplePolygon(List<PlanarVertex> v, List<int[]> triangles)
        {
            int n = v.Count;
            if (n < 3) return;

            var indices = new List<int>(n);
            for (int i = 0; i < n; i++) indices.Add(i);

            // Ensure CCW before clipping
            if (AreaOf(v) < 0)
            {
                // Only the traversal order is reversed. The vertex list itself is left unchanged.
                indices.Reverse();
            }

            // Absolute scale parameters
            double maxAbs = 0.0;
            foreach (var pv in v)
            {
                if (Math.Abs(pv.X) > maxAbs) maxAbs = Math.Abs(pv.X);
                if (Math.Abs(pv.Y) > maxAbs) maxAbs = Math.Abs(pv.Y);
            }
            // This threshold is compared against cross products, which are in squared units, so
            // the scale is squared. For example, maxAbs = 100 gives 101² * 1e-14, about 1.02e-10.
            double absZero = ((maxAbs + 1.0) * (maxAbs + 1.0)) * 1e-14;

            int loops = 0;
            int maxLoops = (indices.Count * indices.Count) + 8;
            while (indices.Count > 3 && loops++ < maxLoops)
            {
                bool removed = false;
                int count = indices.Count;
                for (int i = 0; i < count; i++)
                {
                    int prevId = indices[(i + count - 1) % count];
                    int currId = indices[i];
                    int nextId = indices[(i + 1) % count];

                    var prev = v[prevId];
                    var curr = v[currId];
                    var next = v[nextId];

                    double cross = ((curr.X - prev.X) * (next.Y - prev.Y)) - ((curr.Y - prev.Y) * (next.X - prev.X));
                    if (cross > absZero)
                    {
                        bool isEmpty = true;
                        for (int j = 0; j < count; j++)
                        {
                            int testId = indices[j];
                            if (testId == prevId || testId == currId || testId == nextId) continue;

                            // The strict test lets bridge duplicates, which sit exactly on a
                            // corner of the candidate, pass without blocking it.
                            if (ContainsStrict(v[testId].X, v[testId].Y,
                                         prev.X, prev.Y, curr.X, curr.Y, next.X, next.Y))
                            {
                                isEmpty = false;
                                break;
                            }
                        }

                        if (isEmpty)
                        {
                            // PushTriangle may discard the triangle, but the vertex is removed
                            // either way.
                            PushTriangle(triangles, v, prevId, currId, nextId, absZero);
                            indices.RemoveAt(i);
                            removed = true;
                            break;
                        }
                    }
                }

                if (!removed)
                {
                    break;
                }
            }

            // Fallback terminal pivot fan for residual geometry
            for (int i = 1; i < indices.Count - 1; i++)
            {
                PushTriangle(triangles, v, indices[0], indices[i], indices[i + 1], absZero);
            }
        }

        private static void PushTriangle(List<int[]> triangles, List<PlanarVertex> v,
            int idA, int idB, int idC, double absZero)
        {
            var pA = v[idA];
            var pB = v[idB];
            var pC = v[idC];

            // Triangles with two corners sharing an Id, such as those from bridge duplicates, and
            // near-zero-area triangles are silently dropped.
            if (pA.Id == pB.Id || pB.Id == pC.Id || pA.Id == pC.Id) return;
            if (Math.Abs((pB.X - pA.X) * (pC.Y - pA.Y) - (pB.Y - pA.Y) * (pC.X - pA.X)) <= absZero) return;

            triangles.Add(new[] { pA.Id, pB.Id, pC.Id });
        }

        /// <summary>Shoelace polygon signed area. Positive indicates CCW.</summary>
        private static double AreaOf(IReadOnlyList<PlanarVertex> poly)
        {
            double area = 0.0;
            int count = poly.Count;
            for (int i = 0; i < count; i++)
            {
                int j = (i + 1) % count;
                area += (poly[i].X * poly[j].Y) - (poly[j].X * poly[i].Y);
            }
            // Positive means CCW. An empty list gives 0.
            return 0.5 * area;
        }

        /// <summary>Maximum X scalar coordinates in a vertex polygon loop.</summary>
        private static double MaxX(IReadOnlyList<PlanarVertex> poly)
        {
            // An empty loop yields NegativeInfinity, which sorts it last.
            double m = double.NegativeInfinity;
            foreach (var pt in poly)
            {
                if (pt.X > m) m = pt.X;
            }
            return m;
        }

        /// <summary>
        /// Remove vertices that are redundant/collinear (e.g. shared boundary anchor points 
        /// between face layers) to keep surface triangulation clean and watertight.
        /// </summary>
        private static void PruneCollinearVertices(List<int> workingIndices, IReadOnlyList<double> px, IReadOnlyList<double> py, double absZero)
        {
            bool changed = true;
            // Pruning never goes below three vertices. After each removal the scan restarts,
            // because neighbours change.
            while (changed && workingIndices.Count > 3)
            {
                changed = false;
                int remaining = workingIndices.Count;
                for (int i = 0; i < remaining; i++)
                {
                    int prevIdx = workingIndices[(i + remaining - 1) % remaining];
                    int currIdx = workingIndices[i];
                    int nextIdx = workingIndices[(i + 1) % remaining];

                    double x1 = px[prevIdx], y1 = py[prevIdx];
                    double x2 = px[currIdx], y2 = py[currIdx];
                    double x3 = px[nextIdx], y3 = py[nextIdx];

                    double edgeDx = x3 - x1;
                    double edgeDy = y3 - y1;
                    double edgeLen = Math.Sqrt(edgeDx * edgeDx + edgeDy * edgeDy);
                    double cross = (x2 - x1) * edgeDy - (y2 - y1) * edgeDx;
                    // When prev and next coincide, the distance is taken as 0, so the spike vertex
                    // between them is removed.
                    double distToEdge = edgeLen > 1e-30 ? Math.Abs(cross) / edgeLen : 0.0;

                    // If vertex is practically collinear/on-edge within local absolute epsilon, prune it.
                    if (distToEdge <= absZero)
                    {
                        workingIndices.RemoveAt(i);
                        changed = true;
                        break;
                    }
                }
            }
        }

        /// <summary>Orients triangle vertices based on original winding of input points.</summary>
        private static int[] Orient(int a, int b, int c, bool wasCW)
        {
            // Swapping the first and last corners reverses the winding, which maps a triangle from
            // the reversed order back to the input's CW order.
            return wasCW ? new int[] { c, b, a } : new int[] { a, b, c };
        }

        /// <summary>
        /// Tests whether point (px, py) lies inside triangle (A, B, C) or on its edges.
        /// </summary>
        private static bool Contains(double px, double py, double ax, double ay, double bx, double by, double cx, double cy)
        {
            double d1 = (px - bx) * (ay - by) - (ax - bx) * (py - by);
            double d2 = (px - cx) * (by - cy) - (bx - cx) * (py - cy);
            double d3 = (px - ax) * (cy - ay) - (cx - ax) * (py - ay);

            bool hasNeg = (d1 < 0) || (d2 < 0) || (d3 < 0);
            bool hasPos = (d1 > 0) || (d2 > 0) || (d3 > 0);

            // Returns true when no two signs disagree, so points on edges and on vertices count as
            // inside.
            return !(hasNeg && hasPos);
        }

        /// <summary>Point-in-triangle test that excludes points on the edges.</summary>
        private static bool ContainsStrict(double px, double py, double ax, double ay, double bx, double by, double cx, double cy)
        {
            double d1 = (px - bx) * (ay - by) - (ax - bx) * (py - by);
            double d2 = (px - cx) * (by - cy) - (bx - cx) * (py - cy);
            double d3 = (px - ax) * (cy - ay) - (cx - ax) * (py - ay);

            // Any zero sign means the point lies on the line through one edge. That includes
            // points past the triangle on that line, and all such points are rejected.
            if (d1 == 0.0 || d2 == 0.0 || d3 == 0.0) return false; // Exclude edge collinearity

            bool hasNeg = (d1 < 0) || (d2 < 0) || (d3 < 0);
            bool hasPos = (d1 > 0) || (d2 > 0) || (d3 > 0);

            return !(hasNeg && hasPos);
        }
    }
}
