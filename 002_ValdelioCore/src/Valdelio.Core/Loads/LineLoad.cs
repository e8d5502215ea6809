namespace Valdelio.Core.Loads;

using Valdelio.Core.Geometry;

/// <summary>
/// A force per length along a beam, uniform or varying linearly between two
/// relative positions (0 = start, 1 = end).
/// </summary>
public sealed class LineLoad : Load
{
    public LineLoad(LoadCase loadCase, Vector3 forcePerLength, LoadAxes axes)
        : this(loadCase, forcePerLength, forcePerLength, 0.0, 1.0, axes)
    {
    }

    public LineLoad(LoadCase loadCase, Vector3 forcePerLengthStart, Vector3 forcePerLengthEnd,
        double startPosition, double endPosition, LoadAxes axes) : base(loadCase)
    {
        ForcePerLengthStart = forcePerLengthStart;
        ForcePerLengthEnd = forcePerLengthEnd;
        StartPosition = startPosition;
        EndPosition = endPosition;
        Axes = axes;
    }

    public Vector3 ForcePerLengthStart { get; }
    public Vector3 ForcePerLengthEnd { get; }
    public double StartPosition { get; }
    public double EndPosition { get; }
    public LoadAxes Axes { get; }

    // Number of arrows a preview draws along the beam.
    public int DisplayDivisions { get; set; } = 1;

    public bool IsUniform => ForcePerLengthStart.Equals(ForcePerLengthEnd) && StartPosition == 0.0 && EndPosition == 1.0;

    public override string Summary() => IsUniform
        ? $"LineLoad {ForcePerLengthStart} {Axes} '{CaseName}'"
        : $"LineLoad {ForcePerLengthStart}..{ForcePerLengthEnd} [{StartPosition}..{EndPosition}] {Axes} '{CaseName}'";
}
