/*
 * Holds the fixed texts of the beam design board component: its name, description, ribbon
 * sub-category and id, the nicknames and descriptions of its inputs and outputs, menu and dialog
 * texts, the board's summary format, its check labels and the PDF export texts. The board
 * attributes read the summary format, member prefix, overflow suffix and check labels while
 * drawing, so editing those strings changes what the canvas shows.
 */
namespace Valdelio.Grasshopper
{
    /// <summary>Texts of the beam design board.</summary>
    internal static class RhinoString
    {
        public static string BeamDesignBoard => "Beam Design Board";
        public static string AnalysisDescription => "Designs every beam member to EN 1993-1-1 for the given analysis results and shows the members on a board below the component: utilisation bar, governing check and case, worst first. The menu exports the design report as a PDF.";
        public static string AnalysisSubCategory => "Analysis";
        public static string BeamDesignBoardGUID => "12c7e3af-83b6-4641-af1d-63d2621903c2";

        public static string InputNicknameAnalysisResult => "Results";
        public static string InputDescriptionAnalysisResult => "Analysis results, one per load case or combination";
        public static string InputNicknameElementIds => "Ids";
        public static string InputDescriptionBeamDesignBoardElementIds => "Ids of the members to show and export; every beam when empty";

        public static string OutputNicknameElementIds => "Ids";
        public static string OutputDescriptionBeamDesignBoardElementIds => "Ids of the members on the board, in its order";
        public static string OutputNicknameUtilisations => "Utilisation";
        public static string OutputDescriptionBeamDesignBoardUtilisations => "Governing utilisation of each member (1.0: fully used)";
        public static string OutputNicknameGoverningSummary => "Governing";
        public static string OutputDescriptionBeamDesignBoardGoverningSummary => "The check that governs each member";
        public static string OutputNicknameGoverningCase => "Case";
        public static string OutputDescriptionBeamDesignBoardGoverningCase => "The load case or combination that governs each member";
        public static string OutputNicknameFailedElements => "Failing";
        public static string OutputDescriptionBeamDesignBoardFailedElements => "Ids of the members whose utilisation is above 1.0";

        public static string BeamDesignBoardSortByUtilisation => "Sort by utilisation";
        /// <summary>
        /// The board fits (height − 12) / 18, truncated, minus 1 rows under its summary line, and
        /// always at least one.
        /// </summary>
        public static string BeamDesignBoardHeightDialogPrompt => "Largest height of the board on the canvas (pixels)";
        public static string BeamDesignBoardNoResults => "No analysis results in the input.";
        public static string BeamDesignBoardNoRows => "No beams";
        /// <summary>
        /// The trailing space matters: the board appends the element id straight after it, then a
        /// space and the section, giving e.g. "Member 17 HEA200".
        /// </summary>
        public static string BeamDesignBoardSelectedMember => "Member ";
        /// <summary>
        /// The leading space matters: the board writes "+" and the hidden row count before it, e.g.
        /// "+4 members" under the last visible row.
        /// </summary>
        public static string BeamDesignBoardResultsSuffix => " members";

        /// <summary>
        /// A composite format read with the invariant culture: {0} is the member count, {1} the
        /// largest utilisation to two decimals and {2} the failing count, so 12, 1.234 and 2 give
        /// "12 members, largest utilisation 1.23, 2 failing".
        /// </summary>
        public static string BeamDesignBoardSummary => "{0} members, largest utilisation {1:0.00}, {2} failing";
        /// <summary>
        /// These are the labels of the single-member view, drawn one per row in this order: axial,
        /// bending y, bending z, combined, buckling.
        /// </summary>
        public static string BeamDesignBoardAxialCheck => "Axial";
        public static string BeamDesignBoardBendingYCheck => "Bending y";
        public static string BeamDesignBoardBendingZCheck => "Bending z";
        public static string BeamDesignBoardCombinedCheck => "Combined";
        public static string BeamDesignBoardBucklingCheck => "Buckling";

        /// <summary>
        /// A file-dialog filter in the description|pattern form that Windows Forms dialogs take.
        /// </summary>
        public static string BeamDesignPdfFilter => "PDF files (*.pdf)|*.pdf";
        public static string BeamDesignPdfExtension => ".pdf";
        public static string BeamDesignPdfExportFailed => "PDF export failed: ";
    }
}
