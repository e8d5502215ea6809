namespace Valdelio.Core.Geometry
{
    /// <summary>
    /// Edge case when multiple mesh points land on a single geometry point
    /// during culling. Drives how a result value is computed from the
    /// per-key collection of mesh values.
    /// </summary>
    public enum PointCullMode
    {
        /// <summary>First value encountered wins.</summary>
        First,
        /// <summary>Arithmetic mean of all values at the point.</summary>
        Average,
        /// <summary>The member whose <c>|value|</c> is largest.</summary>
        Dominant,
        /// <summary>The oldest (first encountered) point wins.</summary>
        Oldest = First,
        /// <summary>Plain duplicate removal within the tolerance; the first point stands.</summary>
        DuplicateWithinTolerance = First,
    }
}
