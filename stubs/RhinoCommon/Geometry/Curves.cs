// Stand-in for RhinoCommon: geometry base classes and curves (line, polyline, arc, polycurve, NURBS) computed for real.
using Rhino.Collections;
using Rhino.Runtime;

namespace Rhino.Geometry
{
    public abstract class GeometryBase : CommonObject
    {
        public abstract bool Transform(Transform xform);
        public abstract GeometryBase Duplicate();
        public abstract BoundingBox GetBoundingBox(bool accurate);

        public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));
        public bool Translate(double x, double y, double z) => Translate(new Vector3d(x, y, z));
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
        public override bool IsValid => Location.IsValid;
        public override bool Transform(Transform xform) { Location = xform * Location; return true; }
        public override GeometryBase Duplicate() => new Point(Location);
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
    }

    public sealed class PointCloudItem
    {
        internal PointCloudItem(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
    }

    public class PointCloud : GeometryBase, IEnumerable<PointCloudItem>
    {
        private readonly List<PointCloudItem> items;

        public PointCloud(IEnumerable<Point3d> points) { items = points.Select(p => new PointCloudItem(p)).ToList(); }

        public int Count => items.Count;
        public override bool Transform(Transform xform) { foreach (var i in items) i.Location = xform * i.Location; return true; }
        public override GeometryBase Duplicate() => new PointCloud(items.Select(i => i.Location));
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(items.Select(i => i.Location));
        public IEnumerator<PointCloudItem> GetEnumerator() => items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location) { Text = text; Point = location; }
        public string Text { get; set; }
        public Point3d Point { get; set; }
        public override bool Transform(Transform xform) { Point = xform * Point; return true; }
        public override GeometryBase Duplicate() => new TextDot(Text, Point);
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);
    }

    public class TextEntity : GeometryBase
    {
        public string PlainText { get; set; }
        public Plane Plane { get; set; }
        public double TextHeight { get; set; }

        /// <summary>
        /// Only the style's text height is used (1.0 when the style is null), and wrapped and
        /// rectWidth are ignored in this stub. RhinoCommon's TextEntity.Create uses both to wrap
        /// the text to the rectangle width.
        /// </summary>
        public static TextEntity Create(string text, Plane plane, DocObjects.DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians)
        {
            if (text == null || !plane.IsValid) return null;
            if (rotationRadians != 0) plane.Rotate(rotationRadians, plane.ZAxis, plane.Origin);
            return new TextEntity { PlainText = text, Plane = plane, TextHeight = style?.TextHeight ?? 1.0 };
        }

        public override bool Transform(Transform xform) { Plane p = Plane; p.Transform(xform); Plane = p; return true; }
        public override GeometryBase Duplicate() => new TextEntity { PlainText = PlainText, Plane = Plane, TextHeight = TextHeight };

        /// <summary>
        /// The box is estimated as one line of text 0.6 × TextHeight wide per character. For
        /// example, 10 characters at height 2 give a box 12 wide and 2 high on the plane.
        /// RhinoCommon measures the actual font glyphs and line breaks instead.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            double w = TextHeight * 0.6 * (PlainText?.Length ?? 0);
            return new BoundingBox(new[] { Plane.Origin, Plane.PointAt(w, TextHeight) });
        }
    }

    public class Polyline : Point3dList
    {
        public Polyline() { }
        public Polyline(int initialCapacity) : base(initialCapacity) { }
        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) <= RhinoMath.ZeroTolerance;
        /// <summary>
        /// This stub checks only the point count. RhinoCommon's Polyline.IsValid also rejects
        /// invalid points and zero-length segments.
        /// </summary>
        public bool IsValid => Count >= 2;
        public int SegmentCount => Math.Max(0, Count - 1);

        public double Length
        {
            get
            {
                double sum = 0;
                for (int i = 1; i < Count; i++) sum += this[i - 1].DistanceTo(this[i]);
                return sum;
            }
        }

        public PolylineCurve ToPolylineCurve() => Count < 2 ? null : new PolylineCurve(this);

        public NurbsCurve ToNurbsCurve() => Count < 2 ? null : NurbsCurve.CreateFromPoints(this);
    }

    /// <summary>A parametric curve. The numeric members work on any curve through PointAt and its span breaks.</summary>
    public abstract class Curve : GeometryBase
    {
        private const int CurvedSamples = 24;

        public abstract Interval Domain { get; }
        public abstract Point3d PointAt(double t);

        /// <summary>Parameters where the curve's pieces meet, including both ends.</summary>
        internal abstract List<double> SpanBreaks();

        /// <summary>True when the curve is straight between two neighbouring span breaks.</summary>
        internal virtual bool IsSpanLinear(double t0, double t1) => false;

        /// <summary>The piece between <paramref name="t0"/> and <paramref name="t1"/> (t0 &lt; t1, both inside the domain).</summary>
        internal abstract Curve SubCurve(double t0, double t1);

        public abstract bool Reverse();

        public Point3d PointAtStart => PointAt(Domain.T0);
        public Point3d PointAtEnd => PointAt(Domain.T1);
        public virtual int SpanCount => SpanBreaks().Count - 1;
        public virtual bool IsClosed => SpanCount > 0 && PointAtStart.DistanceTo(PointAtEnd) <= ClosureTolerance;
        internal double ClosureTolerance => 1e-9 * Math.Max(1.0, GetBoundingBox(false).Diagonal.Length);
        public override bool IsValid => Domain.Length > 0 && PointAtStart.IsValid && GetLength() > 0;

        public Vector3d TangentAtStart => TangentAt(Domain.T0);
        public Vector3d TangentAtEnd => TangentAt(Domain.T1);

        public Curve DuplicateCurve() => (Curve)Duplicate();

        public Vector3d TangentAt(double t)
        {
            Interval d = Domain;
            double h = 1e-6 * Math.Max(d.Length, 1e-12);
            double a = Math.Max(d.Min, t - h), b = Math.Min(d.Max, t + h);
            Vector3d v = PointAt(b) - PointAt(a);
            v.Unitize();
            return v;
        }

        /// <summary>Parameters of a polyline that follows the curve: breaks of straight spans, subdivided curved spans.</summary>
        internal List<double> SampleParameters(int curvedSubdivisions = CurvedSamples)
        {
            List<double> breaks = SpanBreaks();
            var ts = new List<double>();
            for (int i = 0; i + 1 < breaks.Count; i++)
            {
                double a = breaks[i], b = breaks[i + 1];
                int n = IsSpanLinear(a, b) ? 1 : curvedSubdivisions;
                for (int k = 0; k < n; k++) ts.Add(a + (b - a) * k / n);
            }
            ts.Add(breaks[breaks.Count - 1]);
            return ts;
        }

        internal List<Point3d> SamplePoints(int curvedSubdivisions = CurvedSamples) => SampleParameters(curvedSubdivisions).Select(PointAt).ToList();

        /// <summary>
        /// The box only encloses sample points: 16 per curved span, or 64 when accurate. A curved
        /// span can therefore bulge slightly past the box between samples. RhinoCommon's curve
        /// bounding box always contains the whole curve.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(SamplePoints(accurate ? 64 : 16));

        // ---- lengths ----------------------------------------------------------------------------

        private static readonly double[] GaussX = { -0.9602898564975363, -0.7966664774136267, -0.5255324099163290, -0.1834346424956498, 0.1834346424956498, 0.5255324099163290, 0.7966664774136267, 0.9602898564975363 };
        private static readonly double[] GaussW = { 0.1012285362903763, 0.2223810344533745, 0.3137066458778873, 0.3626837833783620, 0.3626837833783620, 0.3137066458778873, 0.2223810344533745, 0.1012285362903763 };

        /// <summary>Arc length between two parameters inside one span.</summary>
        private double SpanLength(double a, double b, bool linear)
        {
            if (linear || b - a <= 0) return PointAt(a).DistanceTo(PointAt(b));
            double sum = 0;
            const int pieces = 8;
            for (int k = 0; k < pieces; k++)
            {
                double p0 = a + (b - a) * k / pieces, p1 = a + (b - a) * (k + 1) / pieces;
                double half = 0.5 * (p1 - p0), mid = 0.5 * (p0 + p1), h = 1e-5 * half;
                for (int g = 0; g < GaussX.Length; g++)
                {
                    double t = mid + half * GaussX[g];
                    double speed = PointAt(Math.Min(p1, t + h)).DistanceTo(PointAt(Math.Max(p0, t - h))) / (Math.Min(p1, t + h) - Math.Max(p0, t - h));
                    sum += GaussW[g] * half * speed;
                }
            }
            return sum;
        }

        private double LengthBetween(double t0, double t1)
        {
            List<double> breaks = SpanBreaks();
            double sum = 0;
            for (int i = 0; i + 1 < breaks.Count; i++)
            {
                double a = Math.Max(breaks[i], t0), b = Math.Min(breaks[i + 1], t1);
                if (b > a) sum += SpanLength(a, b, IsSpanLinear(breaks[i], breaks[i + 1]));
            }
            return sum;
        }

        public double GetLength() => LengthBetween(Domain.T0, Domain.T1);

        /// <summary>The parameter at arc length <paramref name="segmentLength"/> from the start.</summary>
        public bool LengthParameter(double segmentLength, out double t)
        {
            t = Domain.T0;
            if (segmentLength < 0) return false;
            List<double> breaks = SpanBreaks();
            double walked = 0;
            for (int i = 0; i + 1 < breaks.Count; i++)
            {
                double a = breaks[i], b = breaks[i + 1];
                bool linear = IsSpanLinear(a, b);
                double span = SpanLength(a, b, linear);
                if (walked + span < segmentLength && i + 2 < breaks.Count) { walked += span; continue; }
                double want = segmentLength - walked;
                if (want > span + 1e-9 * Math.Max(1, span)) return false;
                double lo = a, hi = b;
                for (int it = 0; it < 60; it++)
                {
                    double mid = 0.5 * (lo + hi);
                    if (SpanLength(a, mid, linear) < want) lo = mid; else hi = mid;
                }
                t = 0.5 * (lo + hi);
                return true;
            }
            return false;
        }

        /// <summary>Parameters dividing the curve into <paramref name="segmentCount"/> pieces of equal length.</summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            if (segmentCount < 1) return null;
            double length = GetLength();
            if (length <= 0) return null;
            var ts = new List<double>();
            for (int i = 0; i <= segmentCount; i++)
            {
                if (i == 0) ts.Add(Domain.T0);
                else if (i == segmentCount) ts.Add(Domain.T1);
                else if (LengthParameter(length * i / segmentCount, out double t)) ts.Add(t);
            }
            if (IsClosed) ts.RemoveAt(ts.Count - 1);
            else if (!includeEnds) { ts.RemoveAt(ts.Count - 1); ts.RemoveAt(0); }
            return ts.ToArray();
        }

        // ---- closest point ----------------------------------------------------------------------

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = Domain.T0;
            List<double> breaks = SpanBreaks();
            double best = double.MaxValue;
            for (int i = 0; i + 1 < breaks.Count; i++)
            {
                double a = breaks[i], b = breaks[i + 1];
                double candidate;
                if (IsSpanLinear(a, b))
                {
                    var line = new Line(PointAt(a), PointAt(b));
                    double s = Math.Max(0, Math.Min(1, line.ClosestParameter(testPoint)));
                    candidate = a + (b - a) * s;
                }
                else
                {
                    const int n = 32;
                    int bestK = 0;
                    double bestD = double.MaxValue;
                    for (int k = 0; k <= n; k++)
                    {
                        double d = PointAt(a + (b - a) * k / n).DistanceToSquared(testPoint);
                        if (d < bestD) { bestD = d; bestK = k; }
                    }
                    double lo = a + (b - a) * Math.Max(0, bestK - 1) / n, hi = a + (b - a) * Math.Min(n, bestK + 1) / n;
                    for (int it = 0; it < 80; it++)
                    {
                        double m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                        if (PointAt(m1).DistanceToSquared(testPoint) <= PointAt(m2).DistanceToSquared(testPoint)) hi = m2; else lo = m1;
                    }
                    candidate = 0.5 * (lo + hi);
                }
                double dist = PointAt(candidate).DistanceToSquared(testPoint);
                if (dist < best) { best = dist; t = candidate; }
            }
            return best < double.MaxValue;
        }

        // ---- shape queries ----------------------------------------------------------------------

        public bool IsLinear() => IsLinear(RhinoMath.ZeroTolerance);

        public bool IsLinear(double tolerance)
        {
            var line = new Line(PointAtStart, PointAtEnd);
            if (line.Length <= tolerance) return false;
            return SamplePoints().All(p => line.DistanceTo(p, true) <= tolerance);
        }

        public virtual bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null;
            List<double> breaks = SpanBreaks();
            for (int i = 0; i + 1 < breaks.Count; i++)
                if (!IsSpanLinear(breaks[i], breaks[i + 1])) return false;
            polyline = new Polyline(breaks.Select(PointAt));
            return true;
        }

        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoMath.ZeroTolerance);

        public bool TryGetPlane(out Plane plane, double tolerance) => Plane.FitToPoints(SamplePoints(), Math.Max(tolerance, 1e-9), out plane);

        public bool TryGetCircle(out Circle circle, double tolerance)
        {
            circle = default;
            if (!IsClosed) return false;
            Interval d = Domain;
            var arc = new Arc(PointAt(d.T0), PointAt(d.ParameterAt(1.0 / 3)), PointAt(d.ParameterAt(2.0 / 3)));
            if (!arc.IsValid) return false;
            var c = new Circle(arc.Plane, arc.Radius);
            foreach (Point3d p in SamplePoints(48))
                if (Math.Abs(p.DistanceTo(c.Center) - c.Radius) > tolerance || Math.Abs(c.Plane.DistanceTo(p)) > tolerance) return false;
            circle = c;
            return true;
        }

        /// <summary>The next parameter after <paramref name="t0"/> and before <paramref name="t1"/> where the tangent turns.</summary>
        public bool GetNextDiscontinuity(Continuity continuityType, double t0, double t1, out double t)
        {
            // The continuityType argument is never read. This stub reports only span breaks where
            // the tangent direction turns by more than about 0.26°, since a dot product of 0.99999
            // is the cut-off. Breaks in curvature alone are never found. RhinoCommon tests the
            // continuity kind that was requested.
            t = RhinoMath.UnsetValue;
            foreach (double b in SpanBreaks())
            {
                if (b <= t0 + 1e-12 || b >= t1 - 1e-12) continue;
                Interval d = Domain;
                double h = 1e-7 * d.Length;
                Vector3d left = PointAt(b) - PointAt(b - h), right = PointAt(b + h) - PointAt(b);
                if (!left.Unitize() || !right.Unitize() || left * right < 0.99999)
                {
                    t = b;
                    return true;
                }
            }
            return false;
        }

        public virtual NurbsCurve ToNurbsCurve()
        {
            if (TryGetPolyline(out Polyline pl)) return NurbsCurve.CreateFromPoints(pl, SpanBreaks());
            return null;
        }

        /// <summary>A polyline approximation whose turning between samples stays under <paramref name="maxAngleRadians"/>.</summary>
        public PolylineCurve ToPolyline(int mainSegmentCount, int subSegmentCount, double maxAngleRadians, double maxChordLengthRatio,
            double maxAspectRatio, double tolerance, double minEdgeLength, double maxEdgeLength, bool keepStartPoint)
        {
            // This stub reads only maxAngleRadians and mainSegmentCount. It divides each curved
            // span evenly and ignores the other arguments, which RhinoCommon honours: tolerance,
            // chord and aspect ratios, edge lengths, subSegmentCount and keepStartPoint. For
            // example, maxAngleRadians = π/8 gives n = ceil((π/2)/(π/8)) = 4, and mainSegmentCount
            // = 10 then raises this to 10 pieces per curved span. Straight spans stay single
            // segments.
            int n = maxAngleRadians > 0 ? Math.Max(2, (int)Math.Ceiling(Math.PI / 2 / maxAngleRadians)) : CurvedSamples;
            List<Point3d> pts = SamplePoints(Math.Max(n, mainSegmentCount));
            return pts.Count < 2 ? null : new PolylineCurve(pts);
        }

        // ---- editing ----------------------------------------------------------------------------

        public Curve Trim(double t0, double t1)
        {
            Interval d = Domain;
            t0 = Math.Max(t0, d.T0);
            t1 = Math.Min(t1, d.T1);
            if (!(t1 - t0 > 1e-12 * Math.Max(1, d.Length))) return null;
            return SubCurve(t0, t1);
        }

        public Curve[] Split(double t) => Split(new[] { t });

        public Curve[] Split(IEnumerable<double> t)
        {
            Interval d = Domain;
            double eps = 1e-12 * Math.Max(1, d.Length);
            var cuts = new List<double> { d.T0 };
            cuts.AddRange((t ?? Enumerable.Empty<double>()).Where(x => x > d.T0 + eps && x < d.T1 - eps).OrderBy(x => x));
            cuts.Add(d.T1);
            if (cuts.Count == 2) return null;
            var pieces = new List<Curve>();
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                Curve piece = Trim(cuts[i], cuts[i + 1]);
                if (piece != null) pieces.Add(piece);
            }
            return pieces.ToArray();
        }

        /// <summary>Straight extensions at the chosen ends; null for closed curves.</summary>
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            // The style argument is never read, so every style gives a straight line piece along
            // the end tangent. RhinoCommon's Arc and Smooth extension styles give curved
            // extensions instead.
            if (IsClosed || length <= 0 || side == CurveEnd.None) return null;
            Point3d start = PointAtStart, end = PointAtEnd;
            Point3d newStart = side == CurveEnd.Start || side == CurveEnd.Both ? start - TangentAtStart * length : start;
            Point3d newEnd = side == CurveEnd.End || side == CurveEnd.Both ? end + TangentAtEnd * length : end;
            return ExtendTo(newStart, newEnd);
        }

        /// <summary>Extends one end by a straight piece that ends at <paramref name="endPoint"/>.</summary>
        public Curve Extend(CurveEnd side, CurveExtensionStyle style, Point3d endPoint)
        {
            // As with the other overload, the extension style is ignored and the added piece is
            // always a straight line to endPoint.
            if (IsClosed || (side != CurveEnd.Start && side != CurveEnd.End)) return null;
            return side == CurveEnd.Start ? ExtendTo(endPoint, PointAtEnd) : ExtendTo(PointAtStart, endPoint);
        }

        internal virtual Curve ExtendTo(Point3d newStart, Point3d newEnd)
        {
            var poly = new PolyCurve();
            if (newStart.DistanceTo(PointAtStart) > 0) poly.Append(new LineCurve(newStart, PointAtStart));
            poly.Append(DuplicateCurve());
            if (newEnd.DistanceTo(PointAtEnd) > 0) poly.Append(new LineCurve(PointAtEnd, newEnd));
            return poly;
        }

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, 2.1 * RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

        /// <summary>Chains curves whose ends meet within <paramref name="joinTolerance"/>; each chain becomes one curve.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            var pool = (inputCurves ?? Enumerable.Empty<Curve>()).Where(c => c != null).Select(c => c.DuplicateCurve()).ToList();
            var result = new List<Curve>();
            double tol = Math.Max(joinTolerance, RhinoMath.ZeroTolerance);
            while (pool.Count > 0)
            {
                var chain = new List<Curve> { pool[0] };
                pool.RemoveAt(0);
                bool grew = true;
                while (grew && !(chain.Count > 1 && chain[0].PointAtStart.DistanceTo(chain[chain.Count - 1].PointAtEnd) <= tol))
                {
                    grew = false;
                    for (int i = 0; i < pool.Count; i++)
                    {
                        Curve c = pool[i];
                        Point3d head = chain[0].PointAtStart, tail = chain[chain.Count - 1].PointAtEnd;
                        if (tail.DistanceTo(c.PointAtStart) <= tol) chain.Add(c);
                        else if (tail.DistanceTo(c.PointAtEnd) <= tol) { c.Reverse(); chain.Add(c); }
                        else if (head.DistanceTo(c.PointAtEnd) <= tol) chain.Insert(0, c);
                        else if (head.DistanceTo(c.PointAtStart) <= tol) { c.Reverse(); chain.Insert(0, c); }
                        else continue;
                        pool.RemoveAt(i);
                        grew = true;
                        break;
                    }
                }
                if (chain.Count == 1) { result.Add(chain[0]); continue; }
                var poly = new PolyCurve();
                foreach (Curve c in chain) poly.AppendJoined(c);
                result.Add(poly);
            }
            return result.ToArray();
        }
    }

    public class LineCurve : Curve
    {
        private Line line;
        private Interval domain;

        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }

        public LineCurve(Line line)
        {
            this.line = line;
            domain = new Interval(0, line.Length);
        }

        private LineCurve(Line line, Interval domain) { this.line = line; this.domain = domain; }

        public Line Line { get => line; set => line = value; }
        public override Interval Domain => domain.Length > 0 ? domain : new Interval(0, 1);
        public override bool IsClosed => false;

        public override Point3d PointAt(double t) => line.PointAt(Domain.NormalizedParameterAt(t));
        internal override List<double> SpanBreaks() => new List<double> { Domain.T0, Domain.T1 };
        internal override bool IsSpanLinear(double t0, double t1) => true;
        internal override Curve SubCurve(double t0, double t1) => new LineCurve(new Line(PointAt(t0), PointAt(t1)), new Interval(t0, t1));
        public override bool Reverse() { line = new Line(line.To, line.From); return true; }
        public override bool Transform(Transform xform) { line = new Line(xform * line.From, xform * line.To); return true; }
        public override GeometryBase Duplicate() => new LineCurve(line, domain);
        public override BoundingBox GetBoundingBox(bool accurate) => line.BoundingBox;
        internal override Curve ExtendTo(Point3d newStart, Point3d newEnd) => new LineCurve(newStart, newEnd);
    }

    public class PolylineCurve : Curve
    {
        private readonly List<Point3d> points;

        public PolylineCurve(IEnumerable<Point3d> points) { this.points = new List<Point3d>(points ?? Enumerable.Empty<Point3d>()); }

        public int PointCount => points.Count;
        public Point3d Point(int index) => points[index];
        public void SetPoint(int index, Point3d point) => points[index] = point;
        public override Interval Domain => new Interval(0, Math.Max(1, points.Count - 1));
        public override bool IsValid => points.Count >= 2 && GetLength() > 0;

        public override Point3d PointAt(double t)
        {
            if (points.Count == 0) return Point3d.Unset;
            if (points.Count == 1) return points[0];
            int i = (int)Math.Floor(Math.Max(0, Math.Min(points.Count - 2, t)));
            double s = t - i;
            return points[i] + (points[i + 1] - points[i]) * s;
        }

        internal override List<double> SpanBreaks() => Enumerable.Range(0, Math.Max(2, points.Count)).Select(i => (double)i).ToList();
        internal override bool IsSpanLinear(double t0, double t1) => true;

        internal override Curve SubCurve(double t0, double t1)
        {
            var pts = new List<Point3d> { PointAt(t0) };
            for (int i = (int)Math.Floor(t0) + 1; i < t1; i++) pts.Add(points[i]);
            pts.Add(PointAt(t1));
            return new PolylineCurve(pts);
        }

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = new Polyline(points);
            return points.Count >= 2;
        }

        public override bool Reverse() { points.Reverse(); return true; }
        public override bool Transform(Transform xform) { for (int i = 0; i < points.Count; i++) points[i] = xform * points[i]; return true; }
        public override GeometryBase Duplicate() => new PolylineCurve(points);
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(points);

        internal override Curve ExtendTo(Point3d newStart, Point3d newEnd)
        {
            var pts = new List<Point3d>(points);
            if (pts.Count < 2) return null;
            pts[0] = newStart;
            pts[pts.Count - 1] = newEnd;
            return new PolylineCurve(pts);
        }
    }

    public class ArcCurve : Curve
    {
        private Arc arc;

        public ArcCurve(Arc arc) { this.arc = arc; }
        public ArcCurve(Circle circle) : this(new Arc(circle, new Interval(0, 2 * Math.PI))) { }

        public Arc Arc => arc;
        public double Radius => arc.Radius;
        public override Interval Domain => arc.AngleDomain;
        public override bool IsClosed => Math.Abs(arc.Angle - 2 * Math.PI) < 1e-12;
        public override bool IsValid => arc.IsValid;

        public override Point3d PointAt(double t) => arc.PointAt(t);

        internal override List<double> SpanBreaks()
        {
            int n = Math.Max(1, (int)Math.Ceiling(arc.Angle / (Math.PI / 2) - 1e-9));
            return Enumerable.Range(0, n + 1).Select(k => arc.AngleDomain.ParameterAt((double)k / n)).ToList();
        }

        internal override Curve SubCurve(double t0, double t1) => new ArcCurve(new Arc(new Circle(arc.Plane, arc.Radius), new Interval(t0, t1)));
        public override NurbsCurve ToNurbsCurve() => arc.ToNurbsCurve();

        public override bool Reverse()
        {
            Plane p = arc.Plane;
            var flipped = new Plane(p.Origin, p.XAxis, -p.YAxis);
            arc = new Arc(new Circle(flipped, arc.Radius), new Interval(-arc.AngleDomain.T1, -arc.AngleDomain.T0));
            return true;
        }

        public override bool Transform(Transform xform)
        {
            Plane p = arc.Plane;
            Vector3d x = p.XAxis * arc.Radius;
            x.Transform(xform);
            p.Transform(xform);
            arc = new Arc(new Circle(p, x.Length), arc.AngleDomain);
            return true;
        }

        public override GeometryBase Duplicate() => new ArcCurve(arc);
    }

    public class PolyCurve : Curve
    {
        private readonly List<Curve> segments = new List<Curve>();

        public PolyCurve() { }

        public int SegmentCount => segments.Count;
        public Curve SegmentCurve(int index) => segments[index];

        public override Interval Domain => new Interval(0, Math.Max(1e-300, segments.Sum(s => s.Domain.Length)));

        public bool Append(Curve curve)
        {
            if (curve == null) return false;
            if (curve is PolyCurve pc) { foreach (Curve s in pc.segments) segments.Add(s.DuplicateCurve()); }
            else segments.Add(curve.DuplicateCurve());
            return true;
        }

        public bool Append(Line line) => Append(new LineCurve(line));
        public bool Append(Arc arc) => Append(new ArcCurve(arc));

        /// <summary>Appends and moves the new piece's start onto the current end (joining within tolerance).</summary>
        internal void AppendJoined(Curve curve)
        {
            if (segments.Count > 0 && curve is LineCurve lc)
                curve = new LineCurve(PointAtEnd, lc.Line.To);
            Append(curve);
        }

        private (int Index, double Local) Locate(double t)
        {
            double start = 0;
            for (int i = 0; i < segments.Count; i++)
            {
                double len = segments[i].Domain.Length;
                if (t <= start + len || i == segments.Count - 1)
                    return (i, segments[i].Domain.T0 + Math.Max(0, Math.Min(len, t - start)));
                start += len;
            }
            return (-1, 0);
        }

        private double SegmentStart(int index) => segments.Take(index).Sum(s => s.Domain.Length);

        public override Point3d PointAt(double t)
        {
            var (i, local) = Locate(t);
            return i < 0 ? Point3d.Unset : segments[i].PointAt(local);
        }

        internal override List<double> SpanBreaks()
        {
            var breaks = new List<double>();
            double start = 0;
            foreach (Curve s in segments)
            {
                foreach (double b in s.SpanBreaks())
                {
                    double g = start + b - s.Domain.T0;
                    if (breaks.Count == 0 || g > breaks[breaks.Count - 1]) breaks.Add(g);
                }
                start += s.Domain.Length;
            }
            if (breaks.Count < 2) breaks = new List<double> { 0, 1 };
            return breaks;
        }

        internal override bool IsSpanLinear(double t0, double t1)
        {
            var (i, local) = Locate(0.5 * (t0 + t1));
            if (i < 0) return false;
            double start = SegmentStart(i), s0 = segments[i].Domain.T0;
            return segments[i].IsSpanLinear(s0 + t0 - start, s0 + t1 - start);
        }

        internal override Curve SubCurve(double t0, double t1)
        {
            var result = new PolyCurve();
            double start = 0;
            foreach (Curve s in segments)
            {
                double len = s.Domain.Length;
                double a = Math.Max(t0, start), b = Math.Min(t1, start + len);
                if (b - a > 1e-12 * Math.Max(1, len))
                {
                    Curve piece = a <= start && b >= start + len ? s.DuplicateCurve() : s.SubCurve(s.Domain.T0 + a - start, s.Domain.T0 + b - start);
                    result.Append(piece);
                }
                start += len;
            }
            return result.segments.Count == 1 ? result.segments[0] : result;
        }

        public bool MakeClosed(double tolerance)
        {
            if (segments.Count == 0) return false;
            double gap = PointAtStart.DistanceTo(PointAtEnd);
            if (gap <= RhinoMath.ZeroTolerance) return true;
            if (tolerance > 0 && gap > tolerance) return false;
            Curve last = segments[segments.Count - 1];
            if (last is LineCurve lc) { segments[segments.Count - 1] = new LineCurve(lc.Line.From, PointAtStart); return true; }
            return false;
        }

        public override bool Reverse()
        {
            segments.Reverse();
            foreach (Curve s in segments) s.Reverse();
            return true;
        }

        public override bool Transform(Transform xform) { foreach (Curve s in segments) s.Transform(xform); return true; }

        public override GeometryBase Duplicate()
        {
            var copy = new PolyCurve();
            foreach (Curve s in segments) copy.segments.Add(s.DuplicateCurve());
            return copy;
        }

        public override NurbsCurve ToNurbsCurve()
        {
            // This stub returns null when any segment's NURBS form has degree above 2 and there is
            // more than one segment, because Concatenate cannot raise such degrees. It joins other
            // segments after raising degree-1 parts to degree 2. RhinoCommon converts polycurves
            // whose segments have any degree.
            if (segments.Count == 0) return null;
            var parts = segments.Select(s => s.ToNurbsCurve()).ToList();
            if (parts.Any(p => p == null)) return null;
            return NurbsCurve.Concatenate(parts);
        }
    }

    public sealed class NurbsCurvePointList
    {
        private readonly NurbsCurve owner;

        internal NurbsCurvePointList(NurbsCurve owner) { this.owner = owner; }

        public int Count => owner.Cv.Length;

        public ControlPoint this[int index]
        {
            get => owner.Cv[index];
            set => owner.Cv[index] = value;
        }

        public bool SetPoint(int index, Point3d point, double weight)
        {
            owner.Cv[index] = new ControlPoint(point, weight);
            return true;
        }
    }

    /// <summary>A rational B-spline curve with a clamped knot vector, evaluated by de Boor's algorithm.</summary>
    public class NurbsCurve : Curve
    {
        internal int DegreeValue;
        internal double[] Knots;          // full clamped vector: Cv.Length + degree + 1 values
        internal ControlPoint[] Cv;

        internal NurbsCurve(int degree, double[] knots, ControlPoint[] cv)
        {
            DegreeValue = degree;
            Knots = knots;
            Cv = cv;
        }

        public int Degree => DegreeValue;
        public int Order => DegreeValue + 1;
        public NurbsCurvePointList Points => new NurbsCurvePointList(this);
        public override Interval Domain => new Interval(Knots[DegreeValue], Knots[Cv.Length]);
        public override bool IsValid => Cv.Length > DegreeValue && Domain.Length > 0;
        internal bool IsRational => Cv.Any(c => Math.Abs(c.Weight - 1) > 1e-12);

        internal static NurbsCurve CreateFromPoints(IReadOnlyList<Point3d> points, IReadOnlyList<double> parameters = null)
        {
            int n = points.Count;
            var knots = new double[n + 2];
            for (int i = 0; i < n; i++) knots[i + 1] = parameters != null && parameters.Count == n ? parameters[i] : i;
            knots[0] = knots[1];
            knots[n + 1] = knots[n];
            return new NurbsCurve(1, knots, points.Select(p => new ControlPoint(p, 1)).ToArray());
        }

        /// <summary>The exact rational quadratic arc on <paramref name="plane"/> from angle a0 to a1 (at most 90° per span).</summary>
        internal static NurbsCurve CreateFromArc(Plane plane, double radius, double a0, double a1)
        {
            int spans = Math.Max(1, (int)Math.Ceiling(Math.Abs(a1 - a0) / (Math.PI / 2) - 1e-9));
            double delta = (a1 - a0) / spans, w = Math.Cos(delta / 2);
            var cv = new List<ControlPoint>();
            var knots = new List<double> { a0, a0, a0 };
            Point3d At(double a, double r) => plane.PointAt(r * Math.Cos(a), r * Math.Sin(a));
            for (int k = 0; k < spans; k++)
            {
                double s = a0 + k * delta;
                if (k == 0) cv.Add(new ControlPoint(At(s, radius), 1));
                cv.Add(new ControlPoint(At(s + delta / 2, radius / w), w));
                cv.Add(new ControlPoint(At(s + delta, radius), 1));
                knots.Add(s + delta);
                knots.Add(s + delta);
            }
            knots.Add(a1);
            return new NurbsCurve(2, knots.ToArray(), cv.ToArray());
        }

        /// <summary>Joins curves end to end into one NURBS curve (degrees raised to the highest, at most 2).</summary>
        internal static NurbsCurve Concatenate(IReadOnlyList<NurbsCurve> parts)
        {
            int degree = parts.Max(p => p.DegreeValue);
            if (degree > 2) return parts.Count == 1 ? (NurbsCurve)parts[0].Duplicate() : null;
            var raised = parts.Select(p => p.DegreeValue == degree ? p : p.RaiseToQuadratic()).ToList();
            var cv = new List<ControlPoint>(raised[0].Cv);
            var knots = new List<double>(raised[0].Knots.Take(raised[0].Knots.Length - 1));
            for (int i = 1; i < raised.Count; i++)
            {
                NurbsCurve c = raised[i];
                double shift = knots[knots.Count - 1] - c.Knots[0];
                cv.AddRange(c.Cv.Skip(1));
                knots.AddRange(c.Knots.Skip(degree + 1).Select(k => k + shift));
                if (i < raised.Count - 1) knots.RemoveAt(knots.Count - 1);
            }
            if (raised.Count == 1) knots.Add(raised[0].Knots[raised[0].Knots.Length - 1]);
            return new NurbsCurve(degree, knots.ToArray(), cv.ToArray());
        }

        private NurbsCurve RaiseToQuadratic()
        {
            var cv = new List<ControlPoint> { Cv[0] };
            var knots = new List<double> { Knots[1], Knots[1], Knots[1] };
            for (int i = 1; i < Cv.Length; i++)
            {
                cv.Add(new ControlPoint((Cv[i - 1].Location + Cv[i].Location) * 0.5, 1));
                cv.Add(Cv[i]);
                knots.Add(Knots[i + 1]);
                knots.Add(Knots[i + 1]);
            }
            knots.Add(Knots[Cv.Length]);
            return new NurbsCurve(2, knots.ToArray(), cv.ToArray());
        }

        private int FindSpan(double t)
        {
            int n = Cv.Length - 1, p = DegreeValue;
            if (t >= Knots[n + 1]) return n;
            if (t <= Knots[p]) return p;
            int lo = p, hi = n + 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (t < Knots[mid]) hi = mid; else lo = mid;
            }
            return lo;
        }

        public override Point3d PointAt(double t)
        {
            int p = DegreeValue, span = FindSpan(t);
            var x = new double[p + 1]; var y = new double[p + 1]; var z = new double[p + 1]; var w = new double[p + 1];
            for (int j = 0; j <= p; j++)
            {
                ControlPoint c = Cv[span - p + j];
                x[j] = c.Location.X * c.Weight; y[j] = c.Location.Y * c.Weight; z[j] = c.Location.Z * c.Weight; w[j] = c.Weight;
            }
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    int i = span - p + j;
                    double den = Knots[i + p - r + 1] - Knots[i];
                    double a = den == 0 ? 0 : (t - Knots[i]) / den;
                    x[j] = (1 - a) * x[j - 1] + a * x[j];
                    y[j] = (1 - a) * y[j - 1] + a * y[j];
                    z[j] = (1 - a) * z[j - 1] + a * z[j];
                    w[j] = (1 - a) * w[j - 1] + a * w[j];
                }
            return new Point3d(x[p] / w[p], y[p] / w[p], z[p] / w[p]);
        }

        internal override List<double> SpanBreaks()
        {
            var breaks = new List<double>();
            for (int i = DegreeValue; i <= Cv.Length; i++)
                if (breaks.Count == 0 || Knots[i] > breaks[breaks.Count - 1]) breaks.Add(Knots[i]);
            return breaks;
        }

        internal override bool IsSpanLinear(double t0, double t1) => DegreeValue == 1 && !IsRational;

        /// <summary>Boehm knot insertion of <paramref name="u"/> once.</summary>
        private void InsertKnot(double u)
        {
            int p = DegreeValue, k = FindSpan(u);
            var cv = new ControlPoint[Cv.Length + 1];
            for (int i = 0; i <= k - p; i++) cv[i] = Cv[i];
            for (int i = k; i < Cv.Length; i++) cv[i + 1] = Cv[i];
            for (int i = k - p + 1; i <= k; i++)
            {
                double a = (u - Knots[i]) / (Knots[i + p] - Knots[i]);
                ControlPoint c0 = Cv[i - 1], c1 = Cv[i];
                double w = (1 - a) * c0.Weight + a * c1.Weight;
                Point3d h = (c0.Location * c0.Weight * (1 - a) + c1.Location * c1.Weight * a) / w;
                cv[i] = new ControlPoint(h, w);
            }
            var knots = new List<double>(Knots);
            knots.Insert(k + 1, u);
            Cv = cv;
            Knots = knots.ToArray();
        }

        private int Multiplicity(double u) => Knots.Count(k => Math.Abs(k - u) <= 1e-14 * Math.Max(1, Math.Abs(u)));

        internal override Curve SubCurve(double t0, double t1)
        {
            var c = (NurbsCurve)Duplicate();
            foreach (double u in new[] { t0, t1 })
            {
                if (u <= c.Knots[c.DegreeValue] || u >= c.Knots[c.Cv.Length]) continue;
                int m = c.Multiplicity(u);
                for (int i = m; i < c.DegreeValue; i++) c.InsertKnot(u);
            }
            int p = c.DegreeValue;
            int last0 = Array.FindLastIndex(c.Knots, k => Math.Abs(k - t0) <= 1e-14 * Math.Max(1, Math.Abs(t0)));
            int first1 = Array.FindIndex(c.Knots, k => Math.Abs(k - t1) <= 1e-14 * Math.Max(1, Math.Abs(t1)));
            int s = last0 - p, e = first1 - 1;
            if (s < 0 || e >= c.Cv.Length || e <= s) return null;
            var knots = new List<double>();
            for (int i = 0; i <= p; i++) knots.Add(t0);
            knots.AddRange(c.Knots.Where(k => k > t0 && k < t1));
            for (int i = 0; i <= p; i++) knots.Add(t1);
            return new NurbsCurve(p, knots.ToArray(), c.Cv.Skip(s).Take(e - s + 1).ToArray());
        }

        public override NurbsCurve ToNurbsCurve() => (NurbsCurve)Duplicate();

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null;
            if (DegreeValue != 1 || IsRational) return base.TryGetPolyline(out polyline);
            polyline = new Polyline(Cv.Select(c => c.Location));
            return true;
        }

        public override bool Reverse()
        {
            Array.Reverse(Cv);
            double a = Knots[0], b = Knots[Knots.Length - 1];
            Knots = Knots.Reverse().Select(k => a + b - k).ToArray();
            return true;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Cv.Length; i++) Cv[i] = new ControlPoint(xform * Cv[i].Location, Cv[i].Weight);
            return true;
        }

        public override GeometryBase Duplicate() => new NurbsCurve(DegreeValue, (double[])Knots.Clone(), (ControlPoint[])Cv.Clone());
    }
}
