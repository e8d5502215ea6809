namespace Valdelio.Core.Loads
{
    /// <summary>
    /// Canonical load-nature taxonomy.
    /// </summary>
    public enum LoadNature
    {
        /// <summary>Self-weight of permanent elements (slabs, beams, columns, walls).</summary>
        Dead,

        /// <summary>Permanent additions: finishes, fittings, partitions, ducts, machinery.</summary>
        SuperimposedDead,

        /// <summary>Imposed live actions on occupied / floor surfaces.</summary>
        Live,

        /// <summary>Live loading on roofs.</summary>
        LiveRoof,

        /// <summary>Live loading subject to reduction rules (e.g. tributary-area reduction).</summary>
        LiveReducible,

        /// <summary>Wind pressure / drag.</summary>
        Wind,

        /// <summary>Seismic action.</summary>
        Seismic,

        /// <summary>Roof snow accumulation including drift.</summary>
        Snow,

        /// <summary>Rain / ponding on roof.</summary>
        Rain,

        /// <summary>Ice accretion.</summary>
        Ice,

        /// <summary>Lateral earth pressure on retaining walls / below-grade elements.</summary>
        Soil,

        /// <summary>Hydrostatic pressure.</summary>
        Hydrostatic,

        /// <summary>Thermal / temperature actions.</summary>
        Thermal,

        /// <summary>Posttensioning / pretensioning.</summary>
        Prestress,

        /// <summary>Notional load for imperfections.</summary>
        Notional,

        /// <summary>Temporary construction-stage load.</summary>
        Construction,

        /// <summary>Catch-all sentinel for "nature defined by the user".</summary>
        Other,
    }
}
