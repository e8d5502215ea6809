/*
 * Holds, as string constants, the literals the .e2k writer works with: table titles, row commands,
 * parameter keys, enumerated values, and the layout and number format that join them. A table
 * header is TableStart followed by a title constant, so TableStart + Stories gives "$ STORIES - IN
 * SEQUENCE FROM TOP". Many values equal those in E2kCommands, so the keys written here use the
 * same words the reader matches. Where the two classes give the same string different names, the
 * value, not the constant name, decides which key is written.
 */
namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// Section titles, commands, parameter keywords and values that <see cref="EtabsWriter"/>
    /// writes into an ETABS .e2k text file.
    /// </summary>
    public static class Keywords
    {
        // Layout: a table starts with "$ " and its title; each row is indented and its tokens are
        // separated by one space.
        public const string TableStart = "$ ";
        /// <summary>
        /// RowIndent is two spaces, so RowIndent + Point reads "  POINT" under its table title.
        /// </summary>
        public const string RowIndent = "  ";
        public const string Separator = " ";
        public const string QuoteMark = "\"";
        public const string QuoteSubstitute = "";
        /// <summary>
        /// G15 is the .NET general numeric format with up to 15 significant digits and no trailing
        /// zeros. For example, 1.0 / 3 prints as 0.333333333333333 and 2.5 prints as 2.5.
        /// </summary>
        public const string NumberFormat = "G15";

        // $ CONTROLS
        public const string FileHeader = "CONTROLS";
        public const string Units = "UNITS";
        public const string TemperatureUnit = "C";
        public const string Title1 = "TITLE1";
        public const string Title2 = "TITLE2";
        public const string Preference = "PREFERENCE";
        public const string MergeTolerance = "MERGETOL";
        /// <summary>
        /// RLLF, METHOD and USEDEFAULTMIN are the live load reduction keys, and Yes holds the YES
        /// value that goes with them.
        /// </summary>
        public const string LiveLoadReduction = "RLLF";
        public const string ReductionMethod = "METHOD";
        public const string UseDefaultMinimum = "USEDEFAULTMIN";
        public const string Yes = "YES";
        /// <summary>
        /// Four force units follow (N, KN, LB, KIP), then five length units (MM, CM, M, IN, FT).
        /// </summary>
        public const string NewtonUnit = "N";
        public const string KilonewtonUnit = "KN";
        public const string PoundUnit = "LB";
        public const string KipUnit = "KIP";
        public const string MillimetreUnit = "MM";
        public const string CentimetreUnit = "CM";
        public const string MetreUnit = "M";
        public const string InchUnit = "IN";
        public const string FootUnit = "FT";

        // $ STORIES - IN SEQUENCE FROM TOP
        public const string Stories = "STORIES - IN SEQUENCE FROM TOP";
        public const string Story = "STORY";
        public const string Elevation = "ELEV";
        /// <summary>
        /// UnnamedStory holds the same "Story" as E2kCommands.DefaultStoryName.
        /// IntermediateStoryPrefix ends in a space, so text placed after it stays a separate word,
        /// as in Level 3.
        /// </summary>
        public const string BaseStory = "Base";
        public const string UnnamedStory = "Story";
        public const string IntermediateStoryPrefix = "Level ";
        public const string DuplicateSeparator = "_";

        // $ POINT COORDINATES
        public const string PointCoordinates = "POINT COORDINATES";
        public const string Point = "POINT";

        // $ MATERIAL PROPERTIES
        public const string Materials = "MATERIAL PROPERTIES";
        public const string Material = "MATERIAL";
        public const string Type = "TYPE";
        public const string ElasticModulus = "E";
        public const string PoissonsRatio = "U";
        public const string WeightPerVolume = "WEIGHTPERVOLUME";
        public const string Concrete = "Concrete";
        public const string Steel = "Steel";
        /// <summary>
        /// Timber has no type value of its own here and carries NoDesign, while Aluminium carries
        /// the spelling Aluminum. These strings, not the constant names, are the material type
        /// values.
        /// </summary>
        public const string Timber = "NoDesign";
        public const string Aluminium = "Aluminum";
        public const string Masonry = "Masonry";
        public const string Other = "Other";

        // $ FRAME SECTIONS: depth, width, flange and web thickness, in this order.
        public const string FrameSections = "FRAME SECTIONS";
        public const string FrameSection = "FRAMESECTION";
        public const string Shape = "SHAPE";
        public const string Depth = "D";
        public const string Width = "B";
        public const string FlangeThickness = "TF";
        public const string WebThickness = "TW";

        // $ SLAB PROPERTIES
        public const string ShellSections = "SLAB PROPERTIES";
        public const string ShellSection = "SHELLPROP";
        public const string PropertyType = "PROPTYPE";
        public const string Slab = "Slab";
        public const string ShellType = "MODELINGTYPE";
        /// <summary>
        /// Only the slab kind is defined here: PropertyType takes Slab and the thickness key is
        /// SLABTHICKNESS. E2kCommands also reads Wall, Deck, WALLTHICKNESS and DECKSLABDEPTH.
        /// </summary>
        public const string Thickness = "SLABTHICKNESS";
        public const string Membrane = "Membrane";
        /// <summary>
        /// Plate and Shell3D carry Plate-Thin and Plate-Thick, ShellRM carries Shell and
        /// DefaultShell carries Shell-Thin. These are the five values defined for the MODELINGTYPE
        /// key.
        /// </summary>
        public const string Plate = "Plate-Thin";
        public const string ShellRM = "Shell";
        public const string Shell3D = "Plate-Thick";
        public const string DefaultShell = "Shell-Thin";

        // $ LINE CONNECTIVITIES and $ AREA CONNECTIVITIES; frames are named C1, B1 …, areas F1 …
        public const string FrameConnectivity = "LINE CONNECTIVITIES";
        public const string Line = "LINE";
        public const string Beam = "BEAM";
        public const string Column = "COLUMN";
        public const string FrameConnectivitySuffix = "";
        public const string AreaConnectivity = "AREA CONNECTIVITIES";
        public const string Area = "AREA";
        public const string AreaWithOffsets = "PANEL";
        public const string AreaWithoutOffsets = "FLOOR";
        public const string ColumnPrefix = "C";
        public const string BeamPrefix = "B";
        public const string AreaPrefix = "F";

        // $ LINE ASSIGNS and $ AREA ASSIGNS
        public const string FrameAssigns = "LINE ASSIGNS";
        public const string LineAssign = "LINEASSIGN";
        public const string AreaAssigns = "AREA ASSIGNS";
        public const string AreaAssign = "AREAASSIGN";
        public const string Section = "SECTION";
        public const string CardinalPoint = "CARDINALPT";
        public const string Angle = "ANG";
        public const string Releases = "RELEASE";
        public const string ReleasePI = "PI";
        public const string ReleaseV2I = "V2I";
        public const string ReleaseV3I = "V3I";
        public const string ReleaseTI = "TI";
        public const string ReleaseM2I = "M2I";
        public const string ReleaseM3I = "M3I";
        public const string ReleasePJ = "PJ";
        public const string ReleaseV2J = "V2J";
        public const string ReleaseV3J = "V3J";
        public const string ReleaseTJ = "TJ";
        public const string ReleaseM2J = "M2J";
        public const string ReleaseM3J = "M3J";
        public const string ModifierPrefix = "PROPMOD";

        // $ POINT SPRING PROPERTIES and $ POINT ASSIGNS
        public const string SpringProperties = "POINT SPRING PROPERTIES";
        /// <summary>
        /// These names do not line up with E2kCommands. Keywords.SpringProperty holds POINTSPRING,
        /// which E2kCommands calls PointSpring, and Keywords.Spring holds SPRINGPROP, which
        /// E2kCommands calls SpringProperty.
        /// </summary>
        public const string SpringProperty = "POINTSPRING";
        public const string SpringPrefix = "SP";
        public const string PointAssigns = "POINT ASSIGNS";
        public const string PointAssign = "POINTASSIGN";
        public const string Restraints = "RESTRAINT";
        public const string Spring = "SPRINGPROP";
        public const string TranslationX = "UX";
        public const string TranslationY = "UY";
        public const string TranslationZ = "UZ";
        public const string RotationX = "RX";
        public const string RotationY = "RY";
        public const string RotationZ = "RZ";

        // $ GROUPS
        public const string GroupAssigns = "GROUPS";
        public const string Group = "GROUP";

        // $ LOAD PATTERNS and $ LOAD COMBINATIONS
        public const string LoadPatterns = "LOAD PATTERNS";
        public const string LoadPattern = "LOADPATTERN";
        public const string Dead = "Dead";
        /// <summary>
        /// SuperimposedDead, LiveReducible and LiveRoof hold two-word values, so these pattern type
        /// strings contain a space. Seismic holds Quake.
        /// </summary>
        public const string SuperimposedDead = "Super Dead";
        public const string Live = "Live";
        public const string LiveReducible = "Reducible Live";
        public const string LiveRoof = "Roof Live";
        public const string Wind = "Wind";
        public const string Seismic = "Quake";
        public const string Snow = "Snow";
        public const string Temperature = "Temperature";
        public const string Combinations = "LOAD COMBINATIONS";
        public const string Combo = "COMBO";
        /// <summary>
        /// The only combination type defined is Linear Add, which also contains a space.
        /// </summary>
        public const string LinearComboType = "Linear Add";
        /// <summary>
        /// LoadCaseKey and ScaleFactor carry LOADCASE and SF, the same strings that
        /// E2kCommands.ComboLoadCase and ComboScaleFactor hold.
        /// </summary>
        public const string LoadCaseKey = "LOADCASE";
        public const string ScaleFactor = "SF";

        // $ FRAME OBJECT LOADS, $ SHELL OBJECT LOADS and $ POINT OBJECT LOADS
        public const string FrameLoads = "FRAME OBJECT LOADS";
        public const string LineLoad = "LINELOAD";
        public const string AreaLoads = "SHELL OBJECT LOADS";
        public const string AreaLoad = "AREALOAD";
        public const string PointLoads = "POINT OBJECT LOADS";
        public const string PointLoad = "POINTLOAD";
        /// <summary>
        /// Two load type values are defined: UNIFF and TEMP. TemperatureChange holds T, the same
        /// key as E2kCommands.Temperature.
        /// </summary>
        public const string ForceLoadType = "UNIFF";
        public const string TemperatureLoadType = "TEMP";
        public const string Direction = "DIR";
        /// <summary>
        /// Besides GRAV, the DIR values defined here are the three global axes X, Y and Z and the
        /// three local axes LOCAL1 to LOCAL3.
        /// </summary>
        public const string PressureDirection = "GRAV";
        public const string GlobalX = "X";
        public const string GlobalY = "Y";
        public const string GlobalZ = "Z";
        public const string LocalAxis1 = "LOCAL1";
        public const string LocalAxis2 = "LOCAL2";
        public const string LocalAxis3 = "LOCAL3";
        public const string Pattern = "LC";
        public const string Value = "FVAL";
        public const string StartValue = "FSTART";
        public const string EndValue = "FEND";
        /// <summary>
        /// RDSTART and RDEND equal E2kCommands.LoadDistI and LoadDistJ. FSTART and FEND likewise
        /// match E2kCommands.LoadValueStart and LoadValueEnd.
        /// </summary>
        public const string RelativeStart = "RDSTART";
        public const string RelativeEnd = "RDEND";
        public const string TemperatureChange = "T";
    }
}
