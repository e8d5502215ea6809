// Stand-in for Grasshopper's GH_Convert: conversions between goo, plain values and Rhino geometry.
using System;
using System.Drawing;
using System.Globalization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Converts between plain values, goo and Rhino geometry. ToGoo wraps a value according to its
    /// runtime type, while each To... method first unwraps goo through ScriptVariable. The To...
    /// methods accept direct matches whatever the flag. Looser matches, such as text to numbers or
    /// colours, numbers to booleans, points to vectors or planes, and meshes to breps and back, are
    /// accepted only when Secondary is set.
    /// </summary>
    [Flags]
    public enum GH_Conversion
    {
        Primary = 1,
        Secondary = 2,
        Both = 3
    }

    public static class GH_Convert
    {
        private static object Unwrap(object data) => data is IGH_Goo goo ? goo.ScriptVariable() : data;

        /// <summary>Wraps a plain value in the goo Grasshopper uses for it.</summary>
        public static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case int i: return new GH_Integer(i);
                case bool b: return new GH_Boolean(b);
                case string s: return new GH_String(s);
                case Color c: return new GH_Colour(c);
                case Point3d p: return new GH_Point(p);
                case Vector3d v: return new GH_Vector(v);
                case Plane pl: return new GH_Plane(pl);
                // Lines and polylines become curve goo and boxes become brep goo in this stub,
                // whereas Grasshopper wraps lines and boxes as GH_Line and GH_Box.
                case Line line: return new GH_Curve(new LineCurve(line));
                case Polyline polyline: return new GH_Curve(new PolylineCurve(polyline));
                case Rhino.Geometry.Point point: return new GH_Point(point.Location);
                case Curve curve: return new GH_Curve(curve);
                case Brep brep: return new GH_Brep(brep);
                case Surface surface: return new GH_Surface(surface);
                case Mesh mesh: return new GH_Mesh(mesh);
                case Box box: return new GH_Brep(box.ToBrep());
                case GeometryBase geometry: return new GH_GeometryWrapper(geometry);
                default: return new GH_ObjectWrapper(data);
            }
        }

        public static GeometryBase ToGeometryBase(object data)
        {
            switch (Unwrap(data))
            {
                case GeometryBase geometry: return geometry;
                case Point3d point: return new Rhino.Geometry.Point(point);
                case Line line: return new LineCurve(line);
                case Polyline polyline: return new PolylineCurve(polyline);
                case Box box: return box.ToBrep();
                default: return null;
            }
        }

        public static bool ToString(object data, out string destination, GH_Conversion conversion)
        {
            destination = null;
            switch (Unwrap(data))
            {
                case null: return false;
                case string s: destination = s; return true;
                case double d: destination = d.ToString(CultureInfo.InvariantCulture); return true;
                case int i: destination = i.ToString(CultureInfo.InvariantCulture); return true;
                case bool b: destination = b ? "True" : "False"; return true;
                default:
                    if ((conversion & GH_Conversion.Secondary) == 0) return false;
                    destination = data.ToString();
                    return destination != null;
            }
        }

        public static bool ToDouble(object data, out double destination, GH_Conversion conversion)
        {
            destination = 0.0;
            switch (Unwrap(data))
            {
                case double d: destination = d; return true;
                case float f: destination = f; return true;
                case int i: destination = i; return true;
                case bool b when (conversion & GH_Conversion.Secondary) != 0: destination = b ? 1.0 : 0.0; return true;
                case string s when (conversion & GH_Conversion.Secondary) != 0:
                    return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out destination);
                default: return false;
            }
        }

        public static bool ToInt32(object data, out int destination, GH_Conversion conversion)
        {
            destination = 0;
            switch (Unwrap(data))
            {
                case int i: destination = i; return true;
                case double d when (conversion & GH_Conversion.Secondary) != 0 && !double.IsNaN(d) && Math.Abs(d) < int.MaxValue:
                    destination = (int)Math.Round(d); return true;
                case bool b when (conversion & GH_Conversion.Secondary) != 0: destination = b ? 1 : 0; return true;
                case string s when (conversion & GH_Conversion.Secondary) != 0:
                    if (int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out destination)) return true;
                    if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) && Math.Abs(parsed) < int.MaxValue)
                    {
                        destination = (int)Math.Round(parsed);
                        return true;
                    }
                    return false;
                default: return false;
            }
        }

        public static bool ToBoolean(object data, out bool destination, GH_Conversion conversion)
        {
            destination = false;
            switch (Unwrap(data))
            {
                case bool b: destination = b; return true;
                case int i when (conversion & GH_Conversion.Secondary) != 0: destination = i != 0; return true;
                case double d when (conversion & GH_Conversion.Secondary) != 0: destination = d != 0.0; return true;
                case string s when (conversion & GH_Conversion.Secondary) != 0:
                    switch (s.Trim().ToLowerInvariant())
                    {
                        case "true": case "yes": case "1": destination = true; return true;
                        case "false": case "no": case "0": destination = false; return true;
                        default: return false;
                    }
                default: return false;
            }
        }

        public static bool ToColor(object data, out Color destination, GH_Conversion conversion)
        {
            destination = Color.Empty;
            switch (Unwrap(data))
            {
                case Color c: destination = c; return true;
                case string s when (conversion & GH_Conversion.Secondary) != 0:
                    var parts = s.Split(',');
                    if (parts.Length == 3 || parts.Length == 4)
                    {
                        var values = new int[parts.Length];
                        for (int i = 0; i < parts.Length; i++)
                            if (!int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out values[i]) || values[i] < 0 || values[i] > 255)
                                return false;
                        destination = values.Length == 3 ? Color.FromArgb(values[0], values[1], values[2]) : Color.FromArgb(values[0], values[1], values[2], values[3]);
                        return true;
                    }
                    var named = Color.FromName(s.Trim());
                    if (!named.IsKnownColor) return false;
                    destination = named;
                    return true;
                default: return false;
            }
        }

        public static bool ToPoint3d(object data, ref Point3d destination, GH_Conversion conversion)
        {
            switch (Unwrap(data))
            {
                case Point3d p: destination = p; return true;
                case Rhino.Geometry.Point point: destination = point.Location; return true;
                case Vector3d v when (conversion & GH_Conversion.Secondary) != 0: destination = new Point3d(v.X, v.Y, v.Z); return true;
                case Plane plane when (conversion & GH_Conversion.Secondary) != 0: destination = plane.Origin; return true;
                default: return false;
            }
        }

        public static bool ToVector3d(object data, ref Vector3d destination, GH_Conversion conversion)
        {
            switch (Unwrap(data))
            {
                case Vector3d v: destination = v; return true;
                case Point3d p when (conversion & GH_Conversion.Secondary) != 0: destination = new Vector3d(p.X, p.Y, p.Z); return true;
                default: return false;
            }
        }

        public static bool ToPlane(object data, ref Plane destination, GH_Conversion conversion)
        {
            switch (Unwrap(data))
            {
                case Plane plane: destination = plane; return true;
                case Point3d p when (conversion & GH_Conversion.Secondary) != 0:
                    destination = new Plane(p, Vector3d.ZAxis);
                    return true;
                default: return false;
            }
        }

        public static bool ToCurve(object data, ref Curve destination, GH_Conversion conversion)
        {
            switch (Unwrap(data))
            {
                case Curve curve: destination = curve; return true;
                case Line line: destination = new LineCurve(line); return true;
                case Polyline polyline: destination = new PolylineCurve(polyline); return true;
                case Circle circle: destination = circle.ToNurbsCurve(); return true;
                default: return false;
            }
        }

        public static bool ToBrep(object data, ref Brep destination, GH_Conversion conversion)
        {
            switch (Unwrap(data))
            {
                case Brep brep: destination = brep; return true;
                case Extrusion extrusion: destination = extrusion.ToBrep(true); return destination != null;
                case Surface surface: destination = surface.ToBrep(); return destination != null;
                case Box box: destination = box.ToBrep(); return destination != null;
                case Mesh mesh when (conversion & GH_Conversion.Secondary) != 0:
                    destination = Brep.CreateFromMesh(mesh, true);
                    return destination != null;
                default: return false;
            }
        }

        public static bool ToMesh(object data, ref Mesh destination, GH_Conversion conversion)
        {
            switch (Unwrap(data))
            {
                case Mesh mesh: destination = mesh; return true;
                case Brep brep when (conversion & GH_Conversion.Secondary) != 0:
                    var pieces = Mesh.CreateFromBrep(brep, MeshingParameters.Default);
                    if (pieces == null || pieces.Length == 0) return false;
                    var joined = new Mesh();
                    foreach (var piece in pieces) joined.Append(piece);
                    destination = joined;
                    return true;
                default: return false;
            }
        }
    }
}
