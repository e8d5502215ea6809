namespace Valdelio.Core.Properties
{
    /// <summary>
    /// What a 2D (surface) structural element represents.
    ///
    ///     ShellKL  – Kirchhoff-Love thin shell (bending, no transverse shear)
    ///     ShellRM  – Reissner-Mindlin thick shell (bending + shear)
    ///     Shell3D  – solid-like shell with through-thickness DOFs
    ///     Plate    – bending-only plate (no in-plane membrane action)
    ///     Membrane – in-plane only (no bending — tensile structures)
    ///     Null     – placeholder
    /// </summary>
    public enum ShellType
    {
        /// <summary>
        /// ShellKL (0) is the default, so an unset ShellType means a thin Kirchhoff-Love shell.
        /// </summary>
        ShellKL = 0,
        ShellRM = 1,
        Shell3D = 2,
        Plate = 3,
        Membrane = 4,
        /// <summary>
        /// Null is an ordinary member with value 5.
        /// </summary>
        Null = 5,
    }
}
