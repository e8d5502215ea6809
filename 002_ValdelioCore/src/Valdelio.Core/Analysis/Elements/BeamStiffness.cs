using System;
using Valdelio.Core.Geometry;
using Valdelio.Core.Properties;

namespace Valdelio.Core.Analysis.Elements
{
    /// <summary>
    /// 12×12 local stiffness for a prismatic Euler–Bernoulli 3D beam element with
    /// torsion — the standard frame element, expressed in a local axes triad
    /// (x along member, y and z across section, right-handed).
    ///
    /// DOF layout per node:
    ///
    ///     [Ux Uy Uz Rx Ry Rz]    (6 DOF/node)
    ///
    /// Local DOF ordering of the full element:
    ///
    ///     index  : 0   1   2   3   4   5   6   7   8   9   10  11
    ///     DOF    : Ux1 Uy1 Uz1 Rx1 Ry1 Rz1 Ux2 Uy2 Uz2 Rx2 Ry2 Rz2
    ///
    /// Transformation to global is handled by <see cref="LocalAxes"/> + <see cref="ToGlobal"/>.
    /// </summary>
    public static class BeamStiffness
    {
        /// <summary>
        /// Builds the right-handed local axes triad of a member: x along the axis, y and z normal.
        /// <para>
        /// The plane spanned by (x, up) defines the local x–z plane; <paramref name="up"/> is the
        /// roll reference (a zero reference is replaced by the global Z). If the reference is
        /// (nearly) parallel to the axis the function falls back to another global axis.
        /// </para>
        /// <para>
        /// <paramref name="rollDegrees"/> rotates (y, z) about x by that angle.
        /// </para>
        /// </summary>
        public static double[,] LocalAxes(Vector3 start, Vector3 end, Vector3 up, double rollDegrees, out double length)
        {
            // Length is in the units of start and end. The stiffness formulas divide by length,
            // length² and length³, so zero length is rejected here.
            var dir = end - start;
            length = dir.Length;
            if (length <= 0.0) throw new ArgumentException("Member has zero length.");

            Vector3 x = Scale(dir, 1.0 / length);
            Vector3 reference = Normalized(up);
            // Normalized returns the zero vector for a zero input, so a zero up vector falls back
            // to global Z at this point.
            if (reference.Length <= 0.0) reference = new Vector3(0, 0, 1);

            // z' direction: projection of the reference onto the plane orthogonal to x.
            Vector3 zPrime = Sub(reference, Scale(x, Dot(reference, x)));
            // The reference is a unit vector, so zPrime's length is the sine of its angle to the
            // axis. Below 1e-8 the projection is too short to give a usable direction.
            if (zPrime.Length < 1e-8)
            {
                // Reference parallel to the axis: fall back to another global axis ((0,1,0) or (1,0,0)).
                Vector3 alt = Math.Abs(x.X) > 0.9 ? new Vector3(0, 1, 0) : new Vector3(1, 0, 0);
                // Example: a vertical member (0,0,0)→(0,0,3000) with up Z has x.X = 0, so alt is
                // (1,0,0). That gives z = (1,0,0) and y = (0,−1,0).
                zPrime = Sub(alt, Scale(x, Dot(alt, x)));
            }
            Vector3 z = Normalized(zPrime);
            // Taking y = z × x keeps the triad right-handed. Example: x = (1,0,0) and z = (0,0,1)
            // give y = (0,1,0).
            Vector3 y = Cross(z, x);

            // A positive roll turns y towards z. Both vectors rotate together, so the triad stays
            // orthonormal and right-handed.
            if (rollDegrees != 0.0)
            {
                double cos = Math.Cos(rollDegrees * Math.PI / 180.0);
                double sin = Math.Sin(rollDegrees * Math.PI / 180.0);
                Vector3 yRolled = Add(Scale(y, cos), Scale(z, sin));
                Vector3 zRolled = Add(Scale(y, -sin), Scale(z, cos));
                y = yRolled;
                z = zRolled;
            }

            // The rows are the local x, y and z axes in global components. ToGlobal, ToLocalVector
            // and ToGlobalVector all rely on this row layout.
            return new[,]
            {
                { x.X, x.Y, x.Z },
                { y.X, y.Y, y.Z },
                { z.X, z.Y, z.Z },
            };
        }

