/*
 * Carries a LoadCombination through Grasshopper wires and is valid whenever it holds a value; it
 * adds no cast of its own, so only the base GH_Goo conversions apply.
 */
using Valdelio.Core.Loads;
using Grasshopper.Kernel.Types;

namespace Valdelio.Grasshopper.Types
{
    public class GH_LoadCombination : GH_Goo<LoadCombination>
    {
        public GH_LoadCombination()
        {
        }

        public GH_LoadCombination(LoadCombination value)
        {
            Value = value;
        }

        public GH_LoadCombination(GH_LoadCombination other)
        {
            Value = other.Value;
        }

        public override bool IsValid => Value != null;
        public override string TypeName => ValdelioInfoConstants.GH_LOAD_COMBINATION_TYPENAME;
        public override string TypeDescription => ValdelioInfoConstants.GH_LOAD_COMBINATION_DESCRIPTION;

        public override IGH_Goo Duplicate() => new GH_LoadCombination(this);

        /// <summary>
        /// A null Value prints "unset combination" instead of throwing.
        /// </summary>
        public override string ToString() => Value?.ToString() ?? "unset combination";
    }
}
