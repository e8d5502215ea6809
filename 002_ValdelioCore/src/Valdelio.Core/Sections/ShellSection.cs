/*
 * Stores a named list of positive shell thicknesses; the first one serves as the primary value,
 * and ToString prints all of them.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Valdelio.Core.Sections
{
    /// <summary>
    /// Surface-section thickness set kept separate from solid
    /// <see cref="Materials.Material"/>.
    /// </summary>
    public sealed class ShellSection
    {
        private readonly string id;
        private readonly string name;
        private readonly IReadOnlyList<double> thicknesses;

        public ShellSection(IEnumerable<double>? thicknesses, string name = "Shell", string id = "")
        {
            this.id = id ?? string.Empty;
            this.name = string.IsNullOrEmpty(name) ? "Shell" : name;

            // Null input acts as empty, and zero, negative and NaN values are dropped while the
            // remaining order is kept.
            this.thicknesses = (thicknesses ?? Enumerable.Empty<double>())
                .Where(t => t > 0.0)
                .ToList();
        }

        public string Id => id;

        public string Name => name;

        public IReadOnlyList<double> Thicknesses => thicknesses;

        /// <summary>
        /// Falls back to 0.0 when no thickness survived the filtering.
        /// </summary>
        public double PrimaryThickness => Thicknesses.Count > 0 ? Thicknesses[0] : 0.0;

        public override string ToString()
        {
            // Values print with up to three decimals in invariant culture, so 0.2 and 0.12345 give
            // "Shell [0.2, 0.123]".
            string t = string.Join(", ", Thicknesses.Select(a => a.ToString("0.###", CultureInfo.InvariantCulture)));
            return Name + " [" + t + "]";
        }
    }
}
