/*
 * Expands a list of user-given tokens into a case-insensitive set of IFC type names. A token that
 * matches a key in the Groups table is replaced by all of that group's types. Any other token is
 * upper-cased and given a fixed prefix if it lacks one. Groups is built once as a static table
 * with a case-insensitive comparer, and Resolve only reads it.
 */
using System;
using System.Collections.Generic;

namespace Valdelio.Core.Ifc
{
    public static class IfcExcludeGroups
    {
        /// <summary>
        /// Category-token → IFC type expansion (tokens not listed here are taken as a literal
        /// IFC type).
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string[]> Groups =
            new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
            {
                [f.kj.fkx()] = new[] { f.kj.fku(), f.kj.fkv(), f.kj.fky() },
                [f.kj.fkz()] = new[] { f.kj.fla(), f.kj.flb(), f.kj.flc(), f.kj.fld(), f.kj.fle() },
                [f.kj.flf()] = new[] { f.kj.flg() },
                [f.kj.flh()] = new[] { f.kj.fli(), f.kj.flj(), f.kj.flk() },
                [f.kj.fll()] = new[] { f.kj.flm(), f.kj.fln(), f.kj.flo(), f.kj.flp(), f.kj.flq(), f.kj.flr(), f.kj.fls(), f.kj.flt(), f.kj.flu() },
                [f.kj.flv()] = new[] { f.kj.flw() },
                [f.kj.flx()] = new[] { f.kj.fly() },
                [f.kj.flz()] = new[] { f.kj.fma(), f.kj.fmb() },
                [f.kj.fmc()] = new[] { f.kj.fmd() },
                [f.kj.dro()] = new[] { f.kj.fme() },
                [f.kj.fmf()] = new[] { f.kj.fmg() },
                [f.kj.fmh()] = new[] { f.kj.fmi() },
                [f.kj.fmj()] = new[] { f.kj.fmk() },
                [f.kj.fml()] = new[] { f.kj.fmm() },
                [f.kj.fmn()] = new[] { f.kj.fmo(), f.kj.fmp(), f.kj.fmq(), f.kj.fmr() },
                [f.kj.fms()] = new[] { f.kj.fmt(), f.kj.fmu() },
                [f.kj.fmv()] = new[] { f.kj.fli(), f.kj.flj() },
                [f.kj.fmw()] = new[] { f.kj.fmx(), f.kj.fmy() },
            };

        /// <summary>Normalises a mixed list of group names / literal IFC type names into a set of upper-case IFC types.</summary>
        public static HashSet<string> Resolve(IEnumerable<string> tokens)
        {
            // The set ignores case, so a type reached through two groups, or through a group and
            // again as a literal, is kept once.
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // A null token list gives an empty set instead of throwing.
            if (tokens == null) return set;
            foreach (var raw in tokens)
            {
                // Null, empty and whitespace-only entries add nothing.
                if (string.IsNullOrWhiteSpace(raw)) continue;
                var t = raw.Trim();
                // The lookup uses the trimmed token, and the dictionary comparer ignores case, so
                // any casing of a group key still matches.
                if (Groups.TryGetValue(t, out var ifcTypes))
                    foreach (var x in ifcTypes) set.Add(x);
                else
                {
                    var up = t.ToUpperInvariant();
                    // The prefix check is ordinal and case-sensitive, which works because the
                    // token was upper-cased first. A token that already carries the prefix is not
                    // prefixed a second time.
                    if (!up.StartsWith(f.kj.fkw(), StringComparison.Ordinal)) up = f.kj.fkw() + up;
                    set.Add(up);
                }
            }
            return set;
        }
    }
}
