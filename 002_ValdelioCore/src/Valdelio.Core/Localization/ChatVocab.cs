namespace Valdelio.Core.Chat
{
    /// <summary>
    /// Texts the chat tools read back: the analysis summary of <see cref="Analysis.Analysis.RunAndSummarise"/>,
    /// the "none" label of the member checks, the view names of <see cref="ModelRenderer"/> and the PNG chunk types
    /// it writes.
    /// </summary>
    public static class ChatVocab
    {
        // Analysis summary.
        public const string AnalysisRefusedSummaryLabel = "Analysis refused: ";
        public const string AnalysisFailedSummaryLabel = "Analysis failed: ";
        public const string RanLoadCasePrefix = "Load case '";
        public const string SectionHeaderSuffix = "': ";
        public const string RanDefaultCaseLabel = "Default loads: ";
        public const string FreedomsTemplate = "{0} equations solved. ";
        public const string AnalysisWorstDisplacementTemplate = "Largest displacement {0:G4} (model length units) at node {1}. ";
        public const string AnalysisNoFreedomsLabel = "No free degrees of freedom, so nothing moves. ";
        public const string AnalysisWorstReactionTemplate = "Largest support reaction {0:G4} kN at node {1}. ";
        public const string AnalysisWorstMemberTemplate = "Highest member utilisation {0:F2} ({1}) in element {2}; ";
        public const string AnalysisFailingMembersTemplate = "{0} members fail the cross-section check.";
        public const string AnalysisMembersFittingLabel = "all checked members pass the cross-section check.";
        public const string WarningBulletPrefix = "\n- ";

        // Member checks.
        public const string GoverningNoneLabel = "none";

        // Views of the model preview (compared with the lower-cased view name).
        public const string Iso = "iso";
        public const string Top = "top";
        public const string Front = "front";
        public const string Side = "side";

        // PNG chunk types.
        public const string IhdrType = "IHDR";
        public const string IdatType = "IDAT";
        public const string IendType = "IEND";
    }
}
