/*
 * Turns ETABS .e2k text into a flat list of records. Parse walks the lines that ReadLines yields
 * and skips blank ones. A line starting with '$' becomes the current section heading, which tags
 * every later record until the next heading. Each other line goes through Tokenize, where the
 * first token becomes the command and the rest become its arguments. InSection and WithCommand
 * then filter Records lazily, by section substring and by exact command, both ignoring case.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// A parsed ETABS .e2k file, grouped into <see cref="E2kRecord"/> statements
    /// and remembering the <c>$</c> section heading each one belongs to.
    /// This parser only tokenises.
    /// </summary>
    public sealed class E2kFile
    {
        public E2kFile(IReadOnlyList<E2kRecord> records)
        {
            Records = records;
        }

        public IReadOnlyList<E2kRecord> Records { get; }

        /// <summary>All records whose section title contains <paramref name="sectionContains"/>, case-insensitively.</summary>
        public IEnumerable<E2kRecord> InSection(string sectionContains)
        {
            foreach (var record in Records)
                if (record.Section.IndexOf(sectionContains, StringComparison.OrdinalIgnoreCase) >= 0)
                    yield return record;
        }

        /// <summary>All records with this exact (case-insensitive) command keyword.</summary>
        public IEnumerable<E2kRecord> WithCommand(string command)
        {
            foreach (var record in Records)
                if (string.Equals(record.Command, command, StringComparison.OrdinalIgnoreCase))
                    yield return record;
        }

        public static E2kFile ParseFile(string path) => Parse(File.ReadAllText(path));

        public static E2kFile Parse(string text)
        {
            var records = new List<E2kRecord>();
            // Any statement that appears before the first '$' heading is recorded with this empty
            // section.
            string section = string.Empty;

            foreach (string rawLine in ReadLines(text))
            {
                string line = rawLine.Trim();
                if (line.Length == 0)
                    continue;

                if (line[0] == '$')
                {
                    // Leading dollars and spaces are stripped, so "$ POINT COORDINATES" becomes
                    // "POINT COORDINATES".
                    section = line.TrimStart('$', ' ').Trim();
                    continue;
                }

                var tokens = Tokenize(line);
                if (tokens.Count == 0)
                    continue;

                string command = tokens[0].Value;
                // Copies the tokens after the command, so a one-token line gives a record with an
                // empty argument list.
                var rest = tokens.GetRange(1, tokens.Count - 1);
                records.Add(new E2kRecord(section, command, rest));
            }

            return new E2kFile(records);
        }

        /// <summary>Splits on <c>\n</c>, <c>\r</c> and <c>\r\n</c> without materialising a single string[] for the whole file.</summary>
        private static IEnumerable<string> ReadLines(string text)
        {
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (ch == '\n' || ch == '\r')
                {
                    yield return text.Substring(start, i - start);
                    // Skips the '\n' of a "\r\n" pair, so "a\r\nb" yields "a" and "b" rather than
                    // an extra empty line between them.
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    start = i + 1;
                }
            }
            // Emits trailing text that has no final line break; text ending in a break adds no
            // empty last line.
            if (start < text.Length)
                yield return text.Substring(start);
        }

        /// <summary>Splits one statement line into tokens, honouring double quotes.</summary>
        private static List<E2kToken> Tokenize(string line)
        {
            var tokens = new List<E2kToken>();
            int i = 0, n = line.Length;

            while (i < n)
            {
                while (i < n && char.IsWhiteSpace(line[i])) i++;
                if (i >= n) break;

                if (line[i] == '"')
                {
                    // Moves past the opening quote. An unclosed quote runs to the end of the line,
                    // and "" gives an empty token that is still flagged as quoted.
                    int start = ++i;
                    while (i < n && line[i] != '"') i++;
                    tokens.Add(new E2kToken(line.Substring(start, i - start), true));
                    if (i < n) i++; // closing quote
                }
                else
                {
                    int start = i;
                    while (i < n && !char.IsWhiteSpace(line[i])) i++;
                    tokens.Add(new E2kToken(line.Substring(start, i - start), false));
                }
            }

            return tokens;
        }
    }
}
