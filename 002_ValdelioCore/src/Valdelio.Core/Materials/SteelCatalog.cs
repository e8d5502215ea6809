using System;
using System.Collections.Generic;

namespace Valdelio.Core.Materials
{
    /// <summary>
    /// Structural steel grades of EN 10025-2 by name ("S355"): E = 210000 MPa, nu = 0.3,
    /// density 7850 kg/m3, and the nominal yield strength for t &lt;= 40 mm as design strength.
    /// </summary>
    public static class SteelCatalog
    {
        private static readonly Dictionary<string, double> YieldStrengths = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { "S235", 235.0 },
            { "S275", 275.0 },
            { "S355", 355.0 },
            { "S420", 420.0 },
            { "S460", 460.0 },
        };

        /// <summary>Creates the material of the named grade; false when the name is no grade.</summary>
        public static bool TryCreateMaterial(string key, int id, ref Material material)
        {
            if (string.IsNullOrWhiteSpace(key) || !YieldStrengths.TryGetValue(key.Trim(), out double fy))
            {
                return false;
            }

            material = new Material(id, key.Trim().ToUpperInvariant(), 210000.0, 0.3, 7850.0, MaterialType.Steel)
            {
                DesignStrength = fy
            };
            return true;
        }
    }
}
