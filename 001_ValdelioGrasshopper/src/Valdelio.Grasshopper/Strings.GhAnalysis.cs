/*
 * Every text is an expression-bodied property that returns a literal, grouped under the component
 * that reads it. Some values repeat across the two groups, such as the category name and the
 * missing-model message. Each still has its own property, so one component's wording can change
 * without touching the other's. Several help texts state defaults and ranges, such as a margin of
 * 0 to 0.9 and five iterations. Users read these, so they must be updated whenever the component's
 * own defaults change.
 */
namespace Valdelio.Grasshopper
{
    // Texts of the form-finding and section-optimisation components. Strings is a partial class:
    // the other components that read it declare their texts in their own part.
    internal static partial class Strings
    {
        /// <summary>
        /// This must equal the category text of the other analysis components. Grasshopper groups
        /// components by this text, so a different spelling puts this one in a separate panel.
        /// </summary>
        public static string Category_Analysis => "Analysis";

        // GH_FormFinding
        public static string GH_FormFinding_Name => "Form Finding";
        public static string GH_FormFinding_Nickname => "FormFind";
        public static string GH_FormFinding_Description => "Finds the equilibrium form of cable nets, membranes and other prestressed structures from their unloaded shape, stepping the load with large displacements. Outputs the result, the model moved to the found form, the node positions and displacements, the reactions and the member end forces.";
        /// <summary>
        /// Saved definitions refer to the form-finding component by this GUID, so it must not
        /// change.
        /// </summary>
        public static string GH_FormFinding_Guid => "2ff3cf6d-2357-4fc8-8413-807e6be4ba61";
        public static string Param_Model => "Model";
        public static string Param_Model_Nickname => "M";
        public static string Param_Model_Description => "Valdelio model";
        public static string Param_Label => "Label";
        public static string Param_Label_Nickname => "L";
        public static string Param_Result => "Result";
        public static string Param_Result_Nickname => "R";
        public static string Param_Result_Description => "The form-finding result, for the result and design components";
        public static string Param_NodeXYZ => "Node XYZ";
        public static string Param_NodeXYZ_Nickname => "XYZ";
        public static string Param_NodeXYZ_Description => "Position of each node in the starting shape";
        public static string Param_NodeDisplacements => "Node Displacements";
        public static string Param_NodeDisplacements_Nickname => "D";
        /// <summary>
        /// Node XYZ gives the starting positions and this output gives the move to the found form,
        /// so a found node lies at the sum of the two.
        /// </summary>
        public static string Param_NodeDisplacements_Description => "Displacement of each node from the starting shape to the found form";
        public static string Param_SupportPosition => "Support Positions";
        public static string Param_SupportPosition_Nickname => "SP";
        public static string Param_SupportPosition_Description => "Position of each supported node";
        public static string Param_SupportReaction => "Support Reactions";
        public static string Param_SupportReaction_Nickname => "SR";
        public static string Param_SupportReaction_Description => "Reaction force at each supported node";
        public static string Param_MemberEndForces => "Member End Forces";
        public static string Param_MemberEndForces_Nickname => "MF";
        /// <summary>
        /// Each member's entry has four parts in this order, separated by | in the text: start
        /// force, start moment, end force and end moment.
        /// </summary>
        public static string Param_MemberEndForces_Description => "End forces of each member: start force | start moment | end force | end moment";
        public static string Param_Warnings => "Warnings";
        public static string Param_Warnings_Nickname => "W";
        public static string Param_Warnings_Description => "Warnings of the form finding";
        public static string Msg_ModelRequired => "A Valdelio model is required.";

