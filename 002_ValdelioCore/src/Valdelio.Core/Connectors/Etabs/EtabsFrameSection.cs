namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// A frame section property from the ETABS model.
    /// </summary>
    public sealed class EtabsFrameSection
    {
        /// <summary>
        /// The section name, for example W12X26.
        /// </summary>
        public string Name { get; internal set; } = string.Empty;

        /// <summary>The verbatim Material column.</summary>
        public string? Material { get; internal set; }

        /// <summary>The verbatim Shape column.</summary>
        public string? Shape { get; internal set; }

        /// <summary>
        /// Each dimension is null when the file gave no value, which keeps a missing dimension
        /// apart from a real zero.
        /// </summary>
        public double? Depth { get; internal set; }

        public double? Width { get; internal set; }

        public double? Diameter { get; internal set; }

        public double? FlangeThickness { get; internal set; }

        public double? WebThickness { get; internal set; }
    }
}
