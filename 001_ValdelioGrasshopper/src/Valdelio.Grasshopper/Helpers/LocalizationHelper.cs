namespace Valdelio.Grasshopper.Helpers
{
    /// <summary>Texts of the Analyze component, looked up by its label.</summary>
    internal static class LocalizationHelper
    {
        /// <summary>The sub-category the analysis components sit in.</summary>
        public static string GetCategoryName() => "Analysis";

        /// <summary>The component's name for a label; the label itself when it has no other name.</summary>
        public static string GetComponentName(string label) => label;

        /// <summary>The component's menu text (its description) for a label; the label itself when it has none.</summary>
        public static string GetComponentDescription(string label) => label switch
        {
            "Analyze" => "Linear static analysis of a structural model: nodal displacements, support reactions and element end forces for each load combination, or for the model's own loads when none is given.",
            _ => label
        };

        /// <summary>
        /// Keep this id fixed. Grasshopper identifies a component by its id in saved definitions,
        /// so a new id leaves existing files pointing at a component that no longer exists.
        /// </summary>
        public static string GetComponentGuid() => "d791bc82-be8a-4738-b1e5-95d30bb85a0b";

        /// <summary>
        /// This is a file name only. ResourceBitmaps matches it, ignoring case, against the end of
        /// the embedded resource names below the icon folder.
        /// </summary>
        public static string GetIconPath() => "analyze.png";
    }
}
