// Stand-in for RhinoCommon: surfaces (plane, NURBS, revolutions, extrusions) evaluated for real.
namespace Rhino.Geometry
{
    public abstract class Surface : GeometryBase
    {
        public abstract Interval Domain(int direction);
        public abstract Point3d PointAt(double u, double v);

        /// <summary>Parameters where the surface's spans meet in one direction, including both ends.</summary>
        internal virtual List<double> SpanBreaks(int direction) => new List<double> { Domain(direction).T0, Domain(direction).T1 };

        /// <summary>True when the surface is straight along <paramref name="direction"/> inside every span.</summary>
        internal virtual bool IsLinearIn(int direction) => false;

        /// <summary>The curve of constant parameter <paramref name="constant"/> in the other direction, running along <paramref name="direction"/>.</summary>
        internal virtual Curve IsoCurve(int direction, double constant)
        {
            var ts = new List<double>();
            List<double> breaks = SpanBreaks(direction);
            int n = IsLinearIn(direction) ? 1 : 24;
            for (int i = 0; i + 1 < breaks.Count; i++)
                for (int k = 0; k < n; k++) ts.Add(breaks[i] + (breaks[i + 1] - breaks[i]) * k / n);
            ts.Add(breaks[breaks.Count - 1]);
            return new PolylineCurve(ts.Select(t => direction == 0 ? PointAt(t, constant) : PointAt(constant, t)));
        }

        /// <summary>
        /// Only first derivatives are produced here, as two finite-difference vectors (du, dv),
        /// whatever numberDerivatives asks for; RhinoCommon also returns the second derivatives
        /// (uu, uv, vv) when more than one is requested.
        /// </summary>
        public bool Evaluate(double u, double v, int numberDerivatives, out Point3d point, out Vector3d[] derivatives)
        {
            point = PointAt(u, v);
            derivatives = new Vector3d[numberDerivatives <= 0 ? 0 : 2];
            if (numberDerivatives <= 0) return point.IsValid;
            Interval du = Domain(0), dv = Domain(1);
            double hu = 1e-6 * du.Length, hv = 1e-6 * dv.Length;
            double u0 = Math.Max(du.Min, u - hu), u1 = Math.Min(du.Max, u + hu);
            double v0 = Math.Max(dv.Min, v - hv), v1 = Math.Min(dv.Max, v + hv);
            derivatives[0] = (PointAt(u1, v) - PointAt(u0, v)) / (u1 - u0);
            derivatives[1] = (PointAt(u, v1) - PointAt(u, v0)) / (v1 - v0);
            return point.IsValid;
        }

        public virtual Vector3d NormalAt(double u, double v)
        {
            Evaluate(u, v, 1, out _, out Vector3d[] d);
            Vector3d n = Vector3d.CrossProduct(d[0], d[1]);
            if (!n.Unitize())
            {
                // Singular point (pole): look a little inside the domain.
                Interval du = Domain(0), dv = Domain(1);
                Evaluate(du.ParameterAt(Math.Min(0.999, Math.Max(0.001, du.NormalizedParameterAt(u)))),
                         dv.ParameterAt(Math.Min(0.999, Math.Max(0.001, dv.NormalizedParameterAt(v)))), 1, out _, out d);
                n = Vector3d.CrossProduct(d[0], d[1]);
                n.Unitize();
            }
            return n;
        }

        internal List<double> SampleParameters(int direction, int curvedSubdivisions)
        {
            List<double> breaks = SpanBreaks(direction);
            int n = IsLinearIn(direction) ? 1 : curvedSubdivisions;
            var ts = new List<double>();
            for (int i = 0; i + 1 < breaks.Count; i++)
                for (int k = 0; k < n; k++) ts.Add(breaks[i] + (breaks[i + 1] - breaks[i]) * k / n);
            ts.Add(breaks[breaks.Count - 1]);
            return ts;
        }

