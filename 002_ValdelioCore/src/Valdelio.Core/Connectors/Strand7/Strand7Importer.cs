/*
 * Entry points for the Strand7 import. Both the file path and the in-memory text go through one
 * shared Build. That Build fills in default options, makes a single pass with Scan into a
 * RawModel, and hands the raw data to the converting Build. Scan is a line-driven state machine: a
 * header line closes the open load case, resets every open collector and may open a new one, and
 * the deeper lines after it feed whichever collector is open. Unit headers may appear anywhere in
 * the file, because nothing is converted until the scan has finished.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Connectors.Strand7
{
    /// <summary>
    /// Reads a Strand7 text export into a structural model: nodes, beams, plates, links, beam and plate
    /// properties, restraints, loads, load combinations and construction stages.
    /// </summary>
    /// <remarks>
    /// A header line starts at most three columns in, the more deeply indented lines after it carry that
    /// block's data, and a line starting with <c>/</c> is a comment. Lines shorter than four characters are skipped.
    /// </remarks>
    public static partial class Strand7Importer
    {
        /// <summary>Import the Strand7 file at <paramref name="path"/>.</summary>
        public static Strand7ImportResult ImportFile(string path, Strand7ImportOptions? options = null)
        {
            // The reader is disposed after the import. The file name without its extension becomes
            // the fallback model name.
            using var reader = new StreamReader(path);
            return Build(reader, options, Path.GetFileNameWithoutExtension(path));
        }

        /// <summary>Import Strand7 text that is already in memory.</summary>
        public static Strand7ImportResult ImportText(string text, Strand7ImportOptions? options = null)
        {
            using var reader = new StringReader(text);
            return Build(reader, options, Strand7Keywords.DefaultModelName);
        }

        private static Strand7ImportResult Build(TextReader reader, Strand7ImportOptions? options, string fallbackName)
        {
            // A null options argument means the defaults.
            options ??= new Strand7ImportOptions();
            var raw = Scan(reader);
            return Build(raw, options, fallbackName);
        }

        /// <summary>
        /// Walk the file block by block, keeping only the blocks the importer knows. Data lines go to the
        /// property table, load-case data, combination or stage opened by the last header.
        /// </summary>
        private static RawModel Scan(TextReader reader)
        {
            var raw = new RawModel();
            string? line;
            // At most one of the stage, combination and property collectors is open at a time,
            // because every header line resets all three.
            List<int>? stageMembers = null;
            List<(int LoadCase, double Factor)>? combinationMembers = null;
            Dictionary<string, string>? properties = null;
            // For a load case, properties and loadCaseData point to the same dictionary. Its data
            // lines are therefore stored there and read back by FlushLoadCase.
            Dictionary<string, string>? loadCaseData = null;
            // The id of the open load case, which FlushLoadCase reads.
            int loadCase = 0;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length < 4 || line[0] == '/') continue;
                // Only spaces count as indent, so a leading tab is treated as content.
                int indent = 0; while (indent < line.Length && line[indent] == ' ') indent++;
                // A line made only of spaces is skipped.
                if (indent >= line.Length) continue;
                var tokens = Tokenise(line);
                if (tokens.Count == 0) continue;
                if (indent > 3)
                {
                    if (IsNumber(tokens[0]))
                    {
                        // A combination data line takes the load case id from token 0 and the
                        // factor from token 2, ignoring token 1. For example, "3 x 1.5" gives (3,
                        // 1.5). In a stage, every integer token on the line is added as a member.
                        if (combinationMembers != null && tokens.Count >= 3) combinationMembers.Add((ToInt(tokens[0]), ToDouble(tokens[2])));
                        else if (stageMembers != null) foreach (var t in tokens) if (int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out int enumerated)) stageMembers.Add(enumerated);
                    }
                    else if (properties != null && tokens.Count >= 2 && !properties.ContainsKey(tokens[0])) properties[tokens[0]] = tokens[1];
                    else if (properties != null && tokens.Count == 1 && !properties.ContainsKey(tokens[0])) properties[tokens[0]] = string.Empty;
                    continue;
                }
                // The previous load case is closed before any header is handled. Data lines that
                // follow an unrecognised header therefore go nowhere.
                FlushLoadCase();
                stageMembers = null;
                combinationMembers = null;
                properties = null;
                string keyword = tokens[0];
                switch (keyword)
                {
                    case Strand7Keywords.LengthUnits: raw.LengthUnits = tokens[1]; break;
                    case Strand7Keywords.ForceUnits: raw.ForceUnits = tokens[1]; break;
                    case Strand7Keywords.StressUnits: raw.StressUnits = tokens[1]; break;
                    case Strand7Keywords.MassUnits: raw.MassUnits = tokens[1]; break;
                    // A model-name header without a value leaves Title null, so Build falls back
                    // to its own name.
                    case Strand7Keywords.ModelName: raw.Title = tokens.Count > 1 ? tokens[1] : null; break;
                    case Strand7Keywords.Group:
                        if (tokens.Count < 6) break;
                        // The path comes from the last token, with leading backslashes removed.
                        // The colour comes from token 2.
                        raw.GroupPaths[ToInt(tokens[1])] = tokens[tokens.Count - 1].TrimStart('\\');
                        raw.GroupColours[ToInt(tokens[1])] = ToInt(tokens[2]);
                        break;
                    case Strand7Keywords.Node:
                        if (tokens.Count < 6) break;
                        // Coordinates come from tokens 3 to 5 in file length units. Token 2 is not
                        // read.
                        raw.Nodes[ToInt(tokens[1])] = (ToDouble(tokens[3]), ToDouble(tokens[4]), ToDouble(tokens[5]));
                        break;
                    case Strand7Keywords.Beam2:
                        if (tokens.Count < 7) break;
                        // Token 3 is the group, token 4 the property, and tokens 5 and 6 the end
                        // nodes. This row form carries no reference node.
                        raw.Beams[ToInt(tokens[1])] = (ToInt(tokens[3]), ToInt(tokens[4]), ToInt(tokens[5]), ToInt(tokens[6]), null);
                        break;
                    case Strand7Keywords.Beam3:
                        if (tokens.Count < 8) break;
                        // The same layout as the row above, with a reference node in token 7.
                        raw.Beams[ToInt(tokens[1])] = (ToInt(tokens[3]), ToInt(tokens[4]), ToInt(tokens[5]), ToInt(tokens[6]), ToInt(tokens[7]));
                        break;
                    case Strand7Keywords.Quad4:
                    case Strand7Keywords.Quad8:
                    case Strand7Keywords.Quad9:
                    case Strand7Keywords.Tri3:
                    case Strand7Keywords.Tri6:
                    {
                        if (tokens.Count < 8) break;
                        // Three corners for triangles and four for quads, capped by the tokens
                        // available. Since at least 8 tokens are present, a quad row of exactly 8
                        // tokens keeps 3 corners.
                        var corners = new int[Math.Min(keyword == Strand7Keywords.Tri3 || keyword == Strand7Keywords.Tri6 ? 3 : 4, tokens.Count - 5)];
                        for (int c = 0; c < corners.Length; c++) corners[c] = ToInt(tokens[5 + c]);
                        raw.Plates[ToInt(tokens[1])] = (ToInt(tokens[3]), ToInt(tokens[4]), corners);
                        break;
                    }
                    case Strand7Keywords.RigidLink:
                        if (tokens.Count < 7) break;
                        // A rigid link takes its freedoms from the last token only.
                        raw.Links.Add((ToInt(tokens[1]), ToInt(tokens[3]), ToInt(tokens[4]), ToInt(tokens[5]), tokens[tokens.Count - 1], LinkKind.Rigid));
                        break;
                    case Strand7Keywords.MasterSlaveLink:
                        if (tokens.Count < 7) break;
                        // A master-slave link joins every token from index 7 onward into its
                        // freedom text.
                        raw.Links.Add((ToInt(tokens[1]), ToInt(tokens[3]), ToInt(tokens[4]), ToInt(tokens[5]), string.Join(Strand7Keywords.TokenSeparator, tokens.Skip(7)), LinkKind.MasterSlave));
                        break;
                    case Strand7Keywords.BeamAngle:
                        if (tokens.Count < 4) break;
                        raw.BeamAngles[ToInt(tokens[1])] = ToDouble(tokens[3]);
                        break;
                    case Strand7Keywords.BeamEndRelease:
                    case Strand7Keywords.BeamEndReleaseAlternate:
                    {
                        if (tokens.Count < 5) break;
                        // The key is the beam id and the end number from token 3. Codes from token
                        // 4 onward accumulate across repeated rows for the same end.
                        var key = (ToInt(tokens[1]), ToInt(tokens[3]));
                        if (!raw.BeamReleases.TryGetValue(key, out var codes)) raw.BeamReleases[key] = codes = new List<string>();
                        codes.AddRange(tokens.Skip(4));
                        break;
                    }
                    case Strand7Keywords.BeamSection:
                    case Strand7Keywords.SpringDamperProperty:
                    case Strand7Keywords.CableProperty:
                    case Strand7Keywords.TrussProperty:
                    case Strand7Keywords.CutoffProperty:
                    case Strand7Keywords.PointContactProperty:
                    case Strand7Keywords.PipeProperty:
                    case Strand7Keywords.ConnectionProperty:
                    case Strand7Keywords.UserDefinedProperty:
                    case Strand7Keywords.NullProperty:
                    {
                        // When token 1 is not numeric, every field moves one place to the right.
                        // So "W 5 …" reads the id from token 2. Every property kind in this group
                        // becomes a beam section.
                        int shift = tokens.Count > 1 && IsNumber(tokens[1]) ? 0 : 1;
                        if (tokens.Count < 4 + shift) break;
                        int id = ToInt(tokens[1 + shift]);
                        raw.BeamSectionNames[id] = tokens[3 + shift];
                        raw.BeamPropertyColours[id] = ToInt(tokens[2 + shift]);
                        // Opening properties lets the indented lines that follow fill this
                        // property's table.
                        raw.BeamProperties[id] = properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        break;
                    }
                    case Strand7Keywords.PlateProperty:
                    {
                        int shift = tokens.Count > 1 && IsNumber(tokens[1]) ? 0 : 1;
                        if (tokens.Count < 4 + shift) break;
                        int id = ToInt(tokens[1 + shift]);
                        raw.PlateSectionNames[id] = tokens[3 + shift];
                        raw.PlatePropertyColours[id] = ToInt(tokens[2 + shift]);
                        raw.PlateProperties[id] = properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        break;
                    }
                    case Strand7Keywords.LoadPatchProperty:
                    {
                        int shift = tokens.Count > 1 && IsNumber(tokens[1]) ? 0 : 1;
                        if (tokens.Count < 4 + shift) break;
                        int id = ToInt(tokens[1 + shift]);
                        raw.PlateSectionNames[id] = tokens[3 + shift];
                        raw.PlatePropertyColours[id] = ToInt(tokens[2 + shift]);
                        // Uses the plate tables too, and also marks the id so its plates receive
                        // load patches.
                        raw.LoadPatchProperties.Add(id);
                        raw.PlateProperties[id] = properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        break;
                    }
                    case Strand7Keywords.LoadCase:
                        if (tokens.Count < 4) break;
                        loadCase = ToInt(tokens[1]);
                        // The name comes from token 3. The mass flag stays false until
                        // FlushLoadCase reads the case's data lines.
                        raw.LoadCases[loadCase] = (tokens[3], false);
                        properties = loadCaseData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        break;
                    case Strand7Keywords.NodeForce:
                        if (tokens.Count < 7) break;
                        // The force components come from tokens 4 to 6, skipping token 3.
                        raw.NodeForces.Add((ToInt(tokens[1]), ToInt(tokens[2]), new[] { ToDouble(tokens[4]), ToDouble(tokens[5]), ToDouble(tokens[6]) }));
                        break;
                    case Strand7Keywords.NodeTemperature:
                        if (tokens.Count < 5) break;
                        raw.NodeTemperatures.Add((ToInt(tokens[1]), ToInt(tokens[2]), ToDouble(tokens[4])));
                        break;
                    case Strand7Keywords.BeamLoadGlobal:
                    case Strand7Keywords.BeamLoadLocal:
                        if (tokens.Count < 8) break;
                        // The direction code is token 4, and the start and end magnitudes are
                        // tokens 6 and 7.
                        raw.BeamLoads.Add((ToInt(tokens[1]), ToInt(tokens[2]), keyword == Strand7Keywords.BeamLoadLocal, tokens[4], ToDouble(tokens[6]), ToDouble(tokens[7])));
                        break;
                    case Strand7Keywords.PlateLoad:
                        if (tokens.Count < 8) break;
                        // The three values come from tokens 5 to 7.
                        raw.PlateLoads.Add((ToInt(tokens[1]), ToInt(tokens[2]), new[] { ToDouble(tokens[5]), ToDouble(tokens[6]), ToDouble(tokens[7]) }));
                        break;
                    case Strand7Keywords.PlatePressure:
                        if (tokens.Count < 5) break;
                        raw.PlatePressures.Add((ToInt(tokens[1]), ToInt(tokens[2]), ToDouble(tokens[4])));
                        break;
                    case Strand7Keywords.PlateMass:
                        if (tokens.Count < 5) break;
                        raw.PlateMasses.Add((ToInt(tokens[1]), ToInt(tokens[2]), ToDouble(tokens[4])));
                        break;
                    case Strand7Keywords.BeamMass:
                        if (tokens.Count < 5) break;
                        raw.BeamMasses.Add((ToInt(tokens[1]), ToInt(tokens[2]), ToDouble(tokens[4])));
                        break;
                    case Strand7Keywords.NodeMass:
                        if (tokens.Count < 5) break;
                        raw.NodeMasses.Add((ToInt(tokens[1]), ToInt(tokens[2]), ToDouble(tokens[4])));
                        break;
                    case Strand7Keywords.NodeRestraint:
                    {
                        if (tokens.Count < 5) break;
                        int freedomCase = ToInt(tokens[1]);
                        if (!raw.Restraints.TryGetValue(freedomCase, out var restraints)) raw.Restraints[freedomCase] = restraints = new List<(int Node, string Dofs)>();
                        // Token 2 is the node. The freedom codes from token 5 onward are joined
                        // into one text.
                        restraints.Add((ToInt(tokens[2]), string.Join(Strand7Keywords.TokenSeparator, tokens.Skip(5))));
                        break;
                    }
                    case Strand7Keywords.LoadCombination:
                    {
                        if (tokens.Count < 3) break;
                        var members = new List<(int LoadCase, double Factor)>();
                        // The title comes from token 2, and the members list is filled by the data
                        // lines that follow.
                        raw.Combinations.Add((ToInt(tokens[1]), tokens[2], members));
                        combinationMembers = members;
                        break;
                    }
                    case Strand7Keywords.Stage:
                    {
                        // A stage header with fewer than three tokens is ignored, along with its
                        // data lines.
                        if (tokens.Count >= 3)
                        {
                            var members = new List<int>();
                            raw.Stages.Add((ToInt(tokens[1]), tokens[2], members));
                            stageMembers = members;
                        }
                        break;
                    }
                }
            }
            // The last load case has no header after it to close it, so it is flushed here.
            FlushLoadCase();
            return raw;

            // Close the open load case: its data lines decide whether it counts mass.
            void FlushLoadCase()
            {
                if (loadCaseData == null) return;
                // Mass counts only when the mass key's trimmed value equals Code1 exactly.
                bool countsMass = loadCaseData.TryGetValue(Strand7Keywords.LoadCaseMassKey, out var flag) && flag.Trim() == Strand7Keywords.Code1;
                if (raw.LoadCases.TryGetValue(loadCase, out var current)) raw.LoadCases[loadCase] = (current.Name, countsMass);
                // Clearing loadCaseData makes a second flush of the same case do nothing.
                loadCaseData = null;
            }
        }
    }
}
