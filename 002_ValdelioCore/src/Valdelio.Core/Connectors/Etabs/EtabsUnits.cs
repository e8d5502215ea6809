using System;
using Valdelio.Core.Loads;

namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// The force and length units the numbers of an ETABS model are written in.
    /// </summary>
    public sealed class EtabsUnits
    {
        /// <summary>e.g. "Tonnef", "kN", "Kgf", "lb", "kip".</summary>
        public string Force { get; }

        /// <summary>e.g. "m", "mm", "cm", "in", "ft".</summary>
        public string Length { get; }

        public EtabsUnits(string force, string length)
        {
            Force = force;
            Length = length;
        }

        /// <summary>
        /// For example "kN-m"; a null part prints as empty.
        /// </summary>
        public override string ToString() => Force + "-" + Length;

        /// <summary>
        /// Millimetres per one raw length unit. Multiply a raw length by this to get mm.
        /// </summary>
        public double LengthToMillimetres
        {
            get
            {
                // Matching ignores case and surrounding spaces, and any unrecognised or null unit
                // falls back to 1.0, the same as millimetres. Example: a raw length of 3.5 in "ft"
                // is 3.5 × 304.8 = 1066.8 mm.
                return (Length ?? string.Empty).Trim().ToLowerInvariant() switch
                {
                    "mm" => 1.0,
                    "cm" => 10.0,
                    "m" => 1000.0,
                    "in" => 25.4,
                    "inch" => 25.4,
                    "ft" => 304.8,
                    _ => 1.0
                };
            }
        }

        /// <summary>Metres per one raw length unit.</summary>
        public double LengthToMetres => LengthToMillimetres / 1000.0;

        /// <summary>
        /// Kilonewtons per one raw force unit, as given by <see cref="ForceUnits"/>.
        /// </summary>
        public double ForceToKilonewtons => ForceUnits.ToKilonewtons(Force);
    }
}
