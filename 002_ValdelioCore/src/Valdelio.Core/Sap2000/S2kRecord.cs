using System;
using System.Collections.Generic;
using System.Globalization;

namespace Valdelio.Core.Sap2000;

/// <summary>
/// One record's fields, keyed case-insensitively.
/// </summary>
public sealed class S2kRecord
{
    /// <summary>
    /// The record's fields by key (case-insensitive).
    /// </summary>
    public IReadOnlyDictionary<string, string> Fields { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The cast holds because Fields is always the dictionary created by its initializer. A
    /// repeated key overwrites the earlier value, last one wins, and keeps the casing of its first
    /// insertion.
    /// </summary>
    internal void Set(string key, string value) => ((Dictionary<string, string>)Fields)[key] = value;

    /// <summary>Field value, or <see langword="null"/> when absent.</summary>
    public string? GetString(string key) => Fields.TryGetValue(key, out var v) ? v : null;

    /// <summary>Culture-invariant double parse of the field, or <see langword="null"/>.</summary>
    public double? GetDouble(string key) =>
        Fields.TryGetValue(key, out var v) &&
        double.TryParse(v, NumberStyles.Any, CultureInfo.InvariantCulture, out var d)
            ? d
            : null;

    /// <summary>True when the field is present and equals <c>Yes</c> (case-insensitive).</summary>
    public bool IsYes(string key) =>
        Fields.TryGetValue(key, out var v) && string.Equals(v, "Yes", StringComparison.OrdinalIgnoreCase);
}
