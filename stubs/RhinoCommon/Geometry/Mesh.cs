// Stand-in for RhinoCommon: meshes with their vertex, face, normal and topology lists; meshing of breps; mass properties; RTree.
using System.Collections;
using System.Drawing;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>
    /// Each preset here carries only a subdivision count for curved faces, unlike RhinoCommon's
    /// meshing parameters, which hold many independent settings.
    /// </summary>
    public sealed class MeshingParameters
    {
        private MeshingParameters(int curvedSubdivisions) { CurvedSubdivisions = curvedSubdivisions; }
        internal int CurvedSubdivisions { get; }
        public static MeshingParameters Default => new MeshingParameters(8);
        public static MeshingParameters Coarse => new MeshingParameters(4);
        public static MeshingParameters FastRenderMesh => new MeshingParameters(4);
    }

    public class Mesh : GeometryBase
    {
        internal readonly List<Point3d> V = new List<Point3d>();
        internal readonly List<MeshFace> F = new List<MeshFace>();
        internal readonly List<Vector3f> N = new List<Vector3f>();
        internal readonly List<Vector3f> FN = new List<Vector3f>();
        internal readonly List<Color> Colors = new List<Color>();

        public Mesh() { }

        public MeshVertexList Vertices => new MeshVertexList(this);
        public MeshFaceList Faces => new MeshFaceList(this);
        public MeshVertexNormalList Normals => new MeshVertexNormalList(this);
        public MeshFaceNormalList FaceNormals => new MeshFaceNormalList(this);
        public MeshVertexColorList VertexColors => new MeshVertexColorList(this);
        public MeshTopologyVertexList TopologyVertices => new MeshTopologyVertexList(new MeshTopology(this));
        public MeshTopologyEdgeList TopologyEdges => new MeshTopologyEdgeList(new MeshTopology(this));

        public override bool IsValid => F.Count > 0 && F.All(f => f.A < V.Count && f.B < V.Count && f.C < V.Count && f.D < V.Count && f.A >= 0 && f.B >= 0 && f.C >= 0 && f.D >= 0);

        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            if (brep == null || brep.FaceItems.Count == 0) return null;
            int n = meshingParameters?.CurvedSubdivisions ?? 8;
            return brep.FaceItems.Select(f => MeshTools.FromFace(f, n)).ToArray();
        }

        /// <summary>
        /// Vertex colors are not carried over and both normal lists are cleared, whereas
        /// RhinoCommon appends normals and colors together with the vertices when both meshes have
        /// them.
        /// </summary>
        public void Append(Mesh other)
        {
            if (other == null) return;
            int offset = V.Count;
            V.AddRange(other.V);
            F.AddRange(other.F.Select(f => new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset)));
            N.Clear();
            FN.Clear();
        }

        /// <summary>Drops faces with bad indices and vertices no face uses.</summary>
        public bool Compact()
        {
            F.RemoveAll(f => f.A < 0 || f.B < 0 || f.C < 0 || f.D < 0 || f.A >= V.Count || f.B >= V.Count || f.C >= V.Count || f.D >= V.Count);
            var used = new int[V.Count];
            for (int i = 0; i < used.Length; i++) used[i] = -1;
            var kept = new List<Point3d>();
            var keptNormals = new List<Vector3f>();
            var keptColors = new List<Color>();
            int Map(int i)
            {
                if (used[i] < 0)
                {
                    used[i] = kept.Count;
                    kept.Add(V[i]);
                    if (N.Count == V.Count) keptNormals.Add(N[i]);
                    if (Colors.Count == V.Count) keptColors.Add(Colors[i]);
                }
                return used[i];
            }
            for (int k = 0; k < F.Count; k++)
            {
                MeshFace f = F[k];
                F[k] = f.IsQuad ? new MeshFace(Map(f.A), Map(f.B), Map(f.C), Map(f.D)) : new MeshFace(Map(f.A), Map(f.B), Map(f.C));
            }
            V.Clear(); V.AddRange(kept);
            N.Clear(); N.AddRange(keptNormals);
            Colors.Clear(); Colors.AddRange(keptColors);
            return true;
        }

        public Mesh DuplicateMesh()
        {
            var m = new Mesh();
            m.V.AddRange(V); m.F.AddRange(F); m.N.AddRange(N); m.FN.AddRange(FN); m.Colors.AddRange(Colors);
            return m;
        }

        public override GeometryBase Duplicate() => DuplicateMesh();

        /// <summary>
        /// Normals are recomputed from the moved face geometry instead of being transformed as
        /// RhinoCommon does, so any normals that were set by hand are replaced.
        /// </summary>
        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < V.Count; i++) V[i] = xform * V[i];
            if (N.Count > 0) MeshTools.ComputeVertexNormals(this);
            if (FN.Count > 0) MeshTools.ComputeFaceNormals(this);
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(V);

        /// <summary>The box aligned to <paramref name="plane"/>, in the plane's own coordinates.</summary>
        public BoundingBox GetBoundingBox(Plane plane)
        {
            Transform toPlane = Geometry.Transform.ChangeBasisTo(plane);
            return new BoundingBox(V.Select(p => toPlane * p));
        }

        public bool RebuildNormals()
        {
            MeshTools.ComputeFaceNormals(this);
            MeshTools.ComputeVertexNormals(this);
            return true;
        }

        /// <summary>The closed boundary polylines made of edges used by one face only.</summary>
        public Polyline[] GetNakedEdges()
        {
            var topo = new MeshTopology(this);
            var naked = Enumerable.Range(0, topo.Edges.Count).Where(e => topo.EdgeFaces[e].Count == 1).ToList();
            if (naked.Count == 0) return null;
            var byVertex = new Dictionary<int, List<int>>();
            foreach (int e in naked)
                foreach (int v in new[] { topo.Edges[e].I, topo.Edges[e].J })
                {
                    if (!byVertex.TryGetValue(v, out var list)) byVertex[v] = list = new List<int>();
                    list.Add(e);
                }
            var used = new HashSet<int>();
            var result = new List<Polyline>();
            foreach (int e0 in naked)
            {
                if (!used.Add(e0)) continue;
                int start = topo.Edges[e0].I, cur = topo.Edges[e0].J;
                var pl = new Polyline { topo.Points[start], topo.Points[cur] };
                while (cur != start)
                {
                    int next = byVertex[cur].Where(e => !used.Contains(e)).DefaultIfEmpty(-1).First();
                    if (next < 0) break;
                    used.Add(next);
                    cur = topo.Edges[next].I == cur ? topo.Edges[next].J : topo.Edges[next].I;
                    pl.Add(topo.Points[cur]);
                }
                result.Add(pl);
            }
            return result.ToArray();
        }

        /// <summary>Pieces that share no vertex position with each other.</summary>
        public Mesh[] SplitDisjointPieces()
        {
            var topo = new MeshTopology(this);
            int[] component = new int[F.Count];
            for (int i = 0; i < component.Length; i++) component[i] = -1;
            var byTopoVertex = new Dictionary<int, List<int>>();
            for (int f = 0; f < F.Count; f++)
                foreach (int v in MeshTools.Corners(F[f]))
                {
                    int tv = topo.VertexOf[v];
                    if (!byTopoVertex.TryGetValue(tv, out var list)) byTopoVertex[tv] = list = new List<int>();
                    list.Add(f);
                }
            int count = 0;
            for (int seed = 0; seed < F.Count; seed++)
            {
                if (component[seed] >= 0) continue;
                var stack = new Stack<int>();
                stack.Push(seed);
                component[seed] = count;
                while (stack.Count > 0)
                {
                    int f = stack.Pop();
                    foreach (int v in MeshTools.Corners(F[f]))
                        foreach (int g in byTopoVertex[topo.VertexOf[v]])
                            if (component[g] < 0) { component[g] = count; stack.Push(g); }
                }
                count++;
            }
            var pieces = new Mesh[count];
            for (int c = 0; c < count; c++)
            {
                var m = new Mesh();
                m.V.AddRange(V);
                for (int f = 0; f < F.Count; f++) if (component[f] == c) m.F.Add(F[f]);
                m.Compact();
                pieces[c] = m;
            }
            return pieces;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            Point3d best = Point3d.Unset;
            foreach (var (a, b, c) in MeshTools.Triangles(this))
            {
                Point3d q = MeshTools.ClosestOnTriangle(testPoint, a, b, c);
                if (!best.IsValid || q.DistanceToSquared(testPoint) < best.DistanceToSquared(testPoint)) best = q;
            }
            return best;
        }
    }

    /// <summary>Shared-position topology of a mesh: vertices welded by exact position, edges between them.</summary>
    internal sealed class MeshTopology
    {
        public readonly List<Point3d> Points = new List<Point3d>();
        public readonly int[] VertexOf;
        public readonly List<List<int>> MeshVertices = new List<List<int>>();
        public readonly List<IndexPair> Edges = new List<IndexPair>();
        public readonly List<List<int>> EdgeFaces = new List<List<int>>();
        public readonly List<int[]> FaceEdges = new List<int[]>();
        public readonly Mesh Mesh;
        private readonly Dictionary<(int, int), int> edgeIndex = new Dictionary<(int, int), int>();

        /// <summary>The topology edge between two topology vertices, or -1.</summary>
        public int EdgeBetween(int a, int b) => edgeIndex.TryGetValue(a < b ? (a, b) : (b, a), out int e) ? e : -1;

        public MeshTopology(Mesh mesh)
        {
            Mesh = mesh;
            VertexOf = new int[mesh.V.Count];
            var index = new Dictionary<Point3d, int>();
            for (int i = 0; i < mesh.V.Count; i++)
            {
                if (!index.TryGetValue(mesh.V[i], out int t))
                {
                    t = Points.Count;
                    index[mesh.V[i]] = t;
                    Points.Add(mesh.V[i]);
                    MeshVertices.Add(new List<int>());
                }
                VertexOf[i] = t;
                MeshVertices[t].Add(i);
            }
            for (int f = 0; f < mesh.F.Count; f++)
            {
                int[] c = MeshTools.Corners(mesh.F[f]);
                var edges = new int[c.Length];
                for (int k = 0; k < c.Length; k++)
                {
                    int a = VertexOf[c[k]], b = VertexOf[c[(k + 1) % c.Length]];
                    var key = a < b ? (a, b) : (b, a);
                    if (!edgeIndex.TryGetValue(key, out int e))
                    {
                        e = Edges.Count;
                        edgeIndex[key] = e;
                        Edges.Add(new IndexPair(key.Item1, key.Item2));
                        EdgeFaces.Add(new List<int>());
                    }
                    EdgeFaces[e].Add(f);
                    edges[k] = e;
                }
                FaceEdges.Add(edges);
            }
        }
    }

    /// <summary>Meshing, orientation, volume and point-location helpers.</summary>
    internal static class MeshTools
    {
        public static int[] Corners(MeshFace f) => f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };

        public static IEnumerable<(Point3d, Point3d, Point3d)> Triangles(Mesh m)
        {
            foreach (MeshFace f in m.F)
            {
                yield return (m.V[f.A], m.V[f.B], m.V[f.C]);
                if (f.IsQuad) yield return (m.V[f.A], m.V[f.C], m.V[f.D]);
            }
        }

        public static void ComputeFaceNormals(Mesh m)
        {
            m.FN.Clear();
            foreach (MeshFace f in m.F)
            {
                Vector3d n = f.IsQuad
                    ? Vector3d.CrossProduct(m.V[f.C] - m.V[f.A], m.V[f.D] - m.V[f.B])
                    : Vector3d.CrossProduct(m.V[f.B] - m.V[f.A], m.V[f.C] - m.V[f.A]);
                n.Unitize();
                m.FN.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z));
            }
        }

        public static void ComputeVertexNormals(Mesh m)
        {
            var sum = new Vector3d[m.V.Count];
            foreach (MeshFace f in m.F)
            {
                int[] c = Corners(f);
                Vector3d n = f.IsQuad
                    ? Vector3d.CrossProduct(m.V[f.C] - m.V[f.A], m.V[f.D] - m.V[f.B])
                    : Vector3d.CrossProduct(m.V[f.B] - m.V[f.A], m.V[f.C] - m.V[f.A]);
                foreach (int v in c) sum[v] += n;
            }
            m.N.Clear();
            foreach (Vector3d s in sum)
            {
                Vector3d n = s;
                n.Unitize();
                m.N.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z));
            }
        }

        public static double SignedVolume(Mesh m)
        {
            double v = 0;
            foreach (var (a, b, c) in Triangles(m)) v += (Vector3d)a * Vector3d.CrossProduct((Vector3d)b, (Vector3d)c);
            return v / 6;
        }

        public static double Area(Mesh m) => Triangles(m).Sum(t => Vector3d.CrossProduct(t.Item2 - t.Item1, t.Item3 - t.Item1).Length / 2);

        /// <summary>Vertices merged by position within <paramref name="tolerance"/>.</summary>
        public static Mesh Welded(Mesh m, double tolerance)
        {
            var result = new Mesh();
            var map = new int[m.V.Count];
            for (int i = 0; i < m.V.Count; i++)
            {
                int found = -1;
                for (int j = 0; j < result.V.Count && found < 0; j++)
                    if (result.V[j].DistanceTo(m.V[i]) <= tolerance) found = j;
                if (found < 0) { found = result.V.Count; result.V.Add(m.V[i]); }
                map[i] = found;
            }
            foreach (MeshFace f in m.F)
            {
                var face = f.IsQuad ? new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D]) : new MeshFace(map[f.A], map[f.B], map[f.C]);
                if (face.IsValid()) result.F.Add(face);
            }
            return result;
        }

        /// <summary>Flips faces so neighbours agree; true when the result is closed (every edge used twice).</summary>
        public static bool Unify(Mesh m)
        {
            var topo = new MeshTopology(m);
            var done = new bool[m.F.Count];
            for (int seed = 0; seed < m.F.Count; seed++)
            {
                if (done[seed]) continue;
                done[seed] = true;
                var queue = new Queue<int>();
                queue.Enqueue(seed);
                while (queue.Count > 0)
                {
                    int f = queue.Dequeue();
                    int[] c = Corners(m.F[f]);
                    for (int k = 0; k < c.Length; k++)
                    {
                        int a = topo.VertexOf[c[k]], b = topo.VertexOf[c[(k + 1) % c.Length]];
                        foreach (int g in topo.EdgeFaces[topo.EdgeBetween(a, b)])
                        {
                            if (done[g]) continue;
                            int[] d = Corners(m.F[g]);
                            bool sameSense = false;
                            for (int q = 0; q < d.Length; q++)
                                if (topo.VertexOf[d[q]] == a && topo.VertexOf[d[(q + 1) % d.Length]] == b) sameSense = true;
                            if (sameSense) m.F[g] = m.F[g].Flip();
                            done[g] = true;
                            queue.Enqueue(g);
                        }
                    }
                }
            }
            return topo.EdgeFaces.All(e => e.Count == 2);
        }

        /// <summary>The mesh of one face: planar faces triangulated inside their loops, curved ones on a parameter grid.</summary>
        public static Mesh FromFace(BrepFace face, int curvedSubdivisions)
        {
            var mesh = new Mesh();
            double size = Math.Max(1.0, face.GetBoundingBox(false).Diagonal.Length);
            if (face.TryGetPlane(out Plane plane, 1e-9 * size))
            {
                var rings = new List<List<Point3d>>();
                foreach (BrepLoop loop in face.LoopItems.OrderBy(l => l.LoopType == BrepLoopType.Outer ? 0 : 1))
                {
                    List<Point3d> ring = loop.Points3d(curvedSubdivisions);
                    if (ring.Count >= 3) rings.Add(ring);
                }
                if (rings.Count == 0) return mesh;
                foreach (List<Point3d> r in rings) mesh.V.AddRange(r);
                List<List<Point3d>> local = rings.Select(r => r.Select(p => plane.ToLocal(p)).ToList()).ToList();
                foreach (int[] t in Triangulate(local))
                    mesh.F.Add(new MeshFace(t[0], t[1], t[2]));
            }
            else
            {
                List<double> us = face.SampleParameters(0, curvedSubdivisions), vs = face.SampleParameters(1, curvedSubdivisions);
                foreach (double v in vs)
                    foreach (double u in us) mesh.V.Add(face.PointAt(u, v));
                int nu = us.Count;
                for (int j = 0; j + 1 < vs.Count; j++)
                    for (int i = 0; i + 1 < nu; i++)
                    {
                        int a = j * nu + i, b = a + 1, c = b + nu, d = a + nu;
                        var corners = new[] { a, b, c, d }.Where((x, k) => mesh.V[x].DistanceTo(mesh.V[new[] { a, b, c, d }[(k + 1) % 4]]) > 1e-12 * size).ToArray();
                        if (corners.Length == 4) mesh.F.Add(new MeshFace(a, b, c, d));
                        else if (corners.Length == 3) mesh.F.Add(new MeshFace(corners[0], corners[1], corners[2]));
                    }
                if (face.OrientationIsReversed)
                    for (int k = 0; k < mesh.F.Count; k++) mesh.F[k] = mesh.F[k].Flip();
            }
            ComputeVertexNormals(mesh);
            return mesh;
        }

        public static Mesh FromBrep(Brep brep, int curvedSubdivisions, bool weld)
        {
            var m = new Mesh();
            foreach (BrepFace f in brep.FaceItems) m.Append(FromFace(f, curvedSubdivisions));
            return weld ? Welded(m, 1e-9 * Math.Max(1, m.GetBoundingBox(false).Diagonal.Length)) : m;
        }

        /// <summary>Ear clipping of an outer ring (first) with holes, all in the XY plane; indices run over the rings in order.</summary>
        public static List<int[]> Triangulate(List<List<Point3d>> rings)
        {
            var pts = new List<Point3d>();
            var ids = new List<List<int>>();
            foreach (List<Point3d> r in rings)
            {
                var ring = Enumerable.Range(pts.Count, r.Count).ToList();
                pts.AddRange(r);
                ids.Add(ring);
            }
            List<int> outer = ids[0];
            if (Polygon2d.SignedArea(outer.Select(i => pts[i]).ToList()) < 0) outer.Reverse();
            foreach (List<int> hole in ids.Skip(1).OrderByDescending(h => h.Max(i => pts[i].X)))
            {
                if (Polygon2d.SignedArea(hole.Select(i => pts[i]).ToList()) > 0) hole.Reverse();
                int m = hole.OrderByDescending(i => pts[i].X).First();
                int bridge = -1;
                double best = double.MaxValue;
                foreach (int o in outer)
                {
                    double d = pts[o].DistanceToSquared(pts[m]);
                    if (d >= best || CrossesAny(pts, pts[m], pts[o], outer, ids.Skip(1))) continue;
                    best = d;
                    bridge = o;
                }
                if (bridge < 0) bridge = outer.OrderBy(o => pts[o].DistanceToSquared(pts[m])).First();
                int at = outer.IndexOf(bridge), hm = hole.IndexOf(m);
                var splice = new List<int>();
                for (int k = 0; k <= hole.Count; k++) splice.Add(hole[(hm + k) % hole.Count]);
                splice.Add(bridge);
                outer.InsertRange(at + 1, splice);
            }
            var tris = new List<int[]>();
            var poly = new List<int>(outer);
            int guard = 0;
            while (poly.Count > 3 && guard++ < 100000)
            {
                int ear = -1;
                for (int k = 0; k < poly.Count && ear < 0; k++)
                {
                    int a = poly[(k + poly.Count - 1) % poly.Count], b = poly[k], c = poly[(k + 1) % poly.Count];
                    if (Cross(pts[a], pts[b], pts[c]) <= 0) continue;
                    bool empty = true;
                    foreach (int q in poly)
                    {
                        if (q == a || q == b || q == c || pts[q] == pts[a] || pts[q] == pts[b] || pts[q] == pts[c]) continue;
                        if (InTriangle(pts[q], pts[a], pts[b], pts[c])) { empty = false; break; }
                    }
                    if (empty) ear = k;
                }
                if (ear < 0) ear = Enumerable.Range(0, poly.Count).OrderByDescending(k => Cross(pts[poly[(k + poly.Count - 1) % poly.Count]], pts[poly[k]], pts[poly[(k + 1) % poly.Count]])).First();
                int ea = poly[(ear + poly.Count - 1) % poly.Count], eb = poly[ear], ec = poly[(ear + 1) % poly.Count];
                if (Math.Abs(Cross(pts[ea], pts[eb], pts[ec])) > 0) tris.Add(new[] { ea, eb, ec });
                poly.RemoveAt(ear);
            }
            if (poly.Count == 3 && Math.Abs(Cross(pts[poly[0]], pts[poly[1]], pts[poly[2]])) > 0) tris.Add(poly.ToArray());
            return tris;
        }

        private static double Cross(Point3d a, Point3d b, Point3d c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

        private static bool InTriangle(Point3d p, Point3d a, Point3d b, Point3d c) => Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;

        private static bool CrossesAny(List<Point3d> pts, Point3d p, Point3d q, List<int> outer, IEnumerable<List<int>> holes)
        {
            foreach (List<int> ring in new[] { outer }.Concat(holes))
                for (int k = 0; k < ring.Count; k++)
                {
                    Point3d a = pts[ring[k]], b = pts[ring[(k + 1) % ring.Count]];
                    if (a == p || a == q || b == p || b == q) continue;
                    if (Cross(p, q, a) * Cross(p, q, b) < 0 && Cross(a, b, p) * Cross(a, b, q) < 0) return true;
                }
            return false;
        }

        public static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
        {
            Vector3d ab = b - a, ac = c - a, ap = p - a;
            double d1 = ab * ap, d2 = ac * ap;
            if (d1 <= 0 && d2 <= 0) return a;
            Vector3d bp = p - b;
            double d3 = ab * bp, d4 = ac * bp;
            if (d3 >= 0 && d4 <= d3) return b;
            double vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            Vector3d cp = p - c;
            double d5 = ab * cp, d6 = ac * cp;
            if (d6 >= 0 && d5 <= d6) return c;
            double vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            double va = d3 * d6 - d5 * d4;
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            double denom = 1 / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        /// <summary>Ray–triangle hit parameter (Möller–Trumbore), or -1.</summary>
        public static double RayTriangle(Point3d origin, Vector3d dir, Point3d a, Point3d b, Point3d c)
        {
            Vector3d e1 = b - a, e2 = c - a, h = Vector3d.CrossProduct(dir, e2);
            double det = e1 * h;
            if (Math.Abs(det) < 1e-300) return -1;
            double f = 1 / det;
            Vector3d s = origin - a;
            double u = f * (s * h);
            if (u < 0 || u > 1) return -1;
            Vector3d q = Vector3d.CrossProduct(s, e1);
            double v = f * (dir * q);
            if (v < 0 || u + v > 1) return -1;
            double t = f * (e2 * q);
            return t >= 0 ? t : -1;
        }

        /// <summary>Point inside a closed mesh: odd number of crossings along a skew ray.</summary>
        public static bool IsInside(Mesh closed, Point3d p)
        {
            var dir = new Vector3d(0.5773, 0.5774, 0.5775);
            int hits = Triangles(closed).Count(t => RayTriangle(p, dir, t.Item1, t.Item2, t.Item3) > 1e-12);
            return hits % 2 == 1;
        }

        /// <summary>True when an edge of one mesh passes through a triangle of the other.</summary>
        public static bool SurfacesCross(Mesh a, Mesh b)
        {
            bool EdgesThrough(Mesh m, Mesh n)
            {
                var tris = Triangles(n).ToList();
                foreach (var (p, q, r) in Triangles(m))
                    foreach (var (s, e) in new[] { (p, q), (q, r), (r, p) })
                    {
                        Vector3d d = e - s;
                        foreach (var (x, y, z) in tris)
                        {
                            double t = RayTriangle(s, d, x, y, z);
                            if (t > 1e-9 && t < 1 - 1e-9) return true;
                        }
                    }
                return false;
            }
            return EdgesThrough(a, b) || EdgesThrough(b, a);
        }
    }

    /// <summary>
    /// Only Area is provided, and it is measured on a triangulated approximation with 32
    /// subdivisions per curved face. RhinoCommon integrates the exact area and also offers
    /// centroids and moments.
    /// </summary>
    public class AreaMassProperties
    {
        private AreaMassProperties(double area) { Area = area; }
        public double Area { get; }

        public static AreaMassProperties Compute(Brep brep) => brep == null ? null : new AreaMassProperties(brep.FaceItems.Sum(f => MeshTools.Area(MeshTools.FromFace(f, 32))));

        public static AreaMassProperties Compute(Surface surface)
        {
            if (surface == null) return null;
            BrepFace face = surface as BrepFace ?? Brep.CreateFromSurface(surface)?.FaceItems.FirstOrDefault();
            return face == null ? null : new AreaMassProperties(MeshTools.Area(MeshTools.FromFace(face, 32)));
        }

        public static AreaMassProperties Compute(Mesh mesh) => mesh == null ? null : new AreaMassProperties(MeshTools.Area(mesh));
    }

    public class VolumeMassProperties
    {
        private VolumeMassProperties(double volume) { Volume = volume; }
        public double Volume { get; }

        /// <summary>Volume of a closed brep; null when it is open.</summary>
        public static VolumeMassProperties Compute(Brep brep) => brep == null || !brep.IsSolid ? null : Compute(MeshTools.FromBrep(brep, 32, true));

        /// <summary>Volume of a closed mesh (faces oriented consistently first); null when it is open.</summary>
        public static VolumeMassProperties Compute(Mesh mesh)
        {
            if (mesh == null || mesh.F.Count == 0) return null;
            Mesh m = MeshTools.Welded(mesh, 1e-9 * Math.Max(1, mesh.GetBoundingBox(false).Diagonal.Length));
            if (!MeshTools.Unify(m)) return null;
            return new VolumeMassProperties(Math.Abs(MeshTools.SignedVolume(m)));
        }
    }

    public class RTreeEventArgs : EventArgs
    {
        internal RTreeEventArgs(int id, int idB) { Id = id; IdB = idB; }
        public int Id { get; }
        public int IdB { get; }
        public bool Cancel { get; set; }
    }

    /// <summary>A spatial index of boxes with element ids; searched by box, sphere or against another tree.</summary>
    public class RTree
    {
        private readonly List<(BoundingBox Box, int Id)> items = new List<(BoundingBox, int)>();

        public int Count => items.Count;

        public bool Insert(Point3d point, int elementId) => Insert(new BoundingBox(point, point), elementId);

        public bool Insert(BoundingBox box, int elementId)
        {
            if (!box.IsValid) return false;
            items.Add((box, elementId));
            return true;
        }

        public static RTree CreateFromPointArray(IEnumerable<Point3d> points)
        {
            var tree = new RTree();
            int i = 0;
            foreach (Point3d p in points) tree.Insert(p, i++);
            return tree;
        }

        public bool Search(BoundingBox box, EventHandler<RTreeEventArgs> callback)
        {
            bool any = false;
            foreach (var (b, id) in items)
            {
                if (!b.Overlaps(box, 0)) continue;
                any = true;
                var args = new RTreeEventArgs(id, -1);
                callback?.Invoke(this, args);
                if (args.Cancel) break;
            }
            return any;
        }

        public bool Search(Sphere sphere, EventHandler<RTreeEventArgs> callback)
        {
            bool any = false;
            foreach (var (b, id) in items)
            {
                Point3d c = sphere.Center;
                var nearest = new Point3d(Math.Max(b.Min.X, Math.Min(b.Max.X, c.X)), Math.Max(b.Min.Y, Math.Min(b.Max.Y, c.Y)), Math.Max(b.Min.Z, Math.Min(b.Max.Z, c.Z)));
                if (nearest.DistanceTo(c) > sphere.Radius) continue;
                any = true;
                var args = new RTreeEventArgs(id, -1);
                callback?.Invoke(this, args);
                if (args.Cancel) break;
            }
            return any;
        }

        public static bool SearchOverlaps(RTree treeA, RTree treeB, double tolerance, EventHandler<RTreeEventArgs> callback)
        {
            bool any = false;
            foreach (var (a, ia) in treeA.items)
                foreach (var (b, ib) in treeB.items)
                {
                    if (!a.Overlaps(b, tolerance)) continue;
                    any = true;
                    callback?.Invoke(treeA, new RTreeEventArgs(ia, ib));
                }
            return any;
        }

        /// <summary>For each needle point, the indices of its <paramref name="amount"/> nearest hay points, nearest first.</summary>
        public static IEnumerable<int[]> Point3dKNeighbors(IEnumerable<Point3d> hayPoints, IEnumerable<Point3d> needlePoints, int amount)
        {
            List<Point3d> hay = hayPoints.ToList();
            foreach (Point3d needle in needlePoints)
                yield return Enumerable.Range(0, hay.Count).OrderBy(i => hay[i].DistanceToSquared(needle)).Take(amount).ToArray();
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public sealed class MeshVertexList : IEnumerable<Point3f>
    {
        private readonly Mesh mesh;
        internal MeshVertexList(Mesh mesh) { this.mesh = mesh; }

        public int Count => mesh.V.Count;
        /// <summary>
        /// The flag has no effect here because vertices are always stored in double precision,
        /// whereas RhinoCommon keeps single-precision vertices unless this flag is set.
        /// </summary>
        public bool UseDoublePrecisionVertices { get; set; }

        public Point3f this[int index]
        {
            get => (Point3f)mesh.V[index];
            set => mesh.V[index] = value;
        }

        public int Add(Point3d vertex) { mesh.V.Add(vertex); return mesh.V.Count - 1; }
        public int Add(double x, double y, double z) => Add(new Point3d(x, y, z));
        public void AddVertices(IEnumerable<Point3d> vertices) => mesh.V.AddRange(vertices);
        public Point3d Point3dAt(int index) => mesh.V[index];
        public Point3d[] ToPoint3dArray() => mesh.V.ToArray();

        public bool SetVertex(int index, Point3d vertex) { mesh.V[index] = vertex; return true; }
        public bool SetVertex(int index, double x, double y, double z) => SetVertex(index, new Point3d(x, y, z));

        /// <summary>Merges vertices at the same position.</summary>
        public bool CombineIdentical(bool ignoreNormals, bool ignoreAdditional)
        {
            Mesh welded = MeshTools.Welded(mesh, 0);
            bool changed = welded.V.Count != mesh.V.Count;
            mesh.V.Clear(); mesh.V.AddRange(welded.V);
            mesh.F.Clear(); mesh.F.AddRange(welded.F);
            mesh.N.Clear(); mesh.FN.Clear(); mesh.Colors.Clear();
            return changed;
        }

        public IEnumerator<Point3f> GetEnumerator() => mesh.V.Select(v => (Point3f)v).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class MeshFaceList : IEnumerable<MeshFace>
    {
        private readonly Mesh mesh;
        internal MeshFaceList(Mesh mesh) { this.mesh = mesh; }

        public int Count => mesh.F.Count;
        public MeshFace this[int index] { get => mesh.F[index]; set => mesh.F[index] = value; }

        public int AddFace(MeshFace face) { mesh.F.Add(face); return mesh.F.Count - 1; }
        public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(new MeshFace(vertex1, vertex2, vertex3));
        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) => AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));
        public int[] AddFaces(IEnumerable<MeshFace> faces) => faces.Select(AddFace).ToArray();

        public Point3d GetFaceCenter(int faceIndex)
        {
            int[] c = MeshTools.Corners(mesh.F[faceIndex]);
            var sum = new Point3d();
            foreach (int v in c) sum += mesh.V[v];
            return sum / c.Length;
        }

        public bool ConvertQuadsToTriangles()
        {
            bool any = false;
            var faces = new List<MeshFace>();
            foreach (MeshFace f in mesh.F)
            {
                if (!f.IsQuad) { faces.Add(f); continue; }
                any = true;
                // Split along the shorter diagonal.
                if (mesh.V[f.A].DistanceTo(mesh.V[f.C]) <= mesh.V[f.B].DistanceTo(mesh.V[f.D]))
                {
                    faces.Add(new MeshFace(f.A, f.B, f.C));
                    faces.Add(new MeshFace(f.A, f.C, f.D));
                }
                else
                {
                    faces.Add(new MeshFace(f.A, f.B, f.D));
                    faces.Add(new MeshFace(f.B, f.C, f.D));
                }
            }
            mesh.F.Clear();
            mesh.F.AddRange(faces);
            mesh.FN.Clear();
            return any;
        }

        public IEnumerator<MeshFace> GetEnumerator() => mesh.F.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => mesh.F.GetEnumerator();
    }

    public sealed class MeshVertexNormalList
    {
        private readonly Mesh mesh;
        internal MeshVertexNormalList(Mesh mesh) { this.mesh = mesh; }
        public int Count => mesh.N.Count;
        public Vector3f this[int index] => mesh.N[index];
        public bool ComputeNormals() { MeshTools.ComputeVertexNormals(mesh); return true; }
    }

    public sealed class MeshFaceNormalList
    {
        private readonly Mesh mesh;
        internal MeshFaceNormalList(Mesh mesh) { this.mesh = mesh; }
        public int Count => mesh.FN.Count;
        public Vector3f this[int index] => mesh.FN[index];
        public bool ComputeFaceNormals() { MeshTools.ComputeFaceNormals(mesh); return true; }
    }

    public sealed class MeshVertexColorList
    {
        private readonly Mesh mesh;
        internal MeshVertexColorList(Mesh mesh) { this.mesh = mesh; }
        public int Count => mesh.Colors.Count;
        public int Add(Color color) { mesh.Colors.Add(color); return mesh.Colors.Count - 1; }
        public void Clear() => mesh.Colors.Clear();
    }

    public sealed class MeshTopologyVertexList
    {
        private readonly MeshTopology topology;
        internal MeshTopologyVertexList(MeshTopology topology) { this.topology = topology; }
        public int Count => topology.Points.Count;
        public Point3f this[int index] => (Point3f)topology.Points[index];
        public int TopologyVertexIndex(int vertexIndex) => topology.VertexOf[vertexIndex];
        public int[] MeshVertexIndices(int topologyVertexIndex) => topology.MeshVertices[topologyVertexIndex].ToArray();
    }

    public sealed class MeshTopologyEdgeList
    {
        private readonly MeshTopology topology;
        internal MeshTopologyEdgeList(MeshTopology topology) { this.topology = topology; }
        public int Count => topology.Edges.Count;
        public IndexPair GetTopologyVertices(int topologyEdgeIndex) => topology.Edges[topologyEdgeIndex];
        public int[] GetConnectedFaces(int topologyEdgeIndex) => topology.EdgeFaces[topologyEdgeIndex].ToArray();
        public int[] GetEdgesForFace(int faceIndex) => topology.FaceEdges[faceIndex];
        public Line EdgeLine(int topologyEdgeIndex) => new Line(topology.Points[topology.Edges[topologyEdgeIndex].I], topology.Points[topology.Edges[topologyEdgeIndex].J]);
    }
}
