namespace Valdelio.Core.Loads
{
    /// <summary>
    /// Spatial distribution of a structural-mass load. Drives the unit
    /// the load's value is interpreted in.
    /// </summary>
    public enum MassDistribution
    {
        /// <summary>Point mass in kg. Value unit: kg.</summary>
        Lumped,
        /// <summary>Mass per unit length in kg/m. Value unit: kg/m.</summary>
        PerLength,
        /// <summary>Mass per unit area in kg/m². Value unit: kg/m².</summary>
        PerArea,
        /// <summary>Mass per unit volume in kg/m³. Value unit: kg/m³.</summary>
        PerVolume,
        /// <summary>Use the host geometry's intrinsic mass.</summary>
        Auto,
        /// <summary>No distribution given: the element it is added to decides.</summary>
        None,
        /// <summary>Spread over the whole element.</summary>
        FullElement,
        /// <summary>Spread over the element's surface.</summary>
        Surface,
    }
}
