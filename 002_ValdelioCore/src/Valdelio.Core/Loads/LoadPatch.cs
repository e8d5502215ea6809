namespace Valdelio.Core.Loads;

using Valdelio.Core.Geometry;

/// <summary>
/// An area (patch) load: a force per area, spread as set by <see cref="LoadPatchDistribution"/>.
/// </summary>
public sealed class LoadPatch : Load
{
    private readonly Vector3 _forcePerArea;
    private readonly LoadPatchDistribution _distribution;

    /// <summary>
    /// Distribution defaults to TwoWay. LoadCaseChecker counts a gravity-nature patch as upward
    /// when ForcePerArea.Z is positive.
    /// </summary>
    public LoadPatch(LoadCase loadCase, Vector3 forcePerArea,
        LoadPatchDistribution distribution = LoadPatchDistribution.TwoWay) : base(loadCase)
    {
        _forcePerArea = forcePerArea;
        _distribution = distribution;
    }

    public Vector3 ForcePerArea => _forcePerArea;
    public LoadPatchDistribution Distribution => _distribution;

    /// <summary>
    /// CaseName comes from the Load base, built from loadCase.
    /// </summary>
    public override string Summary() =>
        $"LoadPatch {ForcePerArea} {Distribution} '{CaseName}'";
}
