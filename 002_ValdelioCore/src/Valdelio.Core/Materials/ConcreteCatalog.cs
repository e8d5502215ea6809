using System;
using System.Collections.Generic;

namespace Valdelio.Core.Materials
{
    /// <summary>
    /// Concrete strength classes of EN 1992-1-1 Table 3.1 by name ("C30/37"): the secant
    /// modulus Ecm of the class, nu = 0.2 and density 2500 kg/m3 (reinforced concrete).
    /// </summary>
    public static class ConcreteCatalog
    {
        private static readonly Dictionary<string, double> SecantModuli = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { "C12/15", 27000.0 },
            { "C16/20", 29000.0 },
            { "C20/25", 30000.0 },
            { "C25/30", 31000.0 },
            { "C30/37", 33000.0 },
            { "C35/45", 34000.0 },
            { "C40/50", 35000.0 },
            { "C45/55", 36000.0 },
            { "C50/60", 37000.0 },
            { "C55/67", 38000.0 },
            { "C60/75", 39000.0 },
            { "C70/85", 41000.0 },
            { "C80/95", 42000.0 },
            { "C90/105", 44000.0 },
        };

        /// <summary>Creates the material of the named strength class; false when the name is no class.</summary>
        public static bool TryCreateMaterial(string key, int id, ref Material material)
        {
            if (string.IsNullOrWhiteSpace(key) || !SecantModuli.TryGetValue(key.Trim(), out double ecm))
            {
                return false;
            }

            material = new Material(id, key.Trim().ToUpperInvariant(), ecm, 0.2, 2500.0, MaterialType.Concrete);
            return true;
        }
    }
}
