using System;

namespace Valdelio.Core.Materials
{
    /// <summary>Derives a broad structural material type from its name and elastic data.</summary>
    /// <remarks>
    /// A name keyword — including the concrete-grade form <c>C</c>+digit (c4000, c210, ...) —
    /// decides when present; otherwise the Young's modulus band decides and then the density band.
    /// </remarks>
    public static class MaterialClassifier
    {
        /// <summary>The broad structural category for a material from its name, E, and density.</summary>
        public static MaterialType Classify(string name, double density, double youngsModulus)
        {
            string n = (name ?? string.Empty).ToLowerInvariant();

            if (Contains(n, "steel", "acero", "stainless", "gr36",
                "gr40", "gr50", "gr60", "gr70",
                "a36", "a572", "a992", "a53",
                "x340", "x420", "sb450"))
            {
                return MaterialType.Steel;
            }

            if (Contains(n, "concret", "hormig", "rcc", "pgi"))
            {
                return MaterialType.Concrete;
            }

            if (Contains(n, "wood", "madera", "timber", "pinus",
                "encino", "oak", "pine", "glulam"))
            {
                return MaterialType.Timber;
            }

            if (Contains(n, "alum"))
            {
                return MaterialType.Aluminium;
            }

            if (Contains(n, "brick", "ladrillo", "mason", "block"))
            {
                return MaterialType.Masonry;
            }

            if (LooksLikeConcreteGrade(n))
            {
                return MaterialType.Concrete;
            }

            // Fall back to the material's physical properties: first the normalized modulus band,
            // then the density band.
            double esi = SiModulusMagnitude(youngsModulus);
            if (esi >= 150)
            {
                return MaterialType.Steel;                  // ≥ 150 GPa: steel
            }

            if (esi >= 55 && esi < 110)
            {
                return MaterialType.Aluminium;              // 55 ≤ E < 110 GPa: aluminium
            }

            if (esi >= 15 && esi < 55)
            {
                return MaterialType.Concrete;               // 15 ≤ E < 55 GPa: concrete
            }

            if (esi >= 5 && esi < 15)
            {
                return MaterialType.Timber;                 // 5 ≤ E < 15 GPa: timber
            }

            double d = Math.Abs(density);
            if (d >= 6000 && d <= 9000)
            {
                return MaterialType.Steel;                  // 6000–9000 kg/m³: steel
            }

            if (d >= 2000 && d < 3000)
            {
                return MaterialType.Concrete;               // 2000–3000 kg/m³: concrete
            }

            if (d >= 300 && d <= 1000)
            {
                return MaterialType.Timber;                 // 300–1000 kg/m³: timber
            }

            return MaterialType.Other;
        }

        private static bool Contains(string lower, params string[] keys)
        {
            foreach (var k in keys)
            {
                if (lower.Contains(k))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Concrete-grade notation: a lowercase <c>c</c> followed by a digit (c4000,
        /// c3000, c210).</summary>
        private static bool LooksLikeConcreteGrade(string n)
        {
            n = n.Trim();
            return n.Length >= 2 && n[0] == 'c' && char.IsDigit(n[1]);
        }

        /// <summary>The magnitude of the modulus of elasticity scaled towards GPa: values of 1e9 or
        /// more are divided by 1e9, values of 1000 or more by 1000, smaller ones are kept.</summary>
        private static double SiModulusMagnitude(double e)
        {
            double m = Math.Abs(e);
            if (m <= 0) return 0;                 // no modulus: classifier falls through to density
            if (m >= 1e9) return m / 1e9;         // Pa-valued → GPa
            if (m >= 1000.0) return m / 1000.0;   // MPa-valued → GPa
            return m;
        }
    }
}
