using System;
using System.Collections.Generic;
using System.Globalization;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Connectors.Strand7
{
    public static partial class Strand7Importer
    {
        /// <summary>An integer token, or 0 when it is not one.</summary>
        private static int ToInt(string value)
        {
            // NumberStyles.Integer rejects a decimal point, so "12" gives 12 but "12.5" or an
            // empty token gives 0. An unparsable id therefore turns into id 0.
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)) return 0;
            return result;
        }

        /// <summary>A floating-point token in invariant notation, or 0 when it is not one.</summary>
        private static double ToDouble(string value)
        {
            double result;
            // NumberStyles.Float allows a sign, a decimal point and an exponent, so "1e3" gives
            // 1000. A thousands separator is not allowed, so "1,5" fails and gives 0.
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result)) return 0;
            return result;
        }

        /// <summary>Whether a token starts like a number: a digit, or a sign followed by a digit.</summary>
        private static bool IsNumber(string s)
        {
            // Only the first one or two characters are checked. "-3x" counts as a number, while
            // ".5", "-" and "" do not.
            if (s.Length > 0)
            {
                if (!char.IsDigit(s[0]))
                {
                    if (s[0] == '-' || s[0] == '+')
                    {
                        if (s.Length > 1) return char.IsDigit(s[1]);
                    }
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>Quote a CSV field that holds a delimiter or a quotation mark.</summary>
        private static string Csv(string? value)
        {
            // && binds tighter than ||, so the value is returned unchanged when it is null or
            // holds neither a delimiter nor a quote. A null value becomes an empty field.
            if (value == null || !value.Contains(Strand7Keywords.CsvDelimiter) && !value.Contains(Strand7Keywords.Quote))
                return value ?? string.Empty;
            // Each embedded quote is doubled, and then the whole field is wrapped in quotes.
            return Strand7Keywords.Quote + value.Replace(Strand7Keywords.Quote, Strand7Keywords.DoubledQuote) + Strand7Keywords.Quote;
        }

        /// <summary>Tokenise one line: spaces separate tokens, and a double quote groups what it encloses.</summary>
        internal static List<string> Tokenise(string line)
        {
            var tokens = new List<string>();
            // Only the space character separates tokens. A tab stays inside the token it appears
            // in.
            int i = 0, n = line.Length;
            while (i < n)
            {
                while (i < n && line[i] == ' ') i++;
                if (i >= n) break;
                // A quote opens a group only at the start of a token. A quote in the middle of a
                // word stays part of that word.
                if (line[i] == '"')
                {
                    int close = line.IndexOf('"', i + 1);
                    // An unclosed quote runs to the end of the line. In that case i becomes n + 1,
                    // which ends the loop.
                    if (close < 0) close = n;
                    // The quotes themselves are dropped. A pair of adjacent quotes yields an empty
                    // token, so `A "b c" 3` gives A, b c and 3.
                    tokens.Add(line.Substring(i + 1, close - i - 1));
                    i = close + 1;
                }
                else
                {
                    int start = i;
                    while (i < n && line[i] != ' ') i++;
                    tokens.Add(line.Substring(start, i - start));
                }
            }

            return tokens;
        }

        /// <summary>Everything the scan collected, keyed as in the file and still in file units.</summary>
        private sealed class RawModel
        {
            /// <summary>
            /// Null until a model-name header gives a value. Build then falls back to its own name.
            /// </summary>
            public string? Title;
            /// <summary>
            /// These four defaults stand when the file has no unit header. Build maps each of them
            /// to a conversion factor.
            /// </summary>
            public string LengthUnits = Strand7Keywords.LengthMetre;
            public string ForceUnits = Strand7Keywords.ForceDefault;
            public string StressUnits = Strand7Keywords.StressDefault;
            public string MassUnits = Strand7Keywords.MassKilogram;

            /// <summary>Group id -> category path and colour code.</summary>
            public readonly Dictionary<int, string> GroupPaths = new Dictionary<int, string>();
            /// <summary>
            /// Colour codes stay as raw integers here. ToRgb decodes them when elements are built.
            /// </summary>
            public readonly Dictionary<int, int> GroupColours = new Dictionary<int, int>();

            /// <summary>Property id -> colour code.</summary>
            public readonly Dictionary<int, int> BeamPropertyColours = new Dictionary<int, int>();
            /// <summary>
            /// Filled from the property headers. The property colour takes precedence over the
            /// group colour in Build.
            /// </summary>
            public readonly Dictionary<int, int> PlatePropertyColours = new Dictionary<int, int>();

            /// <summary>Node coordinates (file lengths, unscaled).</summary>
            public readonly Dictionary<int, (double X, double Y, double Z)> Nodes = new Dictionary<int, (double X, double Y, double Z)>();

            /// <summary>
            /// A later row with the same beam id replaces the earlier one. Reference is null for
            /// rows read without a reference-node column.
            /// </summary>
            public readonly Dictionary<int, (int Group, int Property, int N1, int N2, int? Reference)> Beams = new Dictionary<int, (int Group, int Property, int N1, int N2, int? Reference)>();
            /// <summary>
            /// Nodes holds three corner ids for triangles and at most four for quads. Ids of
            /// further nodes on the row are not kept.
            /// </summary>
            public readonly Dictionary<int, (int Group, int Property, int[] Nodes)> Plates = new Dictionary<int, (int Group, int Property, int[] Nodes)>();
            /// <summary>
            /// A list, so repeated link ids are all kept, in file order.
            /// </summary>
            public readonly List<(int Id, int Group, int N1, int N2, string Dofs, LinkKind Kind)> Links = new List<(int Id, int Group, int N1, int N2, string Dofs, LinkKind Kind)>();

            /// <summary>Beam id -> roll angle in degrees.</summary>
            public readonly Dictionary<int, double> BeamAngles = new Dictionary<int, double>();

            /// <summary>(beam id, end) -> release codes.</summary>
            public readonly Dictionary<(int Beam, int End), List<string>> BeamReleases = new Dictionary<(int Beam, int End), List<string>>();

            /// <summary>Property tables: id -> field -> value.</summary>
            public readonly Dictionary<int, Dictionary<string, string>> BeamProperties = new Dictionary<int, Dictionary<string, string>>();
            /// <summary>
            /// Keys are compared case-insensitively within each inner table. The first value read
            /// for a key wins.
            /// </summary>
            public readonly Dictionary<int, Dictionary<string, string>> PlateProperties = new Dictionary<int, Dictionary<string, string>>();

            /// <summary>Plate properties whose global loads become load patches.</summary>
            public readonly HashSet<int> LoadPatchProperties = new HashSet<int>();

            /// <summary>
            /// The section name from the property header. Build falls back to a keyword plus the id
            /// when none was read.
            /// </summary>
            public readonly Dictionary<int, string> BeamSectionNames = new Dictionary<int, string>();
            public readonly Dictionary<int, string> PlateSectionNames = new Dictionary<int, string>();

            /// <summary>
            /// CountsMass stays false until the scan closes that load case and reads its mass flag.
            /// </summary>
            public readonly Dictionary<int, (string Name, bool CountsMass)> LoadCases = new Dictionary<int, (string Name, bool CountsMass)>();

            /// <summary>
            /// Force holds three components in file force units. They are scaled by the force
            /// factor in Build.
            /// </summary>
            public readonly List<(int LoadCase, int Node, double[] Force)> NodeForces = new List<(int LoadCase, int Node, double[] Force)>();
            public readonly List<(int LoadCase, int Beam, bool Local, string Direction, double Start, double End)> BeamLoads = new List<(int LoadCase, int Beam, bool Local, string Direction, double Start, double End)>();
            public readonly List<(int LoadCase, int Plate, double[] Values)> PlateLoads = new List<(int LoadCase, int Plate, double[] Values)>();
            public readonly List<(int LoadCase, int Plate, double Value)> PlatePressures = new List<(int LoadCase, int Plate, double Value)>();
            public readonly List<(int LoadCase, int Plate, double Value)> PlateMasses = new List<(int LoadCase, int Plate, double Value)>();
            public readonly List<(int LoadCase, int Beam, double Value)> BeamMasses = new List<(int LoadCase, int Beam, double Value)>();
            public readonly List<(int LoadCase, int Node, double Value)> NodeMasses = new List<(int LoadCase, int Node, double Value)>();
            /// <summary>
            /// A node may appear more than once per load case. Build keeps only the first value.
            /// </summary>
            public readonly List<(int LoadCase, int Node, double Value)> NodeTemperatures = new List<(int LoadCase, int Node, double Value)>();

            /// <summary>Freedom case -> restrained nodes and their degrees of freedom.</summary>
            public readonly Dictionary<int, List<(int Node, string Dofs)>> Restraints = new Dictionary<int, List<(int Node, string Dofs)>>();

            /// <summary>
            /// Members are filled by the data lines that follow the combination header.
            /// </summary>
            public readonly List<(int Id, string Title, List<(int LoadCase, double Factor)> Members)> Combinations = new List<(int Id, string Title, List<(int LoadCase, double Factor)> Members)>();

            /// <summary>Construction stages and the groups they hold.</summary>
            public readonly List<(int Id, string Name, List<int> Members)> Stages = new List<(int Id, string Name, List<int> Members)>();
        }
    }
}
