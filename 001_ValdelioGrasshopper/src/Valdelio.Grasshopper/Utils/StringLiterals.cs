/*
 * Collects, as compile-time constants, the display texts of the added-mass, area-load,
 * code-combination and deconstruct components: names, nicknames (the Acronym constants),
 * descriptions, icon file names, dropdown labels and warnings. Being const, each value is copied
 * into every place that uses it at compile time. The groups run component by component. Some
 * constants, such as Name, Point, Force and Moment, are generic rather than tied to one component.
 */
namespace Valdelio.Grasshopper.Utils;

/// <summary>
/// Texts of the added-mass, area-load, code-combination and deconstruct load/support components.
/// </summary>
internal static class StringLiterals
{
    /// <summary>
    /// This is a generic icon file name; each of the other IconName constants names the icon of one
    /// component.
    /// </summary>
    public const string GH_ValdelioComponentIconName = "valdelio_component.png";

    public const string Load = "Load";
    public const string LoadAcronym = "L";
    public const string LoadOutputDescription = "The load, to be assigned to elements";
    public const string LoadCase = "Load Case";
    public const string LoadCaseAcronym = "LC";
    /// <summary>
    /// The text promises a fallback to a default dead load case when the input is empty; the
    /// wording here has to match that behaviour.
    /// </summary>
    public const string LoadCaseInputDescription = "Load case of the load: a load case, or a name read as one. When empty, a default dead load case is used.";

    public const string AddedMass = "Added Mass";
    public const string AddedMassAcronym = "Mass";
    public const string AddedMassDescription = "Creates an added mass for elements: a mass spread over the whole element, whose weight acts along an axis.";
    public const string AddedMassIconName = "added_mass.png";
    public const string Factor = "Factor";
    public const string MassFactorAcronym = "Mf";
    /// <summary>
    /// Units appear only in the descriptions (kg here, N/mm² for pressure, kN/m² for the vector
    /// load); the values that the inputs carry hold no unit of their own.
    /// </summary>
    public const string AddedMassFactorDescription = "Mass added to the element, spread over the whole element (kg)";
    public const string Axis = "Axis";
    public const string AxisAcronym = "Ax";
    /// <summary>
    /// The default axis (0, 0, -1) points down along negative Z.
    /// </summary>
    public const string AddedMassAxisInputDescription = "Direction the weight of the mass acts in; downward (0, 0, -1) when empty";

    public const string AreaPressureLoad = "Area Pressure Load";
    public const string AreaPressureLoadAcronym = "Pressure";
    public const string AreaPressureLoadDescription = "Creates a pressure load for shells, normal to the shell surface.";
    public const string AreaPressureLoadIconName = "area_pressure_load.png";
    /// <summary>
    /// The N/mm² stated here matches how FormFinding reads pressure, which it takes without a unit
    /// conversion, unlike the vector load.
    /// </summary>
    public const string AreaPressureLoadInputDescription = "Pressure normal to the shell, positive along the shell normal (N/mm²)";

    public const string AreaVectorLoad = "Area Vector Load";
    public const string AreaVectorLoadAcronym = "AreaLoad";
    public const string AreaVectorLoadDescription = "Creates a force per area for shells, given as a vector.";
    public const string AreaVectorLoadIconName = "area_vector_load.png";
    public const string AreaVectorLoadInputDescription = "Force per area as a vector (kN/m²)";

    public const string CodeLoadCombinations = "Code Load Combinations";
    public const string CodeLoadCombinationsAcronym = "CodeCombo";
    /// <summary>
    /// The combination component is driven by two dropdowns, a preset and a variant, whose labels
    /// follow.
    /// </summary>
    public const string CodeLoadCombinationsDescription = "Forms the EN 1990 load combinations of a set of load cases by the code preset and variant chosen from the dropdowns. Gives the combinations, their names and a factor table (CSV).";
    public const string CodeLoadCombinationsIconName = "code_load_combinations.png";
    public const string Presets = "Preset";
    public const string Variant = "Variant";
    /// <summary>
    /// These labels are user-visible text. Since they are const, every use holds its own copy of
    /// the text.
    /// </summary>
    public const string CodePresetNotSelected = "No preset";
    public const string CodePresetEC0Ka = "EC0 Ka (EN 1990)";
    public const string CodePresetEC0Kb = "EC0 Kb (Norwegian annex)";
    public const string CodePresetEC0Kc = "EC0 Kc (Norwegian annex)";
    public const string CodePresetEC0KdKi = "EC0 Kd–Ki";
    public const string CodePresetSection9_5 = "Section 9.5";
    public const string CodePresetVariantEqExpr = "Expressions 6.10a/6.10b";
    public const string CodePresetVariantSimplified = "Expression 6.10";
    public const string CodePresetVariantStandard = "Standard";
    public const string CodePresetVariantExtended = "Extended";
    public const string CodePresetSection9_5ReducedActions = "Reduced actions";
    public const string CodePresetSection9_5Full = "Full actions";
    public const string CodePresetNoSelectionSimplified = "Simplified (Expression 6.10)";
    public const string CodePresetNoSelectionFull = "Full (Expressions 6.10a/6.10b)";
    public const string LoadCases = "Load Cases";
    /// <summary>
    /// LoadCasesAcronym is "LC", the same text as LoadCaseAcronym.
    /// </summary>
    public const string LoadCasesAcronym = "LC";
    public const string LoadCasesInputDescription = "Load cases to combine; a model brings the cases of its loads";
    public const string IncludeSls = "Include SLS";
    public const string IncludeSlsAcronym = "SLS";
    public const string IncludeSlsInputDescription = "When true, the SLS combinations (characteristic, frequent, quasi-permanent) are formed as well";
    public const string LoadCombinations = "Load Combinations";
    public const string LoadCombinationsAcronym = "Combos";
    public const string LoadCombinationsOutputDescription = "The load combinations";
    public const string LoadCombinationIds = "Combination Names";
    public const string LoadCombinationIdsAcronym = "Names";
    public const string LoadCombinationIdsOutputDescription = "Name of each combination, with its factors";
    public const string LoadCombinationTable = "Factor Table";
    public const string TableAcronym = "Table";
    /// <summary>
    /// The factor table is described as CSV with one row per combination and one factor per load
    /// case in each row.
    /// </summary>
    public const string LoadCombinationTableOutputDescription = "Factor of each load case in each combination, as CSV: one row per combination";
    public const string LoadCaseInputMissingWarning = "No load cases were supplied.";
    public const string LoadCombinationsGenerated = "combinations";

