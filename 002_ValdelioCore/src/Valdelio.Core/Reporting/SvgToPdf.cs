/*
 * Converts one or more SVG page strings into the bytes of a multi-page PDF. Convert parses each
 * string with ParseSvgPage, which sends the root's direct children through RenderEl to build PDF
 * content-stream operators and link rectangles in an SvgPage. BuildPdf then numbers every object,
 * writes the catalog, page tree, three font objects, one page/content pair per page, the link
 * annotations and a cross-reference table. SVG y grows downward and PDF y grows upward, so drawn
 * coordinates are flipped against the viewBox height. Text width is estimated from a fixed
 * per-character table, because no font metrics are read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Valdelio.Core.Reporting
{
    /// <summary>
    /// Convierte páginas SVG (mismo estilo que el informe HTML) a un PDF
    /// multipágina mínimo y válido, con las fuentes estándar del lector de PDF.
    /// Soporta lo que usa el informe: texto, líneas, rectángulos, polígonos,
    /// trazados rectos, círculos y enlaces internos entre páginas.
    /// </summary>
    public static class SvgToPdf
    {
        /// <summary>
        /// Used for all number parsing and formatting, so PDF output always uses '.' as the decimal
        /// separator whatever the thread culture is.
        /// </summary>
        private static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Holds one parsed page: its size comes from the viewBox, Content holds the finished
        /// content-stream text, and Links holds the annotations BuildPdf turns into objects.
        /// </summary>
        private sealed class SvgPage
        {
            public double W;
            public double H;
            public string Content = "";
            public List<PageLink> Links = new List<PageLink>();
        }

        /// <summary>
        /// Link rectangle already in PDF coordinates (X1,Y1 lower-left, X2,Y2 upper-right);
        /// TargetPage is 1-based and is clamped in BuildPdf.
        /// </summary>
        private struct PageLink
        {
            public double X1;
            public double Y1;
            public double X2;
            public double Y2;
            public int TargetPage;
        }

        /// <summary>
        /// Consecutive characters drawn with one font resource; Width is in em units and is later
        /// multiplied by the font size.
        /// </summary>
        private sealed class FontRun
        {
            public string Font;
            public double Width;
            public string Text = "";
        }

        /// <summary>
        /// A piece of a text line (the element's own text, a text node or a tspan) with its own
        /// size and baseline shift.
        /// </summary>
        private sealed class TextRun
        {
            public List<FontRun> Runs;
            public double DeltaY;
            public double Size;
        }

        /// <summary>
        /// Always yields a valid PDF; null or empty input becomes a single blank page.
        /// </summary>
        public static byte[] Convert(IReadOnlyList<string> svgPages)
        {
            if (svgPages == null || svgPages.Count == 0) svgPages = new[] { "<svg xmlns='http://www.w3.org/2000/svg'/>" };
            // Pages are parsed in order, so index 0 becomes the first PDF page and page-link
            // targets count from 1.
            return BuildPdf(svgPages.Select(ParseSvgPage).ToList());
        }

        public static byte[] Convert(string svg) => Convert(new[] { svg });

        /// <summary>
        /// XDocument.Parse throws on malformed XML, so a bad page aborts the whole conversion.
        /// </summary>
        private static SvgPage ParseSvgPage(string svg)
        {
            var root = XDocument.Parse(svg).Root;
            // Only the third and fourth viewBox numbers (width, height) are used; min-x and min-y
            // are ignored. A missing root or viewBox falls back to 842×595.
            var viewBox = (root?.Attribute("viewBox")?.Value ?? "0 0 842 595").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            double vbW = Num(viewBox.ElementAtOrDefault(2) ?? "842");
            double vbH = Num(viewBox.ElementAtOrDefault(3) ?? "595");
            var ops = new StringBuilder();
            var page = new SvgPage { W = vbW, H = vbH };
            // Only top-level children are drawn. Element names the switch in RenderEl does not
            // handle, including groups, produce no output.
            foreach (var el in root.Elements()) RenderEl(el, vbW, vbH, ops, page.Links);
            page.Content = ops.ToString();
            return page;
        }

        // --- dibujo ---

        private static void RenderEl(XElement el, double vbW, double vbH, StringBuilder sb, List<PageLink> links)
        {
            // Emits the operators for one element. Fy flips y: with vbH 595, an SVG y of 100
            // becomes PDF y 495.
            double Fy(double y) => vbH - y;

            // Writes a moveto followed by a lineto for each later point, with 'h' to close.
            // Callers check Count ≥ 2 first, because points[0] is read unconditionally.
            void AppendPath(List<(double X, double Y)> points, bool close)
            {
                sb.Append($"{N(points[0].X)} {N(Fy(points[0].Y))} m ");
                for (int i = 1; i < points.Count; i++) sb.Append($"{N(points[i].X)} {N(Fy(points[i].Y))} l ");
                if (close) sb.Append("h ");
            }

            switch (el.Name.LocalName)
            {
                case "rect":
                    var rx = Num(el, "x"); var ry = Num(el, "y"); var rw = Num(el, "width"); var rh = Num(el, "height");
                    var rFill = el.Attribute("fill")?.Value; var rStroke = el.Attribute("stroke")?.Value;
                    double rOpacity = OpacityValue(el);
                    // PDF 're' takes the lower-left corner, so the SVG bottom edge is flipped: y
                    // 10, height 20, vbH 595 gives 595 − 30 = 565. Fill is painted before stroke,
                    // so the outline stays on top.
                    if (HasPaint(rFill)) { SetFill(sb, rFill, rOpacity); sb.Append($"{N(rx)} {N(Fy(ry + rh))} {N(rw)} {N(rh)} re f\n"); }
                    if (HasPaint(rStroke))
                    {
                        SetStroke(sb, rStroke, Num(el, "stroke-width", 1), el.Attribute("stroke-dasharray")?.Value);
                        sb.Append($"{N(rx)} {N(Fy(ry + rh))} {N(rw)} {N(rh)} re S\n");
                        // Resets the dash pattern so a dashed stroke does not carry over to later
                        // elements in the same stream.
                        SetDash(sb, null);
                    }
                    // A rect with a positive integer data-page-link also becomes a clickable area.
                    // A non-numeric value, zero or a negative value adds no link.
                    if (int.TryParse(el.Attribute("data-page-link")?.Value, out int target) && target > 0)
                        links.Add(new PageLink { X1 = rx, Y1 = Fy(ry + rh), X2 = rx + rw, Y2 = Fy(ry), TargetPage = target });
                    break;
                case "line":
                    var lStroke = el.Attribute("stroke")?.Value;
                    if (!HasPaint(lStroke)) break;
                    SetStroke(sb, lStroke, Num(el, "stroke-width", 1), el.Attribute("stroke-dasharray")?.Value);
                    sb.Append($"{N(Num(el, "x1"))} {N(Fy(Num(el, "y1")))} m {N(Num(el, "x2"))} {N(Fy(Num(el, "y2")))} l S\n");
                    SetDash(sb, null);
                    break;
                case "polygon":
                    var pg = PointsList(el.Attribute("points")?.Value); if (pg.Count < 2) break;
                    // Unlike the other shapes, a polygon without a stroke attribute gets a black
                    // outline; only an explicit "none" or empty value suppresses it.
                    var pgFill = el.Attribute("fill")?.Value; var pgStroke = el.Attribute("stroke")?.Value ?? "#000000";
                    if (HasPaint(pgFill)) { SetFill(sb, pgFill, FillOpacity(el)); AppendPath(pg, true); sb.Append("f\n"); }
                    if (!HasPaint(pgStroke)) break;
                    SetStroke(sb, pgStroke, Num(el, "stroke-width", 1), null);
                    // The outline is written out inline rather than through AppendPath, and it is
                    // always closed with 'h'.
                    sb.Append($"{N(pg[0].X)} {N(Fy(pg[0].Y))} m ");
                    for (int i = 1; i < pg.Count; i++) sb.Append($"{N(pg[i].X)} {N(Fy(pg[i].Y))} l ");
                    sb.Append("h S\n");
                    break;
                case "path":
                    // ParsePath only yields straight segments. Closed decides whether the fill and
                    // stroke paths end with 'h'.
                    var (pathPoints, closed) = ParsePath(el.Attribute("d")?.Value);
                    if (pathPoints.Count < 2) break;
                    var pFill = el.Attribute("fill")?.Value; var pStroke = el.Attribute("stroke")?.Value;
                    if (HasPaint(pFill))
                    {
                        SetFill(sb, pFill, FillOpacity(el));
                        AppendPath(pathPoints, closed);
                        sb.Append("f\n");
                    }
                    if (HasPaint(pStroke))
                    {
                        SetStroke(sb, pStroke, Num(el, "stroke-width", 1), null);
                        AppendPath(pathPoints, closed);
                        sb.Append("S\n");
                    }
                    break;
                case "circle":
                    double cx = Num(el, "cx"); double cy = Num(el, "cy"); double cr = Num(el, "r");
                    var cFill = el.Attribute("fill")?.Value; var cStroke = el.Attribute("stroke")?.Value;
                    if (HasPaint(cFill))
                    {
                        SetFill(sb, cFill, FillOpacity(el));
                        // The centre is flipped with Fy, while the radius needs no flipping.
                        AppendCircle(sb, cx, Fy(cy), cr);
                        sb.Append("f\n");
                    }
                    if (HasPaint(cStroke))
                    {
                        SetStroke(sb, cStroke, Num(el, "stroke-width", 1), null);
                        AppendCircle(sb, cx, Fy(cy), cr);
                        sb.Append("S\n");
                    }
                    break;
                case "text":
                    AppendText(el, vbW, vbH, sb);
                    break;
            }
        }

        /// <summary>
        /// Null, empty and "none" all mean the shape part is not painted.
        /// </summary>
        private static bool HasPaint(string p) => !string.IsNullOrEmpty(p) && p != "none";

        /// <summary>
        /// For rectangles, fill-opacity wins over opacity, which wins over the default of 1. Other
        /// shapes read only fill-opacity.
        /// </summary>
        private static double OpacityValue(XElement el) => Num(el, "fill-opacity", Num(el, "opacity", 1));

        private static double FillOpacity(XElement el) => Num(el, "fill-opacity", 1);

        private static bool IsMonospaceText(XElement el)
        {
            string family = el.Attribute("font-family")?.Value ?? "";
            return family == "monospace" || family == "Courier" || family == "Courier New";
        }

        /// <summary>
        /// Draws a single line of text. The text is split into runs, its total width is estimated
        /// for text-anchor, and one BT/ET block is emitted inside q/Q so the colour and text state
        /// do not leak into later elements.
        /// </summary>
        private static void AppendText(XElement el, double vbW, double vbH, StringBuilder sb)
        {
            bool mono = IsMonospaceText(el);
            double size = Num(el, "font-size", 12);
            var line = new List<TextRun>();

            // Without child elements the whole text is one run. Otherwise text nodes keep the
            // parent's size, tspans may change size, monospace and baseline, and other nodes are
            // ignored.
            if (!el.Elements().Any())
                line.Add(new TextRun { Runs = WithFont(el.Value ?? "", mono), DeltaY = 0, Size = size });
            else
            {
                foreach (var node in el.Nodes())
                {
                    if (node is XText textNode) { line.Add(new TextRun { Runs = WithFont(textNode.Value, mono), DeltaY = 0, Size = size }); continue; }
                    if (!(node is XElement ch)) continue;
                    if (ch.Name.LocalName != "tspan") continue;
                    var baseline = ch.Attribute("baseline-shift")?.Value ?? "";
                    // Super and sub shifts are fractions of the parent size: at size 12, super
                    // raises by 4.08 and sub lowers by 1.92.
                    double dy = baseline == "super" ? 0.34 * size : baseline == "sub" ? -0.16 * size : 0;
                    bool chMono = mono || IsMonospaceText(ch);
                    line.Add(new TextRun { Runs = WithFont(ch.Value, chMono), DeltaY = dy, Size = FontSize(ch, size) });
                }
            }

            // Text that produces no runs, such as an empty element, emits nothing, not even the
            // colour operators.
            if (line.Sum(x => x.Runs.Count) == 0) return;
            // Width in user units is each run's em width times its size. For "Ab" at size 10 this
            // is (0.68 + 0.52) × 10 = 12.
            double w = line.Sum(x => x.Runs.Sum(r => r.Width) * x.Size);
            string anchor = el.Attribute("text-anchor")?.Value ?? "";
            // With "middle", the 12-unit example starts at x − 6; with "end" it starts at x − 12;
            // any other value starts at x.
            double off = anchor == "middle" ? -w / 2 : anchor == "end" ? -w : 0;
            var (cr, cg, cb) = CssColor(el.Attribute("fill")?.Value ?? "#000000");

            // Text colour supports the same limited colour forms as shapes. Fill opacity is not
            // applied to text.
            sb.Append($"q BT {N(cr)} {N(cg)} {N(cb)} rg\n");
            var rotation = ParseRotate(el.Attribute("transform")?.Value);
            if (rotation.HasValue)
            {
                // The angle is negated because flipping the y axis reverses the direction of
                // rotation. The text origin becomes the rotation centre, and the x and y
                // attributes are not read on this branch.
                double rad = -rotation.Value.Angle * Math.PI / 180.0;
                double cos = Math.Cos(rad);
                double sin = Math.Sin(rad);
                double ox = rotation.Value.Cx;
                // The anchor offset is applied along the rotated baseline by moving the origin by
                // off × (cos, sin).
                double oy = vbH - rotation.Value.Cy;
                double tx = ox + off * cos;
                double ty = oy + off * sin;
                sb.Append($"{N(cos)} {N(sin)} {N(-sin)} {N(cos)} {N(tx)} {N(ty)} Tm\n");
            }
            else
            {
                // Without rotation, Td moves from the text-space origin to the anchored, flipped
                // start point.
                sb.Append($"{N(Num(el, "x") + off)} {N(vbH - Num(el, "y"))} Td\n");
            }

            double prevDy = 0;
            foreach (var run in line)
            {
                // Ts (text rise) is emitted only when the shift changes, so consecutive runs on
                // the same baseline share one setting.
                if (Math.Abs(run.DeltaY - prevDy) > 1e-6) { sb.Append($"{N(run.DeltaY)} Ts "); prevDy = run.DeltaY; }
                foreach (var part in run.Runs) sb.Append($"/{part.Font} {N(run.Size)} Tf ({Escape(part.Text)}) Tj\n");
            }
            // Resets text rise so a superscript or subscript at the end of the line does not
            // remain in effect.
            if (Math.Abs(prevDy) > 1e-6) sb.Append("0 Ts ");
            sb.Append("ET Q\n");
        }

        /// <summary>
        /// A percentage is relative to the parent size (e.g. 75% of 12 is 9). An unparseable or
        /// missing value keeps the parent size.
        /// </summary>
        private static double FontSize(XElement el, double fallback)
        {
            string attr = el.Attribute("font-size")?.Value;
            if (string.IsNullOrEmpty(attr)) return fallback;
            if (attr.EndsWith("%") && double.TryParse(attr.TrimEnd('%'), NumberStyles.Any, InvariantCulture, out double pct)) return fallback * pct / 100.0;
            if (double.TryParse(attr, NumberStyles.Any, InvariantCulture, out double v)) return v;
            return fallback;
        }

        // Agrupa caracteres consecutivos de la misma fuente; las letras griegas y
        // algunos símbolos matemáticos van con la fuente Symbol.
        private static List<FontRun> WithFont(string s, bool mono)
        {
            // F1, F2 and F3 must match the font resource names that BuildPdf writes into every
            // page's resource dictionary.
            string font = mono ? "F2" : "F1";
            var runs = new List<FontRun>();
            FontRun current = null;

            void Add(string runFont, string text, double width)
            {
                // A new run starts only when the font changes, so mixed text like "aαb" gives
                // three runs, while plain text stays one run.
                if (current == null || current.Font != runFont)
                {
                    current = new FontRun { Font = runFont };
                    runs.Add(current);
                }
                current.Text += text;
                current.Width += width;
            }

            foreach (char c in s)
            {
                char m = GreekFontChar(c);
                // Characters found in GreekFontChar go to the Symbol font (F3) with a fixed width
                // of 0.6, whatever the glyph is.
                if (m != '\0') { Add("F3", m.ToString(), 0.6); continue; }
                foreach (var (text, width) in MathRun(c)) Add(font, text, width);
            }
            return runs;
        }

        /// <summary>
        /// Maps Greek letters and a few math signs to the single-byte codes under which the Symbol
        /// font places them. Any other character returns '\0', which tells WithFont to keep the
        /// text font.
        /// </summary>
        private static char GreekFontChar(char c)
        {
            switch (c)
            {
                case 'α': return 'a'; case 'β': return 'b'; case 'χ': return 'c'; case 'δ': return 'd'; case 'ε': return 'e';
                case 'φ': return 'f'; case 'γ': return 'g'; case 'η': return 'h'; case 'ι': return 'i'; case 'κ': return 'k'; case 'λ': return 'l';
                case 'μ': return 'm'; case 'ν': return 'n';  case 'π': return 'p'; case 'θ': return 'q'; case 'ρ': return 'r';
                case 'σ': return 's'; case 'τ': return 't'; case 'υ': return 'u'; case 'ω': return 'w'; case 'ξ': return 'x';
                case 'ψ': return 'y'; case 'ζ': return 'z';
                case 'Δ': return 'D'; case 'Φ': return 'F'; case 'Σ': return 'S'; case 'Ω': return 'W'; case 'Π': return 'P';
                case 'Θ': return 'Q'; case 'Λ': return 'L'; case 'Γ': return 'G';
                case '≤': return '£'; case '≥': return '³'; case '→': return '®'; case '√': return 'Ö'; case '≈': return '»'; case '∑': return 'å';
                default: return '\0';
            }
        }

        /// <summary>
        /// Turns one character into zero or more text pieces with estimated widths, replacing
        /// characters outside Latin-1 with close equivalents.
        /// </summary>
        private static IEnumerable<(string s, double w)> MathRun(char c)
        {
            switch (c)
            {
                case '²': yield return ("\u00B2", 0.33); break;
                case '³': yield return ("\u00B3", 0.33); break;
                case '¹': yield return ("\u00B9", 0.33); break;
                // Superscripts that Latin-1 lacks are written as a caret followed by the digit, in
                // two pieces.
                case '⁴': yield return ("^", 0.33); yield return ("4", 0.33); break;
                case '⁶': yield return ("^", 0.33); yield return ("6", 0.33); break;
                case '⁹': yield return ("^", 0.33); yield return ("9", 0.33); break;
                case '·':
                case '•':
                    yield return ("\u00B7", 0.28);
                    break;
                case '×': yield return ("x", 0.56); break;
                case '°': yield return ("\u00B0", 0.4); break;
                case '±': yield return ("\u00B1", 0.56); break;
                case '\u0304': break;
                case '✓': yield return ("check", 1.2); break;
                case '⚠': yield return ("warnicon", 0.28); break;
                case '–':
                case '—':
                    yield return ("-", 0.34);
                    break;
                case '…': yield return ("...", 0.9); break;
                default:
                    // ASCII and Latin-1 characters pass through unchanged. Anything else is drawn
                    // as nothing but still takes 0.5 em of width, which keeps the anchor estimate
                    // close.
                    if (c <= '~' || (c >= '\u00A0' && c <= '\u00FF')) yield return (c.ToString(), TextGlyphWidth(c)); else yield return ("", 0.5);
                    break;
            }
        }

        /// <summary>
        /// Rough em widths grouped by character class: narrow punctuation and thin letters, medium
        /// letters, wide m/w, digits, capitals, and 0.52 for everything else.
        /// </summary>
        private static double TextGlyphWidth(char c)
        {
            switch (c)
            {
                case ' ': case '!': case '\'': case '(': case ')': case ',': case '.': case ':': case ';':
                case '[': case ']': case 'i': case 'j': case 'l': case '|': return 0.30;
                case '-': case '/': case '\\': case 'f': case 'r': case 't': return 0.34;
                case 'm': case 'w': case 'M': case 'W': return 0.83;
                case 'I': return 0.28;
                default:
                    if (c >= '0' && c <= '9') return 0.556;
                    if (c >= 'A' && c <= 'Z') return 0.68;
                    return 0.52;
            }
        }

        /// <summary>
        /// Backslashes are escaped first; otherwise the backslashes added before parentheses would
        /// be doubled again.
        /// </summary>
        private static string Escape(string t) => t.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");

        // Color RGB con alpha simulado sobre blanco
        private static void SetFill(StringBuilder sb, string css, double opacity)
        {
            // Transparency is simulated by blending towards white: black at opacity 0.5 becomes
            // 0.5 grey on each channel.
            var (r, g, b) = CssColor(css);
            if (opacity < 1) { r = r * opacity + (1 - opacity); g = g * opacity + (1 - opacity); b = b * opacity + (1 - opacity); }
            sb.Append($"{N(r)} {N(g)} {N(b)} rg\n");
        }

        private static void SetStroke(StringBuilder sb, string css, double w, string dash)
        {
            var (r, g, b) = CssColor(css);
            // The stroke width is written as given, in the same units as the viewBox.
            sb.Append($"{N(r)} {N(g)} {N(b)} RG {N(w)} w ");
            SetDash(sb, dash);
        }

        private static void SetDash(StringBuilder sb, string dash)
        {
            // An empty pattern with '[] 0 d' gives a solid line. Otherwise each dash value is
            // reparsed, and unparseable entries become 0.
            if (string.IsNullOrWhiteSpace(dash)) { sb.Append("[] 0 d\n"); return; }
            var p = dash.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            sb.Append("[" + string.Join(" ", p.Select(n => N(Num(n)))) + "] 0 d\n");
        }

        // Círculo con cuatro curvas Bézier cúbicas
        private static void AppendCircle(StringBuilder sb, double cx, double cy, double r)
        {
            // The usual control-point factor for approximating a quarter circle with one cubic
            // Bézier; the four curves start at the rightmost point and run counter-clockwise.
            double k = 0.5522847498 * r;
            sb.Append($"{N(cx + r)} {N(cy)} m ");
            sb.Append($"{N(cx + r)} {N(cy + k)} {N(cx + k)} {N(cy + r)} {N(cx)} {N(cy + r)} c ");
            sb.Append($"{N(cx - k)} {N(cy + r)} {N(cx - r)} {N(cy + k)} {N(cx - r)} {N(cy)} c ");
            sb.Append($"{N(cx - r)} {N(cy - k)} {N(cx - k)} {N(cy - r)} {N(cx)} {N(cy - r)} c ");
            sb.Append($"{N(cx + k)} {N(cy - r)} {N(cx + r)} {N(cy - k)} {N(cx + r)} {N(cy)} c ");
        }

        // --- documento: catálogo, árbol de páginas, fuentes, páginas, enlaces y xref ---

        private static byte[] BuildPdf(List<SvgPage> pages)
        {
            int n = pages.Count;
            // Fixed numbering: 1 catalog, 2 page tree, 3 to 5 fonts, then page i at 6 + 2i with
            // its content stream at 7 + 2i, then all link annotations. With 2 pages, the pages are
            // 6 and 8, and links start at 10.
            int firstLinkObj = 6 + n * 2;
            var linkIds = new List<int>[n];
            int cur = firstLinkObj;
            for (int i = 0; i < n; i++)
            {
                linkIds[i] = new List<int>();
                foreach (var link in pages[i].Links) linkIds[i].Add(cur++);
            }
            // The highest object number. With 2 pages and 3 links it is 5 + 4 + 3 = 12, so the
            // xref lists 13 entries, including object 0.
            int lastObj = 5 + n * 2 + (cur - firstLinkObj);
            var bytes = new List<byte>();
            var offsets = new List<int>();

            void Emit(string s) => bytes.AddRange(ToLatin1(s));
            // Records the byte offset of each object as it starts. Objects are written in
            // ascending id order, so offsets[k] belongs to object k + 1, which is what the xref
            // loop relies on.
            void BeginObj(int id) { offsets.Add(bytes.Count); Emit($"{id} 0 obj\n"); }
            void EndObj() => Emit("\nendobj\n");
            // Clamps the 1-based target into 1..n, so a target of 5 in a 2-page document points to
            // page 2 (object 8).
            int PageObj(int page) => 6 + (Math.Max(1, Math.Min(n, page)) - 1) * 2;

            Emit("%PDF-1.4\n");
            BeginObj(1);
            Emit("<< /Type /Catalog /Pages 2 0 R >>");
            EndObj();

            string kids = string.Join(" ", Enumerable.Range(0, n).Select(p => $"{6 + p * 2} 0 R"));
            BeginObj(2);
            Emit(string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", kids, n));
            EndObj();
            BeginObj(3);
            Emit("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            EndObj();
            BeginObj(4);
            Emit("<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>");
            EndObj();
            BeginObj(5);
            Emit("<< /Type /Font /Subtype /Type1 /BaseFont /Symbol >>");
            EndObj();

            for (int i = 0; i < n; i++)
            {
                int pageObj = 6 + i * 2;
                int contentObj = pageObj + 1;
                BeginObj(pageObj);
                string annots = linkIds[i].Count > 0 ? " /Annots [" + string.Join(" ", linkIds[i].Select(id => $"{id} 0 R")) + "]" : "";
                Emit("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + N(pages[i].W) + " " + N(pages[i].H) +
                     "] /Resources << /Font << /F1 3 0 R /F2 4 0 R /F3 5 0 R >> >>" + annots + string.Format(" /Contents {0} 0 R >>", contentObj));
                EndObj();

                // The content is encoded before the dictionary is written, because /Length must be
                // the byte count, not the character count.
                byte[] content = ToLatin1(pages[i].Content);
                BeginObj(contentObj);
                Emit(string.Format("<< /Length {0} >>\nstream\n", content.Length));
                bytes.AddRange(content);
                Emit("\nendstream");
                EndObj();
            }

            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < pages[i].Links.Count; j++)
                {
                    var link = pages[i].Links[j];
                    BeginObj(linkIds[i][j]);
                    Emit("<< /Type /Annot /Subtype /Link /Rect [" + N(link.X1) + " " + N(link.Y1) + " " + N(link.X2) + " " + N(link.Y2) +
                         "] /Border [0 0 0]" + string.Format(" /Dest [{0} 0 R /Fit] >>", PageObj(link.TargetPage)));
                    EndObj();
                }
            }

            int xrefOffset = bytes.Count;
            var xref = new StringBuilder();
            // Entry 0 is the standard free-list head, followed by one 20-byte "n" entry per object
            // in id order.
            xref.Append(string.Format("xref\n0 {0}\n0000000000 65535 f \n", lastObj + 1));
            foreach (int offset in offsets) xref.Append(offset.ToString("D10", InvariantCulture) + " 00000 n \n");
            xref.Append(string.Format("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", lastObj + 1, xrefOffset));
            Emit(xref.ToString());
            return bytes.ToArray();
        }

        /// <summary>
        /// Every character becomes one byte, which matches both the byte offsets in the xref and
        /// the single-byte encodings of the fonts.
        /// </summary>
        private static byte[] ToLatin1(string s) => Encoding.GetEncoding("ISO-8859-1").GetBytes(s);

        // --- análisis de atributos ---

        private static List<(double X, double Y)> PointsList(string points)
        {
            var list = new List<(double X, double Y)>();
            if (string.IsNullOrWhiteSpace(points)) return list;
            var p = points.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Reads coordinates in pairs; an odd trailing value is dropped, and an unparseable
            // value becomes 0.
            for (int i = 0; i + 1 < p.Length; i += 2) list.Add((Num(p[i]), Num(p[i + 1])));
            return list;
        }

        // Trazados con comandos absolutos M, L y Z
        private static (List<(double X, double Y)> Points, bool Closed) ParsePath(string d)
        {
            var pts = new List<(double X, double Y)>();
            bool closed = false;
            if (string.IsNullOrWhiteSpace(d)) return (pts, closed);
            // Only uppercase M, L and Z are recognised. "M10,20L30,40Z" gives the points (10,20)
            // and (30,40) and closed = true, and every other token pair is read as a point.
            var tokens = d.Replace("M", " M ").Replace("L", " L ").Replace("Z", " Z ").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            int i = 0;
            while (i < tokens.Length)
            {
                if (tokens[i] == "M" || tokens[i] == "L") i++;
                else if (tokens[i] == "Z") { closed = true; i++; }
                else if (i + 1 < tokens.Length) { pts.Add((Num(tokens[i]), Num(tokens[i + 1]))); i += 2; }
                else i++;
            }
            return (pts, closed);
        }

        // rotate(ángulo, cx, cy)
        private static (double Angle, double Cx, double Cy)? ParseRotate(string transform)
        {
            // Returns null unless there is a "rotate" and three numbers. Only the first
            // parenthesised group is read, so "rotate(-90)" with no centre yields no rotation.
            if (string.IsNullOrWhiteSpace(transform) || !transform.Contains("rotate")) return null;
            int open = transform.IndexOf('(');
            int close = transform.IndexOf(')');
            if (open < 0 || close < 0) return null;
            var p = transform.Substring(open + 1, close - open - 1).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length < 3) return null;
            return (Num(p[0]), Num(p[1]), Num(p[2]));
        }

        private static double Num(XElement el, string name, double fallback = 0)
        {
            // A missing or unparseable attribute returns the fallback. A null value makes TryParse
            // fail instead of throwing.
            if (!double.TryParse(el.Attribute(name)?.Value, NumberStyles.Any, InvariantCulture, out double v)) return fallback;
            return v;
        }

        private static double Num(string s)
        {
            if (!double.TryParse(s, NumberStyles.Any, InvariantCulture, out double v)) return 0;
            return v;
        }

        /// <summary>
        /// Writes at most three decimals and no trailing zeros: 1.23456 becomes "1.235" and 2.0
        /// becomes "2".
        /// </summary>
        private static string N(double v) => v.ToString("0.###", InvariantCulture);

        private static (double r, double g, double b) CssColor(string col)
        {
            // Supports only "white", "black" and six-digit hex; any other value, including
            // three-digit hex and named colours, gives black.
            if (string.IsNullOrEmpty(col)) return (0, 0, 0);
            if (col == "white") return (1, 1, 1);
            if (col == "black") return (0, 0, 0);
            // Each hex pair is scaled to 0..1, so "#ff8000" gives about (1, 0.502, 0).
            if (col.StartsWith("#") && col.Length == 7)
            {
                int r = System.Convert.ToInt32(col.Substring(1, 2), 16);
                int g = System.Convert.ToInt32(col.Substring(3, 2), 16);
                int b = System.Convert.ToInt32(col.Substring(5, 2), 16);
                return (r / 255.0, g / 255.0, b / 255.0);
            }
            return (0, 0, 0);
        }
    }
}
