/*
 * Wraps an AnalysisData payload as Grasshopper goo so one solver run can pass between components.
 * IsValid needs both a model and a result. Duplicate and the copy constructor share the same
 * AnalysisData reference rather than copying it. ToString sums up the result's counts.
 */
using Grasshopper.Kernel.Types;

namespace Valdelio.Grasshopper.Components.Analysis;

/// <summary>
/// The solver's goo: wraps an <see cref="AnalysisData"/> payload — the solved model, the raw
/// analysis result, the unit system and an optional label.
/// </summary>
public sealed class GH_AnalysisResult : GH_Goo<AnalysisData>
{
    public GH_AnalysisResult()
    {
    }

    public GH_AnalysisResult(AnalysisData value)
    {
        Value = value;
    }

    public GH_AnalysisResult(GH_AnalysisResult other) => Value = other.Value;

    public override bool IsValid => Value?.Result != null && Value.Model != null;

    public override string TypeName => "Analysis Result";

    public override string TypeDescription => "A solved structural model with its analysis results";

    public override IGH_Goo Duplicate() => new GH_AnalysisResult(this);

    public override string ToString()
    {
        if (Value?.Result == null)
            return "Analysis Result — (no result)";

        var result = Value.Result;
        var label = string.IsNullOrEmpty(Value.Label) ? "solved" : $"'{Value.Label}'";
        // An empty label shows as "solved". For example, label "Bay A" with 12 displacements reads
        // "'Bay A', 12 nodes, …".
        return $"Analysis Result — {label}, {result.Displacements.Count} nodes, " +
               $"{result.Reactions.Count} anchorages, {result.MemberEndForces.Count} members, " +
               $"{result.EquationCount} equations";
    }
}