    /// <summary>
    /// These are the texts of the ID, name and point outputs.
    /// </summary>
    public const string GeometryAssignmentId = "Id";
    public const string GeometryAssignmentIdOutputDescription = "ID of the assignment";
    public const string Name = "Name";
    public const string NameAcronym = "N";
    public const string GeometryAssignmentNameOutputDescription = "Name of the assignment";
    public const string Point = "Point";
    public const string PointAcronym = "P";
    public const string PointAssigmentPointOutputDescription = "Point the assignment sits on";

    /// <summary>
    /// The deconstruct point load component's outputs are ID, name, point, force and moment, in the
    /// order its description lists them.
    /// </summary>
    public const string DeconstructLoadName = "Deconstruct Load";
    public const string DeconstructLoadAcronym = "DeLoad";
    public const string DeconstructLoadDescription = "Takes a point load apart: its ID, name, point, force and moment.";
    public const string DeconstructLoadIconName = "deconstruct_load.png";
    public const string LoadAssignmentInputDescription = "Point load to take apart";
    public const string Force = "Force";
    public const string ForceAcronym = "F";
    public const string PointLoadForceOutputDescription = "Force vector of the point load";
    public const string Moment = "Moment";
    public const string MomentAcronym = "M";
    public const string PointLoadMomentOutputDescription = "Moment vector of the point load";
    /// <summary>
    /// This warning is for an input that holds no point load.
    /// </summary>
    public const string PointLoadInputAssignmentPropertyNullWarning = "The input is not a point load.";

    public const string DeconstructSupportName = "Deconstruct Support";
    public const string DeconstructSupportAcronym = "DeSupport";
    public const string DeconstructSupportDescription = "Takes a support apart: its ID, name, point, the degrees of freedom it restrains and its spring stiffnesses.";
    public const string DeconstructSupportIconName = "deconstruct_support.png";
    public const string Support = "Support";
    public const string SupportAcronym = "S";
    public const string SupportDescription = "Support to take apart";
    /// <summary>
    /// The six restraint outputs are one per dof: translations Tx to Tz and rotations Rx to Rz.
    /// Only two descriptions serve them, one for the translations and one for the rotations.
    /// </summary>
    public const string Tx = "Tx";
    public const string Ty = "Ty";
    public const string Tz = "Tz";
    public const string Rx = "Rx";
    public const string Ry = "Ry";
    public const string Rz = "Rz";
    public const string TranslationSupportOutputDescription = "True when the translation is restrained";
    public const string RotationSupportOutputDescription = "True when the rotation is restrained";
    /// <summary>
    /// The six spring outputs pair with the restraint outputs above; by their descriptions a value
    /// of 0 means no spring on that dof.
    /// </summary>
    public const string Kx = "Kx";
    public const string Ky = "Ky";
    public const string Kz = "Kz";
    public const string Krx = "Krx";
    public const string Kry = "Kry";
    public const string Krz = "Krz";
    public const string KxSupportOutputDescription = "Spring stiffness along X (0 = no spring)";
    public const string KySupportOutputDescription = "Spring stiffness along Y (0 = no spring)";
    public const string KzSupportOutputDescription = "Spring stiffness along Z (0 = no spring)";
    public const string KrxSupportOutputDescription = "Rotational spring stiffness about X (0 = no spring)";
    public const string KrySupportOutputDescription = "Rotational spring stiffness about Y (0 = no spring)";
    public const string KrzSupportOutputDescription = "Rotational spring stiffness about Z (0 = no spring)";
    /// <summary>
    /// This warning is for an input that holds no support.
    /// </summary>
    public const string SupportAssignmentPropertyNullWarning = "The input is not a support.";
}