        /// <summary>
        /// Full 12×12 local stiffness of a prismatic bar-bending-torsion element (before releases and
        /// geometric stiffness). <paramref name="area"/> in mm², <paramref name="iy"/>/<paramref name="iz"/>
        /// the second moments of area in mm⁴, <paramref name="j"/> the torsion constant in mm⁴.
        /// </summary>
        public static double[,] LocalFrame(double e, double g, double area,
            double iy, double iz, double j, double l)
        {
            // Only the upper triangle is filled below; MirrorLowerTriangle completes it. l must be
            // non-zero.
            var k = new double[12, 12];

            // Example: e = 210000 N/mm², area = 1000 mm² and l = 5000 mm give axial = 42000 N/mm.
            double axial = e * area / l;
            double torsion = g * j / l;

            // Bending about local Z (resists transverse Y displacements): uses Iz.
            double l2 = l * l, l3 = l2 * l;
            // The bending terms follow from the Euler–Bernoulli beam, so shear deformation is not
            // included.
            double bz12 = 12.0 * e * iz / l3;
            double bz6 = 6.0 * e * iz / l2;
            double bz4 = 4.0 * e * iz / l;
            double bz2 = 2.0 * e * iz / l;

            // Bending about local Y (resists transverse Z displacements): uses Iy.
            double by12 = 12.0 * e * iy / l3;
            double by6 = 6.0 * e * iy / l2;
            double by4 = 4.0 * e * iy / l;
            double by2 = 2.0 * e * iy / l;

            // Axial
            k[0, 0] = axial; k[0, 6] = -axial;
            k[6, 6] = axial;

            // Torsion (about local X)
            k[3, 3] = torsion; k[3, 9] = -torsion;
            k[9, 9] = torsion;

            // Bending about local Z with Iz (rotation Rz couples with transverse Y).
            k[1, 1] =  bz12;  k[1, 5] =  bz6;  k[1, 7] = -bz12; k[1, 11] =  bz6;
            k[5, 5] =  bz4;   k[5, 7] = -bz6;  k[5, 11] =  bz2;
            k[7, 7] =  bz12;  k[7, 11] =  -bz6;
            k[11, 11] = bz4;

            // Bending about local Y with Iy (rotation Ry couples with transverse Z).
            k[2, 2] =  by12; k[2, 4] = -by6;  k[2, 8] = -by12; k[2, 10] = -by6;
            k[4, 4] =  by4;  k[4, 8] =  by6; k[4, 10] =  by2;
            k[8, 8] =  by12; k[8, 10] = by6;
            k[10, 10] = by4;

            // Symmetrise.
            MirrorLowerTriangle(k);
            return k;
        }

        /// <summary>
        /// Axial-only 12×12 local stiffness for truss/link/axial-only beam elements. Torsion,
        /// bending and the matching off-diagonal couplings are left at zero so the element
        /// carries only axial force and adds no rotational DOF stiffness.
        /// </summary>
        public static double[,] LocalTruss(double e, double area, double l)
        {
            // Every rotational row and column stays zero. Those DOFs need stiffness from elsewhere
            // or the assembled system is singular.
            var k = new double[12, 12];
            double axial = e * area / l;
            k[0, 0] = axial; k[0, 6] = -axial;
            k[6, 6] = axial;
            MirrorLowerTriangle(k);
            return k;
        }

