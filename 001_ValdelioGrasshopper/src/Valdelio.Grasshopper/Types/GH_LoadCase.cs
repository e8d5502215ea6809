/*
 * Carries a LoadCase through Grasshopper wires; besides a bare case or another wrapper, any
 * non-blank text, or goo that converts to such text, becomes a case through
 * LoadCaseNaming.FromName.
 */
using System;
using Valdelio.Core.Loads;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Valdelio.Grasshopper.Types
{
    public class GH_LoadCase : GH_Goo<LoadCase>
    {
        public GH_LoadCase()
        {
        }

        public GH_LoadCase(LoadCase value)
        {
            Value = value;
        }

        public GH_LoadCase(GH_LoadCase other)
        {
            Value = other.Value;
        }

        /// <summary>
        /// Validity rests on the case having a non-empty Name rather than on Value being set.
        /// </summary>
        public override bool IsValid => !string.IsNullOrEmpty(Value.Name);
        public override string TypeName => ValdelioInfoConstants.GH_LOAD_CASE_TYPENAME;
        public override string TypeDescription => ValdelioInfoConstants.GH_LOAD_CASE_DESCRIPTION;

        public override IGH_Goo Duplicate() => new GH_LoadCase(this);

        public override string ToString() => Value.ToString();

        public override bool CastFrom(object? source)
        {
            if (source == null)
                return false;

            switch (source)
            {
                case LoadCase loadCase:
                    Value = loadCase;
                    return true;
                case GH_LoadCase other:
                    Value = other.Value;
                    return true;
                default:
                {
                    string? str = source as string;
                    if (str == null && source is IGH_Goo goo)
                        GH_Convert.ToString(goo, out str, GH_Conversion.Both);
                    // Unlike the load and cross-section casts, this branch has no parse that can
                    // reject text: each non-blank trimmed string goes to FromName and is accepted,
                    // so only null or blank text returns false.
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        Value = LoadCaseNaming.FromName(str!.Trim());
                        return true;
                    }
                    return false;
                }
            }
        }
    }
}
