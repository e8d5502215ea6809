namespace Valdelio.Core.Loads;

using System;
using System.Collections.Generic;

/// <summary>
/// One load combination — a named row of load-case factors plus how it combines. Factors are
/// keyed by <see cref="LoadCase.Name"/>; <see cref="FactorOf"/> gives the factor for a case.
/// </summary>
public sealed class LoadCombination
{
    // The factors dictionary is filled by copy in the ctor and exposed read-only.
    private readonly Dictionary<string, double> _factors;
    private readonly string _name;
    private readonly LoadCombinationType _type;

    /// <summary>
    /// A null name becomes empty, and null factors give an empty combination.
    /// </summary>
    public LoadCombination(
        string name,
        IReadOnlyDictionary<string, double> factors,
        LoadCombinationType type = LoadCombinationType.LinearAdd)
    {
        _name = name ?? string.Empty;
        _type = type;
        // case-insensitive key match — "Live" and "LIVE" name the same case
        _factors = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        // The factors are copied, so later edits to the caller's map don't reach this combination.
        // Keys differing only in case collapse, and the later one enumerated wins.
        if (factors != null)
            foreach (KeyValuePair<string, double> kv in factors)
                _factors[kv.Key] = kv.Value;
    }

    public string Name => _name;
    public LoadCombinationType Type => _type;

    /// <summary>
    /// Case name to linear factor — cases absent from the dictionary don't participate
    /// (equivalent to a factor of 0). The dictionary is built in the constructor from the caller's
    /// map and exposed only through the read-only interface; its keys match case-insensitively.
    /// </summary>
    public IReadOnlyDictionary<string, double> Factors => _factors;

    /// <summary>
    /// The linear factor this combination assigns to the named load case, or <c>0</c> when the
    /// case isn't in the combination (see <see cref="Factors"/>).
    /// </summary>
    public double FactorOf(string loadCaseName) =>
        loadCaseName != null && _factors.TryGetValue(loadCaseName, out double f) ? f : 0;

    /// <summary>
    /// The count includes any zero factors the caller passed explicitly.
    /// </summary>
    public override string ToString() => $"{Name} ({_factors.Count} cases)";
}
