/*
 * Holds the names, nicknames, descriptions, GUID strings and icon file names of the load
 * components, grouped by component. As const fields, their values are compiled into each place
 * that uses them. Each GUID string here differs from the others.
 */
namespace Valdelio.Grasshopper.Components.Loads;

/// <summary>
/// Texts of the load case, line load, load patch and Eurocode combination components.
/// </summary>
internal static class ComponentStrings
{
    /// <summary>
    /// Category and icon file names shared by the load components.
    /// </summary>
    public const string ValdelioLoadCategory = "Loads";
    public const string DeadLoadIcon = "dead_load.png";

    /// <summary>
    /// Parameter names reused by more than one component.
    /// </summary>
    public const string Name = "Name";
    public const string FactorName = "Factor";
    public const string TaggedPartialFactorName = "Tagged Partial Factor";

    /// <summary>
    /// Load case texts; as described here, an empty load case input falls back to a default dead
    /// load case.
    /// </summary>
    public const string LoadCaseParamName = "Load Case";
    public const string LoadCaseNickname = "LC";
    public const string LoadCaseDescription = "Load case of the load: a load case, or a name read as one. When empty, a default dead load case is used.";
    public const string LoadCaseComponentDescription = "Creates a load case: a name, a nature and an analysis type chosen from the dropdowns, a self-weight factor and a tagged partial factor.";
    public const string LoadCaseComponentGuid = "16e87484-5d9a-4519-82ef-350cfe7f2c51";
    public const string LoadCaseComponentIcon = "load_case.png";
    public const string LoadCaseOutputDescription = "The load case";
    public const string LoadNatureName = "Nature";
    public const string LoadCaseTypeName = "Type";
    public const string LoadCasesNickname = "Cases";
    public const string LoadCasesDescription = "Load cases (a model brings the cases of its loads) and the combinations formed from them";

    /// <summary>
    /// Texts of the load output that the load components produce.
    /// </summary>
    public const string LoadParamName = "Load";
    public const string LoadParamNickname = "Load";
    public const string LoadParamDescription = "The load, to be assigned to elements";

    /// <summary>
    /// Line load texts: the positions are fractions of the beam from 0 to 1, and an empty end load
    /// repeats the start load.
    /// </summary>
    public const string LineLoadName = "Line Load";
    public const string LineLoadNickname = "LineLoad";
    public const string LineLoadDescription = "Creates a distributed load for beams: a force per length at the start and at the end of the loaded part, which runs between two relative positions along the beam, in local or global axes.";
    public const string LineLoadGuid = "a8f9b230-f1a0-4f3b-99c8-f7dc8a791b4d";
    public const string LineLoadIcon = "line_load.png";
    public const string LineLoadDisplayDivisionsName = "Display Divisions";
    public const string DisplayDivisionsUndoEvent = "Display divisions";
    public const string LoadAxesParamName = "Load Axes";
    public const string LoadAxesParamNickname = "Ax";
    /// <summary>
    /// Axes are an integer code, 0 for local and 1 for global; a wired input takes precedence over
    /// the dropdown.
    /// </summary>
    public const string LoadAxesParamDescription = "Axes of the load: 0 = local, 1 = global. When wired, it overrides the dropdown.";
    public const string LoadStart = "Start Load";
    public const string LoadStartNickname = "Qs";
    public const string LoadStartDescription = "Force per length at the start of the loaded part, as a vector";
    public const string LoadEnd = "End Load";
    public const string LoadEndNickname = "Qe";
    public const string LoadEndDescription = "Force per length at the end of the loaded part, as a vector; the start load when empty (a uniform load)";
    public const string StartPositionName = "Start Position";
    public const string StartPositionNickname = "t0";
    public const string StartPositionDescription = "Relative position along the beam where the load starts (0 = start of the beam, 1 = end)";
    public const string EndPositionName = "End Position";
    public const string EndPositionNickname = "t1";
    public const string EndPositionDescription = "Relative position along the beam where the load ends (0 = start of the beam, 1 = end)";

    /// <summary>
    /// Load patch texts: the length of the vector is the intensity per area, and its spreading is
    /// set by the dropdown.
    /// </summary>
    public const string LoadPatchName = "Load Patch";
    public const string LoadPatchNickname = "Patch";
    public const string LoadPatchDescription = "Creates an area load for shells: a force per area given as a vector, spread as the dropdown sets.";
    public const string LoadPatchGuid = "beff293c-dfef-40eb-abb4-50eb349bfbda";
    public const string LoadPatchIcon = "load_patch.png";
    public const string LoadPatchDistributionName = "Distribution";
    public const string ProjectionDirectionName = "Projection Direction";
    public const string ProjectionDirectionNickname = "Dir";
    public const string ProjectionDirectionDescription = "Force per area of the patch: its direction, and its length as the intensity";

    /// <summary>
    /// Texts of the combination component, which outputs the combinations, their names and a CSV
    /// factor table.
    /// </summary>
    public const string LoadCombinationsName = "Eurocode Load Combinations";
    public const string LoadCombinationsNickname = "EC0Combo";
    public const string LoadCombinationsDescription = "Forms the EN 1990 combinations of a set of load cases (Expression 6.10, or 6.10a and 6.10b) with the given partial and ψ0 factors, and optionally the SLS ones. Gives the combinations, their names and a factor table (CSV).";
    public const string LoadCombinationsGuid = "03e664e1-9f9c-4bb5-8366-83970b8f9290";
    public const string LoadCombinationsIcon = "eurocode_load_combinations.png";
}
