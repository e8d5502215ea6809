namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// A shell section property from the ETABS model.
    /// </summary>
    public sealed class EtabsShellProperty
    {
        /// <summary>The property name.</summary>
        public string Name { get; internal set; } = string.Empty;

        /// <summary>
        /// Stays Unknown until a kind is set, so a property whose kind was never read can still be
        /// told apart.
        /// </summary>
        public EtabsShellKind Kind { get; internal set; } = EtabsShellKind.Unknown;

        /// <summary>The shell material name.</summary>
        public string? Material { get; internal set; }

        public double? Thickness { get; internal set; }

        /// <summary>The verbatim ModelingType column, for example ShellThin / ShellThick / Membrane.</summary>
        public string? ModelingType { get; internal set; }
    }
}
