/*
 * Gathers every element's loads from the model, groups them by case name, and runs independent
 * checks that each add either an issue (printed with "!") or a softer note (printed with "–"). The
 * first load in each group stands for its case, so later checks see one nature per name even where
 * a group mixes natures. Those representative cases are then passed to the combination generator,
 * and everything is joined into one newline-separated report: a summary line, the issues or an
 * all-clear, the notes, a blank line, then up to 24 combination names.
 */
namespace Valdelio.Core.Loads;

using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.StructuralModels;

/// <summary>
/// Checks a model's load cases / combinations for the gaps and double counts the code's rules
/// assume you avoided — the same "is this setup even sensible?" review an engineer does before
/// trusting a combination table. Purely advisory: it reports, never changes the model.
/// </summary>
public static class LoadCaseChecker
{
    public static string Check(StructuralModel m, DesignCode code, bool includeSls)
    {
        if (m == null) return "No model.";
        List<Load> loads = m.Elements.SelectMany(e => e.Loads).ToList();
        // Returns early only when both element loads and free nodal loads are empty; a model with
        // only nodal loads carries on with zero cases.
        if (loads.Count == 0 && m.Loads.Count == 0) return "No loads.";

        // Grouping ignores case, so "Live" and "LIVE" merge into one group, matching how
        // combinations key their factors.
        var groups = loads.GroupBy(l => l.Case.Name, StringComparer.OrdinalIgnoreCase).ToList();
        List<LoadCase> cases = groups.Select(g => g.First().Case).ToList();
        var issues = new List<string>();
        var notes = new List<string>();

        // Same case name with two different natures.
        foreach (var g in groups)
        {
            var natures = g.Select(l => l.Case.Nature).Distinct().ToList();
            if (natures.Count > 1)
                issues.Add("Case '" + g.Key + "' holds loads of different natures (" +
                    string.Join(", ", natures) + ") — give them their own cases.");
        }

        // Looks only at each group's first load, so a group is listed whenever that load's nature
        // is Other, whatever the rest hold.
        var unassigned = groups.Where(g => g.First().Case.Nature == LoadNature.Other).Select(g => "'" + g.Key + "'").ToList();
        if (unassigned.Count > 0)
            issues.Add("No nature set on " + string.Join(", ", unassigned) +
                " — the combination rules can't classify them; set the load case's nature.");

        // A case counts as permanent by a Dead or SuperimposedDead nature, or by a self-weight
        // multiplier above zero.
        if (!cases.Any(c => c.Nature == LoadNature.Dead || c.Nature == LoadNature.SuperimposedDead || c.SelfWeightMultiplier > 0))
            issues.Add("No dead/self-weight case — every combination needs a permanent load.");

        // Gravity-type loads that push upward (positive Z).
        int upwardLoads = 0;
        var gravity = new[] { LoadNature.Dead, LoadNature.SuperimposedDead, LoadNature.Live, LoadNature.LiveRoof, LoadNature.LiveReducible, LoadNature.Snow };
        foreach (Load l in loads)
        {
            if (!gravity.Contains(l.Case.Nature)) continue;
            // A line load's start and end vectors are summed, so start Z = +2 with end Z = -1
            // gives +1 and counts as upward; load kinds not matched here give zero and never
            // count.
            Vector3 f =
                l is LineLoad ln ? ln.ForcePerLengthStart + ln.ForcePerLengthEnd
                : l is AreaVectorLoad av ? av.ForcePerArea
                : l is LoadPatch lp ? lp.ForcePerArea
                : Vector3.Zero;
            // The 1e-9 margin keeps round-off near zero from counting as upward.
            if (f.Z > 1e-9) upwardLoads++;
        }
        if (upwardLoads > 0)
            issues.Add(upwardLoads + " upward lateral pressure load(s) — check each has an enclosing element on the 'with' sign, or the combinations double-count.");

        // Fires only at exactly one case; zero or two or more wind cases add no note.
        if (cases.Count(c => c.Nature == LoadNature.Wind) == 1) notes.Add("Only one wind case — FR2 needs winds from the opposite directions too.");
        if (cases.Count(c => c.Nature == LoadNature.Seismic) == 1) notes.Add("Only one seismic case — FR2 needs seismic from the opposite direction too (and rho).");
        if (m.Loads.Count > 0) notes.Add(m.Loads.Count + " free nodal load(s) — these apply to every case; scope them only if that's intended.");

        var other = cases.Select(c => c.Nature).Distinct().Where(n => n == LoadNature.Thermal || n == LoadNature.Ice || n == LoadNature.Notional || n == LoadNature.Construction).ToList();
        if (other.Count > 0) notes.Add("Loads of nature " + string.Join(", ", other) + " found — confirm they're combined in the load combinations.");

        // The SLS flag goes to the generator twice, once inside the options and once as its own
        // argument.
        IReadOnlyList<LoadCombination> combos =
            LoadCombinationGenerator.Generate(code, null, cases, new EurocodeOptions { IncludeSls = includeSls }, includeSls);

        var info = new List<string>
        {
            cases.Count + " load case(s), " + loads.Count + " element load(s), " + CodeName(code) + "."
        };
        if (issues.Count == 0) info.Add("No load-case issues found.");
        else foreach (string s in issues) info.Add("! " + s);
        foreach (string n in notes) info.Add("– " + n);
        info.Add("");
        if (combos.Count == 0)
            info.Add("No combinations can be formed from these cases (a code needs at least a dead case, and wind/seismic cases to factor).");
        else
        {
            info.Add(combos.Count + " combination(s):");
            // The listing stops at 24 names; with 30 combinations it shows 24 and then "… and 6
            // more".
            foreach (LoadCombination c in combos.Take(24))
                info.Add("  " + c.Name);
            if (combos.Count > 24) info.Add("  … and " + (combos.Count - 24) + " more");
        }

        return string.Join("\n", info);
    }

    /// <summary>
    /// Any code not listed here falls to the EN 1990 label.
    /// </summary>
    private static string CodeName(DesignCode c) => c switch
    {
        DesignCode.Asce7 => "ASCE 7",
        DesignCode.Nbcc => "NBCC",
        DesignCode.AsNzs1170 => "AS/NZS 1170.0",
        _ => "EN 1990",
    };
}
