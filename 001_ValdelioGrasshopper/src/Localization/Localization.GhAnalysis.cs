#pragma warning disable

namespace Localization
{
    // Texts of the model, analysis and design components: deconstruct model,
    // level placement audit, assemble model, table, and the texts ModelAssignments, LegendAttributes
    // and TableComponentAttributes use.
    internal partial class StringTable
    {
        public static string TextValue101() => "Items";
        public static string TextValue226() => ", ";
        public static string TextValue253() => "\t";
        public static string TextValue272() => "No data";
        public static string TextValue273() => "–";

        public static string CachedText509() => "So";
        public static string CachedText619() => "Supports";
        public static string CachedText620() => "Sup";
        public static string CachedText622() => "L";

        // GH_DeconstructModel
        public static string LookupString751() => "Model";
        public static string LookupString786() => "Deconstruct Model";
        public static string LookupString787() => "DeModel";
        public static string LookupString788() => "Deconstructs a Valdelio model into its nodes, materials, section properties, beam and shell elements, solids, supports, point loads and load cases.";
        public static string LookupString789() => "fbb678cf-180d-4c72-8422-a333711ce7dc";
        public static string LookupString790() => "deconstruct_model.png";
        public static string LookupString791() => "The Valdelio model to deconstruct";
        public static string LookupString792() => "Nodes";
        public static string LookupString793() => "N";
        public static string LookupString794() => "Materials";
        public static string LookupString795() => "Mat";
        public static string LookupString797() => "Sec";
        public static string LookupString798() => "Section properties of the model's elements";
        public static string LookupString799() => "Line Elements";
        public static string LookupString800() => "LE";
        public static string LookupString801() => "Beam elements as beam assignments: their points, section, releases, properties and loads";
        public static string LookupString802() => "Area Elements";
        public static string LookupString803() => "Shell elements as shell assignments: their corner points, section, properties and loads";
        public static string LookupString804() => "Solids";
        public static string LookupString805() => "Solid assignments riding along with the model";
        public static string LookupString806() => "Supports of the model as point assignments";
        public static string LookupString807() => "Point loads of the model as point assignments";
        public static string LookupString808() => "Load Cases";
        public static string LookupString809() => "LC";
        public static string LookupString810() => "Load cases of the model's loads";
        public static string LookupString811() => "Input is not a Valdelio model.";

        // GH_LevelPlacementAudit
        public static string LookupString812() => "Level Placement Audit";
        public static string LookupString813() => "LvlAudit";
        public static string LookupString814() => "Audits how geometry assignments sit on the levels they are tagged with: lists the node heights with their levels, and the elements whose points lie off their level's height.";
        public static string LookupString815() => "0f0b4e30-f151-4ccc-b26e-729c9b89419a";
        public static string LookupString816() => "level_placement_audit.png";
        public static string LookupString817() => "Geometry";
        public static string LookupString818() => "Geometry assignments (beams, shells, supports, loads) tagged with levels";
        public static string LookupString819() => "Tolerance";
        public static string LookupString820() => "Largest offset from the level height that is reported; 0 reports every offset. Overrides the tolerance set in the menu.";
        public static string LookupString821() => "Heights";
        public static string LookupString822() => "Node heights, highest first: height, levels and node count, marked where the height is a level's height";
        public static string LookupString823() => "Offset Geometry";
        public static string LookupString824() => "Geometry assignments whose points lie off their level's height";
        public static string LookupString825() => "Largest offset of each listed geometry from its level's height";
        public static string LookupString828() => "Summary of the audit";
        public static string LookupString829() => "off";
        public static string LookupString830() => "Offset tolerance… (";
        public static string LookupString831() => "OffsetTolerance";
        public static string LookupString832() => "The input holds no geometry assignments.";
        public static string LookupString833() => "Height\tLevels\tNodes";
        public static string LookupString834() => " nodes, ";
        public static string LookupString835() => " levels, ";
        public static string LookupString836() => " level-tagged geometries, ";
        public static string LookupString837() => " off their level";
        public static string LookupString838() => ".";
        public static string LookupString839() => " (offsets up to ";
        public static string LookupString840() => ").";
        public static string LookupString841() => "All on level";
        public static string LookupString842() => " off level";
        public static string LookupString843() => "Largest offset to report (0 reports every offset)";
        public static string LevelMatchMarker() => "\tlevel height";

        // GH_AssembleModel
        public static string AssembleModelName() => "Assemble Model";
        public static string AssembleModelNickname() => "Assemble";
        public static string AssembleModelDescription() => "Assembles beams, shells, links, solids, supports and point loads into a Valdelio model; nodes at the same position are shared.";
        public static string AssembleModelGuid() => "cc2b9aa9-39a4-4eb9-8a7a-47539e5e3533";
        public static string AssembleModelIcon() => "assemble_model.png";
        public static string AssembleModelNameDescription() => "Name of the model";
        public static string AssembleModelItemsNickname() => "I";
        public static string AssembleModelItemsDescription() => "Element, support and load assignments, or models to merge";
        public static string AssembleModelOutDescription() => "The assembled Valdelio model";
        public static string AssembleModelNoItems() => "No element, support or load assignments to assemble.";
        public static string AssembleModelSkippedPrefix() => "Skipped ";
        public static string AssembleModelSkippedSuffix() => " assignment(s) without a section, thickness or enough points.";
        public static string AssembleModelMessage() => "{0} elements, {1} nodes";

        // GH_Table
        public static string TableName() => "Table";
        public static string TableNickname() => "Table";
        public static string TableDescription() => "Shows text data as a table on the canvas: one row per branch, with optional column headers and row titles from the first column.";
        public static string TableGuid() => "8de9bec6-fbaa-4b62-bad9-68dc6c0f608c";
        public static string TableIcon() => "table.png";
        public static string TableHeadersName() => "Headers";
        public static string TableHeadersNickname() => "H";
        public static string TableHeadersDescription() => "Column headers (optional)";
        public static string TableDataName() => "Data";
        public static string TableDataDescription() => "Table data: each branch is one row, its items the cells from left to right";
        public static string TableTitlesName() => "Row Titles";
        public static string TableTitlesNickname() => "RT";
        public static string TableTitlesDescription() => "Show the first column as row titles that stay in view while the table scrolls sideways";
        public static string TableMessage() => "{0} × {1}";
    }
}
