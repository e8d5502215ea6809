/*
 * Holds the plug-in's identity as public constants: category, description, identifier, author,
 * contact, version string and icon resource prefix. It also holds the name and description of each
 * of its Grasshopper data types. All of them are const, so every use gets the value copied in at
 * compile time. Code in another assembly keeps the old value until that assembly is rebuilt.
 */
namespace Valdelio.Grasshopper
{
    /// <summary>Plug-in identity shown by Grasshopper, and the names of the plug-in's data types.</summary>
    public static class ValdelioInfoConstants
    {
        public const string CATEGORY = "Valdelio";
        public const string DESCRIPTION = "Structural modelling, analysis and design for Grasshopper: sections, members, loads, supports, linear analysis, Eurocode design and model exchange.";
        public const string GUID = "6f0c2d8e-4b7a-4e1f-9a35-2c8d7e1b5a40";
        public const string AUTHOR = "Valdelio";
        public const string CONTACT = "info@valdelio-software.com";
        public const string VERSION_STRING = "0.9.0";
        /// <summary>
        /// The prefix ends in a dot, so appending a file name such as added_mass.png gives
        /// Resources.Icons.added_mass.png.
        /// </summary>
        public const string ICON_FOLDER = "Resources.Icons.";

        /// <summary>
        /// From here on the constants come in TYPENAME and DESCRIPTION pairs, one pair per data
        /// type, from assignment properties to load combination tables.
        /// </summary>
        public const string GH_ASSIGNMENT_PROPERTIES_TYPENAME = "Assignment Properties";
        public const string GH_ASSIGNMENT_PROPERTIES_DESCRIPTION = "Properties (stiffness modifiers, levels, prestress, buckling, categories…) to assign to structural elements.";
        public const string GH_CROSS_SECTION_TYPENAME = "Cross Section";
        public const string GH_CROSS_SECTION_DESCRIPTION = "A Valdelio cross-section with its dimensions and section properties.";
        public const string GH_GEOMETRY_ASSIGNMENT_TYPENAME = "Geometry Assignment";
        public const string GH_GEOMETRY_ASSIGNMENT_DESCRIPTION = "A structural element: a curve, surface or volume with its structural property.";
        public const string GH_LCA_DATA_TYPENAME = "LCA Data";
        public const string GH_LCA_DATA_DESCRIPTION = "Embodied-carbon and end-of-life factors of a material for lifecycle assessment.";
        public const string GH_LOAD_TYPENAME = "Load";
        public const string GH_LOAD_DESCRIPTION = "A Valdelio load (point, line, area or added mass) in a load case.";
        public const string GH_LOAD_CASE_TYPENAME = "Load Case";
        public const string GH_LOAD_CASE_DESCRIPTION = "A named load case with its type.";
        public const string GH_LOAD_COMBINATION_TYPENAME = "Load Combination";
        public const string GH_LOAD_COMBINATION_DESCRIPTION = "A combination of load cases with their factors.";
        public const string GH_LOAD_COMBINATION_TABLE_TYPENAME = "Load Combination Table";
        public const string GH_LOAD_COMBINATION_TABLE_DESCRIPTION = "A table of load combinations over a set of load cases.";
    }
}
