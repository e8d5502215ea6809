namespace Valdelio.Core.Analysis
{
    /// <summary>
    /// Settings for form-finding: load steps, iteration limit and convergence tolerance.
    /// </summary>
    public sealed class FormFindingOptions
    {
        /// <summary>
        /// These are default values only; no range is enforced on them.
        /// </summary>
        public int LoadSteps { get; set; } = 8;
        public int MaxIterations { get; set; } = 30;
        public double Tolerance { get; set; } = 1e-5;
    }
}
