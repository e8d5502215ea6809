namespace Valdelio.Core.Connectors.Strand7;
using System.Collections.Generic;
using Valdelio.Core.Loads;

/// <summary>
/// Optional extensions to the Strand7 writer.
/// </summary>
public sealed class Strand7WriteOptions
{
    /// <summary>Metres per one model length unit (e.g. 1e-3 for millimetres).</summary>
    public double ModelLengthToMetres { get; set; } = 1.0;
    /// <summary>Load combinations.</summary>
    public List<LoadCombination> Combinations { get; } = new();
    /// <summary>Stages as comma-separated text.</summary>
    public string StagesCsv { get; set; }
}
