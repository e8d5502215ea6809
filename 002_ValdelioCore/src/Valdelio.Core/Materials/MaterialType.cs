namespace Valdelio.Core.Materials
{
    /// <summary>
    /// Coarse structural family a material belongs to. Independent of the design code
    /// (<c>ConcreteCode.American</c> vs <c>AustralianNz</c> both map to <c>Concrete</c>) so
    /// downstream logic can branch on the family without enumerating every
    /// per-code variant.
    ///
    ///     Other    – sentinel / unspecified.
    ///     Concrete – any concrete.
    ///     Steel    – any structural steel.
    ///     Timber   – engineered and sawn timber.
    ///     Aluminium / Masonry – further material families.
    /// </summary>
    public enum MaterialType
    {
        /// <summary>
        /// Other is zero, so an unset MaterialType field reads as Other rather than as a real
        /// family.
        /// </summary>
        Other,
        Concrete,
        Steel,
        Timber,
        Aluminium,
        Masonry,
        Generic,
    }
}
