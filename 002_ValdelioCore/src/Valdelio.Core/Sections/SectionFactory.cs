/*
 * Turns a section designation into a CrossSection, either by catalog lookup or by reading the
 * letter prefix and the numbers after it. TryParse trims the text and cuts everything from the
 * first '-'. It tries the catalog directly and then through the alias table. Only when both miss
 * does it dispatch on the uppercased prefix to a parametric section built from the parsed
 * dimensions. The caller's trimmed text, suffix included, becomes the designation of the returned
 * section, and an unknown prefix or too few numbers leaves the result null and returns false.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Valdelio.Core.Sections
{
    /// <summary>
    /// Creates <see cref="CrossSection"/> instances from designation strings,
    /// either from the section catalog or from the dimensions given after the
    /// shape prefix (for example <c>RHS200x100x8</c>). Anything after a '-' is ignored.
    /// </summary>
    public static class SectionFactory
    {
        public static bool TryParse(string designation, out CrossSection? section)
        {
            section = null;

            // Null, empty or whitespace-only input fails before any lookup.
            if (string.IsNullOrWhiteSpace(designation))
            {
                return false;
            }

            string original = designation.Trim();
            string normalized = NormalizeDesignation(original);

            if (TryLookUp(normalized, out section))
            {
                // Catalog hits are relabelled with the caller's trimmed text, so
                // "RHS200x100x8-S355" keeps its suffix.
                section = section!.WithDesignation(original);
                return true;
            }

            string upper = normalized.ToUpperInvariant();
            // The prefix is the leading run of letters: "RHS200X100X8" gives "RHS" and the numbers
            // 200, 100, 8.
            string prefix = new string(upper.TakeWhile(char.IsLetter).ToArray());
            double[] numbers = ParseNumbers(upper.Substring(prefix.Length));

            switch (prefix)
            {
                case "RHS":
                case "RTUB":
                    if (numbers.Length == 2)
                    {
                        // Two numbers give a square tube with a single thickness: "RHS100x5"
                        // becomes 100, 100, 5, 5.
                        section = new HollowRectangleSection(original, numbers[0], numbers[0], numbers[1], numbers[1]);
                    }
                    else if (numbers.Length == 3)
                    {
                        // With three numbers, the last one is passed as both thickness arguments;
                        // a fourth number, when present, supplies the second one separately.
                        section = new HollowRectangleSection(original, numbers[0], numbers[1], numbers[2], numbers[2]);
                    }
                    else if (numbers.Length >= 4)
                    {
                        section = new HollowRectangleSection(original, numbers[0], numbers[1], numbers[2], numbers[3]);
                    }
                    break;
                case "SHS":
                case "STUB":
                    if (numbers.Length == 2)
                    {
                        section = new HollowRectangleSection(original, numbers[0], numbers[0], numbers[1], numbers[1]);
                    }
                    else if (numbers.Length >= 3)
                    {
                        // Numbers past the third are ignored, and three numbers let "SHS" take
                        // separate width and depth.
                        section = new HollowRectangleSection(original, numbers[0], numbers[1], numbers[2], numbers[2]);
                    }
                    break;
                case "CHS":
                case "CTUB":
                    if (numbers.Length >= 2)
                    {
                        section = new HollowCircleSection(original, numbers[0], numbers[1]);
                    }
                    break;
                case "RS":
                    if (numbers.Length >= 2)
                    {
                        section = new SolidRectangleSection(original, numbers[0], numbers[1]);
                    }
                    else if (numbers.Length == 1)
                    {
                        // A single number gives a square solid section, the same as "SQ".
                        section = new SolidRectangleSection(original, numbers[0], numbers[0]);
                    }
                    break;
                case "SQ":
                    if (numbers.Length >= 1)
                    {
                        section = new SolidRectangleSection(original, numbers[0], numbers[0]);
                    }
                    break;
                case "CS":
                    if (numbers.Length >= 1)
                    {
                        section = new SolidCircleSection(original, numbers[0]);
                    }
                    break;
                case "C":
                case "PFC":
                    if (numbers.Length >= 4)
                    {
                        section = new ChannelSection(original, numbers[0], numbers[1], numbers[2], numbers[3]);
                    }
                    break;
                case "I":
                    if (numbers.Length >= 6)
                    {
                        // Six numbers or four are accepted; exactly five fall through, and
                        // TryParse then returns false.
                        section = new ISection(original, numbers[0], numbers[1], numbers[2], numbers[3], numbers[4], numbers[5]);
                    }
                    else if (numbers.Length == 4)
                    {
                        section = new ISection(original, numbers[0], numbers[1], numbers[2], numbers[3]);
                    }
                    break;
                case "T":
                    if (numbers.Length >= 4)
                    {
                        section = new TSection(original, numbers[0], numbers[1], numbers[2], numbers[3]);
                    }
                    break;
                case "L":
                    if (numbers.Length >= 3)
                    {
                        section = new AngleSection(original, numbers[0], numbers[1], numbers[2]);
                    }
                    break;
            }

            // Any case with too few numbers leaves section null.
            return section is not null;
        }

        private static string NormalizeDesignation(string designation)
        {
            // Only the first '-' matters, and a leading '-' leaves an empty string that no branch
            // can parse.
            int suffix = designation.IndexOf('-');
            return suffix >= 0 ? designation.Substring(0, suffix).Trim() : designation;
        }

        private static bool TryLookUp(string designation, out CrossSection? section)
        {
            if (SectionCatalog.TryGet(designation, out section))
            {
                return true;
            }

            string prefix = new string(designation.ToUpperInvariant().TakeWhile(char.IsLetter).ToArray());
            // An aliased prefix is swapped for its target and the rest is kept as typed: "WT10x20"
            // is looked up as "T10x20".
            if (prefix.Length > 0 && Aliases.TryGetValue(prefix, out string? target)
                && SectionCatalog.TryGet(target + designation.Substring(prefix.Length), out section))
            {
                return true;
            }

            section = null;
            return false;
        }

        /// <summary>
        /// Keys match ignoring case. The aliases apply only to the catalog lookup and not to the
        /// parametric switch, so "MC" or "CH" with no catalog entry fails.
        /// </summary>
        private static readonly Dictionary<string, string> Aliases = new(System.StringComparer.OrdinalIgnoreCase)
        {
            { "WT", "T" },
            { "HSSR", "HSS" },
            { "FB", "BAR" },
            { "CH", "PFC" },
            { "HSSC", "PIPE" },
            { "MC", "C" }
        };

        /// <summary>
        /// Tokens that fail to parse are dropped rather than kept as gaps, so later numbers shift
        /// down: "200XAX8" yields 200 and 8. NumberStyles.Any tolerates spaces around a token.
        /// </summary>
        private static double[] ParseNumbers(string text)
        {
            return text
                .Split(new[] { 'X', 'x', '*' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double value)
                    ? value
                    : double.NaN)
                .Where(v => !double.IsNaN(v))
                .ToArray();
        }
    }
}
