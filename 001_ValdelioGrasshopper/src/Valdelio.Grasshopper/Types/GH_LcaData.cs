/*
 * Carries an LcaProperties bag through Grasshopper wires; the wrapper is valid while it holds a
 * value, prints how many factors the bag has, and casts only from the bare bag or from another
 * wrapper.
 */
using Valdelio.Core.Materials;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Valdelio.Grasshopper.Types
{
    /// <summary>
    /// Grasshopper wrapper around an <see cref="LcaProperties"/> bag (embodied-carbon /
    /// end-of-life factors for lifecycle assessment). Just a carrier.
    /// </summary>
    public class GH_LcaData : GH_Goo<LcaProperties>
    {
        public GH_LcaData()
        {
        }

        public GH_LcaData(LcaProperties value)
        {
            Value = value;
        }

        public GH_LcaData(GH_LcaData other)
        {
            Value = other.Value;
        }

        public override bool IsValid => Value != null;
        public override string TypeName => ValdelioInfoConstants.GH_LCA_DATA_TYPENAME;
        public override string TypeDescription => ValdelioInfoConstants.GH_LCA_DATA_DESCRIPTION;

        public override IGH_Goo Duplicate() => new GH_LcaData(this);

        /// <summary>
        /// With three entries in Factors this prints "LCA data (3 factors)".
        /// </summary>
        public override string ToString() =>
            Value != null ? $"LCA data ({Value.Factors.Count} factors)" : "Unset LCA data";

        public override bool CastFrom(object? source)
        {
            // There is no separate null check: a null source matches neither type pattern, falls
            // to default and returns false.
            switch (source)
            {
                case LcaProperties direct:
                    Value = direct;
                    return true;
                case GH_LcaData same:
                    Value = same.Value;
                    return true;
                default:
                    return false;
            }
        }
    }
}
