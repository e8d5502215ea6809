/*
 * Supplies the fixed text from which the Strand7 writer assembles a model file: the heading, the
 * unit lines, comment-section titles, indents and separators, and the record keywords and field
 * names it writes. A section comment is built from SectionOpen, a title and SectionClose. Records
 * and their data lines are placed at Indent, FieldIndent or ListIndent depth. Most keyword values
 * equal a constant in Strand7Keywords under a different name; for example, Ym here has the text of
 * Keywords.Modulus. All members are const, so their values are compiled into the code that uses
 * them.
 */
namespace Valdelio.Core.Connectors.Strand7.Strand7.LocalizationFiles;

/// <summary>
/// Record keywords, fields, codes and layout of the Strand7 text (.txt) model file that
/// <see cref="Strand7Writer"/> writes. The keywords are those <see cref="Strand7Keywords"/>
/// reads back.
/// </summary>
public static class Strand7Labels
{
    // Layout: "/" starts a comment; a record starts at most three columns in, its data lines
    // deeper.
    public const string InputFileHeading = "/ Strand7 text file\n/\n/ UNITS\n/\n";
    /// <summary>
    /// These lines contain no placeholder, so they always declare kN and m. Their keywords are the
    /// texts of Strand7Keywords.ForceUnits and LengthUnits.
    /// </summary>
    public const string ForceUnitLine = "   ForceUnit                kN\n";
    public const string LengthUnitLine = "   LengthUnit               m\n";
    public const string SectionRule = "/\n";
    /// <summary>
    /// SectionOpen, a title and SectionClose give e.g. "/ NODE COORDINATES\n/\n", which is the
    /// titled comment line followed by a bare "/" line.
    /// </summary>
    public const string SectionOpen = "/ ";
    public const string SectionClose = "\n/\n";
    /// <summary>
    /// Indent is three spaces, the deepest a record may start. FieldIndent (five spaces) and
    /// ListIndent (eight) go deeper, so lines started with them are data lines.
    /// </summary>
    public const string Indent = "   ";
    public const string FieldIndent = "     ";
    public const string ListIndent = "        ";
    public const string Space = " ";
    public const string Comma = ",";
    public const string CommaSpace = ", ";
    public const string SpaceMultSpace = " * ";
    public const string CarriageReturn = "\r";
    public const string Empty = "";
    public const string Quote = "\"";
    /// <summary>
    /// This is a .NET custom format with fourteen decimals and a signed exponent of at least three
    /// digits. For example, 1500 gives "1.50000000000000E+003" and 0.00025 gives
    /// "2.50000000000000E-004".
    /// </summary>
    public const string ScientificFormat = "0.00000000000000E+000";

    // Section titles (comments).
    public const string ModelInformationTitle = "MODEL INFORMATION";
    public const string SolverOptionsTitle = "SOLVER OPTIONS";
    public const string GroupDefinitionsTitle = "GROUP DEFINITIONS";
    public const string StageDefinitionsTitle = "STAGE DEFINITIONS";
    public const string NodeCoordinatesTitle = "NODE COORDINATES";
    public const string BeamElementsTitle = "BEAM ELEMENTS";
    public const string PlateElementsTitle = "PLATE ELEMENTS";
    public const string LinkElementsTitle = "LINK ELEMENTS";
    public const string BeamAnglesTitle = "BEAM ANGLES";
    public const string BeamRotationReleasesTitle = "BEAM END RELEASES (ROTATION)";
    public const string BeamTranslationReleasesTitle = "BEAM END RELEASES (TRANSLATION)";
    public const string BeamPropertiesTitle = "BEAM PROPERTIES";
    public const string PlatePropertiesTitle = "PLATE PROPERTIES";
    public const string LoadCaseDefinitionsTitle = "LOAD CASE DEFINITIONS";
    public const string NodeRestraintsTitle = "NODE RESTRAINTS";
    public const string LoadsTitle = "LOADS";
    public const string LoadCaseCombinationsTitle = "LOAD CASE COMBINATIONS";

    // Model information and solver options.
    public const string ModelType = "ModelType";
    public const string ThreeDimensional = "3D";
    public const string Title = "Title";
    public const string SolverType = "SolverType";
    public const string LinearStatic = "LinearStatic";
    public const string SolverScheme = "SolverScheme";
    public const string Sparse = "Sparse";
    public const string StressAveraging = "StressAveraging";
    public const string Nodal = "Nodal";
    public const string AccelerationAnalysis = "AccelerationAnalysis";
    public const string Off = "Off";
    public const string ResultFile = "ResultFile";
    public const string Binary = "Binary";

