using System.Diagnostics;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

namespace Valdelio.RhinoShared;

/// <summary>
/// Collapses a double-sided thin-plate mesh onto its mid-surfaces: faces are grouped by parallel
/// planes, opposing groups within a plane are paired, and each pair yields one plate between them.
/// </summary>
public static class MeshMidSurface
{
	#region Timings

	/// <summary>
	/// Shared static totals, summed over every pass until ResetTimers; concurrent passes add into
	/// the same values.
	/// </summary>
	public static long MsSplit;
	public static long MsCluster;
	public static long MsBoundary;
	public static long MsPlanar;
	public static long LoopCount;
	public static long LoopPoints;

	/// <summary>Largest polyline handed to <c>CreatePlanarBreps</c>.</summary>
	public static long MaxLoopPoints;

	/// <summary>Largest accepted ratio of a mesh plate's extent along its normal to its thickness.</summary>
	public static double WorstDepthRatio;

	/// <summary>Mesh plates dropped for exceeding <see cref="MaxLayerDepthRatio"/>.</summary>
	public static long Rejected;

	public static void ResetTimers()
	{
		MaxLoopPoints = LoopPoints = LoopCount = MsPlanar = MsBoundary = MsCluster = MsSplit = 0;
		WorstDepthRatio = 0;
		Rejected = 0;
	}

	#endregion

	/// <summary>
	/// One extracted plate: the mid-surface between its two sides. Exactly one of <see cref="Surface"/> and
	/// <see cref="SurfaceMesh"/> is set, depending on the pass's <see cref="Output"/>.
	/// </summary>
	public sealed class Plate
	{
		public Brep Surface;
		public Mesh SurfaceMesh;
		/// <summary>Distance between the two sides.</summary>
		public double Thickness;
		public Vector3d Normal;

		public GeometryBase Geometry => Surface != null ? (GeometryBase)Surface : SurfaceMesh;
	}

	/// <summary>What the pass emits for each plate.</summary>
	public enum Output
	{
		/// <summary>One side's faces moved onto the mid-surface.</summary>
		Mesh,
		/// <summary>The boundary of one side as planar trimmed surfaces on the mid-surface.</summary>
		Surface,
		/// <summary>The same planar trimmed surfaces, asked for as Breps.</summary>
		Brep = Surface,
	}

	private sealed class Cluster
	{
		public double Offset;
		public double Weight;
		public List<int> FaceIndices = new();
	}

	/// <summary>Ceiling on a mesh plate's extent along its normal relative to its thickness; also the least
	/// overlap, as a share of the smaller side's extent, for two sides to pair.</summary>
	public const double MaxLayerDepthRatio = 0.25;
	private const double ParallelDot = 0.996;          // dot product for normals that count as parallel (~5°)

	/// <summary>
	/// Returns an empty list for a null or faceless mesh. Each disjoint piece is handled on its
	/// own, so a plate never pairs faces from different pieces. A maxThickness of 0 or less means
	/// no thickness limit.
	/// </summary>
	public static List<Plate> Extract(Mesh mesh, double tol, double maxThickness = 0, Output output = Output.Surface)
	{
		List<Plate> plates = new();
		if (mesh == null || mesh.Faces.Count == 0)
			return plates;

		Stopwatch split = Stopwatch.StartNew();
		Mesh[] pieces;
		// If splitting throws or yields nothing, the whole mesh is processed as one piece.
		try { pieces = mesh.SplitDisjointPieces(); }
		catch { pieces = null; }
		if (pieces == null || pieces.Length == 0)
			pieces = new[] { mesh };
		MsSplit += split.ElapsedMilliseconds;

		foreach (Mesh piece in pieces)
			plates.AddRange(Piece(piece, tol, maxThickness, output));

		return plates;
	}