        /// <summary>
        /// This stub always returns true and finds the point by grid sampling and then alternating
        /// one-dimensional searches, so it can settle on a local minimum. RhinoCommon returns false
        /// when no closest point is found.
        /// </summary>
        public bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            List<double> us = SampleParameters(0, 16), vs = SampleParameters(1, 16);
            double best = double.MaxValue;
            int bi = 0, bj = 0;
            for (int i = 0; i < us.Count; i++)
                for (int j = 0; j < vs.Count; j++)
                {
                    double d = PointAt(us[i], vs[j]).DistanceToSquared(testPoint);
                    if (d < best) { best = d; bi = i; bj = j; }
                }
            double uLo = us[Math.Max(0, bi - 1)], uHi = us[Math.Min(us.Count - 1, bi + 1)];
            double vLo = vs[Math.Max(0, bj - 1)], vHi = vs[Math.Min(vs.Count - 1, bj + 1)];
            double su = us[bi], sv = vs[bj];
            for (int it = 0; it < 40; it++)
            {
                su = Minimise(x => PointAt(x, sv).DistanceToSquared(testPoint), uLo, uHi);
                sv = Minimise(y => PointAt(su, y).DistanceToSquared(testPoint), vLo, vHi);
            }
            u = su;
            v = sv;
            return true;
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

        public virtual bool IsClosed(int direction)
        {
            Interval d = Domain(direction), o = Domain(1 - direction);
            double size = Math.Max(1.0, GetBoundingBox(false).Diagonal.Length);
            for (int k = 0; k <= 8; k++)
            {
                double c = o.ParameterAt(k / 8.0);
                Point3d a = direction == 0 ? PointAt(d.T0, c) : PointAt(c, d.T0);
                Point3d b = direction == 0 ? PointAt(d.T1, c) : PointAt(c, d.T1);
                if (a.DistanceTo(b) > 1e-9 * size) return false;
            }
            return true;
        }

        /// <summary>True when (u, v) lies on a side of the domain that the surface collapses to a point (a pole), or near one unless exact.</summary>
        public bool IsAtSingularity(double u, double v, bool exact)
        {
            Interval du = Domain(0), dv = Domain(1);
            double size = Math.Max(1.0, GetBoundingBox(false).Diagonal.Length);
            bool At(double t, double end, Interval d) => exact ? t == end : Math.Abs(t - end) <= 1e-6 * d.Length;
            bool Collapsed(int direction, double constant) => IsoCurve(direction, constant).GetLength() <= 1e-9 * size;
            return (At(v, dv.T0, dv) && Collapsed(0, dv.T0)) || (At(v, dv.T1, dv) && Collapsed(0, dv.T1))
                || (At(u, du.T0, du) && Collapsed(1, du.T0)) || (At(u, du.T1, du) && Collapsed(1, du.T1));
        }

        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoMath.ZeroTolerance);

        public virtual bool TryGetPlane(out Plane plane, double tolerance)
        {
            Interval du = Domain(0), dv = Domain(1);
            double um = du.Mid, vm = dv.Mid;
            plane = new Plane(PointAt(um, vm), NormalAt(um, vm));
            Plane fitted = plane;
            bool flat = SampleParameters(0, 8).All(u => SampleParameters(1, 8).All(v => Math.Abs(fitted.DistanceTo(PointAt(u, v))) <= Math.Max(tolerance, 1e-9)));
            if (!flat) plane = Plane.Unset;
            return flat;
        }

        /// <summary>Cylinders are not recognised here: the answer is Rhino's "not a cylinder".</summary>
        public bool TryGetCylinder(out Cylinder cylinder, double tolerance)
        {
            cylinder = default;
            return false;
        }

        /// <summary>
        /// The base surface gives null here, so an Extrusion, which does not override this, has no
        /// NURBS form in this stub. RhinoCommon returns the NURBS form of any surface, extrusions
        /// included.
        /// </summary>
        public virtual NurbsSurface ToNurbsSurface() => null;

