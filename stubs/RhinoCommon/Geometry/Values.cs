// Stand-in for RhinoCommon: the Rhino.Geometry value types (points, vectors, planes, lines, boxes, transforms, enums).
namespace Rhino.Geometry
{
    public enum CurveEnd { None = 0, Start = 1, End = 2, Both = 3 }
    public enum CurveExtensionStyle { Line = 0, Arc = 1, Smooth = 2 }
    public enum Continuity { None = 0, C0_continuous = 1, C1_continuous = 2, C2_continuous = 3, G1_continuous = 4, G2_continuous = 5, C0_locus_continuous = 6, C1_locus_continuous = 7, C2_locus_continuous = 8, G1_locus_continuous = 9, G2_locus_continuous = 10 }
    public enum PipeCapMode { None = 0, Flat = 1, Round = 2 }
    public enum BrepLoopType { Unknown = 0, Outer = 1, Inner = 2, Slit = 3, CurveOnSurface = 4, PointOnSurface = 5 }
    public enum BrepSolidOrientation { None = 0, Outward = 1, Inward = -1, Unknown = 2 }
    public enum PointFaceRelation { Exterior = 0, Interior = 1, Boundary = 2 }

    public struct Point3d : IEquatable<Point3d>
    {
        public double X, Y, Z;

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Point3f p) { X = p.X; Y = p.Y; Z = p.Z; }
        public Point3d(Vector3d v) { X = v.X; Y = v.Y; Z = v.Z; }
        public Point3d(Point3d p) { X = p.X; Y = p.Y; Z = p.Z; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public bool IsValid => Valid(X) && Valid(Y) && Valid(Z);
        internal static bool Valid(double d) => d != RhinoMath.UnsetValue && !double.IsNaN(d) && !double.IsInfinity(d);

        public double DistanceTo(Point3d other) => Math.Sqrt(DistanceToSquared(other));
        public double DistanceToSquared(Point3d other)
        {
            double dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        public void Transform(Transform xform) => this = xform * this;

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator +(Point3d p, Point3d q) => new Point3d(p.X + q.X, p.Y + q.Y, p.Z + q.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d p, Point3d q) => new Vector3d(p.X - q.X, p.Y - q.Y, p.Z - q.Z);
        public static Point3d operator *(Point3d p, double s) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static Point3d operator *(double s, Point3d p) => p * s;
        public static Point3d operator /(Point3d p, double s) => new Point3d(p.X / s, p.Y / s, p.Z / s);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public static implicit operator Point3d(Point3f p) => new Point3d(p);
        public static explicit operator Vector3d(Point3d p) => new Vector3d(p.X, p.Y, p.Z);

        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct Point3f
    {
        public float X, Y, Z;

        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3f operator -(Point3f a, Point3f b) => new Vector3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static explicit operator Point3f(Point3d p) => new Point3f((float)p.X, (float)p.Y, (float)p.Z);
        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct Vector3f
    {
        public float X, Y, Z;

        public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.X, v.Y, v.Z);
    }

    public struct Point2d
    {
        public double X, Y;

        public Point2d(double x, double y) { X = x; Y = y; }

        public static Point2d Origin => new Point2d(0, 0);

        public double DistanceTo(Point2d other) => Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
        public override string ToString() => $"{X},{Y}";
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Point3d p) { X = p.X; Y = p.Y; Z = p.Z; }
        public Vector3d(Vector3d v) { X = v.X; Y = v.Y; Z = v.Z; }

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double SquareLength => X * X + Y * Y + Z * Z;
        public bool IsZero => X == 0 && Y == 0 && Z == 0;
        public bool IsValid => Point3d.Valid(X) && Point3d.Valid(Y) && Point3d.Valid(Z);

        /// <summary>Scales to length 1; false (and unchanged) for a zero or invalid vector.</summary>
        public bool Unitize()
        {
            double length = Length;
            if (!IsValid || length <= 1e-300) return false;
            X /= length; Y /= length; Z /= length;
            return true;
        }

        /// <summary>
        /// In this stub, Reverse negates all three coordinates and returns true even for an unset
        /// or non-finite vector. RhinoCommon returns false in that case and does not negate the
        /// invalid coordinates.
        /// </summary>
        public bool Reverse()
        {
            X = -X; Y = -Y; Z = -Z;
            return true;
        }

        public void Transform(Transform xform)
        {
            double x = xform.M00 * X + xform.M01 * Y + xform.M02 * Z;
            double y = xform.M10 * X + xform.M11 * Y + xform.M12 * Z;
            double z = xform.M20 * X + xform.M21 * Y + xform.M22 * Z;
            X = x; Y = y; Z = z;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => a * s;
        public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.X / s, a.Y / s, a.Z / s);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public bool Equals(Vector3d other) => this == other;
        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => $"{X},{Y},{Z}";

        /// <summary>A unit vector perpendicular to <paramref name="v"/> (X for a Z normal).</summary>
        internal static Vector3d Perpendicular(Vector3d v)
        {
            Vector3d reference = Math.Abs(v.Z) > 0.9 * v.Length ? YAxis : ZAxis;
            Vector3d x = CrossProduct(reference, v);
            x.Unitize();
            return x;
        }
    }

    public struct Interval
    {
        public double T0, T1;

        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => 0.5 * (T0 + T1);
        public double Length => T1 - T0;
        public bool IsValid => Point3d.Valid(T0) && Point3d.Valid(T1);

        public double ParameterAt(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);
        public double NormalizedParameterAt(double parameter) => T1 == T0 ? 0 : (parameter - T0) / (T1 - T0);
        public bool IncludesParameter(double t) => t >= Min && t <= Max;
        public override string ToString() => $"{T0},{T1}";
    }

    public struct Plane
    {
        private Point3d origin;
        private Vector3d xAxis, yAxis, zAxis;

        public Plane(Point3d origin, Vector3d normal)
        {
            this.origin = origin;
            zAxis = normal;
            zAxis.Unitize();
            xAxis = Vector3d.Perpendicular(zAxis);
            yAxis = Vector3d.CrossProduct(zAxis, xAxis);
            yAxis.Unitize();
        }

        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            this.origin = origin;
            xAxis = xDirection;
            xAxis.Unitize();
            yAxis = yDirection - xAxis * (yDirection * xAxis);
            yAxis.Unitize();
            zAxis = Vector3d.CrossProduct(xAxis, yAxis);
            zAxis.Unitize();
        }

        public Plane(Plane other) { this = other; }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane Unset => new Plane { origin = Point3d.Unset, xAxis = Vector3d.Unset, yAxis = Vector3d.Unset, zAxis = Vector3d.Unset };

        public Point3d Origin { get => origin; set => origin = value; }
        public Vector3d XAxis { get => xAxis; set => xAxis = value; }
        public Vector3d YAxis { get => yAxis; set => yAxis = value; }
        public Vector3d ZAxis { get => zAxis; set => zAxis = value; }
        public Vector3d Normal => zAxis;

        public bool IsValid => origin.IsValid && xAxis.IsValid && yAxis.IsValid && zAxis.IsValid
            && Math.Abs(xAxis.Length - 1) < 1e-6 && Math.Abs(yAxis.Length - 1) < 1e-6 && Math.Abs(xAxis * yAxis) < 1e-6;

        public Point3d PointAt(double u, double v) => origin + xAxis * u + yAxis * v;
        public Point3d PointAt(double u, double v, double w) => origin + xAxis * u + yAxis * v + zAxis * w;

        public Point3d ClosestPoint(Point3d p) => p - zAxis * DistanceTo(p);

        public bool ClosestParameter(Point3d p, out double s, out double t)
        {
            Vector3d d = p - origin;
            s = d * xAxis;
            t = d * yAxis;
            return true;
        }

        /// <summary>Signed distance along the normal.</summary>
        public double DistanceTo(Point3d p) => (p - origin) * zAxis;

        public bool Rotate(double angle, Vector3d axis, Point3d centerOfRotation)
        {
            Transform r = Geometry.Transform.Rotation(angle, axis, centerOfRotation);
            return Transform(r);
        }

        public bool Transform(Transform xform)
        {
            Point3d o = xform * origin;
            Vector3d x = xAxis, y = yAxis;
            x.Transform(xform);
            y.Transform(xform);
            this = new Plane(o, x, y);
            return true;
        }

        public bool Flip()
        {
            Vector3d x = xAxis;
            xAxis = yAxis;
            yAxis = x;
            zAxis = -zAxis;
            return true;
        }

        /// <summary>World coordinates to this plane's (u, v, w) coordinates.</summary>
        internal Point3d ToLocal(Point3d p)
        {
            Vector3d d = p - origin;
            return new Point3d(d * xAxis, d * yAxis, d * zAxis);
        }

        /// <summary>Best-fit plane through points; false when they are not within tolerance of one plane.</summary>
        internal static bool FitToPoints(IReadOnlyList<Point3d> points, double tolerance, out Plane plane)
        {
            plane = Unset;
            if (points == null || points.Count < 3) return false;
            var c = new Point3d();
            foreach (Point3d p in points) c += p;
            c /= points.Count;
            // Newell normal over the polygon order, then the cross product of the farthest spread as a fallback.
            Vector3d n = Vector3d.Zero;
            for (int i = 0; i < points.Count; i++)
            {
                Point3d a = points[i], b = points[(i + 1) % points.Count];
                n.X += (a.Y - b.Y) * (a.Z + b.Z);
                n.Y += (a.Z - b.Z) * (a.X + b.X);
                n.Z += (a.X - b.X) * (a.Y + b.Y);
            }
            if (!n.Unitize())
            {
                Point3d far = points.OrderByDescending(p => p.DistanceToSquared(c)).First();
                Vector3d d1 = far - c;
                Vector3d best = Vector3d.Zero;
                foreach (Point3d p in points)
                {
                    Vector3d cross = Vector3d.CrossProduct(d1, p - c);
                    if (cross.Length > best.Length) best = cross;
                }
                n = best;
                if (!n.Unitize()) return false;
            }
            plane = new Plane(c, n);
            foreach (Point3d p in points)
                if (Math.Abs(plane.DistanceTo(p)) > tolerance) return false;
            return true;
        }
    }

