// Stand-in for RhinoCommon: Rhino.Geometry.Intersect — curve, plane, surface, brep and mesh intersections computed for real.
using System.Collections;

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        public bool IsPoint => !IsOverlap;
        public bool IsOverlap { get; internal set; }
        public Point3d PointA { get; internal set; }
        public Point3d PointA2 { get; internal set; }
        public Point3d PointB { get; internal set; }
        public Point3d PointB2 { get; internal set; }
        public double ParameterA { get; internal set; }
        public double ParameterB { get; internal set; }
        public Interval OverlapA { get; internal set; }
        public Interval OverlapB { get; internal set; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> events;
        internal CurveIntersections(List<IntersectionEvent> events) { this.events = events; }
        public int Count => events.Count;
        public IntersectionEvent this[int index] => events[index];
        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => events.GetEnumerator();
    }

    public static class Intersection
    {
        public static bool LinePlane(Line line, Plane plane, out double lineParameter)
        {
            lineParameter = 0;
            double den = (line.To - line.From) * plane.Normal;
            if (Math.Abs(den) < 1e-300) return false;
            lineParameter = ((plane.Origin - line.From) * plane.Normal) / den;
            return true;
        }

        public static double MeshRay(Mesh mesh, Ray3d ray)
        {
            double best = -1;
            foreach (var (a, b, c) in MeshTools.Triangles(mesh))
            {
                double t = MeshTools.RayTriangle(ray.Position, ray.Direction, a, b, c);
                if (t >= 0 && (best < 0 || t < best)) best = t;
            }
            return best;
        }

        private static List<(double T0, double T1, Point3d P0, Point3d P1, bool Linear)> Segments(Curve c)
        {
            List<double> ts = c.SampleParameters(32);
            var segs = new List<(double, double, Point3d, Point3d, bool)>();
            for (int i = 0; i + 1 < ts.Count; i++)
                segs.Add((ts[i], ts[i + 1], c.PointAt(ts[i]), c.PointAt(ts[i + 1]), c.IsSpanLinear(ts[i], ts[i + 1])));
            return segs;
        }

        /// <summary>Closest points of two segments as parameters in [0, 1].</summary>
        private static void SegmentSegment(Point3d p0, Point3d p1, Point3d q0, Point3d q1, out double s, out double t)
        {
            Vector3d d1 = p1 - p0, d2 = q1 - q0, r = p0 - q0;
            double a = d1 * d1, e = d2 * d2, f = d2 * r;
            if (a <= 1e-300 && e <= 1e-300) { s = t = 0; return; }
            if (a <= 1e-300) { s = 0; t = Math.Max(0, Math.Min(1, f / e)); return; }
            double c = d1 * r;
            if (e <= 1e-300) { t = 0; s = Math.Max(0, Math.Min(1, -c / a)); return; }
            double b = d1 * d2, den = a * e - b * b;
            s = den > 1e-14 * a * e ? Math.Max(0, Math.Min(1, (b * f - c * e) / den)) : 0;
            t = (b * s + f) / e;
            if (t < 0) { t = 0; s = Math.Max(0, Math.Min(1, -c / a)); }
            else if (t > 1) { t = 1; s = Math.Max(0, Math.Min(1, (b - c) / a)); }
        }

        private static double Minimise(Func<double, double> f, double lo, double hi)
        {
            for (int it = 0; it < 60; it++)
            {
                double m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (f(m1) <= f(m2)) hi = m2; else lo = m1;
            }
            return 0.5 * (lo + hi);
        }

        /// <summary>
        /// The overlapTolerance argument is not used in this stub; the same tolerance decides both
        /// points and overlaps, whereas RhinoCommon uses overlapTolerance when it tests for
        /// overlaps.
        /// </summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            if (curveA == null || curveB == null) return null;
            double tol = Math.Max(tolerance, 1e-12);
            var events = new List<IntersectionEvent>();
            var segA = Segments(curveA);
            var segB = Segments(curveB);
            foreach (var a in segA)
            {
                var boxA = new BoundingBox(new[] { a.P0, a.P1 });
                boxA.Inflate(tol);
                foreach (var b in segB)
                {
                    var boxB = new BoundingBox(new[] { b.P0, b.P1 });
                    if (!boxA.Overlaps(boxB, 0)) continue;
                    Vector3d da = a.P1 - a.P0, db = b.P1 - b.P0;
                    bool parallel = Vector3d.CrossProduct(da, db).Length <= 1e-9 * da.Length * db.Length;
                    if (a.Linear && b.Linear && parallel && new Line(a.P0, a.P1).DistanceTo(b.P0, false) <= tol)
                    {
                        // Collinear pieces: their common stretch is an overlap.
                        var la = new Line(a.P0, a.P1);
                        double s0 = Math.Max(0, Math.Min(la.ClosestParameter(b.P0), la.ClosestParameter(b.P1)));
                        double s1 = Math.Min(1, Math.Max(la.ClosestParameter(b.P0), la.ClosestParameter(b.P1)));
                        if (s1 - s0 < -1e-12) continue;
                        Point3d x0 = la.PointAt(s0), x1 = la.PointAt(s1);
                        var lb = new Line(b.P0, b.P1);
                        double u0 = lb.ClosestParameter(x0), u1 = lb.ClosestParameter(x1);
                        if (x0.DistanceTo(x1) <= tol) { AddPoint(events, x0, lb.PointAt(u0), a.T0 + (a.T1 - a.T0) * s0, b.T0 + (b.T1 - b.T0) * u0, tol); continue; }
                        events.Add(new IntersectionEvent
                        {
                            IsOverlap = true,
                            PointA = x0, PointA2 = x1, PointB = lb.PointAt(u0), PointB2 = lb.PointAt(u1),
                            ParameterA = a.T0 + (a.T1 - a.T0) * s0, ParameterB = b.T0 + (b.T1 - b.T0) * u0,
                            OverlapA = new Interval(a.T0 + (a.T1 - a.T0) * s0, a.T0 + (a.T1 - a.T0) * s1),
                            OverlapB = new Interval(b.T0 + (b.T1 - b.T0) * u0, b.T0 + (b.T1 - b.T0) * u1),
                        });
                        continue;
                    }
                    SegmentSegment(a.P0, a.P1, b.P0, b.P1, out double s, out double t);
                    double ta = a.T0 + (a.T1 - a.T0) * s, tb = b.T0 + (b.T1 - b.T0) * t;
                    if (!a.Linear || !b.Linear)
                    {
                        for (int it = 0; it < 20; it++)
                        {
                            double fb = tb;
                            ta = Minimise(x => curveA.PointAt(x).DistanceToSquared(curveB.PointAt(fb)), a.T0, a.T1);
                            double fa = ta;
                            tb = Minimise(x => curveA.PointAt(fa).DistanceToSquared(curveB.PointAt(x)), b.T0, b.T1);
                        }
                    }
                    Point3d pa = curveA.PointAt(ta), pb = curveB.PointAt(tb);
                    if (pa.DistanceTo(pb) <= tol) AddPoint(events, pa, pb, ta, tb, tol);
                }
            }
            return new CurveIntersections(events);
        }

        private static void AddPoint(List<IntersectionEvent> events, Point3d pa, Point3d pb, double ta, double tb, double tol)
        {
            foreach (IntersectionEvent e in events)
            {
                if (e.IsPoint && e.PointA.DistanceTo(pa) <= tol) return;
                if (e.IsOverlap && new Line(e.PointA, e.PointA2).DistanceTo(pa, true) <= tol) return;
            }
            events.Add(new IntersectionEvent { PointA = pa, PointA2 = pa, PointB = pb, PointB2 = pb, ParameterA = ta, ParameterB = tb, OverlapA = new Interval(ta, ta), OverlapB = new Interval(tb, tb) });
        }

        public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance)
        {
            if (curve == null) return null;
            double tol = Math.Max(tolerance, 1e-12);
            var events = new List<IntersectionEvent>();
            List<double> ts = curve.SampleParameters(32);
            var d = ts.Select(t => plane.DistanceTo(curve.PointAt(t))).ToList();
            int i = 0;
            while (i < ts.Count)
            {
                if (Math.Abs(d[i]) <= tol)
                {
                    int j = i;
                    while (j + 1 < ts.Count && Math.Abs(d[j + 1]) <= tol) j++;
                    Point3d a = curve.PointAt(ts[i]), b = curve.PointAt(ts[j]);
                    if (j > i && a.DistanceTo(b) > tol)
                        events.Add(new IntersectionEvent { IsOverlap = true, PointA = a, PointA2 = b, PointB = plane.ClosestPoint(a), PointB2 = plane.ClosestPoint(b), ParameterA = ts[i], OverlapA = new Interval(ts[i], ts[j]) });
                    else
                        AddPoint(events, a, plane.ClosestPoint(a), ts[i], 0, tol);
                    i = j + 1;
                    continue;
                }
                if (i + 1 < ts.Count && Math.Abs(d[i + 1]) > tol && d[i] * d[i + 1] < 0)
                {
                    double lo = ts[i], hi = ts[i + 1], flo = d[i];
                    for (int it = 0; it < 80; it++)
                    {
                        double mid = 0.5 * (lo + hi), fm = plane.DistanceTo(curve.PointAt(mid));
                        if (fm * flo > 0) { lo = mid; flo = fm; } else hi = mid;
                    }
                    double t = 0.5 * (lo + hi);
                    Point3d p = curve.PointAt(t);
                    AddPoint(events, p, plane.ClosestPoint(p), t, 0, tol);
                }
                i++;
            }
            return new CurveIntersections(events);
        }

        /// <summary>
        /// On a surface that is not planar, this stub reports only crossing points and never an
        /// overlap event, and overlapTolerance is not used; RhinoCommon can report overlaps on
        /// curved surfaces too.
        /// </summary>
        public static CurveIntersections CurveSurface(Curve curve, Surface surface, double tolerance, double overlapTolerance)
        {
            if (curve == null || surface == null) return null;
            double tol = Math.Max(tolerance, 1e-12);
            if (surface.TryGetPlane(out Plane plane, tol))
            {
                var inside = new List<IntersectionEvent>();
                foreach (IntersectionEvent e in CurvePlane(curve, plane, tol))
                {
                    surface.ClosestPoint(e.PointA, out double u, out double v);
                    if (surface.PointAt(u, v).DistanceTo(e.PointA) > tol) continue;
                    e.PointB = surface.PointAt(u, v);
                    inside.Add(e);
                }
                return new CurveIntersections(inside);
            }
            var events = new List<IntersectionEvent>();
            var mesh = MeshTools.FromFace(Brep.CreateFromSurface(surface).FaceItems[0], 16);
            foreach (var s in Segments(curve))
                foreach (var (a, b, c) in MeshTools.Triangles(mesh))
                {
                    double t = MeshTools.RayTriangle(s.P0, s.P1 - s.P0, a, b, c);
                    if (t < 0 || t > 1) continue;
                    double ta = s.T0 + (s.T1 - s.T0) * t;
                    Point3d p = curve.PointAt(ta);
                    surface.ClosestPoint(p, out double u, out double v);
                    AddPoint(events, p, surface.PointAt(u, v), ta, 0, tol);
                }
            return new CurveIntersections(events);
        }

        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, out Curve[] overlapCurves, out Point3d[] intersectionPoints)
        {
            overlapCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            if (curve == null || brep == null) return false;
            double tol = Math.Max(tolerance, 1e-12);
            var points = new List<Point3d>();
            var overlaps = new List<Curve>();
            void Add(Point3d p)
            {
                if (points.All(q => q.DistanceTo(p) > tol)) points.Add(p);
            }
            foreach (BrepFace face in brep.FaceItems)
            {
                if (!face.GetBoundingBox(true).Overlaps(curve.GetBoundingBox(true), tol)) continue;
                if (face.TryGetPlane(out Plane plane, tol))
                {
                    foreach (IntersectionEvent e in CurvePlane(curve, plane, tol))
                    {
                        if (e.IsOverlap)
                        {
                            Curve piece = curve.Trim(e.OverlapA.T0, e.OverlapA.T1);
                            if (piece != null) overlaps.Add(piece);
                            continue;
                        }
                        Point3d q = face.ClosestPointOnFace(e.PointA);
                        if (q.DistanceTo(e.PointA) <= tol) Add(e.PointA);
                    }
                    continue;
                }
                foreach (IntersectionEvent e in CurveSurface(curve, face.UnderlyingSurface(), tol, tol))
                    if (face.ClosestPointOnFace(e.PointA).DistanceTo(e.PointA) <= tol * 10) Add(e.PointA);
            }
            overlapCurves = overlaps.ToArray();
            intersectionPoints = points.ToArray();
            return true;
        }

        /// <summary>Intersection lines of the planar faces of two breps; curved faces are not intersected.</summary>
        public static bool BrepBrep(Brep brepA, Brep brepB, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            intersectionCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            if (brepA == null || brepB == null) return false;
            double tol = Math.Max(tolerance, 1e-12);
            var curves = new List<Curve>();
            foreach (BrepFace fa in brepA.FaceItems)
                foreach (BrepFace fb in brepB.FaceItems)
                {
                    if (!fa.GetBoundingBox(true).Overlaps(fb.GetBoundingBox(true), tol)) continue;
                    if (!fa.TryGetPlane(out Plane pa, tol) || !fb.TryGetPlane(out Plane pb, tol)) continue;
                    Vector3d dir = Vector3d.CrossProduct(pa.Normal, pb.Normal);
                    if (!dir.Unitize()) continue;
                    // A point on both planes: solve along the in-plane direction of A perpendicular to the line.
                    Vector3d across = Vector3d.CrossProduct(dir, pa.Normal);
                    if (!LinePlane(new Line(pa.Origin, pa.Origin + across), pb, out double s)) continue;
                    Point3d origin = pa.Origin + across * s;
                    List<Interval> onA = LineInsideFace(fa, pa, origin, dir, tol), onB = LineInsideFace(fb, pb, origin, dir, tol);
                    foreach (Interval ia in onA)
                        foreach (Interval ib in onB)
                        {
                            double t0 = Math.Max(ia.T0, ib.T0), t1 = Math.Min(ia.T1, ib.T1);
                            if (t1 - t0 > tol) curves.Add(new LineCurve(origin + dir * t0, origin + dir * t1));
                        }
                }
            intersectionCurves = curves.ToArray();
            return true;
        }

        /// <summary>Stretches of the line origin + dir·t that lie on the planar face.</summary>
        private static List<Interval> LineInsideFace(BrepFace face, Plane plane, Point3d origin, Vector3d dir, double tol)
        {
            var cuts = new List<double>();
            Point3d o = plane.ToLocal(origin), e = plane.ToLocal(origin + dir);
            var rings = face.LoopItems.Select(l => l.Points3d(16).Select(p => plane.ToLocal(p)).ToList()).ToList();
            foreach (List<Point3d> ring in rings)
                for (int i = 0; i < ring.Count; i++)
                {
                    Point3d a = ring[i], b = ring[(i + 1) % ring.Count];
                    double den = (e.X - o.X) * (b.Y - a.Y) - (e.Y - o.Y) * (b.X - a.X);
                    if (Math.Abs(den) < 1e-300) continue;
                    double t = ((a.X - o.X) * (b.Y - a.Y) - (a.Y - o.Y) * (b.X - a.X)) / den;
                    double u = ((a.X - o.X) * (e.Y - o.Y) - (a.Y - o.Y) * (e.X - o.X)) / den;
                    if (u >= -1e-12 && u <= 1 + 1e-12) cuts.Add(t);
                }
            cuts.Sort();
            var result = new List<Interval>();
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                double mid = 0.5 * (cuts[i] + cuts[i + 1]);
                Point3d m = plane.ToLocal(origin + dir * mid);
                if (cuts[i + 1] - cuts[i] > tol)
                {
                    bool inside = Polygon2d.Contains(rings[0], m) && !rings.Skip(1).Any(r => Polygon2d.Contains(r, m));
                    if (inside) result.Add(new Interval(cuts[i], cuts[i + 1]));
                }
            }
            return result;
        }
    }
}
