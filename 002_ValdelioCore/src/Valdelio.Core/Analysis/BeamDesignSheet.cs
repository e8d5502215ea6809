/*
 * Builds the beam design report as SVG strings with LINQ to XML. BuildSummaryPages yields one
 * summary page per 24 members, and BuildMemberSvg returns one member's sheet. Each page starts
 * from Page and is framed by Header and Footer. The small Rect, Line and Text helpers append
 * elements straight to that root, with every coordinate written by Attr or P in the invariant
 * culture. Summary rows link to member sheets only through the member-to-page map the caller
 * passes in, so the sheet page numbers must be settled before the summary is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Valdelio.Core.Sections;

namespace Valdelio.Core.Analysis
{
    /// <summary>
    /// SVG pages of the beam design report (A4 landscape, 842 × 595): summary table pages whose rows link to the
    /// member sheets, and one sheet per member with its design forces, EN 1993-1-1 checks, force diagrams and
    /// section drawing. Only the elements <see cref="Reporting.SvgToPdf"/> draws are used.
    /// </summary>
    public static class BeamDesignSheet
    {
        /// <summary>
        /// Page size in SVG user units, equal to the viewBox set in Page. Margin insets the header
        /// text, the table and the footer rule from both sides.
        /// </summary>
        private const double PageWidth = 842, PageHeight = 595, Margin = 30;
        /// <summary>
        /// Both SummaryPageCount and the Skip/Take slice in BuildSummaryPages use this, so the page
        /// count and the rows per page stay in step.
        /// </summary>
        private const int RowsPerPage = 24;
        /// <summary>
        /// TableTop is the text baseline of the table's header row. Each row band is drawn 13 units
        /// above its baseline, so the 9-size text sits inside the 18-unit band.
        /// </summary>
        private const double TableTop = 118, RowHeight = 18;
        /// <summary>
        /// Ink is the default text fill in Text. Band colours the header bar, the table head and
        /// the outlines of diagrams and sections.
        /// </summary>
        private const string Ink = "#1a1a1a", Muted = "#666666", Band = "#1f3a5f", Grid = "#c8c8c8";
        /// <summary>
        /// Pass and Fail colour the overall column, the utilisation bars and the badge, split at a
        /// utilisation of 1.
        /// </summary>
        private const string Pass = "#2e7d32", Fail = "#c62828", Fill = "#90caf9", Stripe = "#f2f5f9";
        private static readonly XNamespace SvgNs = "http://www.w3.org/2000/svg";
        /// <summary>
        /// Used for every number written, so decimals always use a point whatever the machine's
        /// locale.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Number of summary pages for <paramref name="members"/> rows (at least one).</summary>
        public static int SummaryPageCount(int members) => Math.Max(1, (members + RowsPerPage - 1) / RowsPerPage);

        /// <summary>
        /// The summary table, <see cref="SummaryPageCount"/> pages of it. Each row names the member's sheet page
        /// from <paramref name="pageByMember"/> and links to it.
        /// </summary>
        public static IEnumerable<string> BuildSummaryPages(BeamDesignReport report, Dictionary<int, int> pageByMember)
        {
            // This method is an iterator, so the null check runs when enumeration starts, not when
            // the method is called.
            if (report == null) throw new ArgumentNullException(nameof(report));
            var members = report.Members;
            // Worked example: 0 members give 1 page, 24 give 1, and 25 give (25 + 23) / 24 = 2.
            int pages = SummaryPageCount(members.Count);
            // Each column has a header text, an x position and a text-anchor. "end" columns
            // right-align their numbers at X. The cells array built for each row must list its
            // values in this same order, and index 10 (Overall) is the one coloured pass/fail.
            var columns = new (string Head, double X, string Anchor)[]
            {
                ("Member", Margin + 4, "start"), ("Type", 150, "start"), ("Section", 200, "start"), ("fy MPa", 312, "end"),
                ("L", 352, "end"), ("N kN", 412, "end"), ("My kNm", 472, "end"), ("Mz kNm", 532, "end"),
                ("Section U", 592, "end"), ("Buckling U", 652, "end"), ("Overall", 702, "end"), ("Case", 712, "start"),
                ("Page", PageWidth - Margin - 4, "end"),
            };

            // Each page gets a fresh root element and is yielded as a string, so pages are built
            // only as the caller enumerates.
            for (int page = 0; page < pages; page++)
            {
                var svg = Page();
                Header(svg, "Beam design summary – EN 1993-1-1", report.ModelName,
                    string.Format(Inv, "Page {0} of {1}", page + 1, pages));
                // The report-wide figures are repeated on every page. The "enveloped" phrase
                // appears only when the report says its cases were enveloped.
                Text(svg, Margin, 78, string.Format(Inv,
                    "{0} members checked{1} · {2} fail the overall check · max utilisation {3:0.000} (section {4:0.000}) · mean {5:0.000}",
                    report.Count, report.Enveloped ? " over the enveloped cases" : string.Empty, report.OverstressedCountOverall,
                    report.MaxOverallUtilisation, report.MaxUtilisation, report.MeanUtilisation), 10);
                Text(svg, Margin, 94, "Sections: " + Join(report.Sections) + "   Governing cases: " + Join(report.Cases), 9, Muted);

                double y = TableTop;
                // The header band spans the inner page width, starting 13 units above the header
                // baseline like the data rows.
                Rect(svg, Margin, y - 13, PageWidth - 2 * Margin, RowHeight, Band, null);
                foreach (var c in columns) Text(svg, c.X, y, c.Head, 9, "white", c.Anchor);

                // With no members, a single page still shows the header row followed by this
                // notice.
                if (members.Count == 0)
                    Text(svg, Margin + 4, y + RowHeight, "No member with a catalogue section was checked.", 10, Muted);

                // The rows for this page: for example, page index 1 takes members 24 to 47.
                foreach (var m in members.Skip(page * RowsPerPage).Take(RowsPerPage))
                {
                    // y moves down before drawing, so the first data row sits one RowHeight below
                    // the header row.
                    y += RowHeight;
                    // When a member is not in the map, target stays 0; its row then gets no link
                    // and its Page cell shows a dash.
                    pageByMember.TryGetValue(m.ElementId, out int target);
                    // (y - TableTop) / RowHeight is the row's 1-based position on the page. Row 1
                    // gives 1 % 2 = 1, so it is white; row 2 is striped, and so on.
                    var row = Rect(svg, Margin, y - 13, PageWidth - 2 * Margin, RowHeight, (int)((y - TableTop) / RowHeight) % 2 == 0 ? Stripe : "white", null);
                    // The row rectangle, returned by Rect, carries the target sheet page as
                    // data-page-link.
                    if (target > 0) row.SetAttributeValue("data-page-link", target.ToString(Inv));
                    // Buckling shows a dash when it is not relevant, and an empty governing case
                    // shows a dash. Names and sections are clipped to fit their column.
                    string[] cells =
                    {
                        Clip(m.Name, 18), m.Type.ToString(), Clip(m.Section, 16), F(m.DesignStrength, "0"), F(m.Length, "0.00"),
                        F(m.N, "0.0"), F(m.My, "0.0"), F(m.Mz, "0.0"), F(m.Combined, "0.000"),
                        m.Buckling.Relevant ? F(m.BucklingUtilisation, "0.000") : "–", F(m.OverallUtilisation, "0.000"),
                        Clip(string.IsNullOrEmpty(m.GoverningCase) ? "–" : m.GoverningCase, 14), target > 0 ? target.ToString(Inv) : "–",
                    };
                    for (int i = 0; i < columns.Length; i++)
                    {
                        // Only the Overall column (index 10) is coloured by pass or fail; every
                        // other cell uses Ink.
                        string colour = i == 10 ? (m.OverallOk ? Pass : Fail) : Ink;
                        Text(svg, columns[i].X, y, cells[i], 9, colour, columns[i].Anchor);
                    }
                }
                // A closing rule 5 units under the last row's baseline, or under the header row
                // when the page has no rows.
                Line(svg, Margin, y + 5, PageWidth - Margin, y + 5, Grid, 0.8);
                Footer(svg, "Utilisation = design effect / resistance; a member passes at ≤ 1. Rows link to the member sheets.");
                yield return svg.ToString();
            }
        }

        /// <summary>
        /// One member's design sheet: design forces, cross-section and buckling utilisations, the force diagrams of
        /// the governing case (when <paramref name="diagram"/> is given) and the section drawing.
        /// </summary>
        public static string BuildMemberSvg(MemberDesignResult member, MemberForceDiagram? diagram, CrossSection? section)
        {
            if (member == null) throw new ArgumentNullException(nameof(member));
            // The member sheet reuses the same page frame; its header has no right-hand text.
            var svg = Page();
            Header(svg, string.Format(Inv, "Member {0} (#{1})", member.Name, member.ElementId),
                string.Format(Inv, "{0} · {1} · {2} · fy = {3:0} MPa · L = {4:0.00}", member.Type, member.Section,
                    string.IsNullOrEmpty(member.Material) ? "–" : member.Material, member.DesignStrength, member.Length),
                null);
            // A pass/fail badge in the top-right corner of the header band. Its text is centred at
            // 75, half the badge's 150-unit width.
            Rect(svg, PageWidth - Margin - 150, 12, 150, 26, member.OverallOk ? Pass : Fail, null);
            Text(svg, PageWidth - Margin - 75, 30, string.Format(Inv, "{0}  U = {1:0.000}", member.OverallOk ? "OK" : "FAILS", member.OverallUtilisation), 12, "white", "middle");

            // Left column: forces and checks.
            double x = Margin, y = 80;
            Text(svg, x, y, "Design forces" + (string.IsNullOrEmpty(member.GoverningCase) ? string.Empty : " – governing case " + member.GoverningCase), 11);
            var forces = new (string Name, double Value, string Unit)[]
            {
                ("N", member.N, "kN"), ("Vy", member.Vy, "kN"), ("Vz", member.Vz, "kN"),
                ("T", member.T, "kNm"), ("My", member.My, "kNm"), ("Mz", member.Mz, "kNm"),
            };
            for (int i = 0; i < forces.Length; i++)
            {
                // A three-column grid 125 units apart: i % 3 picks the column and i / 3 the line.
                // N, Vy and Vz go on the first line; T, My and Mz on the second.
                double cx = x + (i % 3) * 125, cy = y + 18 + (i / 3) * 15;
                Text(svg, cx, cy, string.Format(Inv, "{0} = {1:0.00} {2}", forces[i].Name, forces[i].Value, forces[i].Unit), 10);
            }

            // The left-column blocks sit at fixed offsets from each other, whatever they contain.
            y += 70;
            Text(svg, x, y, "Cross-section resistance (EN 1993-1-1, 6.2)", 11);
            // The formula is shown as text only; the utilisations themselves come from the member
            // result.
            Text(svg, x, y + 14, "U = |N|/(A·fy) + |My|/(Wy·fy) + |Mz|/(Wz·fy)", 9, Muted);
            y += 32;
            // Four bars spaced 18 units apart, with the governing check named below them.
            UtilisationBar(svg, x, y, "Axial", member.Axial);
            UtilisationBar(svg, x, y + 18, "Bending y", member.BendingY);
            UtilisationBar(svg, x, y + 36, "Bending z", member.BendingZ);
            UtilisationBar(svg, x, y + 54, "Combined", member.Combined);
            Text(svg, x, y + 72, "Governing: " + member.Governing, 9, Muted);

            y += 100;
            Text(svg, x, y, "Flexural buckling (EN 1993-1-1, 6.3.1)", 11);
            var b = member.Buckling;
            // When buckling is not relevant, the parameters and the bar are replaced by a single
            // note.
            if (b.Relevant)
            {
                Text(svg, x, y + 16, string.Format(Inv, "Lcr,y = {0:0.00}   Lcr,z = {1:0.00}   E = {2:0} MPa   α = {3:0.00}",
                    member.EffectiveLengthY, member.EffectiveLengthZ, member.YoungsModulus, b.Alpha), 10);
                Text(svg, x, y + 31, string.Format(Inv, "λ\u0304y = {0:0.000}   λ\u0304z = {1:0.000}   χ = {2:0.000} (axis {3})",
                    b.SlendernessY, b.SlendernessZ, b.Chi, b.Axis), 10);
                Text(svg, x, y + 46, string.Format(Inv, "Nb,Rd = χ·A·fy = {0:0.0} kN   NEd = {1:0.0} kN", b.Resistance, b.CompressionForce), 10);
                UtilisationBar(svg, x, y + 64, "Buckling", b.Utilisation);
            }
            else
            {
                Text(svg, x, y + 16, "Not relevant: the member is in tension or is a cable.", 10, Muted);
            }

            y += 96;
            // The closing line takes the pass/fail colour, matching the badge.
            Text(svg, x, y, string.Format(Inv, "Overall utilisation {0:0.000} ({1}) – {2}", member.OverallUtilisation, member.OverallGoverning,
                member.OverallOk ? "passes" : "fails"), 11, member.OverallOk ? Pass : Fail);

            // Right column: force diagrams (two columns of three) and the section drawing.
            double rx = 440, rw = PageWidth - Margin - rx;
            Text(svg, rx, 80, diagram != null ? "Force diagrams along the member (governing case)" : "Force diagrams", 11);
            // At least two stations are needed to draw a line along the member; otherwise the note
            // below is shown.
            if (diagram != null && diagram.Count > 1)
            {
                var series = new (string Name, double[] Values, string Unit)[]
                {
                    ("N", diagram.N, "kN"), ("My", diagram.My, "kNm"), ("Vy", diagram.Vy, "kN"),
                    ("Mz", diagram.Mz, "kNm"), ("Vz", diagram.Vz, "kN"), ("T", diagram.T, "kNm"),
                };
                // rw = 842 − 30 − 440 = 372, so each diagram is (372 − 20) / 2 = 176 wide. The six
                // series fill two columns and three rows, 86 apart: N and My first, then Vy and
                // Mz, then Vz and T.
                double w = (rw - 20) / 2;
                for (int i = 0; i < series.Length; i++)
                    Diagram(svg, rx + (i % 2) * (w + 20), 92 + (i / 2) * 86, w, 70, diagram.X, series[i].Values, series[i].Name, series[i].Unit);
            }
            else
            {
                Text(svg, rx, 100, "No force diagram: no analysis result for this member.", 10, Muted);
            }

            // The section drawing and its properties fill the lower right, from y 360 down to the
            // footer.
            SectionView(svg, rx, 360, rw, 190, section);
            Footer(svg, "Forces in kN and kNm, lengths in model units, stresses in MPa.");
            return svg.ToString();
        }

        /// <summary>
        /// Draws the label, a 220-wide outline, a fill clamped to [0, 1] of that width, and a tick
        /// at full width marking U = 1. For example, U = 1.4 fills the whole bar in Fail colour,
        /// and a negative U leaves it empty.
        /// </summary>
        private static void UtilisationBar(XElement svg, double x, double y, string label, double u)
        {
            const double barX = 90, barW = 220;
            Text(svg, x, y, label, 10);
            Rect(svg, x + barX, y - 10, barW, 12, null, Grid);
            Rect(svg, x + barX, y - 10, barW * Math.Max(0, Math.Min(1, u)), 12, u <= 1.0 ? Pass : Fail, null);
            Line(svg, x + barX + barW, y - 13, x + barX + barW, y + 5, Ink, 0.8);
            Text(svg, x + barX + barW + 8, y, F(u, "0.000"), 10, u <= 1.0 ? Ink : Fail);
        }

        /// <summary>
        /// Draws a closed polygon that runs from the midline through each value and back. Values
        /// are scaled so the magnitude returned by Extreme reaches h/2 − 10 from the midline: with
        /// h = 70 that is 25 units. Positive values are drawn above the line.
        /// </summary>
        private static void Diagram(XElement svg, double x, double y, double w, double h, double[] stations, double[] values, string name, string unit)
        {
            Rect(svg, x, y, w, h, null, Grid);
            double extreme = MemberForceDiagram.Extreme(values);
            Text(svg, x + 4, y + 11, string.Format(Inv, "{0}   extreme {1:0.00} {2}", name, extreme, unit), 9);
            double length = stations[stations.Length - 1];
            // mid is shifted 6 units below the box centre to clear the label. A zero extreme gives
            // scale 0, so the polygon lies flat on the midline.
            double mid = y + h / 2 + 6, scale = Math.Abs(extreme) > 1e-12 ? (h / 2 - 10) / Math.Abs(extreme) : 0;
            // Stations are mapped by their share of the last station's value across the width,
            // with 6 units of padding each side. When that last value is not positive, points are
            // spaced evenly by index.
            double Px(int i) => x + 6 + (w - 12) * (length > 0 ? stations[i] / length : (double)i / (stations.Length - 1));
            var points = new List<string> { P(Px(0), mid) };
            for (int i = 0; i < values.Length; i++) points.Add(P(Px(i), mid - values[i] * scale));
            points.Add(P(Px(values.Length - 1), mid));
            svg.Add(new XElement(SvgNs + "path", new XAttribute("d", "M " + string.Join(" L ", points) + " Z"),
                new XAttribute("fill", Fill), new XAttribute("stroke", Band), new XAttribute("stroke-width", "0.8")));
            Line(svg, x + 6, mid, x + w - 6, mid, Ink, 0.8);
        }

        /// <summary>
        /// Fits the drawing returned by SectionDrawing.Build into a square box of side h − 20, then
        /// lists the dimensions and section properties to its right.
        /// </summary>
        private static void SectionView(XElement svg, double x, double y, double w, double h, CrossSection? section)
        {
            var d = SectionDrawing.Build(section);
            Text(svg, x, y, "Cross-section " + (section?.StandardName ?? section?.Designation ?? "–"), 11);
            double boxX = x, boxY = y + 10, box = h - 20;
            Rect(svg, boxX, boxY, box, box, null, Grid);
            double size = Math.Max(d.Width, d.Height);
            // !(size > 0) also sends a NaN size to the "no drawing" branch.
            if (d.Kind == SectionShapeKind.None || !(size > 0))
            {
                Text(svg, boxX + box / 2, boxY + box / 2, "no drawing", 9, Muted, "middle");
            }
            else
            {
                // The scale fits the larger of width and height into the box less 30, leaving 15
                // units each side. For example, with box 170 and a 300 mm deep section, s = 140 /
                // 300 ≈ 0.47.
                double s = (box - 30) / size, cx = boxX + box / 2, cy = boxY + box / 2;
                if (d.IsCircular)
                {
                    svg.Add(new XElement(SvgNs + "circle", Attr("cx", cx), Attr("cy", cy), Attr("r", d.Diameter / 2 * s),
                        new XAttribute("fill", Fill), new XAttribute("stroke", Band)));
                    // A hollow circle gets a white inner disc drawn over the filled outer one.
                    if (d.InnerDiameter > 0)
                        svg.Add(new XElement(SvgNs + "circle", Attr("cx", cx), Attr("cy", cy), Attr("r", d.InnerDiameter / 2 * s),
                            new XAttribute("fill", "white"), new XAttribute("stroke", Band)));
                }
                for (int i = 0; i < d.Loops.Count; i++)
                {
                    // Drawing points are (horizontal, vertical); SVG y grows downwards.
                    string path = "M " + string.Join(" L ", d.Loops[i].Select(p => P(cx + p.y * s, cy - p.z * s))) + " Z";
                    // The first loop is filled and later loops are drawn white on top, so they
                    // read as holes.
                    svg.Add(new XElement(SvgNs + "path", new XAttribute("d", path), new XAttribute("fill", i == 0 ? Fill : "white"),
                        new XAttribute("stroke", Band), new XAttribute("stroke-width", "1")));
                }
            }

            // The text column starts 16 units right of the box; each dimension line moves down 15.
            double tx = boxX + box + 16, ty = boxY + 14;
            foreach (var dim in d.Dimensions)
            {
                Text(svg, tx, ty, string.Format(Inv, "{0} = {1:0.#} mm", dim.Label, dim.Value), 10);
                ty += 15;
            }
            if (section != null)
            {
                // A 6-unit gap separates the dimensions from the properties, which need the
                // section itself.
                ty += 6;
                Text(svg, tx, ty, string.Format(Inv, "A = {0:0} mm²", section.Area), 10);
                Text(svg, tx, ty + 15, string.Format(Inv, "Iy = {0:0.###E+0} mm⁴   Iz = {1:0.###E+0} mm⁴", section.Iy, section.Iz), 10);
                Text(svg, tx, ty + 30, string.Format(Inv, "Wy = {0:0} mm³   Wz = {1:0} mm³", section.SectionModulusY, section.SectionModulusZ), 10);
            }
        }

        /// <summary>
        /// Width and height equal the viewBox, so one user unit is one unit of page size.
        /// </summary>
        private static XElement Page() => new XElement(SvgNs + "svg", new XAttribute("viewBox", "0 0 842 595"),
            new XAttribute("width", "842"), new XAttribute("height", "595"));

        /// <summary>
        /// A 50-tall band across the full page width. The right-hand text is right-aligned at the
        /// margin and skipped when null.
        /// </summary>
        private static void Header(XElement svg, string title, string subtitle, string? right)
        {
            Rect(svg, 0, 0, PageWidth, 50, Band, null);
            Text(svg, Margin, 24, title, 15, "white");
            Text(svg, Margin, 41, subtitle, 9, "white");
            if (right != null) Text(svg, PageWidth - Margin, 30, right, 10, "white", "end");
        }

        /// <summary>
        /// A rule 28 units above the page bottom, with the note 14 units above it.
        /// </summary>
        private static void Footer(XElement svg, string note)
        {
            Line(svg, Margin, PageHeight - 28, PageWidth - Margin, PageHeight - 28, Grid, 0.8);
            Text(svg, Margin, PageHeight - 14, note, 8, Muted);
        }

        /// <summary>
        /// A null fill becomes "none", giving an outline only. The stroke is optional, at width
        /// 0.8. The element is returned so callers can add attributes, such as the row link.
        /// </summary>
        private static XElement Rect(XElement svg, double x, double y, double w, double h, string? fill, string? stroke)
        {
            var e = new XElement(SvgNs + "rect", Attr("x", x), Attr("y", y), Attr("width", w), Attr("height", h),
                new XAttribute("fill", fill ?? "none"));
            if (stroke != null) { e.SetAttributeValue("stroke", stroke); e.SetAttributeValue("stroke-width", "0.8"); }
            svg.Add(e);
            return e;
        }

        private static void Line(XElement svg, double x1, double y1, double x2, double y2, string stroke, double width)
            => svg.Add(new XElement(SvgNs + "line", Attr("x1", x1), Attr("y1", y1), Attr("x2", x2), Attr("y2", y2),
                new XAttribute("stroke", stroke), Attr("stroke-width", width)));

        /// <summary>
        /// A null text becomes empty content rather than being left out.
        /// </summary>
        private static void Text(XElement svg, double x, double y, string text, double size, string fill = Ink, string anchor = "start")
            => svg.Add(new XElement(SvgNs + "text", Attr("x", x), Attr("y", y), Attr("font-size", size),
                new XAttribute("fill", fill), new XAttribute("text-anchor", anchor), text ?? string.Empty));

        /// <summary>
        /// "0.##" keeps at most two decimals and drops trailing zeros: 3.14159 becomes "3.14" and
        /// 12.50 becomes "12.5".
        /// </summary>
        private static XAttribute Attr(string name, double value) => new XAttribute(name, value.ToString("0.##", Inv));

        /// <summary>
        /// One "x,y" pair for path data, rounded like Attr.
        /// </summary>
        private static string P(double x, double y) => x.ToString("0.##", Inv) + "," + y.ToString("0.##", Inv);

        private static string F(double value, string format) => value.ToString(format, Inv);

        /// <summary>
        /// Text longer than max keeps max − 1 characters plus an ellipsis, so the result is exactly
        /// max long. For example, a 20-character name with max 14 becomes 13 characters and "…".
        /// Null or empty text gives a dash.
        /// </summary>
        private static string Clip(string text, int max) => string.IsNullOrEmpty(text) ? "–" : text.Length <= max ? text : text.Substring(0, max - 1) + "…";

        /// <summary>
        /// An empty list shows a dash instead of nothing.
        /// </summary>
        private static string Join(IReadOnlyList<string> items) => items.Count == 0 ? "–" : string.Join(", ", items);
    }
}
