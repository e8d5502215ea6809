using System.Collections.Generic;

namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// An area object's assignment to a story with a section.
    /// </summary>
    public sealed class EtabsAreaAssign
    {
        public EtabsAreaAssign(
            string area,
            string story,
            string section,
            IReadOnlyDictionary<string, double> modifiers = null)
        {
            Area = area;
            Story = story;
            Section = section;
            // Reuses the shared empty dictionary from EtabsLineAssign instead of allocating one,
            // so Modifiers is never null.
            Modifiers = modifiers ?? EtabsLineAssign.EmptyModifiers;
        }

        /// <summary>The area object's name.</summary>
        public string Area { get; }

        public string Story { get; }

        /// <summary>
        /// The area/shell section property name, when one was given.
        /// </summary>
        public string Section { get; }

        /// <summary>
        /// The modifier values; empty when none were given.
        /// </summary>
        public IReadOnlyDictionary<string, double> Modifiers { get; }
    }
}
