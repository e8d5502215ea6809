// Stand-in for Grasshopper's goo (IGH_Goo, GH_Goo<T> and the built-in value and geometry goo) with their casts.
using System;
using System.Drawing;
using System.Globalization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// Models goo wrappers for plain values and Rhino geometry. Each wrapper's CastFrom converts
    /// the value through GH_Convert. Each CastTo first tries the target types it knows and
    /// otherwise falls back to the base case, which succeeds only when the stored value already is
    /// the requested type. Geometric goo adds a ReferenceID and counts as referenced whenever that
    /// ID is not empty.
    /// </summary>
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        bool CastFrom(object source);
        bool CastTo<T>(out T target);
        object ScriptVariable();
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        Guid ReferenceID { get; set; }
        bool IsReferencedGeometry { get; }
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;

        public virtual T Value
        {
            get => m_value;
            set => m_value = value;
        }

        public abstract bool IsValid { get; }
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public abstract override string ToString();

        public virtual bool CastFrom(object source) => false;

        /// <summary>Casts the value to any type it already is.</summary>
        public virtual bool CastTo<Q>(ref Q target)
        {
            if (m_value is Q value)
            {
                target = value;
                return true;
            }
            return false;
        }

        bool IGH_Goo.CastTo<Q>(out Q target)
        {
            target = default;
            return CastTo(ref target);
        }

        public virtual object ScriptVariable() => m_value;
    }

    /// <summary>Carries any object that has no goo of its own.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object value) { m_value = value; }
        public override bool IsValid => m_value != null;
        public override string TypeName => m_value?.GetType().Name ?? "Null";
        public override string TypeDescription => "A wrapped object";
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);
        public override string ToString() => m_value?.ToString() ?? "Null";
        public override bool CastFrom(object source) { m_value = source; return source != null; }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double value) { m_value = value; }
        public override bool IsValid => !double.IsNaN(m_value);
        public override string TypeName => "Number";
        public override string TypeDescription => "A double precision floating point number";
        public override IGH_Goo Duplicate() => new GH_Number(m_value);
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);

        public override bool CastFrom(object source)
        {
            if (GH_Convert.ToDouble(source, out double value, GH_Conversion.Both)) { m_value = value; return true; }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            object result = null;
            if (typeof(Q) == typeof(double)) result = m_value;
            else if (typeof(Q) == typeof(int) && GH_Convert.ToInt32(m_value, out int i, GH_Conversion.Both)) result = i;
            else if (typeof(Q) == typeof(GH_Integer) && GH_Convert.ToInt32(m_value, out int gi, GH_Conversion.Both)) result = new GH_Integer(gi);
            else if (typeof(Q) == typeof(string)) result = ToString();
            else if (typeof(Q) == typeof(GH_String)) result = new GH_String(ToString());
            else if (typeof(Q) == typeof(bool)) result = m_value != 0.0;
            else if (typeof(Q) == typeof(GH_Boolean)) result = new GH_Boolean(m_value != 0.0);
            if (result == null) return base.CastTo(ref target);
            target = (Q)result;
            return true;
        }
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int value) { m_value = value; }
        public override bool IsValid => true;
        public override string TypeName => "Integer";
        public override string TypeDescription => "A 32-bit signed integer";
        public override IGH_Goo Duplicate() => new GH_Integer(m_value);
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);

        public override bool CastFrom(object source)
        {
            if (GH_Convert.ToInt32(source, out int value, GH_Conversion.Both)) { m_value = value; return true; }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            object result = null;
            if (typeof(Q) == typeof(int)) result = m_value;
            else if (typeof(Q) == typeof(double)) result = (double)m_value;
            else if (typeof(Q) == typeof(GH_Number)) result = new GH_Number(m_value);
            else if (typeof(Q) == typeof(string)) result = ToString();
            else if (typeof(Q) == typeof(GH_String)) result = new GH_String(ToString());
            else if (typeof(Q) == typeof(bool)) result = m_value != 0;
            else if (typeof(Q) == typeof(GH_Boolean)) result = new GH_Boolean(m_value != 0);
            if (result == null) return base.CastTo(ref target);
            target = (Q)result;
            return true;
        }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) { m_value = value; }
        public override bool IsValid => true;
        public override string TypeName => "Boolean";
        public override string TypeDescription => "A boolean (true or false) value";
        public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
        public override string ToString() => m_value ? "True" : "False";

        public override bool CastFrom(object source)
        {
            if (GH_Convert.ToBoolean(source, out bool value, GH_Conversion.Both)) { m_value = value; return true; }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            object result = null;
            if (typeof(Q) == typeof(bool)) result = m_value;
            else if (typeof(Q) == typeof(int)) result = m_value ? 1 : 0;
            else if (typeof(Q) == typeof(double)) result = m_value ? 1.0 : 0.0;
            else if (typeof(Q) == typeof(GH_Integer)) result = new GH_Integer(m_value ? 1 : 0);
            else if (typeof(Q) == typeof(GH_Number)) result = new GH_Number(m_value ? 1.0 : 0.0);
            else if (typeof(Q) == typeof(string)) result = ToString();
            else if (typeof(Q) == typeof(GH_String)) result = new GH_String(ToString());
            if (result == null) return base.CastTo(ref target);
            target = (Q)result;
            return true;
        }
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { m_value = string.Empty; }
        public GH_String(string value) { m_value = value; }
        public override bool IsValid => m_value != null;
        public override string TypeName => "Text";
        public override string TypeDescription => "A textual value";
        public override IGH_Goo Duplicate() => new GH_String(m_value);
        public override string ToString() => m_value ?? string.Empty;

        public override bool CastFrom(object source)
        {
            if (GH_Convert.ToString(source, out string value, GH_Conversion.Both)) { m_value = value; return true; }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            object result = null;
            if (typeof(Q) == typeof(string)) result = m_value;
            else if ((typeof(Q) == typeof(double) || typeof(Q) == typeof(GH_Number)) && GH_Convert.ToDouble(m_value, out double d, GH_Conversion.Both))
                result = typeof(Q) == typeof(double) ? (object)d : new GH_Number(d);
            else if ((typeof(Q) == typeof(int) || typeof(Q) == typeof(GH_Integer)) && GH_Convert.ToInt32(m_value, out int i, GH_Conversion.Both))
                result = typeof(Q) == typeof(int) ? (object)i : new GH_Integer(i);
            else if ((typeof(Q) == typeof(bool) || typeof(Q) == typeof(GH_Boolean)) && GH_Convert.ToBoolean(m_value, out bool b, GH_Conversion.Both))
                result = typeof(Q) == typeof(bool) ? (object)b : new GH_Boolean(b);
            if (result == null) return base.CastTo(ref target);
            target = (Q)result;
            return true;
        }
    }

    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour() { }
        public GH_Colour(Color value) { m_value = value; }
        public override bool IsValid => true;
        public override string TypeName => "Colour";
        public override string TypeDescription => "An ARGB colour";
        public override IGH_Goo Duplicate() => new GH_Colour(m_value);
        public override string ToString() => m_value.A + "," + m_value.R + "," + m_value.G + "," + m_value.B;

        public override bool CastFrom(object source)
        {
            if (GH_Convert.ToColor(source, out Color value, GH_Conversion.Both)) { m_value = value; return true; }
            return false;
        }
    }

    /// <summary>Geometry goo: a value with an optional reference to a Rhino document object.</summary>
    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        public Guid ReferenceID { get; set; }
        public bool IsReferencedGeometry => ReferenceID != Guid.Empty;

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(GeometryBase) || typeof(Q) == typeof(object) && !(m_value is GeometryBase))
            {
                var geometry = GH_Convert.ToGeometryBase(m_value);
                if (geometry != null && typeof(Q) == typeof(GeometryBase))
                {
                    target = (Q)(object)geometry;
                    return true;
                }
            }
            return base.CastTo(ref target);
        }
    }

    public class GH_Point : GH_GeometricGoo<Point3d>
    {
        public GH_Point() { m_value = Point3d.Unset; }
        public GH_Point(Point3d value) { m_value = value; }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Point";
        public override string TypeDescription => "A 3D point";
        public override IGH_Goo Duplicate() => new GH_Point(m_value) { ReferenceID = ReferenceID };
        public override string ToString() => "{" + F(m_value.X) + ", " + F(m_value.Y) + ", " + F(m_value.Z) + "}";
        internal static string F(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        public override bool CastFrom(object source)
        {
            var point = Point3d.Unset;
            if (GH_Convert.ToPoint3d(source, ref point, GH_Conversion.Both)) { m_value = point; return true; }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Vector3d)) { target = (Q)(object)new Vector3d(m_value.X, m_value.Y, m_value.Z); return true; }
            if (typeof(Q) == typeof(GH_Vector)) { target = (Q)(object)new GH_Vector(new Vector3d(m_value.X, m_value.Y, m_value.Z)); return true; }
            if (typeof(Q) == typeof(Rhino.Geometry.Point)) { target = (Q)(object)new Rhino.Geometry.Point(m_value); return true; }
            return base.CastTo(ref target);
        }
    }

    public class GH_Vector : GH_GeometricGoo<Vector3d>
    {
        public GH_Vector() { }
        public GH_Vector(Vector3d value) { m_value = value; }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Vector";
        public override string TypeDescription => "A 3D vector";
        public override IGH_Goo Duplicate() => new GH_Vector(m_value);
        public override string ToString() => "{" + GH_Point.F(m_value.X) + ", " + GH_Point.F(m_value.Y) + ", " + GH_Point.F(m_value.Z) + "}";

        public override bool CastFrom(object source)
        {
            var vector = Vector3d.Zero;
            if (GH_Convert.ToVector3d(source, ref vector, GH_Conversion.Both)) { m_value = vector; return true; }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Point3d)) { target = (Q)(object)new Point3d(m_value.X, m_value.Y, m_value.Z); return true; }
            if (typeof(Q) == typeof(GH_Point)) { target = (Q)(object)new GH_Point(new Point3d(m_value.X, m_value.Y, m_value.Z)); return true; }
            return base.CastTo(ref target);
        }
    }

    public class GH_Plane : GH_GeometricGoo<Plane>
    {
        public GH_Plane() { m_value = Plane.WorldXY; }
        public GH_Plane(Plane value) { m_value = value; }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Plane";
        public override string TypeDescription => "A 3D plane";
        public override IGH_Goo Duplicate() => new GH_Plane(m_value);
        public override string ToString() => "O(" + GH_Point.F(m_value.Origin.X) + ", " + GH_Point.F(m_value.Origin.Y) + ", " + GH_Point.F(m_value.Origin.Z) + ")";

        public override bool CastFrom(object source)
        {
            var plane = Plane.Unset;
            if (GH_Convert.ToPlane(source, ref plane, GH_Conversion.Both)) { m_value = plane; return true; }
            return false;
        }
    }

    public class GH_Curve : GH_GeometricGoo<Curve>
    {
        public GH_Curve() { }
        public GH_Curve(Curve value) { m_value = value; }
        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Curve";
        public override string TypeDescription => "A curve";
        public override IGH_Goo Duplicate() => new GH_Curve(m_value) { ReferenceID = ReferenceID };
        public override string ToString() => m_value == null ? "Null Curve" : m_value.GetType().Name;

        public override bool CastFrom(object source)
        {
            Curve curve = null;
            if (GH_Convert.ToCurve(source, ref curve, GH_Conversion.Both) && curve != null) { m_value = curve; return true; }
            return false;
        }
    }

    public class GH_Brep : GH_GeometricGoo<Brep>
    {
        public GH_Brep() { }
        public GH_Brep(Brep value) { m_value = value; }
        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Brep";
        public override string TypeDescription => "A boundary representation";
        public override IGH_Goo Duplicate() => new GH_Brep(m_value) { ReferenceID = ReferenceID };
        public override string ToString() => m_value == null ? "Null Brep" : (m_value.IsSolid ? "Closed Brep" : "Open Brep");

        public override bool CastFrom(object source)
        {
            Brep brep = null;
            if (GH_Convert.ToBrep(source, ref brep, GH_Conversion.Both) && brep != null) { m_value = brep; return true; }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Mesh) || typeof(Q) == typeof(GH_Mesh))
            {
                Mesh mesh = null;
                if (!GH_Convert.ToMesh(m_value, ref mesh, GH_Conversion.Both) || mesh == null) return false;
                target = typeof(Q) == typeof(Mesh) ? (Q)(object)mesh : (Q)(object)new GH_Mesh(mesh);
                return true;
            }
            return base.CastTo(ref target);
        }

        /// <summary>Stores the brep in a chunk as its binary form.</summary>
        public bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            if (m_value == null) return false;
            writer.SetByteArray("ON_Data", BrepCodec.Encode(m_value));
            return true;
        }

        public bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            m_value = BrepCodec.Decode(reader.GetByteArray("ON_Data"));
            return m_value != null;
        }
    }

    public class GH_Surface : GH_GeometricGoo<Brep>
    {
        public GH_Surface() { }
        public GH_Surface(Surface value) { m_value = value?.ToBrep(); }
        public GH_Surface(Brep value) { m_value = value; }
        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Surface";
        public override string TypeDescription => "A surface";
        public override IGH_Goo Duplicate() => new GH_Surface(m_value) { ReferenceID = ReferenceID };
        public override string ToString() => m_value == null ? "Null Surface" : "Surface";

        public override bool CastFrom(object source)
        {
            Brep brep = null;
            if (GH_Convert.ToBrep(source, ref brep, GH_Conversion.Both) && brep != null && brep.Faces.Count == 1) { m_value = brep; return true; }
            return false;
        }
    }

    public class GH_Mesh : GH_GeometricGoo<Mesh>
    {
        public GH_Mesh() { }
        public GH_Mesh(Mesh value) { m_value = value; }
        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Mesh";
        public override string TypeDescription => "A polygon mesh";
        public override IGH_Goo Duplicate() => new GH_Mesh(m_value) { ReferenceID = ReferenceID };
        public override string ToString() => m_value == null ? "Null Mesh" : "Mesh (V:" + m_value.Vertices.Count + " F:" + m_value.Faces.Count + ")";

        public override bool CastFrom(object source)
        {
            Mesh mesh = null;
            if (GH_Convert.ToMesh(source, ref mesh, GH_Conversion.Both) && mesh != null) { m_value = mesh; return true; }
            return false;
        }
    }

    /// <summary>Any other geometry that travels in a Geometry parameter.</summary>
    public class GH_GeometryWrapper : GH_GeometricGoo<GeometryBase>
    {
        public GH_GeometryWrapper() { }
        public GH_GeometryWrapper(GeometryBase value) { m_value = value; }
        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => m_value?.GetType().Name ?? "Geometry";
        public override string TypeDescription => "Geometry";
        public override IGH_Goo Duplicate() => new GH_GeometryWrapper(m_value) { ReferenceID = ReferenceID };
        public override string ToString() => m_value?.GetType().Name ?? "Null Geometry";
        public override bool CastFrom(object source)
        {
            var geometry = GH_Convert.ToGeometryBase(source);
            if (geometry == null) return false;
            m_value = geometry;
            return true;
        }
    }
}
