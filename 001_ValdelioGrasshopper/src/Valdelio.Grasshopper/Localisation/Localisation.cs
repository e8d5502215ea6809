/*
 * Holds fixed English texts for a beam design component as read-only static properties. They cover
 * the category, name, nickname, description, a GUID, an icon file name, labels and descriptions
 * for four inputs and four outputs, legend entries and two messages. Every property returns a
 * constant literal, so nothing here is computed or localised at run time.
 */
namespace Valdelio.Grasshopper.Localisation
{
    /// <summary>Texts of the beam design component.</summary>
    internal static class strings
    {
        /// <summary>
        /// Shares its text with BeamDesign_InputAnalysis. The two are separate properties, so
        /// changing one leaves the other alone.
        /// </summary>
        public static string Category_Analysis => "Analysis";

        public static string BeamDesign_Name => "Beam Design";
        public static string BeamDesign_Nickname => "BeamDes";
        public static string BeamDesign_Description => "Checks every beam member to EN 1993-1-1 for the given analysis results and colours it by its governing utilisation, with a legend; members that fail are drawn in magenta, members governed by buckling in the accent colour.";
        /// <summary>
        /// A GUID in text form. Grasshopper matches saved component instances to their component by
        /// ComponentGuid, so a value used there must stay fixed for existing definitions to reopen.
        /// </summary>
        public static string BeamDesign_ComponentGuid => "1714c0c3-6b5f-4733-b402-77c8a0a453d0";
        public static string BeamDesign_Icon => "beam_design.png";

        public static string BeamDesign_InputAnalysis => "Analysis";
        public static string BeamDesign_InputAnalysisNickname => "A";
        public static string BeamDesign_InputAnalysisDescription => "Analysis results, one per load case or combination; each member is designed for the one that governs";
        public static string BeamDesign_InputDesignStrength => "Design Strength";
        public static string BeamDesign_InputDesignStrengthNickname => "fy";
        public static string BeamDesign_InputDesignStrengthDescription => "Optional. When positive, the design strength (N/mm²) of every member; else each member's material gives it.";
        public static string BeamDesign_InputScale => "Scale";
        public static string BeamDesign_InputScaleNickname => "Sc";
        public static string BeamDesign_InputScaleDescription => "Optional. Scales the drawn deflection (0: a twentieth of the model size).";
        public static string BeamDesign_InputDeflected => "Deflected";
        public static string BeamDesign_InputDeflectedNickname => "Def";
        public static string BeamDesign_InputDeflectedDescription => "Draw the members in their deflected shape. Default off.";
        /// <summary>
        /// These inputs carry a Common_ prefix rather than BeamDesign_, unlike the other input
        /// texts here.
        /// </summary>
        public static string Common_InputSolids => "Solids";
        public static string Common_InputSolidsNickname => "Sol";
        public static string Common_InputSolidsDescription => "Draw the members as boxes of their section's outer size; off draws lines. Default on.";
        public static string Common_InputSampling => "Sampling";
        public static string Common_InputSamplingNickname => "n";
        /// <summary>
        /// The description states a minimum of 5 points. No code here enforces it.
        /// </summary>
        public static string Common_InputSamplingDescription => "Points along each member for the deflected shape (at least 5)";

        public static string BeamDesign_OutputId => "Element Ids";
        public static string BeamDesign_OutputIdNickname => "Id";
        public static string BeamDesign_OutputIdDescription => "Ids of the designed beam members";
        public static string BeamDesign_OutputUtilisation => "Utilisation";
        public static string BeamDesign_OutputUtilisationNickname => "U";
        public static string BeamDesign_OutputUtilisationDescription => "Governing utilisation of each member, sections and buckling (1.0: fully used)";
        public static string BeamDesign_OutputGoverningCheck => "Governing Check";
        public static string BeamDesign_OutputGoverningCheckNickname => "Gov";
        public static string BeamDesign_OutputGoverningCheckDescription => "The check that governs each member";
        public static string BeamDesign_OutputFailingIds => "Failing Ids";
        public static string BeamDesign_OutputFailingIdsNickname => "F";
        public static string BeamDesign_OutputFailingIdsDescription => "Ids of the members whose utilisation is above 1.0";

        /// <summary>
        /// The three utilisation legend labels run from 1.0 down to 0.0, and the top label notes
        /// that magenta marks values above 1.0.
        /// </summary>
        public static string BeamDesign_LegendOverstressed => "1.0 (magenta: above)";
        public static string BeamDesign_LegendHalfStressed => "0.5";
        public static string BeamDesign_LegendUnstressed => "0.0";
        public static string BeamDesign_LegendLTB => "Buckling governs";
        /// <summary>
        /// The text starts with a space and reads as the tail of a sentence after a member count.
        /// </summary>
        public static string BeamDesign_FailingMembers => " member(s) exceed utilisation 1.0.";
        /// <summary>
        /// The message about an empty results input.
        /// </summary>
        public static string Error_NoResultInputPlural => "No analysis results in the input.";
    }
}
