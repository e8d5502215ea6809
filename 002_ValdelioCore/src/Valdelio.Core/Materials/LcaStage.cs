namespace Valdelio.Core.Materials
{
    /// <summary>
    /// Coarse lifecycle-assessment stage a material's environmental impact is booked against.
    /// </summary>
    public enum LcaStage
    {
        /// <summary>Product stage — extraction + manufacture (EN 15804 modules A1–A3).</summary>
        A,
        /// <summary>Use stage (EN 15804 modules B1–B7).</summary>
        B,
        /// <summary>End-of-life stage — deconstruction, waste treatment (C1–C4).</summary>
        C,
        /// <summary>Beyond the system boundary — reuse / recycling credit (D).</summary>
        D,
    }
}
