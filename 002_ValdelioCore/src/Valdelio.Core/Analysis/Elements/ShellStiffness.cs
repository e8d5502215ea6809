/*
 * Builds the stiffness matrix of a flat three-node shell by adding a constant-strain membrane part
 * and a discrete Kirchhoff bending part into one 18×18 local matrix, and supplies the geometric
 * steps to use it in a 3D model. The intended order is LocalPlane for the rotation rows and
 * origin, ToLocal2D to project the nodes into that plane, TriangleLocal on the resulting x and y,
 * then ToGlobal with the same rotation. Private helpers compute each part's matrix and scatter it
 * by node, each node owning six consecutive rows: two membrane translations, three bending
 * entries, then drilling.
 */
using System;
using Valdelio.Core.Geometry;

namespace Valdelio.Core.Analysis.Elements
{
    /// <summary>
    /// Membrane + plate bending stiffness for a flat triangular shell element.
    /// Membrane: constant-strain triangle. Bending: discrete Kirchhoff triangle.
    /// Returns the 18×18 stiffness in the element local basis (six DOFs per
    /// node: ux,uy membrane, w,θx,θy bending, drilling rotation last).
    /// </summary>
    public static class ShellStiffness
    {
        /// <summary>18×18 local stiffness of one flat triangle.</summary>
        public static double[,] TriangleLocal(double[] x, double[] y,
            double e, double nu, double membraneThickness, double bendingThickness,
            bool membrane = true, bool bending = true)
        {
            double[,] k = new double[18, 18];
            // Offsets within each node's block of six: node n's entry d lands at row n*6+d, so
            // membrane uses 0 and 1, bending 2 to 4, and 5 stays for drilling.
            int[] membraneDofs = { 0, 1 };
            int[] bendingDofs = { 2, 3, 4 };

            // A false flag or a thickness of zero or less leaves that part out entirely; with both
            // out, only the drilling terms below remain.
            if (membrane && membraneThickness > 0) AssembleMembrane(k, x, y, e, nu, membraneThickness, membraneDofs);
            if (bending && bendingThickness > 0) AssembleBending(k, x, y, e, nu, bendingThickness, bendingDofs);

            // Small drilling stiffness keeps the matrix non-singular.
            double avg = AverageDiag(k);
            // Each drilling diagonal gets one ten-thousandth of the average non-zero, non-drilling
            // diagonal; an average of 5e6 adds 500 at rows 5, 11 and 17. If every other diagonal
            // is zero, AverageDiag falls back to 1.0, so each drilling term is 1e-4.
            for (int i = 0; i < 3; i++) k[i * 6 + 5, i * 6 + 5] += 1e-4 * avg;
            return k;
        }

        /// <summary>Local frame from the node positions: e1 along the edge from
        /// the first to the second node, e3 the normal of e1 and the edge to the
        /// last node, e2 = e3 × e1. Origin at nodes[0].</summary>
        public static double[,] LocalPlane(Vector3[] nodes, out Vector3 origin)
        {
            // Every coordinate that ToLocal2D produces is measured from this first node.
            origin = nodes[0];
            Vector3 e1 = Normalize(nodes[1] - nodes[0]);
            // The last node spans the plane together with e1, which for three nodes is the third
            // node.
            Vector3 third = nodes[nodes.Length - 1] - nodes[0];
            // Collinear nodes give a zero cross product, which Normalize turns into a zero vector,
            // leaving zero rows in the frame.
            Vector3 z = Normalize(Cross(e1, third));
            Vector3 y = Cross(z, e1);
            // Rows are the local axes, so multiplying a global vector by this matrix yields its
            // local components.
            return new double[,]
            {
                { e1.X, e1.Y, e1.Z },
                { y.X, y.Y, y.Z },
                { z.X, z.Y, z.Z }
            };
        }

        /// <summary>K_global = T^T K_local T where T = blockdiag(R,...,R)
        /// with six 3×3 blocks.</summary>
        public static double[,] ToGlobal(double[,] kLocal, double[,] r)
        {
            // Six copies of R down the diagonal rotate the translations and the rotations of each
            // of the three nodes separately, matching the per-node order ux, uy, w, θx, θy,
            // drilling.
            double[,] t = new double[18, 18];
            for (int n = 0; n < 6; n++)
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        t[n * 3 + i, n * 3 + j] = r[i, j];
            // First K_local·T, then T^T times that; the transpose is read by swapping the indices
            // of t instead of being built.
            double[,] tmp = new double[18, 18];
            for (int i = 0; i < 18; i++)
                for (int j = 0; j < 18; j++)
                {
                    double v = 0;
                    for (int k = 0; k < 18; k++) v += kLocal[i, k] * t[k, j];
                    tmp[i, j] = v;
                }
            double[,] result = new double[18, 18];
            for (int i = 0; i < 18; i++)
                for (int j = 0; j < 18; j++)
                {
                    double v = 0;
                    for (int k = 0; k < 18; k++) v += t[k, i] * tmp[k, j];
                    result[i, j] = v;
                }
            return result;
        }

