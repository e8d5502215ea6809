namespace Valdelio.Core.StructuralModels
{
    /// <summary>
    /// Mesh/geometry dimensionality of a structural model.
    ///
    ///     Point   – 0D
    ///     Curve   – 1D (line-element structures: frames, trusses)
    ///     Surface – 2D (shell / plate structures)
    ///     Solid   – 3D (solid-element structures)
    /// </summary>
    public enum GeometryDimension
    {
        /// <summary>
        /// Each value equals its dimension count, e.g. Surface = 2 for 2D.
        /// </summary>
        Point = 0,
        Curve = 1,
        Surface = 2,
        Solid = 3,
    }
}
