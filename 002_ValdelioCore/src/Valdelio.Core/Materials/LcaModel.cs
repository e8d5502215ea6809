using System;
using System.Collections.Generic;

namespace Valdelio.Core.Materials
{
    /// <summary>Built-in starter factors that the analyst may edit freely.</summary>
    public static class LcaDefaults
    {
        private static readonly Dictionary<LcaModule, double> s_none = new Dictionary<LcaModule, double>();

        private static readonly Dictionary<MaterialType, Dictionary<LcaModule, double>> s_defaults =
            new Dictionary<MaterialType, Dictionary<LcaModule, double>>
            {
                // kg CO2e per kg, in the order A1, A2, A3, A5, C1, C2, C3, C4, D.
                { MaterialType.Steel, Build(1.13, 0.02, 0.40, 0.05, 0.01, 0.01, 0.02, 0.00, -0.40) },
                { MaterialType.Concrete, Build(0.10, 0.005, 0.025, 0.005, 0.001, 0.003, 0.002, 0.002, -0.005) },
                { MaterialType.Timber, Build(0.35, 0.05, 0.05, 0.02, 0.005, 0.01, 0.02, 0.01, -0.20) },
                { MaterialType.Aluminium, Build(8.00, 0.20, 0.80, 0.10, 0.02, 0.02, 0.05, 0.00, -3.00) },
                { MaterialType.Masonry, Build(0.16, 0.02, 0.02, 0.01, 0.002, 0.008, 0.005, 0.005, -0.01) }
            };

        public static IReadOnlyDictionary<LcaModule, double> Profile(MaterialType type) =>
            s_defaults.TryGetValue(type, out var m) ? m : s_none;

        public static double Factor(MaterialType type, LcaModule module) =>
            s_defaults.TryGetValue(type, out var m) && m.TryGetValue(module, out var v) ? v : 0.0;

        /// <summary>Builds a factor profile, leaving out modules whose factor is zero.</summary>
        private static Dictionary<LcaModule, double> Build(double a1, double a2, double a3, double a5,
            double c1, double c2, double c3, double c4, double d)
        {
            var factors = new Dictionary<LcaModule, double>();

            void Set(LcaModule module, double value)
            {
                if (value != 0.0)
                {
                    factors[module] = value;
                }
            }

            Set(LcaModule.A1, a1);
            Set(LcaModule.A2, a2);
            Set(LcaModule.A3, a3);
            Set(LcaModule.A5, a5);
            Set(LcaModule.C1, c1);
            Set(LcaModule.C2, c2);
            Set(LcaModule.C3, c3);
            Set(LcaModule.C4, c4);
            Set(LcaModule.D, d);
            return factors;
        }
    }

    /// <summary>The editable A1-D life-cycle module split.</summary>
    public enum LcaModule
    {
        // Product and construction stage.
        A1, A2, A3, A4, A5,
        // Use stage.
        B1, B2, B3, B4, B5, B6, B7,
        // End of life stage.
        C1, C2, C3, C4,
        // Benefits beyond the system boundary.
        D
    }

    /// <summary>The closed set of supported LCA modules, in order.</summary>
    public static class LcaModules
    {
        /// <summary>All modules, in order.</summary>
        public static readonly LcaModule[] All = (LcaModule[])Enum.GetValues(typeof(LcaModule));

        /// <summary>The life-cycle phase a module belongs to.</summary>
        public static LcaStage Stage(LcaModule m)
        {
            if (m <= LcaModule.A5)
            {
                return LcaStage.A;
            }

            if (m <= LcaModule.B7)
            {
                return LcaStage.B;
            }

            if (m <= LcaModule.C4)
            {
                return LcaStage.C;
            }

            return LcaStage.D;
        }
    }

    /// <summary>
    /// LCA material coefficients and transport distances (kg of equivalent, km).
    /// </summary>
    public sealed class LcaProperties
    {
        /// <summary>Creates an empty set of coefficients; every value starts at zero.</summary>
        public LcaProperties()
        {
        }

        /// <summary>Factor per module, kg CO2e/kg.</summary>
        public Dictionary<LcaModule, double> Factors { get; } = new Dictionary<LcaModule, double>();

        /// <summary>Transport distance by truck, km.</summary>
        public double TruckKm { get; set; }

        /// <summary>Transport distance by train, km.</summary>
        public double TrainKm { get; set; }

        /// <summary>Transport distance by ship, km.</summary>
        public double ShipKm { get; set; }

        /// <summary>Transport distance by plane, km.</summary>
        public double PlaneKm { get; set; }

        /// <summary>The coefficient for <paramref name="m"/>; 0 when unset.</summary>
        public double Factor(LcaModule m) { return Factors.TryGetValue(m, out var v) ? v : 0.0; }

        /// <summary>True when any module has a non-zero factor.</summary>
        public bool HasAnyFactor { get { foreach (var v in Factors.Values) if (v != 0.0) return true; return false; } }
    }
}