    // Groups (a path of categories under the root group \Model) and stages.
    public const string Group = "Group";
    public const string Standard = "Standard";
    public const string F = "F";
    public const string A = "A";
    /// <summary>
    /// Group paths join categories with one backslash, which is doubled only in the C# literal. For
    /// example, "Model", then "\", then "Beams" gives "Model\Beams".
    /// </summary>
    public const string DefaultCategory = "Model";
    public const string CategorySeparator = "\\";
    /// <summary>
    /// StageCategoryPrefix and StageNamePrefix end in a space, so an appended 1 gives e.g. "Stage
    /// 1".
    /// </summary>
    public const string StageCategoryPrefix = "Stages ";
    public const string StageCommand = "Stage";
    public const string StageNamePrefix = "Stage ";
    public const string StageFlag = "Active";
    public const string StageMode = "Cumulative";

    // Nodes and elements.
    public const string Node = "Node";
    /// <summary>
    /// Only these four element records are defined here. Strand7Keywords also reads Tri6, Quad8 and
    /// Quad9.
    /// </summary>
    public const string Beam2 = "Beam2";
    public const string Beam3 = "Beam3";
    public const string Tri3 = "Tri3";
    public const string Quad4 = "Quad4";
    public const string RigidLink = "RigidLink";
    public const string MasterSlaveLink = "MasterSlaveLink";
    public const string AxisX = "X";
    public const string AxisY = "Y";
    public const string AxisZ = "Z";
    public const string BeamAngle = "BmAngle";
    public const string Code1 = "1";
    public const string Code2 = "2";

    // Beam end releases: R1 to R3 rotations, D1 to D3 translations (principal axes 1 and 2, beam axis 3).
    public const string BeamEndReleaseRotation = "BmEndReleaseR";
    public const string BeamEndReleaseTranslation = "BmEndReleaseT";
    /// <summary>
    /// Bend2, Bend3 and Twist hold R1, R2 and R3, the same codes as Strand7Keywords.Rotation1 to
    /// Rotation3.
    /// </summary>
    public const string Bend2 = "R1";
    public const string Bend3 = "R2";
    public const string Twist = "R3";

    // Beam and plate properties with their material and section fields.
    public const string BeamProperty = "BeamProp";
    public const string PlateShellProperty = "PlateShellProp";
    public const string MaterialName = "MaterialName";
    /// <summary>
    /// Ym, Nu and Rho are written as Modulus, Poisson and Density. These match the primary
    /// spellings in Strand7Keywords; its Alternate spellings have no counterpart here.
    /// </summary>
    public const string Ym = "Modulus";
    public const string Nu = "Poisson";
    public const string Rho = "Density";
    public const string Area = "Area";
    public const string I11 = "I11";
    public const string I22 = "I22";
    public const string J = "J";
    public const string MembraneThickness = "MemThick";
    public const string BendingThickness = "BendThick";
    public const string SectionType = "SectionType";
    /// <summary>
    /// The section construct names equal the SectionConstruct values of Strand7Keywords, and
    /// GenericSection equals its SectionShapeDefault.
    /// </summary>
    public const string Rectangle = "SquareSolid";
    public const string HollowRectangle = "SquareHollow";
    public const string SolidCircle = "CircularSolid";
    public const string Tube = "CircularHollow";
    public const string ISection = "ISection";
    public const string GenericSection = "UserSection";
    public const string BWidth = "B";
    public const string HDepth = "D";
    public const string Dimension1 = "D1";
    public const string Dimension2 = "D2";
    public const string Dimension3 = "D3";

    // Load cases, restraints, loads and combinations.
    public const string LoadCase = "LoadCase";
    /// <summary>
    /// This is the same text as Strand7Keywords.LoadCaseMassKey.
    /// </summary>
    public const string LoadCaseType = "Type";
    public const string Gravity = "Gravity";
    public const string GravityAxis = "3 ";
    public const string PermanentLoadCase = "Permanent";
    public const string NodeFreedom = "NdFreedom";
    /// <summary>
    /// TransDx through RotDz equal Strand7Keywords.FreedomDx through FreedomRz.
    /// </summary>
    public const string TransDx = "DX";
    public const string TransDy = "DY";
    public const string TransDz = "DZ";
    public const string RotDx = "RX";
    public const string RotDy = "RY";
    public const string RotDz = "RZ";
    public const string NodeForce = "NdForce";
    public const string BeamDistributedLoadGlobal = "BmDistLoadG";
    public const string BeamDistributedLoadLocal = "BmDistLoadL";
    public const string PlateGlobalLoad = "PlGlobalLoad";
    public const string P = "P";
    public const string PlatePressure = "PlPressure";
    /// <summary>
    /// These match Strand7Keywords.PlateMass and BeamMass. No node mass record is defined here,
    /// although Strand7Keywords has NodeMass.
    /// </summary>
    public const string PlateAddedMass = "PlNSMass";
    public const string BeamAddedMass = "BmNSMass";
    public const string NodeTemperature = "NdTemp";
    public const string LoadCaseCombination = "LoadCaseCombination";
    public const string Case = "Case";
}
