using Valdelio.Core.Geometry;

namespace Valdelio.Core.Analysis.Elements
{
    /// <summary>
    /// Work-equivalent (consistent) nodal loads for beam element loads, in the beam's local axes,
    /// in the 12-DOF layout (i: 0–5, j: 6–11).
    /// </summary>
    public static class BeamLoads
    {
        // 4-point Gauss–Legendre rule on [−1, 1] (exact for polynomials up to degree 7).
        private static readonly double[] GaussPoints =
        {
            -0.8611363115940526, -0.3399810435848563,
             0.3399810435848563,  0.8611363115940526,
        };

        private static readonly double[] GaussWeights =
        {
            0.3478548451374538, 0.6521451548625461,
            0.6521451548625461, 0.3478548451374538,
        };

        /// <summary>
        /// Equivalent nodal loads for a beam segment loaded with a varying line load.
        /// <para>
        /// <paramref name="wStartLocal"/> and <paramref name="wEndLocal"/> are the load intensities at
        /// the two ends of the loaded segment, expressed in the beam's LOCAL axes.
        /// <paramref name="startPos"/> and <paramref name="endPos"/> are the normalised segment
        /// boundaries within [0, 1]. <paramref name="length"/> is the element length.
        /// </para>
        /// <para>
        /// A uniform load is the special case wStart == wEnd with 0 ≤ startPos &lt; endPos ≤ 1.
        /// </para>
        /// </summary>
        public static double[] ConsistentNodalLoad(
            Vector3 wStartLocal, Vector3 wEndLocal,
            double startPos, double endPos, double length)
        {
            var f = new double[12];
            double s1 = Clamp01(startPos) * length;
            double s2 = Clamp01(endPos) * length;
            if (s2 <= s1) return f;

            double half = 0.5 * (s2 - s1);
            double mid  = 0.5 * (s1 + s2);

            // Load times shape function is at most degree 4 (linear load, cubic N), so the 4-point
            // rule integrates it exactly.
            for (int g = 0; g < GaussPoints.Length; g++)
            {
                // Maps the Gauss point from [−1, 1] onto [s1, s2]; the weight is scaled by the
                // Jacobian half. For s1 = 0 and s2 = L this gives mid = half = L/2.
                double x      = mid + half * GaussPoints[g];
                double weight = half * GaussWeights[g];

                // Shape functions on the full element, and linear interpolation of the load.
                double xi   = x / length;
                double span = s2 - s1;
                // f2 runs from 0 at s1 to 1 at s2, so the load is interpolated over the loaded
                // segment rather than over the whole element.
                double f2   = span > 0.0 ? (x - s1) / span : 0.0;

                double wx = wStartLocal.X + (wEndLocal.X - wStartLocal.X) * f2;
                double wy = wStartLocal.Y + (wEndLocal.Y - wStartLocal.Y) * f2;
                double wz = wStartLocal.Z + (wEndLocal.Z - wStartLocal.Z) * f2;

                double x2 = xi * xi;
                double x3 = x2 * xi;
                double N1 = 1.0 - 3.0 * x2 + 2.0 * x3;
                double N2 = 3.0 * x2 - 2.0 * x3;
                double L = length;
                double N1R = L * (xi - 2.0 * x2 + x3);
                double N2R = L * (-x2 + x3);

                // Transverse (Z): forces and end moments about Y.
                f[2] += weight * wz * N1;
                f[8] += weight * wz * N2;
                // Moments about Y use −N1R and −N2R because rotation about Y is −dw/dx, matching
                // HermiteBeam.Evaluate. For a uniform wz over the full length: f[2] = f[8] = wL/2,
                // f[4] = −wL²/12, f[10] = +wL²/12.
                f[4] += weight * wz * (-N1R);
                f[10] += weight * wz * (-N2R);

                // Transverse (Y): forces and end moments about Z.
                f[1] += weight * wy * N1;
                f[7] += weight * wy * N2;
                // A uniform wy over the full length gives f[5] = +wL²/12 and f[11] = −wL²/12.
                f[5] += weight * wy * N1R;
                f[11] += weight * wy * N2R;

                // Axial (X): linear shape functions.
                f[0] += weight * wx * (1.0 - xi);
                f[6] += weight * wx * xi;
            }
            return f;
        }

        /// <summary>Transforms a global vector into local axes given the 3×3 direction-cosine matrix (locals as rows).</summary>
        public static Vector3 ToLocal(Vector3 global, double[,] r)
        {
            // The rows of r are the local axes, so this is r·global. Going back to global axes
            // needs the transpose.
            return new Vector3(
                r[0, 0] * global.X + r[0, 1] * global.Y + r[0, 2] * global.Z,
                r[1, 0] * global.X + r[1, 1] * global.Y + r[1, 2] * global.Z,
                r[2, 0] * global.X + r[2, 1] * global.Y + r[2, 2] * global.Z);
        }

        private static double Clamp01(double v) => v < 0.0 ? 0.0 : (v > 1.0 ? 1.0 : v);
    }
}