    public struct Line
    {
        public Point3d From, To;

        public Line(Point3d from, Point3d to) { From = from; To = to; }

        public double Length => From.DistanceTo(To);
        public Vector3d Direction => To - From;
        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });

        public Point3d PointAt(double t) => From + (To - From) * t;

        public double ClosestParameter(Point3d p)
        {
            Vector3d d = To - From;
            double l2 = d * d;
            return l2 <= 0 ? 0 : ((p - From) * d) / l2;
        }

        public Point3d ClosestPoint(Point3d p, bool limitToFiniteSegment)
        {
            double t = ClosestParameter(p);
            if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
            return PointAt(t);
        }

        public double DistanceTo(Point3d p, bool limitToFiniteSegment) => p.DistanceTo(ClosestPoint(p, limitToFiniteSegment));
    }

    public struct BoundingBox
    {
        private Point3d min, max;

        public BoundingBox(Point3d min, Point3d max) { this.min = min; this.max = max; }

        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (Point3d p in points ?? Enumerable.Empty<Point3d>()) Union(p);
        }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);

        public Point3d Min { get => min; set => min = value; }
        public Point3d Max { get => max; set => max = value; }
        public Point3d Center => (min + max) * 0.5;
        public Vector3d Diagonal => max - min;
        public bool IsValid => min.IsValid && max.IsValid && min.X <= max.X && min.Y <= max.Y && min.Z <= max.Z;

        public void Union(Point3d p)
        {
            if (!p.IsValid) return;
            if (!IsValid) { min = p; max = p; return; }
            min = new Point3d(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
            max = new Point3d(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
        }

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            Union(other.min);
            Union(other.max);
        }

        public static BoundingBox Union(BoundingBox a, BoundingBox b)
        {
            a.Union(b);
            return a;
        }

        public void Inflate(double amount)
        {
            if (!IsValid) return;
            min = new Point3d(min.X - amount, min.Y - amount, min.Z - amount);
            max = new Point3d(max.X + amount, max.Y + amount, max.Z + amount);
        }

        public bool Contains(Point3d p) => IsValid && p.X >= min.X && p.X <= max.X && p.Y >= min.Y && p.Y <= max.Y && p.Z >= min.Z && p.Z <= max.Z;

        internal bool Overlaps(BoundingBox other, double tolerance) =>
            IsValid && other.IsValid
            && min.X <= other.max.X + tolerance && other.min.X <= max.X + tolerance
            && min.Y <= other.max.Y + tolerance && other.min.Y <= max.Y + tolerance
            && min.Z <= other.max.Z + tolerance && other.min.Z <= max.Z + tolerance;

        public Point3d[] GetCorners() => new[]
        {
            new Point3d(min.X, min.Y, min.Z), new Point3d(max.X, min.Y, min.Z), new Point3d(max.X, max.Y, min.Z), new Point3d(min.X, max.Y, min.Z),
            new Point3d(min.X, min.Y, max.Z), new Point3d(max.X, min.Y, max.Z), new Point3d(max.X, max.Y, max.Z), new Point3d(min.X, max.Y, max.Z),
        };
    }

    /// <summary>A 4x4 row-major matrix acting on column points.</summary>
    public struct Transform : IEquatable<Transform>
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;

        public Transform(double diagonal)
        {
            this = default;
            M00 = M11 = M22 = M33 = diagonal;
        }

        public static Transform Identity => new Transform(1.0);

        public static Transform Translation(Vector3d motion)
        {
            Transform t = Identity;
            t.M03 = motion.X; t.M13 = motion.Y; t.M23 = motion.Z;
            return t;
        }

        public static Transform Translation(double dx, double dy, double dz) => Translation(new Vector3d(dx, dy, dz));

        public static Transform Scale(Point3d anchor, double factor) => Scale(new Plane(anchor, Vector3d.XAxis, Vector3d.YAxis), factor, factor, factor);

        public static Transform Scale(Plane plane, double xScale, double yScale, double zScale)
        {
            Transform toLocal = ChangeBasisTo(plane);
            Transform scale = Identity;
            scale.M00 = xScale; scale.M11 = yScale; scale.M22 = zScale;
            return ChangeBasisFrom(plane) * scale * toLocal;
        }

        /// <summary>Rotation by <paramref name="angleRadians"/> about the axis through <paramref name="center"/> (right-hand rule).</summary>
        public static Transform Rotation(double angleRadians, Vector3d axis, Point3d center)
        {
            Vector3d a = axis;
            if (!a.Unitize()) return Identity;
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), t = 1 - c;
            Transform r = Identity;
            r.M00 = t * a.X * a.X + c; r.M01 = t * a.X * a.Y - s * a.Z; r.M02 = t * a.X * a.Z + s * a.Y;
            r.M10 = t * a.X * a.Y + s * a.Z; r.M11 = t * a.Y * a.Y + c; r.M12 = t * a.Y * a.Z - s * a.X;
            r.M20 = t * a.X * a.Z - s * a.Y; r.M21 = t * a.Y * a.Z + s * a.X; r.M22 = t * a.Z * a.Z + c;
            return Translation((Vector3d)center) * r * Translation(-(Vector3d)center);
        }

        /// <summary>Maps <paramref name="plane0"/> onto <paramref name="plane1"/> (origin to origin, axes to axes).</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1) => ChangeBasisFrom(plane1) * ChangeBasisTo(plane0);

        /// <summary>Projects points onto the plane along its normal.</summary>
        public static Transform PlanarProjection(Plane plane)
        {
            Vector3d n = plane.Normal;
            Transform p = Identity;
            p.M00 = 1 - n.X * n.X; p.M01 = -n.X * n.Y; p.M02 = -n.X * n.Z;
            p.M10 = -n.Y * n.X; p.M11 = 1 - n.Y * n.Y; p.M12 = -n.Y * n.Z;
            p.M20 = -n.Z * n.X; p.M21 = -n.Z * n.Y; p.M22 = 1 - n.Z * n.Z;
            double d = (Vector3d)plane.Origin * n;
            p.M03 = d * n.X; p.M13 = d * n.Y; p.M23 = d * n.Z;
            return p;
        }

        /// <summary>World coordinates to the plane's local (u, v, w) coordinates.</summary>
        internal static Transform ChangeBasisTo(Plane plane)
        {
            Vector3d x = plane.XAxis, y = plane.YAxis, z = plane.ZAxis;
            Transform t = Identity;
            t.M00 = x.X; t.M01 = x.Y; t.M02 = x.Z;
            t.M10 = y.X; t.M11 = y.Y; t.M12 = y.Z;
            t.M20 = z.X; t.M21 = z.Y; t.M22 = z.Z;
            return t * Translation(-(Vector3d)plane.Origin);
        }

        /// <summary>The plane's local (u, v, w) coordinates to world coordinates.</summary>
        internal static Transform ChangeBasisFrom(Plane plane)
        {
            Vector3d x = plane.XAxis, y = plane.YAxis, z = plane.ZAxis;
            Transform t = Identity;
            t.M00 = x.X; t.M01 = y.X; t.M02 = z.X; t.M03 = plane.Origin.X;
            t.M10 = x.Y; t.M11 = y.Y; t.M12 = z.Y; t.M13 = plane.Origin.Y;
            t.M20 = x.Z; t.M21 = y.Z; t.M22 = z.Z; t.M23 = plane.Origin.Z;
            return t;
        }

        private double this[int r, int c]
        {
            get => r switch
            {
                0 => c switch { 0 => M00, 1 => M01, 2 => M02, _ => M03 },
                1 => c switch { 0 => M10, 1 => M11, 2 => M12, _ => M13 },
                2 => c switch { 0 => M20, 1 => M21, 2 => M22, _ => M23 },
                _ => c switch { 0 => M30, 1 => M31, 2 => M32, _ => M33 },
            };
            set
            {
                switch (r * 4 + c)
                {
                    case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
                    case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
                    case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
                    case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; default: M33 = value; break;
                }
            }
        }

        public static Transform operator *(Transform a, Transform b)
        {
            Transform r = default;
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
            return r;
        }

        public static Point3d operator *(Transform m, Point3d p)
        {
            double w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
            if (w == 0) w = 1;
            return new Point3d((m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03) / w,
                               (m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13) / w,
                               (m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23) / w);
        }

        public static bool operator ==(Transform a, Transform b)
        {
            for (int i = 0; i < 16; i++)
                if (a[i / 4, i % 4] != b[i / 4, i % 4]) return false;
            return true;
        }

        public static bool operator !=(Transform a, Transform b) => !(a == b);

        /// <summary>True when the matrix flips orientation (negative determinant of the 3x3 part).</summary>
        internal bool IsMirror =>
            M00 * (M11 * M22 - M12 * M21) - M01 * (M10 * M22 - M12 * M20) + M02 * (M10 * M21 - M11 * M20) < 0;

        public bool Equals(Transform other) => this == other;
        public override bool Equals(object obj) => obj is Transform t && this == t;
        public override int GetHashCode() => M00.GetHashCode() ^ M03.GetHashCode() ^ M13.GetHashCode() ^ M23.GetHashCode();
    }

    public struct Ray3d
    {
        public Ray3d(Point3d position, Vector3d direction) { Position = position; Direction = direction; }
        public Point3d Position { get; }
        public Vector3d Direction { get; }
    }

    public struct MeshFace
    {
        public int A, B, C, D;

        public MeshFace(int a, int b, int c) { A = a; B = b; C = c; D = c; }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }

        public bool IsQuad => C != D;
        public bool IsTriangle => C == D;
        public bool IsValid() => A >= 0 && B >= 0 && C >= 0 && D >= 0 && A != B && B != C && A != C && (C == D || (D != A && D != B));
        public MeshFace Flip() => IsQuad ? new MeshFace(A, D, C, B) : new MeshFace(A, C, B);
    }

    public struct ControlPoint
    {
        public ControlPoint(Point3d location, double weight) { Location = location; Weight = weight; }
        public ControlPoint(Point3d location) : this(location, 1.0) { }
        public Point3d Location { get; set; }
        public double Weight { get; set; }
    }

    public struct Circle
    {
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
        public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.ZAxis), radius) { }

        public Plane Plane { get; set; }
        public double Radius { get; set; }
        public Point3d Center => Plane.Origin;
        public bool IsValid => Plane.IsValid && Radius > 0;
        public double Circumference => 2 * Math.PI * Radius;

        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));

        public NurbsCurve ToNurbsCurve() => NurbsCurve.CreateFromArc(Plane, Radius, 0, 2 * Math.PI);
    }

    public struct Arc
    {
        public Arc(Circle circle, Interval angleIntervalRadians)
        {
            Plane = circle.Plane;
            Radius = circle.Radius;
            AngleDomain = angleIntervalRadians;
        }

        /// <summary>The arc from <paramref name="start"/> through <paramref name="interior"/> to <paramref name="end"/>; invalid when they are collinear.</summary>
        public Arc(Point3d start, Point3d interior, Point3d end)
        {
            this = default;
            Vector3d ab = interior - start, ac = end - start;
            Vector3d n = Vector3d.CrossProduct(ab, ac);
            double n2 = n * n;
            if (n2 <= 1e-24 * (ab * ab) * (ac * ac) || n2 == 0) return;
            Vector3d toCenter = (Vector3d.CrossProduct(n, ab) * (ac * ac) + Vector3d.CrossProduct(ac, n) * (ab * ab)) / (2 * n2);
            Point3d center = start + toCenter;
            var plane = new Plane(center, start - center, Vector3d.CrossProduct(n, start - center));
            Plane = plane;
            Radius = toCenter.Length;
            double end2 = AngleOf(plane, end);
            AngleDomain = new Interval(0, end2);
        }

        private static double AngleOf(Plane plane, Point3d p)
        {
            plane.ClosestParameter(p, out double s, out double t);
            double a = Math.Atan2(t, s);
            return a <= 0 ? a + 2 * Math.PI : a;
        }

        public Plane Plane { get; set; }
        public double Radius { get; set; }
        public Interval AngleDomain { get; set; }
        public double Angle => AngleDomain.Length;
        public Point3d Center => Plane.Origin;
        public bool IsValid => Plane.IsValid && Radius > 0 && AngleDomain.Length > 0 && AngleDomain.Length <= 2 * Math.PI + 1e-12;
        public Point3d StartPoint => PointAt(AngleDomain.T0);
        public Point3d EndPoint => PointAt(AngleDomain.T1);
        public Point3d MidPoint => PointAt(AngleDomain.Mid);
        public double Length => Radius * Angle;

        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));

        public NurbsCurve ToNurbsCurve() => NurbsCurve.CreateFromArc(Plane, Radius, AngleDomain.T0, AngleDomain.T1);
    }

    public struct Sphere
    {
        public Sphere(Point3d center, double radius) { Center = center; Radius = radius; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public bool IsValid => Center.IsValid && Radius > 0;

        public Brep ToBrep() => IsValid ? Revolution.Sphere(Center, Radius).ToBrep() : null;
    }

    public struct Cylinder
    {
        public Cylinder(Circle baseCircle, double height)
        {
            BasePlane = baseCircle.Plane;
            Radius = baseCircle.Radius;
            Height1 = 0;
            Height2 = height;
        }

        public Plane BasePlane { get; set; }
        public double Radius { get; set; }
        public double Height1 { get; set; }
        public double Height2 { get; set; }
        public Vector3d Axis => BasePlane.ZAxis;
        public bool IsValid => BasePlane.IsValid && Radius > 0 && Height1 != Height2;

        public Brep ToBrep(bool capBottom, bool capTop)
        {
            if (!IsValid) return null;
            double h0 = Math.Min(Height1, Height2), h1 = Math.Max(Height1, Height2);
            var parts = new List<Brep> { Revolution.Cylinder(BasePlane, Radius, h0, h1).ToBrep() };
            if (capBottom) parts.Add(Brep.PlanarDisc(BasePlane, Radius, h0, true));
            if (capTop) parts.Add(Brep.PlanarDisc(BasePlane, Radius, h1, false));
            return Brep.MergeBreps(parts, 1e-9);
        }
    }

    public struct Cone
    {
        /// <summary>Apex at the plane origin, base circle of <paramref name="radius"/> at <paramref name="height"/> along the normal.</summary>
        public Cone(Plane plane, double height, double radius) { Plane = plane; Height = height; Radius = radius; }

        public Plane Plane { get; set; }
        public double Height { get; set; }
        public double Radius { get; set; }
        public bool IsValid => Plane.IsValid && Height != 0 && Radius > 0;

        public Brep ToBrep(bool capBottom)
        {
            if (!IsValid) return null;
            var parts = new List<Brep> { Revolution.Cone(Plane, Radius, Height).ToBrep() };
            if (capBottom) parts.Add(Brep.PlanarDisc(Plane, Radius, Height, Height < 0));
            return Brep.MergeBreps(parts, 1e-9);
        }
    }

    public struct Box
    {
        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            Plane = basePlane;
            X = xSize;
            Y = ySize;
            Z = zSize;
        }

        public Plane Plane { get; set; }
        public Interval X { get; set; }
        public Interval Y { get; set; }
        public Interval Z { get; set; }
        public bool IsValid => Plane.IsValid && X.Length != 0 && Y.Length != 0 && Z.Length != 0;

        public Point3d[] GetCorners()
        {
            Plane p = Plane;
            return new[]
            {
                p.PointAt(X.Min, Y.Min, Z.Min), p.PointAt(X.Max, Y.Min, Z.Min), p.PointAt(X.Max, Y.Max, Z.Min), p.PointAt(X.Min, Y.Max, Z.Min),
                p.PointAt(X.Min, Y.Min, Z.Max), p.PointAt(X.Max, Y.Min, Z.Max), p.PointAt(X.Max, Y.Max, Z.Max), p.PointAt(X.Min, Y.Max, Z.Max),
            };
        }

        /// <summary>The closed box of six planar faces, normals pointing out.</summary>
        public Brep ToBrep()
        {
            if (!IsValid) return null;
            Point3d[] c = GetCorners();
            int[][] quads = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            var faces = quads.Select(q => Brep.CreateFromCornerPoints(c[q[0]], c[q[1]], c[q[2]], c[q[3]], 0)).ToList();
            return Brep.MergeBreps(faces, 1e-9);
        }
    }

    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, Interval x, Interval y) { Plane = plane; X = x; Y = y; }

        public Plane Plane { get; set; }
        public Interval X { get; set; }
        public Interval Y { get; set; }

        public Point3d Corner(int index) => index switch
        {
            0 => Plane.PointAt(X.T0, Y.T0),
            1 => Plane.PointAt(X.T1, Y.T0),
            2 => Plane.PointAt(X.T1, Y.T1),
            _ => Plane.PointAt(X.T0, Y.T1),
        };

        public Polyline ToPolyline() => new Polyline(new[] { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) });

        public NurbsCurve ToNurbsCurve() => ToPolyline().ToNurbsCurve();
    }
}
