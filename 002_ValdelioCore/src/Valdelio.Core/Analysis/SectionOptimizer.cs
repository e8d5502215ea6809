using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Analysis.LinearAlgebra;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Analysis;

/// <summary>
/// Proposes re-sized sections for the beams and columns of a solved model.
/// For each member it takes the utilisation under one or more analysed cases
/// and picks the smallest catalogue section (by area) that keeps that
/// utilisation at or under a target (<c>1 - margin</c>). Beams and columns are
/// then grouped into a limited number of shared sections.
/// </summary>
/// <remarks>
/// <para>
/// The utilisation of a member against a section is the larger of the
/// combined check of <see cref="BeamDesign.CheckMember"/> (or
/// <see cref="BeamDesign.CheckMemberStations"/> when a force diagram is
/// available) and the flexural-buckling check of
/// <see cref="BeamDesign.FlexuralBuckling"/>, taken over all analysed cases.
/// </para>
/// <para>
/// Members that no catalogue section fits get the strongest section and are
/// flagged as insufficient. An optional minimum area per member raises the
/// smallest section a member may take.
/// </para>
/// </remarks>
public static class SectionOptimizer
{
    /// <summary>One analysed case's contribution to a member's design utilisation.</summary>
    private struct MemberDemand
    {
        public double[] Forces;          // [N, Qy, Qz, T, My, Mz] at the member start
        public double[][] StationForces; // the same vector along the member, null without a diagram
        public BeamDesign.MemberBuckling Buckling;
    }

    /// <summary>One member's demands and proposal seed — shared between the two passes.</summary>
    private sealed class MemberTask
    {
        public BeamElement Element;
        public MemberCategory Category;
        public List<MemberDemand> Demands;
        public double Strength;
        public double MinimalUtilisation;       // of the first fit, or of the strongest section when none fits
        public bool Insufficient;
        public int FloorIndex;                  // smallest catalogue index the member may take
    }

    /// <summary>
    /// Optimizes a solved model's members against a single analysed case.
    /// The candidates take the section catalogue by default.
    /// </summary>
    /// <param name="margin">Utilisation margin kept by the sections — design against <c>1 - margin</c> (0.1).</param>
    /// <param name="maxBeamSections">Largest number of beam sections (1 — beams share a section).</param>
    /// <param name="maxColumnSections">Largest number of column sections (1 — columns share a section).</param>
    /// <param name="strengthOf">The steel strength per material — defaults to <see cref="BeamDesign.StrengthOf"/>.</param>
    /// <param name="columnVerticality">
    /// How vertical a member must run to count as a column: the ratio of its
    /// vertical extent to its length at or above which it is a column.
    /// </param>
    public static SectionOptimization Optimize(
        StructuralModel model,
        AnalysisResult result,
        IReadOnlyList<CrossSection> candidates,
        double margin = 0.1,
        int maxBeamSections = 1,
        int maxColumnSections = 1,
        Func<Material, double>? strengthOf = null,
        double columnVerticality = 0.7,
        SolverUnits? units = null)
    {
        if (result is null)
        {
            throw new ArgumentNullException(nameof(result));
        }
        // A single result becomes one case named "design", with no minimum areas.
        return Optimize(model, new[] { ("design", result) }, candidates, margin,
            maxBeamSections, maxColumnSections, strengthOf, columnVerticality,
            units: units);
    }

