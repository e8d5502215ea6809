namespace Valdelio.Core.Loads
{
    /// <summary>
    /// How a load combination operates its (case, factor) entries
    /// against each other.
    ///
    ///     LinearAdd     – algebraic linear combination: Σ factor_i × Case_i.
    ///     Envelope      – pointwise min/max across all contributing cases,
    ///                     keeping the extreme in each direction.
    ///     AbsoluteAdd   – sum of |factor × Case| across cases.
    ///     SRSS          – square root of sum of squares across cases.
    ///     RangeAdd      – range add across cases.
    /// </summary>
    public enum LoadCombinationType
    {
        /// <summary>
        /// Numbers are pinned explicitly, so reordering members keeps each integer, but renumbering
        /// changes what an existing integer means. LinearAdd (0) is the default.
        /// </summary>
        LinearAdd = 0,
        Envelope = 1,
        AbsoluteAdd = 2,
        SRSS = 3,
        RangeAdd = 4,
    }
}
