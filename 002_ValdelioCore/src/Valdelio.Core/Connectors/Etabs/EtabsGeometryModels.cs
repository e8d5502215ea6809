namespace Valdelio.Core.Connectors.Etabs {
    /// <summary>A named horizontal level and its elevation.</summary>
    public readonly struct EtabsLevel {
        /// <summary>
        /// Null names become empty, so a constructed level never has a null Name;
        /// default(EtabsLevel) still has a null Name.
        /// </summary>
        public EtabsLevel(string name, double elevation) { Name = name ?? string.Empty; Elevation = elevation; }
        public string Name { get; }
        public double Elevation { get; }
    }

    /// <summary>A row of the exported story table.</summary>
    public readonly struct EtabsStoryRow {
        /// <summary>
        /// Same null-to-empty rule as EtabsLevel; default(EtabsStoryRow) still has a null Name.
        /// </summary>
        public EtabsStoryRow(string name, double elevation, double height) {
            Name = name ?? string.Empty; Elevation = elevation; Height = height;
        }
        public string Name { get; }
        public double Elevation { get; }
        public double Height { get; }
    }

    /// <summary>
    /// Options for ETABS text export.
    /// </summary>
    public sealed class EtabsWriteOptions {
        /// <summary>
        /// Defaults to 1.0, which treats model lengths as already in metres.
        /// </summary>
        public double ModelLengthToMetres { get; set; } = 1.0;

        /// <summary>
        /// With no initializer, both units start at their enum's zero value.
        /// </summary>
        public EtabsLengthUnit LengthUnit { get; set; }
        public EtabsForceUnit ForceUnit { get; set; }

        public string Title1 { get; set; } = Valdelio.Core.Localization.Strings.EtabsTitle1;
        public string Title2 { get; set; } = Valdelio.Core.Localization.Strings.EtabsTitle1;

        /// <summary>Elevation tolerance for stacking elements onto ETABS levels.</summary>
        public double MergeToleranceMm { get; set; } = 1.0;

        /// <summary>Live load reduction method.</summary>
        public string LiveLoadReductionMethod { get; set; }
            = Valdelio.Core.Localization.Strings.IdNotReducible;

        /// <summary>
        /// Get-only and never null; callers fill this list rather than replace it.
        /// </summary>
        public System.Collections.Generic.List<EtabsLevel> Levels { get; }
            = new System.Collections.Generic.List<EtabsLevel>();

        /// <summary>Also emit levels for floors between defined storeys.</summary>
        public bool CreateIntermediateLevels { get; set; } = false;

        /// <summary>
        /// Load combinations to export.
        /// </summary>
        public System.Collections.Generic.List<Valdelio.Core.Loads.LoadCombination> Combinations { get; }
            = new System.Collections.Generic.List<Valdelio.Core.Loads.LoadCombination>();
    }
}