        /// <summary>
        /// Applies member end releases by static condensation of the released local DOFs r:
        ///
        ///     K' = K − K[:,r] · K[r,r]⁻¹ · K[r,:]
        ///
        /// after which the rows and columns of the released DOFs are set to zero. Equivalent to
        /// attaching a frictionless hinge at each released DOF.
        /// </summary>
        public static double[,] ApplyReleases(double[,] k, bool[] released)
        {
            if (released == null || released.Length != 12)
                throw new ArgumentException("Release flags must contain 12 entries.", nameof(released));

            int count = 0;
            for (int i = 0; i < 12; i++)
            {
                if (released[i]) count++;
            }
            // With no releases the same array is returned rather than a copy, so callers must not
            // modify it in place.
            if (count == 0) return k;

            var indices = new int[count];
            for (int i = 0, next = 0; i < 12; i++)
            {
                if (released[i]) indices[next++] = i;
            }

            // Krr is the block of the released DOFs only. It must be invertible, or the released
            // DOFs have no stiffness of their own.
            var krr = new double[count, count];
            for (int a = 0; a < count; a++)
                for (int b = 0; b < count; b++)
                    krr[a, b] = k[indices[a], indices[b]];

            double[,] krrInverse = Invert(krr, out bool ok);
            if (!ok)
                throw new InvalidOperationException(
                    "Released DOFs leave a singular stiffness block; the element would become a mechanism.");

            // The condensation reads the original k throughout. Writing into a copy keeps later
            // terms from using already condensed values.
            var condensed = (double[,])k.Clone();
            for (int i = 0; i < 12; i++)
            {
                for (int j = 0; j < 12; j++)
                {
                    double sum = 0.0;
                    for (int a = 0; a < count; a++)
                    {
                        double kia = k[i, indices[a]];
                        // A zero coupling to a released DOF contributes nothing, so the inner loop
                        // is skipped.
                        if (kia == 0.0) continue;
                        for (int b = 0; b < count; b++)
                            sum += kia * krrInverse[a, b] * k[indices[b], j];
                    }
                    condensed[i, j] -= sum;
                }
            }

            // In exact arithmetic the released rows and columns are already zero after
            // condensation. Setting them explicitly removes rounding residue.
            foreach (int r in indices)
            {
                for (int i = 0; i < 12; i++)
                {
                    condensed[i, r] = 0.0;
                    condensed[r, i] = 0.0;
                }
            }
            return condensed;
        }

        /// <summary>
        /// Rotates a local-axes element stiffness into global via K_global = Tᵀ·K_local·T,
        /// where T is the block-diagonal direction-cosine rotation matrix. The result is
        /// the matching global-axes stiffness for the same element.
        /// </summary>
        public static double[,] ToGlobal(double[,] kLocal, double[,] r)
        {
            var t = BuildTransform(r);
            // T holds R in each 3×3 block, so Tᵀ·K·T rotates every translation and rotation triple
            // of both nodes.
            return Multiply(Multiply(Transpose(t), kLocal), t);
        }

        /// <summary>Rotates a 12-component global-axes displacement/rotation vector into local axes ({local} = R·{global} per 3-DOF block).</summary>
        public static double[] ToLocalVector(double[] global, double[,] r)
        {
            var local = new double[12];
            // The four blocks are the translations and rotations of node 1, then of node 2.
            for (int n = 0; n < 4; n++)
                for (int k = 0; k < 3; k++)
                    local[n * 3 + k] = r[k, 0] * global[n * 3] + r[k, 1] * global[n * 3 + 1] + r[k, 2] * global[n * 3 + 2];
            return local;
        }

        /// <summary>Rotates a 12-component local-axes vector into global axes ({global} = Rᵀ·{local} per 3-DOF block).</summary>
        public static double[] ToGlobalVector(double[] local, double[,] r)
        {
            var global = new double[12];
            for (int n = 0; n < 4; n++)
                for (int k = 0; k < 3; k++)
                    global[n * 3 + k] = r[0, k] * local[n * 3] + r[1, k] * local[n * 3 + 1] + r[2, k] * local[n * 3 + 2];
            return global;
        }

        /// <summary>
        /// Flattens the start/end BeamRelease into a 12-length DOF-identified boolean mask
        /// matching the local stiffness / load arrays (start node DOFs 0–5, end node DOFs 6–11).
        /// </summary>
        public static bool[] ReleaseFlags(BeamRelease start, BeamRelease end)
        {
            // The order must match the local DOF ordering: Tx→Ux, Ty→Uy, Tz→Uz, then Rx, Ry, Rz,
            // first for the start node and then for the end node.
            var flags = new[]
            {
                start.Tx, start.Ty, start.Tz, start.Rx, start.Ry, start.Rz,
                end.Tx,   end.Ty,   end.Tz,   end.Rx,   end.Ry,   end.Rz,
            };
            return flags;
        }