        /// <summary>Express node coordinates in the local frame (z≈0 for a
        /// flat element) relative to the local origin.</summary>
        public static void ToLocal2D(Vector3[] nodes, double[,] r, Vector3 origin,
            out double[] x, out double[] y)
        {
            x = new double[nodes.Length];
            y = new double[nodes.Length];
            for (int n = 0; n < nodes.Length; n++)
            {
                Vector3 d = nodes[n] - origin;
                // Only the first two rows of r are used; the out-of-plane component is dropped,
                // which loses nothing only when the element is flat.
                x[n] = r[0, 0] * d.X + r[0, 1] * d.Y + r[0, 2] * d.Z;
                y[n] = r[1, 0] * d.X + r[1, 1] * d.Y + r[1, 2] * d.Z;
            }
        }

        // -------------------------------------------------------------
        // Membrane: constant-strain triangle (6 DOF).
        // -------------------------------------------------------------
        private static double[,] TriangleMembrane(double[] x, double[] y,
            double e, double nu, double t)
        {
            // The area is taken as an absolute value; a reversed node order flips the sign of
            // every b and c below, and that flip cancels in B^T D B.
            double area = TriangleArea(x, y);
            // b and c are the x and y derivatives of the linear shape functions times 2A. For
            // nodes (0,0), (1,0), (0,1) the code gives b = {-1, 1, 0}, c = {-1, 0, 1} and area
            // 0.5.
            double[] b = { y[1] - y[2], y[2] - y[0], y[0] - y[1] };
            double[] c = { x[2] - x[1], x[0] - x[2], x[1] - x[0] };

            // Rows are εx, εy, γxy; columns are ux, uy for node 0, then node 1, then node 2.
            double[,] bm = new double[3, 6] // membrane strain-displacement (CST)
            {
                { b[0] / (2 * area), 0, b[1] / (2 * area), 0, b[2] / (2 * area), 0 },
                { 0, c[0] / (2 * area), 0, c[1] / (2 * area), 0, c[2] / (2 * area) },
                { c[0] / (2 * area), b[0] / (2 * area), c[1] / (2 * area), b[1] / (2 * area),
                    c[2] / (2 * area), b[2] / (2 * area) }
            };
            double[,] dm = PlaneStress(e, nu);
            // Strain is constant over the element, so the integral is B^T D B times thickness
            // times area.
            double[,] kCst = Scaled(BtDB(bm, dm), t * area);
            return kCst;
        }

        private static double[,] PlaneStress(double e, double nu)
        {
            // c = E/(1−ν²); E = 210000 and ν = 0.3 give c ≈ 230769, an off-diagonal of ≈ 69231 and
            // a shear term of ≈ 80769.
            double c = e / (1 - nu * nu);
            return new double[,] { { c, c * nu, 0 }, { c * nu, c, 0 }, { 0, 0, c * (1 - nu) / 2 } };
        }

        // -------------------------------------------------------------
        // Bending: discrete Kirchhoff triangle (9 DOF), integrated with the
        // three edge mid-points.
        // -------------------------------------------------------------
        private static double[,] TriangleBending(double[] x, double[] y,
            double e, double nu, double t)
        {
            double area = TriangleArea(x, y);
            double[,] db = PlaneStress(e, nu);
            // Scaling by t³/12 turns the plane-stress matrix into the bending rigidity that
            // relates curvatures to moments per unit width.
            double factor = t * t * t / 12.0;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    db[i, j] *= factor;

            double[,] kb = new double[9, 9];
            // Mid-edge points in area coordinates, each weighted by A/3 after the loop; B is
            // linear in xi and eta, so this rule integrates the quadratic B^T D B exactly.
            foreach (double[] g in new[] { new[] { 0.5, 0.0 }, new[] { 0.5, 0.5 }, new[] { 0.0, 0.5 } })
            {
                double[,] ks = BtDB(BendingStrainDisp(x, y, area, g[0], g[1]), db);
                for (int i = 0; i < 9; i++)
                    for (int j = 0; j < 9; j++)
                        kb[i, j] += ks[i, j];
            }
            // With area 0.5 each sample point counts 1/6.
            double weight = area / 3.0;
            for (int i = 0; i < 9; i++)
                for (int j = 0; j < 9; j++)
                    kb[i, j] *= weight;
            return kb;
        }

