/*
 * Builds a 2D triangulation of points inside a large enclosing triangle, keeps it Delaunay by
 * flipping edges after each insertion, forces chosen segments in as constrained edges, and flags
 * the triangles that belong to the meshed domain. Triangles live in flat parallel lists indexed by
 * triangle number. Every change kills old triangles and appends new ones, so indices only grow and
 * callers must check IsAlive. Insert and TryInsertInside locate a point by walking from a hint,
 * split an edge or a triangle, and call Legalize. InsertConstrainedEdge recovers a segment by
 * flipping crossed edges or by inserting extra vertices. The keep flags that TryInsertInside needs
 * are false everywhere until MarkDomain runs.
 */
using System;
using System.Collections.Generic;

namespace Valdelio.Core.Meshing
{
    /// <summary>
    /// Incremental Delaunay triangulation with point location by walking,
    /// vertex insertion with edge flips, constrained-edge recovery and
    /// classification of the triangles inside the meshed domain.
    /// </summary>
    /// <remarks>
    /// Triangle corners are stored counter-clockwise. <c>nbr[3i + k]</c> is the
    /// neighbour across the edge opposite corner <c>k</c>; <c>-1</c> marks the
    /// exterior. Removed triangles stay in the lists with <c>alive = false</c>.
    /// </remarks>
    internal sealed class DelaunayTriangulation
    {
        /// <summary>
        /// Indices 0 to 2 are the super-triangle corners, and MarkDomain relies on that to spot
        /// regions that touch the outside.
        /// </summary>
        public readonly List<Vec2> Vertices = new List<Vec2>();
        /// <summary>
        /// Three corner indices per triangle, so triangle t occupies entries 3t to 3t+2.
        /// </summary>
        private readonly List<int> tri = new List<int>();
        private readonly List<int> nbr = new List<int>();
        /// <summary>
        /// Dead triangles keep their slots so that indices held elsewhere stay valid; they are only
        /// skipped.
        /// </summary>
        private readonly List<bool> alive = new List<bool>();
        /// <summary>
        /// Starts false and new triangles inherit it from the ones they replace, so everything
        /// stays false until MarkDomain assigns regions.
        /// </summary>
        private readonly List<bool> keep = new List<bool>();
        /// <summary>
        /// One triangle touching each vertex, used as the starting point by TrianglesIncidentTo.
        /// Every routine that kills triangles also creates new ones on all of the old corners, so
        /// AddTriangle keeps these entries pointing at live triangles.
        /// </summary>
        private readonly List<int> vertTri = new List<int>();
        /// <summary>
        /// Keys come from EdgeKey, so the same edge matches in either vertex order.
        /// </summary>
        private readonly HashSet<long> constrained = new HashSet<long>();
        // Walk hint: the last triangle a walk returned or that was created, so
        // successive insertions start near the previous one.
        private int hint = 0;

        /// <summary>
        /// Only grows: when SplitEdge replaces a constrained edge, its end vertices stay in the
        /// set.
        /// </summary>
        private readonly HashSet<int> constrainedVertices = new HashSet<int>();

        // Geometric tolerances, scaled to the domain so they behave the same for
        // metre-sized and centimetre-sized models.
        private readonly double epsOrient;
        /// <summary>
        /// An in-circle determinant scales with length to the fourth power, while Orient scales
        /// with length squared.
        /// </summary>
        private readonly double epsInCircle;
        /// <summary>
        /// Squared weld distance. For a 10-unit model, points closer than 1e-7 merge.
        /// </summary>
        private readonly double weldSq;

        public DelaunayTriangulation(Vec2 min, Vec2 max)
        {
            // For a 10 by 4 box, width is 10, epsOrient is 1e-10 and weldSq is 1e-14. The 1e-9
            // floor stops a degenerate box from giving zero tolerances.
            double width = Math.Max(Math.Max(max.X - min.X, max.Y - min.Y), 1e-9);
            epsOrient = 1e-12 * width * width;
            epsInCircle = 1e-11 * width * width * width * width;
            weldSq = 1e-16 * width * width;

            double cx = 0.5 * (min.X + max.X);
            double cy = 0.5 * (min.Y + max.Y);
            // A super-triangle comfortably containing the padded domain.
            double half = 12.0 * width;
            // The corners are listed counter-clockwise, as the predicates require: Orient of the
            // three points is 48w·36w, which is positive.
            Vertices.Add(new Vec2(cx - 2.0 * half, cy - half));
            Vertices.Add(new Vec2(cx + 2.0 * half, cy - half));
            Vertices.Add(new Vec2(cx, cy + 2.0 * half));
            // All three corners point at triangle 0, the only triangle at this point.
            vertTri.Add(0);
            vertTri.Add(0);
            vertTri.Add(0);
            AddTriangle(0, 1, 2, -1, -1, -1, false);
        }

        /// <summary>
        /// Dead triangles are counted too, so loops over 0..TriangleCount must check IsAlive.
        /// </summary>
        public int TriangleCount { get { return tri.Count / 3; } }

