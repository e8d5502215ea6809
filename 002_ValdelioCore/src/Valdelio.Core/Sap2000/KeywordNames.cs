namespace Valdelio.Core.Sap2000
{
    /// <summary>
    /// The words <see cref="Sap2000Writer"/> writes into a SAP2000 <c>.s2k</c> text database: table titles,
    /// field keys and the values SAP2000 expects in them. Lengths are written in metres and forces in kN
    /// (<c>CurrUnits="KN, m, C"</c>).
    /// </summary>
    internal static class KeywordNames
    {
        // Layout of the text: TABLE:  "title", then one indented row of Key=Value pairs per record.
        public static string TablePrefix() => "TABLE:  \"";
        /// <summary>
        /// A bare "\n" is used, so the line ending does not depend on the platform writing the
        /// file.
        /// </summary>
        public static string TableSuffix() => "\"\n";
        public static string FieldSeparator() => "   ";
        public static string Quote() => "\"";
        public static string DefaultText() => "";
        /// <summary>
        /// G15 writes up to 15 significant digits and switches to exponent form for very large or
        /// small magnitudes.
        /// </summary>
        public static string NumberFormat() => "G15";
        public static string NameSuffixSeparator() => "_";

        // PROGRAM CONTROL: program, version and the units every figure is written in.
        public static string ProgramControlHeader() => "PROGRAM CONTROL";
        public static string ProgramName() => "ProgramName";
        public static string ProgramNameValue() => "SAP2000";
        public static string Version() => "Version";
        public static string VersionValue() => "20.0.0";
        public static string CurrentUnits() => "CurrUnits";
        /// <summary>
        /// Every figure must already be in kN and metres, with temperatures in degrees Celsius,
        /// because no conversion follows this declaration.
        /// </summary>
        public static string CurrentUnitsValue() => "KN, m, C";

        // Materials.
        public static string MaterialPropertiesHeader() => "MATERIAL PROPERTIES 01 - GENERAL";
        public static string MaterialPropertiesIsotropicHeader() => "MATERIAL PROPERTIES 02 - BASIC MECHANICAL PROPERTIES";
        public static string MaterialName() => "Material";
        public static string Type() => "Type";
        public static string MaterialElasticity() => "E1";
        public static string MaterialPoisson() => "U12";
        public static string MaterialUnitWeight() => "UnitWeight";
        public static string MaterialTypeSteel() => "Steel";
        public static string MaterialTypeConcrete() => "Concrete";
        /// <summary>
        /// The value uses the spelling "Aluminum", which differs from the method name.
        /// </summary>
        public static string MaterialTypeAluminium() => "Aluminum";
        public static string MaterialTypeMasonry() => "Masonry";
        /// <summary>
        /// Timber is written as "NoDesign", not as a timber type.
        /// </summary>
        public static string MaterialTypeTimber() => "NoDesign";
        public static string Other() => "Other";

        // Frame sections.
        public static string FrameSectionsHeader() => "FRAME SECTION PROPERTIES 01 - GENERAL";
        public static string FrameSection() => "SectionName";
        public static string ShapeType() => "Shape";
        /// <summary>
        /// The first section dimension goes to t3 and the second to t2. Swapping them swaps the
        /// section's dimensions.
        /// </summary>
        public static string SectionDimension1() => "t3";
        public static string SectionDimension2() => "t2";
        public static string FlangeThickness() => "tf";
        public static string WebThickness() => "tw";
        public static string ShapeI() => "I/Wide Flange";
        public static string ShapeTee() => "Tee";
        public static string Angle() => "Angle";
        public static string ShapeChannel() => "Channel";
        public static string ShapePipe() => "Pipe";
        public static string ShapeCircle() => "Circle";
        public static string ShapeBox() => "Box/Tube";
        public static string ShapeRectangular() => "Rectangular";
        public static string ShapeGeneral() => "General";

        // Area (shell) sections.
        public static string ShellSectionsHeader() => "AREA SECTION PROPERTIES";
        public static string ShellSection() => "Section";
        public static string Thickness() => "Thickness";
        public static string ShellThin() => "Shell-Thin";
        public static string ShellThick() => "Shell-Thick";
        /// <summary>
        /// Plate() writes "Plate-Thin" and Shell3D() writes "Shell-Layered", so the method names do
        /// not match the values.
        /// </summary>
        public static string Plate() => "Plate-Thin";
        public static string Membrane() => "Membrane";
        public static string Shell3D() => "Shell-Layered";
        /// <summary>
        /// A null shell type is written with the same text as Membrane().
        /// </summary>
        public static string ShellTypeNull() => "Membrane";

        // Joints.
        public static string JointCoordinatesHeader() => "JOINT COORDINATES";
        public static string JointLabel() => "Joint";
        public static string CoordinateSystem() => "CoordSys";
        public static string GlobalSystem() => "GLOBAL";
        public static string LocalSystem() => "Local";
        public static string CoordinateType() => "CoordType";
        public static string CartesianType() => "Cartesian";
        /// <summary>
        /// Only the X key differs from its axis letter ("XorR"); Y and Z are plain.
        /// </summary>
        public static string JointGlobalX() => "XorR";
        public static string JointGlobalY() => "Y";
        public static string JointGlobalZ() => "Z";

        // Connectivity; an element without a name of its own is named prefix + Id.
        public static string ConnectivityLineHeader() => "CONNECTIVITY - FRAME";
        public static string ConnectivityAreaHeader() => "CONNECTIVITY - AREA";
        public static string LineLabel() => "Frame";
        public static string AreaLabel() => "Area";
        public static string DefaultLineName() => "Frame";
        /// <summary>
        /// With the prefix rule above, line element 7 becomes "Frame7" and area element 7 becomes
        /// "A7".
        /// </summary>
        public static string DefaultAreaName() => "A";
        public static string JointI() => "JointI";
        public static string JointJ() => "JointJ";
        public static string NumberJoints() => "NumJoints";

        // Section assignments.
        public static string FrameSectionAssignmentsHeader() => "FRAME SECTION ASSIGNMENTS";
        public static string LineSection() => "AnalSect";
        public static string AreaSectionAssignmentsHeader() => "AREA SECTION ASSIGNMENTS";

        // Insertion points and local axes.
        public static string LineInsertionPointHeader() => "FRAME INSERTION POINT ASSIGNMENTS";
        public static string CardinalPoint() => "CardinalPt";
        public static string OffsetXI() => "JtOffsetXI";
        public static string OffsetYI() => "JtOffsetYI";
        public static string OffsetZI() => "JtOffsetZI";
        public static string OffsetXJ() => "JtOffsetXJ";
        public static string OffsetYJ() => "JtOffsetYJ";
        public static string OffsetZJ() => "JtOffsetZJ";
        public static string LineLocalAxesHeader() => "FRAME LOCAL AXES ASSIGNMENTS 1 - TYPICAL";

        // End releases.
        public static string LineReleasesHeader() => "FRAME RELEASE ASSIGNMENTS 1 - GENERAL";
        public static string PI() => "PI";
        public static string V2I() => "V2I";
        public static string V3I() => "V3I";
        public static string TI() => "TI";
        public static string M2I() => "M2I";
        public static string M3I() => "M3I";
        public static string PJ() => "PJ";
        public static string V2J() => "V2J";
        public static string V3J() => "V3J";
        public static string TJ() => "TJ";
        public static string M2J() => "M2J";
        public static string M3J() => "M3J";
        public static string Yes() => "Yes";
        public static string No() => "No";

        // Stiffness modifiers: the modifier field, then the key it has in StiffnessModifierProperties.Factors.
        public static string LinePropertyModifiersHeader() => "FRAME PROPERTY MODIFIERS";
        public static string LineModCrossSectionArea() => "AMod";
        /// <summary>
        /// "A" is also DefaultAreaName, but here it is a key in Factors, not a name prefix.
        /// </summary>
        public static string LineCrossSectionArea() => "A";
        public static string LineModShearArea2() => "A2Mod";
        public static string LineShearArea2() => "AS2";
        public static string LineModShearArea3() => "A3Mod";
        public static string LineShearArea3() => "AS3";
        public static string LineModTorsConst() => "JMod";
        public static string LineTorsConst() => "T";
        /// <summary>
        /// I2Mod pairs with I22 and I3Mod with I33. Note the index 2 or 3, not the Y or Z in the
        /// method names.
        /// </summary>
        public static string LineModBendY() => "I2Mod";
        public static string LineBendY() => "I22";
        public static string LineModBendZ() => "I3Mod";
        public static string LineBendZ() => "I33";
        public static string ModMass() => "MMod";
        public static string Mass() => "Mass";
        public static string ModWeight() => "WMod";
        public static string Weight() => "Weight";
        public static string AreaPropertyModifiersHeader() => "AREA STIFFNESS MODIFIERS";
        /// <summary>
        /// The modifier fields are lower case and the Factors keys upper case. Case is the only
        /// thing that tells each pair apart.
        /// </summary>
        public static string AreaMembraneF11Mod() => "f11";
        public static string AreaMembraneF11() => "F11";
        public static string AreaMembraneF22Mod() => "f22";
        public static string AreaMembraneF22() => "F22";
        public static string AreaMembraneF12Mod() => "f12";
        public static string AreaMembraneF12() => "F12";
        public static string AreaBendingM11Mod() => "m11";
        public static string AreaBendingM11() => "M11";
        public static string AreaBendingM22Mod() => "m22";
        public static string AreaBendingM22() => "M22";
        public static string AreaBendingM12Mod() => "m12";
        public static string AreaBendingM12() => "M12";
        public static string AreaShearF13Mod() => "v13";
        public static string AreaShearF13() => "V13";
        public static string AreaShearF23Mod() => "v23";
        public static string AreaShearF23() => "V23";

        // Buckling: unbraced length ratios and effective length factors of the steel design overwrites.
        public static string SteelDesignOverwritesHeader() => "OVERWRITES - STEEL DESIGN - EUROCODE 3-2005";
        /// <summary>
        /// Y maps to the Minor fields and Z to the Major fields.
        /// </summary>
        public static string UnsupportedLengthY() => "XLMinor";
        public static string UnsupportedLengthZ() => "XLMajor";
        public static string UnsupportedLengthLateralTorsional() => "XLLTB";
        public static string EffectiveLengthFactorY() => "K1Minor";
        public static string EffectiveLengthFactorZ() => "K1Major";

        // Restraints.
        public static string JointRestraintsHeader() => "JOINT RESTRAINT ASSIGNMENTS";
        public static string U1() => "U1";
        public static string U2() => "U2";
        public static string U3() => "U3";
        public static string R1() => "R1";
        public static string R2() => "R2";
        public static string R3() => "R3";

        // Groups.
        public static string GroupsHeader() => "GROUPS 2 - ASSIGNMENTS";
        public static string GroupName() => "GroupName";
        public static string ObjectType() => "ObjectType";
        public static string ObjectLabel() => "ObjectLabel";

        // Load patterns and their design types.
        public static string LoadCasesHeader() => "LOAD PATTERN DEFINITIONS";
        public static string LoadCaseName() => "LoadPat";
        public static string LoadCaseType() => "DesignType";
        public static string SelfWtMultiplier() => "SelfWtMult";
        /// <summary>
        /// "DEAD" is the only all-caps value among the load pattern types.
        /// </summary>
        public static string Dead() => "DEAD";
        public static string SuperDead() => "Super Dead";
        public static string Live() => "Live";
        public static string ReduceLive() => "Reduce Live";
        public static string RoofLive() => "Roof Live";
        public static string Wind() => "Wind";
        public static string QuakeLoad() => "Quake";
        public static string Snow() => "Snow";
        public static string Temperature() => "Temperature";

        // Joint loads.
        public static string JointLoadsHeader() => "JOINT LOADS - FORCE";
        public static string LoadForceX() => "F1";
        public static string LoadForceY() => "F2";
        public static string LoadForceZ() => "F3";
        public static string LoadMomentX() => "M1";
        public static string LoadMomentY() => "M2";
        public static string LoadMomentZ() => "M3";

        // Frame and area loads.
        public static string FrameLoadsDistributedHeader() => "FRAME LOADS - DISTRIBUTED";
        public static string LoadTypeForce() => "Force";
        public static string LoadDirection() => "Dir";
        /// <summary>
        /// Global directions are written as letters and local directions as digits.
        /// </summary>
        public static string LoadDirectionGlobal1() => "X";
        public static string LoadDirectionGlobal2() => "Y";
        public static string LoadDirectionGlobal3() => "Z";
        public static string LoadDirectionLocal1() => "1";
        public static string LoadDirectionLocal2() => "2";
        public static string LoadDirectionLocal3() => "3";
        /// <summary>
        /// Start and end values pair with the start and end positions below.
        /// </summary>
        public static string LoadValueStart() => "FOverLA";
        public static string LoadValueEnd() => "FOverLB";
        public static string LoadPositionStart() => "RelDistA";
        public static string LoadPositionEnd() => "RelDistB";
        public static string AreaLoadsUniformHeader() => "AREA LOADS - UNIFORM";
        public static string LoadValue() => "UnifLoad";
        /// <summary>
        /// The direction value written here is the text "Gravity".
        /// </summary>
        public static string PressureDirection() => "Gravity";
        public static string AreaLoadType() => "DistType";
        public static string TwoWay() => "Two way";
        public static string OneWay() => "One way";
        public static string FrameLoadsTemperatureHeader() => "FRAME LOADS - TEMPERATURE";
        public static string AreaLoadsTemperatureHeader() => "AREA LOADS - TEMPERATURE";
        public static string LoadTemperature() => "Temp";

        // Load combinations.
        public static string ComboDefinitionsHeader() => "COMBINATION DEFINITIONS";
        public static string ComboName() => "ComboName";
        public static string ComboType() => "ComboType";
        /// <summary>
        /// Linear Add is the only combination type defined for writing.
        /// </summary>
        public static string ComboTypeLinearAdd() => "Linear Add";
        public static string ComboCaseName() => "CaseName";
        public static string LoadSF() => "ScaleFactor";
    }
}
