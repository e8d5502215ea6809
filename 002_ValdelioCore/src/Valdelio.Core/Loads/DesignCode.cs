namespace Valdelio.Core.Loads
{
    /// <summary>
    /// Jurisdiction a load definition's design-code reference is drawn from.
    ///
    ///     Asce7    – American (ASCE 7)
    ///     Nbcc     – Canadian (NBCC)
    ///     AsNzs1170 – Australian / New Zealand (AS/NZS 1170)
    ///     Eurocode – European (EN 1990 / 1991)
    ///     None     – no code preset chosen
    ///     Eurocode0_336 / Eurocode0_NorwayNA – EN 1990 presets of the code-combination component
    /// </summary>
    public enum DesignCode
    {
        Asce7 = 0,
        Nbcc = 1,
        AsNzs1170 = 2,
        Eurocode = 3,
        /// <summary>
        /// LoadCombinationGenerator groups None with the EN 1990 presets and applies the Eurocode
        /// defaults to it.
        /// </summary>
        None = 4,
        Eurocode0_336 = 5,
        Eurocode0_NorwayNA = 6,
    }
}