	private static IEnumerable<Plate> Piece(Mesh mesh, double tol, double maxThickness, Output output)
	{
		List<Plate> plates = new();
		// Fewer than four faces yields no plates.
		if (mesh == null || mesh.Faces.Count < 4)
			return plates;

		// Works on a copy, so triangulating and computing normals leave the caller's mesh
		// unchanged.
		Mesh src = mesh.DuplicateMesh();
		if (src == null)
			return plates;
		// Triangles only from here on: FaceArea, FaceOffset, Extent and Subset read just vertices
		// A, B and C.
		src.Faces.ConvertQuadsToTriangles();
		src.FaceNormals.ComputeFaceNormals();
		if (src.Faces.Count < 4)
			return plates;

		Stopwatch cluster = Stopwatch.StartNew();

		double[] area = new double[src.Faces.Count];
		List<Vector3d> normals = new();
		List<List<Cluster>> clusters = new();

		for (int fi = 0; fi < src.Faces.Count; fi++)
		{
			Vector3d n = src.FaceNormals[fi];
			double a = FaceArea(src, fi);
			// Degenerate faces keep area 0 and join no cluster.
			if (a <= 0 || !n.IsValid || n.IsZero)
				continue;
			area[fi] = a;

			// Best-aligned existing plane direction, or a new one.
			int best = -1;
			double bestDot = ParallelDot;
			for (int i = 0; i < normals.Count; i++)
			{
				// Abs puts opposite-facing normals (the two sides of a plate) on one direction.
				// Only a dot strictly above ParallelDot matches, and the closest match wins.
				double dot = Math.Abs(normals[i] * n);
				if (dot > bestDot) { bestDot = dot; best = i; }
			}
			if (best < 0)
			{
				normals.Add(n);
				clusters.Add(new List<Cluster>());
				best = normals.Count - 1;
			}

			// Offset is measured along the direction's first normal, not the face's own, so both
			// sides land on one signed axis.
			double offset = FaceOffset(src, fi, normals[best]);
			List<Cluster> cs = clusters[best];
			int ci = -1;
			for (int i = 0; i < cs.Count; i++)
				if (Math.Abs(cs[i].Offset - offset) <= tol) { ci = i; break; }
			if (ci < 0)
			{
				cs.Add(new Cluster { Offset = offset });
				ci = cs.Count - 1;
			}

			Cluster c = cs[ci];
			c.FaceIndices.Add(fi);
			// Area-weighted running mean. Example: offset 10 with weight 2, plus a face at 10.3
			// with area 1, gives 10.1 with weight 3. Later faces are compared against the shifted
			// mean.
			c.Offset = (c.Offset * c.Weight + offset * a) / (c.Weight + a);
			c.Weight += a;
		}
		MsCluster += cluster.ElapsedMilliseconds;

		// Every opposing pair within a plane, ranked by how many faces they jointly hold.
		List<(int PN, int A, int B, int Cover, double Gap)> pairs = new();
		for (int pn = 0; pn < normals.Count; pn++)
		{
			Vector3d n = normals[pn];
			// A direction that cannot be unitized is skipped.
			if (!n.Unitize())
				continue;
			normals[pn] = n;
			List<Cluster> cs = clusters[pn];
			if (cs.Count < 2)
				continue;
			// Sorting makes every gap positive and lets the maxThickness break end the inner loop.
			cs.Sort((a, b) => a.Offset.CompareTo(b.Offset));

			for (int i = 0; i + 1 < cs.Count; i++)
				for (int j = i + 1; j < cs.Count; j++)
				{
					double gap = cs[j].Offset - cs[i].Offset;
					// Clusters within tol of each other lie in one layer, not on opposite sides.
					if (gap <= tol)
						continue;
					if (maxThickness > 0 && gap > maxThickness)
						break;               // offset-sorted: everything further is thicker still
					if (!Overlaps(src, cs[i].FaceIndices, cs[j].FaceIndices, n))
						continue;
					pairs.Add((pn, i, j, cs[i].FaceIndices.Count + cs[j].FaceIndices.Count, gap));
				}
		}
		// Descending by joint face count. List.Sort is unstable, so the order of equal counts is
		// not fixed.
		pairs.Sort((x, y) => y.Cover.CompareTo(x.Cover));

		// Greedy from the largest down, each cluster usable once.
		HashSet<(int, int)> used = new();
		// A pair whose Between returns null uses up neither cluster, so both may still pair lower
		// down.
		foreach ((int pn, int a, int b, _, double gap) in pairs)
		{
			if (used.Contains((pn, a)) || used.Contains((pn, b)))
				continue;

			// b has the larger offset and is passed as side A. Its faces or boundary are moved
			// half the gap toward a.
			Plate plate = Between(src, clusters[pn][b].FaceIndices, clusters[pn][a].FaceIndices, normals[pn],
				clusters[pn][b].Offset, clusters[pn][a].Offset, gap, output, tol);
			if (plate != null)
			{
				plates.Add(plate);
				used.Add((pn, a));
				used.Add((pn, b));
			}
		}

		return plates;
	}

