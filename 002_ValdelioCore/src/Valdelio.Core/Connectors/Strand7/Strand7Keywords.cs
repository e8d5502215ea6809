/*
 * Holds, as constants, the text the Strand7 importer compares against a model file and the names
 * and messages it produces itself. The constants are grouped by record kind: unit and title lines,
 * group, node and element records, property blocks with their field names, freedom and axis codes,
 * and load records. Several have an Alternate twin with a second spelling. Most values equal a
 * constant in Strand7Labels, so the text Strand7Writer emits uses the same keywords. Since these
 * are const fields, their values are compiled into each caller, so a change only takes effect once
 * the callers are rebuilt.
 */
namespace Valdelio.Core.Connectors.Strand7
{
    /// <summary>
    /// Record keywords, property fields, codes and unit names of the Strand7 text (.txt) model
    /// file that <see cref="Strand7Importer"/> reads, with the importer's default names and messages.
    /// Keywords are compared as written; units in lower case; release codes in upper case.
    /// </summary>
    public static class Strand7Keywords
    {
        // Units and model information.
        public const string LengthUnits = "LengthUnit";
        /// <summary>
        /// ForceUnits, StressUnits and MassUnits are the record keywords. The unit values they may
        /// carry are listed further down.
        /// </summary>
        public const string ForceUnits = "ForceUnit";
        public const string StressUnits = "PressureUnit";
        public const string MassUnits = "MassUnit";
        public const string ModelName = "Title";
        /// <summary>
        /// The length values are all lower case, so a file value such as "MM" equals
        /// LengthMillimetre only after it is lowered.
        /// </summary>
        public const string LengthMillimetre = "mm";
        public const string LengthCentimetre = "cm";
        public const string LengthMetre = "m";
        public const string LengthInch = "in";
        public const string LengthFoot = "ft";
        /// <summary>
        /// ForceDefault and StressDefault keep their mixed case. StressDefault "kPa" equals
        /// StressKilopascal "kpa" only after lowering.
        /// </summary>
        public const string ForceDefault = "kN";
        public const string StressDefault = "kPa";
        public const string StressPascal = "pa";
        public const string StressKilopascal = "kpa";
        public const string StressMegapascal = "mpa";
        public const string StressGigapascal = "gpa";
        public const string StressPsi = "psi";
        public const string StressKsi = "ksi";
        public const string MassKilogram = "kg";
        public const string MassTonne = "tonne";
        public const string MassPound = "lb";
        public const string MassPoundAlternate = "lbm";
        public const string MassSlug = "slug";

        // Groups, nodes and elements.
        public const string Group = "Group";
        public const string Node = "Node";
        public const string Beam2 = "Beam2";
        public const string Beam3 = "Beam3";
        public const string Tri3 = "Tri3";
        /// <summary>
        /// Tri6, Quad8 and Quad9 have no counterpart in Strand7Labels, which has only Beam2, Beam3,
        /// Tri3 and Quad4 element records.
        /// </summary>
        public const string Tri6 = "Tri6";
        public const string Quad4 = "Quad4";
        public const string Quad8 = "Quad8";
        public const string Quad9 = "Quad9";
        public const string RigidLink = "RigidLink";
        public const string MasterSlaveLink = "MasterSlaveLink";
        public const string BeamAngle = "BmAngle";
        /// <summary>
        /// These two equal Strand7Labels.BeamEndReleaseRotation and BeamEndReleaseTranslation. So
        /// the Alternate keyword is the record for translation releases (D1 to D3), not a second
        /// spelling of the rotation record.
        /// </summary>
        public const string BeamEndRelease = "BmEndReleaseR";
        public const string BeamEndReleaseAlternate = "BmEndReleaseT";

