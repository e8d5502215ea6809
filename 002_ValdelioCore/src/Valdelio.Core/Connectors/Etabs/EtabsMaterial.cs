using System;

namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// A material from the ETABS model's MATERIAL PROPERTIES table.
    /// </summary>
    public sealed class EtabsMaterial
    {
        public string Name { get; internal set; } = string.Empty;

        /// <summary>The verbatim Type column, for example Concrete, Rebar, Steel or Tendon.</summary>
        public string? Type { get; internal set; }

        /// <summary>
        /// E, Poisson and WeightPerVolume stay null when the table leaves them out, keeping an
        /// absent value apart from zero.
        /// </summary>
        public double? E { get; internal set; }

        public double? Poisson { get; internal set; }

        public double? WeightPerVolume { get; internal set; }
    }
}