        public bool IsAlive(int t) { return alive[t]; }

        public bool IsKept(int t) { return keep[t]; }

        public int Tri(int t, int k) { return tri[3 * t + k]; }

        public int Nbr(int t, int k) { return nbr[3 * t + k]; }

        /// <summary>
        /// Constrained edges are never crossed by Legalize, and they bound the regions in
        /// MarkDomain.
        /// </summary>
        public bool IsConstrained(int a, int b) { return constrained.Contains(EdgeKey(a, b)); }

        public bool IsConstrainedVertex(int v) { return constrainedVertices.Contains(v); }

        /// <summary>
        /// Only the coordinates change; connectivity stays as it is and nothing is re-legalized.
        /// </summary>
        public void SetVertex(int v, Vec2 p) { Vertices[v] = p; }

        /// <summary>
        /// The key and both end vertices are recorded together, so IsConstrainedVertex sees every
        /// endpoint.
        /// </summary>
        private void AddConstrainedEdge(int a, int b) { constrained.Add(EdgeKey(a, b)); constrainedVertices.Add(a); constrainedVertices.Add(b); }

        // ------------------------------------------------------------------ //
        // Geometric predicates.
        // ------------------------------------------------------------------ //

        /// <summary>Twice the signed area of (a,b,c); positive when counter-clockwise.</summary>
        public static double Orient(Vec2 a, Vec2 b, Vec2 c)
        {
            // A result of zero means the points are collinear, and callers compare it with
            // ±epsOrient rather than with 0.
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        /// <summary>
        /// The lifted 3×3 determinant with p moved to the origin. It is positive when p lies
        /// strictly inside the circumcircle of a counter-clockwise a, b, c.
        /// </summary>
        private static double InCircle(Vec2 a, Vec2 b, Vec2 c, Vec2 p)
        {
            double ax = a.X - p.X, ay = a.Y - p.Y;
            double bx = b.X - p.X, by = b.Y - p.Y;
            double cx = c.X - p.X, cy = c.Y - p.Y;
            double a2 = ax * ax + ay * ay;
            double b2 = bx * bx + by * by;
            double c2 = cx * cx + cy * cy;
            return ax * (by * c2 - b2 * cy) - ay * (bx * c2 - b2 * cx) + a2 * (bx * cy - by * cx);
        }

        /// <summary>
        /// Only checks that the projection of p falls strictly between a and b, so both endpoints
        /// are excluded. Callers test collinearity separately with Orient.
        /// </summary>
        private static bool OnSegment(Vec2 a, Vec2 b, Vec2 p)
        {
            Vec2 d = b - a;
            double t = Vec2.Dot(p - a, d);
            return t > 0.0 && t < Vec2.Dot(d, d);
        }

        // ------------------------------------------------------------------ //
        // Insertion.
        // ------------------------------------------------------------------ //

        /// <summary>
        /// Inserts <paramref name="p"/>, walking from <paramref name="seed"/> (or
        /// the hint), and returns its vertex index. <paramref name="inserted"/> is
        /// false when p welds onto an existing vertex.
        /// </summary>
        public int Insert(Vec2 p, out bool inserted, int seed = -1)
        {
            // Constrained edges may be split here; SplitEdge then keeps both halves constrained.
            return InsertAt(Walk(p, seed), p, out inserted, true);
        }

        /// <summary>
        /// Inserts <paramref name="p"/> only when it lies in a kept triangle and
        /// would not split a constrained edge; returns -1 otherwise.
        /// </summary>
        public int TryInsertInside(Vec2 p, out bool inserted, int seed = -1)
        {
            inserted = false;
            // NaN or infinite coordinates would break every Orient test, so they are rejected
            // before walking.
            if (double.IsNaN(p.X) || double.IsInfinity(p.X) || double.IsNaN(p.Y) || double.IsInfinity(p.Y))
                return -1;
            int t = Walk(p, seed);
            // A point that falls in a triangle outside the domain (or in any triangle before
            // MarkDomain) is refused.
            if (!keep[t])
                return -1;
            for (int k = 0; k < 3; k++)
            {
                // Walk can give up and return a triangle that does not contain p, for example when
                // p is outside the hull. This test rejects that case, with the same tolerance Walk
                // uses.
                if (Orient(Vertices[Tri(t, (k + 1) % 3)],
                           Vertices[Tri(t, (k + 2) % 3)], p) < -epsOrient)
                    return -1;
            }
            // Passing false makes InsertAt refuse to split a constrained edge.
            return InsertAt(t, p, out inserted, false);
        }

        /// <summary>
        /// Inserts <paramref name="p"/> into triangle <paramref name="t"/>: welds
        /// to a corner within tolerance, splits an edge it lies on, or splits the
        /// triangle itself.
        /// </summary>
        private int InsertAt(int t, Vec2 p, out bool inserted, bool splitConstrained)
        {
            for (int k = 0; k < 3; k++)
            {
                // The weld test comes first, so a point sitting on a corner is never treated as
                // lying on one of its edges.
                if (Vec2.DistanceSq(Vertices[Tri(t, k)], p) <= weldSq)
                {
                    inserted = false;
                    return Tri(t, k);
                }
            }
            for (int k = 0; k < 3; k++)
            {
                int a = Tri(t, (k + 1) % 3);
                int b = Tri(t, (k + 2) % 3);
                Vec2 pa = Vertices[a];
                Vec2 pb = Vertices[b];
                // Near-collinear and strictly between the edge's ends. Such a point would leave a
                // zero-area sliver if the triangle were split at it.
                if (Math.Abs(Orient(pa, pb, p)) <= epsOrient && OnSegment(pa, pb, p))
                {
                    // Returns -1 with inserted false, and TryInsertInside passes that straight
                    // through.
                    if (!splitConstrained && constrained.Contains(EdgeKey(a, b)))
                    {
                        inserted = false;
                        return -1;
                    }
                    inserted = true;
                    return SplitEdge(t, k, p);
                }
            }
            inserted = true;
            return SplitTriangle(t, p);
        }

        /// <summary>Point walk starting from <paramref name="seed"/> (or the hint).</summary>
        private int Walk(Vec2 p, int seed)
        {
            // An invalid or dead seed falls back to the hint, and a stale hint falls back to the
            // newest live triangle.
            int current = (seed >= 0 && seed < TriangleCount && alive[seed]) ? seed : hint;
            if (current < 0 || current >= TriangleCount || !alive[current])
                current = FirstAlive();

            // A straight point walk is finite for well-formed input, but the epsilon
            // predicates can in principle produce a cycle. Bound it, then fall back
            // to a linear scan.
            int budget = 4 * TriangleCount + 64;
            for (int step = 0; step < budget; step++)
            {
                bool moved = false;
                for (int k = 0; k < 3; k++)
                {
                    Vec2 a = Vertices[Tri(current, (k + 1) % 3)];
                    Vec2 b = Vertices[Tri(current, (k + 2) % 3)];
                    // p is strictly to the right of the edge opposite corner k, so it lies beyond
                    // that edge and the walk crosses it.
                    if (Orient(a, b, p) < -epsOrient)
                    {
                        int n = Nbr(current, k);
                        // Exterior edges (-1) are not crossed. A point outside the hull therefore
                        // stops at a boundary triangle instead of failing.
                        if (n >= 0 && alive[n]) { current = n; moved = true; break; }
                    }
                }
                // No edge separates p from this triangle, so p is inside it or on its boundary,
                // within tolerance.
                if (!moved) { hint = current; return current; }
            }

            // A full scan for a triangle that holds p within tolerance. If none does, the newest
            // live triangle is returned.
            for (int t = 0; t < TriangleCount; t++)
            {
                if (!alive[t]) continue;
                bool ok = true;
                for (int k = 0; k < 3 && ok; k++)
                    ok = Orient(Vertices[Tri(t, (k + 1) % 3)],
                                Vertices[Tri(t, (k + 2) % 3)], p) >= -epsOrient;
                if (ok) { hint = t; return t; }
            }
            return FirstAlive();
        }

        private int FirstAlive()
        {
            // Scans from the highest index down, which returns the most recently created live
            // triangle.
            for (int t = TriangleCount - 1; t >= 0; t--)
                if (alive[t]) return t;
            // Only reachable if every triangle has been killed.
            throw new InvalidOperationException("Delaunay triangulation is empty.");
        }

        /// <summary>Splits triangle <paramref name="t"/> into three around a new vertex at <paramref name="p"/>.</summary>
        private int SplitTriangle(int t, Vec2 p)
        {
            int c0 = Tri(t, 0);
            int c1 = Tri(t, 1);
            int c2 = Tri(t, 2);
            int n0 = Nbr(t, 0);
            int n1 = Nbr(t, 1);
            int n2 = Nbr(t, 2);
            bool k = keep[t];
            // Corner and neighbour indices are read before Kill, because the new triangles reuse
            // them.
            int v = AddVertex(p);
            Kill(t);
            // Each new triangle puts v at corner 0 and keeps the old neighbour across the edge
            // opposite v. Corners 1 and 2 face the two sibling triangles.
            int t0 = AddTriangle(v, c1, c2, n0, -1, -1, k);
            int t1 = AddTriangle(v, c2, c0, n1, -1, -1, k);
            int t2 = AddTriangle(v, c0, c1, n2, -1, -1, k);
            SetNbr(t0, 1, t1);
            SetNbr(t0, 2, t2);
            SetNbr(t1, 1, t2);
            SetNbr(t1, 2, t0);
            SetNbr(t2, 1, t0);
            SetNbr(t2, 2, t1);
            // The outside neighbours still point at the killed triangle t until they are
            // redirected here.
            ReplaceNbr(n0, t, t0);
            ReplaceNbr(n1, t, t1);
            ReplaceNbr(n2, t, t2);
            // Only the three old edges, now opposite v, can violate the empty-circle rule after a
            // split.
            Legalize(new List<(int, int)> { (t0, 0), (t1, 0), (t2, 0) });
            return v;
        }

        /// <summary>
        /// Splits the edge opposite corner <paramref name="k"/> of triangle
        /// <paramref name="t"/> at a new vertex <paramref name="p"/>, together with
        /// the triangle across it. A constrained edge stays constrained in both halves.
        /// </summary>
        private int SplitEdge(int t, int k, Vec2 p)
        {
            int k1 = (k + 1) % 3;
            int k2 = (k + 2) % 3;
            int apex = Tri(t, k);
            int a = Tri(t, k1);
            int b = Tri(t, k2);
            // nextA lies across edge apex-a, the edge opposite b. nextB lies across edge apex-b.
            int nextA = Nbr(t, k2);
            int nextB = Nbr(t, k1);
            int across = Nbr(t, k);
            bool keepT = keep[t];
            // Remove returns whether the edge was constrained, and the two halves inherit that
            // status below.
            bool wasConstrained = constrained.Remove(EdgeKey(a, b));
            int v = AddVertex(p);
            List<(int, int)> stack = new List<(int, int)>();

            // The edge lies on the hull, so there is no triangle across it and only t is split in
            // two.
            if (across < 0)
            {
                Kill(t);
                int first = AddTriangle(apex, a, v, -1, -1, nextA, keepT);
                int second = AddTriangle(apex, v, b, -1, nextB, -1, keepT);
                SetNbr(first, 1, second);
                SetNbr(second, 2, first);
                ReplaceNbr(nextA, t, first);
                ReplaceNbr(nextB, t, second);
                if (wasConstrained)
                {
                    AddConstrainedEdge(a, v);
                    AddConstrainedEdge(v, b);
                }
                stack.Add((first, 2));
                stack.Add((second, 1));
                Legalize(stack);
                return v;
            }

            // The triangle across lists b before a, so its neighbours across otherApex-a and
            // otherApex-b sit at kOther+1 and kOther+2.
            int kOther = NbrIndex(across, t);
            int otherApex = Tri(across, kOther);
            int otherA = Nbr(across, (kOther + 1) % 3);
            int otherB = Nbr(across, (kOther + 2) % 3);
            bool keepOther = keep[across];
            Kill(t);
            Kill(across);
            // Four triangles meet at v. t0 and t1 keep t's keep flag, and t2 and t3 keep the flag
            // of the triangle across.
            int t0 = AddTriangle(apex, a, v, -1, -1, nextA, keepT);
            int t1 = AddTriangle(apex, v, b, -1, nextB, -1, keepT);
            int t2 = AddTriangle(otherApex, v, a, -1, otherA, -1, keepOther);
            int t3 = AddTriangle(otherApex, b, v, -1, -1, otherB, keepOther);
            SetNbr(t0, 0, t2);
            SetNbr(t0, 1, t1);
            SetNbr(t1, 0, t3);
            SetNbr(t1, 2, t0);
            SetNbr(t2, 0, t0);
            SetNbr(t2, 2, t3);
            SetNbr(t3, 0, t1);
            SetNbr(t3, 1, t2);
            ReplaceNbr(nextA, t, t0);
            ReplaceNbr(nextB, t, t1);
            ReplaceNbr(otherA, across, t2);
            ReplaceNbr(otherB, across, t3);
            if (wasConstrained)
            {
                AddConstrainedEdge(a, v);
                AddConstrainedEdge(v, b);
            }
            // Only the four outer edges of the two old triangles are queued, because the edges
            // through v are new.
            stack.Add((t0, 2));
            stack.Add((t1, 1));
            stack.Add((t2, 1));
            stack.Add((t3, 2));
            Legalize(stack);
            return v;
        }

        private int AddVertex(Vec2 p)
        {
            Vertices.Add(p);
            // Stays -1 until AddTriangle records a triangle on the vertex.
            vertTri.Add(-1);
            return Vertices.Count - 1;
        }

        // Creates a triangle from existing vertices, returning its index.
        private int AddTriangle(int v, int a, int b, int n0, int n1, int n2, bool k)
        {
            int t = TriangleCount;
            tri.Add(v); tri.Add(a); tri.Add(b);
            nbr.Add(n0); nbr.Add(n1); nbr.Add(n2);
            alive.Add(true);
            keep.Add(k);
            // All three corners point at the new triangle, which keeps vertTri valid after the old
            // triangles are killed.
            vertTri[v] = t;
            vertTri[a] = t;
            vertTri[b] = t;
            // Later walks start near recent changes.
            hint = t;
            return t;
        }

        private void Kill(int t)
        {
            // Neighbour links into t are not cleared here; callers redirect them with ReplaceNbr.
            alive[t] = false;
        }

        // ------------------------------------------------------------------ //
        // Neighbour adjacency helpers.
        // ------------------------------------------------------------------ //

        private void SetNbr(int t, int k, int n)
        {
            nbr[3 * t + k] = n;
        }

        private void ReplaceNbr(int t, int oldNbr, int newNbr)
        {
            // Exterior links (-1) are ignored, so callers can pass hull neighbours without
            // checking them.
            if (t < 0) return;
            for (int k = 0; k < 3; k++)
            {
                if (nbr[3 * t + k] == oldNbr)
                {
                    nbr[3 * t + k] = newNbr;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns which edge of t faces n. It throws when n is not a neighbour, which catches
        /// broken adjacency early.
        /// </summary>
        private int NbrIndex(int t, int n)
        {
            for (int k = 0; k < 3; k++)
                if (Nbr(t, k) == n) return k;
            throw new InvalidOperationException("Triangle adjacency is inconsistent.");
        }

        /// <summary>Local corner index of vertex v in triangle t, or -1.</summary>
        private int LocalCorner(int t, int v)
        {
            if (Tri(t, 0) == v) return 0;
            if (Tri(t, 1) == v) return 1;
            if (Tri(t, 2) == v) return 2;
            return -1;
        }

        // ------------------------------------------------------------------ //
        // Edge flips.
        // ------------------------------------------------------------------ //

        /// <summary>
        /// Flips every non-constrained edge on the stack whose opposite vertex
        /// lies inside the circumcircle, and pushes the new outer edges.
        /// </summary>
        private void Legalize(List<(int, int)> stack)
        {
            // The budget bounds the work in case tolerance effects make flips cycle. With 3 queued
            // edges and 100 triangles it is 64·11 + 800 = 1504 pops.
            int budget = 64 * (stack.Count + 8) + 8 * TriangleCount;
            while (stack.Count > 0 && budget-- > 0)
            {
                var (t, k) = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
                // Entries go stale when an earlier flip killed their triangle, so they are
                // skipped.
                if (t < 0 || t >= TriangleCount || !alive[t]) continue;
                int n = Nbr(t, k);
                // Hull edges have no triangle across and cannot be flipped.
                if (n < 0 || !alive[n]) continue;
                int a = Tri(t, (k + 1) % 3);
                int b = Tri(t, (k + 2) % 3);
                if (constrained.Contains(EdgeKey(a, b))) continue;
                int opposite = Tri(n, NbrIndex(n, t));
                // Values within epsInCircle count as cocircular and are left alone, which stops
                // flips from looping on four cocircular points.
                if (InCircle(Vertices[Tri(t, 0)], Vertices[Tri(t, 1)], Vertices[Tri(t, 2)], Vertices[opposite]) <= epsInCircle)
                    continue;
                int apex = Tri(t, k);
                // Flipping is only valid when apex, a, opposite, b form a strictly convex quad.
                // Otherwise the new triangles would be inverted or flat.
                if (Orient(Vertices[apex], Vertices[a], Vertices[opposite]) <= epsOrient
                    || Orient(Vertices[apex], Vertices[opposite], Vertices[b]) <= epsOrient)
                    continue;
                int first, second;
                Flip(t, k, out first, out second);
                // After the flip, all four outer edges of the quad may have become illegal, so
                // each is queued.
                stack.Add((first, 0));
                stack.Add((first, 2));
                stack.Add((second, 0));
                stack.Add((second, 1));
            }
        }

        /// <summary>Legalizes every interior edge of the triangulation.</summary>
        public void RestoreDelaunay()
        {
            List<(int, int)> stack = new List<(int, int)>();
            for (int t = 0; t < TriangleCount; t++)
            {
                if (!alive[t]) continue;
                for (int k = 0; k < 3; k++)
                {
                    // Nbr > t skips exterior edges (-1) and queues each shared edge once, from its
                    // lower-numbered triangle.
                    if (Nbr(t, k) > t)
                        stack.Add((t, k));
                }
            }
            Legalize(stack);
        }

        /// <summary>Flips the edge opposite corner <paramref name="k"/> of triangle <paramref name="t"/>.</summary>
        private void Flip(int t, int k, out int first, out int second)
        {
            int n = Nbr(t, k);
            int kn = NbrIndex(n, t);
            int apex = Tri(t, k);
            int a = Tri(t, (k + 1) % 3);
            int b = Tri(t, (k + 2) % 3);
            int opposite = Tri(n, kn);
            int nextA = Nbr(t, (k + 2) % 3);
            int nextB = Nbr(t, (k + 1) % 3);
            int otherA = Nbr(n, (kn + 1) % 3);
            int otherB = Nbr(n, (kn + 2) % 3);
            // Both new triangles are kept if either old one was, since the flip mixes their areas.
            bool keepBoth = keep[t] || keep[n];
            Kill(t);
            Kill(n);
            // first is apex, a, opposite and second is apex, opposite, b, so the new diagonal
            // apex-opposite lies between first corner 1 and second corner 2.
            first = AddTriangle(apex, a, opposite, otherA, -1, nextA, keepBoth);
            second = AddTriangle(apex, opposite, b, otherB, nextB, -1, keepBoth);
            SetNbr(first, 1, second);
            SetNbr(second, 2, first);
            // Outer neighbours are redirected from the killed pair to whichever new triangle now
            // holds their edge.
            ReplaceNbr(nextA, t, first);
            ReplaceNbr(nextB, t, second);
            ReplaceNbr(otherA, n, first);
            ReplaceNbr(otherB, n, second);
        }

        private static long EdgeKey(int a, int b)
        {
            // The smaller index goes in the high 32 bits and the larger in the low 32. EdgeKey(7,
            // 3) and EdgeKey(3, 7) both give 3<<32 | 7.
            if (a >= b)
                return (long)b << 32 | (uint)a;
            return (long)a << 32 | (uint)b;
        }

        // ------------------------------------------------------------------ //
        // Constrained edges.
        // ------------------------------------------------------------------ //

        /// <summary>
        /// Makes the segment between vertices <paramref name="a"/> and
        /// <paramref name="b"/> an edge of the triangulation and marks it
        /// constrained. Returns false when it could not be recovered.
        /// </summary>
        public bool InsertConstrainedEdge(int a, int b)
        {
            return EnforceEdge(a, b, 0);
        }

        private bool EnforceEdge(int a, int b, int depth)
        {
            if (a == b) return true;
            // Recursive splits can chain, so the depth cap stops the recovery from recursing
            // without end.
            if (depth > 48) return false;

            int foundT, foundK;
            // The segment already exists as an edge and only needs marking.
            if (TryFindEdge(a, b, out foundT, out foundK))
            {
                AddConstrainedEdge(a, b);
                return true;
            }

            Vec2 pa = Vertices[a];
            Vec2 pb = Vertices[b];
            int startT = -1;
            int startK = -1;
            // Searches the fan around a for the triangle whose edge opposite a is the first one
            // the segment crosses.
            foreach (int t in TrianglesIncidentTo(a))
            {
                int ka = LocalCorner(t, a);
                int u = Tri(t, (ka + 1) % 3);
                int x = Tri(t, (ka + 2) % 3);
                foreach (int c in new int[] { u, x })
                {
                    // A vertex lying on the segment splits it into two sub-edges.
                    if (c != b && Math.Abs(Orient(pa, pb, Vertices[c])) <= epsOrient && OnSegment(pa, pb, Vertices[c]))
                        return EnforceEdge(a, c, depth + 1) && EnforceEdge(c, b, depth + 1);
                }
                // With u strictly right of a→b and x strictly left, the segment leaves a through
                // edge u-x.
                if (Orient(pa, pb, Vertices[u]) < -epsOrient && Orient(pa, pb, Vertices[x]) > epsOrient)
                {
                    startT = t;
                    startK = ka;
                    break;
                }
            }
            // No crossing edge was found, for example because the segment runs along a
            // near-collinear neighbour. A midpoint vertex is inserted instead.
            if (startT < 0)
                return SplitAtMidpoint(a, b, depth);

            // Collect the edges crossed by the segment.
            List<(int, int)> crossed = new List<(int, int)>();
            int current = startT;
            int corner = startK;
            int budget = 4 * TriangleCount + 64;
            while (budget-- > 0)
            {
                int e0 = Tri(current, (corner + 1) % 3);
                int e1 = Tri(current, (corner + 2) % 3);
                // A constrained edge cannot be flipped. The segment is split where it meets that
                // edge, and the two parts are recovered separately.
                if (constrained.Contains(EdgeKey(e0, e1)))
                {
                    Vec2 hit = SegmentIntersection(pa, pb, Vertices[e0], Vertices[e1]);
                    bool inserted;
                    int mid = Insert(hit, out inserted);
                    // The intersection welded onto an endpoint, so recursing would not make
                    // progress.
                    if (mid == a || mid == b) return false;
                    return EnforceEdge(a, mid, depth + 1) && EnforceEdge(mid, b, depth + 1);
                }
                crossed.Add((e0, e1));
                int n = Nbr(current, corner);
                if (n < 0)
                    return SplitAtMidpoint(a, b, depth);
                int kn = NbrIndex(n, current);
                int opposite = Tri(n, kn);
                // Reaching b ends the walk, and crossed now holds every edge between a and b.
                if (opposite == b) break;
                double side = Orient(pa, pb, Vertices[opposite]);
                if (Math.Abs(side) <= epsOrient && OnSegment(pa, pb, Vertices[opposite]))
                    return EnforceEdge(a, opposite, depth + 1) && EnforceEdge(opposite, b, depth + 1);
                int c1 = Tri(n, (kn + 1) % 3);
                int c2 = Tri(n, (kn + 2) % 3);
                // Of the crossed edge's ends, left is on the positive side of a→b. If opposite is
                // on the left, the next crossed edge joins opposite and right, which is the edge
                // opposite left.
                int left = Orient(pa, pb, Vertices[c1]) > 0.0 ? c1 : c2;
                int right = left == c1 ? c2 : c1;
                current = n;
                corner = LocalCorner(n, side > 0.0 ? left : right);
            }
            // The walk ran out of steps, so the path may be unreliable and the midpoint fallback
            // is used.
            if (budget <= 0)
                return SplitAtMidpoint(a, b, depth);

            // Flip the crossed edges away; non-convex quads are retried later.
            Queue<(int, int)> queue = new Queue<(int, int)>(crossed);
            // These flips do not apply the empty-circle test. RestoreDelaunay can legalize the
            // non-constrained edges afterwards.
            int flipBudget = 64 * crossed.Count + 512;
            while (queue.Count > 0 && flipBudget-- > 0)
            {
                // Edges are kept as vertex pairs, not triangle slots, because each flip kills
                // triangles. A pair that no longer exists is skipped.
                var (v0, v1) = queue.Dequeue();
                int et, ek;
                if (!TryFindEdge(v0, v1, out et, out ek)) continue;
                double s0 = Orient(pa, pb, Vertices[v0]);
                double s1 = Orient(pa, pb, Vertices[v1]);
                // Both tests must hold strictly: the edge's ends lie on opposite sides of line
                // a-b, and a and b lie on opposite sides of the edge.
                if (!((s0 > epsOrient && s1 < -epsOrient) || (s0 < -epsOrient && s1 > epsOrient))) continue;
                double sa = Orient(Vertices[v0], Vertices[v1], pa);
                double sb = Orient(Vertices[v0], Vertices[v1], pb);
                if (!((sa > epsOrient && sb < -epsOrient) || (sa < -epsOrient && sb > epsOrient))) continue;
                int n = Nbr(et, ek);
                if (n < 0) continue;
                int kn = NbrIndex(n, et);
                int apex = Tri(et, ek);
                int opposite = Tri(n, kn);
                int c1 = Tri(et, (ek + 1) % 3);
                int c2 = Tri(et, (ek + 2) % 3);
                // The quad around this edge is not convex yet. The edge is re-queued so that other
                // flips can change its surroundings first.
                if (Orient(Vertices[apex], Vertices[c1], Vertices[opposite]) <= epsOrient
                    || Orient(Vertices[apex], Vertices[opposite], Vertices[c2]) <= epsOrient)
                {
                    queue.Enqueue((v0, v1));
                }
                else
                {
                    int first, second;
                    Flip(et, ek, out first, out second);
                    double sApex = Orient(pa, pb, Vertices[apex]);
                    double sOpposite = Orient(pa, pb, Vertices[opposite]);
                    // The new diagonal still crosses the segment, so it must also be flipped away.
                    if ((sApex > epsOrient && sOpposite < -epsOrient) || (sApex < -epsOrient && sOpposite > epsOrient))
                        queue.Enqueue((apex, opposite));
                }
            }

            // The flip budget may run out, or edges may be dropped, before the segment appears;
            // the midpoint split covers that case.
            if (TryFindEdge(a, b, out foundT, out foundK))
            {
                AddConstrainedEdge(a, b);
                return true;
            }
            return SplitAtMidpoint(a, b, depth);
        }

        private bool SplitAtMidpoint(int a, int b, int depth)
        {
            // A tighter cap than EnforceEdge's 48. Splitting at midpoints halves the sub-segments
            // each time.
            if (depth > 40) return false;
            Vec2 mid = (Vertices[a] + Vertices[b]) * 0.5;
            bool inserted;
            // Insert may split edges, including constrained ones. A midpoint that welds onto an
            // end vertex means the segment is too short to split further.
            int m = Insert(mid, out inserted);
            if (m == a || m == b) return false;
            return EnforceEdge(a, m, depth + 1) && EnforceEdge(m, b, depth + 1);
        }

        /// <summary>Point on segment a-b where it meets the line through c-d, clamped to the segment.</summary>
        private static Vec2 SegmentIntersection(Vec2 a, Vec2 b, Vec2 c, Vec2 d)
        {
            Vec2 ab = b - a;
            Vec2 cd = d - c;
            double cross = Vec2.Cross(ab, cd);
            // Near-parallel lines give no stable intersection, so the midpoint of a-b is used.
            if (Math.Abs(cross) < 1e-30) return (a + b) * 0.5;
            // Parameter along a-b: 0 gives a and 1 gives b. Clamping keeps the point on the
            // segment even when rounding pushes it slightly past an end.
            double t = Vec2.Cross(c - a, cd) / cross;
            if (t < 0.0) t = 0.0;
            else if (t > 1.0) t = 1.0;
            return a + ab * t;
        }

        public bool TryFindEdge(int a, int b, out int tOut, out int kOut)
        {
            foreach (int t in TrianglesIncidentTo(a))
            {
                int j = LocalCorner(t, b);
                if (j >= 0)
                {
                    int i = LocalCorner(t, a);
                    tOut = t;
                    // Corner indices sum to 3, so this is the third corner, the one opposite edge
                    // a-b. With a at 0 and b at 2, kOut is 1.
                    kOut = 3 - i - j;
                    return true;
                }
            }
            tOut = -1; kOut = -1;
            return false;
        }

        public List<int> TrianglesIncidentTo(int vertex)
        {
            List<int> result = new List<int>();
            int start = vertTri[vertex];
            // Returns an empty list when the vertex has no live triangle recorded.
            if (start < 0 || !alive[start]) return result;

            int t = start;
            int guard = TriangleCount + 8;
            while (guard-- > 0)
            {
                result.Add(t);
                int k = LocalCorner(t, vertex);
                // The neighbour across the edge opposite corner k+1 shares the edge from the
                // vertex to corner k+2. Following it turns one way around the vertex.
                int n = Nbr(t, (k + 1) % 3);
                // The fan closed back at start, so the vertex is interior and every triangle has
                // been listed.
                if (n == start) return result;
                if (n < 0) break;
                t = n;
            }

            // The first sweep hit the hull. This sweep turns the other way from start to collect
            // the rest of the fan.
            t = start;
            guard = TriangleCount + 8;
            while (guard-- > 0)
            {
                int k = LocalCorner(t, vertex);
                int n = Nbr(t, (k + 2) % 3);
                if (n < 0 || n == start) return result;
                result.Add(n);
                t = n;
            }
            return result;
        }

        // ------------------------------------------------------------------ //
        // Domain classification.
        // ------------------------------------------------------------------ //

        /// <summary>
        /// Groups the triangles into regions bounded by constrained edges and
        /// keeps a region when it does not touch the super-triangle and its
        /// first triangle's centroid lies inside an outer polygon and outside
        /// every hole.
        /// </summary>
        public void MarkDomain(List<Vec2[]> outer, List<Vec2[]> holes)
        {
            // Regions are found by flood fill across edges that are not constrained, so
            // constrained edges separate the regions.
            int count = TriangleCount;
            int[] region = new int[count];
            for (int i = 0; i < count; i++)
                region[i] = -1;
            Stack<int> stack = new Stack<int>();
            List<bool> regionKept = new List<bool>();

            for (int t = 0; t < count; t++)
            {
                if (!alive[t] || region[t] >= 0) continue;
                int id = regionKept.Count;
                bool touchesSuper = false;
                stack.Push(t);
                region[t] = id;
                List<int> members = new List<int>();
                while (stack.Count > 0)
                {
                    int current = stack.Pop();
                    members.Add(current);
                    for (int k = 0; k < 3; k++)
                    {
                        // A corner index below 3 is a super-triangle vertex, so the region reaches
                        // outside the input.
                        if (Tri(current, k) < 3)
                            touchesSuper = true;
                        int n = Nbr(current, k);
                        if (n >= 0 && alive[n] && region[n] < 0
                            && !constrained.Contains(EdgeKey(Tri(current, (k + 1) % 3), Tri(current, (k + 2) % 3))))
                        {
                            region[n] = id;
                            stack.Push(n);
                        }
                    }
                }

                bool kept = false;
                // One centroid stands for the whole region, because constrained edges should keep
                // a region from straddling a polygon boundary.
                if (!touchesSuper)
                {
                    int first = members[0];
                    Vec2 centroid = new Vec2(
                        (Vertices[Tri(first, 0)].X + Vertices[Tri(first, 1)].X + Vertices[Tri(first, 2)].X) / 3.0,
                        (Vertices[Tri(first, 0)].Y + Vertices[Tri(first, 1)].Y + Vertices[Tri(first, 2)].Y) / 3.0);
                    // A null outer list keeps nothing, while a null hole list excludes nothing,
                    // because InsideAny returns false for null.
                    kept = InsideAny(outer, centroid) && !InsideAny(holes, centroid);
                }
                regionKept.Add(kept);
                foreach (int m in members)
                    keep[m] = kept;
            }
        }

        private static bool InsideAny(List<Vec2[]> polygons, Vec2 p)
        {
            // An empty list also returns false, because no polygon can match.
            if (polygons == null) return false;
            foreach (Vec2[] polygon in polygons)
            {
                if (PointInPolygon(polygon, p)) return true;
            }
            return false;
        }

        /// <summary>Even-odd ray-crossing test.</summary>
        private static bool PointInPolygon(Vec2[] polygon, Vec2 p)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                // The half-open test counts a vertex exactly once when the ray passes through it,
                // and it skips horizontal edges. This also rules out division by zero below.
                if ((polygon[i].Y > p.Y) != (polygon[j].Y > p.Y))
                {
                    // The x where edge j-i meets the horizontal line through p. Only crossings to
                    // the right of p toggle the result.
                    double x = polygon[j].X + (p.Y - polygon[j].Y) / (polygon[i].Y - polygon[j].Y) * (polygon[i].X - polygon[j].X);
                    if (p.X < x)
                        inside = !inside;
                }
            }
            return inside;
        }
    }
}
