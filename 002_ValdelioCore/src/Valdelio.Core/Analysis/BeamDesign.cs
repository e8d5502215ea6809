using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Analysis
{
    /// <summary>
    /// Member resistance checks. Checks every beam of an analysed <see cref="AnalysisResult"/> against the
    /// first-order stresses implied by its end forces, using the yield strength carried by the
    /// assigned <see cref="Material"/>.
    /// </summary>
    public static class BeamDesign
    {
        /// <summary>Evaluation stations per member for the worst-case search.</summary>
        public const int DefaultCheckStations = 33;

        /// <summary>
        /// The design yield strength a member's <see cref="Material"/> carries (its
        /// <see cref="Material.DesignStrength"/>), falling back to the per-type default when no
        /// per-instance strength is set.
        /// </summary>
        public static double StrengthOf(Material material)
            => material?.DesignStrength ?? DefaultStrength(material?.Type ?? MaterialType.Steel);

        /// <summary>The default design yield strength.</summary>
        public static double DefaultStrength(MaterialType type) => type switch
        {
            MaterialType.Steel => 355, MaterialType.Aluminium => 160, MaterialType.Timber => 24,
            MaterialType.Concrete => 20, MaterialType.Masonry => 5, _ => 235,
        };

        /// <summary>
        /// Checks every beam of the analysed model. Keyed by element id. Cable and truss members
        /// are checked axial-only (they carry no bending).
        /// </summary>
        public static Dictionary<int, BeamUtilisation> Check(
            StructuralModel model, AnalysisResult result, Func<Material, double> strengthOf = null)
        {
            if (model == null) { throw new ArgumentNullException(nameof(model)); }
            if (result == null) { throw new ArgumentNullException(nameof(result)); }

            var results = new Dictionary<int, BeamUtilisation>();
            // Only beam elements that have end forces and a beam section property with a section
            // get an entry. Everything else is silently left out of the dictionary.
            foreach (var beam in model.LineElements.OfType<BeamElement>())
            {
                if (!result.MemberEndForces.TryGetValue(beam.Id, out var forces)) { continue; }
                if (!(beam.Property is BeamSectionProperty property) || property.Section == null) { continue; }

                // A caller-supplied strength function replaces the material lookup entirely.
                double fy = strengthOf != null ? strengthOf(property.Material) : StrengthOf(property.Material);
                bool axialOnly = beam.BeamType == BeamType.Cable || beam.BeamType == BeamType.Truss;
                var usage = CheckMember(beam.Id, forces, property.Section, fy, axialOnly);
                // A null result here means the end-force vector had fewer than 12 values.
                if (usage != null) { results[beam.Id] = usage; }
            }

            return results;
        }

        /// <summary>
        /// Checks a single beam from its 12 end forces, evaluating the axial force and both bending
        /// moments at the two member ends. The result's
        /// <see cref="BeamUtilisation.Governing"/> names the component that dominates.
        /// </summary>
        public static BeamUtilisation CheckMember(
            int elementId, double[] endForces, CrossSection section, double designStrength,
            bool axialOnly = false)
        {
            // Entries 0–5 are the start-end forces and 6–11 the end-end forces. They become
            // stations at positions 0 and 1.
            if (endForces == null || endForces.Length < 12) { return null; }

            return CheckMemberStations(elementId, new[]
            {
                new[] { endForces[0], endForces[1], endForces[2], endForces[3], endForces[4], endForces[5] },
                new[] { endForces[6], endForces[7], endForces[8], endForces[9], endForces[10], endForces[11] },
            }, section, designStrength, axialOnly);
        }

        /// <summary>
        /// The check core, run at any number of stations — <c>[N, Vy, Vz, T, My, Mz]</c> per
        /// station (N signed, + tension, kN; bending in kN·m). The worst station is kept.
        /// Evaluation uses the unsigned resultants, so it is equally conservative under either
        /// bending sign convention.
        /// </summary>
        public static BeamUtilisation CheckMemberStations(
            int elementId, IReadOnlyList<double[]> stations, CrossSection section, double designStrength,
            bool axialOnly = false)
        {
            if (stations == null || stations.Count == 0 || section == null) { return null; }
            // Zero, negative or NaN strength becomes 1, which keeps the ratios finite; each ratio
            // then equals the stress in MPa.
            if (!(designStrength > 0)) { designStrength = 1; }

            // Units: N kN → MPa is N*1000/mm²; M kN·m → MPa is M*1e6/mm³ (section modulus mm³).
            double area = section.Area;
            double zy = section.SectionModulusY;
            double zz = section.SectionModulusZ;

            // If every station is null or short, this is still returned with Combined 0 and the
            // default governing label, not null.
            var best = new BeamUtilisation { ElementId = elementId };
            int count = stations.Count;
            for (int s = 0; s < count; s++)
            {
                var forces = stations[s];
                if (forces == null || forces.Length < 6) { continue; }

                // Example: N = -100 kN on A = 5000 mm² gives 100·1000/5000 = 20 MPa, a ratio of
                // 0.056 at fy 355. A non-positive area drops the axial term.
                double axial = area > 0 ? Math.Abs(forces[0]) * SolverUnits.ForceKnToN / area : 0;
                // Example: My = 50 kN·m on zy = 500 000 mm³ gives 50e6/5e5 = 100 MPa, a ratio of
                // 0.28 at fy 355. A non-positive modulus drops the term.
                double bY = axialOnly || zy <= 0 ? 0 : Math.Abs(forces[4]) * SolverUnits.MomentKnmToNmm / zy;
                double bZ = axialOnly || zz <= 0 ? 0 : Math.Abs(forces[5]) * SolverUnits.MomentKnmToNmm / zz;

                double axialRatio = axial / designStrength;
                double bendingYRatio = bY / designStrength;
                double bendingZRatio = bZ / designStrength;
                // This is a plain linear sum of the three ratios, with no interaction factors.
                double combined = axialRatio + bendingYRatio + bendingZRatio;
                // Written as !(>=) so a NaN station is skipped. Ties go to the later station, so
                // with all-zero forces the last station is kept.
                if (!(combined >= best.Combined)) { continue; }

                best.Axial = axialRatio;
                best.BendingY = bendingYRatio;
                best.BendingZ = bendingZRatio;
                best.Combined = combined;
                best.Governing = Governing(axialRatio, bendingYRatio, bendingZRatio);
                best.GoverningForces = forces;
                // Position is the station's fraction along the member: with n stations, station s
                // sits at s/(n-1). GoverningEnd is 0 below the midpoint and 1 from it on.
                best.GoverningPosition = count > 1 ? (double)s / (count - 1) : 0;
                best.GoverningEnd = best.GoverningPosition < 0.5 ? 0 : 1;
            }

            return best;
        }

        private static string Governing(double axial, double bendingY, double bendingZ)
        {
            // Ties favour axial, then bending about y.
            if (axial >= bendingY && axial >= bendingZ) { return "axial"; }
            return bendingY >= bendingZ ? "bendingY" : "bendingZ";
        }

        /// <summary>
        /// Flexural buckling check of a compression member. A member contributes only when its
        /// axial force shows net compression (<paramref name="axialKn"/> negative) — a tension
        /// member cannot buckle.
        /// <para>
        /// The non-dimensional slenderness in each principal plane is
        /// <c>λ̄ = L_cr ∕ (i·λ1)</c>, with the radius of gyration <c>i = √(I/A)</c> and
        /// <c>λ1 = π·√(E/fy)</c>. The plane with the smaller reduction factor governs; <c>χ</c>
        /// applies the European-curve form
        /// <c>Φ = ½(1 + α·(λ̄ − 0.2) + λ̄²)</c>, <c>χ = 1 ∕ (Φ + √(Φ² − λ̄²))</c> for
        /// <c>λ̄ &gt; 0.2</c>, <c>χ = 1</c> otherwise (stub column), capped at 1.
        /// </para>
        /// <para>
        /// The stresses in this module are N/mm², so this helper works in millimetres and
        /// Newtons/Megapascals: <paramref name="lcrYmm"/> and <paramref name="lcrZmm"/> are the effective
        /// lengths in mm, <paramref name="youngsModulus"/> is the axial elastic modulus in
        /// MPa, and <paramref name="designStrength"/> is the yield strength fy in MPa.
        /// </para>
        /// </summary>
        /// <param name="axialKn">The member's axial force, kN (compression is negative).</param>
        public static BucklingResult FlexuralBuckling(
            double axialKn, CrossSection section,
            double youngsModulus, double designStrength, double lcrYmm, double lcrZmm, double alpha = 0.49)
        {
            var result = new BucklingResult { Alpha = alpha };
            if (section == null) { return result; }

            double area = section.Area;
            double e = youngsModulus;
            double fy = designStrength;
            // Compression is held as a positive magnitude. Tension or zero force returns a
            // non-relevant result with χ = 1 and utilisation 0.
            result.CompressionForce = Math.Max(0, -axialKn);
            if (result.CompressionForce <= 0 || area <= 0 || e <= 0 || fy <= 0) { return result; }

            // Iy and Iz must be in mm⁴ and the area in mm² for the radius to come out in mm.
            double iyk = Math.Sqrt(section.Iy / area);     // radius of gyration, mm
            double izk = Math.Sqrt(section.Iz / area);
            double lambda1 = Math.PI * Math.Sqrt(e / fy);   // elastic slenderness reference

            // Example: Lcr 3000 mm, i 50 mm, E 210 000, fy 355 gives λ1 = π·√591.5 ≈ 76.4, so λ̄ ≈
            // 60/76.4 ≈ 0.79.
            result.SlendernessY = iyk > 0 && lambda1 > 0 ? lcrYmm / iyk / lambda1 : 0;
            result.SlendernessZ = izk > 0 && lambda1 > 0 ? lcrZmm / izk / lambda1 : 0;

            double chiY = Chi(result.SlendernessY, alpha);
            double chiZ = Chi(result.SlendernessZ, alpha);
            // The lower χ governs; on a tie the z-axis is reported.
            if (chiZ <= chiY)
            {
                result.Chi = chiZ; result.Axis = "z"; result.GoverningSlenderness = result.SlendernessZ;
            }
            else
            {
                result.Chi = chiY; result.Axis = "y"; result.GoverningSlenderness = result.SlendernessY;
            }

            // N_b = χ·A·fy (kN); utilisation = N / N_b.
            result.Resistance = result.Chi * area * fy / SolverUnits.ForceKnToN;
            result.Utilisation = result.Resistance > 0 ? result.CompressionForce / result.Resistance : 0;
            result.Relevant = true;
            return result;
        }

        /// <summary>European-curve reduction factor <c>χ</c> from the non-dimensional slenderness λ̄.</summary>
        private static double Chi(double lambda, double alpha)
        {
            // Example: λ̄ 0.785 with α 0.49 gives Φ ≈ 0.95 and χ ≈ 0.67.
            if (lambda <= 0.2) { return 1.0; }
            double phi = 0.5 * (1 + alpha * (lambda - 0.2) + lambda * lambda);
            // Max(0, …) stops rounding from producing the square root of a tiny negative number.
            double chi = 1 / (phi + Math.Sqrt(Math.Max(0, phi * phi - lambda * lambda)));
            return Math.Min(1.0, chi);
        }

        /// <summary>
        /// Resolves a member's buckling inputs from its <see cref="BeamElement"/>: the axial
        /// modulus from the section material, the effective lengths from its attached
        /// <see cref="BucklingProperties"/> (the member length when none is attached), and the
        /// signed axial force from <see cref="SignedAxial"/>.
        /// </summary>
        public static MemberBuckling GatherBuckling(BeamElement e, AnalysisResult result, double lengthToMm = 1000)
        {
            // The length is in model units; LengthToMm scales it later.
            double length = (e.End.Position - e.Start.Position).Length;
            // Only the first attached buckling property is used.
            var bp = e.Properties.OfType<BucklingProperties>().FirstOrDefault();

            var mb = new MemberBuckling
            {
                AxialSigned = SignedAxial(e, result),
                E = (e.Property as BeamSectionProperty)?.Material?.YoungsModulus ?? 0,
                LcrY = bp?.EffectiveLengthY(length) ?? length,
                LcrZ = bp?.EffectiveLengthZ(length) ?? length,
                LengthToMm = lengthToMm,
                CanBuckle = e.BeamType != BeamType.Cable,  // cables carry tension only, never buckle
            };

            return mb;
        }

        public static BucklingResult FlexuralBuckling(MemberBuckling mb, CrossSection section,
            double designStrength, double alpha = 0.49)
        {
            // A missing or cable member gets a default, non-relevant result.
            if (mb == null || !mb.CanBuckle) { return new BucklingResult(); }
            return FlexuralBuckling(mb.AxialSigned, section, mb.E, designStrength,
                mb.LcrY * mb.LengthToMm, mb.LcrZ * mb.LengthToMm, alpha);
        }

        /// <summary>
        /// The member's signed axial force: the magnitude of the stored start-end axial force,
        /// signed by the relative translation of the end nodes projected on the member axis
        /// (negative = shortening, treated as compression; positive = tension).
        /// </summary>
        public static double SignedAxial(BeamElement e, AnalysisResult result)
        {
            // Only the magnitude of the start axial force is used. Its stored sign is discarded
            // and rebuilt from the node movement.
            double stored = result.MemberEndForces.TryGetValue(e.Id, out var ef) && ef.Length > 0
                ? Math.Abs(ef[0]) : 0;
            var d = e.End.Position - e.Start.Position;
            double chord = d.Length;
            // A zero-length member or zero force returns the unsigned value unchanged.
            if (chord < 1e-9 || stored == 0) { return stored; }
            var axial = d * (1 / chord);
            double displacedChord = Vector3.Dot(NodeTranslation(result, e.End.Id)
                - NodeTranslation(result, e.Start.Id), axial);
            // A change in chord of exactly zero counts as tension.
            return (displacedChord < 0 ? -1 : 1) * stored;
        }

        /// <summary>The node's translational displacement (UX, UY, UZ); zero if unknown.</summary>
        public static Vector3 NodeTranslation(AnalysisResult result, int nodeId)
        {
            // A missing or short displacement entry reads as no movement.
            if (!result.Displacements.TryGetValue(nodeId, out var u) || u.Length < 3) { return Vector3.Zero; }
            return new Vector3(u[0], u[1], u[2]);
        }

        /// <summary>
        /// The buckling inputs of one compression member, gathered once by
        /// <see cref="GatherBuckling"/> and re-evaluated for the present section by
        /// <see cref="FlexuralBuckling(MemberBuckling, CrossSection, double, double)"/>. Lengths are
        /// in model units; <see cref="LengthToMm"/> converts them to millimetres.
        /// </summary>
        public sealed class MemberBuckling
        {
            /// <summary>The member's axial force, kN (compression is negative).</summary>
            public double AxialSigned { get; internal set; }

            /// <summary>The axial elastic modulus E, MPa.</summary>
            public double E { get; internal set; }

            /// <summary>Effective length for buckling about the y-axis, model units.</summary>
            public double LcrY { get; internal set; }

            /// <summary>Effective length for buckling about the z-axis, model units.</summary>
            public double LcrZ { get; internal set; }

            /// <summary>Millimetres per model length unit (default 1000).</summary>
            public double LengthToMm { get; internal set; } = 1000.0;

            /// <summary>False for <see cref="Valdelio.Core.Properties.BeamType.Cable">cable members</see>,
            /// which carry tension only and therefore never buckle.</summary>
            public bool CanBuckle { get; internal set; }
        }
    }
}