    /// <summary>
    /// Optimizes a solved model's members against several analysed cases at
    /// once — the design state per member is the utilisation of the case it
    /// is most loaded in.
    /// </summary>
    public static SectionOptimization Optimize(
        StructuralModel model,
        IReadOnlyList<(string Case, AnalysisResult Result)> cases,
        IReadOnlyList<CrossSection> candidates,
        double margin = 0.1,
        int maxBeamSections = 1,
        int maxColumnSections = 1,
        Func<Material, double>? strengthOf = null,
        double columnVerticality = 0.7,
        IReadOnlyDictionary<int, double>? minArea = null,
        SolverUnits? units = null)
    {
        if (model is null)
        {
            throw new ArgumentNullException(nameof(model));
        }
        // Null cases count as empty, and cases whose Result is null are dropped.
        var solvedCases = (cases ?? Array.Empty<(string, AnalysisResult)>())
            .Where(c => c.Result is not null)
            .ToList();
        var result = new SectionOptimization();
        if (solvedCases.Count == 0)
        {
            result.Report.Add("No solved analysis case to size the members against.");
            return result;
        }
        // Falls back to the catalogue only when candidates is null or holds nothing but nulls.
        // Otherwise null entries are filtered out on the next line.
        var pool = candidates is not null && candidates.Any(s => s is not null)
            ? candidates
            : SectionCatalog.All();
        // Index order equals area order, ascending. Floor indices, fits and group sections all
        // compare indices, so they rely on this. Equal areas keep their input order.
        var sorted = pool
            .Where(s => s is not null && s.Area > 0)
            .OrderBy(s => s.Area)
            .ToList();
        if (sorted.Count == 0)
        {
            result.Report.Add("No candidate section with a positive area.");
            return result;
        }
        // the target utilisation (with margin)
        margin = Math.Min(0.9, Math.Max(0.0, margin));
        var target = 1.0 - margin;
        // At least one section per category, so a group is never empty.
        maxBeamSections = Math.Max(1, maxBeamSections);
        maxColumnSections = Math.Max(1, maxColumnSections);

        // Pass 1 — per member the demands of every case, and the first
        // (smallest) catalogue fit.
        var tasks = new List<MemberTask>();
        foreach (var beam in model.LineElements.OfType<BeamElement>())
        {
            var material = (beam.Property as BeamSectionProperty)?.Material;
            var strength = strengthOf is not null ? strengthOf(material) : BeamDesign.StrengthOf(material);
            var span = beam.End.Position - beam.Start.Position;
            var length = span.Length;
            // Ratio of vertical rise to length: rising 3 over a length of 4 gives 0.75 ≥ 0.7, a
            // column. A zero-length member gets 0 and is a beam.
            var category = (length > 0 ? Math.Abs(span.Z) / length : 0.0) >= columnVerticality
                ? MemberCategory.Column
                : MemberCategory.Beam;
            // Without units the model is taken to be in metres (1000 mm per unit).
            var unitMm = units is { } unitSystem ? unitSystem.LengthToMillimetres : 1000.0;
            var demands = new List<MemberDemand>();
            foreach (var (_, loadCase) in solvedCases)
            {
                // A case without end forces for this member adds no demand. A member with no
                // demand in any case is left out entirely.
                if (!loadCase.MemberEndForces.TryGetValue(beam.Id, out var forces))
                {
                    continue;
                }
                // the forces along the member — a mid-span moment must not
                // hide behind the ends
                var stations = units is { } sampledUnits
                    ? MemberForceDiagram.Sample(model, loadCase, beam.Id, sampledUnits, BeamDesign.DefaultCheckStations)?.StationForces()
                    : null;
                demands.Add(new MemberDemand
                {
                    Forces = forces,
                    StationForces = stations,
                    Buckling = BeamDesign.GatherBuckling(beam, loadCase, unitMm),
                });
            }
            if (demands.Count == 0)
            {
                continue;
            }
            var task = new MemberTask
            {
                Element = beam,
                Category = category,
                Demands = demands,
                Strength = strength,
            };
            // the first (smallest) fit under the target; a member with no fit
            // gets the strongest section and is flagged
            var fit = -1;
            var minimal = 0.0;
            // Scans from the smallest area upward. Without a fit, minimal ends as the utilisation
            // of the largest-area section.
            for (var index = 0; index < sorted.Count; index++)
            {
                minimal = utilisationOf(task, sorted[index]).Combined;
                if (minimal <= target)
                {
                    fit = index;
                    break;
                }
            }
            task.Insufficient = fit < 0;
            task.MinimalUtilisation = minimal;
            var floorIndex = task.Insufficient ? sorted.Count - 1 : fit;
            if (minArea is not null && minArea.TryGetValue(beam.Id, out var floor))
            {
                // the smallest section whose area meets the member's minimum
                // area — the member never falls below it
                for (var index = 0; index < sorted.Count; index++)
                {
                    // The 1e-6 slack lets a section of exactly the floor area qualify despite
                    // rounding. The floor only raises the index, and if no section reaches it the
                    // index is unchanged.
                    if (sorted[index].Area >= floor - 1e-6)
                    {
                        floorIndex = Math.Max(floorIndex, index);
                        break;
                    }
                }
            }
            task.FloorIndex = floorIndex;
            tasks.Add(task);
        }
        if (tasks.Count == 0)
        {
            result.Report.Add("No beam member carries member end forces.");
            return result;
        }

        // Pass 2 — per category the smallest-fit proposals grouped into the
        // requested number of sections, and the utilisations recomputed
        // against the group sections.
        AssignGroup(result, sorted, tasks, MemberCategory.Beam, maxBeamSections, result.BeamSections);
        AssignGroup(result, sorted, tasks, MemberCategory.Column, maxColumnSections, result.ColumnSections);

        // Inserted at the front so the summary precedes the per-category lines.
        result.Report.Insert(0, string.Format("{0} members sized; ", result.Choices.Count) +
        string.Format("{0} beam and {1} column sections; ", result.BeamSections.Count, result.ColumnSections.Count) + string.Format("target utilisation {0}.", target));

        // the members that did not fit any catalogue section
        var insufficient = result.Choices.Count(c => c.Insufficient);
        if (insufficient > 0)
        {
            result.Report.Add(string.Format("{0} members exceed the target even with the strongest section.", insufficient));
        }

        return result;
    }