        private static void MirrorLowerTriangle(double[,] square)
        {
            for (int i = 0; i < 12; i++)
            {
                for (int j = i + 1; j < 12; j++)
                {
                    square[j, i] = square[i, j];
                }
            }
        }

        /// <summary>
        /// Builds the block-diagonal 12×12 transform from a rotation matrix.
        /// Four 3×3 blocks on the diagonal.
        /// </summary>
        private static double[,] BuildTransform(double[,] r)
        {
            var t = new double[12, 12];
            // Twelve DOFs make four triples: translations and rotations of each of the two nodes.
            for (int node = 0; node < 4; node++)
            {
                for (int row = 0; row < 3; row++)
                {
                    for (int col = 0; col < 3; col++)
                    {
                        t[node * 3 + row, node * 3 + col] = r[row, col];
                    }
                }
            }
            return t;
        }

        private static double[,] Transpose(double[,] a)
        {
            int rows = a.GetLength(0), cols = a.GetLength(1);
            var t = new double[cols, rows];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    t[j, i] = a[i, j];
            return t;
        }

        private static double[,] Multiply(double[,] a, double[,] b)
        {
            int aRows = a.GetLength(0), aCols = a.GetLength(1), bCols = b.GetLength(1);
            var product = new double[aRows, bCols];
            for (int i = 0; i < aRows; i++)
                for (int k = 0; k < aCols; k++)
                {
                    double av = a[i, k];
                    if (av == 0.0) continue;
                    for (int j = 0; j < bCols; j++)
                        product[i, j] += av * b[k, j];
                }
            return product;
        }

        /// <summary>
        /// Gauss–Jordan elimination with partial pivoting. When ok is false, the returned matrix is
        /// only partly reduced and must not be used.
        /// </summary>
        private static double[,] Invert(double[,] a, out bool ok)
        {
            int n = a.GetLength(0);
            var x = (double[,])a.Clone();
            var inv = new double[n, n];
            for (int i = 0; i < n; i++) inv[i, i] = 1.0;

            for (int k = 0; k < n; k++)
            {
                // Partial pivot.
                int pivotRow = k;
                double pivotAbs = Math.Abs(x[k, k]);
                for (int r = k + 1; r < n; r++)
                {
                    if (Math.Abs(x[r, k]) > pivotAbs) { pivotAbs = Math.Abs(x[r, k]); pivotRow = r; }
                }
                // The test is absolute and does not scale with the matrix entries. Stiffness
                // blocks in N/mm units are normally far above it.
                if (pivotAbs < 1e-14) { ok = false; return inv; }
                if (pivotRow != k) { SwapRows(x, pivotRow, k); SwapRows(inv, pivotRow, k); }

                double pivot = x[k, k];
                for (int j = 0; j < n; j++)
                {
                    // Normalising the pivot row first lets each other row be cleared with a single
                    // factor.
                    x[k, j] /= pivot;
                    inv[k, j] /= pivot;
                }
                for (int i = 0; i < n; i++)
                {
                    if (i == k) continue;
                    double factor = x[i, k];
                    if (factor == 0.0) continue;
                    for (int j = 0; j < n; j++)
                    {
                        x[i, j] -= factor * x[k, j];
                        inv[i, j] -= factor * inv[k, j];
                    }
                }
            }
            ok = true;
            return inv;
        }

        private static void SwapRows(double[,] a, int r1, int r2)
        {
            int cols = a.GetLength(1);
            for (int c = 0; c < cols; c++)
            {
                double tmp = a[r1, c];
                a[r1, c] = a[r2, c];
                a[r2, c] = tmp;
            }
        }

        private static Vector3 Add(Vector3 a, Vector3 b) => a + b;
        private static Vector3 Sub(Vector3 a, Vector3 b) => a - b;
        private static Vector3 Scale(Vector3 a, double s) => a * s;
        private static double Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        private static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(
            a.Y * b.Z - a.Z * b.Y,
            a.Z * b.X - a.X * b.Z,
            a.X * b.Y - a.Y * b.X);
        private static Vector3 Normalized(Vector3 a)
        {
            double len = a.Length;
            // A zero vector stays zero instead of dividing by zero. Callers test the length to
            // detect this.
            return len <= 0 ? Vector3.Zero : Scale(a, 1.0 / len);
        }
    }
}