        /// <summary>Discrete Kirchhoff triangle curvature-displacement matrix
        /// (3×9) at the area coordinates (xi, eta).</summary>
        private static double[,] BendingStrainDisp(double[] x, double[] y, double area,
            double xi, double eta)
        {
            // Index i holds the edge opposite node i, so index 0 is x[1]−x[2], the edge between
            // nodes 1 and 2.
            double[] dx = { x[1] - x[2], x[2] - x[0], x[0] - x[1] };
            double[] dy = { y[1] - y[2], y[2] - y[0], y[0] - y[1] };

            double[] P = new double[3], Q = new double[3], T = new double[3], R = new double[3];
            for (int i = 0; i < 3; i++)
            {
                // d2 is the squared edge length, and it divides every coefficient, so each edge
                // must have non-zero length.
                double d2 = dx[i] * dx[i] + dy[i] * dy[i];
                P[i] = -6 * dx[i] / d2;
                Q[i] = 3 * dx[i] * dy[i] / d2;
                T[i] = -6 * dy[i] / d2;
                R[i] = 3 * dy[i] * dy[i] / d2;
            }

            // Suffixes 4, 5 and 6 label the edges opposite nodes 0, 1 and 2.
            double p4 = P[0], p5 = P[1], p6 = P[2];
            double q4 = Q[0], q5 = Q[1], q6 = Q[2];
            double t4 = T[0], t5 = T[1], t6 = T[2];
            double r4 = R[0], r5 = R[1], r6 = R[2];

            // a and c are the recurring factors 1−2ξ and 1−2η; at the sample point (0.5, 0), a = 0
            // and c = 1.
            double a = 1 - 2 * xi, c = 1 - 2 * eta;

            // Each array has nine entries, one per bending DOF in the order w, θx, θy for node 0,
            // then node 1, then node 2. The hx and hy arrays are the two rotation shape functions
            // differentiated by xi here and by eta below.
            double[] hxXi = { p6 * a + (p5 - p6) * eta, q6 * a - (q5 + q6) * eta,
                -4 + 6 * (xi + eta) + r6 * a - eta * (r5 + r6),
                -p6 * a + eta * (p4 + p6), q6 * a + eta * (q4 - q6),
                -2 + 6 * xi + r6 * a + eta * (r4 - r6),
                -eta * (p5 + p4), eta * (q4 - q5), eta * (r4 - r5) };
            double[] hyXi = { t6 * a + (t5 - t6) * eta, 1 + r6 * a - (r5 + r6) * eta,
                -q6 * a + eta * (q5 + q6),
                -t6 * a + eta * (t4 + t6), -1 + r6 * a + eta * (r4 - r6),
                -q6 * a - eta * (q4 - q6),
                -eta * (t5 + t4), eta * (r4 - r5), -eta * (q4 - q5) };
            double[] hxEta = { -p5 * c - (p6 - p5) * xi, q5 * c - (q5 + q6) * xi,
                -4 + 6 * (xi + eta) + r5 * c - xi * (r5 + r6),
                xi * (p4 + p6), xi * (q4 - q6), xi * (r4 - r6),
                p5 * c - xi * (p4 + p5), q5 * c + xi * (q4 - q5),
                -2 + 6 * eta + r5 * c + xi * (r4 - r5) };
            double[] hyEta = { -t5 * c - (t6 - t5) * xi, 1 + r5 * c - (r5 + r6) * xi,
                -q5 * c + xi * (q5 + q6),
                xi * (t4 + t6), xi * (r4 - r6), -xi * (q4 - q6),
                t5 * c - xi * (t4 + t5), -1 + r5 * c + xi * (r4 - r5),
                -q5 * c - xi * (q4 - q5) };

            // This is the Jacobian of the map from (ξ, η) to (x, y). det is twice the signed area,
            // so unlike TriangleArea its sign follows node order.
            double x21 = x[1] - x[0], y21 = y[1] - y[0];
            double x31 = x[2] - x[0], y31 = y[2] - y[0];
            double det = x21 * y31 - x31 * y21;
            double inv = 1 / det;

            double[,] bb = new double[3, 9];
            for (int i = 0; i < 9; i++)
            {
                // Inverse-Jacobian chain rule: ∂/∂x = (y31 ∂/∂ξ − y21 ∂/∂η)/det and ∂/∂y = (−x31
                // ∂/∂ξ + x21 ∂/∂η)/det.
                double kxx = inv * (y31 * hxXi[i] - y21 * hxEta[i]);
                double kxy = inv * (-x31 * hxXi[i] + x21 * hxEta[i]);
                double kyx = inv * (y31 * hyXi[i] - y21 * hyEta[i]);
                double kyy = inv * (-x31 * hyXi[i] + x21 * hyEta[i]);
                // Rows are κx = ∂βx/∂x, κy = ∂βy/∂y and the twist κxy = ∂βx/∂y + ∂βy/∂x, in the
                // same order as the rows of the plane-stress matrix.
                bb[0, i] = kxx;
                bb[1, i] = kyy;
                bb[2, i] = kxy + kyx;
            }
            return bb;
        }

