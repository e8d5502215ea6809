namespace Valdelio.Core.Loads;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

/// <summary>
/// The load combinations laid out as a factor MATRIX — the form engineers actually read and
/// edit: one row per combination, one column per load case, zero shown as blank. A combination is
/// the sparse <c>case name to factor</c> dictionary; this view enumerates it against an ordered
/// case list (a combination's factor for a case it doesn't name is blank, i.e. not in the
/// combination). Pure data.
/// </summary>
public sealed class LoadCombinationTable
{
    private readonly List<LoadCase> _cases;
    private readonly List<LoadCombination> _combinations;

    public LoadCombinationTable(IEnumerable<LoadCase> loadCases, IEnumerable<LoadCombination> combinations)
    {
        // The inputs are copied into lists, so later changes to the source sequences can't shift
        // rows or columns.
        _cases = loadCases != null ? loadCases.ToList() : new List<LoadCase>();
        _combinations = combinations != null ? combinations.ToList() : new List<LoadCombination>();
    }

    /// <summary>Column order — the case each position names.</summary>
    public IReadOnlyList<LoadCase> LoadCases => _cases;

    /// <summary>Row order — top to bottom.</summary>
    public IReadOnlyList<LoadCombination> Combinations => _combinations;

    /// <summary>The factor <c>Combinations[combinationIndex]</c> assigns <c>LoadCases[loadCaseIndex]</c>, or <c>0</c>.</summary>
    public double Factor(int combinationIndex, int loadCaseIndex) =>
        _combinations[combinationIndex].FactorOf(_cases[loadCaseIndex].Name);

    /// <summary>Row 0: "Combination" then the case names, in column order.</summary>
    public IReadOnlyList<string> Header()
    {
        var h = new List<string>(_cases.Count + 1) { "Combination" };
        h.AddRange(_cases.Select(c => c.Name));
        return h;
    }

    /// <summary>All factors, row (combination) by column (case). Zero = not in the combination.</summary>
    public double[,] FactorMatrix()
    {
        // Empty case or combination lists give a zero-length dimension rather than an error.
        var m = new double[_combinations.Count, _cases.Count];
        for (int r = 0; r < _combinations.Count; r++)
            for (int col = 0; col < _cases.Count; col++)
                m[r, col] = _combinations[r].FactorOf(_cases[col].Name);
        return m;
    }

    /// <summary>Full CSV of the table, blanks for the unset cells, case names quoted only when they'd otherwise break.</summary>
    public string ToCsv()
    {
        var sb = new StringBuilder();
        AppendRow(sb, Header());
        foreach (LoadCombination combo in _combinations)
        {
            // a combination and the cases can be positionally aligned — built off one loop each
            var row = new List<string>(_cases.Count + 1) { combo.Name };
            foreach (LoadCase c in _cases)
            {
                // FactorOf returns exactly 0 when the case isn't in the combination — check the
                // double directly rather than going through a string and comparing text
                double f = combo.FactorOf(c.Name);
                // Zero is written blank, and FromCsv skips blanks, so a round trip keeps the
                // sparse form. "R" with invariant culture writes 1.35 as "1.35" in every locale,
                // so it parses back to the same double.
                row.Add(f == 0 ? string.Empty : f.ToString("R", CultureInfo.InvariantCulture));
            }
            AppendRow(sb, row);
        }

        return sb.ToString();
    }

    private static void AppendRow(StringBuilder sb, IReadOnlyList<string> row)
    {
        for (int i = 0; i < row.Count; i++)
        {
            if (i > 0) sb.Append(',');
            sb.Append(Field(row[i]));
        }
        // Rows end with a bare '\n'.
        sb.Append('\n');
    }

    private static string Field(string s)
    {
        if (s == null) s = string.Empty;
        // Only fields containing a comma, quote or newline are quoted, with inner quotes doubled,
        // e.g. a"b becomes "a""b".
        if (s.IndexOf(',') < 0 && s.IndexOf('"') < 0 && s.IndexOf('\n') < 0) return s;
        return "\"" + s.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>Parses <see cref="ToCsv"/> output back into a table (case names in the header).</summary>
    public static LoadCombinationTable FromCsv(string csv)
    {
        // every \r removed, then split on \n — handles \r\n line endings.
        IEnumerable<string> lines = (csv ?? string.Empty).Replace("\r", string.Empty)
            .Split('\n').Where(l => l.Trim().Length > 0);
        // Blank lines were dropped above, so rows[0] is the first non-blank line.
        var rows = lines.Select(ParseLine).ToList();
        // The header needs a leading cell plus at least one case column, otherwise the table is
        // empty.
        if (rows.Count == 0 || rows[0].Count < 2)
            return new LoadCombinationTable(Array.Empty<LoadCase>(), Array.Empty<LoadCombination>());

        // The first header cell is ignored. A blank case name keeps a null slot so later columns
        // stay aligned, and nulls are dropped at the end. Nature is inferred from the name because
        // the CSV carries none; self-weight and description are not restored.
        var cases = rows[0].Skip(1)
            .Select(n => string.IsNullOrWhiteSpace(n) ? (LoadCase?)null : new LoadCase(n.Trim(), LoadCaseNaming.Infer(n))).ToList();
        var combos = new List<LoadCombination>();
        foreach (List<string> r in rows.Skip(1))
        {
            // Rows with no combination name are skipped.
            if (r.Count == 0 || string.IsNullOrWhiteSpace(r[0])) continue;

            var factors = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            // Cells past the last header column are ignored. Short rows simply omit the trailing
            // cases.
            for (int i = 1; i < r.Count && i <= cases.Count; i++)
            {
                // Unparseable and zero cells are left out. Header names differing only in case
                // share one key, and the later column wins.
                if (cases[i - 1] != null && double.TryParse(r[i], NumberStyles.Float, CultureInfo.InvariantCulture, out double f) && f != 0)
                    factors[cases[i - 1]!.Value.Name] = f;
            }

            combos.Add(new LoadCombination(r[0].Trim(), factors));
        }

        return new LoadCombinationTable(cases.OfType<LoadCase>(), combos);
    }

    /// <summary>A CSV line back into its fields, honouring the quoting <see cref="Field"/> emits.</summary>
    private static List<string> ParseLine(string line)
    {
        // A doubled quote inside a quoted field yields one quote character, mirroring Field.
        var fields = new List<string>();
        var cur = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (quoted)
            {
                if (c == '"')
                {
                    if (i + 1 < line.Length && line[i + 1] == '"') { cur.Append('"'); i++; }
                    else quoted = false;
                }
                else cur.Append(c);
            }
            else
            {
                if (c == '"') quoted = true;
                else if (c == ',') { fields.Add(cur.ToString()); cur.Clear(); }
                else cur.Append(c);
            }
        }

        // The last field is added after the loop, so "a," gives "a" and an empty field, and every
        // line yields at least one field.
        fields.Add(cur.ToString());
        return fields;
    }
}
