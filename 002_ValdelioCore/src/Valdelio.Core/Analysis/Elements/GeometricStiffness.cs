using System;
using Valdelio.Core.Geometry;

namespace Valdelio.Core.Analysis.Elements
{
    /// <summary>
    /// Geometric (initial-stress) stiffness matrices and prestress forces, evaluated for the current
    /// axial force or membrane stress field (sign convention: tension > 0). All matrices are in the
    /// element's LOCAL axes (to be rotated by the caller).
    /// </summary>
    public static class GeometricStiffness
    {
        /// <summary>
        /// Consistent geometric stiffness of a 3D bar/beam element under constant axial force <paramref name="axialForceN"/>
        /// (positive = tension) and direction cosines <paramref name="ux"/>, <paramref name="uy"/>, <paramref name="uz"/>:
        /// k_g = (N/L)·(δ_αβ − u_α·u_β) expanded to the 12×12 translational-DOF blocks (3 DOF per end).
        /// </summary>
        public static double[,] Bar(double axialForceN, double ux, double uy, double uz, double lengthMm)
        {
            var kg = new double[12, 12];
            // Returns a zero matrix instead of dividing by a zero length.
            if (lengthMm <= 0.0 || axialForceN == 0.0) return kg;
            double c = axialForceN / lengthMm;
            // t is I − u·uᵀ, the projector onto the plane normal to the bar, and it assumes a unit
            // direction vector. For u = (1, 0, 0), t = diag(0, 1, 1), so only transverse stiffness
            // N/L appears. Rotational DOFs 3–5 and 9–11 stay zero.
            var t = new[,] {
                { 1.0 - ux * ux, -ux * uy,       -ux * uz },
                { -uy * ux,       1.0 - uy * uy, -uy * uz },
                { -uz * ux,       -uz * uy,      1.0 - uz * uz },
            };
            for (int a = 0; a < 3; a++)
                for (int b = 0; b < 3; b++)
                {
                    double v = c * t[a, b];
                    kg[a, b] += v;          // start node DOFs 0–2
                    kg[a + 6, b + 6] += v;  // end node DOFs 6–8
                    // The opposite signs make each row sum to zero, so moving both ends by the
                    // same translation produces no force.
                    kg[a, b + 6] -= v;      // cross-coupling
                    kg[a + 6, b] -= v;
                }
            return kg;
        }

        /// <summary>
        /// 18×18 geometric stiffness of a flat membrane triangle under a uniform prestress field (nxx, nyy, nxy in
        /// force/mm). Only the out-of-plane displacement DOFs are coupled, through the shape-function
        /// derivatives (b_i) and (c_i).
        /// </summary>
        public static double[,] MembraneTriangleLocal(double[] x, double[] y, double nx, double ny, double nxy)
        {
            var kg = new double[18, 18];
            // Twice the triangle area.
            double twoArea = Math.Abs((x[1] - x[0]) * (y[2] - y[0]) - (x[2] - x[0]) * (y[1] - y[0]));
            double area = 0.5 * twoArea;
            if (area <= 0.0) return kg;

            // dN_i/dx = b_i/(2A) and dN_i/dy = c_i/(2A). Integrating a product of two derivatives
            // over the area gives b·b/(4A), which is the scale below.
            double[] b = { y[1] - y[2], y[2] - y[0], y[0] - y[1] };
            double[] c = { x[2] - x[1], x[0] - x[2], x[1] - x[0] };
            double scale = 1.0 / (4.0 * area);
            // Out-of-plane displacement of node n at local index 6n + 2.
            int[] order = { 2, 8, 14 };
            for (int a = 0; a < 3; a++)
                for (int bi = 0; bi < 3; bi++)
                    kg[order[a], order[bi]] += scale * (nx * b[a] * b[bi] +
                                                       ny * c[a] * c[bi] +
                                                       nxy * (b[a] * c[bi] + c[a] * b[bi]));
            return kg;
        }