        // -------------------------------------------------------------
        // small helpers
        // -------------------------------------------------------------
        private static void AssembleMembrane(double[,] k, double[] x, double[] y,
            double e, double nu, double t, int[] idx)
        {
            double[,] km = TriangleMembrane(x, y, e, nu, t);
            for (int a = 0; a < 3; a++)
                for (int bb = 0; bb < 3; bb++)
                    for (int i = 0; i < 2; i++)
                        for (int j = 0; j < 2; j++)
                            k[a * 6 + idx[i], bb * 6 + idx[j]] += km[a * 2 + i, bb * 2 + j];
        }

        private static void AssembleBending(double[,] k, double[] x, double[] y,
            double e, double nu, double t, int[] idx)
        {
            double[,] kb = TriangleBending(x, y, e, nu, t);
            for (int a = 0; a < 3; a++)
                for (int bb = 0; bb < 3; bb++)
                    for (int i = 0; i < 3; i++)
                        for (int j = 0; j < 3; j++)
                            k[a * 6 + idx[i], bb * 6 + idx[j]] += kb[a * 3 + i, bb * 3 + j];
        }

        /// <summary>
        /// Returns a new array and leaves a unchanged.
        /// </summary>
        static double[,] Scaled(double[,] a, double k)
        {
            int n = a.GetLength(0), m = a.GetLength(1);
            var r = new double[n, m];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++) r[i, j] = a[i, j] * k;
            return r;
        }

        static double TriangleArea(double[] x, double[] y)
        {
            // Half the absolute cross product of the two edges from node 0; (0,0), (2,0), (0,3)
            // gives 0.5·|2·3 − 0| = 3.
            return 0.5 * Math.Abs((x[1] - x[0]) * (y[2] - y[0]) - (x[2] - x[0]) * (y[1] - y[0]));
        }

        /// <summary>B^T D B for a strain-displacement matrix B and a square D.</summary>
        private static double[,] BtDB(double[,] b, double[,] d)
        {
            // b is rows×cols, with one row per strain and one column per DOF, and d must be
            // rows×rows. The code forms D·B first, then B^T times it, giving a cols×cols result.
            int rows = b.GetLength(0), cols = b.GetLength(1);
            var db = new double[rows, cols];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                {
                    double v = 0;
                    for (int t = 0; t < rows; t++) v += d[i, t] * b[t, j];
                    db[i, j] = v;
                }
            var r = new double[cols, cols];
            for (int i = 0; i < cols; i++)
                for (int j = 0; j < cols; j++)
                {
                    double v = 0;
                    for (int t = 0; t < rows; t++) v += b[t, i] * db[t, j];
                    r[i, j] = v;
                }
            return r;
        }

        private static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y,
                    a.Z * b.X - a.X * b.Z,
                    a.X * b.Y - a.Y * b.X);
        }

        private static Vector3 Normalize(Vector3 v)
        {
            double n = v.Length;
            // A zero-length vector yields Vector3.Zero instead of a division by zero.
            return n > 0 ? v * (1.0 / n) : Vector3.Zero;
        }

        private static double AverageDiag(double[,] k)
        {
            double s = 0;
            int cnt = 0;
            for (int i = 0; i < 18; i++)
            {
                // Drilling diagonals are skipped so the average reflects only membrane and bending
                // terms, and zeros are skipped so a part that was left out does not pull it down.
                if (i % 6 == 5) continue;
                if (k[i, i] != 0) { s += Math.Abs(k[i, i]); cnt++; }
            }
            return cnt > 0 ? s / cnt : 1.0;
        }
    }
}
