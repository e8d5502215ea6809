// Stand-in for the Revit API (RevitAPI.dll): the geometry types Valdelio.Revit reads (XYZ, curves, faces, solids, meshes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A point or vector in feet.</summary>
    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public XYZ Add(XYZ o) => new(X + o.X, Y + o.Y, Z + o.Z);
        public XYZ Subtract(XYZ o) => new(X - o.X, Y - o.Y, Z - o.Z);
        public XYZ Multiply(double f) => new(X * f, Y * f, Z * f);
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() { double l = GetLength(); return l == 0 ? this : Multiply(1 / l); }
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public abstract class GeometryObject { }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }
        public virtual bool IsBound => true;
        /// <summary>Point at a raw parameter, or at a 0..1 fraction of the curve when normalized.</summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public abstract IList<XYZ> Tessellate();
    }

    public class Line : Curve
    {
        private readonly XYZ _p0, _p1;
        private Line(XYZ p0, XYZ p1) { _p0 = p0; _p1 = p1; }
        /// <summary>
        /// This stub accepts any two points, unlike Revit, which throws when the endpoints are
        /// closer than the application's short-curve tolerance.
        /// </summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new(endpoint1, endpoint2);
        public override XYZ GetEndPoint(int index) => index == 0 ? _p0 : _p1;
        public override double Length => _p1.Subtract(_p0).GetLength();
        public override XYZ Evaluate(double parameter, bool normalized) =>
            _p0.Add(_p1.Subtract(_p0).Multiply(normalized ? parameter : parameter / Length));
        public override IList<XYZ> Tessellate() => new List<XYZ> { _p0, _p1 };
    }

    /// <summary>Arc of a circle; unbound when it is the whole circle. The parameter is the angle in radians.</summary>
    public class Arc : Curve
    {
        private readonly XYZ _x, _y;
        private readonly double _a0, _a1;
        private readonly bool _bound;
        private Arc(XYZ center, double radius, double a0, double a1, XYZ xAxis, XYZ yAxis, bool bound)
        { Center = center; Radius = radius; _a0 = a0; _a1 = a1; _x = xAxis.Normalize(); _y = yAxis.Normalize(); _bound = bound; }
        /// <summary>
        /// This stub only normalizes the axes and checks nothing else. Revit throws when the axes
        /// are not unit length or not perpendicular, when the radius is not positive, or when the
        /// end angle is not greater than the start angle.
        /// </summary>
        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis) =>
            new(center, radius, startAngle, endAngle, xAxis, yAxis, true);
        internal static Arc Circle(XYZ center, double radius, XYZ xAxis, XYZ yAxis) =>
            new(center, radius, 0, 2 * Math.PI, xAxis, yAxis, false);
        public XYZ Center { get; }
        public double Radius { get; }
        public XYZ Normal => _x.CrossProduct(_y).Normalize();
        public override bool IsBound => _bound;
        public override XYZ GetEndPoint(int index) => Evaluate(index == 0 ? _a0 : _a1, false);
        public override double Length => Radius * (_a1 - _a0);
        public override XYZ Evaluate(double parameter, bool normalized)
        {
            double a = normalized ? _a0 + parameter * (_a1 - _a0) : parameter;
            return Center.Add(_x.Multiply(Radius * Math.Cos(a))).Add(_y.Multiply(Radius * Math.Sin(a)));
        }
        public override IList<XYZ> Tessellate()
        {
            // This stub uses fixed steps of at most 10 degrees, so a full circle gives 36 segments
            // and 37 points, the last equal to the first. Revit spaces its tessellation points by
            // its own internal tolerance instead.
            int n = Math.Max(2, (int)Math.Ceiling((_a1 - _a0) / (Math.PI / 18)));
            return Enumerable.Range(0, n + 1).Select(i => Evaluate((double)i / n, true)).ToList();
        }
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves;
        internal CurveLoop(IEnumerable<Curve> curves) { _curves = curves.ToList(); }
        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshTriangle
    {
        private readonly uint[] _index;
        internal MeshTriangle(uint a, uint b, uint c) { _index = new[] { a, b, c }; }
        public uint get_Index(int idx) => _index[idx];
    }

    public class Mesh : GeometryObject
    {
        private readonly List<MeshTriangle> _triangles = new();
        public IList<XYZ> Vertices { get; } = new List<XYZ>();
        public int NumTriangles => _triangles.Count;
        public MeshTriangle get_Triangle(int idx) => _triangles[idx];
        internal void Add(int a, int b, int c) => _triangles.Add(new MeshTriangle((uint)a, (uint)b, (uint)c));
    }

    public abstract class Face : GeometryObject
    {
        public abstract double Area { get; }
        public abstract Mesh Triangulate();
        public abstract IList<CurveLoop> GetEdgesAsCurveLoops();
        internal const int Segments = 36;  // facets of a full circle in Triangulate

        internal static (XYZ x, XYZ y) Axes(XYZ normal)
        {
            XYZ n = normal.Normalize();
            XYZ x = (Math.Abs(n.Z) < 0.9 ? new XYZ(0, 0, 1) : new XYZ(1, 0, 0)).CrossProduct(n).Normalize();
            return (x, n.CrossProduct(x));
        }
    }

    /// <summary>Flat face bounded by a polygon (corner points) or by a circle.</summary>
    public class PlanarFace : Face
    {
        private readonly List<XYZ>? _corners;
        private readonly double _radius;
        internal PlanarFace(List<XYZ> corners, XYZ normal) { _corners = corners; Origin = corners[0]; FaceNormal = normal.Normalize(); }
        internal PlanarFace(XYZ center, double radius, XYZ normal) { Origin = center; _radius = radius; FaceNormal = normal.Normalize(); }
        public XYZ FaceNormal { get; }
        public XYZ Origin { get; }
        public override double Area => _corners == null ? Math.PI * _radius * _radius : Newell(_corners).GetLength() / 2;

        internal static XYZ Newell(IList<XYZ> p)
        {
            double x = 0, y = 0, z = 0;
            for (int i = 0; i < p.Count; i++)
            {
                XYZ a = p[i], b = p[(i + 1) % p.Count];
                x += (a.Y - b.Y) * (a.Z + b.Z); y += (a.Z - b.Z) * (a.X + b.X); z += (a.X - b.X) * (a.Y + b.Y);
            }
            return new XYZ(x, y, z);
        }

        private IList<XYZ> Outline()
        {
            if (_corners != null) return _corners;
            var (x, y) = Axes(FaceNormal);
            return Arc.Circle(Origin, _radius, x, y).Tessellate().Take(Segments).ToList();
        }

        public override Mesh Triangulate()  // a fan: the stand-in's profiles are convex
        {
            var m = new Mesh();
            foreach (XYZ p in Outline()) m.Vertices.Add(p);
            for (int i = 1; i + 1 < m.Vertices.Count; i++) m.Add(0, i, i + 1);
            return m;
        }

        public override IList<CurveLoop> GetEdgesAsCurveLoops()
        {
            if (_corners == null)
            {
                var (x, y) = Axes(FaceNormal);
                return new List<CurveLoop> { new(new Curve[] { Arc.Circle(Origin, _radius, x, y) }) };
            }
            return new List<CurveLoop> { new(_corners.Select((p, i) => (Curve)Line.CreateBound(p, _corners[(i + 1) % _corners.Count]))) };
        }
    }

    /// <summary>Side of a right circular cylinder: Origin on the axis at the base, Axis up to the top.</summary>
    public class CylindricalFace : Face
    {
        private readonly double _radius, _height;
        internal CylindricalFace(XYZ origin, XYZ axis, double radius, double height)
        { Origin = origin; Axis = axis.Normalize(); _radius = radius; _height = height; }
        public XYZ Origin { get; }
        public XYZ Axis { get; }
        /// <summary>The radius vectors of the cylinder: index 0 and 1 give two perpendicular ones.</summary>
        public XYZ get_Radius(int index) { var (x, y) = Axes(Axis); return (index == 0 ? x : y).Multiply(_radius); }
        public override double Area => 2 * Math.PI * _radius * _height;

        public override Mesh Triangulate()
        {
            var m = new Mesh();
            XYZ x = get_Radius(0), y = get_Radius(1), up = Axis.Multiply(_height);
            for (int i = 0; i < Segments; i++)
            {
                double a = 2 * Math.PI * i / Segments;
                XYZ p = Origin.Add(x.Multiply(Math.Cos(a))).Add(y.Multiply(Math.Sin(a)));
                m.Vertices.Add(p);
                m.Vertices.Add(p.Add(up));
                int j = (i + 1) % Segments;
                m.Add(2 * i, 2 * j, 2 * j + 1);
                m.Add(2 * i, 2 * j + 1, 2 * i + 1);
            }
            return m;
        }

        public override IList<CurveLoop> GetEdgesAsCurveLoops()
        {
            var (x, y) = Axes(Axis);
            return new List<CurveLoop>
            {
                new(new Curve[] { Arc.Circle(Origin, _radius, x, y) }),
                new(new Curve[] { Arc.Circle(Origin.Add(Axis.Multiply(_height)), _radius, x, y) }),
            };
        }
    }

    public class FaceArray : IEnumerable
    {
        private readonly List<Face> _faces;
        internal FaceArray(List<Face> faces) { _faces = faces; }
        public int Size => _faces.Count;
        public IEnumerator GetEnumerator() => _faces.GetEnumerator();
    }

    /// <summary>A closed solid: a polygon or a circle swept straight along a vector.</summary>
    public class Solid : GeometryObject
    {
        private readonly List<Face> _faces;
        private Solid(List<Face> faces, double volume) { _faces = faces; Volume = volume; }
        public FaceArray Faces => new(_faces);
        public double Volume { get; }

        internal static Solid ExtrudePolygon(List<XYZ> profile, XYZ direction)
        {
            XYZ n = PlanarFace.Newell(profile);
            double volume = n.GetLength() / 2 * Math.Abs(n.Normalize().DotProduct(direction));
            XYZ centre = profile.Aggregate(new XYZ(0, 0, 0), (s, p) => s.Add(p)).Multiply(1.0 / profile.Count).Add(direction.Multiply(0.5));
            var faces = new List<Face>();
            void Add(List<XYZ> loop)
            {
                XYZ fn = PlanarFace.Newell(loop);
                XYZ mid = loop.Aggregate(new XYZ(0, 0, 0), (s, p) => s.Add(p)).Multiply(1.0 / loop.Count);
                if (fn.DotProduct(mid.Subtract(centre)) < 0) { loop.Reverse(); fn = fn.Multiply(-1); }
                faces.Add(new PlanarFace(loop, fn));
            }
            Add(new List<XYZ>(profile));
            Add(profile.Select(p => p.Add(direction)).ToList());
            for (int i = 0; i < profile.Count; i++)
            {
                XYZ a = profile[i], b = profile[(i + 1) % profile.Count];
                Add(new List<XYZ> { a, b, b.Add(direction), a.Add(direction) });
            }
            return new Solid(faces, volume);
        }

        internal static Solid ExtrudeCircle(XYZ center, double radius, XYZ direction)
        {
            double h = direction.GetLength();
            XYZ axis = direction.Normalize();
            var faces = new List<Face>
            {
                new CylindricalFace(center, axis, radius, h),
                new PlanarFace(center, radius, axis.Multiply(-1)),
                new PlanarFace(center.Add(direction), radius, axis),
            };
            return new Solid(faces, Math.PI * radius * radius * h);
        }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;
        internal GeometryElement(IEnumerable<GeometryObject> objects) { _objects = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A family's shared geometry placed in the model (the stand-in's model file places none).</summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement _geometry;
        internal GeometryInstance(GeometryElement geometry) { _geometry = geometry; }
        public GeometryElement GetInstanceGeometry() => _geometry;
    }

    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = new(0, 0, 0);
        public XYZ Max { get; set; } = new(0, 0, 0);
    }
}
