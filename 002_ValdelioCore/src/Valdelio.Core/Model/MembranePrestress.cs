namespace Valdelio.Core.Model
{
    /// <summary>A uniform in-plane (membrane) prestress field carried by a shell element, given by
    /// its three membrane resultants N<sub>x</sub>, N<sub>y</sub> and N<sub>xy</sub>.</summary>
    public readonly struct MembranePrestress
    {
        /// <summary>Creates a prestress field from its three resultants.</summary>
        public MembranePrestress(double nx, double ny, double nxy)
        {
            // Resultants are stored unchecked, so negative, zero and NaN values are all accepted.
            // A NaN makes Any true, because NaN != 0 holds.
            Nx = nx;
            // ToString uses the single n0 form only when Nxy is exactly zero and Nx equals Ny. For
            // example, (5, 5, 0) prints "n0=5", while (5, 4, 0) prints all three resultants.
            Ny = ny;
            // Any compares each resultant exactly against zero, so even a tiny rounding residue
            // counts as prestress.
            Nxy = nxy;
        }

        /// <summary>Normal resultant along the local x axis.</summary>
        public double Nx { get; }

        /// <summary>Normal resultant along the local y axis.</summary>
        public double Ny { get; }

        /// <summary>In-plane shear resultant.</summary>
        public double Nxy { get; }

        /// <summary>The absence of prestress.</summary>
        public static MembranePrestress None => new MembranePrestress(0, 0, 0);

        /// <summary>Equal biaxial prestress (Nx = Ny = n0, zero shear).</summary>
        public static MembranePrestress Isotropic(double n0) => new MembranePrestress(n0, n0, 0);

        /// <summary>True when any resultant is nonzero.</summary>
        public bool Any => Nx != 0 || Ny != 0 || Nxy != 0;

        /// <summary>A readable description of the field: the three resultants, the single isotropic
        /// value, or "(none)".</summary>
        public override string ToString() => Any
            ? (Nxy != 0 || Nx != Ny
                ? $"Nx={Nx:G17}, Ny={Ny:G17}, Nxy={Nxy:G17}"
                : $"n0={Nx:G17}")
            : "(none)";
    }
}
