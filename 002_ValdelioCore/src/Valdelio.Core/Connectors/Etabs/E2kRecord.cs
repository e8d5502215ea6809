using System;
using System.Collections.Generic;
using System.Globalization;

namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// One source token: its value, plus whether it was a double-quoted string or a bare
    /// token. Keyword matching uses bare tokens only, case-insensitively.
    /// </summary>
    public struct E2kToken
    {
        private readonly string value;
        private readonly bool quoted;

        public E2kToken(string value, bool quoted)
        {
            this.value = value;
            this.quoted = quoted;
        }

        public string Value => value;
        public bool Quoted => quoted;

        public override string ToString()
            => Quoted ? "\"" + Value + "\"" : Value;
    }

    /// <summary>
    /// One E2K command together with the section it was read from and its tokens.
    /// </summary>
    public sealed class E2kRecord
    {
        private readonly string section;
        private readonly string command;
        private readonly IReadOnlyList<E2kToken> tokens;

        public E2kRecord(string section, string command, IReadOnlyList<E2kToken> tokens)
        {
            this.section = section;
            this.command = command;
            this.tokens = tokens;
        }

        public string Section => section;
        public string Command => command;
        public IReadOnlyList<E2kToken> Tokens => tokens;

        /// <summary>The first token, the object name by E2K convention (null when empty).</summary>
        public string Name
            => Tokens.Count > 0 ? Tokens[0].Value : null;

        /// <summary>The token at the zero-based position, or null when it does not exist.</summary>
        public string TokenAt(int index)
            => index >= 0 && index < Tokens.Count ? Tokens[index].Value : null;

        /// <summary>
        /// Keyword lookup: the token directly after a bare (unquoted) KEY token, compared
        /// ordinally, ignoring case.
        /// </summary>
        public bool TryGetField(string key, out string value)
        {
            // The loop stops one short of the end, so a key as the last token has no value and
            // counts as absent. The first match wins, and later duplicates are ignored.
            for (int index = 0; index < Tokens.Count - 1; index++)
            {
                // A quoted token never matches a key, but it can be the value after one.
                if (!Tokens[index].Quoted && string.Equals(Tokens[index].Value, key, StringComparison.OrdinalIgnoreCase))
                {
                    value = Tokens[index + 1].Value;
                    return true;
                }
            }
            // On a miss the out value is empty, not null; GetString turns a miss into null.
            value = string.Empty;
            return false;
        }

        public string GetString(string key)
            => TryGetField(key, out string value) ? value : null;

        /// <summary>
        /// NumberStyles.Any with the invariant culture reads "1,200.5" as 1200.5. A value that
        /// fails to parse gives null, the same as a missing key.
        /// </summary>
        public double? GetDouble(string key)
            => TryGetField(key, out string value)
               && double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out double number)
                   ? number : (double?)null;

        public bool HasField(string key)
            => TryGetField(key, out _);
    }
}
