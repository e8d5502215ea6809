namespace Valdelio.Core.Sap2000
{
    /// <summary>
    /// Table and field names of SAP2000's <c>.s2k</c> text database, as <see cref="Sap2000Model"/> reads them.
    /// A member named <c>Table</c> is a table title (<c>TABLE:  "…"</c>); <c>Table__Field</c> is a field key;
    /// <c>S2K__Field</c> is a field key shared by several tables.
    /// </summary>
    internal static class S2K
    {
        // Units in force when the file has no PROGRAM CONTROL table.
        public const string DefaultLengthUnit = "m";
        public const string DefaultForceUnit = "KN";

        /// <summary>
        /// Every value in this class is matched against text in the .s2k file. A value may only be
        /// changed to what SAP2000 itself writes there; renaming a member is free.
        /// </summary>
        public const string ProgramControl = "PROGRAM CONTROL";
        public const string CurrUnits = "CurrUnits";

        // Materials.
        public const string Material = "MATERIAL PROPERTIES 01 - GENERAL";
        public const string Material__Material = "Material";
        public const string Material__Type = "Type";
        public const string Material__Color = "Color";
        public const string MaterialProperties = "MATERIAL PROPERTIES 02 - BASIC MECHANICAL PROPERTIES";
        /// <summary>
        /// The member suffixes are short aliases. The file keys are E1, U12 and UnitWeight, and
        /// only the string value decides what is matched.
        /// </summary>
        public const string MaterialProperties__E = "E1";
        public const string MaterialProperties__U = "U12";
        public const string MaterialProperties__W = "UnitWeight";

        // Joints.
        public const string JointCoord = "JOINT COORDINATES";
        public const string JointCoord__Joint = "Joint";
        /// <summary>
        /// The key for the first coordinate is XorR, not X.
        /// </summary>
        public const string JointCoord__XorR = "XorR";
        public const string JointCoord__Y = "Y";
        public const string JointCoord__Z = "Z";
        /// <summary>
        /// GlobalX, GlobalY and GlobalZ are keys in the same table as XorR, Y and Z, separate from
        /// them.
        /// </summary>
        public const string JointCoord__GlobalX = "GlobalX";
        public const string JointCoord__GlobalY = "GlobalY";
        public const string JointCoord__GlobalZ = "GlobalZ";

        // Connectivity.
        public const string Connect = "CONNECTIVITY - FRAME";
        public const string Connect__JointI = "JointI";
        public const string Connect__JointJ = "JointJ";
        public const string AreaConnectivity = "CONNECTIVITY - AREA";
        public const string AreaConnectivity__NumJoints = "NumJoints";
        /// <summary>
        /// Shared keys carry the S2K__ prefix instead of one table's name, so changing one of them
        /// changes every table that reads it.
        /// </summary>
        public const string S2K__Frame = "Frame";
        public const string S2K__Area = "Area";

        // Frame sections.
        public const string FrameSect = "FRAME SECTION PROPERTIES 01 - GENERAL";
        public const string FrameSect__SectionName = "SectionName";
        /// <summary>
        /// These FrameProp__ keys sit under the general frame-section table. D is read from t3 and
        /// W from t2, so swapping the two values swaps what the members return.
        /// </summary>
        public const string FrameProp__ShapeCode = "Shape";
        public const string FrameProp__D = "t3";
        public const string FrameProp__W = "t2";
        public const string FrameProp__TF = "tf";
        public const string FrameProp__TW = "tw";

        // Section Designer shapes.
        public const string FrameSectSD = "SECTION DESIGNER PROPERTIES 04 - SHAPE I/WIDE FLANGE";
        public const string FrameSectPlate = "SECTION DESIGNER PROPERTIES 11 - SHAPE PLATE";
        /// <summary>
        /// The S2K__ keys in this group are spelled the same in both Section Designer tables above.
        /// </summary>
        public const string S2K__XCenter = "XCenter";
        public const string S2K__YCenter = "YCenter";
        public const string S2K__Rotation = "Rotation";
        public const string S2K__Height = "Height";
        public const string S2K__WTop = "TopWidth";
        public const string S2K__WBot = "BotWidth";
        /// <summary>
        /// Section Designer tables use TopThick, WebThick and BotThick, while the general
        /// frame-section table uses tf and tw. The two sets are not interchangeable.
        /// </summary>
        public const string FrameSect__TF = "TopThick";
        public const string FrameSect__TW = "WebThick";
        public const string FrameSect__TFB = "BotThick";
        public const string S2K__Width = "Width";
        public const string S2K__Thickness = "Thickness";

        // Area sections.
        public const string AreaSect = "AREA SECTION PROPERTIES";
        public const string AreaSect__Section = "Section";
        /// <summary>
        /// The area thickness is read from BendThick.
        /// </summary>
        public const string AreaSect__Thickness = "BendThick";

        // Section assignments.
        public const string FrameAssigns = "FRAME SECTION ASSIGNMENTS";
        /// <summary>
        /// AnalSect and DesignSect are two separate columns of the same assignment row.
        /// </summary>
        public const string FrameAssign__AnalSect = "AnalSect";
        public const string FrameAssign__DesignSect = "DesignSect";
        public const string AreaAssigns = "AREA SECTION ASSIGNMENTS";

        // Restraints.
        public const string JointRestraintAssign = "JOINT RESTRAINT ASSIGNMENTS";
        public const string JointRestraint__U1 = "U1";
        public const string JointRestraint__U2 = "U2";
        public const string JointRestraint__U3 = "U3";
        public const string JointRestraint__R1 = "R1";
        public const string JointRestraint__R2 = "R2";
        public const string JointRestraint__R3 = "R3";

        // Combinations.
        public const string ComboDef = "COMBINATION DEFINITIONS";
        /// <summary>
        /// The member is Combo__Combo, but the file key is ComboName.
        /// </summary>
        public const string Combo__Combo = "ComboName";
        public const string Combo__ComboType = "ComboType";
        public const string Combo__CaseName = "CaseName";
        public const string Combo__ScaleFactor = "ScaleFactor";

        // Frame insertion points and local axes.
        public const string FrameInsertion = "FRAME INSERTION POINT ASSIGNMENTS";
        /// <summary>
        /// The file abbreviates CardinalPt. The six offsets that follow are an I-end triple and a
        /// J-end triple.
        /// </summary>
        public const string Insertion__CardinalPoint = "CardinalPt";
        public const string Insertion__OffsetXI = "JtOffsetXI";
        public const string Insertion__OffsetYI = "JtOffsetYI";
        public const string Insertion__OffsetZI = "JtOffsetZI";
        public const string Insertion__OffsetXJ = "JtOffsetXJ";
        public const string Insertion__OffsetYJ = "JtOffsetYJ";
        public const string Insertion__OffsetZJ = "JtOffsetZJ";
        public const string FrameLocalAxes = "FRAME LOCAL AXES ASSIGNMENTS 1 - TYPICAL";
        public const string FrameLocalAxes__Angle = "Angle";

        // Groups, gathered per object (the importer looks them up by frame or area name): the object's
        // label is the key, each group it belongs to an entry. The object type is compared in lower case.
        public const string ObjGroups = "GROUPS 2 - ASSIGNMENTS";
        public const string ObjGroups__ObjectLabel = "ObjectLabel";
        public const string ObjGroups__Type = "ObjectType";
        public const string ObjGroups__GroupName = "GroupName";
        /// <summary>
        /// These stay lower case because the object type is compared in lower case. An upper-case
        /// value here would never match.
        /// </summary>
        public const string ObjGroup_Frame = "frame";
        public const string ObjGroup_Area = "area";

        // Load patterns and loads.
        public const string LoadPattern = "LOAD PATTERN DEFINITIONS";
        public const string Load__LoadPat = "LoadPat";
        /// <summary>
        /// Load__Type reads DesignType, not a key named Type.
        /// </summary>
        public const string Load__Type = "DesignType";
        public const string Load__Dir = "Dir";
        public const string Load__DistType = "DistType";
        public const string FrameLoadDistributed = "FRAME LOADS - DISTRIBUTED";
        /// <summary>
        /// The member says DistributedType, but the key read is Force.
        /// </summary>
        public const string FrameLoad__DistributedType = "Force";
        public const string FrameLoad__CoordSys = "CoordSys";
        public const string FrameLoadTrap__FOverLA = "FOverLA";
        public const string FrameLoadTrap__FOverLB = "FOverLB";
        public const string FrameLoadTrap__RelDistA = "RelDistA";
        public const string FrameLoadTrap__RelDistB = "RelDistB";
        public const string AreaLoadUniform = "AREA LOADS - UNIFORM";
        public const string AreaLoad__UnifLoad = "UnifLoad";
        public const string JointLoadForce = "JOINT LOADS - FORCE";
        public const string JointLoadForce__F1 = "F1";
        public const string JointLoadForce__F2 = "F2";
        public const string JointLoadForce__F3 = "F3";
        public const string FrameLoadTemperature = "FRAME LOADS - TEMPERATURE";
        public const string AreaLoadTemperature = "AREA LOADS - TEMPERATURE";
        /// <summary>
        /// One key serves both temperature tables above.
        /// </summary>
        public const string TempLoad__Temp = "Temp";

        // Frame end releases; a released end reads Yes.
        public const string FrameReleaseAssigns = "FRAME RELEASE ASSIGNMENTS 1 - GENERAL";
        public const string FrameRelease__StartP = "PI";
        public const string FrameRelease__StartV2 = "V2I";
        public const string FrameRelease__StartV3 = "V3I";
        public const string FrameRelease__StartT = "TI";
        public const string FrameRelease__StartM2 = "M2I";
        public const string FrameRelease__StartM3 = "M3I";
        public const string FrameRelease__EndP = "PJ";
        public const string FrameRelease__EndV2 = "V2J";
        public const string FrameRelease__EndV3 = "V3J";
        public const string FrameRelease__EndT = "TJ";
        public const string FrameRelease__EndM2 = "M2J";
        public const string FrameRelease__EndM3 = "M3J";
        public const string Yes = "Yes";

        // Stiffness modifiers: each pair is the key stored in StiffnessModifierProperties.Factors
        // (the section property it scales, as Sap2000Writer names it) and the modifier field.
        public const string FrameModifiers = "FRAME PROPERTY MODIFIERS";
        /// <summary>
        /// Within a pair the spellings differ (AS2 with A2Mod, T with JMod, I22 with I2Mod), so
        /// neither string can be derived from the other.
        /// </summary>
        public const string Modifier__Area = "A";
        public const string Modifier__AACoef = "AMod";
        public const string Modifier__As2 = "AS2";
        public const string Modifier__As2Coef = "A2Mod";
        public const string Modifier__As3 = "AS3";
        public const string Modifier__As3Coef = "A3Mod";
        public const string Modifier__Torsion = "T";
        public const string Modifier__TorsionCoef = "JMod";
        public const string Modifier__I22 = "I22";
        public const string Modifier__I22Coef = "I2Mod";
        public const string Modifier__I33 = "I33";
        public const string Modifier__I33Coef = "I3Mod";
        public const string Modifier__Mass = "Mass";
        public const string Modifier__MassCoef = "MMod";
        public const string Modifier__Weight = "Weight";
        public const string Modifier__WeightCoef = "WMod";
        public const string AreaModifiers = "AREA STIFFNESS MODIFIERS";
        public const string AreaModifier__F11 = "F11";
        /// <summary>
        /// Each area pair differs only in case (F11 and f11). A lookup that ignored case would
        /// merge the factor key with its field name.
        /// </summary>
        public const string AreaModifier__F11Coef = "f11";
        public const string AreaModifier__F22 = "F22";
        public const string AreaModifier__F22Coef = "f22";
        public const string AreaModifier__F12 = "F12";
        public const string AreaModifier__F12Coef = "f12";
        public const string AreaModifier__M11 = "M11";
        public const string AreaModifier__M11Coef = "m11";
        public const string AreaModifier__M22 = "M22";
        public const string AreaModifier__M22Coef = "m22";
        public const string AreaModifier__M12 = "M12";
        public const string AreaModifier__M12Coef = "m12";
        public const string AreaModifier__V13 = "V13";
        public const string AreaModifier__V13Coef = "v13";
        public const string AreaModifier__V23 = "V23";
        public const string AreaModifier__V23Coef = "v23";
    }
}