	/// <summary>Do two clusters share enough extent in the plate's own plane?</summary>
	private static bool Overlaps(Mesh mesh, List<int> a, List<int> b, Vector3d n)
	{
		// The helper axis is Z unless the normal is near Z, then X, so the cross product never
		// nears zero.
		Vector3d u = Vector3d.CrossProduct(n, Math.Abs(n.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis);
		if (!u.Unitize())
			return false;
		Vector3d v = Vector3d.CrossProduct(n, u);
		if (!v.Unitize())
			return false;

		Extent(mesh, a, u, v, out double aU0, out double aU1, out double aV0, out double aV1);
		Extent(mesh, b, u, v, out double bU0, out double bU1, out double bV0, out double bV1);
		double du = Math.Min(aU1, bU1) - Math.Max(aU0, bU0);
		double dv = Math.Min(aV1, bV1) - Math.Max(aV0, bV0);
		if (du <= 0 || dv <= 0)
			return false;

		double smaller = Math.Min((aU1 - aU0) * (aV1 - aV0), (bU1 - bU0) * (bV1 - bV0));
		// Overlap of the two bounding rectangles must reach 25% of the smaller one. Example: a 4×2
		// rectangle needs at least 2 of shared area.
		return smaller > 0 && du * dv >= smaller * MaxLayerDepthRatio;
	}

	private static void Extent(Mesh mesh, List<int> faces, Vector3d u, Vector3d v,
		out double u0, out double u1, out double v0, out double v1)
	{
		u0 = v0 = double.MaxValue;
		u1 = v1 = double.MinValue;
		foreach (int fi in faces)
		{
			MeshFace f = mesh.Faces[fi];
			foreach (int vi in new[] { f.A, f.B, f.C })
			{
				// Coordinates are taken relative to the world origin; only differences between
				// extents matter.
				Vector3d p = (Vector3d)(Point3d)mesh.Vertices[vi];
				double pu = p * u, pv = p * v;
				if (pu < u0) u0 = pu;
				if (pu > u1) u1 = pu;
				if (pv < v0) v0 = pv;
				if (pv > v1) v1 = pv;
			}
		}
	}

	private static Plate Between(Mesh mesh, List<int> sideA, List<int> sideB, Vector3d normal,
		double offA, double offB, double gap, Output output, double tol)
	{
		// Equals normal·(offB−offA)/2. Example: offA 10, offB 2 gives −4·normal.
		Vector3d mid = normal * ((offA + offB) / 2 - offA);

		if (output == Output.Mesh)
		{
			Mesh a = Subset(mesh, sideA), b = Subset(mesh, sideB);
			if (a == null)
				return null;
			// The rigid translation by mid applies only when no ray hit.
			if (!CenterOnMesh(a, b, gap, -normal))
				a.Translate(mid);
			a.Normals.ComputeNormals();
			a.Compact();

			// In this plane Z runs along the normal, so the box's Z span is the moved side's
			// depth. With gap 20, a span above 5 is rejected.
			BoundingBox box = a.GetBoundingBox(new Plane(Point3d.Origin, normal));
			if (!box.IsValid)
				return null;
			double span = Math.Abs(box.Max.Z - box.Min.Z);
			// A near-zero gap always fails the ratio check.
			double ratio = gap > 1e-9 ? span / gap : double.MaxValue;
			if (ratio > MaxLayerDepthRatio)
			{
				Rejected++;
				return null;
			}
			if (ratio > WorstDepthRatio)
				WorstDepthRatio = ratio;

			return new Plate { SurfaceMesh = a, Thickness = gap, Normal = normal };
		}

		Stopwatch boundary = Stopwatch.StartNew();
		// The boundary comes from side A only; side B serves just for pairing.
		List<List<Point3d>> loops = BoundaryLoops(mesh, sideA);
		MsBoundary += boundary.ElapsedMilliseconds;
		if (loops.Count == 0)
			return null;

		List<Curve> curves = new();
		foreach (List<Point3d> points in loops)
		{
			Polyline loop = new(Decimate(points, tol));
			loop.Transform(Transform.Translation(mid));
			// Close loops that come back open.
			if (!loop.IsClosed && loop.Count > 2)
				loop.Add(loop[0]);
			// A closed polyline needs at least three distinct points plus the repeated start.
			if (loop.Count < 4)
				continue;

			NurbsCurve curve = loop.ToNurbsCurve();
			if (curve != null)
				curves.Add(curve);
			LoopCount++;
			LoopPoints += loop.Count;
			if (loop.Count > MaxLoopPoints)
				MaxLoopPoints = loop.Count;
		}
		if (curves.Count == 0)
			return null;

		Stopwatch planar = Stopwatch.StartNew();
		Brep[] breps;
		// Tolerance is at least 1% of the thickness: gap 20 gives 0.2 unless tol is larger. A
		// throw is treated as no result.
		try { breps = Brep.CreatePlanarBreps(curves, Math.Max(tol, gap * 0.01)); }
		catch { breps = null; }
		MsPlanar += planar.ElapsedMilliseconds;

		if (breps == null || breps.Length == 0)
			return null;

		// Several planar breps are appended into one Surface without joining.
		Brep surface = breps[0];
		for (int i = 1; i < breps.Length; i++)
			surface.Append(breps[i]);

		if (!surface.IsValid || surface.Faces.Count == 0)
			return null;

		return new Plate { Surface = surface, Thickness = gap, Normal = normal };
	}

	/// <summary>
	/// Drops points closer than the tolerance to the last kept one, and points lying on the line
	/// through their neighbours. Short loops, and results under three points, come back unchanged.
	/// </summary>
	private static List<Point3d> Decimate(List<Point3d> points, double tol)
	{
		if (points.Count < 4)
			return points;

		double minLength = Math.Max(tol, 1e-6);
		List<Point3d> kept = new(points.Count);
		for (int i = 0; i < points.Count; i++)
		{
			// The loop is closed: for the first point, "previous" is the last input point. After
			// that it is the last kept point.
			Point3d prev = kept.Count > 0 ? kept[kept.Count - 1] : points[(i - 1 + points.Count) % points.Count];
			Point3d cur = points[i];
			Point3d next = points[(i + 1) % points.Count];
			Vector3d back = cur - prev;
			Vector3d ahead = next - cur;
			if (back.Length < minLength)
				continue;
			// The collinear test runs only when the next point is far enough to give a direction.
			// A cross length below 1e-4 counts as straight.
			if (ahead.Length > minLength)
			{
				back.Unitize();
				ahead.Unitize();
				if (Vector3d.CrossProduct(back, ahead).Length < 1e-4)
					continue;
			}
			kept.Add(cur);
		}

		// If fewer than three points survive, the loop is returned untouched.
		if (kept.Count < 3)
			return points;
		return kept;
	}

	/// <summary>
	/// Moves each vertex of <paramref name="side"/> halfway to <paramref name="other"/> along its own
	/// normal (or <paramref name="direction"/>), by half the gap where no ray hits. True if any ray hit.
	/// </summary>
	private static bool CenterOnMesh(Mesh side, Mesh other, double gap, Vector3d direction)
	{
		if (side == null || other == null || other.Faces.Count == 0)
			return false;
		if (!direction.Unitize())
			return false;

		side.Normals.ComputeNormals();
		bool hasNormals = side.Normals.Count == side.Vertices.Count;
		// Rays reach at most three gaps, so distant parts of the other side are ignored.
		double reach = gap * 3;
		int hits = 0;
		for (int vi = 0; vi < side.Vertices.Count; vi++)
		{
			Point3d p = side.Vertices[vi];
			Vector3d ray = direction;
			if (hasNormals)
			{
				Vector3d vn = side.Normals[vi];
				// A vertex normal is used only within 60° of the direction, flipped to point the
				// same way.
				if (vn.Unitize() && Math.Abs(vn * direction) > 0.5)
					ray = vn * direction > 0 ? vn : -vn;
			}

			double distance = RayDistance(other, p, ray, reach);
			if (double.IsNaN(distance))
			{
				ray = direction;
				distance = RayDistance(other, p, ray, reach);
			}

			// A hit at zero distance, as from a vertex lying on the other side, counts as a miss.
			if (double.IsNaN(distance) || distance <= 1e-9)
				side.Vertices.SetVertex(vi, p + direction * (gap / 2));
			else
			{
				// The ray is unit length, so distance/2 moves the vertex exactly halfway.
				side.Vertices.SetVertex(vi, p + ray * (distance / 2));
				hits++;
			}
		}
		return hits > 0;
	}

	/// <summary>Distance along the ray to the mesh, or NaN on a miss or beyond <paramref name="reach"/>.</summary>
	private static double RayDistance(Mesh mesh, Point3d from, Vector3d direction, double reach)
	{
		try
		{
			// Any throw or negative parameter is reported as a miss.
			double t = Intersection.MeshRay(mesh, new Ray3d(from, direction));
			if (t < 0 || double.IsNaN(t))
				return double.NaN;
			// t is scaled by the direction's length to give a distance.
			double distance = t * direction.Length;
			return distance <= reach ? distance : double.NaN;
		}
		catch
		{
			return double.NaN;
		}
	}

	private static Mesh Subset(Mesh mesh, List<int> faces)
	{
		if (faces == null || faces.Count == 0)
			return null;

		Mesh sub = new();
		// The map shares vertices between faces, so only referenced vertices are copied and
		// connectivity is kept.
		Dictionary<int, int> vertexMap = new(faces.Count * 3);
		foreach (int fi in faces)
		{
			MeshFace f = mesh.Faces[fi];
			sub.Faces.AddFace(MapVertex(f.A), MapVertex(f.B), MapVertex(f.C));
		}
		if (sub.Faces.Count <= 0)
			return null;
		return sub;

		int MapVertex(int vi)
		{
			if (vertexMap.TryGetValue(vi, out int mapped))
				return mapped;
			mapped = sub.Vertices.Add(mesh.Vertices[vi]);
			vertexMap[vi] = mapped;
			return mapped;
		}
	}

	private static double FaceArea(Mesh mesh, int fi)
	{
		MeshFace f = mesh.Faces[fi];
		Point3f a = mesh.Vertices[f.A];
		Point3f b = mesh.Vertices[f.B];
		Point3f c = mesh.Vertices[f.C];
		return Vector3d.CrossProduct(b - a, c - a).Length * 0.5;
	}

	private static double FaceOffset(Mesh mesh, int fi, Vector3d n)
	{
		MeshFace f = mesh.Faces[fi];
		Point3f a = mesh.Vertices[f.A];
		Point3f b = mesh.Vertices[f.B];
		Point3f c = mesh.Vertices[f.C];
		// Mean of the vertex projections onto n: the centroid's signed offset along n.
		return ((Vector3d)(Point3d)a * n + (Vector3d)(Point3d)b * n + (Vector3d)(Point3d)c * n) / 3;
	}

	/// <summary>
	/// Closed boundary loops of the given faces, walked over the topology edges used by only one of them.
	/// </summary>
	private static List<List<Point3d>> BoundaryLoops(Mesh mesh, List<int> faces)
	{
		MeshTopologyVertexList topologyVertices = mesh.TopologyVertices;
		// Edges are keyed by topology vertex, so coincident vertices with separate indices still
		// close the boundary.
		Dictionary<long, int> edgeUseCounts = new();
		Dictionary<long, (int, int)> edgeEndpoints = new();

		foreach (int fi in faces)
		{
			MeshFace f = mesh.Faces[fi];
			int a = TopologyIndex(f.A);
			int b = TopologyIndex(f.B);
			int c = TopologyIndex(f.C);
			CountEdge(a, b);
			CountEdge(b, c);
			CountEdge(c, a);
		}

		Dictionary<int, List<int>> adjacent = new();
		foreach (KeyValuePair<long, int> use in edgeUseCounts)
		{
			// An edge used once is on the boundary; one shared by two chosen faces is interior.
			if (use.Value != 1)
				continue;
			(int a, int b) = edgeEndpoints[use.Key];
			if (!adjacent.TryGetValue(a, out List<int> aroundA))
			{
				aroundA = new List<int>();
				adjacent[a] = aroundA;
			}
			if (!adjacent.TryGetValue(b, out List<int> aroundB))
			{
				aroundB = new List<int>();
				adjacent[b] = aroundB;
			}
			aroundA.Add(b);
			aroundB.Add(a);
		}

		List<List<Point3d>> loops = new();
		HashSet<long> visited = new();
		foreach (int start in adjacent.Keys.ToList())
		{
			foreach (int first in adjacent[start])
			{
				long key = EdgeKey(start, first);
				if (visited.Contains(key))
					continue;

				List<Point3d> loop = new() { topologyVertices[start] };
				int prev = start;
				int cur = first;
				visited.Add(key);
				int steps = 0;
				// The step cap keeps a malformed boundary from looping without end.
				while (cur != start && steps++ < 100000)
				{
					loop.Add(topologyVertices[cur]);
					int step = -1;
					if (adjacent.TryGetValue(cur, out List<int> around))
					{
						foreach (int k in around)
						{
							// Where more than two boundary edges meet, the walk takes the first
							// unvisited neighbour in list order.
							if (k != prev && !visited.Contains(EdgeKey(cur, k)))
							{
								step = k;
								break;
							}
						}
					}
					if (step < 0)
						break;
					visited.Add(EdgeKey(cur, step));
					prev = cur;
					cur = step;
				}

				// Walks that never return to their start are dropped.
				if (cur == start && loop.Count >= 3)
					loops.Add(loop);
			}
		}

		return loops;

		int TopologyIndex(int vi) => topologyVertices.TopologyVertexIndex(vi);

		void CountEdge(int a, int b)
		{
			long edge = EdgeKey(a, b);
			edgeUseCounts[edge] = edgeUseCounts.TryGetValue(edge, out int count) ? count + 1 : 1;
			edgeEndpoints[edge] = (a, b);
		}
	}

	/// <summary>
	/// Order-independent: the smaller index goes in the high 32 bits. Example: (5, 3) and (3, 5)
	/// both give 3&lt;&lt;32 | 5.
	/// </summary>
	internal static long EdgeKey(int a, int b)
	{
		if (a >= b)
			return (long)b << 32 | (uint)a;
		return (long)a << 32 | (uint)b;
	}
}
