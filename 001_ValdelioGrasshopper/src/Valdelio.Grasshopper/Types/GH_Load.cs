/*
 * Carries a Load through Grasshopper wires and can rebuild one from text, either a plain string or
 * the string form of other goo, through LoadSerialization.TryParse; ToString uses the load's
 * Summary.
 */
using System;
using Valdelio.Core.Loads;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Valdelio.Grasshopper.Types
{
    public class GH_Load : GH_Goo<Load>
    {
        public GH_Load()
        {
        }

        public GH_Load(Load value)
        {
            Value = value;
        }

        public GH_Load(GH_Load other)
        {
            Value = other.Value;
        }

        public override bool IsValid => Value != null;
        public override string TypeName => ValdelioInfoConstants.GH_LOAD_TYPENAME;
        public override string TypeDescription => ValdelioInfoConstants.GH_LOAD_DESCRIPTION;

        public override IGH_Goo Duplicate() => new GH_Load(this);

        public override string ToString() => Value?.Summary() ?? "unset load";

        public override bool CastFrom(object? source)
        {
            if (source == null)
                return false;

            switch (source)
            {
                case Load value:
                    Value = value;
                    return true;
                case GH_Load wrapped:
                    Value = wrapped.Value;
                    return true;
                // Only text is handled here: a raw string is used as it is, other goo is converted
                // to a string, and a blank result or a failed parse returns false with Value
                // unchanged.
                default:
                {
                    string? str = source as string;
                    if (str == null && source is IGH_Goo goo)
                        GH_Convert.ToString(goo, out str, GH_Conversion.Both);
                    // The text is trimmed first, so spaces around the text in a panel do not
                    // change the parse.
                    if (!string.IsNullOrWhiteSpace(str) && LoadSerialization.TryParse(str!.Trim(), out Load? parsed))
                    {
                        Value = parsed;
                        return true;
                    }
                    return false;
                }
            }
        }
    }
}
