using System;
using System.Collections.Generic;
using System.IO;

namespace Valdelio.Core.Connectors.Ifc
{
    /// <summary>
    /// A parsed IFC STEP file: the index-keyed entity map. This is the
    /// subset-aware <em>reader</em> — an inspection and geometry-extraction layer, not a general
    /// STEP toolkit.
    /// </summary>
    public sealed class IfcFile
    {
        /// <summary>
        /// Keyed by the number after '#'. When a file defines an id twice, the later definition
        /// replaces the earlier one.
        /// </summary>
        private readonly Dictionary<int, IfcEntity> _byId;

        private IfcFile(Dictionary<int, IfcEntity> byId) => _byId = byId;

        /// <summary>The number of entities in the file.</summary>
        public int Count => _byId.Count;

        /// <summary>Look up an entity by id (<c>#7</c> → <c>file[7]</c>); null if absent.</summary>
        public IfcEntity? this[int id] => _byId.TryGetValue(id, out var e) ? e : null;

        /// <summary>Every entity in the file.</summary>
        public IEnumerable<IfcEntity> Entities => _byId.Values;

        /// <summary>Resolve an attribute through a reference; a non-ref or unknown id yields null.</summary>
        /// <param name="arg">The attribute (typically a <see cref="IfcArg.K.Ref"/>).</param>
        /// <returns>The referenced entity, or null.</returns>
        public IfcEntity? Follow(IfcArg? arg) => arg is { IsRef: true } ? this[arg.Ref] : null;

        /// <summary>Every entity whose type is one of the given names (case-insensitive).</summary>
        /// <param name="types">The STEP type names to keep (e.g. <c>"IFCBEAM"</c>).</param>
        /// <returns>The matching entities, in file order.</returns>
        public IEnumerable<IfcEntity> OfTypes(params string[] types)
        {
            // Stored types are already upper-cased, but the case-insensitive comparer also lets
            // callers pass lower-case names. An empty type list matches nothing.
            var set = new HashSet<string>(types, StringComparer.OrdinalIgnoreCase);
            foreach (var e in _byId.Values)
                if (set.Contains(e.Type)) yield return e;
        }

        /// <summary>Read a STEP file from disk and parse it.</summary>
        /// <param name="path">The path to the <c>.ifc</c> file.</param>
        /// <returns>The parsed file.</returns>
        public static IfcFile ParseFile(string path) => Parse(File.ReadAllText(path));

        /// <summary>Parses IFC STEP text. Scans for <c>#n = TYPE(…)</c> statements.</summary>
        /// <param name="text">The STEP text.</param>
        /// <returns>The parsed file.</returns>
        public static IfcFile Parse(string text)
        {
            var byId = new Dictionary<int, IfcEntity>();
            int i = 0, n = text.Length;

            while (i < n)
            {
                // Find the next entity-id marker '#'.
                while (i < n && text[i] != '#') i++;
                if (i >= n) break;
                // From here on, each failed check below uses continue. Scanning then resumes from
                // the current position, so a stray '#' never aborts the parse.
                i++;

                int id = 0;
                bool hasDigit = false;
                while (i < n && char.IsDigit(text[i])) { id = id * 10 + (text[i] - '0'); i++; hasDigit = true; }
                if (!hasDigit) continue;
                while (i < n && char.IsWhiteSpace(text[i])) i++;
                // A "#n" not followed by '=' is a reference, not a definition, so it is skipped.
                if (i >= n || text[i] != '=') continue;
                i++;

                // Type name (letters, digits, underscores), upper-cased.
                while (i < n && char.IsWhiteSpace(text[i])) i++;
                int ts = i;
                while (i < n && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
                if (i == ts) continue;
                // Upper-casing keeps Type comparisons independent of the case used in the file.
                var type = text.Substring(ts, i - ts).ToUpperInvariant();

                while (i < n && char.IsWhiteSpace(text[i])) i++;
                if (i >= n || text[i] != '(') continue;

                // Balanced paren group via shared depth counting with string awareness.
                int bodyStart = i;
                int depth = 0;
                bool inStr = false;
                // The opening '(' takes depth to 1, so depth returns to 0 only at its matching
                // ')'. Parentheses inside quoted strings are not counted.
                while (i < n)
                {
                    char c = text[i];
                    if (inStr)
                    {
                        // A doubled quote ('') is an escaped quote inside a string. Skipping its
                        // second character keeps it from ending the string.
                        if (c == '\'') { if (i + 1 < n && text[i + 1] == '\'') i++; else inStr = false; }
                    }
                    else if (c == '\'') inStr = true;
                    else if (c == '(') depth++;
                    else if (c == ')')
                    {
                        depth--;
                        if (depth == 0) { i++; break; }
                    }
                    i++;
                }
                // After the break, i is one past the closing ')', so both parentheses are dropped.
                // For "(1,2)" at bodyStart 0, i is 5 and the length is 3, giving "1,2". Math.Max
                // keeps the length from going negative when the text ends right after '('.
                var argsText = text.Substring(bodyStart + 1, Math.Max(0, i - 1 - (bodyStart + 1)));

                // Only the raw text is stored. Attributes are decoded on first access to Args.
                byId[id] = new IfcEntity { Id = id, Type = type, ArgsText = argsText };

                while (i < n && text[i] != ';') i++; // skip to end of statement
            }
            return new IfcFile(byId);
        }
    }
}
