/*
 * Reads text into named tables of name=value records. Physical lines are split on CR, LF or CRLF
 * and then joined wherever a line ends in an underscore. A "TABLE:" line selects the current
 * table, and each later line containing '=' is parsed into a record for it. Lines that come before
 * any header are dropped. Lookups through Table never return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Valdelio.Core.Sap2000
{
    public sealed class S2kFile
    {
        /// <summary>
        /// Keys ignore case, so headers that differ only in letter case fill the same list.
        /// </summary>
        private readonly Dictionary<string, List<S2kRecord>> _tables = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the stored list itself; an unknown name gives an empty array.
        /// </summary>
        public IReadOnlyList<S2kRecord> Table(string name) =>
            _tables.TryGetValue(name, out List<S2kRecord> records) ? records : Array.Empty<S2kRecord>();

        public static S2kFile ParseFile(string path) => Parse(File.ReadAllText(path));

        public static S2kFile Parse(string text)
        {
            var file = new S2kFile();
            List<S2kRecord> current = null;

            foreach (string raw in Lines(text))
            {
                string line = raw.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                if (line.StartsWith("TABLE:", StringComparison.OrdinalIgnoreCase))
                {
                    string name = TableName(line);
                    // A repeated table header appends to the earlier list instead of starting a
                    // new one.
                    if (!file._tables.TryGetValue(name, out current))
                    {
                        file._tables[name] = current = new List<S2kRecord>();
                    }

                    continue;
                }

                // Lines that come before the first header, or that contain no '=', are ignored.
                if (current is null || line.IndexOf('=') < 0)
                {
                    continue;
                }

                S2kRecord record = Record(line);
                if (record is not null)
                {
                    current.Add(record);
                }
            }

            return file;
        }

        /// <summary>
        /// Handles continuation lines. When a line, after trailing whitespace is trimmed, ends in
        /// '_', the underscore is dropped, a space is added and the next line is appended. For
        /// example, "A=1 _" followed by "B=2" yields "A=1  B=2". If the last line ends in '_', the
        /// pending buffer is still returned.
        /// </summary>
        private static IEnumerable<string> Lines(string text)
        {
            var buffer = new StringBuilder();
            foreach (string raw in SplitLines(text))
            {
                string line = raw.TrimEnd();
                if (line.EndsWith("_", StringComparison.Ordinal))
                {
                    buffer.Append(line, 0, line.Length - 1).Append(' ');
                    continue;
                }

                buffer.Append(line);
                yield return buffer.ToString();
                buffer.Clear();
            }

            if (buffer.Length > 0)
            {
                yield return buffer.ToString();
            }
        }

        /// <summary>
        /// CRLF counts as a single break, and a lone CR or LF each count as one. Text that ends in
        /// a newline yields no trailing empty line, and empty text yields nothing.
        /// </summary>
        private static IEnumerable<string> SplitLines(string text)
        {
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\n' || c == '\r')
                {
                    yield return text.Substring(start, i - start);
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }

                    start = i + 1;
                }
            }

            if (start < text.Length)
            {
                yield return text.Substring(start);
            }
        }

        /// <summary>
        /// Takes the text between the first two quotes, or falls back to everything after the
        /// six-character "TABLE:" prefix, trimmed. For example, TABLE:  "JOINT COORDINATES" gives
        /// JOINT COORDINATES.
        /// </summary>
        private static string TableName(string line)
        {
            int open = line.IndexOf('"');
            int close = open >= 0 ? line.IndexOf('"', open + 1) : -1;
            return open >= 0 && close > open
                ? line.Substring(open + 1, close - open - 1)
                : line.Substring(6).Trim();
        }

        /// <summary>
        /// Scans whitespace-separated name=value tokens, so Joint=1 Label="A B" X=0 gives Joint,
        /// Label and X with Label holding A B. Returns null when no named pair is found, as with
        /// the line "=5".
        /// </summary>
        private static S2kRecord Record(string line)
        {
            var record = new S2kRecord();
            int i = 0;
            int n = line.Length;
            bool any = false;

            while (i < n)
            {
                while (i < n && char.IsWhiteSpace(line[i]))
                {
                    i++;
                }

                if (i >= n)
                {
                    break;
                }

                int nameStart = i;
                while (i < n && line[i] != '=' && !char.IsWhiteSpace(line[i]))
                {
                    i++;
                }

                string name = line.Substring(nameStart, i - nameStart);
                // A name followed by whitespace or the end of the line is discarded. This means "X
                // =1" sets nothing, because "=1" then has an empty name.
                if (i >= n || line[i] != '=')
                {
                    continue;
                }

                // Moves past '='. The value can be empty: "X= Y=1" stores X as "".
                i++;
                string value;
                if (i < n && line[i] == '"')
                {
                    int valueStart = ++i;
                    // A quoted value may contain spaces, and an unclosed quote runs to the end of
                    // the line.
                    while (i < n && line[i] != '"')
                    {
                        i++;
                    }

                    value = line.Substring(valueStart, i - valueStart);
                    // Steps past the closing quote only when one was found.
                    if (i < n)
                    {
                        i++;
                    }
                }
                else
                {
                    int valueStart = i;
                    while (i < n && !char.IsWhiteSpace(line[i]))
                    {
                        i++;
                    }

                    value = line.Substring(valueStart, i - valueStart);
                }

                if (name.Length > 0)
                {
                    record.Set(name, value);
                    any = true;
                }
            }

            return any ? record : null;
        }
    }
}