    /// <summary>
    /// Repeats analysis and optimization: each round solves the current model,
    /// optimizes its members and applies the proposed sections, until the
    /// sections stop changing or the iteration limit is reached. Returns the
    /// last optimization with the resized model and its analysis results.
    /// </summary>
    public static SectionOptimization OptimizeConverged(
        StructuralModel model,
        SolverUnits units,
        IReadOnlyList<LoadCombination> combinations,
        IReadOnlyList<CrossSection> candidates,
        double margin = 0.1,
        int maxBeamSections = 1,
        int maxColumnSections = 1,
        int maxIterations = 5,
        Func<Material, double>? strengthOf = null,
        double columnVerticality = 0.7)
    {
        if (model is null)
        {
            throw new ArgumentNullException(nameof(model));
        }
        maxIterations = Math.Max(1, maxIterations);
        var loadCombinations = combinations ?? Array.Empty<LoadCombination>();
        var current = model;
        SectionOptimization? last = null;
        Dictionary<int, string>? previous = null;
        Dictionary<int, double>? minArea = null;
        List<(string Case, AnalysisResult Result)>? lastResults = null;
        var converged = false;
        var rewired = false;
        var iterations = 0;
        for (iterations = 1; iterations <= maxIterations; iterations++)
        {
            lastResults = SolveCases(current);
            rewired = false;
            // minArea holds last round's areas. Each member's section index is at or above its
            // floor, so areas never drop between rounds.
            last = Optimize(current, lastResults, candidates, margin,
                maxBeamSections, maxColumnSections, strengthOf, columnVerticality,
                minArea, units);
            // Nothing sized: the loop stops and Results come back empty.
            if (last.Choices.Count == 0)
            {
                break;
            }
            var sections = last.SectionByElement;
            var signature = sections.ToDictionary(p => p.Key, p => p.Value.StandardName);
            // The first round cannot converge because previous is null, so convergence needs at
            // least two solves.
            if (previous is not null && SameSections(previous, signature))
            {
                converged = true;
                break;
            }
            current = current.WithMemberSections(sections);
            // current now holds sections that have not been analysed yet.
            rewired = true;
            previous = signature;
            minArea = sections.ToDictionary(p => p.Key, p => p.Value.Area);
        }
        last = last ?? new SectionOptimization();
        // Running out of rounds leaves iterations at maxIterations + 1.
        last.Iterations = Math.Min(iterations, maxIterations);
        last.Converged = converged;
        last.Model = current;
        // Re-solves only when the last round changed sections, so Results always belong to Model.
        last.Results = last.Choices.Count == 0
            ? new List<(string, AnalysisResult)>()
            : rewired
                ? SolveCases(current)
                : lastResults ?? new List<(string, AnalysisResult)>();
        last.Report.Insert(0, converged
            ? string.Format("Sections converged after {0} iterations.", last.Iterations)
            : string.Format("Sections did not converge within {0} iterations.", maxIterations));
        return last;

        List<(string Case, AnalysisResult Result)> SolveCases(StructuralModel caseModel)
        {
            if (loadCombinations.Count <= 0)
            {
                return new List<(string Case, AnalysisResult Result)>
                {
                    ("design", new LinearAnalysis().SolveCase(caseModel, units, null, 1)),
                };
            }
            return CombinationSolver.Solve(caseModel, units, loadCombinations);
        }
    }

