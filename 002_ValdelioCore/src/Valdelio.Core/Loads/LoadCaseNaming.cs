namespace Valdelio.Core.Loads;

using System;

/// <summary>
/// Infers a sensible <see cref="LoadNature"/> from a load-case name when assigning cases to
/// combinations / display — so an engineer who types a case name gets a case the combination
/// engine recognizes without filling in a picker first.
///
/// <para>Matching is a whole-word test plus a substring test against a word set and a keyword
/// set per nature; no regex is used.</para>
/// </summary>
public static class LoadCaseNaming
{
    /// <summary>
    /// Rule order is significant because the first match wins. SuperimposedDead precedes Dead, so
    /// "superimposed dead" is not taken by the "dead" keyword. LiveRoof precedes Live for "roof
    /// live". Keywords must be lowercase, since they are searched in the lowercased name.
    /// </summary>
    private static readonly (LoadNature Nature, string[] Names, string[] Keywords)[] Rules =
    {
        (LoadNature.SuperimposedDead,
            new[] { "SDL", "SIDL", "SD" },
            new[] { "superimposed", "super imposed", "finish" }),
        (LoadNature.Dead,
            new[] { "D", "DL", "G", "SW" },
            new[] { "dead", "self" }),
        (LoadNature.Dead,
            new[] { "Gk" },
            new[] { "permanent", "weight", "cladding", "facade" }),
        (LoadNature.LiveRoof,
            new[] { "LR", "RLL", "RL" },
            new[] { "roof live", "roof imposed", "maintenance" }),
        (LoadNature.Live,
            new[] { "L", "LL", "Q", "Qk", "IL" },
            new[] { "live", "imposed", "occupancy" }),
        (LoadNature.Wind,
            new[] { "W", "WL", "Wk" },
            new[] { "wind" }),
        (LoadNature.Seismic,
            new[] { "E", "EQ", "EQX", "EQY", "EX", "EY", "EZ" },
            new[] { "seismic", "earthquake", "spectrum", "ground motion" }),
        (LoadNature.Snow,
            new[] { "S", "SL", "Sk" },
            new[] { "snow" }),
        (LoadNature.Rain,
            new[] { "R" },
            new[] { "rain" }),
        (LoadNature.Ice,
            new[] { "ice" },
            new[] { "icing" }),
        (LoadNature.Soil,
            new[] { "H", "EH" },
            new[] { "soil", "earth pressure", "backfill" }),
        (LoadNature.Hydrostatic,
            new[] { "F" },
            new[] { "water", "hydrostatic", "fluid", "buoyancy" }),
        (LoadNature.Thermal,
            new[] { "T", "TEMP" },
            new[] { "thermal", "temperature", "shrinkage" }),
        (LoadNature.Prestress,
            new[] { "P", "PT", "PS" },
            new[] { "prestress", "post-tension", "tendon" }),
        (LoadNature.Notional,
            new[] { "N" },
            new[] { "notional" }),
        (LoadNature.Construction,
            Array.Empty<string>(),
            new[] { "construction", "erection", "temporary" }),
    };

    /// <summary>
    /// Builds a <see cref="LoadCase"/> from a name, wholly default except the inferred nature:
    /// linear-static, no self-weight multiplier, empty description. Blank or null names become "(unnamed)".
    /// </summary>
    public static LoadCase FromName(string name)
    {
        // Infer receives the untrimmed name and trims it itself.
        string n = name ?? string.Empty;
        return new LoadCase(
            string.IsNullOrWhiteSpace(n) ? "(unnamed)" : n.Trim(),
            Infer(n),
            LoadCaseType.LinearStatic);
    }

    /// <summary>
    /// Maps a load-case name to the <see cref="LoadNature"/> that best classifies it, or
    /// <see cref="LoadNature.Other"/> when nothing recognizable matches. Null/empty names are Other.
    ///
    /// <para>Matching is twofold:
    /// <list type="number">
    /// <item><b>whole-word:</b> the name is split into its maximal alphabetic runs and each whole run
    /// is looked up, case-insensitively, in the rule's word list. This is what catches short tokens
    /// that a substring test would mis-hit.</item>
    /// <item><b>keyword substring:</b> the lowercased name is searched for each of the rule's keywords,
    /// so longer phrases keep classifying.</item>
    /// </list>
    /// Rules are checked in order — superimposed dead, dead, live roof, live, wind, seismic, snow,
    /// rain, ice, soil, hydrostatic, thermal, prestress, notional, construction — and the first
    /// rule that matches either way wins.</para></summary>
    public static LoadNature Infer(string name)
    {
        string n = (name ?? string.Empty).Trim();
        if (n.Length == 0) return LoadNature.Other;
        // Invariant lowering keeps the keyword test independent of the current culture.
        string s = n.ToLowerInvariant();
        // whole-word tokens: the exact alphabetic runs in the original name, matched case-insensitively
        System.Collections.Generic.HashSet<string> words = WordTokens(n);

        foreach ((LoadNature nature, string[] names, string[] keys) in Rules)
        {
            // Tokens are whole alphabetic runs, so digits and punctuation split them. "EQ1" yields
            // "EQ" (Seismic) and "L2" yields "L" (Live), but "DLX" matches no name.
            bool byName = System.Linq.Enumerable.Any(names, w => words.Contains(w));
            // Any occurrence counts, e.g. "Snow drift" is Snow and "Wind 0deg" is Wind.
            bool byKeyword = System.Linq.Enumerable.Any(keys, k => s.Contains(k));
            if (byName || byKeyword) return nature;
        }
        return LoadNature.Other;
    }

    /// <summary>Every maximal alphabetic run in <paramref name="s"/>, original case, in a case-insensitive set (no regex).</summary>
    private static System.Collections.Generic.HashSet<string> WordTokens(string s)
    {
        // Ordinal ignore-case, so "dl" and "Dl" both hit "DL".
        var set = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
        int i = 0;
        while (i < s.Length)
        {
            // char.IsLetter includes non-ASCII letters, so accented words stay one run.
            if (char.IsLetter(s[i]))
            {
                int j = i + 1;
                while (j < s.Length && char.IsLetter(s[j])) j++;
                set.Add(s.Substring(i, j - i));
                i = j;
            }
            else
            {
                i++;
            }
        }
        return set;
    }
}
