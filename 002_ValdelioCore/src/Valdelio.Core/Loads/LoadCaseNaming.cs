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
    private static readonly (LoadNature Nature, string[] Names, string[] Keywords)[] Rules =
    {
        (LoadNature.SuperimposedDead,
            new[] { "name-sdl-1", "name-sdl-2", "name-sdl-3" },
            new[] { "key-sdl-1", "key-sdl-2", "key-sdl-3" }),
        (LoadNature.Dead,
            new[] { "name-dead1-1", "name-dead1-2", "name-dead1-3", "name-dead1-4" },
            new[] { "key-dead1-1", "key-dead1-2" }),
        (LoadNature.Dead,
            new[] { "name-dead2-1" },
            new[] { "key-dead2-1", "key-dead2-2", "key-dead2-3", "key-dead2-4" }),
        (LoadNature.LiveRoof,
            new[] { "name-liveroof-1", "name-liveroof-2", "name-liveroof-3" },
            new[] { "key-liveroof-1", "key-liveroof-2", "key-liveroof-3" }),
        (LoadNature.Live,
            new[] { "name-live-1", "name-live-2", "name-live-3", "name-live-4", "name-live-5" },
            new[] { "key-live-1", "key-live-2", "key-live-3" }),
        (LoadNature.Wind,
            new[] { "name-wind-1", "name-wind-2", "name-wind-3" },
            new[] { "key-wind-1" }),
        (LoadNature.Seismic,
            new[] { "name-seismic-1", "name-seismic-2", "name-seismic-3", "name-seismic-4", "name-seismic-5", "name-seismic-6", "name-seismic-7" },
            new[] { "key-seismic-1", "key-seismic-2", "key-seismic-3", "key-seismic-4" }),
        (LoadNature.Snow,
            new[] { "name-snow-1", "name-snow-2", "name-snow-3" },
            new[] { "key-snow-1" }),
        (LoadNature.Rain,
            new[] { "name-rain-1" },
            new[] { "key-rain-1" }),
        (LoadNature.Ice,
            new[] { "name-ice-1" },
            new[] { "key-ice-1" }),
        (LoadNature.Soil,
            new[] { "name-soil-1", "name-soil-2" },
            new[] { "key-soil-1", "key-soil-2", "key-soil-3" }),
        (LoadNature.Hydrostatic,
            new[] { "name-hydrostatic-1" },
            new[] { "key-hydrostatic-1", "key-hydrostatic-2", "key-hydrostatic-3", "key-hydrostatic-4" }),
        (LoadNature.Thermal,
            new[] { "name-thermal-1", "name-thermal-2" },
            new[] { "key-thermal-1", "key-thermal-2", "key-thermal-3" }),
        (LoadNature.Prestress,
            new[] { "name-prestress-1", "name-prestress-2", "name-prestress-3" },
            new[] { "key-prestress-1", "key-prestress-2", "key-prestress-3" }),
        (LoadNature.Notional,
            new[] { "name-notional-1" },
            new[] { "key-notional-1" }),
        (LoadNature.Construction,
            Array.Empty<string>(),
            new[] { "key-construction-1", "key-construction-2", "key-construction-3" }),
    };

    /// <summary>
    /// Builds a <see cref="LoadCase"/> from a name, wholly default except the inferred nature:
    /// linear-static, no self-weight multiplier, empty description. Blank or null names become "(unnamed)".
    /// </summary>
    public static LoadCase FromName(string name)
    {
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
        string s = n.ToLowerInvariant();
        // whole-word tokens: the exact alphabetic runs in the original name, matched case-insensitively
        System.Collections.Generic.HashSet<string> words = WordTokens(n);

        foreach ((LoadNature nature, string[] names, string[] keys) in Rules)
        {
            bool byName = System.Linq.Enumerable.Any(names, w => words.Contains(w));
            bool byKeyword = System.Linq.Enumerable.Any(keys, k => s.Contains(k));
            if (byName || byKeyword) return nature;
        }
        return LoadNature.Other;
    }

    /// <summary>Every maximal alphabetic run in <paramref name="s"/>, original case, in a case-insensitive set (no regex).</summary>
    private static System.Collections.Generic.HashSet<string> WordTokens(string s)
    {
        var set = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
        int i = 0;
        while (i < s.Length)
        {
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