    /// <summary>
    /// Whether two member-to-section assignments are the same — the
    /// convergence test of the re-design loop.
    /// </summary>
    private static bool SameSections(Dictionary<int, string> previous, Dictionary<int, string> current)
    {
        // Equal counts plus every key of previous found with the same name means the two maps are
        // equal.
        if (previous.Count != current.Count)
        {
            return false;
        }
        foreach (var pair in previous)
        {
            if (!current.TryGetValue(pair.Key, out var section) || section != pair.Value)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The worst utilisation of a <paramref name="task"/>'s demands against one section.
    /// </summary>
    private static (double Cross, double Buck, double Combined) utilisationOf(MemberTask task, CrossSection section)
    {
        var worst = (Cross: 0.0, Buck: 0.0, Combined: 0.0);
        foreach (var demand in task.Demands)
        {
            var combined = demand.StationForces is not null
                ? BeamDesign.CheckMemberStations(task.Element.Id, demand.StationForces, section, task.Strength, false)?.Combined ?? 0.0
                : BeamDesign.CheckMember(task.Element.Id, demand.Forces, section, task.Strength, false)?.Combined ?? 0.0;
            var buck = BeamDesign.FlexuralBuckling(demand.Buckling, section, task.Strength, 0.49).Utilisation;
            var utilisation = Math.Max(combined, buck);
            // >= lets a later equal case win. Cross and Buck come from the single worst case, not
            // the maximum of each.
            if (utilisation >= worst.Combined)
            {
                worst = (combined, buck, utilisation);
            }
        }
        return worst;
    }

    /// <summary>
    /// The task list of one category: the distinct smallest fits, thinned to
    /// <paramref name="groupCount"/> sections; every member takes the smallest
    /// group section at or above its own fit.
    /// </summary>
    private static void AssignGroup(
        SectionOptimization optimization,
        List<CrossSection> sorted,
        List<MemberTask> allTasks,
        MemberCategory category,
        int groupCount,
        List<CrossSection> group)
    {
        var tasks = allTasks.Where(t => t.Category == category).ToList();
        if (tasks.Count == 0)
        {
            return;
        }
        // the group sections are the distinct sizes of the per-member fits,
        // kept within the requested count
        var distinct = tasks.Select(t => t.FloorIndex).Distinct().OrderBy(i => i).ToList();
        // ThinOut always keeps the largest index, so the First below always finds a section.
        var range = ThinOut(distinct, groupCount);
        foreach (var index in range)
        {
            group.Add(sorted[index]);
        }
        // the highest utilisation of the group's members
        var highest = 0.0;
        foreach (var task in tasks)
        {
            // the member's section is the smallest group size at or above its
            // own floor
            var index = range.First(i => i >= task.FloorIndex);
            var utilisations = utilisationOf(task, sorted[index]);
            highest = Math.Max(highest, utilisations.Combined);
            optimization.Choices.Add(new SectionChoice
            {
                ElementId = task.Element.Id,
                Category = category,
                Section = sorted[index],
                Utilisation = utilisations.Combined,
                CrossSectionUtilisation = utilisations.Cross,
                BucklingUtilisation = utilisations.Buck,
                MinimalUtilisation = task.MinimalUtilisation,
                Insufficient = task.Insufficient,
            });
        }
        optimization.Report.Add(string.Format("{0}: {1} members in {2} sections",
            category, tasks.Count, group.Count) +
            string.Format(" ({0}), highest utilisation {1}.",
            string.Join(", ", group.Select(s => s.StandardName)),
            highest));
    }

    /// <summary>
    /// When there are more distinct sizes than the requested count, the
    /// groups cap at <paramref name="count"/> — evenly thinned, the heaviest
    /// always kept.
    /// </summary>
    private static List<int> ThinOut(List<int> indices, int count)
    {
        // Returns the same list instance when no thinning is needed.
        if (indices.Count <= count)
        {
            return indices;
        }
        var n = indices.Count;
        var range = new List<int>();
        for (var j = 1; j <= count; j++)
        {
            // k = ceil(j·n/count) − 1, e.g. 5 sizes into 2 groups keeps positions 2 and 4. j =
            // count always yields n − 1.
            var k = (int)Math.Ceiling(j * n / (double)count) - 1;
            k = Math.Min(n - 1, Math.Max(0, k));
            var index = indices[k];
            if (range.Count == 0 || index != range[range.Count - 1])
            {
                   range.Add(index);
            }
        }
        if (range[range.Count - 1] != indices[n - 1])
        {
            range.Add(indices[n - 1]);
        }
        return range;
    }
}
