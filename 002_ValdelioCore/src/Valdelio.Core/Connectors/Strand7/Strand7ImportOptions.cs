namespace Valdelio.Core.Connectors.Strand7
{
    /// <summary>
    /// Non-GUI options for <see cref="Strand7Importer"/>.
    /// </summary>
    public sealed class Strand7ImportOptions
    {
        /// <summary>
        /// Multiplier converting the .st7 file's length unit to millimetres (Valdelio's
        /// internal length unit). Defaults to 1 (assume the file is in mm).
        /// </summary>
        public double TargetLengthToMillimetres { get; set; } = 1.0;

        /// <summary>
        /// Whether to import plate/brick/prism areas.
        /// </summary>
        public bool IncludeAreas { get; set; } = true;
    }
}
