namespace Valdelio.Core.Connectors.Etabs;

/// <summary>
/// Commands, section titles and parameter keywords of the ETABS .e2k text file that
/// <see cref="EtabsModel"/> reads. Commands and keywords are matched without regard to case.
/// </summary>
public static class E2kCommands
{
    // $ CONTROLS
    public const string Units = "UNITS";

    // $ STORIES - IN SEQUENCE FROM TOP
    public const string Story = "STORY";
    /// <summary>
    /// HEIGHT and ELEV are keywords read from a STORY line rather than commands of their own.
    /// </summary>
    public const string StoryHeight = "HEIGHT";
    public const string StoryElevation = "ELEV";
    public const string DefaultStoryName = "Story";

    // $ POINT COORDINATES
    public const string SectionPoints = "POINT COORDINATES";
    public const string Point = "POINT";

    // $ MATERIAL PROPERTIES; TYPE also names the type of a combination, a load pattern and a load.
    public const string Material = "MATERIAL";
    public const string MaterialType = "TYPE";
    public const string E = "E";
    /// <summary>
    /// Poisson's ratio is keyed by the single letter U, and Young's modulus by E.
    /// </summary>
    public const string Poisson = "U";
    public const string MaterialUnitWeight = "WEIGHTPERVOLUME";

    // $ FRAME SECTIONS
    public const string FrameSection = "FRAMESECTION";
    public const string Shape = "SHAPE";
    public const string Depth = "D";
    public const string Width = "B";
    public const string TopFlangeThickness = "TF";
    public const string WebThickness = "TW";

    // $ SLAB PROPERTIES, $ WALL PROPERTIES, $ DECK PROPERTIES
    public const string ShellProperty = "SHELLPROP";
    public const string SlabThickness = "SLABTHICKNESS";
    public const string WallThickness = "WALLTHICKNESS";
    public const string DeckSlabDepth = "DECKSLABDEPTH";
    public const string ShellType = "MODELINGTYPE";
    public const string ShellPropertyType = "PROPTYPE";
    /// <summary>
    /// These three are values of PROPTYPE rather than keywords. Since case is ignored, their mixed
    /// spelling need not follow the file's.
    /// </summary>
    public const string ShellWall = "Wall";
    public const string ShellSlab = "Slab";
    public const string ShellDeck = "Deck";
    public const string WallMarker = "WALL";

    // $ LINE CONNECTIVITIES and $ AREA CONNECTIVITIES; LINE and AREA also name a group member's kind.
    public const string Line = "LINE";
    public const string Area = "AREA";
    public const string TypeColumn = "COLUMN";
    public const string TypeBeam = "BEAM";
    public const string TypeBrace = "BRACE";

    // $ LINE ASSIGNS and $ AREA ASSIGNS
    public const string LineAssign = "LINEASSIGN";
    public const string AreaAssign = "AREAASSIGN";
    public const string AssignSection = "SECTION";
    public const string CardinalPoint = "CARDINALPT";
    public const string Angle = "ANG";
    public const string Release = "RELEASE";
    public const string ModifierPrefix = "PROPMOD";

    // $ POINT ASSIGNS and $ POINT SPRING PROPERTIES
    public const string PointAssign = "POINTASSIGN";
    public const string Restraint = "RESTRAINT";
    public const string SpringProperty = "SPRINGPROP";
    public const string PointSpring = "POINTSPRING";
    /// <summary>
    /// UX to RZ name the six degrees of freedom, both in a spring property and, as codes, in a
    /// RESTRAINT value.
    /// </summary>
    public const string Ux = "UX";
    public const string Uy = "UY";
    public const string Uz = "UZ";
    public const string Rx = "RX";
    public const string Ry = "RY";
    public const string Rz = "RZ";

    // $ GROUPS
    public const string Group = "GROUP";

    // $ LOAD PATTERNS, $ STATIC LOADS (older files) and $ LOAD COMBINATIONS
    public const string LoadPattern = "LOADPATTERN";
    /// <summary>
    /// LOADCASE is both a command of older files and, as ComboLoadCase, a keyword on a COMBO line.
    /// The two constants share one text and differ only in where they are read.
    /// </summary>
    public const string LoadCase = "LOADCASE";
    public const string Combo = "COMBO";
    public const string ComboLoadCase = "LOADCASE";
    /// <summary>
    /// Same text as Combo. As a keyword it names another combination used as a component.
    /// </summary>
    public const string ComboCombo = "COMBO";
    public const string ComboScaleFactor = "SF";

    // $ FRAME OBJECT LOADS, $ SHELL OBJECT LOADS and $ POINT OBJECT LOADS
    public const string FrameLoadUniform = "LINELOAD";
    public const string AreaLoadUniform = "AREALOAD";
    public const string PointLoadForce = "POINTLOAD";
    /// <summary>
    /// LC names the load pattern a load belongs to, separate from the LOADPATTERN command.
    /// </summary>
    public const string LoadPatternField = "LC";
    public const string LoadDirection = "DIR";
    public const string LoadValue = "FVAL";
    public const string LoadValueStart = "FSTART";
    public const string LoadValueEnd = "FEND";
    /// <summary>
    /// T carries the temperature of a thermal load line.
    /// </summary>
    public const string Temperature = "T";
    public const string ValueStart = "MSTART";
    public const string ValueEnd = "MEND";
    public const string LoadDistI = "RDSTART";
    public const string LoadDistJ = "RDEND";
    public const string LoadDist = "RDIST";
    public const string LoadDistEnd = "RDIST";
}
