using Valdelio.Core.Analysis;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Grasshopper.Components.Analysis;

/// <summary>
/// The payload of a solver run: the solved <see cref="StructuralModel"/>, the raw
/// <see cref="AnalysisResult"/>, the unit system of the solve, and an optional label.
/// </summary>
public sealed class AnalysisData
{
    private readonly StructuralModel _model;
    private readonly AnalysisResult _result;
    private readonly SolverUnits _units;
    private readonly string _label;

    /// <summary>
    /// Null model or result is not rejected here; the goo's IsValid reports it instead.
    /// </summary>
    public AnalysisData(StructuralModel model, AnalysisResult result, SolverUnits units, string label)
    {
        _model = model;
        _result = result;
        _units = units;
        // A null label is stored as empty, so Label never returns null.
        _label = label ?? string.Empty;
    }

    public StructuralModel Model => _model;
    public AnalysisResult Result => _result;
    public SolverUnits Units => _units;
    public string Label => _label;
}
