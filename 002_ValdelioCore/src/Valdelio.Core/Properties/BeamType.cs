namespace Valdelio.Core.Properties
{
    /// <summary>
    /// What a 1D (line) structural element represents.
    ///
    /// Distinct from <see cref="Sections.SectionShapeKind"/> — type is the
    /// element's role (how it behaves), shape is its cross-section
    /// geometry (how it's parameterised).
    ///
    ///     Beam   – flexural bending element
    ///     Truss  – axial-only (pin end conditions)
    ///     Cable  – tension-only (no compression strength)
    ///     Spring – discrete stiffness element
    ///     Link   – generic two-node linking element
    ///     Null   – placeholder
    /// </summary>
    public enum BeamType
    {
        /// <summary>
        /// Explicit numbers fix each member's integer regardless of order. Beam (0) is the default.
        /// </summary>
        Beam = 0,
        Truss = 1,
        Cable = 2,
        Spring = 3,
        Link = 4,
        /// <summary>
        /// Null is an ordinary member with value 5, not a C# null reference.
        /// </summary>
        Null = 5,
    }
}
