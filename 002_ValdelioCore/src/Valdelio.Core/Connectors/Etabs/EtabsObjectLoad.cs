namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// One load assigned directly to an object.
    /// </summary>
    /// <remarks>
    /// Carries the raw names rather than resolved geometry; resolving them is left to the
    /// consumer.
    /// </remarks>
    public sealed class EtabsObjectLoad
    {
        /// <summary>What kind of object <see cref="Object"/> names.</summary>
        public EtabsLoadTarget Target { get; set; }

        /// <summary>The point-object, frame-object or area-object name, verbatim from the file.</summary>
        public string Object { get; set; } = string.Empty;

        /// <summary>The story the object belongs to.</summary>
        public string Story { get; set; } = string.Empty;

        /// <summary>The load pattern (DEAD, LIVE, …) of the load.</summary>
        public string LoadPattern { get; set; } = string.Empty;

        /// <summary>
        /// The load direction as the file spells it; null when none was given.
        /// </summary>
        public string? Direction { get; set; }

        /// <summary>
        /// The load kind verbatim from the file, e.g. MOMENT, FORCE; null when none was given.
        /// </summary>
        public string? Kind { get; set; }

        /// <summary>
        /// Value of the load.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Value at the end of a distributed load.
        /// </summary>
        public double ValueEnd { get; set; }

        /// <summary>
        /// Start distance of the loaded extent along the object.
        /// </summary>
        public double PosStart { get; set; }

        /// <summary>
        /// End distance of the loaded extent along the object; see
        /// <see cref="PosStart"/>. Defaults to 1.
        /// </summary>
        public double PosEnd { get; set; } = 1.0;
    }
}
