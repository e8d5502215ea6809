namespace Valdelio.Core.Loads
{
    /// <summary>
    /// Load distribution for surface patches. Distinct from the
    /// load's reference frame (<see cref="LoadAxes"/>).
    ///
    ///     TwoWay  – load spread in both directions (default).
    ///     OneWayX – load spans one way, along X.
    ///     OneWayY – load spans one way, along Y.
    ///     Uniform – load spread evenly over the patch.
    /// </summary>
    public enum LoadPatchDistribution
    {
        /// <summary>
        /// First member, so a default-initialised field of this type holds TwoWay.
        /// </summary>
        TwoWay,
        OneWayX,
        OneWayY,
        Uniform,
    }
}
