using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Analysis
{
  /// <summary>Structural-design summary over a linear-elastic analysis result: every
  /// <see cref="BeamElement"/> with a <see cref="BeamSectionProperty"/> is checked to Eurocode 3
  /// (<see cref="BeamDesign"/>) — DCR, governing check and the case attaining the worst utilisation.
  ///
  /// When several results are supplied (the linear cases plus any envelope) the report <b>envelopes</b> them:
  /// each member's design forces (N, Vy, Vz, T, My, Mz) and utilisations are those of the case attaining the
  /// worst member utilisation.</summary>
  public sealed class BeamDesignReport
  {
    /// <summary>True when built from more than one analysis result, or from a named case (see <see cref="Build(StructuralModel, IReadOnlyList{ValueTuple{string, AnalysisResult}}, Func{Valdelio.Core.Materials.Material, double}, SolverUnits?)"/>).</summary>
    public bool Enveloped { get; internal set; }

    /// <summary>Per-member design results (only members with a resolvable section). Each carries the
    /// governing analysis case so the report shows which case governs each member.</summary>
    public IReadOnlyList<MemberDesignResult> Members { get; internal set; } = Array.Empty<MemberDesignResult>();

    /// <summary>Name of the analysed model.</summary>
    public string ModelName { get; internal set; } = string.Empty;

    /// <summary>Member count checked.</summary>
    public int Count => Members.Count;

    /// <summary>Members whose combined interaction ratio exceeds 1.</summary>
    public int OverstressedCount => Members.Count(m => !m.Ok);

    /// <summary>Worst combined interaction ratio over all members.</summary>
    public double MaxUtilisation => Members.Count == 0 ? 0 : Members.Max(m => m.Combined);

    /// <summary>Worst overall utilisation over all members.</summary>
    public double MaxOverallUtilisation => Members.Count == 0 ? 0 : Members.Max(m => m.OverallUtilisation);

    /// <summary>Members that fail the overall check.</summary>
    public int OverstressedCountOverall => Members.Count(m => !m.OverallOk);

    /// <summary>Mean combined interaction ratio over all members (0 when none).</summary>
    public double MeanUtilisation => Members.Count == 0 ? 0 : Members.Average(m => m.Combined);

    /// <summary>The member with the worst utilisation, or <c>null</c>.</summary>
    public MemberDesignResult? Worst => Members.Count == 0 ? null : Members.Aggregate((a, b) => b.Combined > a.Combined ? b : a);

    /// <summary>Distinct cross-section designations present in the report.</summary>
    public IReadOnlyList<string> Sections => Members.Select(m => m.Section).Where(s => !string.IsNullOrEmpty(s)).Distinct().OrderBy(s => s).ToList();

    /// <summary>Distinct analysis-case names present in the report (the cases governing the checked members).</summary>
    public IReadOnlyList<string> Cases => Members.Select(m => m.GoverningCase).Where(s => !string.IsNullOrEmpty(s)).Distinct().OrderBy(s => s).ToList();

    /// <summary>Builds the report from a model and its linear-elastic result. Members carry a
    /// <see cref="BeamSectionProperty"/> with a catalogue section; the steel strength defaults to
    /// <see cref="BeamDesign.StrengthOf"/> and can be overridden via <paramref name="strengthOf"/>.
    ///
    /// When <paramref name="units"/> is given, forces are sampled along each member via
    /// <see cref="MemberForceDiagram"/> and every station is checked; otherwise the member-end forces are used.</summary>
    public static BeamDesignReport Build(StructuralModel model, AnalysisResult result, Func<Valdelio.Core.Materials.Material, double>? strengthOf = null, SolverUnits? units = null)
    {
      if (result == null) throw new ArgumentNullException(nameof(result));
      // The unnamed case keeps Enveloped false for a plain single-result build. Any non-empty name
      // would flag the report as enveloped.
      return Build(model, new (string, AnalysisResult)[] { (string.Empty, result) }, strengthOf, units);
    }

    /// <summary>Multi-case build. Each member is checked independently in every case and the case driving its
    /// own combined ratio is the governing one; that case supplies the member's design forces and the result used
    /// for its buckling check. With a single case this is identical to the per-case build.
    /// Empty/null <paramref name="cases"/> → empty report. <paramref name="units"/> enables the station sampling.</summary>
    public static BeamDesignReport Build(StructuralModel model, IReadOnlyList<ValueTuple<string, AnalysisResult>> cases, Func<Valdelio.Core.Materials.Material, double>? strengthOf = null, SolverUnits? units = null)
    {
      if (model == null) throw new ArgumentNullException(nameof(model));
      // Null results are dropped here, so later code can dereference Item2 freely. Null or empty
      // cases give a report with no members.
      List<ValueTuple<string, AnalysisResult>> results = (cases ?? Array.Empty<ValueTuple<string, AnalysisResult>>()).Where(c => c.Item2 != null).ToList();
      List<MemberDesignResult> members = new List<MemberDesignResult>();


      foreach (BeamElement b in model.LineElements.OfType<BeamElement>())
      {
        // Beams without a section property or catalogue section are skipped and never appear in
        // Members.
        if (!(b.Property is BeamSectionProperty bp) || bp.Section == null) continue;
        // Strength is resolved once per member and shared by every case, so only the forces differ
        // between cases.
        double strength = strengthOf != null ? strengthOf.Invoke(bp.Material) : BeamDesign.StrengthOf(bp.Material);
        bool axialOnly = b.BeamType == BeamType.Cable || b.BeamType == BeamType.Truss; // Cable/Truss carry no physical bending

        // which case drives this member's own combined ratio (its governing list is the one the report shows)
        BeamUtilisation? best = null;
        string governingCase = string.Empty;
        AnalysisResult? governingResult = null;

        foreach (ValueTuple<string, AnalysisResult> c in results)
        {
          string caseName = c.Item1;
          AnalysisResult ar = c.Item2;
          // A case with no end forces for this member is skipped. If no case has them, best stays
          // null and the member is left out of the report.
          if (!ar.MemberEndForces.TryGetValue(b.Id, out double[]? fEnd)) continue;
          BeamUtilisation? uCase = BeamUtilisationFor(model, ar, b, bp.Section, strength, axialOnly, units, fEnd);
          if (uCase == null) continue;
          // Strict greater-than keeps the earlier case on a tie, so the order of cases decides the
          // governing case when ratios are equal.
          if (best == null || uCase.Combined > best.Combined) { best = uCase; governingCase = caseName ?? string.Empty; governingResult = ar; }
        }
        // Members that no case could check are dropped, so Count can be lower than the number of
        // sectioned beams.
        if (best == null) continue;

        // EC3 flexural buckling per member, gathered from the governing case's result, imperfection factor 0.49.
        double[] gov = best.GoverningForces ?? new double[6]; // governing case's design forces (its worst station)
        // Once best is set, governingResult is set alongside it. Buckling therefore uses the same
        // case that supplied the design forces.
        BeamDesign.MemberBuckling eb = BeamDesign.GatherBuckling(b, governingResult ?? results[0].Item2, 1000.0);
        BucklingResult buck = BeamDesign.FlexuralBuckling(eb, bp.Section, strength, 0.49);

        // Utilisation ratios and the governing check come from the same case as the design forces,
        // so one row stays consistent with a single case.
        members.Add(new MemberDesignResult
        {
          ElementId = b.Id,
          Name = string.IsNullOrEmpty(b.Name) ? $"member {b.Id}" : b.Name,
          Type = b.BeamType,
          Section = bp.Section.StandardName ?? bp.Section.Designation ?? bp.Name,
          Material = bp.Material?.Name ?? string.Empty,
          DesignStrength = strength,
          Length = b.Length,
          N = gov[0], Vy = gov[1], Vz = gov[2], T = gov[3], My = gov[4], Mz = gov[5],
          Axial = best.Axial, BendingY = best.BendingY, BendingZ = best.BendingZ, Combined = best.Combined,
          Governing = best.Governing,
          GoverningCase = governingCase, YoungsModulus = eb.E,
          EffectiveLengthY = eb.LcrY, EffectiveLengthZ = eb.LcrZ, Buckling = buck
        });
      }

      // A single named case also counts as enveloped, matching the contract on Enveloped.
      bool enveloped = results.Count > 1 || results.Any(c => !string.IsNullOrEmpty(c.Item1));
      return new BeamDesignReport { ModelName = model.Name ?? string.Empty, Members = members, Enveloped = enveloped };
    }

    /// <summary>One member × one case. With a unit system given, this samples the member's
    /// <see cref="MemberForceDiagram"/> at 33 stations and checks every station, taking the worst. Otherwise it
    /// falls back to the case's member-end forces.</summary>
    private static BeamUtilisation? BeamUtilisationFor(StructuralModel model, AnalysisResult r, BeamElement b, CrossSection section, double strength, bool axialOnly, SolverUnits? units, double[] endForces)
    {
      if (units.HasValue)
      {
        MemberForceDiagram? d = MemberForceDiagram.Sample(model, r, b.Id, units.Value, BeamDesign.DefaultCheckStations);
        // If the diagram cannot be sampled, this falls through to the end-force check rather than
        // skipping the member.
        if (d != null) return BeamDesign.CheckMemberStations(b.Id, d.StationForces(), section, strength, axialOnly);
      }
      return BeamDesign.CheckMember(b.Id, endForces, section, strength, axialOnly);
    }
  }
}
