namespace Valdelio.Core.Loads;

/// <summary>
/// One load case — the tag a <see cref="Load"/> belongs to, and the row a <see cref="LoadCombination"/>
/// factors. The combination generator forms design combinations from these.
///
/// <para>A read-only struct: pure data, never mutated. <see cref="LoadCaseNaming"/> fills in a
/// <see cref="LoadNature"/> from a case name.</para>
/// </summary>
public readonly struct LoadCase
{
    /// <summary>
    /// A default(LoadCase) bypasses the constructor, so its Name and Description are null rather
    /// than empty.
    /// </summary>
    private readonly string _name;
    private readonly LoadNature _nature;
    private readonly LoadCaseType _type;
    private readonly double _selfWeightMultiplier;
    private readonly string _description;

    /// <summary>
    /// The defaults give a linear-static case of nature Other with no self-weight. LoadCaseChecker
    /// reports Other as an unclassified case.
    /// </summary>
    public LoadCase(
        string name,
        LoadNature nature = LoadNature.Other,
        LoadCaseType type = LoadCaseType.LinearStatic,
        double selfWeightMultiplier = 0,
        string description = "")
    {
        // Null becomes empty so Name never returns null. Loads and combinations key on this
        // string.
        _name = name ?? string.Empty;
        _nature = nature;
        _type = type;
        _selfWeightMultiplier = selfWeightMultiplier;
        _description = description ?? string.Empty;
    }

    /// <summary>The identifier loads and combinations refer to, and what the reports show.</summary>
    public string Name => _name;

    /// <summary>Drives the combination rules (live vs wind vs seismic ...) that code provides.</summary>
    public LoadNature Nature => _nature;

    public LoadCaseType Type => _type;

    /// <summary>
    /// The self-weight multiplier this case carries; above zero, the case counts as a permanent load.
    /// </summary>
    public double SelfWeightMultiplier => _selfWeightMultiplier;

    public string Description => _description;

    public override string ToString() => $"{Name} ({Nature})";
}
