/*
 * Builds a beam design PDF from the solved analysis cases. It runs the design report, renders one
 * SVG sheet per selected member with a force diagram sampled from that member's governing case,
 * and hands the pages to SvgToPdf. When more than one member is reported, or no member filter is
 * given, summary pages come first. Member page numbers are therefore computed as summary page
 * count plus position, before the summary is drawn, so the summary can refer to them. A single
 * filtered member yields only its own sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Analysis;
using Valdelio.Core.Materials;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Reporting
{
    /// <summary>
    /// Renders the beam design report to a multi-page PDF: optional summary pages
    /// followed by one design sheet per member, converted by <see cref="SvgToPdf"/>.
    /// </summary>
    public static class BeamDesignPdf
    {
        /// <summary>Render the report for a single analysis result.</summary>
        public static byte[] Build(StructuralModel model, AnalysisResult result, SolverUnits units, Func<Material, double>? strengthOf = null, IReadOnlyCollection<int>? onlyMembers = null)
        {
            // The single result becomes an unnamed case, and because GoverningResult falls back to
            // the first case, every member's diagram uses this result.
            return Build(model, new[] { ("", result) }, units, strengthOf, onlyMembers);
        }

        /// <summary>
        /// Render the beam design report from named analysis cases.
        /// </summary>
        public static byte[] Build(StructuralModel model, IReadOnlyList<(string Name, AnalysisResult Result)> cases, SolverUnits units, Func<Material, double>? strengthOf = null, IReadOnlyCollection<int>? onlyMembers = null)
        {
            if (model is null)
            {
                throw new System.ArgumentNullException("Model required");
            }

            // A null list acts as empty, and cases whose result is null are dropped before the
            // report and the diagram lookups see them.
            var solvedCases = (cases ?? System.Array.Empty<(string, AnalysisResult)>())
                .Where(c => c.Result is not null)
                .ToList();

            var report = BeamDesignReport.Build(model, solvedCases, strengthOf, units);
            // A null or empty filter keeps every member; otherwise only reported members whose ids
            // are listed remain, in report order.
            var members = (onlyMembers != null && onlyMembers.Count > 0) ? report.Members.Where(m => onlyMembers.Contains(m.ElementId)).ToList() : report.Members.ToList();
            // Section stays null for beams whose property is not a BeamSectionProperty;
            // ToDictionary throws if two beams share an id.
            var beamsById = model.LineElements.OfType<BeamElement>().ToDictionary(b => b.Id, b => (b.Property as BeamSectionProperty)?.Section);

            // Pagination
            bool pageMode = members.Count > 1 || onlyMembers == null || onlyMembers.Count == 0;
            int summaryPageCount = pageMode ? Valdelio.Core.Analysis.BeamDesignSheet.SummaryPageCount(members.Count) : 0;
            var pageByMember = new Dictionary<int, int>();

            var memberSvgs = new List<string>();
            for (int i = 0; i < members.Count; i++)
            {
                var m = members[i];
                beamsById.TryGetValue(m.ElementId, out CrossSection? section);
                var governingResult = GoverningResult(solvedCases, m.GoverningCase);
                MemberForceDiagram? diagram = governingResult != null ? MemberForceDiagram.Sample(model, governingResult, m.ElementId, units, 33) : null;
                memberSvgs.Add(Valdelio.Core.Analysis.BeamDesignSheet.BuildMemberSvg(m, diagram, section));
                // Page numbers are 1-based and follow the summary: with 2 summary pages, the
                // member at index 2 lands on page 5.
                pageByMember[m.ElementId] = summaryPageCount + i + 1;
            }

            var svgs = new List<string>();
            if (pageMode)
            {
                BeamDesignReport summaryReport;
                // When filtering removed members, the summary is built from a report holding only
                // the kept members, so it lists exactly the pages in pageByMember.
                if (members.Count != report.Count)
                {
                    summaryReport = new BeamDesignReport { ModelName = report.ModelName, Members = members, Enveloped = report.Enveloped };
                }
                else
                {
                    summaryReport = report;
                }
                svgs.AddRange(Valdelio.Core.Analysis.BeamDesignSheet.BuildSummaryPages(summaryReport, pageByMember));
            }

            // Member sheets follow the summary pages in the same order used to fill pageByMember.
            svgs.AddRange(memberSvgs);
            return SvgToPdf.Convert(svgs);
        }

        private static AnalysisResult? GoverningResult(
            IReadOnlyList<(string Name, AnalysisResult Result)> solvedCases,
            string? name)
        {
            // Returns null only when there is no solved case; a missing or unmatched name falls
            // back to the first case.
            if (solvedCases.Count == 0)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(name))
            {
                foreach (var (caseName, result) in solvedCases)
                {
                    // Names match ignoring case, and the first match wins.
                    if (string.Equals(caseName, name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return result;
                    }
                }
            }
            return solvedCases[0].Result;
        }
    }
}
