namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>Options for importing an ETABS .e2k file.</summary>
    public sealed class EtabsImportOptions
    {
        /// <summary>Import columns.</summary>
        public bool IncludeColumns { get; set; } = true;
        /// <summary>Import beams.</summary>
        public bool IncludeBeams { get; set; } = true;
        /// <summary>Import braces.</summary>
        public bool IncludeBraces { get; set; } = true;
        /// <summary>Import areas.</summary>
        public bool IncludeAreas { get; set; } = true;
        /// <summary>Import supports.</summary>
        public bool IncludeSupports { get; set; } = true;
        /// <summary>Poisson's ratio used for materials.</summary>
        public double DefaultPoisson { get; set; } = 0.2;
        /// <summary>Model length unit expressed in millimetres.</summary>
        public double TargetLengthToMillimetres { get; set; } = 1.0;
    }
}