        // Beam and plate properties; the data lines under a property are "field value".
        public const string BeamSection = "BeamProp";
        /// <summary>
        /// Of the property records, only BeamSection and PlateProperty have a counterpart in
        /// Strand7Labels. SpringDamperProperty through LoadPatchProperty have none.
        /// </summary>
        public const string SpringDamperProperty = "SpringDamperProp";
        public const string CableProperty = "CableProp";
        public const string TrussProperty = "TrussProp";
        public const string CutoffProperty = "CutoffProp";
        public const string PointContactProperty = "PointContactProp";
        public const string PipeProperty = "PipeProp";
        public const string ConnectionProperty = "ConnectionProp";
        public const string UserDefinedProperty = "UserDefinedProp";
        public const string NullProperty = "NullProp";
        public const string PlateProperty = "PlateShellProp";
        public const string LoadPatchProperty = "PatchPlateProp";
        /// <summary>
        /// Neither PlateProperty "PlateShellProp" nor LoadPatchProperty "PatchPlateProp" begins
        /// with "PlateProp", so a starts-with test on this prefix matches neither of them.
        /// </summary>
        public const string PlateSectionPrefix = "PlateProp";
        public const string MaterialName = "MaterialName";
        public const string Modulus = "Modulus";
        /// <summary>
        /// Strand7Labels writes only Modulus and Poisson, as its Ym and Nu. The Alternate spellings
        /// have no counterpart there.
        /// </summary>
        public const string ModulusAlternate = "YoungsModulus";
        public const string PoissonRatio = "Poisson";
        public const string PoissonRatioAlternate = "PoissonsRatio";
        public const string Density = "Density";
        public const string PlateThickness = "MemThick";
        public const string PlateBendingThickness = "BendThick";
        public const string SectionShape = "SectionType";
        public const string SectionShapeDefault = "UserSection";
        public const string SectionConstructRectangular = "SquareSolid";
        public const string SectionConstructHollowRectangle = "SquareHollow";
        public const string SectionConstructCircular = "CircularSolid";
        public const string SectionConstructTube = "CircularHollow";
        public const string SectionConstructISection = "ISection";
        public const string SectionWidth = "B";
        public const string SectionDepth = "D";
        public const string SectionArea = "Area";
        public const string SectionMomentOfInertiaZZ = "I11";
        public const string SectionMomentOfInertiaYY = "I22";
        public const string SectionTorsionalConstant = "J";

        // Section dimensions D1 to D3, which are also the translational end-release codes along
        // the beam's principal axes 1 and 2 and its own axis 3; R1 to R3 release the rotations.
        public const string Dimension1 = "D1";
        public const string Dimension2 = "D2";
        public const string Dimension3 = "D3";
        public const string Rotation1 = "R1";
        public const string Rotation2 = "R2";
        public const string Rotation3 = "R3";

        // Freedoms of restraints and master-slave links; axes of rigid links and beam loads.
        public const string FreedomDx = "DX";
        public const string FreedomDy = "DY";
        public const string FreedomDz = "DZ";
        public const string FreedomRx = "RX";
        public const string FreedomRy = "RY";
        public const string FreedomRz = "RZ";
        public const string AxisX = "X";
        public const string AxisY = "Y";
        public const string AxisZ = "Z";
        /// <summary>
        /// These are AxisX and AxisY with NegativePrefix in front. No "-Z" counterpart is defined.
        /// </summary>
        public const string AxisXAlternate = "-X";
        public const string AxisYAlternate = "-Y";
        public const string NegativePrefix = "-";
        public const string LinkAll = "222";
        public const string Code1 = "1";
        public const string Code2 = "2";
        public const string TokenSeparator = " ";

        // Load cases, loads, restraints, combinations and stages.
        public const string LoadCase = "LoadCase";
        /// <summary>
        /// This is the same text as Strand7Labels.LoadCaseType.
        /// </summary>
        public const string LoadCaseMassKey = "Type";
        public const string NodeRestraint = "NdFreedom";
        public const string NodeForce = "NdForce";
        public const string NodeTemperature = "NdTemp";
        public const string NodeMass = "NdNSMass";
        public const string BeamLoadGlobal = "BmDistLoadG";
        public const string BeamLoadLocal = "BmDistLoadL";
        public const string BeamMass = "BmNSMass";
        public const string PlateLoad = "PlGlobalLoad";
        public const string PlatePressure = "PlPressure";
        public const string PlateMass = "PlNSMass";
        public const string LoadCombination = "LoadCaseCombination";
        public const string Stage = "Stage";

        // Names the importer gives, the stages CSV and its warning.
        public const string DefaultModelName = "Strand7 model";
        public const string DefaultMaterialName = "Material";
        /// <summary>
        /// LoadCasePrefix and GroupPrefix end in a space so that appended text stays separate, e.g.
        /// "Load Case " followed by 2 gives "Load Case 2".
        /// </summary>
        public const string LoadCasePrefix = "Load Case ";
        public const string GroupPrefix = "Group ";
        /// <summary>
        /// Joins three values with "|". Formatting it with "Steel", 2 and 3 gives "Steel|2|3".
        /// </summary>
        public const string MaterialKeyFormat = "{0}|{1}|{2}";
        public const string StagesCsvHeader = "Group";
        public const string CsvDelimiter = ",";
        /// <summary>
        /// These follow the usual CSV rule: a quote inside a field is written twice. So the field
        /// Level "A", wrapped in quotes, becomes "Level ""A""".
        /// </summary>
        public const string Quote = "\"";
        public const string DoubledQuote = "\"\"";
        public const string Blank = "";
        /// <summary>
        /// With a count of 3 this reads "3 node mass(es) lie on no element and were not imported."
        /// </summary>
        public const string UnplacedNodeMassesWarning = "{0} node mass(es) lie on no element and were not imported.";
    }
}
