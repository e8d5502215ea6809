// Stand-in for RhinoCommon: boundary representations (faces, loops, trims, edges, vertices) and their construction and queries.
using System.Collections;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public class BrepVertex : Point
    {
        internal BrepVertex(Point3d location, int index) : base(location) { VertexIndex = index; }
        public int VertexIndex { get; internal set; }
    }

    /// <summary>An edge: a 3-D curve shared by the trims that use it.</summary>
    public class BrepEdge : Curve
    {
        internal Curve Curve3d;
        internal readonly List<BrepTrim> TrimRefs = new List<BrepTrim>();

        internal BrepEdge(Curve curve) { Curve3d = curve; }

        public int EdgeIndex { get; internal set; }
        public Curve EdgeCurve => Curve3d;
        public int Valence => TrimRefs.Count;
        public override Interval Domain => Curve3d.Domain;
        public override Point3d PointAt(double t) => Curve3d.PointAt(t);
        internal override List<double> SpanBreaks() => Curve3d.SpanBreaks();
        internal override bool IsSpanLinear(double t0, double t1) => Curve3d.IsSpanLinear(t0, t1);
        internal override Curve SubCurve(double t0, double t1) => Curve3d.SubCurve(t0, t1);
        public override bool Reverse() => false;
        public override bool Transform(Transform xform) => false;
        public override GeometryBase Duplicate() => Curve3d.Duplicate();
        public override BoundingBox GetBoundingBox(bool accurate) => Curve3d.GetBoundingBox(accurate);
        public override NurbsCurve ToNurbsCurve() => Curve3d.ToNurbsCurve();
        public override bool TryGetPolyline(out Polyline polyline) => Curve3d.TryGetPolyline(out polyline);
    }

    /// <summary>A trim: the 2-D curve of an edge in its face's parameter space (X = u, Y = v).</summary>
    public class BrepTrim : Curve
    {
        internal Curve Curve2d;
        internal bool Reversed;

        internal BrepTrim(Curve curve2d, BrepEdge edge, bool reversed) { Curve2d = curve2d; Edge = edge; Reversed = reversed; }

        public BrepEdge Edge { get; internal set; }
        public BrepLoop Loop { get; internal set; }
        public BrepFace Face => Loop?.Face;
        public bool IsReversed() => Reversed;
        public override Interval Domain => Curve2d.Domain;
        public override Point3d PointAt(double t) => Curve2d.PointAt(t);
        internal override List<double> SpanBreaks() => Curve2d.SpanBreaks();
        internal override bool IsSpanLinear(double t0, double t1) => Curve2d.IsSpanLinear(t0, t1);
        internal override Curve SubCurve(double t0, double t1) => Curve2d.SubCurve(t0, t1);
        public override bool Reverse() => false;
        public override bool Transform(Transform xform) => false;
        public override GeometryBase Duplicate() => Curve2d.Duplicate();
        public override BoundingBox GetBoundingBox(bool accurate) => Curve2d.GetBoundingBox(accurate);

        /// <summary>The edge's 3-D curve in the direction of this trim.</summary>
        internal Curve Oriented3d()
        {
            if (Edge == null) return null;
            Curve c = Edge.Curve3d.DuplicateCurve();
            if (Reversed) c.Reverse();
            return c;
        }
    }

    public class BrepLoop
    {
        internal readonly List<BrepTrim> TrimItems = new List<BrepTrim>();

        public BrepFace Face { get; internal set; }
        public BrepLoopType LoopType { get; internal set; }
        public BrepTrimList Trims => new BrepTrimList(TrimItems);

        /// <summary>The loop's edges joined into one 3-D curve in loop direction.</summary>
        public Curve To3dCurve()
        {
            var pieces = TrimItems.Select(t => t.Oriented3d()).Where(c => c != null).ToList();
            if (pieces.Count == 0) return null;
            if (pieces.Count == 1) return pieces[0];
            var poly = new PolyCurve();
            foreach (Curve c in pieces) poly.AppendJoined(c);
            return poly;
        }

        /// <summary>Sample points around the loop in 3-D, without the closing repeat.</summary>
        internal List<Point3d> Points3d(int curvedSubdivisions)
        {
            var pts = new List<Point3d>();
            foreach (BrepTrim t in TrimItems)
            {
                List<Point3d> s = t.Edge == null ? new List<Point3d>() : t.Edge.SamplePoints(curvedSubdivisions);
                if (t.Reversed) s.Reverse();
                foreach (Point3d p in s)
                    if (pts.Count == 0 || pts[pts.Count - 1].DistanceTo(p) > 1e-12) pts.Add(p);
            }
            if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) <= 1e-9) pts.RemoveAt(pts.Count - 1);
            return pts;
        }

        /// <summary>Sample points around the loop in the face's parameter space.</summary>
        internal List<Point3d> Points2d(int curvedSubdivisions)
        {
            var pts = new List<Point3d>();
            foreach (BrepTrim t in TrimItems)
                foreach (Point3d p in t.SamplePoints(curvedSubdivisions))
                    if (pts.Count == 0 || pts[pts.Count - 1].DistanceTo(p) > 1e-12) pts.Add(p);
            if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) <= 1e-9) pts.RemoveAt(pts.Count - 1);
            return pts;
        }
    }

    /// <summary>A face: its underlying surface bounded by loops; the surface normal flips when the face is reversed.</summary>
    public class BrepFace : Surface
    {
        internal Surface SurfaceGeometry;
        internal bool Untrimmed;
        internal readonly List<BrepLoop> LoopItems = new List<BrepLoop>();

        internal BrepFace(Brep brep, Surface surface) { Brep = brep; SurfaceGeometry = surface; }

        public Brep Brep { get; internal set; }
        public int FaceIndex => Brep?.FaceItems.IndexOf(this) ?? -1;
        public bool OrientationIsReversed { get; set; }
        public bool IsSurface => Untrimmed;
        public BrepLoopList Loops => new BrepLoopList(LoopItems);
        public BrepLoop OuterLoop => LoopItems.FirstOrDefault(l => l.LoopType == BrepLoopType.Outer);
        public Surface UnderlyingSurface() => SurfaceGeometry;

        public override Interval Domain(int direction) => SurfaceGeometry.Domain(direction);
        public override Point3d PointAt(double u, double v) => SurfaceGeometry.PointAt(u, v);
        internal override List<double> SpanBreaks(int direction) => SurfaceGeometry.SpanBreaks(direction);
        internal override bool IsLinearIn(int direction) => SurfaceGeometry.IsLinearIn(direction);
        public override Vector3d NormalAt(double u, double v) => OrientationIsReversed ? -SurfaceGeometry.NormalAt(u, v) : SurfaceGeometry.NormalAt(u, v);
        public override bool IsClosed(int direction) => SurfaceGeometry.IsClosed(direction);

        public override bool TryGetPlane(out Plane plane, double tolerance)
        {
            if (!SurfaceGeometry.TryGetPlane(out plane, tolerance)) return false;
            if (OrientationIsReversed) plane.Flip();
            return true;
        }

        public override NurbsSurface ToNurbsSurface() => SurfaceGeometry.ToNurbsSurface();
        public override Brep ToBrep() => DuplicateFace(false);
        public override bool Transform(Transform xform) => false;
        public override GeometryBase Duplicate() => DuplicateFace(false);

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            if (Untrimmed) return SurfaceGeometry.GetBoundingBox(accurate);
            return new BoundingBox(LoopItems.SelectMany(l => l.Points3d(accurate ? 16 : 4)));
        }

        public Brep DuplicateFace(bool duplicateMeshes)
        {
            var b = new Brep();
            b.CopyFaces(new[] { this }, Geometry.Transform.Identity);
            return b;
        }

        /// <summary>Where a surface parameter lies relative to the trimmed face.</summary>
        public PointFaceRelation IsPointOnFace(double u, double v)
        {
            Interval du = Domain(0), dv = Domain(1);
            double tol = 1e-9 * Math.Max(1.0, Math.Max(du.Length, dv.Length));
            if (Untrimmed)
            {
                if (u < du.Min - tol || u > du.Max + tol || v < dv.Min - tol || v > dv.Max + tol) return PointFaceRelation.Exterior;
                bool edge = u <= du.Min + tol || u >= du.Max - tol || v <= dv.Min + tol || v >= dv.Max - tol;
                return edge ? PointFaceRelation.Boundary : PointFaceRelation.Interior;
            }
            var p = new Point3d(u, v, 0);
            bool inside = false;
            foreach (BrepLoop loop in LoopItems)
            {
                List<Point3d> ring = loop.Points2d(16);
                if (Polygon2d.DistanceToBoundary(ring, p) <= tol) return PointFaceRelation.Boundary;
                bool within = Polygon2d.Contains(ring, p);
                if (loop.LoopType == BrepLoopType.Outer) inside |= within;
                else if (within) return PointFaceRelation.Exterior;
            }
            return inside ? PointFaceRelation.Interior : PointFaceRelation.Exterior;
        }

        /// <summary>The face swept along a straight path and closed with its moved copy.</summary>
        public Brep CreateExtrusion(Curve pathCurve, bool cap)
        {
            if (pathCurve == null || !pathCurve.IsLinear(1e-9)) return null;
            var loops = LoopItems.Select(l => l.To3dCurve()).Where(c => c != null).ToList();
            if (loops.Count == 0) return null;
            return Brep.ExtrudeLoops(loops, pathCurve.PointAtEnd - pathCurve.PointAtStart, cap);
        }

        /// <summary>The closest point on the trimmed face.</summary>
        internal Point3d ClosestPointOnFace(Point3d p)
        {
            SurfaceGeometry.ClosestPoint(p, out double u, out double v);
            if (SurfaceGeometry is PlaneSurface ps)
            {
                Point3d uv = ps.ParametersOf(p);
                u = uv.X;
                v = uv.Y;
            }
            if (IsPointOnFace(u, v) != PointFaceRelation.Exterior) return PointAt(u, v);
            Point3d best = Point3d.Unset;
            foreach (BrepTrim t in LoopItems.SelectMany(l => l.TrimItems))
            {
                if (t.Edge == null || !t.Edge.ClosestPoint(p, out double s)) continue;
                Point3d q = t.Edge.PointAt(s);
                if (!best.IsValid || q.DistanceTo(p) < best.DistanceTo(p)) best = q;
            }
            return best;
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public abstract class BrepComponentList<T> : IEnumerable<T>
    {
        private readonly List<T> items;
        internal BrepComponentList(List<T> items) { this.items = items; }
        public int Count => items.Count;
        public T this[int index] => items[index];
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public sealed class BrepFaceList : BrepComponentList<BrepFace> { internal BrepFaceList(List<BrepFace> items) : base(items) { } }
    public sealed class BrepEdgeList : BrepComponentList<BrepEdge> { internal BrepEdgeList(List<BrepEdge> items) : base(items) { } }
    public sealed class BrepLoopList : BrepComponentList<BrepLoop> { internal BrepLoopList(List<BrepLoop> items) : base(items) { } }
    public sealed class BrepTrimList : BrepComponentList<BrepTrim> { internal BrepTrimList(List<BrepTrim> items) : base(items) { } }
    public sealed class BrepVertexList : BrepComponentList<BrepVertex> { internal BrepVertexList(List<BrepVertex> items) : base(items) { } }
}

namespace Rhino.Geometry
{
    /// <summary>Polygon helpers in the XY plane of points.</summary>
    internal static class Polygon2d
    {
        public static double SignedArea(IReadOnlyList<Point3d> ring)
        {
            double a = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                Point3d p = ring[i], q = ring[(i + 1) % ring.Count];
                a += p.X * q.Y - q.X * p.Y;
            }
            return a / 2;
        }

        public static bool Contains(IReadOnlyList<Point3d> ring, Point3d p)
        {
            bool inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                if ((ring[i].Y > p.Y) != (ring[j].Y > p.Y))
                {
                    double x = ring[j].X + (p.Y - ring[j].Y) / (ring[i].Y - ring[j].Y) * (ring[i].X - ring[j].X);
                    if (p.X < x) inside = !inside;
                }
            }
            return inside;
        }

        public static double DistanceToBoundary(IReadOnlyList<Point3d> ring, Point3d p)
        {
            double best = double.MaxValue;
            for (int i = 0; i < ring.Count; i++)
            {
                Point3d a = ring[i], b = ring[(i + 1) % ring.Count];
                best = Math.Min(best, new Line(new Point3d(a.X, a.Y, 0), new Point3d(b.X, b.Y, 0)).DistanceTo(new Point3d(p.X, p.Y, 0), true));
            }
            return best;
        }
    }

    public class Brep : GeometryBase
    {
        internal readonly List<BrepFace> FaceItems = new List<BrepFace>();
        internal readonly List<BrepEdge> EdgeItems = new List<BrepEdge>();
        internal readonly List<BrepVertex> VertexItems = new List<BrepVertex>();

        public Brep() { }

        public BrepFaceList Faces => new BrepFaceList(FaceItems);
        public BrepEdgeList Edges => new BrepEdgeList(EdgeItems);
        public BrepVertexList Vertices => new BrepVertexList(VertexItems);
        public BrepLoopList Loops => new BrepLoopList(FaceItems.SelectMany(f => f.LoopItems).ToList());
        public BrepTrimList Trims => new BrepTrimList(FaceItems.SelectMany(f => f.LoopItems).SelectMany(l => l.TrimItems).ToList());

        /// <summary>
        /// This stub only checks that there is at least one face and that each face has an outer
        /// loop, much less than RhinoCommon's IsValid, which checks the whole topology and
        /// geometry.
        /// </summary>
        public override bool IsValid => FaceItems.Count > 0 && FaceItems.All(f => f.LoopItems.Any(l => l.LoopType == BrepLoopType.Outer));

        /// <summary>Closed: every edge is shared by exactly two trims.</summary>
        public bool IsSolid => FaceItems.Count > 0 && EdgeItems.Count > 0 && EdgeItems.All(e => e.Valence == 2);

        public BrepSolidOrientation SolidOrientation
        {
            get
            {
                if (!IsSolid) return BrepSolidOrientation.None;
                double v = MeshTools.SignedVolume(MeshTools.FromBrep(this, 8, false));
                return v > 0 ? BrepSolidOrientation.Outward : v < 0 ? BrepSolidOrientation.Inward : BrepSolidOrientation.Unknown;
            }
        }

        public void Flip()
        {
            foreach (BrepFace f in FaceItems) f.OrientationIsReversed = !f.OrientationIsReversed;
        }

        /// <summary>
        /// This stub does nothing and reports success, whereas RhinoCommon's Compact removes unused
        /// components and renumbers the rest.
        /// </summary>
        public bool Compact() => true;

        /// <summary>Nothing to mend in this representation: reports whether the brep is valid.</summary>
        public bool Repair(double tolerance) => IsValid;

        public void Append(Brep other)
        {
            if (other != null) CopyFaces(other.FaceItems, Geometry.Transform.Identity);
        }

        public Brep DuplicateBrep()
        {
            var b = new Brep();
            b.CopyFaces(FaceItems, Geometry.Transform.Identity);
            return b;
        }

        public override GeometryBase Duplicate() => DuplicateBrep();

        public override bool Transform(Transform xform)
        {
            foreach (BrepFace f in FaceItems) f.SurfaceGeometry.Transform(xform);
            foreach (BrepEdge e in EdgeItems) e.Curve3d.Transform(xform);
            foreach (BrepVertex v in VertexItems) v.Location = xform * v.Location;
            if (xform.IsMirror) Flip();
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var box = BoundingBox.Empty;
            foreach (BrepFace f in FaceItems) box.Union(f.GetBoundingBox(accurate));
            return box;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            Point3d best = Point3d.Unset;
            foreach (BrepFace f in FaceItems)
            {
                Point3d q = f.ClosestPointOnFace(testPoint);
                if (q.IsValid && (!best.IsValid || q.DistanceTo(testPoint) < best.DistanceTo(testPoint))) best = q;
            }
            return best;
        }

        public Curve[] DuplicateNakedEdgeCurves(bool nakedOuter, bool nakedInner) =>
            EdgeItems.Where(e => e.Valence == 1 && (e.TrimRefs[0].Loop.LoopType == BrepLoopType.Outer ? nakedOuter : nakedInner))
                     .Select(e => e.Curve3d.DuplicateCurve()).ToArray();

        // ---- construction -----------------------------------------------------------------------

        private BrepVertex VertexAt(Point3d p)
        {
            foreach (BrepVertex v in VertexItems)
                if (v.Location.DistanceTo(p) <= 1e-9 * Math.Max(1, Math.Abs(p.X) + Math.Abs(p.Y) + Math.Abs(p.Z))) return v;
            var nv = new BrepVertex(p, VertexItems.Count);
            VertexItems.Add(nv);
            return nv;
        }

        private BrepEdge AddEdge(Curve curve3d)
        {
            var e = new BrepEdge(curve3d) { EdgeIndex = EdgeItems.Count };
            EdgeItems.Add(e);
            VertexAt(curve3d.PointAtStart);
            VertexAt(curve3d.PointAtEnd);
            return e;
        }

        private static void AddTrim(BrepLoop loop, Curve curve2d, BrepEdge edge, bool reversed)
        {
            var t = new BrepTrim(curve2d, edge, reversed) { Loop = loop };
            loop.TrimItems.Add(t);
            edge?.TrimRefs.Add(t);
        }

        /// <summary>Adds a planar face on <paramref name="plane"/> bounded by an outer loop and holes, each a list of 3-D edge curves in order.</summary>
        internal BrepFace AddPlanarFace(Plane plane, IReadOnlyList<List<Curve>> loops)
        {
            var xf = Geometry.Transform.ChangeBasisTo(plane);
            var all = loops.SelectMany(l => l).SelectMany(c => c.SamplePoints(4)).Select(p => xf * p).ToList();
            var box = new BoundingBox(all);
            var face = new BrepFace(this, new PlaneSurface(plane, new Interval(box.Min.X, box.Max.X), new Interval(box.Min.Y, box.Max.Y)));
            for (int li = 0; li < loops.Count; li++)
            {
                List<Curve> curves = loops[li].Select(c => c.DuplicateCurve()).ToList();
                var ring = curves.SelectMany(c => c.SamplePoints(8)).Select(p => xf * p).ToList();
                bool outer = li == 0;
                if (Polygon2d.SignedArea(ring) > 0 != outer)
                {
                    curves.Reverse();
                    foreach (Curve c in curves) c.Reverse();
                }
                var loop = new BrepLoop { Face = face, LoopType = outer ? BrepLoopType.Outer : BrepLoopType.Inner };
                foreach (Curve c in curves)
                {
                    Curve c2 = c.DuplicateCurve();
                    c2.Transform(xf);
                    AddTrim(loop, c2, AddEdge(c), false);
                }
                face.LoopItems.Add(loop);
            }
            FaceItems.Add(face);
            return face;
        }

        /// <summary>Adds an untrimmed face: the four sides of the surface's domain, seams and poles handled.</summary>
        internal BrepFace AddSurfaceFace(Surface surface)
        {
            var face = new BrepFace(this, surface) { Untrimmed = true };
            Interval du = surface.Domain(0), dv = surface.Domain(1);
            var loop = new BrepLoop { Face = face, LoopType = BrepLoopType.Outer };
            bool closedU = surface.IsClosed(0), closedV = surface.IsClosed(1);
            Curve bottom = surface.IsoCurve(0, dv.T0), right = surface.IsoCurve(1, du.T1), top = surface.IsoCurve(0, dv.T1), left = surface.IsoCurve(1, du.T0);
            double size = Math.Max(1.0, surface.GetBoundingBox(false).Diagonal.Length);
            bool Degenerate(Curve c) => c.GetLength() <= 1e-9 * size;
            BrepEdge bottomEdge = Degenerate(bottom) ? null : AddEdge(bottom);
            BrepEdge topEdge = closedV ? bottomEdge : Degenerate(top) ? null : AddEdge(top);
            BrepEdge leftEdge = Degenerate(left) ? null : AddEdge(left);
            BrepEdge rightEdge = closedU ? leftEdge : Degenerate(right) ? null : AddEdge(right);
            Curve Line2d(double u0, double v0, double u1, double v1) => new LineCurve(new Point3d(u0, v0, 0), new Point3d(u1, v1, 0));
            AddTrim(loop, Line2d(du.T0, dv.T0, du.T1, dv.T0), bottomEdge, false);
            AddTrim(loop, Line2d(du.T1, dv.T0, du.T1, dv.T1), rightEdge, false);
            AddTrim(loop, Line2d(du.T1, dv.T1, du.T0, dv.T1), topEdge, true);
            AddTrim(loop, Line2d(du.T0, dv.T1, du.T0, dv.T0), leftEdge, true);
            face.LoopItems.Add(loop);
            FaceItems.Add(face);
            return face;
        }

        /// <summary>Copies faces (with their shared edges) into this brep.</summary>
        internal void CopyFaces(IEnumerable<BrepFace> faces, Transform xform)
        {
            var edgeMap = new Dictionary<BrepEdge, BrepEdge>();
            foreach (BrepFace f in faces.ToList())
            {
                var s = (Surface)f.SurfaceGeometry.Duplicate();
                s.Transform(xform);
                var nf = new BrepFace(this, s) { Untrimmed = f.Untrimmed, OrientationIsReversed = f.OrientationIsReversed };
                foreach (BrepLoop l in f.LoopItems)
                {
                    var nl = new BrepLoop { Face = nf, LoopType = l.LoopType };
                    foreach (BrepTrim t in l.TrimItems)
                    {
                        BrepEdge ne = null;
                        if (t.Edge != null && !edgeMap.TryGetValue(t.Edge, out ne))
                        {
                            Curve c = t.Edge.Curve3d.DuplicateCurve();
                            c.Transform(xform);
                            ne = AddEdge(c);
                            edgeMap[t.Edge] = ne;
                        }
                        AddTrim(nl, t.Curve2d.DuplicateCurve(), ne, t.Reversed);
                    }
                    nf.LoopItems.Add(nl);
                }
                FaceItems.Add(nf);
            }
        }

        /// <summary>Merges naked edges that lie on top of each other, so their faces share them.</summary>
        internal void WeldEdges(double tolerance)
        {
            double tol = Math.Max(tolerance, 1e-9);
            for (int i = 0; i < EdgeItems.Count; i++)
            {
                BrepEdge a = EdgeItems[i];
                if (a.Valence != 1) continue;
                BoundingBox boxA = a.GetBoundingBox(false);
                for (int j = i + 1; j < EdgeItems.Count; j++)
                {
                    BrepEdge b = EdgeItems[j];
                    if (b.Valence != 1 || !boxA.Overlaps(b.GetBoundingBox(false), tol)) continue;
                    Point3d a0 = a.PointAtStart, a1 = a.PointAtEnd, b0 = b.PointAtStart, b1 = b.PointAtEnd;
                    bool same = a0.DistanceTo(b0) <= tol && a1.DistanceTo(b1) <= tol;
                    bool opposite = a0.DistanceTo(b1) <= tol && a1.DistanceTo(b0) <= tol;
                    if (!same && !opposite) continue;
                    Point3d mid = a.PointAt(a.Domain.Mid);
                    if (!b.ClosestPoint(mid, out double t) || b.PointAt(t).DistanceTo(mid) > tol) continue;
                    if (a.IsClosed && same && opposite)
                    {
                        Point3d quarter = a.PointAt(a.Domain.ParameterAt(0.25));
                        b.ClosestPoint(quarter, out double tq);
                        same = b.Domain.NormalizedParameterAt(tq) < 0.5;
                    }
                    foreach (BrepTrim trim in b.TrimRefs)
                    {
                        trim.Edge = a;
                        if (!same) trim.Reversed = !trim.Reversed;
                        a.TrimRefs.Add(trim);
                    }
                    EdgeItems.RemoveAt(j);
                    break;
                }
            }
            for (int i = 0; i < EdgeItems.Count; i++) EdgeItems[i].EdgeIndex = i;
        }

        /// <summary>Flips faces so that neighbours run along their shared edges in opposite senses (first face kept).</summary>
        internal void OrientConsistently()
        {
            int Sense(BrepTrim t) => (t.Reversed ? -1 : 1) * (t.Face.OrientationIsReversed ? -1 : 1);
            var seen = new HashSet<BrepFace>();
            foreach (BrepFace start in FaceItems)
            {
                if (!seen.Add(start)) continue;
                var queue = new Queue<BrepFace>();
                queue.Enqueue(start);
                while (queue.Count > 0)
                {
                    BrepFace f = queue.Dequeue();
                    foreach (BrepTrim t in f.LoopItems.SelectMany(l => l.TrimItems))
                    {
                        if (t.Edge == null) continue;
                        foreach (BrepTrim o in t.Edge.TrimRefs)
                        {
                            if (o.Face == null || o.Face == f || seen.Contains(o.Face)) continue;
                            if (Sense(o) == Sense(t)) o.Face.OrientationIsReversed = !o.Face.OrientationIsReversed;
                            seen.Add(o.Face);
                            queue.Enqueue(o.Face);
                        }
                    }
                }
            }
        }

        /// <summary>The faces grouped into pieces connected through shared edges.</summary>
        private List<List<BrepFace>> ConnectedPieces()
        {
            var pieces = new List<List<BrepFace>>();
            var seen = new HashSet<BrepFace>();
            foreach (BrepFace start in FaceItems)
            {
                if (!seen.Add(start)) continue;
                var piece = new List<BrepFace>();
                var stack = new Stack<BrepFace>();
                stack.Push(start);
                while (stack.Count > 0)
                {
                    BrepFace f = stack.Pop();
                    piece.Add(f);
                    foreach (BrepTrim t in f.LoopItems.SelectMany(l => l.TrimItems))
                        if (t.Edge != null)
                            foreach (BrepTrim other in t.Edge.TrimRefs)
                                if (other.Face != null && seen.Add(other.Face)) stack.Push(other.Face);
                }
                pieces.Add(piece);
            }
            return pieces;
        }

        private static Brep FromFaces(IEnumerable<BrepFace> faces)
        {
            var b = new Brep();
            b.CopyFaces(faces, Geometry.Transform.Identity);
            return b;
        }

        // ---- static creators ---------------------------------------------------------------------

        public static Brep CreateFromSurface(Surface surface)
        {
            if (surface == null) return null;
            if (surface is BrepFace bf) return bf.DuplicateFace(false);
            var b = new Brep();
            var patches = new List<Surface> { (Surface)surface.Duplicate() };
            if (surface is NurbsSurface ns)
            {
                // Faces are split where the surface creases, as Rhino does for kinked surfaces.
                patches.Clear();
                var uCuts = new List<double> { ns.Domain(0).T0 };
                uCuts.AddRange(ns.Kinks(0));
                uCuts.Add(ns.Domain(0).T1);
                var vCuts = new List<double> { ns.Domain(1).T0 };
                vCuts.AddRange(ns.Kinks(1));
                vCuts.Add(ns.Domain(1).T1);
                for (int i = 0; i + 1 < uCuts.Count; i++)
                {
                    NurbsSurface strip = uCuts.Count == 2 ? (NurbsSurface)ns.Duplicate() : ns.SubSurface(0, uCuts[i], uCuts[i + 1]);
                    for (int j = 0; j + 1 < vCuts.Count; j++)
                        patches.Add(vCuts.Count == 2 ? strip : strip.SubSurface(1, vCuts[j], vCuts[j + 1]));
                }
            }
            foreach (Surface s in patches) b.AddSurfaceFace(s);
            b.WeldEdges(1e-9 * Math.Max(1, b.GetBoundingBox(false).Diagonal.Length));
            return b;
        }

        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance) =>
            NurbsSurface.CreateFromCorners(corner1, corner2, corner3, corner4).ToBrep();

        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance)
        {
            Brep[] planar = CreatePlanarBreps(new PolylineCurve(new[] { corner1, corner2, corner3, corner1 }), tolerance);
            return planar != null && planar.Length > 0 ? planar[0] : null;
        }

        public static Brep CreateFromCylinder(Cylinder cylinder, bool capBottom, bool capTop) => cylinder.ToBrep(capBottom, capTop);

        /// <summary>One planar face per mesh face, joined.</summary>
        public static Brep CreateFromMesh(Mesh mesh, bool trimmedTriangles)
        {
            if (mesh == null || mesh.Faces.Count == 0) return null;
            var faces = new List<Brep>();
            foreach (MeshFace f in mesh.Faces)
            {
                Point3d a = mesh.Vertices.Point3dAt(f.A), b = mesh.Vertices.Point3dAt(f.B), c = mesh.Vertices.Point3dAt(f.C);
                // This stub ignores trimmedTriangles: triangles always become trimmed planar faces
                // and quads always become four-corner surfaces. In RhinoCommon, false makes each
                // triangle an untrimmed surface with one collapsed edge.
                Brep face = f.IsQuad ? CreateFromCornerPoints(a, b, c, mesh.Vertices.Point3dAt(f.D), 0) : CreateFromCornerPoints(a, b, c, 0);
                if (face != null) faces.Add(face);
            }
            return MergeBreps(faces, 1e-9 * Math.Max(1, mesh.GetBoundingBox(false).Diagonal.Length));
        }

        public static Brep CreateTrimmedPlane(Plane plane, Curve curve)
        {
            if (curve == null || !curve.IsClosed) return null;
            Curve flat = curve.DuplicateCurve();
            flat.Transform(Geometry.Transform.PlanarProjection(plane));
            var b = new Brep();
            b.AddPlanarFace(plane, new List<List<Curve>> { EdgePieces(flat) });
            return b;
        }

        /// <summary>The pieces a closed loop curve contributes as edges: segments of polylines and polycurves, else the curve itself.</summary>
        private static List<Curve> EdgePieces(Curve c)
        {
            if (c is PolyCurve pc) return Enumerable.Range(0, pc.SegmentCount).SelectMany(i => EdgePieces(pc.SegmentCurve(i))).ToList();
            if (c.TryGetPolyline(out Polyline pl))
            {
                var lines = new List<Curve>();
                for (int i = 0; i + 1 < pl.Count; i++)
                    if (pl[i].DistanceTo(pl[i + 1]) > 0) lines.Add(new LineCurve(pl[i], pl[i + 1]));
                return lines;
            }
            return new List<Curve> { c.DuplicateCurve() };
        }

        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => CreatePlanarBreps(new[] { inputLoop }, tolerance);

        /// <summary>Planar faces from closed planar curves: curves nested inside others on the same plane become holes.</summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            double tol = Math.Max(tolerance, 1e-9);
            var loops = new List<(Curve Curve, Plane Plane, List<Point3d> Ring, double Area)>();
            foreach (Curve c in inputLoops ?? Enumerable.Empty<Curve>())
            {
                if (c == null || c.PointAtStart.DistanceTo(c.PointAtEnd) > tol) continue;
                List<Point3d> pts = c.SamplePoints(16);
                pts.RemoveAt(pts.Count - 1);
                if (!Plane.FitToPoints(pts, tol, out Plane plane)) continue;
                var local = pts.Select(p => plane.ToLocal(p)).ToList();
                loops.Add((c, plane, pts, Math.Abs(Polygon2d.SignedArea(local))));
            }
            if (loops.Count == 0) return null;
            loops.Sort((a, b) => b.Area.CompareTo(a.Area));
            var parent = new int[loops.Count];
            var depth = new int[loops.Count];
            for (int i = 0; i < loops.Count; i++)
            {
                parent[i] = -1;
                for (int j = i - 1; j >= 0; j--)
                {
                    Plane pj = loops[j].Plane;
                    if (Math.Abs(pj.Normal * loops[i].Plane.Normal) < 1 - 1e-6 || loops[i].Ring.Any(p => Math.Abs(pj.DistanceTo(p)) > tol)) continue;
                    var ringJ = loops[j].Ring.Select(p => pj.ToLocal(p)).ToList();
                    if (loops[i].Ring.All(p => Polygon2d.Contains(ringJ, pj.ToLocal(p)) || Polygon2d.DistanceToBoundary(ringJ, pj.ToLocal(p)) <= tol))
                    {
                        parent[i] = j;
                        depth[i] = depth[j] + 1;
                        break;
                    }
                }
            }
            var result = new List<Brep>();
            for (int i = 0; i < loops.Count; i++)
            {
                if (depth[i] % 2 == 1) continue;
                var curves = new List<List<Curve>> { EdgePieces(loops[i].Curve) };
                for (int k = 0; k < loops.Count; k++)
                    if (parent[k] == i && depth[k] % 2 == 1) curves.Add(EdgePieces(loops[k].Curve));
                var b = new Brep();
                b.AddPlanarFace(loops[i].Plane, curves);
                result.Add(b);
            }
            return result.ToArray();
        }

        /// <summary>A planar disc of <paramref name="radius"/> on <paramref name="plane"/> moved by <paramref name="height"/>; normal against Z when <paramref name="facingDown"/>.</summary>
        internal static Brep PlanarDisc(Plane plane, double radius, double height, bool facingDown)
        {
            var p = new Plane(plane.Origin + plane.ZAxis * height, plane.XAxis, plane.YAxis);
            if (facingDown) p.Flip();
            var b = new Brep();
            b.AddPlanarFace(p, new List<List<Curve>> { new List<Curve> { new Circle(new Plane(p.Origin, plane.XAxis, plane.YAxis), radius).ToNurbsCurve() } });
            return b;
        }

        /// <summary>Closed loops (outer first) swept along <paramref name="path"/>, capped at both ends when asked.</summary>
        internal static Brep ExtrudeLoops(IReadOnlyList<Curve> loops, Vector3d path, bool cap)
        {
            var parts = new List<Brep>();
            for (int i = 0; i < loops.Count; i++)
            {
                Curve c = loops[i].DuplicateCurve();
                if (!c.TryGetPlane(out Plane plane, 1e-6 * Math.Max(1, c.GetBoundingBox(false).Diagonal.Length))) plane = new Plane(c.PointAtStart, path);
                var local = c.SamplePoints(8).Select(p => new Plane(plane.Origin, path).ToLocal(p)).ToList();
                // Outer loops run counter-clockwise about the path, holes clockwise, so side normals face out.
                if (Polygon2d.SignedArea(local) > 0 != (i == 0)) c.Reverse();
                Surface side = Surface.CreateExtrusion(c, path);
                if (side != null) parts.Add(side.ToBrep());
            }
            if (cap && loops.All(l => l.IsClosed))
            {
                Brep[] bottom = CreatePlanarBreps(loops, 1e-6);
                if (bottom != null)
                    foreach (Brep b in bottom)
                    {
                        Brep top = b.DuplicateBrep();
                        top.Transform(Geometry.Transform.Translation(path));
                        if (b.FaceItems[0].NormalAt(0, 0) * path > 0) b.Flip(); else top.Flip();
                        parts.Add(b);
                        parts.Add(top);
                    }
            }
            return parts.Count == 0 ? null : MergeBreps(parts, 1e-6 * Math.Max(1, path.Length));
        }

        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            var list = (brepsToJoin ?? Enumerable.Empty<Brep>()).Where(b => b != null).ToList();
            if (list.Count == 0) return null;
            var all = new Brep();
            foreach (Brep b in list) all.Append(b);
            all.WeldEdges(tolerance);
            return all.ConnectedPieces().Select(FromFaces).ToArray();
        }

        public static Brep MergeBreps(IEnumerable<Brep> brepsToMerge, double tolerance)
        {
            var list = (brepsToMerge ?? Enumerable.Empty<Brep>()).Where(b => b != null).ToList();
            if (list.Count == 0) return null;
            var all = new Brep();
            foreach (Brep b in list) all.Append(b);
            all.WeldEdges(tolerance);
            return all;
        }

        /// <summary>Caps each closed planar loop of naked edges with a planar face; null when there is nothing to cap.</summary>
        public Brep CapPlanarHoles(double tolerance)
        {
            var naked = EdgeItems.Where(e => e.Valence == 1).Select(e => e.Curve3d.DuplicateCurve()).ToList();
            if (naked.Count == 0) return null;
            Curve[] loops = Curve.JoinCurves(naked, Math.Max(tolerance, 1e-9));
            Brep[] caps = CreatePlanarBreps(loops.Where(l => l.PointAtStart.DistanceTo(l.PointAtEnd) <= Math.Max(tolerance, 1e-9)), tolerance);
            if (caps == null || caps.Length == 0) return null;
            Brep result = MergeBreps(new[] { this }.Concat(caps), tolerance);
            result.OrientConsistently();
            return result;
        }

        /// <summary>Faces that are all planar and lie on one plane with their neighbours are not merged here: reports no change.</summary>
        public bool MergeCoplanarFaces(double tolerance) => false;

        /// <summary>Keeps the part behind the plane (opposite its normal). Planar faces only; otherwise an empty result.</summary>
        public Brep[] Trim(Plane cutter, double intersectionTolerance)
        {
            double tol = Math.Max(intersectionTolerance, 1e-9);
            var kept = new List<Brep>();
            foreach (BrepFace f in FaceItems)
            {
                if (!f.TryGetPlane(out Plane plane, tol)) return new Brep[0];
                var rings = f.LoopItems.Select(l => (l.LoopType, Points: l.Points3d(16))).ToList();
                if (rings.All(r => r.Points.All(p => cutter.DistanceTo(p) <= tol))) { kept.Add(f.DuplicateFace(false)); continue; }
                if (rings.All(r => r.Points.All(p => cutter.DistanceTo(p) >= -tol))) continue;
                var loops = new List<List<Curve>>();
                foreach (var ring in rings)
                {
                    bool inside = ring.Points.All(p => cutter.DistanceTo(p) <= tol), outside = ring.Points.All(p => cutter.DistanceTo(p) >= -tol);
                    if (ring.LoopType != BrepLoopType.Outer)
                    {
                        if (outside) continue;
                        if (!inside) return new Brep[0];
                    }
                    List<Point3d> clipped = ClipPolygon(ring.Points, cutter);
                    if (clipped.Count < 3) continue;
                    clipped.Add(clipped[0]);
                    loops.Add(EdgePieces(new PolylineCurve(clipped)));
                }
                if (loops.Count == 0) continue;
                var b = new Brep();
                b.AddPlanarFace(plane, loops);
                kept.Add(b);
            }
            return kept.Count == 0 ? new Brep[0] : JoinBreps(kept, tol) ?? new Brep[0];
        }

        private static List<Point3d> ClipPolygon(List<Point3d> ring, Plane cutter)
        {
            var output = new List<Point3d>();
            for (int i = 0; i < ring.Count; i++)
            {
                Point3d a = ring[i], b = ring[(i + 1) % ring.Count];
                double da = cutter.DistanceTo(a), db = cutter.DistanceTo(b);
                if (da <= 0) output.Add(a);
                if ((da < 0 && db > 0) || (da > 0 && db < 0)) output.Add(a + (b - a) * (da / (da - db)));
            }
            return output;
        }

        // ---- sweeps and booleans: the simple cases --------------------------------------------

        /// <summary>A shape swept along a straight rail; null for curved rails.</summary>
        public static Brep[] CreateFromSweep(Curve rail, Curve shape, bool closed, double tolerance)
        {
            if (rail == null || shape == null || !rail.IsLinear(Math.Max(tolerance, 1e-9))) return null;
            Surface s = Surface.CreateExtrusion(shape, rail.PointAtEnd - rail.PointAtStart);
            return s == null ? null : new[] { s.ToBrep() };
        }

        /// <summary>A round pipe along a straight rail (flat caps or none); null for curved rails.</summary>
        public static Brep[] CreatePipe(Curve rail, double radius, bool localBlending, PipeCapMode cap, bool fitRail, double absoluteTolerance, double angleToleranceRadians)
        {
            // This stub returns null for PipeCapMode.Round, where RhinoCommon builds rounded caps.
            // It uses absoluteTolerance only to test whether the rail is straight and ignores
            // localBlending, fitRail and angleToleranceRadians.
            if (rail == null || radius <= 0 || !rail.IsLinear(Math.Max(absoluteTolerance, 1e-9)) || cap == PipeCapMode.Round) return null;
            Vector3d axis = rail.PointAtEnd - rail.PointAtStart;
            var cylinder = new Cylinder(new Circle(new Plane(rail.PointAtStart, axis), radius), axis.Length);
            return new[] { cylinder.ToBrep(cap == PipeCapMode.Flat, cap == PipeCapMode.Flat) };
        }

        public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance)
        {
            var list = (breps ?? Enumerable.Empty<Brep>()).Where(b => b != null).ToList();
            if (list.Count == 0 || list.Any(b => !b.IsSolid)) return null;
            var kept = new List<Brep>();
            foreach (Brep b in list)
            {
                if (kept.Any(k => Boolean.Contains(k, b))) continue;
                kept.RemoveAll(k => Boolean.Contains(b, k));
                // Two solids that overlap without one holding the other give null in this stub,
                // unlike RhinoCommon, which computes their union. Here a solid inside another is
                // dropped, and disjoint solids come back as separate breps.
                if (kept.Any(k => !Boolean.Disjoint(k, b))) return null;
                kept.Add(b.DuplicateBrep());
            }
            return kept.ToArray();
        }

        public static Brep[] CreateBooleanDifference(Brep firstBrep, Brep secondBrep, double tolerance)
        {
            if (firstBrep == null || secondBrep == null || !firstBrep.IsSolid || !secondBrep.IsSolid) return null;
            if (Boolean.Disjoint(firstBrep, secondBrep)) return new[] { firstBrep.DuplicateBrep() };
            if (Boolean.Contains(secondBrep, firstBrep)) return new Brep[0];
            // Partly overlapping solids give null in this stub, whereas RhinoCommon cuts the
            // second solid out of the first. Only two cases are handled here: disjoint solids
            // return a copy of the first, and a first solid inside the second returns an empty
            // array.
            return null;
        }

        public static Brep[] CreateBooleanIntersection(Brep firstBrep, Brep secondBrep, double tolerance)
        {
            if (firstBrep == null || secondBrep == null || !firstBrep.IsSolid || !secondBrep.IsSolid) return null;
            if (Boolean.Disjoint(firstBrep, secondBrep)) return new Brep[0];
            if (Boolean.Contains(firstBrep, secondBrep)) return new[] { secondBrep.DuplicateBrep() };
            if (Boolean.Contains(secondBrep, firstBrep)) return new[] { firstBrep.DuplicateBrep() };
            // Partly overlapping solids give null in this stub, unlike RhinoCommon, which computes
            // the shared volume. Only disjoint solids (empty) and one solid inside the other (a
            // copy of the inner one) are handled, and tolerance is ignored.
            return null;
        }

        /// <summary>Containment and separation tests between closed breps through their meshes.</summary>
        private static class Boolean
        {
            public static bool Contains(Brep outer, Brep inner)
            {
                Mesh mo = MeshTools.FromBrep(outer, 8, true), mi = MeshTools.FromBrep(inner, 8, true);
                return mi.Vertices.ToPoint3dArray().All(p => MeshTools.IsInside(mo, p)) && !MeshTools.SurfacesCross(mo, mi);
            }

            public static bool Disjoint(Brep a, Brep b)
            {
                if (!a.GetBoundingBox(true).Overlaps(b.GetBoundingBox(true), 0)) return true;
                Mesh ma = MeshTools.FromBrep(a, 8, true), mb = MeshTools.FromBrep(b, 8, true);
                return !MeshTools.SurfacesCross(ma, mb)
                    && !ma.Vertices.ToPoint3dArray().Any(p => MeshTools.IsInside(mb, p))
                    && !mb.Vertices.ToPoint3dArray().Any(p => MeshTools.IsInside(ma, p));
            }
        }
    }
}
