/*
 * Turns one planar face into a mesh in a fixed order: all input points go into a Delaunay
 * triangulation sized to their bounding box, loop and polyline segments are forced in as
 * constraints, the domain is marked from outer and hole loops, Refine adds points until kept
 * triangles are small and well shaped, Smooth relaxes only added interior vertices, and kept
 * triangles may be greedily paired into quads. A source map filled before refinement tells input
 * points from added ones. Output vertices are renumbered in order of first use, and ear clipping
 * takes over when no triangle is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdelio.Core.Meshing
{
    /// <summary>
    /// Meshes one flat face given as a <see cref="PlanarMeshInput"/>: a constrained Delaunay
    /// triangulation of its loops and constraint polylines, refined until no free edge is longer
    /// than the local size, smoothed, and (optionally) paired into quads.
    /// </summary>
    /// <remarks>
    /// Input points keep their index in <see cref="MeshResult.Source"/>; points the mesher adds get -1.
    /// Loop segments are not split, so neighbouring faces that share boundary samples stay stitched.
    /// When the triangulation keeps nothing, the loops are ear-clipped instead.
    /// </remarks>
    public static class SurfaceMesher
    {
        /// <summary>
        /// Upper bound on refinement sweeps; Refine also stops earlier after a sweep that inserts
        /// nothing.
        /// </summary>
        private const int MaxPasses = 64;
        /// <summary>
        /// Base smoothing count, scaled by Regularity in Mesh: Regularity 0 gives 3 passes, 1 gives
        /// round(3 × 4) = 12, 0.5 gives round(7.5) = 8 under Math.Round's round-half-to-even.
        /// </summary>
        private const int SmoothingPasses = 3;

        public static MeshResult Mesh(PlanarMeshInput input, MesherOptions options)
        {
            var result = new MeshResult();
            // Null input, no outer loop or fewer than three points give an empty result, not an
            // exception.
            if (input == null || input.OuterLoops.Count == 0 || input.Points.Count < 3)
                return result;
            options ??= new MesherOptions();
            Func<bool> shouldCancel = options.ShouldCancel;

            // The box of all input points, hole and constraint points included, bounds the
            // triangulation, so every later insertion lies inside it.
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (Vec2 p in input.Points)
            {
                minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y);
                maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y);
            }
            var dt = new DelaunayTriangulation(new Vec2(minX, minY), new Vec2(maxX, maxY));

            // Input points first: their triangulation vertex keeps the input index as its source.
            var source = new Dictionary<int, int>();
            var vertexOf = new int[input.Points.Count];
            for (int i = 0; i < input.Points.Count; i++)
            {
                // Two input points may yield the same vertex; the check below keeps the first
                // input index as that vertex's source.
                vertexOf[i] = dt.Insert(input.Points[i], out _);
                if (!source.ContainsKey(vertexOf[i]))
                    source[vertexOf[i]] = i;
            }

            // A non-positive TargetSize falls back to 1. Example: TargetSize 0.5 with MinSize 0.2
            // gives hMin 0.2; with MinSize 2 or 0, hMin is clamped or defaulted to 0.5.
            double hMax = options.TargetSize > 0 ? options.TargetSize : 1.0;
            double hMin = Math.Min(options.MinSize > 0 ? options.MinSize : hMax, hMax);
            // Records every constraint segment in a grid with cell size hMax so Refine can ask
            // which segments lie near a candidate point.
            var segments = new SegmentGrid(hMax);
            void Constrain(int from, int to)
            {
                int a = vertexOf[from], b = vertexOf[to];
                // Skips segments whose two ends collapsed onto one vertex, so no zero-length
                // constraint is inserted.
                if (a == b)
                    return;
                dt.InsertConstrainedEdge(a, b);
                segments.Add(dt.Vertices[a], dt.Vertices[b]);
            }
            // Loops are closed by wrapping the last point back to the first; constraint polylines
            // below stay open.
            foreach (int[] loop in input.OuterLoops.Concat(input.HoleLoops))
                for (int k = 0; k < loop.Length; k++)
                    Constrain(loop[k], loop[(k + 1) % loop.Length]);
            foreach (int[] polyline in input.Constraints)
                for (int k = 0; k + 1 < polyline.Length; k++)
                    Constrain(polyline[k], polyline[k + 1]);

            List<Vec2[]> outer = input.OuterLoops.Select(l => l.Select(i => input.Points[i]).ToArray()).ToList();
            List<Vec2[]> holes = input.HoleLoops.Select(l => l.Select(i => input.Points[i]).ToArray()).ToList();
            // Must follow all constraint insertion, since IsKept is read only after this call and
            // the marking works from the constrained loops.
            dt.MarkDomain(outer, holes);

            var features = new List<Vec2>(input.CriticalPoints);
            // Critical indices outside the point list are dropped silently instead of throwing.
            if (input.Critical != null)
                features.AddRange(input.Critical.Where(i => i >= 0 && i < input.Points.Count).Select(i => input.Points[i]));
            var sizeField = new SizeField2(features, hMax, hMin, options.Grading);

            Refine(dt, sizeField, segments, options.MaxVertices, shouldCancel);
            // Smoothing runs after refinement so it only moves vertices Refine added; input points
            // are never moved.
            Smooth(dt, source, (int)Math.Round(SmoothingPasses * (1 + 3 * options.Regularity)));

            var triangles = new List<int[]>();
            for (int t = 0; t < dt.TriangleCount; t++)
                if (dt.IsAlive(t) && dt.IsKept(t))
                    triangles.Add(new[] { dt.Tri(t, 0), dt.Tri(t, 1), dt.Tri(t, 2) });
            // Falls back when refinement and marking left no kept triangle, e.g. when the loops
            // did not enclose any triangle.
            if (triangles.Count == 0)
                return EarClip(input);

            List<int[]> faces = options.Quads ? PairIntoQuads(dt, triangles, options.MaxAspect) : triangles;
            // Maps triangulation vertex to output index so each vertex appears once; vertices of
            // dropped triangles, and vertices no face uses, never reach the output.
            var outputIndex = new Dictionary<int, int>();
            foreach (int[] face in faces)
            {
                var mapped = new int[face.Length];
                for (int k = 0; k < face.Length; k++)
                {
                    int v = face[k];
                    if (!outputIndex.TryGetValue(v, out int o))
                    {
                        o = result.Vertices.Count;
                        result.Vertices.Add(dt.Vertices[v]);
                        // Added vertices report -1, which is how callers tell them from input
                        // points.
                        result.Source.Add(source.TryGetValue(v, out int s) ? s : -1);
                        outputIndex[v] = o;
                    }
                    mapped[k] = o;
                }
                result.Faces.Add(mapped);
                if (mapped.Length == 4) result.QuadCount++; else result.TriangleCount++;
            }
            return result;
        }

        /// <summary>
        /// Inserts circumcentres (or midpoints of the longest free edge) into kept triangles whose free
        /// edges are longer than the local size or whose shape is poor, until nothing changes.
        /// </summary>
        private static void Refine(DelaunayTriangulation dt, SizeField2 sizeField, SegmentGrid segments, int maxVertices, Func<bool> shouldCancel)
        {
            for (int pass = 0; pass < MaxPasses; pass++)
            {
                int inserted = 0;
                // The triangle count is fixed at the start of the sweep, so triangles created
                // during it wait for the next sweep; the sweep also stops once MaxVertices is
                // reached.
                int count = dt.TriangleCount;
                for (int t = 0; t < count && dt.Vertices.Count < maxVertices; t++)
                {
                    if (!dt.IsAlive(t) || !dt.IsKept(t))
                        continue;
                    // Cancellation is checked once per triangle that is considered, and the
                    // exception leaves Mesh without a result.
                    if (shouldCancel != null && shouldCancel())
                        throw new OperationCanceledException();
                    Vec2 a = dt.Vertices[dt.Tri(t, 0)], b = dt.Vertices[dt.Tri(t, 1)], c = dt.Vertices[dt.Tri(t, 2)];
                    Vec2 centroid = (a + b + c) * (1.0 / 3.0);
                    double h = sizeField.SizeAt(centroid);

                    // Longest edge that is not a constraint (edge k is opposite corner k).
                    int longest = -1;
                    double longestLength = 0.0, shortest = double.MaxValue;
                    for (int k = 0; k < 3; k++)
                    {
                        int p = dt.Tri(t, (k + 1) % 3), q = dt.Tri(t, (k + 2) % 3);
                        double length = Vec2.Distance(dt.Vertices[p], dt.Vertices[q]);
                        shortest = Math.Min(shortest, length);
                        // Constraint edges are never chosen, so boundary segments are not split
                        // and neighbouring faces stay stitched.
                        if (!dt.IsConstrained(p, q) && length > longestLength)
                        {
                            longestLength = length;
                            longest = k;
                        }
                    }
                    // Only free edges count here, so a triangle whose long edges are all
                    // constraints is never too large.
                    bool tooLarge = longest >= 0 && longestLength > h;
                    double radius = Circumradius(a, b, c, out Vec2 centre);
                    // Poor shape is a circumradius over shortest edge above √2, only when the
                    // shortest edge exceeds half of HMin so tiny features do not refine forever.
                    // Example: sides 1 and 1 with 150° between them give a third side ≈ 1.932 and
                    // R ≈ 1.932 > 1.414, so the triangle is poor.
                    bool poorShape = shortest > 0.5 * sizeField.HMin && radius > Math.Sqrt(2.0) * shortest;
                    if (!tooLarge && !poorShape)
                        continue;

                    bool added = false;
                    // A circumcentre within half the local size of any constraint segment is not
                    // used, keeping new points off the boundaries.
                    if (!double.IsNaN(centre.X) && !segments.AnyWithin(centre, 0.5 * h))
                        dt.TryInsertInside(centre, out added, t);
                    // The midpoint of the longest free edge is the fallback only for size; a
                    // poorly shaped triangle whose centre was refused is left alone.
                    if (!added && tooLarge && dt.IsAlive(t))
                    {
                        Vec2 midpoint = (dt.Vertices[dt.Tri(t, (longest + 1) % 3)] + dt.Vertices[dt.Tri(t, (longest + 2) % 3)]) * 0.5;
                        dt.TryInsertInside(midpoint, out added, t);
                    }
                    if (added)
                        inserted++;
                }
                // A sweep that inserts nothing ends refinement before MaxPasses.
                if (inserted == 0)
                    break;
            }
        }

        /// <summary>Circumradius of a triangle; the centre is NaN for a degenerate one.</summary>
        private static double Circumradius(Vec2 a, Vec2 b, Vec2 c, out Vec2 centre)
        {
            Vec2 ab = b - a, ac = c - a;
            // Twice the signed area; below 1e-300 the three points count as collinear and the
            // caller gets a NaN centre with a huge radius.
            double d = 2.0 * Vec2.Cross(ab, ac);
            if (Math.Abs(d) < 1e-300)
            {
                centre = new Vec2(double.NaN, double.NaN);
                return double.MaxValue;
            }
            double ab2 = Vec2.Dot(ab, ab), ac2 = Vec2.Dot(ac, ac);
            // Example: a (0,0), b (2,0), c (0,2) give d = 8 and offset (1,1), the hypotenuse
            // midpoint, radius √2.
            var offset = new Vec2((ac.Y * ab2 - ab.Y * ac2) / d, (ab.X * ac2 - ac.X * ab2) / d);
            centre = a + offset;
            return offset.Length;
        }

        /// <summary>Moves added interior vertices towards the mean of their neighbours where every incident triangle stays valid, in as many passes as the regularity asks.</summary>
        private static void Smooth(DelaunayTriangulation dt, Dictionary<int, int> source, int passes)
        {
            for (int pass = 0; pass < passes; pass++)
            {
                // Starts at index 3, so the triangulation's first three vertices are never moved.
                for (int v = 3; v < dt.Vertices.Count; v++)
                {
                    if (source.ContainsKey(v) || dt.IsConstrainedVertex(v))
                        continue;
                    List<int> ring = dt.TrianglesIncidentTo(v);
                    // Vertices whose ring is not closed or touches an unkept triangle are left in
                    // place, so the domain edge does not move.
                    if (ring.Count < 3 || ring.Any(t => !dt.IsKept(t)))
                        continue;
                    var neighbours = new HashSet<int>();
                    foreach (int t in ring)
                        for (int k = 0; k < 3; k++)
                            if (dt.Tri(t, k) != v)
                                neighbours.Add(dt.Tri(t, k));
                    double x = 0, y = 0;
                    foreach (int n in neighbours)
                    {
                        x += dt.Vertices[n].X;
                        y += dt.Vertices[n].Y;
                    }
                    Vec2 old = dt.Vertices[v];
                    dt.SetVertex(v, new Vec2(x / neighbours.Count, y / neighbours.Count));
                    // A move that flips or flattens any incident triangle is undone, so smoothing
                    // never inverts an element.
                    if (ring.Any(t => DelaunayTriangulation.Orient(dt.Vertices[dt.Tri(t, 0)], dt.Vertices[dt.Tri(t, 1)], dt.Vertices[dt.Tri(t, 2)]) <= 0.0))
                        dt.SetVertex(v, old);
                }
                // Restores the Delaunay property once per pass, after all moves in that pass.
                dt.RestoreDelaunay();
            }
        }

        /// <summary>
        /// Joins neighbouring triangles across free edges into convex quads, best-shaped first;
        /// quads longer than <paramref name="maxAspect"/> times their shortest side stay triangles.
        /// </summary>
        private static List<int[]> PairIntoQuads(DelaunayTriangulation dt, List<int[]> triangles, double maxAspect)
        {
            // Keys each undirected edge by its smaller vertex first, so both triangles sharing it
            // land in one list.
            var byEdge = new Dictionary<(int, int), List<int>>();
            for (int i = 0; i < triangles.Count; i++)
                for (int k = 0; k < 3; k++)
                {
                    int p = triangles[i][k], q = triangles[i][(k + 1) % 3];
                    var key = p < q ? (p, q) : (q, p);
                    if (!byEdge.TryGetValue(key, out var list))
                        byEdge[key] = list = new List<int>();
                    list.Add(i);
                }

            var candidates = new List<(double Score, int First, int Second, int[] Quad)>();
            foreach (var entry in byEdge)
            {
                // Only interior edges shared by exactly two triangles and not constrained may
                // vanish inside a quad.
                if (entry.Value.Count != 2 || dt.IsConstrained(entry.Key.Item1, entry.Key.Item2))
                    continue;
                int[] quad = QuadOf(triangles[entry.Value[0]], triangles[entry.Value[1]], entry.Key);
                if (quad == null)
                    continue;
                double score = QuadDistortion(dt, quad, maxAspect);
                // Scores of 1 or more are refused: non-convex, too long, or an angle off by 90° or
                // more from a right angle.
                if (score < 1.0)
                    candidates.Add((score, entry.Value[0], entry.Value[1], quad));
            }
            candidates.Sort((x, y) => x.Score.CompareTo(y.Score));

            var used = new bool[triangles.Count];
            var faces = new List<int[]>();
            // Greedy by ascending score: a triangle already in a better quad blocks later
            // candidates using it; leftover triangles are emitted after all quads.
            foreach (var candidate in candidates)
            {
                if (used[candidate.First] || used[candidate.Second])
                    continue;
                used[candidate.First] = used[candidate.Second] = true;
                faces.Add(candidate.Quad);
            }
            for (int i = 0; i < triangles.Count; i++)
                if (!used[i])
                    faces.Add(triangles[i]);
            return faces;
        }

        /// <summary>The quad (counter-clockwise) made of two triangles sharing <paramref name="edge"/>.</summary>
        private static int[] QuadOf(int[] first, int[] second, (int, int) edge)
        {
            // The first triangle's corner off the shared edge is the apex; the other two follow in
            // that triangle's own order, keeping its winding.
            int k = Array.FindIndex(first, v => v != edge.Item1 && v != edge.Item2);
            int apex = first[k], from = first[(k + 1) % 3], to = first[(k + 2) % 3];
            int opposite = second.First(v => v != edge.Item1 && v != edge.Item2);
            // Example: first (a,b,c) with edge b–c and second's far corner d gives a,b,d,c,
            // walking round the outline without crossing the diagonal.
            return new[] { apex, from, opposite, to };
        }

        /// <summary>0 for a square, growing with skew; 1 or more when the quad is not convex or too long.</summary>
        private static double QuadDistortion(DelaunayTriangulation dt, int[] quad, double maxAspect)
        {
            double worst = 0.0, longest = 0.0, shortest = double.MaxValue;
            for (int k = 0; k < 4; k++)
            {
                Vec2 prev = dt.Vertices[quad[(k + 3) % 4]], here = dt.Vertices[quad[k]], next = dt.Vertices[quad[(k + 1) % 4]];
                // Any corner turning the wrong way or straight marks the quad non-convex and rules
                // it out.
                if (DelaunayTriangulation.Orient(prev, here, next) <= 0.0)
                    return double.MaxValue;
                Vec2 u = prev - here, w = next - here;
                double angle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, Vec2.Dot(u, w) / (u.Length * w.Length))));
                // Each corner's deviation from a right angle as a fraction of 90°; a square scores
                // 0, a rhombus with 60° and 120° corners scores 1/3.
                worst = Math.Max(worst, Math.Abs(angle - Math.PI / 2) / (Math.PI / 2));
                longest = Math.Max(longest, w.Length);
                shortest = Math.Min(shortest, w.Length);
            }
            // Side lengths are compared; with maxAspect 3, sides 4 and 1 make 4 > 3, so the pair
            // stays two triangles. A maxAspect of 0 or less turns this check off.
            if (maxAspect > 0 && longest > maxAspect * shortest)
                return double.MaxValue;
            return worst;
        }

        /// <summary>Fallback: the first outer loop and the holes ear-clipped, no vertices added.</summary>
        private static MeshResult EarClip(PlanarMeshInput input)
        {
            var result = new MeshResult();
            EarClipper.PlanarVertex ToVertex(int i) => new EarClipper.PlanarVertex(input.Points[i].X, input.Points[i].Y, i);
            // Only the first outer loop is ear-clipped; other outer loops are left out, and each
            // source is the input index itself.
            var outer = input.OuterLoops[0].Select(ToVertex).ToList();
            var holes = input.HoleLoops.Select(l => (IReadOnlyList<EarClipper.PlanarVertex>)l.Select(ToVertex).ToList()).ToList();
            var index = new Dictionary<int, int>();
            foreach (int[] triangle in EarClipper.TriangulateWithHoles(outer, holes))
            {
                var face = new int[3];
                for (int k = 0; k < 3; k++)
                {
                    if (!index.TryGetValue(triangle[k], out int o))
                    {
                        o = result.Vertices.Count;
                        result.Vertices.Add(input.Points[triangle[k]]);
                        result.Source.Add(triangle[k]);
                        index[triangle[k]] = o;
                    }
                    face[k] = o;
                }
                result.Faces.Add(face);
                result.TriangleCount++;
            }
            return result;
        }
    }
}
