// Stand-in for the Revit API (RevitAPI.dll): a Document read from the stand-in's own plain-text model file (format below).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A model read from a text file, one statement a line, lengths in feet, '#' starts a comment:
    /// <code>
    /// category OST_StructuralFraming "Structural Framing"   -- the name of a category
    /// element OST_StructuralFraming                         -- a new element (analytical: an AnalyticalMember)
    /// line x0 y0 z0 x1 y1 z1                                -- its location line (an AnalyticalMember's curve)
    /// point x y z                                           -- its location point
    /// box x0 y0 z0 x1 y1 z1                                 -- a solid: box between two corners
    /// extrusion x y z x y z x y z ... / dx dy dz            -- a solid: convex polygon swept along a vector
    /// cylinder x y z r / dx dy dz                           -- a solid: circle around a centre swept along its normal
    /// param Name value                                      -- a parameter: quoted = text, else a number (feet)
    /// </code>
    /// </summary>
    public class Document
    {
        internal readonly List<Element> Elements = new();
        internal bool IsOpen = true;
        internal Document(string path) { PathName = path; Title = Path.GetFileName(path); }
        public string Title { get; }
        public string PathName { get; }
        public bool Close(bool saveModified) { IsOpen = false; return true; }

        internal static Document Read(string path)
        {
            var doc = new Document(path);
            var categories = new Dictionary<BuiltInCategory, Category>();
            Element? e = null;
            int lineNo = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                lineNo++;
                string[] t = Regex.Matches(raw.Split('#')[0], "\"[^\"]*\"|\\S+").Cast<Match>().Select(m => m.Value).ToArray();
                if (t.Length == 0) continue;
                try
                {
                    switch (t[0])
                    {
                        case "category":
                            var bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), t[1]);
                            categories[bic] = new Category(bic, Unquote(t[2]));
                            break;
                        case "element":
                        case "analytical":
                            e = t[0] == "element" ? new Element() : new AnalyticalMember();
                            var c = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), t[1]);
                            e.Category = categories.TryGetValue(c, out var cat) ? cat : new Category(c, t[1]);
                            doc.Elements.Add(e);
                            break;
                        case "line":
                            var line = Line.CreateBound(Pt(t, 1), Pt(t, 4));
                            if (e is AnalyticalMember am) am.Curve = line;
                            else e!.Location = new LocationCurve(line);
                            break;
                        case "point": e!.Location = new LocationPoint(Pt(t, 1)); break;
                        case "box":
                            XYZ a = Pt(t, 1), b = Pt(t, 4);
                            var rect = new List<XYZ> { a, new(b.X, a.Y, a.Z), new(b.X, b.Y, a.Z), new(a.X, b.Y, a.Z) };
                            e!.Solids.Add(Solid.ExtrudePolygon(rect, new XYZ(0, 0, b.Z - a.Z)));
                            break;
                        case "extrusion":
                            int slash = Array.IndexOf(t, "/");
                            var profile = Enumerable.Range(0, (slash - 1) / 3).Select(i => Pt(t, 1 + 3 * i)).ToList();
                            e!.Solids.Add(Solid.ExtrudePolygon(profile, Pt(t, slash + 1)));
                            break;
                        case "cylinder":
                            e!.Solids.Add(Solid.ExtrudeCircle(Pt(t, 1), Num(t[4]), Pt(t, 6)));
                            break;
                        case "param":
                            string name = Unquote(t[1]), value = string.Join(" ", t.Skip(2));
                            e!.Parameters.Add(!value.StartsWith("\"") && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)
                                ? new Parameter(name, d) : new Parameter(name, Unquote(value)));
                            break;
                        default: throw new FormatException("unknown statement '" + t[0] + "'");
                    }
                }
                catch (Exception ex) when (ex is not InvalidDataException)
                {
                    throw new InvalidDataException($"{path}({lineNo}): {ex.Message}");
                }
            }
            return doc;
        }

        private static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
        private static double Num(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        private static XYZ Pt(string[] t, int i) => new(Num(t[i]), Num(t[i + 1]), Num(t[i + 2]));
    }
}
