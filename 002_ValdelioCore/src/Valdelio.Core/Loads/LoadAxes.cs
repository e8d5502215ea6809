namespace Valdelio.Core.Loads
{
    /// <summary>
    /// Reference frame of a load patch. The arrow's direction is denominated in
    /// either the global XYZ frame or the surface's local [u, v, n] frame.
    ///
    ///     Global – world-aligned vector.
    ///     Local  – expressed in the host surface's local frame.
    /// </summary>
    public enum LoadAxes
    {
        /// <summary>
        /// Global is value 0, so an unset LoadAxes means world-aligned.
        /// </summary>
        Global,
        Local,
    }
}
