namespace Valdelio.Core.Analysis
{
    /// <summary>
    /// Structural role of a frame member: horizontal beam or vertical column.
    /// </summary>
    public enum MemberCategory
    {
        /// <summary>
        /// Beam is value 0, so an unset MemberCategory reads as Beam.
        /// </summary>
        Beam,
        Column,
    }
}
