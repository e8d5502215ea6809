namespace Valdelio.Core.Localization
{
    /// <summary>
    /// STEP texts of the IFC4 file written by <see cref="Connectors.Ifc.IfcWriter"/>: entity bodies with
    /// their format placeholders, list and string punctuation, and the header and footer sections.
    /// </summary>
    internal static class StaticValues
    {
        // Owner history: person, organization, person and organization {0},{1}, application {0}, owner history {0},{1}.
        public static string None000() => "IFCPERSON($,'Valdelio',$,$,$,$,$,$)";
        public static string None001() => "IFCORGANIZATION($,'Valdelio',$,$,$)";
        public static string None002() => "IFCPERSONANDORGANIZATION(#{0},#{1},$)";
        public static string None003() => "IFCAPPLICATION(#{0},'1.0','Valdelio','Valdelio')";
        public static string None004() => "IFCOWNERHISTORY(#{0},#{1},$,.NOTDEFINED.,$,$,$,0)";

        // List separator.
        public static string None005() => ",";

        // Units: metre, square metre, cubic metre, radian, and their assignment {0}..{3}.
        public static string None006() => "IFCSIUNIT(*,.LENGTHUNIT.,$,.METRE.)";
        public static string None007() => "IFCSIUNIT(*,.AREAUNIT.,$,.SQUARE_METRE.)";
        public static string None008() => "IFCSIUNIT(*,.VOLUMEUNIT.,$,.CUBIC_METRE.)";
        public static string None009() => "IFCSIUNIT(*,.PLANEANGLEUNIT.,$,.RADIAN.)";
        public static string None010() => "IFCUNITASSIGNMENT((#{0},#{1},#{2},#{3}))";

        // Representation context on the world placement {0}, its body sub-context {0}.
        public static string None011() => "IFCGEOMETRICREPRESENTATIONCONTEXT($,'Model',3,1.E-05,#{0},$)";
        public static string None012() => "IFCGEOMETRICREPRESENTATIONSUBCONTEXT('Body','Model',*,*,*,*,#{0},$,.MODEL_VIEW.,$)";

        // Project: GlobalId {0}, owner history {1}, quoted name {2}, context {3}, units {4}.
        public static string None013() => "IFCPROJECT('{0}',#{1},{2},$,$,$,$,(#{3}),#{4})";

        // Site, building, storey: GlobalId {0}, owner history {1}, placement {2}.
        public static string None014() => "IFCSITE('{0}',#{1},'Site',$,$,#{2},$,$,.ELEMENT.,$,$,$,$,$)";
        public static string None015() => "IFCBUILDING('{0}',#{1},'Building',$,$,#{2},$,$,.ELEMENT.,$,$,$)";
        public static string None016() => "IFCBUILDINGSTOREY('{0}',#{1},'Storey',$,$,#{2},$,$,.ELEMENT.,0.)";

        // Spatial decomposition: GlobalId {0}, owner history {1}, whole {2}, part {3}.
        public static string None017() => "IFCRELAGGREGATES('{0}',#{1},$,$,#{2},(#{3}))";

        // Material: the quoted name goes between these two.
        public static string None019() => "IFCMATERIAL(";
        public static string None020() => ",$,$)";

        // Element entity names and predefined types: beam, column.
        public static string None021() => "IFCBEAM";
        public static string None022() => "IFCCOLUMN";
        public static string None023() => ".COLUMN.";
        public static string None024() => ".BEAM.";

        // Element: entity {0}, GlobalId {1}, owner history {2}, quoted name {3}, placement {4}, representation {5}, predefined type {6}.
        public static string None025() => "{0}('{1}',#{2},{3},$,$,#{4},{5},$,{6})";

        // Area elements: wall (vertical shell), slab, and their predefined types.
        public static string None026() => "IFCWALL";
        public static string None027() => ".SOLIDWALL.";
        public static string None028() => ".FLOOR.";
        public static string None043() => "IFCSLAB";

        // Containment in the storey: GlobalId {0}, owner history {1}, element list {2}, storey {3}.
        public static string None029() => "IFCRELCONTAINEDINSPATIALSTRUCTURE('{0}',#{1},$,$,({2}),#{3})";

        // Material association: GlobalId {0}, owner history {1}, element list {2}, material {3}.
        public static string None030() => "IFCRELASSOCIATESMATERIAL('{0}',#{1},$,$,({2}),#{3})";

        // Rectangle profile: 2D placement {0}, X dimension {1}, Y dimension {2}.
        public static string None031() => "IFCRECTANGLEPROFILEDEF(.AREA.,$,#{0},{1},{2})";

        // Extruded solid: profile {0}, position {1}, direction {2}, depth {3}.
        public static string None032() => "IFCEXTRUDEDAREASOLID(#{0},#{1},#{2},{3})";

        // Product shape of one representation {0}.
        public static string None033() => "IFCPRODUCTDEFINITIONSHAPE($,$,(#{0}))";

        // Representation type of the body.
        public static string None034() => "'SweptSolid'";

        // Polyline: the point list goes between these two; the closing of coordinate and point lists.
        public static string None035() => "IFCPOLYLINE((";
        public static string None036() => "))";

        // Closed polygon profile of the outline {0}.
        public static string None037() => "IFCARBITRARYCLOSEDPROFILEDEF(.AREA.,$,#{0})";

        // String quote and its escape, backslash and its escape.
        public static string None038() => "'";
        public static string None039() => "''";
        public static string None040() => "\\";
        public static string None041() => "\\\\";

        // Reference mark and unset value.
        public static string None042() => "#";
        public static string None044() => "$";

        // Real number format (a STEP real always has its decimal point).
        public static string None048() => "0.0#########";

        // IFC GlobalId digits.
        public static string None049() => "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        // Numbered entity line: id {0}, body {1}.
        public static string None050() => "#{0}={1};";

        // Point and direction: the coordinates go between these and None036.
        public static string None051() => "IFCCARTESIANPOINT((";
        public static string None052() => "IFCDIRECTION((";

        // 3D placement: location {0}, axis {1}, reference direction {2}; 2D placement: location {0}, reference direction {1}.
        public static string None053() => "IFCAXIS2PLACEMENT3D(#{0},{1},{2})";
        public static string None054() => "IFCAXIS2PLACEMENT2D(#{0},{1})";

        // Local placement: relative to {0}, placement {1}.
        public static string None055() => "IFCLOCALPLACEMENT({0},#{1})";

        // Shape representation: context {0}, representation type {1}, item {2}.
        public static string None056() => "IFCSHAPEREPRESENTATION(#{0},'Body',{1},(#{2}))";

        // Header: FILE_NAME takes the project name, then the time stamp.
        public static string None058() => "ISO-10303-21;\n";
        public static string None059() => "HEADER;\n";
        public static string None060() => "FILE_DESCRIPTION(('ViewDefinition [ReferenceView_V1.2]'),'2;1');\n";
        public static string None061() => "FILE_NAME('";
        public static string None062() => "','";
        public static string None063() => "',(''),(''),'Valdelio','Valdelio','');\n";
        public static string None064() => "FILE_SCHEMA(('IFC4'));\n";
        public static string None065() => "ENDSEC;\n";
        public static string None066() => "DATA;\n";
        public static string None069() => "END-ISO-10303-21;\n";
    }
}
