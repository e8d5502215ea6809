/*
 * Carries a LoadCombinationTable through Grasshopper wires and prints a one-line summary of its
 * size; it defines no cast of its own.
 */
using Valdelio.Core.Loads;
using Grasshopper.Kernel.Types;

namespace Valdelio.Grasshopper.Types
{
    public class GH_LoadCombinationTable : GH_Goo<LoadCombinationTable>
    {
        public GH_LoadCombinationTable()
        {
        }

        public GH_LoadCombinationTable(LoadCombinationTable value)
        {
            Value = value;
        }

        public GH_LoadCombinationTable(GH_LoadCombinationTable other)
        {
            Value = other.Value;
        }

        public override bool IsValid => Value != null;
        public override string TypeName => ValdelioInfoConstants.GH_LOAD_COMBINATION_TABLE_TYPENAME;
        public override string TypeDescription => ValdelioInfoConstants.GH_LOAD_COMBINATION_TABLE_DESCRIPTION;

        public override IGH_Goo Duplicate() => new GH_LoadCombinationTable(this);

        public override string ToString()
        {
            if (Value == null)
                return "unset combination table";

            // A table with 12 combinations over 4 load cases prints "Combination table: 12
            // combinations, 4 load cases".
            return $"Combination table: {Value.Combinations.Count} combinations, {Value.LoadCases.Count} load cases";
        }
    }
}
