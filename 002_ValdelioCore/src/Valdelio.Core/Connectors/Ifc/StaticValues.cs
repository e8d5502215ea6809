namespace Valdelio.Core.Localization
{
    /// <summary>
    /// STEP texts of the IFC4 file written by <see cref="Connectors.Ifc.IfcWriter"/>: entity bodies with
    /// their format placeholders, list and string punctuation, and the header and footer sections.
    /// </summary>
    internal static class StaticValues
    {
        // Owner history: person, organization, person and organization {0},{1}, application {0}, owner history {0},{1}.
        public static string Person() => "IFCPERSON($,'Valdelio',$,$,$,$,$,$)";
        public static string Organization() => "IFCORGANIZATION($,'Valdelio',$,$,$)";
        public static string PersonAndOrganization() => "IFCPERSONANDORGANIZATION(#{0},#{1},$)";
        /// <summary>
        /// Arguments in order: developer organization {0}, version, full name, identifier.
        /// </summary>
        public static string Application() => "IFCAPPLICATION(#{0},'1.0','Valdelio','Valdelio')";
        /// <summary>
        /// The last attribute is the required CreationDate, so it is given as 0 rather than $.
        /// </summary>
        public static string OwnerHistory() => "IFCOWNERHISTORY(#{0},#{1},$,.NOTDEFINED.,$,$,$,0)";

        // List separator.
        public static string ListSeparator() => ",";

        // Units: metre, square metre, cubic metre, radian, and their assignment {0}..{3}.
        public static string LengthUnit() => "IFCSIUNIT(*,.LENGTHUNIT.,$,.METRE.)";
        public static string AreaUnit() => "IFCSIUNIT(*,.AREAUNIT.,$,.SQUARE_METRE.)";
        public static string VolumeUnit() => "IFCSIUNIT(*,.VOLUMEUNIT.,$,.CUBIC_METRE.)";
        public static string AngleUnit() => "IFCSIUNIT(*,.PLANEANGLEUNIT.,$,.RADIAN.)";
        /// <summary>
        /// The ids go in the order of the unit lines above: length, area, volume, angle.
        /// </summary>
        public static string UnitAssignment() => "IFCUNITASSIGNMENT((#{0},#{1},#{2},#{3}))";

        // Representation context on the world placement {0}, its body sub-context {0}.
        public static string RepresentationContext() => "IFCGEOMETRICREPRESENTATIONCONTEXT($,'Model',3,1.E-05,#{0},$)";
        /// <summary>
        /// Each "*" marks an attribute derived from the parent context, which is passed as {0}.
        /// </summary>
        public static string BodySubContext() => "IFCGEOMETRICREPRESENTATIONSUBCONTEXT('Body','Model',*,*,*,*,#{0},$,.MODEL_VIEW.,$)";

        // Project: GlobalId {0}, owner history {1}, quoted name {2}, context {3}, units {4}.
        public static string Project() => "IFCPROJECT('{0}',#{1},{2},$,$,$,$,(#{3}),#{4})";

        // Site, building, storey: GlobalId {0}, owner history {1}, placement {2}.
        public static string Site() => "IFCSITE('{0}',#{1},'Site',$,$,#{2},$,$,.ELEMENT.,$,$,$,$,$)";
        public static string Building() => "IFCBUILDING('{0}',#{1},'Building',$,$,#{2},$,$,.ELEMENT.,$,$,$)";
        /// <summary>
        /// The elevation is written "0." because a STEP real needs its decimal point.
        /// </summary>
        public static string Storey() => "IFCBUILDINGSTOREY('{0}',#{1},'Storey',$,$,#{2},$,$,.ELEMENT.,0.)";

        // Spatial decomposition: GlobalId {0}, owner history {1}, whole {2}, part {3}.
        public static string Aggregates() => "IFCRELAGGREGATES('{0}',#{1},$,$,#{2},(#{3}))";

        // Material: the quoted name goes between these two.
        public static string MaterialStart() => "IFCMATERIAL(";
        /// <summary>
        /// Leaves the description and category of the material unset.
        /// </summary>
        public static string MaterialEnd() => ",$,$)";

        // Element entity names and predefined types: beam, column.
        public static string Beam() => "IFCBEAM";
        public static string Column() => "IFCCOLUMN";
        /// <summary>
        /// Enumeration values are wrapped in dots in STEP.
        /// </summary>
        public static string ColumnType() => ".COLUMN.";
        public static string BeamType() => ".BEAM.";

        // Element: entity {0}, GlobalId {1}, owner history {2}, quoted name {3}, placement {4}, representation {5}, predefined type {6}.
        public static string Element() => "{0}('{1}',#{2},{3},$,$,#{4},{5},$,{6})";

        // Area elements: wall (vertical shell), slab, and their predefined types.
        public static string Wall() => "IFCWALL";
        public static string SolidWallType() => ".SOLIDWALL.";
        public static string FloorType() => ".FLOOR.";
        public static string Slab() => "IFCSLAB";

        // Containment in the storey: GlobalId {0}, owner history {1}, element list {2}, storey {3}.
        public static string ContainedInStorey() => "IFCRELCONTAINEDINSPATIALSTRUCTURE('{0}',#{1},$,$,({2}),#{3})";

        // Material association: GlobalId {0}, owner history {1}, element list {2}, material {3}.
        public static string AssociatesMaterial() => "IFCRELASSOCIATESMATERIAL('{0}',#{1},$,$,({2}),#{3})";

        // Rectangle profile: 2D placement {0}, X dimension {1}, Y dimension {2}.
        public static string RectangleProfile() => "IFCRECTANGLEPROFILEDEF(.AREA.,$,#{0},{1},{2})";

        // Extruded solid: profile {0}, position {1}, direction {2}, depth {3}.
        public static string ExtrudedSolid() => "IFCEXTRUDEDAREASOLID(#{0},#{1},#{2},{3})";

        // Product shape of one representation {0}.
        public static string ProductShape() => "IFCPRODUCTDEFINITIONSHAPE($,$,(#{0}))";

        // Representation type of the body.
        public static string SweptSolid() => "'SweptSolid'";

        // Polyline: the point list goes between these two; the closing of coordinate and point lists.
        public static string PolylineStart() => "IFCPOLYLINE((";
        /// <summary>
        /// Closes two parentheses at once: the coordinate or point list, and the entity.
        /// </summary>
        public static string ListEnd() => "))";

        // Closed polygon profile of the outline {0}.
        public static string ClosedProfile() => "IFCARBITRARYCLOSEDPROFILEDEF(.AREA.,$,#{0})";

        // String quote and its escape, backslash and its escape.
        public static string Quote() => "'";
        /// <summary>
        /// STEP writes a quote inside a string as two quotes. Doubling a quote never adds a
        /// backslash, and doubling a backslash never adds a quote, so the two replacements can run
        /// in either order.
        /// </summary>
        public static string EscapedQuote() => "''";
        public static string Backslash() => "\\";
        public static string EscapedBackslash() => "\\\\";

        // Reference mark and unset value.
        public static string ReferenceMark() => "#";
        /// <summary>
        /// "$" omits an optional attribute, whereas "*" means the value is derived.
        /// </summary>
        public static string Unset() => "$";

        // Real number format (a STEP real always has its decimal point).
        public static string RealFormat() => "0.0#########";

        // IFC GlobalId digits.
        public static string GlobalIdDigits() => "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        // Numbered entity line: id {0}, body {1}.
        public static string EntityLine() => "#{0}={1};";

        // Point and direction: the coordinates go between these and None036.
        public static string CartesianPointStart() => "IFCCARTESIANPOINT((";
        public static string DirectionStart() => "IFCDIRECTION((";

        // 3D placement: location {0}, axis {1}, reference direction {2}; 2D placement: location {0}, reference direction {1}.
        public static string Placement3D() => "IFCAXIS2PLACEMENT3D(#{0},{1},{2})";
        /// <summary>
        /// A 2D placement has no axis, so it takes only a location and a reference direction.
        /// </summary>
        public static string Placement2D() => "IFCAXIS2PLACEMENT2D(#{0},{1})";

        // Local placement: relative to {0}, placement {1}.
        public static string LocalPlacement() => "IFCLOCALPLACEMENT({0},#{1})";

        // Shape representation: context {0}, representation type {1}, item {2}.
        public static string ShapeRepresentation() => "IFCSHAPEREPRESENTATION(#{0},'Body',{1},(#{2}))";

        // Header: FILE_NAME takes the project name, then the time stamp.
        public static string IsoStart() => "ISO-10303-21;\n";
        /// <summary>
        /// Every header and footer line ends in a bare "\n" on every platform.
        /// </summary>
        public static string Header() => "HEADER;\n";
        /// <summary>
        /// '2;1' is the implementation level of the file.
        /// </summary>
        public static string FileDescription() => "FILE_DESCRIPTION(('ViewDefinition [ReferenceView_V1.2]'),'2;1');\n";
        public static string FileNameStart() => "FILE_NAME('";
        public static string FileNameSeparator() => "','";
        /// <summary>
        /// After the time stamp come the author list and organization list (both empty), the
        /// preprocessor, the originating system, and an empty authorization.
        /// </summary>
        public static string FileNameEnd() => "',(''),(''),'Valdelio','Valdelio','');\n";
        public static string FileSchema() => "FILE_SCHEMA(('IFC4'));\n";
        public static string EndSection() => "ENDSEC;\n";
        public static string Data() => "DATA;\n";
        public static string IsoEnd() => "END-ISO-10303-21;\n";
    }
}
