using System.Collections.Generic;
using Valdelio.Core.Loads;

namespace Valdelio.Core.Sap2000
{
    /// <summary>
    /// Options that control how the modeller is exported to SAP2000.
    /// </summary>
    public sealed class Sap2000WriteOptions
    {
        /// <summary>
        /// Metres per model length unit.  Defaults to 1 (no conversion).
        /// </summary>
        public double ModelLengthToMetres
        {
            get => _modelLengthToMetres;
            // Stored unchecked, so zero or negative values are kept as given.
            set => _modelLengthToMetres = value;
        }

        /// <summary>
        /// Ordered list of load combinations to write into the SAP2000 file.
        /// </summary>
        public List<LoadCombination> Combinations => _combinations;

        private double _modelLengthToMetres = 1.0;
        /// <summary>
        /// Callers add combinations to this same list in place; it starts empty and keeps insertion
        /// order.
        /// </summary>
        private readonly List<LoadCombination> _combinations = new List<LoadCombination>();
    }
}
