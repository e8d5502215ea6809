namespace Valdelio.Core
{
    /// <summary>
    /// Format strings of the import summaries; <see cref="Current"/> is the instance the callers read.
    /// </summary>
    public sealed class CoreStrings
    {
        public static CoreStrings Current { get; } = new CoreStrings();

        /// <summary>{0} model name, {1} nodes, {2} beams.</summary>
        public string StrandModelSummary => "Strand7 model '{0}': {1} nodes, {2} beams, ";

        /// <summary>{0} plates, {1} links.</summary>
        public string StrandElementsSummary => "{0} plates, {1} links, ";

        /// <summary>{0} supports, {1} point loads.</summary>
        public string StrandSupportsLoadsSummary => "{0} supports and {1} point loads. ";

        /// <summary>{0} load combinations.</summary>
        public string StrandLoadCombinationsSummary => "{0} load combinations. ";

        /// <summary>{0} construction stages.</summary>
        public string StrandStagesSummary => "{0} construction stages. ";

        /// <summary>{0} skipped elements.</summary>
        public string StrandSkippedSummary => "{0} unsupported elements skipped. ";

        /// <summary>{0} warnings.</summary>
        public string StrandWarningsSummary => "{0} warnings. ";
    }
}
