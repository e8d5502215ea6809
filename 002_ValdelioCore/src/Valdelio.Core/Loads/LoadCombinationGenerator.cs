/*
 * Turns a list of basic load cases into named linear-add load combinations for one of several
 * design codes. Generate groups the cases by nature into CaseSets. It then calls a per-code
 * builder that appends combinations in order to one list, optionally followed by the matching SLS
 * builder. Every builder goes through Add, which gives one factor per case, skips empty or
 * zero-factor terms and drops any combination left with no cases, so missing natures simply shrink
 * the set. AddEach, AddPerCase and AddNumbered expand one combination into lettered variants: one
 * per option, per case or per leading action.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Valdelio.Core.Loads
{
    /// <summary>
    /// Additional Eurocode parameters: Gamma_G split into Gamma_G_sup/inf
    /// (EN 1990 §6.4.3.2 Eq. 6.10a/b), psi factors, choice of Expression
    /// 6.10 vs 6.10a/b and ULS-only vs ULS+SLS.
    /// </summary>
    public sealed class EurocodeOptions
    {
        // Defaults: Gamma_G = 1.35, Gamma_Q = 1.5, xi = 0.85, Annex A1 psi values.
        public double GammaGSup { get; set; } = 1.35;
        /// <summary>
        /// Used only for the "(G inf)" wind combination; every other Eurocode permanent term uses
        /// GammaGSup, scaled by Xi in 6.10b.
        /// </summary>
        public double GammaGInf { get; set; } = 1.0;
        public double GammaQ { get; set; } = 1.5;
        /// <summary>
        /// Multiplies GammaGSup in Expression 6.10b only, giving 0.85 × 1.35 = 1.1475 on the
        /// permanent cases by default.
        /// </summary>
        public double Xi { get; set; } = 0.85;
        /// <summary>
        /// Each psi0 scales GammaQ for a companion action, e.g. imposed as companion gets 1.5 × 0.7
        /// = 1.05; in 6.10a it also scales the leading action.
        /// </summary>
        public double Psi0Imposed { get; set; } = 0.7;
        public double Psi0Wind { get; set; } = 0.6;
        public double Psi0Snow { get; set; } = 0.5;
        /// <summary>Use the a/b method (Expressions 6.10a/6.10b) instead of
        /// Expression 6.10.</summary>
        public bool UseSixTenAB { get; set; }
        /// <summary>Also generate the SLS (characteristic/frequent/quasi-
        /// permanent) sets.</summary>
        public bool IncludeSls { get; set; }
        /// <summary>
        /// Psi1 and Psi2 are the factors on the SLS leading action in the frequent and
        /// quasi-permanent combinations; a zero psi makes Add drop that term.
        /// </summary>
        public double Psi1Imposed { get; set; } = 0.5;
        public double Psi2Imposed { get; set; } = 0.3;
        // EN 1990 Table A1.1: wind, and snow at sites up to 1000 m.
        public double Psi1Wind { get; set; } = 0.2;
        public double Psi2Wind { get; set; } = 0.0;
        public double Psi1Snow { get; set; } = 0.2;
        public double Psi2Snow { get; set; } = 0.0;
    }

    /// <summary>
    /// Generates load-combination sets per design code from a list of basic
    /// (non-combination) load cases.
    /// </summary>
    public static class LoadCombinationGenerator
    {
        /// <summary>Generates the combination sets of the chosen code from
        /// a list of basic load cases.</summary>
        public static IReadOnlyList<LoadCombination> Generate(DesignCode code, string version,
            IReadOnlyList<LoadCase> cases, EurocodeOptions ec = null, bool includeSls = false)
        {
            // A null list is treated as empty; every set is then empty and each builder only adds
            // combinations holding some case, so the result is an empty list.
            var s = new CaseSets(cases ?? Array.Empty<LoadCase>());
            switch (code)
            {
                case DesignCode.Nbcc:
                {
                    var list = NbccUlsSet(s);
                    if (includeSls) NbccSlsSet(list, s);
                    return list;
                }
                case DesignCode.AsNzs1170:
                {
                    var list = AsnzsUlsSet(s);
                    if (includeSls) AsnzsSlsSet(list, s);
                    return list;
                }
                // When ec is supplied it is used as is, so includeSls and version affect this
                // branch only through the default options built here.
                case DesignCode.Eurocode:
                case DesignCode.None:
                case DesignCode.Eurocode0_336:
                case DesignCode.Eurocode0_NorwayNA:
                    // EN 1990 presets: the Norwegian annex takes 6.10a/6.10b with xi = 0.89; a version naming 6.10a takes them too.
                    return EurocodeSets(s, ec ?? new EurocodeOptions
                    {
                        UseSixTenAB = code == DesignCode.Eurocode0_NorwayNA || (version ?? "").Contains("6.10a"),
                        Xi = code == DesignCode.Eurocode0_NorwayNA ? 0.89 : 0.85,
                        IncludeSls = includeSls,
                    });
                // ASCE 7 and any unlisted code fall through to the ACI strength set.
                case DesignCode.Asce7:
                default:
                {
                    var list = AciSet(s, AciWindFactor(version));
                    if (includeSls) AciServiceSet(list, s);
                    return list;
                }
            }
        }

        // Wind factor of the ACI set: 1.6 for versions carrying the marker,
        // 1.0 otherwise.
        private static double AciWindFactor(string version)
        {
            var v = version ?? string.Empty;
            // string.Contains is an ordinal, case-sensitive test, so a version such as "aci318-19"
            // yields 1.0.
            return v.Contains("ACI318-19") ? 1.6 : 1.0;
        }

        /// <summary>
        /// Shorthand used by every builder; the suffix becomes the term's label in the combination
        /// name.
        /// </summary>
        private static Term T(double f, List<LoadCase> cs, string suf) => new Term(f, cs, suf);

        private static void Add(List<LoadCombination> list, string name,
            params Term[] terms)
        {
            // Keyed case-insensitively by case name. If two terms carry cases whose names match
            // ignoring case, the later factor overwrites the earlier one, while the name still
            // lists both labels.
            var values = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            var parts = new List<string>();
            foreach (var term in terms)
            {
                // A default Term (null cases, factor 0), an empty nature list or a zero factor
                // adds nothing, not even a label. This is how a companion that found no case and a
                // zero psi factor disappear.
                if (term.Cases == null || term.Cases.Count == 0 || term.Factor == 0)
                    continue;
                foreach (var c in term.Cases)
                    values[c.Name] = term.Factor;
                // One label per term, not per case: T(1.2, Perm, "_GGS") and T(1.5, Imposed, "_Q")
                // name the combination "ULS2 1.2_GGS + 1.5_Q", however many cases each list holds.
                parts.Add(Factor(term.Factor, term.Suffix));
            }
            if (values.Count == 0)
                return; // e.g. combinations without any case of that nature
            list.Add(new LoadCombination(name + " " + string.Join(" + ", parts), values,
                LoadCombinationType.LinearAdd));
        }

        /// <summary>One term per non-empty option, all at the same
        /// factor.</summary>
        private static List<Term> WithOption(double lead, params ValueTuple<List<LoadCase>, string>[] options)
        {
            var list = new List<Term>();
            foreach (var o in options)
            {
                // Empty options are dropped here, so AddEach letters only options that exist: NBCC
                // ULS2 with snow but no wind stays unlettered.
                if (o.Item1 != null && o.Item1.Count > 0)
                    list.Add(T(lead, o.Item1, o.Item2));
            }
            return list;
        }

        private static string FormatNumber(double v) => v.ToString("G", CultureInfo.InvariantCulture);
        /// <summary>
        /// A factor within 1e-9 of 1 is omitted, so T(1, Wind, "_WIND") is labelled just "_WIND".
        /// </summary>
        private static string Factor(double f, string suffix) =>
            (Math.Abs(f - 1.0) < 1e-9 ? "" : FormatNumber(f)) + suffix;

        /// <summary>Adds the combination once per option term (lettered when
        /// there are several), or once without any option when there are none.</summary>
        private static void AddEach(List<LoadCombination> list, string name, Term[] head,
            List<Term> options, params Term[] tail)
        {
            if (options == null || options.Count == 0)
            {
                Add(list, name, head.Concat(tail).ToArray());
                return;
            }
            // A single option keeps the bare name; NBCC ULS2 with snow and wind cases gives ULS2a
            // with 0.5_SNOW and ULS2b with 0.4_WIND.
            bool lettered = options.Count > 1;
            int index = 0;
            foreach (var option in options)
            {
                // The option sits between head and tail, and each variant carries exactly one
                // option, so options never appear together.
                var terms = head.Concat(new[] { option }).Concat(tail).ToArray();
                Add(list, name + (lettered ? Letters(index) : ""), terms);
                index++;
            }
        }

        /// <summary>Adds the combination once per case of the given list
        /// (lettered and suffixed with the case name when there are several).</summary>
        private static void AddPerCase(List<LoadCombination> list, string name, List<LoadCase> cases,
            double factor, string suffix, Term[] head)
        {
            if (cases == null || cases.Count == 0)
                return;
            bool lettered = cases.Count > 1;
            int index = 0;
            foreach (var c in cases)
            {
                // With several cases each term is labelled by its case name: wind cases W1 and W2
                // give "ULS4a ... + 1.4W1" and "ULS4b ... + 1.4W2". A single case keeps the
                // generic suffix.
                string label = lettered ? c.Name : suffix;
                // Each variant holds one case of the list, whereas the head terms carry all of
                // their cases.
                var terms = head.Concat(new[] { T(factor, new List<LoadCase> { c }, label) }).ToArray();
                Add(list, name + (lettered ? Letters(index) : ""), terms);
                index++;
            }
        }

        /// <summary>Adds a numbered combination, lettered by the index of the
        /// leading action; the number advances after the last one.</summary>
        private static void AddNumbered(List<LoadCombination> list, ref int number, int index, int count,
            Term[] terms)
        {
            bool lettered = count > 1;
            Add(list, "ULS" + number.ToString() + (lettered ? Letters(index) : ""), terms);
            // Callers pass index 0..count-1 in order, so all leading actions share one number and
            // differ by letter. Three actions give ULS1a, ULS1b, ULS1c and leave number at 2; a
            // single action gives ULS1.
            if (index == count - 1)
                number = number + 1;
        }

        // 0 -> "a", 25 -> "z", 26 -> "aa", ...
        private static string Letters(int index)
        {
            var sb = new StringBuilder();
            // Bijective base 26: decrementing before each digit removes the zero digit. Index 27:
            // n = 28, n-- gives 27, 27 % 26 = 1 → 'b', n = 27 / 26 = 1; n-- gives 0 → 'a'; the
            // result is "ab".
            for (int n = index + 1; n > 0; n /= 26)
            {
                n--;
                sb.Insert(0, (char)('a' + n % 26));
            }
            return sb.ToString();
        }

        // =================================================================
        // Eurocode - EN 1990 Expression 6.10 or 6.10a/b, one leading
        // variable action at a time, companions at psi0.
        // =================================================================
        private static List<LoadCombination> EurocodeSets(CaseSets s, EurocodeOptions ec)
        {
            var list = new List<LoadCombination>();
            // Variable actions in fixed order imposed, snow, wind; position k sets the letter, so
            // with imposed and wind only, imposed is a and wind is b.
            var vars = new List<(List<LoadCase> Cases, string Suffix, double Psi0)>();
            if (s.Imposed.Count > 0)
                vars.Add((s.Imposed, "_Q", ec.Psi0Imposed));
            if (s.Snow.Count > 0)
                vars.Add((s.Snow, "_SNOW", ec.Psi0Snow));
            if (s.Wind.Count > 0)
                vars.Add((s.Wind, "_WIND", ec.Psi0Wind));

            int number = 1;
            // With no variable action only the permanent cases at GammaGSup remain; if those are
            // empty too, Add drops the combination.
            if (vars.Count == 0)
            {
                Add(list, "ULS1", T(ec.GammaGSup, s.Perm, "_GGS"));
                return EurocodeSlsSet(list, s, ec);
            }

            for (int k = 0; k < vars.Count; k++)
            {
                var lead = vars[k];
                // Every other present action joins as a companion at GammaQ × its own psi0.
                var others = vars.Where((_, j) => j != k).ToList();
                if (!ec.UseSixTenAB)
                {
                    // With defaults, imposed leading and snow present: 1.35 on permanent, 1.5 on
                    // imposed, 1.5 × 0.5 = 0.75 on snow.
                    var terms = new List<Term> { T(ec.GammaGSup, s.Perm, "_GGS"), T(ec.GammaQ, lead.Cases, lead.Suffix) };
                    foreach (var o in others)
                        terms.Add(T(ec.GammaQ * o.Psi0, o.Cases, o.Suffix));
                    AddNumbered(list, ref number, k, vars.Count, terms.ToArray());
                }
                else
                {
                    // 6.10a: all variable actions at psi0.
                    var a = new List<Term> { T(ec.GammaGSup, s.Perm, "_GGS"), T(ec.GammaQ * lead.Psi0, lead.Cases, lead.Suffix) };
                    foreach (var o in others)
                        a.Add(T(ec.GammaQ * o.Psi0, o.Cases, o.Suffix));
                    // The a and b halves share one number and are told apart by the tag, not by
                    // letters; number advances once per leading action, so three leads give pairs
                    // ULS1 to ULS3.
                    Add(list, string.Format("ULS{0} (6.10a)", number), a.ToArray());

                    // 6.10b: reduced permanent action, full leading action.
                    var b = new List<Term> { T(ec.Xi * ec.GammaGSup, s.Perm, "_GGS"), T(ec.GammaQ, lead.Cases, lead.Suffix) };
                    // Companions are identical in 6.10a and 6.10b; only the permanent factor and
                    // the leading-action factor differ.
                    foreach (var o in others)
                        b.Add(T(ec.GammaQ * o.Psi0, o.Cases, o.Suffix));
                    Add(list, string.Format("ULS{0} (6.10b)", number), b.ToArray());
                    number++;
                }
            }

            // All wind cases at GammaQ with the permanent cases at GammaGInf. This takes the next
            // number: ULS2 after the lettered 6.10 set, or ULS4 after three 6.10a/b pairs.
            if (s.Wind.Count > 0)
                Add(list, string.Format("ULS{0} (G inf)", number++),
                    T(ec.GammaGInf, s.Perm, "_GGS"), T(ec.GammaQ, s.Wind, "_WIND"));

            return EurocodeSlsSet(list, s, ec);
        }

        // Characteristic, frequent and quasi-permanent combinations with the
        // first present of imposed, wind and snow actions, at its own psi factors.
        private static List<LoadCombination> EurocodeSlsSet(List<LoadCombination> list, CaseSets s, EurocodeOptions ec)
        {
            if (!ec.IncludeSls)
                return list;
            // The SLS lead uses the order imposed, wind, snow, which differs from the ULS order.
            // With no variable action, the empty list leaves only the permanent cases in all three
            // combinations.
            var lead = s.Imposed.Count > 0 ? (s.Imposed, "_Q", ec.Psi1Imposed, ec.Psi2Imposed)
                : s.Wind.Count > 0 ? (s.Wind, "_WIND", ec.Psi1Wind, ec.Psi2Wind)
                : s.Snow.Count > 0 ? (s.Snow, "_SNOW", ec.Psi1Snow, ec.Psi2Snow)
                : (new List<LoadCase>(), "", 0.0, 0.0);
            Add(list, "SLS characteristic", T(1, s.Perm, "_GGS"), T(1, lead.Item1, lead.Item2));
            Add(list, "SLS frequent", T(1, s.Perm, "_GGS"), T(lead.Item3, lead.Item1, lead.Item2));
            // With wind or snow leading, Psi2 defaults to 0, so this combination holds only the
            // permanent cases.
            Add(list, "SLS quasi-permanent", T(1, s.Perm, "_GGS"), T(lead.Item4, lead.Item1, lead.Item2));
            return list;
        }

        // =================================================================
        // NBCC Canada
        // =================================================================
        private static List<LoadCombination> NbccUlsSet(CaseSets s)
        {
            var list = new List<LoadCombination>();
            // Permanent cases only; added even when no other nature is present.
            Add(list, "ULS1", T(1.4, s.Perm, "_WEIGHT"));
            AddEach(list, "ULS2",
                new[] { T(1.25, s.Perm, "_WEIGHT"), T(1.5, s.Imposed, "_IMPOSED") },
                WithOption(0.5, (s.Snow, "_SNOW")).Concat(WithOption(0.4, (s.Wind, "_WIND"))).ToList());
            AddEach(list, "ULS3",
                new[] { T(1.25, s.Perm, "_WEIGHT"), T(1.5, s.Snow, "_SNOW") },
                WithOption(0.5, (s.Imposed, "_IMPOSED")).Concat(WithOption(0.4, (s.Wind, "_WIND"))).ToList());
            // One companion at 0.5: imposed if present, else snow, else a default Term that Add
            // ignores.
            var companion = WithOption(0.5, (s.Imposed, "_IMPOSED"), (s.Snow, "_SNOW")).FirstOrDefault();
            AddPerCase(list, "ULS4", s.Wind, 1.4, "_WIND",
                new[] { T(1.25, s.Perm, "_WEIGHT"), companion });
            AddPerCase(list, "ULS5", s.Wind, 1.4, "_WIND",
                new[] { T(0.9, s.Perm, "_WEIGHT") });
            // One combination per seismic case, with all permanent, imposed and snow cases in
            // every variant.
            AddPerCase(list, "ULS6", s.Seismic, 1, "_EQ",
                new[] { T(1, s.Perm, "_WEIGHT"), T(0.5, s.Imposed, "_IMPOSED"), T(0.25, s.Snow, "_SNOW") });
            return list;
        }

        // =================================================================
        // AS/NZS 1170
        // =================================================================
        private static List<LoadCombination> AsnzsUlsSet(CaseSets s)
        {
            var list = new List<LoadCombination>();
            Add(list, "ULS1", T(1.35, s.Perm, "_GGS"));
            Add(list, "ULS2", T(1.2, s.Perm, "_GGS"), T(1.5, s.Imposed, "_Q"));
            Add(list, "ULS3",
                T(1.2, s.Perm, "_GGS"), T(0.6000000000000001, s.Imposed, "_Q"));
            // Wind at factor 1 carries no number in its label, e.g. "ULS4 1.2_GGS + 0.4_Q + _WIND"
            // for a single wind case.
            AddPerCase(list, "ULS4", s.Wind, 1, "_WIND",
                new[] { T(1.2, s.Perm, "_GGS"), T(0.4, s.Imposed, "_Q") });
            AddPerCase(list, "ULS5", s.Wind, 1, "_WIND",
                new[] { T(0.9, s.Perm, "_GGS") });
            AddPerCase(list, "ULS6", s.Seismic, 1, "_EQ",
                new[] { T(1, s.Perm, "_GGS"), T(0.4, s.Imposed, "_Q") });
            // The snow check is needed because without snow Add would still emit a
            // permanent-plus-imposed combination here.
            if (s.Snow.Count > 0)
                Add(list, "ULS7",
                    T(1.2, s.Perm, "_GGS"), T(1, s.Snow, "_SNOW"), T(0.4, s.Imposed, "_Q"));
            return list;
        }

        // =================================================================
        // ACI - strength combinations; the wind factor depends on the version.
        // =================================================================
        private static List<LoadCombination> AciSet(CaseSets s, double windFactor)
        {
            var list = new List<LoadCombination>();
            Add(list, "ULS1", T(1.4, s.Perm, "_WEIGHT"));
            // Roof live, snow and rain are alternatives: each present one yields its own lettered
            // variant at 0.5, never two together.
            AddEach(list, "ULS2",
                new[] { T(1.2, s.Perm, "_WEIGHT"), T(1.6, s.Imposed, "_IMPOSED") },
                WithOption(0.5, (s.RoofLive, "_ROOF"), (s.Snow, "_SNOW"), (s.Rain, "_RAIN")));
            // The 1.6 option sits between the permanent head and the imposed tail at 1.0. With no
            // roof, snow or rain case, this reduces to 1.2 permanent plus imposed.
            AddEach(list, "ULS3",
                new[] { T(1.2, s.Perm, "_WEIGHT") },
                WithOption(1.6, (s.RoofLive, "_ROOF"), (s.Snow, "_SNOW"), (s.Rain, "_RAIN")),
                T(1, s.Imposed, "_IMPOSED"));
            // Companion order here is snow, roof live, rain, unlike the option order above; only
            // the first present list is taken.
            var companion = WithOption(0.5, (s.Snow, "_SNOW"), (s.RoofLive, "_ROOF"), (s.Rain, "_RAIN")).FirstOrDefault();
            // windFactor is 1.6 or 1.0, as chosen from the version by AciWindFactor.
            AddPerCase(list, "ULS4", s.Wind, windFactor, "_WIND",
                new[] { T(1.2, s.Perm, "_WEIGHT"), T(1, s.Imposed, "_IMPOSED"), companion });
            AddPerCase(list, "ULS5", s.Seismic, 1, "_EQ",
                new[] { T(1.2, s.Perm, "_WEIGHT"), T(1, s.Imposed, "_IMPOSED"), T(0.2, s.Snow, "_SNOW") });
            AddPerCase(list, "ULS6", s.Wind, windFactor, "_WIND",
                new[] { T(0.9, s.Perm, "_WEIGHT") });
            AddPerCase(list, "ULS7", s.Seismic, 1, "_EQ",
                new[] { T(0.9, s.Perm, "_WEIGHT") });
            return list;
        }

        // Service combinations of the ACI set.
        private static void AciServiceSet(List<LoadCombination> list, CaseSets s)
        {
            Add(list, "SLS1", T(1, s.Perm, "_WEIGHT"), T(1, s.Imposed, "_IMPOSED"));
            AddEach(list, "SLS2",
                new[] { T(1, s.Perm, "_WEIGHT"), T(1, s.Imposed, "_IMPOSED") },
                WithOption(0.5, (s.RoofLive, "_ROOF"), (s.Snow, "_SNOW"), (s.Rain, "_RAIN")));
            // One combination per wind case at 0.7, with the imposed cases at 0.5.
            AddPerCase(list, "SLS3", s.Wind, 0.7, "_WIND",
                new[] { T(1, s.Perm, "_WEIGHT"), T(0.5, s.Imposed, "_IMPOSED") });
        }

        // =================================================================
        // NBCC Canada / AS-NZS 1170 SLS sets
        // =================================================================
        private static void NbccSlsSet(List<LoadCombination> list, CaseSets s)
        {
            Add(list, "SLS1", T(1, s.Perm, "_WEIGHT"), T(1, s.Imposed, "_IMPOSED"));
            // Guarded by snow: without it SLS2 would equal SLS1.
            if (s.Snow.Count > 0)
            {
                Add(list, "SLS2",
                    T(1, s.Perm, "_WEIGHT"), T(1, s.Imposed, "_IMPOSED"), T(0.5, s.Snow, "_SNOW"));
                Add(list, "SLS3",
                    T(1, s.Perm, "_WEIGHT"), T(1, s.Snow, "_SNOW"), T(0.5, s.Imposed, "_IMPOSED"));
            }
            AddPerCase(list, "SLS4", s.Wind, 1, "_WIND",
                new[] { T(1, s.Perm, "_WEIGHT"), T(0.5, s.Imposed, "_IMPOSED") });
        }

        private static void AsnzsSlsSet(List<LoadCombination> list, CaseSets s)
        {
            // Imposed at 0.7 and 0.4; each reduces to permanent only when there are no imposed
            // cases.
            Add(list, "SLS1", T(1, s.Perm, "_GGS"), T(0.7, s.Imposed, "_Q"));
            Add(list, "SLS2", T(1, s.Perm, "_GGS"), T(0.4, s.Imposed, "_Q"));
            AddPerCase(list, "SLS3", s.Wind, 1, "_WIND",
                new[] { T(1, s.Perm, "_GGS"), T(0.7, s.Imposed, "_Q") });
        }

        /// <summary>The basic load cases grouped by nature.</summary>
        private sealed class CaseSets
        {
            /// <summary>
            /// Each case has one nature and the nature groups are disjoint, so a case lands in at
            /// most one list; natures not named below are in no list.
            /// </summary>
            public readonly List<LoadCase> Perm;
            public readonly List<LoadCase> Imposed;
            public readonly List<LoadCase> RoofLive;
            public readonly List<LoadCase> Snow;
            public readonly List<LoadCase> Rain;
            public readonly List<LoadCase> Wind;
            public readonly List<LoadCase> Seismic;
            public readonly List<LoadCase> Earth;

            public CaseSets(IReadOnlyList<LoadCase> cases)
            {
                Perm = Of(new[] { LoadNature.Dead, LoadNature.SuperimposedDead, LoadNature.Prestress });
                Imposed = Of(new[] { LoadNature.Live, LoadNature.LiveReducible });
                RoofLive = Of(new[] { LoadNature.LiveRoof });
                Snow = Of(new[] { LoadNature.Snow });
                Rain = Of(new[] { LoadNature.Rain });
                Wind = Of(new[] { LoadNature.Wind });
                Seismic = Of(new[] { LoadNature.Seismic });
                Earth = Of(new[] { LoadNature.Soil, LoadNature.Hydrostatic });

                // Filtering keeps input order, which fixes the order of the lettered per-case
                // variants.
                List<LoadCase> Of(LoadNature[] natures) =>
                    cases.Where(c => natures.Contains(c.Nature)).ToList();
            }
        }

        /// <summary>
        /// A factor applied to a whole list of cases, plus the label used in the combination name.
        /// The default value has null Cases and factor 0, which Add skips.
        /// </summary>
        private readonly struct Term
        {
            public readonly double Factor;
            public readonly List<LoadCase> Cases;
            public readonly string Suffix;

            public Term(double factor, List<LoadCase> cases, string suffix)
            {
                Factor = factor;
                Cases = cases;
                Suffix = suffix;
            }
        }
    }
}
