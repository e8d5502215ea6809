using System.Collections.Generic;

namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// One component (load case or nested combination) of an <see cref="EtabsCombo"/>.
    /// </summary>
    public readonly struct EtabsComboComponent
    {
        public EtabsComboComponent(string reference, double scaleFactor)
        {
            Reference = reference;
            ScaleFactor = scaleFactor;
        }

        /// <summary>The load case or combination name.</summary>
        public string Reference { get; }

        /// <summary>The component's own multiplier.</summary>
        public double ScaleFactor { get; }
    }

    /// <summary>
    /// A load combination of the ETABS model.
    /// </summary>
    public sealed class EtabsCombo
    {
        /// <summary>
        /// Only the name is fixed here; Type and Components are filled in after construction.
        /// </summary>
        public EtabsCombo(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The combination type, for example ENVELOPE or LINEAR ADD; <c>null</c> when none was given.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Starts empty and keeps components in the order added; nothing here rejects a repeated
        /// reference.
        /// </summary>
        public List<EtabsComboComponent> Components { get; } = new List<EtabsComboComponent>();
    }
}
