/*
 * Helpers that gather load cases and load combinations from mixed Grasshopper inputs and write
 * combination results to component outputs. Load cases are merged by name without regard to letter
 * case. Combinations are collected without deduplication and can arrive as single objects, as
 * tables or as multi-line CSV text.
 */
using System.Globalization;
using System.Text;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Valdelio.Core.Loads;
using Valdelio.Grasshopper.Types;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Grasshopper.Helpers;

internal static class LoadConverters
{
    public static List<LoadCase> CollectLoadCases(IEnumerable<IGH_Goo>? values)
    {
        // Keys compare ordinal and case-insensitive, so "Dead" and "DEAD" end up as one entry
        // holding whichever LoadCase was seen last. Cases with a null or empty name are dropped.
        var byName = new Dictionary<string, LoadCase>(StringComparer.OrdinalIgnoreCase);

        if (values is null)
        {
            return [];
        }

        foreach (var value in values)
        {
            if (value is GH_LoadCase loadCaseGoo)
            {
                if (!string.IsNullOrEmpty(loadCaseGoo.Value.Name))
                {
                    byName[loadCaseGoo.Value.Name] = loadCaseGoo.Value;
                }

                continue;
            }

            if (value is not GH_Model modelGoo || modelGoo.Value is null)
            {
                continue;
            }

            // A model contributes the case of every load on every element, so a case used by
            // several loads collapses to one entry.
            foreach (Element element in modelGoo.Value.Elements)
            {
                foreach (Load load in element.Loads)
                {
                    if (!string.IsNullOrEmpty(load.Case.Name))
                    {
                        byName[load.Case.Name] = load.Case;
                    }
                }
            }
        }

        return byName.Values.ToList();
    }

    public static List<LoadCombination> CollectLoadCombinations(IEnumerable<IGH_Goo>? values)
    {
        var combinations = new List<LoadCombination>();

        if (values is null)
        {
            return combinations;
        }

        foreach (IGH_Goo value in values)
        {
            switch (value)
            {
                case GH_LoadCombination loadCombinationGoo when loadCombinationGoo.Value is not null:
                    combinations.Add(loadCombinationGoo.Value);
                    continue;
                case GH_LoadCombinationTable loadCombinationTableGoo when loadCombinationTableGoo.Value is not null:
                    combinations.AddRange(loadCombinationTableGoo.Value.Combinations);
                    continue;
            }

            // Anything else that converts to text is treated as CSV only when it contains a line
            // break; a single-line string is ignored.
            if (value is not null
                && value.CastTo(out string? text)
                && !string.IsNullOrWhiteSpace(text)
                && text.Contains('\n'))
            {
                combinations.AddRange(LoadCombinationTable.FromCsv(text).Combinations);
            }
        }

        return combinations;
    }

    public static void SetLoadOutputs(
        IGH_DataAccess da,
        int combinationsOutputIndex,
        int idsOutputIndex,
        int tableOutputIndex,
        List<LoadCase> loadCases,
        IReadOnlyList<LoadCombination> combinations)
    {
        // Writes three outputs from the same combination list: the wrapped objects, their names in
        // the same order, and the factor table.
        da.SetDataList(
            combinationsOutputIndex,
            combinations.Select(static combination => new GH_LoadCombination(combination)));

        da.SetDataList(
            idsOutputIndex,
            combinations.Select(static combination => combination.Name));

        da.SetData(tableOutputIndex, BuildFactorCsv(loadCases, combinations));
    }

    public static string BuildFactorCsv(
        List<LoadCase> loadCases,
        IReadOnlyList<LoadCombination> combinations)
    {
        var builder = new StringBuilder();
        builder.Append("ID");

        foreach (LoadCase loadCase in loadCases)
        {
            builder.Append(',').Append(FormatCsvValue(loadCase.Name));
        }

        builder.AppendLine();

        foreach (LoadCombination combination in combinations)
        {
            builder.Append(FormatCsvValue(combination.Name));

            foreach (LoadCase loadCase in loadCases)
            {
                // Zero factors are written as empty cells and other factors with the invariant "g"
                // format. With cases G and Q, a combination ULS1 with 1.35 on G and 0 on Q gives
                // the row ULS1,1.35, whatever the machine's culture.
                var value = combination.FactorOf(loadCase.Name);
                builder.Append(',')
                    .Append(value == 0d ? string.Empty : value.ToString("g", CultureInfo.InvariantCulture));
            }

            builder.AppendLine();
        }

        return builder.ToString();
    }

    private static string FormatCsvValue(string? value)
    {
        // Values containing a comma are wrapped in double quotes, so G,1 becomes "G,1". A null
        // value becomes an empty cell.
        if (value is null || !value.Contains(','))
        {
            return value ?? string.Empty;
        }

        return $"\"{value}\"";
    }
}