        /// <summary>
        /// Local in-plane nodal forces of a membrane triangle's uniform prestress, two per node (x, y).
        /// </summary>
        public static double[] MembranePrestressForceLocal(double[] x, double[] y, double nx, double ny, double nxy)
        {
            var f = new double[6];

            double[] b = { y[1] - y[2], y[2] - y[0], y[0] - y[1] };
            double[] c = { x[2] - x[1], x[0] - x[2], x[1] - x[0] };
            for (int i = 0; i < 3; i++)
            {
                // 0.5·b_i = A·dN_i/dx, and likewise for c. Since the b and c each sum to zero, the
                // three nodal forces balance. The result is linear in b and c, so reversing the
                // node order negates every entry.
                f[2 * i] = 0.5 * (nx * b[i] + nxy * c[i]);
                f[2 * i + 1] = 0.5 * (ny * c[i] + nxy * b[i]);
            }
            return f;
        }
    }

    /// <summary>
    /// Evaluates displacements and rotations along a 3D beam from the local displacements of its two
    /// nodes: cubic Hermite interpolation for the transverse deflections, linear for axial and twist.
    /// </summary>
    public static class HermiteBeam
    {
        /// <summary>Local displacements and rotations at a point along the beam.</summary>
        public readonly struct Local
        {
            public Local(double ux, double uy, double uz, double rx, double ry, double rz)
            {
                Ux = ux; Uy = uy; Uz = uz; Rx = rx; Ry = ry; Rz = rz;
            }
            public double Ux { get; }
            public double Uy { get; }
            public double Uz { get; }
            public double Rx { get; }
            public double Ry { get; }
            public double Rz { get; }
        }

        /// <summary>
        /// s is the normalised position in [0, 1] and L is the element length. u1 and u2 hold (ux,
        /// uy, uz, rx, ry, rz) in local axes.
        /// </summary>
        public static Local Evaluate(double[] u1, double[] u2, double s, double L)
        {
            // Cubic Hermite shape functions.
            double s2 = s * s, s3 = s2 * s;
            double N1  = 1.0 - 3.0 * s2 + 2.0 * s3;
            double N2  = 3.0 * s2 - 2.0 * s3;
            double N1R = L * (s - 2.0 * s2 + s3);
            double N2R = L * (-s2 + s3);

            double axial = (1.0 - s) * u1[0] + s * u2[0];      // ux along local X
            double torsion = (1.0 - s) * u1[3] + s * u2[3];    // twist about local X
            double uy = N1 * u1[1] + N1R * u1[5] + N2 * u2[1] + N2R * u2[5];
            // Rotation terms carry a minus sign because ry = −duz/dx.
            double uz = N1 * u1[2] - N1R * u1[4] + N2 * u2[2] - N2R * u2[4];

            // First derivatives along local X.
            double dN1dx  = -6.0 * s + 6.0 * s2;
            double dN2dx  =  6.0 * s - 6.0 * s2;
            double dN1Rdx =  1.0 - 4.0 * s + 3.0 * s2;
            double dN2Rdx = -2.0 * s + 3.0 * s2;

            // Translation terms are divided by L because ds/dx = 1/L. The rotation terms already
            // carry L, which cancels. At s = 0 this returns Ry = u1[4] and Rz = u1[5].
            double dUydx = (dN1dx * u1[1] + dN2dx * u2[1]) / L
                         + dN1Rdx * u1[5] + dN2Rdx * u2[5];
            double dUzdx = (dN1dx * u1[2] + dN2dx * u2[2]) / L
                           - dN1Rdx * u1[4] - dN2Rdx * u2[4];

            // Rotation about X = mesh twist (linear interpolation).
            // Rotation about Y = slope in the X-Z plane (= −du_z/dx).
            // Rotation about Z = slope in the X-Y plane (= +du_y/dx).
            return new Local(axial, uy, uz, torsion, -dUzdx, dUydx);
        }
    }
}
