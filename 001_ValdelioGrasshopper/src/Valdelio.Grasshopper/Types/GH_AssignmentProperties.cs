/*
 * Carries an AssignmentProperties object through Grasshopper wires; the wrapper is valid only
 * while it holds a non-null value and casts only from the bare object or from another such
 * wrapper.
 */
using Valdelio.Core.StructuralModels;
using Grasshopper.Kernel.Types;

namespace Valdelio.Grasshopper.Types
{
    /// <summary>
    /// Wraps an <see cref="AssignmentProperties"/> bag so it can travel along a GH wire.
    /// </summary>
    public class GH_AssignmentProperties : GH_Goo<AssignmentProperties>
    {
        public GH_AssignmentProperties()
        {
        }

        public GH_AssignmentProperties(AssignmentProperties value)
        {
            Value = value;
        }

        public GH_AssignmentProperties(GH_AssignmentProperties other)
        {
            Value = other.Value;
        }

        public override bool IsValid => Value != null;
        public override string TypeName => ValdelioInfoConstants.GH_ASSIGNMENT_PROPERTIES_TYPENAME;
        public override string TypeDescription => ValdelioInfoConstants.GH_ASSIGNMENT_PROPERTIES_DESCRIPTION;

        /// <summary>
        /// A duplicate is a fresh wrapper that holds other.Value through the copy constructor.
        /// </summary>
        public override IGH_Goo Duplicate() => new GH_AssignmentProperties(this);

        public override string ToString() => Value?.ToString() ?? "Assignment Properties";

        /// <summary>
        /// Null and every other source type return false, so the cast fails and Value stays as it
        /// was.
        /// </summary>
        public override bool CastFrom(object? source)
        {
            if (source == null)
                return false;

            switch (source)
            {
                case AssignmentProperties value:
                    Value = value;
                    return true;
                case GH_AssignmentProperties wrapped:
                    Value = wrapped.Value;
                    return true;
                default:
                    return false;
            }
        }
    }
}
