/*
 * Holds the English texts of the linear analysis warnings and of the model comparison summary as
 * constant format strings and sentence pieces. Several warnings come in two parts: the first ends
 * in a space and the second continues with advice, so joined together they read as one paragraph.
 * As consts, the values are compiled into every caller.
 */
namespace Valdelio.Core
{
    /// <summary>
    /// Warnings of <see cref="Analysis.LinearAnalysis"/> and the summary texts of
    /// <see cref="StructuralModels.ModelComparison"/>.
    /// </summary>
    public static class Messages
    {
        // LinearAnalysis warnings.
        public const string LinearAnalysis_AddedPenaltySpringsForLinks =
            "Added penalty spring stiffness for {0} link elements as equivalent rigid connections. ";
        /// <summary>
        /// AddedPenaltySpringsForLinks ends in a space, so this sentence continues the same
        /// paragraph.
        /// </summary>
        public const string LinearAnalysis_PenaltySpringsAreNotASolvedContact =
            "The springs are a local model of the link action, not a solved contact or constraint.";
        public const string LinearAnalysis_DrillingStabilization =
            "Drilling stabilization: a small rotational stiffness was added to {0} rotational degrees of freedom that had none. ";
        /// <summary>
        /// Has no placeholder; it completes DrillingStabilization, which carries the count in {0}.
        /// </summary>
        public const string LinearAnalysis_LargerValuesStiffenInPlaneRotation =
            "The added stiffness is 1e-6 of the stiffest diagonal term; larger values would stiffen the in-plane rotation.";
        public const string LinearAnalysis_BeamSkippedBecauseANoSectionIsAssigned =
            "Beam {0} skipped because no section is assigned.";
        public const string LinearAnalysis_CableElementHasNoPrestressAssignedItNeitherCarriesLoadNorSolves =
            "Cable element {0} has no prestress assigned: it is solved as a plain truss bar, while a slack cable would neither carry load nor solve. ";
        /// <summary>
        /// The sign convention stated here, positive for tension, is what the user is told to
        /// enter, so it has to agree with how the prestress value is read.
        /// </summary>
        public const string LinearAnalysis_PrestressForceIsTensileOrCompressive =
            "Give it a prestress force (positive is tensile, negative compressive).";
        public const string LinearAnalysis_BeamHasZeroTorsionalConstant =
            "Beam {0} has a zero torsional constant J: the torsion equations carry no torsion for it.";
        public const string LinearAnalysis_ShellSkippedBecauseNoShellSectionIsAssigned =
            "Shell {0} skipped because no shell section is assigned.";
        public const string LinearAnalysis_PlateShellIsCurrentlyTreatedAsAMembraneInPlaneBendingStiffnessIsTheNext =
            "Shell {0}: a plate section is currently treated as a membrane (in-plane stiffness only) and shell sections take bending without transverse shear; plate bending stiffness is the next step.";
        /// <summary>
        /// Ends in "from " while ForThisElement begins with " for", so the load's description fits
        /// between them: "...generated from &lt;load&gt; for this element.".
        /// </summary>
        public const string LinearAnalysis_UnsupportedLoadTypeNoEquivalentNodalLoadsGenerated =
            "Unsupported load type: no equivalent nodal loads were generated from ";
        public const string LinearAnalysis_ForThisElement =
            " for this element.";
        /// <summary>
        /// Takes the node id as {0} and the direction as {1}; SingularityHint follows it as advice.
        /// </summary>
        public const string LinearAnalysis_NodeHasUnrestrainedDegreeOfFreedom =
            "Node {0} has a kinematically independent degree of freedom in {1}: no support or element stiffness holds it. ";
        public const string LinearAnalysis_SingularityHint =
            "Add a support, connect an element that takes this direction, or remove the end releases that leave it free.";

        // ModelComparison summary.
        public const string ModelComparisonModelHeader = "Comparison of {0} ({1} elements) and {2}";
        /// <summary>
        /// Together with SecondModelHeader it forms one line ending in a line break: "Comparison of
        /// A (10 elements) and B (12 elements): 9 elements match.".
        /// </summary>
        public const string ModelComparisonSecondModelHeader = " ({0} elements): {1} elements match.\n";
        public const string ModelComparisonOnlyInFirst = "Only in {0}: {1} elements ({2}).\n";
        /// <summary>
        /// Unlike OnlyInFirst, it has no trailing line break, so the summary ends without a
        /// newline.
        /// </summary>
        public const string ModelComparisonOnlyInSecond = "Only in {0}: {1} elements ({2}).";
        /// <summary>
        /// LinkElements begins with ", " so a link count can extend this text: "3 line, 1 area, 2
        /// link".
        /// </summary>
        public const string ModelComparisonCount = "{0} line, {1} area";
        public const string ModelComparisonLinkElements = ", {0} link";
        public const string ModelComparisonExclusiveModelSuffix = " (exclusive)";
    }
}