        // GH_OptimizeSections
        public static string GH_OptimizeSectionsName => "Optimize Sections";
        public static string GH_OptimizeSectionsNickname => "OptSec";
        public static string GH_OptimizeSectionsDescription => "Picks for every steel member the smallest catalogue section that passes the EN 1993-1-1 checks under the load combinations, groups them into a few beam and column sections and analyses again until the choice settles. Outputs the optimised model, its analysis results, the choice per member and the sections used.";
        /// <summary>
        /// This has the same value as Category_Analysis but is kept as its own property. Both must
        /// match for the two components to share a panel.
        /// </summary>
        public static string GH_OptimizeCategory => "Analysis";
        /// <summary>
        /// This is the optimisation component's identity in saved definitions and must stay
        /// unchanged.
        /// </summary>
        public static string GH_OptimizeSections_GUID => "dd91b082-bf9b-45e7-b680-2f2cbdb98064";
        public static string GH_ModelObjectsParameterName => "Model";
        public static string FEMModelParameterNickname => "M";
        public static string GH_ModelObjectsParameterDescription => "Valdelio model with steel members";
        public static string ModelOutParameterDescription => "The model with the optimised sections";
        public static string GH_LoadCombinationsParameterName => "Load Combinations";
        public static string GH_LoadCombinationsParameterNickname => "LC";
        public static string GH_LoadCombinationsParameterDescription => "Load combinations to design for; the model's own loads when empty";
        public static string GH_UtilisationMarginName => "Utilisation Margin";
        public static string GH_UtilisationMarginNickname => "Mgn";
        /// <summary>
        /// The target utilisation is 1 − margin. The default 0.1 sizes sections to 0.9, the upper
        /// limit 0.9 sizes them to 0.1, and 0 sizes them to full use.
        /// </summary>
        public static string GH_UtilisationMarginDescription => "Margin each member keeps below full utilisation: sections are sized to 1 − margin (0 to 0.9, default 0.1)";
        public static string GH_BeamSectionCountName => "Beam Section Count";
        public static string GH_BeamSectionCountNickname => "BS";
        /// <summary>
        /// With the default of 1, every beam ends up with the same section. A value of 3 allows up
        /// to three different beam sections.
        /// </summary>
        public static string GH_BeamSectionCountDescription => "Largest number of different sections among the beams (default 1)";
        public static string GH_ColumnSectionCountName => "Column Section Count";
        public static string GH_ColumnSectionCountNickname => "CS";
        public static string GH_ColumnSectionCountDescription => "Largest number of different sections among the columns (default 1)";
        public static string GH_CatalogName => "Catalogue";
        public static string GH_CatalogNickname => "Cat";
        /// <summary>
        /// An entry is either a full designation such as IPE 300 or a key such as HEA. When none
        /// matches, GH_OptimizeCatalogNoMatch reports the fall-back to the whole catalogue.
        /// </summary>
        public static string GH_CatalogDescription => "Section designations or catalogue keys to choose from (e.g. IPE 300, HEA); every catalogue section when empty";
        public static string GH_MaxIterationsName => "Max Iterations";
        public static string GH_MaxIterationsNickname => "It";
        public static string GH_MaxIterationsDescription => "Largest number of analyse-and-resize rounds (default 5)";
        public static string GH_MillimetresPerUnitName => "Millimetres per Unit";
        public static string GH_MillimetresPerUnitNickname => "mm";
        /// <summary>
        /// This converts model lengths to millimetres: a model drawn in metres needs 1000, and one
        /// drawn in millimetres needs 1.
        /// </summary>
        public static string GH_MillimetresPerUnitDescription => "Millimetres per model length unit; the Rhino document's unit when empty";
        public static string GH_AnalysisResultsParameterName => "Analysis Results";
        public static string GH_AnalysisResultsParameterNickname => "AR";
        public static string GH_AnalysisResultsParameterDescription => "Analysis results of the optimised model, one per load combination";
        public static string GH_OptimizeElementIdsName => "Element Ids";
        public static string GH_OptimizeElementIdsNickname => "Ids";
        public static string GH_OptimizeElementIdsDescription => "Ids of the sized members";
        public static string GH_OptimizeMemberCategoryName => "Category";
        public static string GH_OptimizeMemberCategoryNickname => "Cat";
        public static string GH_OptimizeMemberCategoryDescription => "Category of each sized member: Beam or Column";
        public static string GH_OptimizeChosenSectionName => "Section";
        public static string GH_OptimizeChosenSectionNickname => "Sec";
        public static string GH_OptimizeChosenSectionDescription => "Section chosen for each member";
        public static string GH_OptimizeUtilisationName => "Utilisation";
        public static string GH_OptimizeUtilisationNickname => "U";
        public static string GH_OptimizeUtilisationDescription => "Utilisation of each member with its chosen section";
        public static string GH_OptimizeBeamSectionsName => "Beam Sections";
        public static string GH_OptimizeBeamSectionsNickname => "Beams";
        public static string GH_OptimizeBeamSectionsDescription => "Sections used for the beams";
        public static string GH_OptimizeColumnSectionsName => "Column Sections";
        public static string GH_OptimizeColumnSectionsNickname => "Columns";
        public static string GH_OptimizeColumnSectionsDescription => "Sections used for the columns";
        public static string GH_OptimizeReportName => "Report";
        public static string GH_OptimizeReportNickname => "Rep";
        public static string GH_OptimizeReportDescription => "Report of the optimisation";
        public static string GH_OptimizeCatalogNoMatch => "No catalogue section matches the Catalogue input; every catalogue section is used.";
        public static string GH_OptimizeNoSectionChosen => "(none)";
        /// <summary>
        /// {0} is a composite-format slot, so string.Format with 3 gives "Converged in 3
        /// iterations". The text has no plural handling, so 1 gives "1 iterations".
        /// </summary>
        public static string GH_OptimizeConvergedMessage => "Converged in {0} iterations";
        /// <summary>
        /// This has the same wording as Msg_ModelRequired but is a separate property for the
        /// optimisation component.
        /// </summary>
        public static string MsgMissingModelOutput => "A Valdelio model is required.";
        /// <summary>
        /// The target here is 1 − margin from GH_UtilisationMarginDescription, so a member can
        /// trigger this message while its utilisation is still below 1.0.
        /// </summary>
        public static string MsgInsufficientSections => "Some members exceed the target utilisation even with the strongest catalogue section.";
    }
}
