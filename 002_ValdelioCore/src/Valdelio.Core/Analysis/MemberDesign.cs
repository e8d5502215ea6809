using System.Collections.Generic;
using System.Globalization;
using Valdelio.Core.Properties;

namespace Valdelio.Core.Analysis
{
    /// <summary>
    /// One beam's design-check result, exportable as string-valued user text through
    /// <see cref="ToUserText"/>.
    /// </summary>
    public sealed class MemberDesignResult
    {
        /// <summary>
        /// Setters are internal, so only this assembly fills a result; outside callers see it
        /// read-only.
        /// </summary>
        public int ElementId { get; internal set; }
        public string Name { get; internal set; } = "";
        public BeamType Type { get; internal set; }
        /// <summary>
        /// Section and the other strings start as "" so ToUserText never emits a null value for
        /// them, even for a result whose fields were never set.
        /// </summary>
        public string Section { get; internal set; } = "";
        public string Material { get; internal set; } = "";

        /// <summary>The material's design strength (f_y), MPa, that this check used.</summary>
        public double DesignStrength { get; internal set; }

        /// <summary>Member length (chord), m.</summary>
        public double Length { get; internal set; }

        /// <summary>End forces: axial N, kN (+ tension).</summary>
        public double N { get; internal set; }

        /// <summary>End forces: Vy / Vz shear, kN.</summary>
        public double Vy { get; internal set; }
        public double Vz { get; internal set; }

        /// <summary>End forces: torque T, kN·m.</summary>
        public double T { get; internal set; }

        /// <summary>End forces: My / Mz bending, kN·m.</summary>
        public double My { get; internal set; }
        public double Mz { get; internal set; }

        /// <summary>Axial utilisation |N| ∕ F, dimensionless.</summary>
        public double Axial { get; internal set; }

        /// <summary>Bending utilisation about each axis, dimensionless.</summary>
        public double BendingY { get; internal set; }
        public double BendingZ { get; internal set; }

        /// <summary>Combined utilisation (Axial + BendingY + BendingZ). ≤ 1 is satisfactory.</summary>
        public double Combined { get; internal set; }

        /// <summary>Which component dominates: the largest of Axial / BendingY / BendingZ.</summary>
        public string Governing { get; internal set; } = "none";

        /// <summary>The axial elastic modulus E, MPa, the member's material carries.</summary>
        public double YoungsModulus { get; internal set; }

        /// <summary>Y / Z effective lengths used for the buckling slenderness.</summary>
        public double EffectiveLengthY { get; internal set; }
        public double EffectiveLengthZ { get; internal set; }

        /// <summary>
        /// The buckling result, or a default (non-relevant) one for tension
        /// members and <see cref="Valdelio.Core.Properties.BeamType.Cable">cable members</see>.
        /// </summary>
        public BucklingResult Buckling { get; internal set; } = new BucklingResult();

        /// <summary>Buckling utilisation, dimensionless.</summary>
        public double BucklingUtilisation => Buckling?.Utilisation ?? 0;

        /// <summary>
        /// The member's overall utilisation: the max of the strength-axis combined utilisation
        /// and the buckling utilisation.
        /// </summary>
        public double OverallUtilisation => System.Math.Max(Combined, BucklingUtilisation);

        /// <summary>True when buckling is the governing limit state (exceeds the combined strength).</summary>
        public bool BucklingGoverns => BucklingUtilisation > Combined + 1e-9;

        /// <summary>The governing limit-state label.</summary>
        public string OverallGoverning => BucklingGoverns ? "buckling" : Governing;

        /// <summary>True when the overall utilisation is at or under 1.</summary>
        public bool OverallOk => OverallUtilisation <= 1.0;

        /// <summary>The name of the member's governing load case.</summary>
        public string GoverningCase { get; internal set; } = "none";

        /// <summary>
        /// Strength check only: it reads Combined and ignores buckling, so it can be true while
        /// OverallOk is false. ToUserText exports this flag and Combined, not the overall values.
        /// </summary>
        public bool Ok => Combined <= 1.0;

        /// <summary>
        /// The design result rendered as string-valued user text. Keys are stable and
        /// machine-readable; the numbers are fixed-point, culture-invariant.
        /// </summary>
        public IReadOnlyList<KeyValuePair<string, string>> ToUserText(string prefix = "Design.") => new[]
        {
            new KeyValuePair<string, string>(prefix + "utilisation", F(Combined, 3)),
            new KeyValuePair<string, string>(prefix + "ok", Ok ? "yes" : "no"),
            new KeyValuePair<string, string>(prefix + "governing", Governing),
            new KeyValuePair<string, string>(prefix + "axial", F(Axial, 3)),
            new KeyValuePair<string, string>(prefix + "bendingY", F(BendingY, 3)),
            new KeyValuePair<string, string>(prefix + "bendingZ", F(BendingZ, 3)),
            new KeyValuePair<string, string>(prefix + "section", Section),
            new KeyValuePair<string, string>(prefix + "fy", F(DesignStrength, 1)),
            new KeyValuePair<string, string>(prefix + "case", GoverningCase),
        };

        /// <summary>
        /// Custom format "0.###" drops trailing zeros rather than padding, so decimals is a
        /// maximum: F(0.8456, 3) gives "0.846" but F(1.0, 3) gives "1". InvariantCulture keeps the
        /// decimal point a '.' whatever the machine's locale.
        /// </summary>
        internal static string F(double value, int decimals = 2)
            => value.ToString("0." + new string('#', decimals), CultureInfo.InvariantCulture);
    }
}