        public virtual Brep ToBrep() => Brep.CreateFromSurface(this);

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            int n = accurate ? 16 : 4;
            var pts = new List<Point3d>();
            foreach (double u in SampleParameters(0, n))
                foreach (double v in SampleParameters(1, n)) pts.Add(PointAt(u, v));
            return new BoundingBox(pts);
        }

        /// <summary>The surface swept by <paramref name="profileCurve"/> moving along <paramref name="direction"/>.</summary>
        public static Surface CreateExtrusion(Curve profileCurve, Vector3d direction)
        {
            NurbsCurve nc = profileCurve?.ToNurbsCurve();
            if (nc == null || direction.IsZero || !direction.IsValid) return null;
            int n = nc.Cv.Length;
            var cv = new ControlPoint[n, 2];
            for (int i = 0; i < n; i++)
            {
                cv[i, 0] = nc.Cv[i];
                cv[i, 1] = new ControlPoint(nc.Cv[i].Location + direction, nc.Cv[i].Weight);
            }
            double len = direction.Length;
            return new NurbsSurface(nc.DegreeValue, 1, (double[])nc.Knots.Clone(), new[] { 0, 0, len, len }, cv);
        }
    }

    /// <summary>An affine plane patch: origin + xAxis·u + yAxis·v.</summary>
    public class PlaneSurface : Surface
    {
        private Point3d origin;
        private Vector3d xAxis, yAxis;
        private Interval uDomain, vDomain;

        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
        {
            origin = plane.Origin;
            xAxis = plane.XAxis;
            yAxis = plane.YAxis;
            uDomain = xExtents;
            vDomain = yExtents;
        }

        private PlaneSurface(Point3d o, Vector3d x, Vector3d y, Interval u, Interval v) { origin = o; xAxis = x; yAxis = y; uDomain = u; vDomain = v; }

        public override Interval Domain(int direction) => direction == 0 ? uDomain : vDomain;
        public override Point3d PointAt(double u, double v) => origin + xAxis * u + yAxis * v;
        internal override bool IsLinearIn(int direction) => true;
        internal override Curve IsoCurve(int direction, double constant) =>
            direction == 0 ? new LineCurve(PointAt(uDomain.T0, constant), PointAt(uDomain.T1, constant))
                           : new LineCurve(PointAt(constant, vDomain.T0), PointAt(constant, vDomain.T1));

        public override Vector3d NormalAt(double u, double v)
        {
            Vector3d n = Vector3d.CrossProduct(xAxis, yAxis);
            n.Unitize();
            return n;
        }

        public override bool IsClosed(int direction) => false;

        public override bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = new Plane(origin, xAxis, yAxis);
            return true;
        }

        /// <summary>Surface parameters of a point projected onto the plane.</summary>
        internal Point3d ParametersOf(Point3d p)
        {
            // Solve p - origin = x·u + y·v in the least-squares sense (x and y need not be unit or orthogonal).
            Vector3d d = p - origin;
            double a = xAxis * xAxis, b = xAxis * yAxis, c = yAxis * yAxis, e = d * xAxis, f = d * yAxis;
            double det = a * c - b * b;
            return det == 0 ? Point3d.Origin : new Point3d((e * c - b * f) / det, (a * f - b * e) / det, 0);
        }

        public override NurbsSurface ToNurbsSurface()
        {
            var cv = new ControlPoint[2, 2];
            cv[0, 0] = new ControlPoint(PointAt(uDomain.T0, vDomain.T0), 1);
            cv[1, 0] = new ControlPoint(PointAt(uDomain.T1, vDomain.T0), 1);
            cv[0, 1] = new ControlPoint(PointAt(uDomain.T0, vDomain.T1), 1);
            cv[1, 1] = new ControlPoint(PointAt(uDomain.T1, vDomain.T1), 1);
            return new NurbsSurface(1, 1, new[] { uDomain.T0, uDomain.T0, uDomain.T1, uDomain.T1 }, new[] { vDomain.T0, vDomain.T0, vDomain.T1, vDomain.T1 }, cv);
        }

        public override bool Transform(Transform xform)
        {
            origin = xform * origin;
            xAxis.Transform(xform);
            yAxis.Transform(xform);
            return true;
        }

        public override GeometryBase Duplicate() => new PlaneSurface(origin, xAxis, yAxis, uDomain, vDomain);
    }

    public sealed class NurbsSurfacePointList
    {
        private readonly NurbsSurface owner;

        internal NurbsSurfacePointList(NurbsSurface owner) { this.owner = owner; }

        public int CountU => owner.Cv.GetLength(0);
        public int CountV => owner.Cv.GetLength(1);
        public ControlPoint GetControlPoint(int u, int v) => owner.Cv[u, v];

        public bool SetControlPoint(int u, int v, ControlPoint cp)
        {
            owner.Cv[u, v] = cp;
            return true;
        }
    }

    /// <summary>A rational tensor-product B-spline surface with clamped knot vectors.</summary>
    public class NurbsSurface : Surface
    {
        internal readonly int DegreeU, DegreeV;
        internal readonly double[] KnotsU, KnotsV;   // full clamped vectors
        internal readonly ControlPoint[,] Cv;

        internal NurbsSurface(int degreeU, int degreeV, double[] knotsU, double[] knotsV, ControlPoint[,] cv)
        {
            DegreeU = degreeU; DegreeV = degreeV; KnotsU = knotsU; KnotsV = knotsV; Cv = cv;
        }

        public NurbsSurfacePointList Points => new NurbsSurfacePointList(this);

        /// <summary>The bilinear surface through four corners (u along a→b, v along a→d).</summary>
        public static NurbsSurface CreateFromCorners(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4)
        {
            var cv = new ControlPoint[2, 2];
            cv[0, 0] = new ControlPoint(corner1, 1);
            cv[1, 0] = new ControlPoint(corner2, 1);
            cv[1, 1] = new ControlPoint(corner3, 1);
            cv[0, 1] = new ControlPoint(corner4, 1);
            double lu = Math.Max(corner1.DistanceTo(corner2), 1e-12), lv = Math.Max(corner1.DistanceTo(corner4), 1e-12);
            return new NurbsSurface(1, 1, new[] { 0, 0, lu, lu }, new[] { 0, 0, lv, lv }, cv);
        }

        public override Interval Domain(int direction) =>
            direction == 0 ? new Interval(KnotsU[DegreeU], KnotsU[Cv.GetLength(0)]) : new Interval(KnotsV[DegreeV], KnotsV[Cv.GetLength(1)]);

        internal override List<double> SpanBreaks(int direction)
        {
            int p = direction == 0 ? DegreeU : DegreeV, n = Cv.GetLength(direction);
            double[] k = direction == 0 ? KnotsU : KnotsV;
            var breaks = new List<double>();
            for (int i = p; i <= n; i++)
                if (breaks.Count == 0 || k[i] > breaks[breaks.Count - 1]) breaks.Add(k[i]);
            return breaks;
        }

        private bool IsRational
        {
            get
            {
                foreach (ControlPoint c in Cv) if (Math.Abs(c.Weight - 1) > 1e-12) return true;
                return false;
            }
        }

        internal override bool IsLinearIn(int direction) => (direction == 0 ? DegreeU : DegreeV) == 1 && !IsRational;

        private static int FindSpan(double[] k, int p, int n, double t)
        {
            if (t >= k[n + 1]) return n;
            if (t <= k[p]) return p;
            int lo = p, hi = n + 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (t < k[mid]) hi = mid; else lo = mid;
            }
            return lo;
        }

        private static double[] Basis(double[] k, int p, int span, double t)
        {
            var n = new double[p + 1];
            var left = new double[p + 1];
            var right = new double[p + 1];
            n[0] = 1;
            for (int j = 1; j <= p; j++)
            {
                left[j] = t - k[span + 1 - j];
                right[j] = k[span + j] - t;
                double saved = 0;
                for (int r = 0; r < j; r++)
                {
                    double den = right[r + 1] + left[j - r];
                    double temp = den == 0 ? 0 : n[r] / den;
                    n[r] = saved + right[r + 1] * temp;
                    saved = left[j - r] * temp;
                }
                n[j] = saved;
            }
            return n;
        }

        public override Point3d PointAt(double u, double v)
        {
            int nu = Cv.GetLength(0) - 1, nv = Cv.GetLength(1) - 1;
            int su = FindSpan(KnotsU, DegreeU, nu, u), sv = FindSpan(KnotsV, DegreeV, nv, v);
            double[] bu = Basis(KnotsU, DegreeU, su, u), bv = Basis(KnotsV, DegreeV, sv, v);
            double x = 0, y = 0, z = 0, w = 0;
            for (int i = 0; i <= DegreeU; i++)
                for (int j = 0; j <= DegreeV; j++)
                {
                    ControlPoint c = Cv[su - DegreeU + i, sv - DegreeV + j];
                    double f = bu[i] * bv[j] * c.Weight;
                    x += f * c.Location.X; y += f * c.Location.Y; z += f * c.Location.Z; w += f;
                }
            return new Point3d(x / w, y / w, z / w);
        }

        internal override Curve IsoCurve(int direction, double constant)
        {
            // Boundary isocurves of a clamped surface are the boundary rows of control points.
            Interval other = Domain(1 - direction);
            int row = constant <= other.T0 ? 0 : constant >= other.T1 ? Cv.GetLength(1 - direction) - 1 : -1;
            if (row < 0) return base.IsoCurve(direction, constant);
            int n = Cv.GetLength(direction);
            var cv = new ControlPoint[n];
            for (int i = 0; i < n; i++) cv[i] = direction == 0 ? Cv[i, row] : Cv[row, i];
            return new NurbsCurve(direction == 0 ? DegreeU : DegreeV, (double[])(direction == 0 ? KnotsU : KnotsV).Clone(), cv);
        }

        public override bool IsClosed(int direction)
        {
            int n = Cv.GetLength(direction), m = Cv.GetLength(1 - direction);
            double size = Math.Max(1.0, GetBoundingBox(false).Diagonal.Length);
            for (int j = 0; j < m; j++)
            {
                Point3d a = direction == 0 ? Cv[0, j].Location : Cv[j, 0].Location;
                Point3d b = direction == 0 ? Cv[n - 1, j].Location : Cv[j, n - 1].Location;
                if (a.DistanceTo(b) > 1e-9 * size) return false;
            }
            return true;
        }

        /// <summary>Parameters inside the domain where the surface has a crease along <paramref name="direction"/>'s isoline.</summary>
        internal List<double> Kinks(int direction)
        {
            int p = direction == 0 ? DegreeU : DegreeV;
            double[] k = direction == 0 ? KnotsU : KnotsV;
            Interval d = Domain(direction), o = Domain(1 - direction);
            var kinks = new List<double>();
            foreach (double t in SpanBreaks(direction))
            {
                if (t <= d.T0 || t >= d.T1 || k.Count(x => x == t) < p) continue;
                double h = 1e-7 * d.Length;
                bool crease = false;
                for (int s = 1; s < 4 && !crease; s++)
                {
                    double c = o.ParameterAt(s / 4.0);
                    Point3d at = direction == 0 ? PointAt(t, c) : PointAt(c, t);
                    Vector3d left = at - (direction == 0 ? PointAt(t - h, c) : PointAt(c, t - h));
                    Vector3d right = (direction == 0 ? PointAt(t + h, c) : PointAt(c, t + h)) - at;
                    crease = left.Unitize() && right.Unitize() && left * right < 0.99999;
                }
                if (crease) kinks.Add(t);
            }
            return kinks;
        }

        /// <summary>The patch between two knots of full multiplicity along <paramref name="direction"/>.</summary>
        internal NurbsSurface SubSurface(int direction, double t0, double t1)
        {
            int p = direction == 0 ? DegreeU : DegreeV;
            double[] k = direction == 0 ? KnotsU : KnotsV;
            int s = Array.FindLastIndex(k, x => x == t0) - p, e = Array.FindIndex(k, x => x == t1) - 1;
            var knots = new List<double>();
            for (int i = 0; i <= p; i++) knots.Add(t0);
            knots.AddRange(k.Where(x => x > t0 && x < t1));
            for (int i = 0; i <= p; i++) knots.Add(t1);
            int m = Cv.GetLength(1 - direction), count = e - s + 1;
            var cv = direction == 0 ? new ControlPoint[count, m] : new ControlPoint[m, count];
            for (int i = 0; i < count; i++)
                for (int j = 0; j < m; j++)
                    if (direction == 0) cv[i, j] = Cv[s + i, j]; else cv[j, i] = Cv[j, s + i];
            return direction == 0
                ? new NurbsSurface(DegreeU, DegreeV, knots.ToArray(), (double[])KnotsV.Clone(), cv)
                : new NurbsSurface(DegreeU, DegreeV, (double[])KnotsU.Clone(), knots.ToArray(), cv);
        }

        public override NurbsSurface ToNurbsSurface() => (NurbsSurface)Duplicate();

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Cv.GetLength(0); i++)
                for (int j = 0; j < Cv.GetLength(1); j++)
                    Cv[i, j] = new ControlPoint(xform * Cv[i, j].Location, Cv[i, j].Weight);
            return true;
        }

        public override GeometryBase Duplicate() => new NurbsSurface(DegreeU, DegreeV, (double[])KnotsU.Clone(), (double[])KnotsV.Clone(), (ControlPoint[,])Cv.Clone());
    }

    /// <summary>Full surfaces of revolution about a plane's Z axis as rational NURBS (u around, v along the profile).</summary>
    internal static class Revolution
    {
        private static NurbsSurface Revolve(Plane plane, IReadOnlyList<(double R, double H, double W)> profile, int profileDegree, double[] profileKnots)
        {
            double w45 = Math.Sqrt(0.5);
            var cv = new ControlPoint[9, profile.Count];
            for (int i = 0; i < 9; i++)
            {
                double angle = i * Math.PI / 4, scale = i % 2 == 1 ? Math.Sqrt(2) : 1, wi = i % 2 == 1 ? w45 : 1;
                for (int j = 0; j < profile.Count; j++)
                {
                    (double r, double h, double w) = profile[j];
                    Point3d p = plane.Origin + plane.ZAxis * h + (plane.XAxis * Math.Cos(angle) + plane.YAxis * Math.Sin(angle)) * (r * scale);
                    cv[i, j] = new ControlPoint(p, wi * w);
                }
            }
            double q = Math.PI / 2;
            double[] knotsU = { 0, 0, 0, q, q, 2 * q, 2 * q, 3 * q, 3 * q, 4 * q, 4 * q, 4 * q };
            return new NurbsSurface(2, profileDegree, knotsU, profileKnots, cv);
        }

        public static NurbsSurface Cylinder(Plane plane, double radius, double h0, double h1) =>
            Revolve(plane, new[] { (radius, h0, 1.0), (radius, h1, 1.0) }, 1, new[] { h0, h0, h1, h1 });

        /// <summary>Apex at the plane origin, base circle at <paramref name="height"/>.</summary>
        public static NurbsSurface Cone(Plane plane, double radius, double height) =>
            Revolve(plane, new[] { (0.0, 0.0, 1.0), (radius, height, 1.0) }, 1, new[] { 0, 0, 1.0, 1.0 });

        public static NurbsSurface Sphere(Point3d center, double radius)
        {
            double w = Math.Sqrt(0.5);
            var profile = new[] { (0.0, -radius, 1.0), (radius, -radius, w), (radius, 0.0, 1.0), (radius, radius, w), (0.0, radius, 1.0) };
            double q = Math.PI / 2;
            return Revolve(new Plane(center, Vector3d.XAxis, Vector3d.YAxis), profile, 2, new[] { 0, 0, 0, q, q, 2 * q, 2 * q, 2 * q });
        }
    }

    /// <summary>Planar profiles swept straight along a path; a closed solid once capped.</summary>
    public class Extrusion : Surface
    {
        private Point3d pathStart, pathEnd;
        private Vector3d up = Vector3d.ZAxis;
        private readonly List<Curve> profiles = new List<Curve>();   // world space, outer first
        private bool capped;

        public Extrusion() { }

        /// <summary>Extrudes a closed planar curve by <paramref name="height"/> along its plane normal.</summary>
        public static Extrusion Create(Curve planarCurve, double height, bool cap)
        {
            if (planarCurve == null || height == 0 || !planarCurve.TryGetPlane(out Plane plane, 1e-6)) return null;
            var e = new Extrusion { pathStart = plane.Origin, pathEnd = plane.Origin + plane.ZAxis * height, up = plane.YAxis, capped = cap && planarCurve.IsClosed };
            e.profiles.Add(planarCurve.DuplicateCurve());
            return e;
        }

        private Vector3d Path => pathEnd - pathStart;

        private Plane ProfilePlane()
        {
            Vector3d z = Path;
            z.Unitize();
            Vector3d y = up - z * (up * z);
            if (!y.Unitize()) y = Vector3d.Perpendicular(z);
            return new Plane(pathStart, Vector3d.CrossProduct(y, z), y);
        }

        public bool SetPathAndUp(Point3d a, Point3d b, Vector3d up)
        {
            if (a.DistanceTo(b) <= 0) return false;
            pathStart = a;
            pathEnd = b;
            this.up = up;
            return true;
        }

        /// <summary>Sets the outer profile, given in the profile plane's own X/Y coordinates.</summary>
        public bool SetOuterProfile(Curve outerProfile, bool cap)
        {
            if (outerProfile == null || Path.IsZero) return false;
            Curve world = outerProfile.DuplicateCurve();
            world.Transform(Geometry.Transform.PlaneToPlane(Plane.WorldXY, ProfilePlane()));
            profiles.Clear();
            profiles.Add(world);
            capped = cap && outerProfile.IsClosed;
            return true;
        }

        public bool AddInnerProfile(Curve innerProfile)
        {
            if (innerProfile == null || profiles.Count == 0 || !innerProfile.IsClosed) return false;
            Curve world = innerProfile.DuplicateCurve();
            world.Transform(Geometry.Transform.PlaneToPlane(Plane.WorldXY, ProfilePlane()));
            profiles.Add(world);
            return true;
        }

        public override bool IsValid => profiles.Count > 0 && !Path.IsZero && profiles[0].IsValid;

        private Surface Side => CreateExtrusion(profiles[0], Path);

        public override Interval Domain(int direction) => profiles.Count == 0 ? new Interval(0, 1) : Side.Domain(direction);
        public override Point3d PointAt(double u, double v) => Side.PointAt(u, v);

        /// <summary>
        /// splitKinkyFaces is ignored in this stub. In RhinoCommon, true splits faces along kinks
        /// into separate faces.
        /// </summary>
        public Brep ToBrep(bool splitKinkyFaces) => IsValid ? Brep.ExtrudeLoops(profiles, Path, capped) : null;

        public override Brep ToBrep() => ToBrep(true);

        public override bool Transform(Transform xform)
        {
            Point3d top = pathStart + up;
            pathStart = xform * pathStart;
            pathEnd = xform * pathEnd;
            up = (xform * top) - pathStart;
            foreach (Curve c in profiles) c.Transform(xform);
            return true;
        }

        public override GeometryBase Duplicate()
        {
            var e = new Extrusion { pathStart = pathStart, pathEnd = pathEnd, up = up, capped = capped };
            e.profiles.AddRange(profiles.Select(c => c.DuplicateCurve()));
            return e;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var box = BoundingBox.Empty;
            foreach (Curve c in profiles)
            {
                BoundingBox b = c.GetBoundingBox(accurate);
                box.Union(b);
                b.Min += Path;
                b.Max += Path;
                box.Union(b);
            }
            return box;
        }
    }
}
