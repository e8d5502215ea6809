using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Valdelio.Core.Connectors.Ifc
{
    /// <summary>
    /// One attribute of an IFC STEP entity, already decoded: a reference, a number, a
    /// string/enumeration, a typed value (<c>IFCLENGTHMEASURE(…)</c> collapses to its single argument),
    /// or a nested list. This is a sum type; a field is read through one of the predicates
    /// (<see cref="IsRef"/>, <see cref="IsNull"/>) and the typed accessors, which return null on the wrong kind.
    /// </summary>
    public sealed class IfcArg
    {
        /// <summary>What this argument holds; selects which field is meaningful.</summary>
        public enum K
        {
            /// <summary><c>$</c> — unset/null.</summary>
            Null,
            /// <summary><c>*</c> — derived; computed from other attributes.</summary>
            Star,
            /// <summary><c>#n</c> — a reference to entity <c>n</c>.</summary>
            Ref,
            /// <summary>A numeric literal.</summary>
            Number,
            /// <summary>A quoted string.</summary>
            Text,
            /// <summary>A <c>.like.this.</c> enumeration value.</summary>
            Enum,
            /// <summary>A parenthesised list of arguments.</summary>
            List
        }

        /// <summary>What this argument is.</summary>
        public K Kind { get; private set; }
        /// <summary>When <see cref="Kind"/> is <see cref="K.Ref"/>, the referenced entity id.</summary>
        public int Ref { get; private set; }
        /// <summary>When <see cref="Kind"/> is <see cref="K.Number"/>, the numeric value.</summary>
        public double Number { get; private set; }
        /// <summary>When <see cref="Kind"/> is <see cref="K.Text"/> or <see cref="K.Enum"/>, the text.</summary>
        public string? Text { get; private set; }
        /// <summary>When <see cref="Kind"/> is <see cref="K.List"/>, the nested arguments.</summary>
        public IReadOnlyList<IfcArg>? Items { get; private set; }
        /// <summary>For a list given as a typed value such as <c>IFCARCINDEX((1,2,3))</c>, that type's name; else null.</summary>
        public string? TypeName { get; private set; }

        /// <summary>True for a <c>#n</c> reference.</summary>
        public bool IsRef => Kind == K.Ref;
        /// <summary>True for an unset/<c>$</c> value.</summary>
        public bool IsNull => Kind == K.Null;
        /// <summary>The referenced entity id, or null if this isn't a reference.</summary>
        public int? AsRef => Kind == K.Ref ? Ref : null;
        /// <summary>The numeric value, or null if this isn't a number.</summary>
        public double? AsNumber => Kind == K.Number ? Number : null;
        /// <summary>The text of a string or enum, or null if this is neither.</summary>
        public string? AsText => Kind is K.Text or K.Enum ? Text : null;

        // ---- parsing ----

        private static readonly IfcArg NullArg = new() { Kind = K.Null };
        private static readonly IfcArg StarArg = new() { Kind = K.Star };
        private static readonly IReadOnlyList<IfcArg> EmptyList = Array.Empty<IfcArg>();

        /// <summary>
        /// Parses an attribute list between commas — the inside of an entity's parentheses, or the
        /// body of a nested list.
        /// </summary>
        /// <param name="s">The list body (without the surrounding parentheses).</param>
        /// <returns>The decoded arguments in order.</returns>
        public static IReadOnlyList<IfcArg> ParseList(string? s)
        {
            if (string.IsNullOrEmpty(s)) return EmptyList;
            var list = new List<IfcArg>();
            int i = 0, n = s!.Length;
            while (i < n)
            {
                var a = ParseOne(s, ref i);
                list.Add(a);
                while (i < n && s[i] != ',') i++; // skip anything unparsed up to the next comma
                if (i < n) i++;              // consume ','
            }
            return list;
        }

        private static IfcArg ParseOne(string s, ref int i)
        {
            int n = s.Length;
            while (i < n && char.IsWhiteSpace(s[i])) i++;
            if (i >= n) return NullArg;
            char c = s[i];

            switch (c)
            {
                case '$':
                    i++;
                    return NullArg;
                case '*':
                    i++;
                    return StarArg;
                case '#':
                    i++;
                    int rs = i;
                    while (i < n && char.IsDigit(s[i])) i++;
                    int.TryParse(s.Substring(rs, i - rs), out int rid);
                    return new IfcArg { Kind = K.Ref, Ref = rid };
                case '\'':
                {
                    i++;
                    var sb = new StringBuilder();
                    while (i < n)
                    {
                        char ch = s[i];
                        if (ch == '\'')
                        {
                            if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(ch);
                        i++;
                    }
                    return new IfcArg { Kind = K.Text, Text = sb.ToString() };
                }
                case '.':
                {
                    i++;
                    int es = i;
                    while (i < n && s[i] != '.') i++;
                    var et = s.Substring(es, i - es);
                    if (i < n) i++; // skip the closing '.'
                    return new IfcArg { Kind = K.Enum, Text = et };
                }
                case '(':
                {
                    string body = ReadBalancedParen(s, ref i);
                    return new IfcArg { Kind = K.List, Items = ParseList(body) };
                }
                default:
                {
                    int ts = i;
                    if (char.IsLetter(c) || c == '_')
                    {
                        while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;

                        // A typed value like IFCLENGTHMEASURE(250.) — collapse to its argument.
                        if (i < n && s[i] == '(')
                        {
                            string typeName = s.Substring(ts, i - ts);
                            var inner = ParseList(ReadBalancedParen(s, ref i));
                            if (inner.Count == 1 && inner[0].Kind == K.List) inner[0].TypeName = typeName;
                            return inner.Count == 1 ? inner[0] : new IfcArg { Kind = K.List, Items = inner };
                        }

                        return new IfcArg { Kind = K.Text, Text = s.Substring(ts, i - ts) }; // a bare word kept as text
                    }

                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.' || s[i] == '-' || s[i] == '+' || s[i] == 'e' || s[i] == 'E')) i++;
                    string tok = s.Substring(ts, i - ts);

                    if (!double.TryParse(tok, NumberStyles.Any, CultureInfo.InvariantCulture, out double v))
                        return new IfcArg { Kind = K.Text, Text = tok };
                    return new IfcArg { Kind = K.Number, Number = v };
                }
            }
        }

        /// <summary>Reads a balanced parenthesised group (handling nested parens and quoted strings) starting at <c>s[i] == '('</c>; advances <paramref name="i"/> past the closing <c>)</c> and returns the inside.</summary>
        /// <param name="s">The source text.</param>
        /// <param name="i">In/out read cursor.</param>
        /// <returns>The body between the outermost parentheses.</returns>
        private static string ReadBalancedParen(string s, ref int i)
        {
            int n = s.Length;
            int bs = i;
            int depth = 0;
            bool inStr = false;
            while (i < n)
            {
                char ch = s[i];
                if (inStr)
                {
                    if (ch == '\'') { if (i + 1 < n && s[i + 1] == '\'') i++; else inStr = false; }
                }
                else if (ch == '\'') inStr = true;
                else if (ch == '(') depth++;
                else if (ch == ')')
                {
                    depth--;
                    if (depth == 0) { i++; break; }
                }
                i++;
            }
            return s.Substring(bs + 1, Math.Max(0, i - 1 - (bs + 1)));
        }
    }

    /// <summary>One STEP entity (<c>#id = TYPE(args);</c>), its argument list parsed lazily on first access.</summary>
    public sealed class IfcEntity
    {
        /// <summary>The numeric entity id (the <c>n</c> of <c>#n</c>).</summary>
        public int Id { get; internal set; }
        /// <summary>The STEP type name, upper-cased (e.g. <c>IFCPROJECT</c>).</summary>
        public string Type { get; internal set; } = null!;
        /// <summary>The raw text between the entity's parentheses.</summary>
        internal string ArgsText { get; set; } = null!;
        private IReadOnlyList<IfcArg>? _args;

        /// <summary>This entity's attribute list, parsed on first access and cached.</summary>
        public IReadOnlyList<IfcArg> Args => _args ??= IfcArg.ParseList(ArgsText);

        /// <summary>The attribute at zero-based <paramref name="index"/>, or null if out of range.</summary>
        /// <param name="index">The attribute index.</param>
        /// <returns>The attribute, or null.</returns>
        public IfcArg? Arg(int index) => index >= 0 && index < Args.Count ? Args[index] : null;

        public override string ToString() => $"#{Id}={Type}";
    }

    /// <summary>The authoring options for writing an IFC file.</summary>
    public sealed class IfcWriteOptions
    {
        /// <summary>Model-length → metres scale for the project units (1 for a metre document).</summary>
        public double ModelLengthToMetres { get; set; } = 1.0;
        /// <summary>Project name embedded in the header and entities.</summary>
        public string ProjectName { get; set; } = "Valdelio";
        /// <summary>Timestamp embedded in the header.</summary>
        public string Timestamp { get; set; } = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture);
    }
}
