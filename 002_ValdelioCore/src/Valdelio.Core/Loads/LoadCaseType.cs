namespace Valdelio.Core.Loads
{
    /// <summary>
    /// What kind of analysis a load case drives.
    ///
    ///     LinearStatic         – single static load case, linear response.
    ///     NonlinearStatic      – pushover / static nonlinear.
    ///     Modal                – eigenmode extraction.
    ///     ResponseSpectrum     – modal RS analysis.
    ///     TimeHistoryLinear    – linear time-history (linTHA).
    ///     TimeHistoryNonlinear – nonlinear time-history (nlTHA).
    ///     Buckling             – eigenvalue buckling.
    ///     MovingLoad           – bridge-deck moving-load analysis.
    ///     StagedConstruction   – construction-sequence analysis.
    ///     Other                – catch-all sentinel.
    /// </summary>
    public enum LoadCaseType
    {
        LinearStatic = 0,
        NonlinearStatic = 1,
        Modal = 2,
        ResponseSpectrum = 3,
        TimeHistoryLinear = 4,
        TimeHistoryNonlinear = 5,
        Buckling = 6,
        MovingLoad = 7,
        StagedConstruction = 8,
        Other = 9,
        /// <summary>
        /// Permanent = 10 follows the Other sentinel and is not in the list above, so Other is not
        /// the highest value.
        /// </summary>
        Permanent = 10,
    }
}
