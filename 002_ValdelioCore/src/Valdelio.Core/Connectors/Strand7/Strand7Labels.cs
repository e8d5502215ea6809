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
    public const string KN = "   ForceUnit                kN\n";
    public const string M = "   LengthUnit               m\n";
    public const string SectionRule = "/\n";
    public const string SectionOpen = "/ ";
    public const string SectionClose = "\n/\n";
    public const string Indent = "   ";
    public const string FieldIndent = "     ";
    public const string Lso = "        ";
    public const string Space = " ";
    public const string Comma = ",";
    public const string CommaSpace = ", ";
    public const string SpaceMultSpace = " * ";
    public const string CrLf = "\r";
    public const string Zero = "";
    public const string Unit = "\"";
    public const string ScientificFormat = "0.00000000000000E+000";

    // Section titles (comments).
    public const string HelperPositionOnLineProxy = "MODEL INFORMATION";
    public const string Integration = "SOLVER OPTIONS";
    public const string CategoriesProxy = "GROUP DEFINITIONS";
    public const string StageListProxy = "STAGE DEFINITIONS";
    public const string NodesProxy = "NODE COORDINATES";
    public const string ElementsProxy = "BEAM ELEMENTS";
    public const string ShellsProxy = "PLATE ELEMENTS";
    public const string MembersProxy = "LINK ELEMENTS";
    public const string EndReleasesProxy = "BEAM ANGLES";
    public const string BeamEndReleasesProxy = "BEAM END RELEASES (ROTATION)";
    public const string BeamEndJointLoadsProxy = "BEAM END RELEASES (TRANSLATION)";
    public const string SectionsProxy = "BEAM PROPERTIES";
    public const string ShellSectionsProxy = "PLATE PROPERTIES";
    public const string LoadCasesProxy = "LOAD CASE DEFINITIONS";
    public const string SupportsProxy = "NODE RESTRAINTS";
    public const string NodalLoadsProxy = "LOADS";
    public const string CombinationsProxy = "LOAD CASE COMBINATIONS";

    // Model information and solver options.
    public const string Options = "ModelType";
    public const string PlaneStrainProxy = "3D";
    public const string TitleProxy = "Title";
    public const string AnalysisType = "SolverType";
    public const string Static = "LinearStatic";
    public const string SolverProxy = "SolverScheme";
    public const string StandardSolver = "Sparse";
    public const string Avg = "StressAveraging";
    public const string Nodal = "Nodal";
    public const string AccAnalysis = "AccelerationAnalysis";
    public const string Off = "Off";
    public const string OutputProxy = "ResultFile";
    public const string OutputMode = "Binary";

    // Groups (a path of categories under the root group \Model) and stages.
    public const string CategoryActivation = "Group";
    public const string Standard = "Standard";
    public const string F = "F";
    public const string A = "A";
    public const string DefaultCategory = "Model";
    public const string SpaceSemicolonSpace = "\\";
    public const string StageCategoryPrefix = "Stages ";
    public const string StageCommand = "Stage";
    public const string Stage = "Stage ";
    public const string StageFlag = "Active";
    public const string StageMode = "Cumulative";

    // Nodes and elements.
    public const string Nd = "Node";
    public const string BeamLineProxy = "Beam2";
    public const string BeamBn = "Beam3";
    public const string Tri3 = "Tri3";
    public const string Quad4 = "Quad4";
    public const string Member = "RigidLink";
    public const string LineRigid = "MasterSlaveLink";
    public const string LinkDx = "X";
    public const string LinkDy = "Y";
    public const string LinkDz = "Z";
    public const string Arc = "BmAngle";
    public const string CaseCommand = "1";
    public const string CaseCommand2 = "2";

    // Beam end releases: R1 to R3 rotations, D1 to D3 translations (principal axes 1 and 2, beam axis 3).
    public const string ReleaseCommand = "BmEndReleaseR";
    public const string JointLoadCommand = "BmEndReleaseT";
    public const string Bend2 = "R1";
    public const string Bend3 = "R2";
    public const string Twist = "R3";

    // Beam and plate properties with their material and section fields.
    public const string BeamSec = "BeamProp";
    public const string ShellSec = "PlateShellProp";
    public const string MaterialProxy = "MaterialName";
    public const string Ym = "Modulus";
    public const string Nu = "Poisson";
    public const string Rho = "Density";
    public const string Area = "Area";
    public const string Iz = "I11";
    public const string Iy = "I22";
    public const string Ixx = "J";
    public const string Thickness = "MemThick";
    public const string Fm = "BendThick";
    public const string CommandProxy = "SectionType";
    public const string Rectangle = "SquareSolid";
    public const string HollowRectangle = "SquareHollow";
    public const string Solid = "CircularSolid";
    public const string Tube = "CircularHollow";
    public const string CSection = "ISection";
    public const string GenericSection = "UserSection";
    public const string BWidth = "B";
    public const string HDepth = "D";
    public const string TwThick = "D1";
    public const string TfThick = "D2";
    public const string WebThick = "D3";

    // Load cases, restraints, loads and combinations.
    public const string LsId = "LoadCase";
    public const string LsType = "Type";
    public const string LSEval = "Gravity";
    public const string LoadSetEvaluator = "3 ";
    public const string PermanentLoadProxy = "Permanent";
    public const string RestraintsProxy = "NdFreedom";
    public const string TransDx = "DX";
    public const string TransDy = "DY";
    public const string TransDz = "DZ";
    public const string RotDx = "RX";
    public const string RotDy = "RY";
    public const string RotDz = "RZ";
    public const string ForceUnitProxy = "NdForce";
    public const string Udl = "BmDistLoadG";
    public const string BeamUdl = "BmDistLoadL";
    public const string PlateUnifLoad = "PlGlobalLoad";
    public const string P = "P";
    public const string PlateFace = "PlPressure";
    public const string PlateAddedMass = "PlNSMass";
    public const string BeamAddedMass = "BmNSMass";
    public const string Temperature = "NdTemp";
    public const string Lsc = "LoadCaseCombination";
    public const string Case = "Case";
}
