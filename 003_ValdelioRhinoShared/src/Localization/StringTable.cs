/*
 * Supplies fixed texts for a shared Rhino library through static methods on a partial class. Each
 * method returns one literal, covering IFC entity and enumeration spellings, a bake prefix and
 * separator, number formats, and warnings, progress labels and stage names for surface meshing and
 * remeshing. The method numbers are not contiguous and are grouped by use, not by number;
 * GetString114 sits among the IFC names while 112 and 113 come after.
 */
namespace Localization
{
    /// <summary>Valdelio.RhinoShared's own texts: IFC entity and enumeration names, bake keys, mesher progress, stages and warnings.</summary>
    internal partial class StringTable
    {
        /// <summary>
        /// A spaced slash, returned as text for use as a separator.
        /// </summary>
        public static string GetString14() => " / ";

        // IFC entity types as the STEP file spells them (IfcFile upper-cases them) and enumeration values.
        public static string GetString82() => "IFCSHAPEREPRESENTATION";
        /// <summary>
        /// The entity names are upper case, matching how the existing comment says IfcFile stores
        /// them. A lower-case or mixed-case literal would not compare equal in an ordinal match.
        /// </summary>
        public static string GetString83() => "IFCEXTRUDEDAREASOLID";
        public static string GetString84() => "IFCBOOLEANRESULT";
        public static string GetString85() => "IFCBOOLEANCLIPPINGRESULT";
        public static string GetString86() => "IFCSWEPTDISKSOLID";
        public static string GetString87() => "IFCMAPPEDITEM";
        public static string GetString88() => "IFCCOMPOSITEPROFILEDEF";
        public static string GetString89() => "IFCRECTANGLEPROFILEDEF";
        public static string GetString90() => "IFCRECTANGLEHOLLOWPROFILEDEF";
        public static string GetString91() => "IFCARBITRARYCLOSEDPROFILEDEF";
        public static string GetString92() => "IFCCIRCLEPROFILEDEF";
        public static string GetString93() => "IFCUSHAPEPROFILEDEF";
        public static string GetString94() => "IFCISHAPEPROFILEDEF";
        public static string GetString95() => "IFCLSHAPEPROFILEDEF";
        public static string GetString96() => "IFCCIRCLEHOLLOWPROFILEDEF";
        public static string GetString97() => "IFCARBITRARYPROFILEDEFWITHVOIDS";
        public static string GetString98() => "IFCTRIMMEDCURVE";
        public static string GetString99() => "IFCCOMPOSITECURVE";
        public static string GetString100() => "IFCPOLYLINE";
        public static string GetString101() => "IFCLINE";
        public static string GetString102() => "IFCCIRCLE";
        public static string GetString103() => "IFCINDEXEDPOLYCURVE";
        /// <summary>
        /// Operator names for boolean results, spelled as IFC enumeration values without the
        /// surrounding dots.
        /// </summary>
        public static string GetString104() => "DIFFERENCE";
        public static string GetString105() => "UNION";
        public static string GetString106() => "INTERSECTION";
        public static string GetString107() => "IFCHALFSPACESOLID";
        public static string GetString108() => "IFCPOLYGONALBOUNDEDHALFSPACE";
        public static string GetString109() => "IFCBOXEDHALFSPACE";
        /// <summary>
        /// Two spellings of a true value in upper case.
        /// </summary>
        public static string GetString110() => "T";
        public static string GetString111() => "TRUE";
        public static string GetString114() => "IFCARCINDEX";

        // Bake: default layer/key prefix and the separator between prefix and key.
        public static string GetString112() => "Valdelio";
        /// <summary>
        /// The separator placed between the bake prefix and a key.
        /// </summary>
        public static string GetString113() => "::";

        // Surface mesher: number formats, warnings, progress labels and stage names.
        public static string GetString211() => "0.###";
        /// <summary>
        /// The warning for meshing when the surface input yields nothing to mesh.
        /// </summary>
        public static string GetString221() => "No valid surfaces to mesh.";
        /// <summary>
        /// Starts a sentence, with GetString224 and GetString225 following, about a tolerance that
        /// is large compared with the minimum element size. Numbers go between the pieces.
        /// </summary>
        public static string GetString222() => "Tolerance ";
        /// <summary>
        /// Like GetString211 but keeps up to six decimals, which suits small tolerances: 0.0000125
        /// prints as 0.000013.
        /// </summary>
        public static string GetString223() => "0.######";
        public static string GetString224() => " is large for the minimum element size ";
        /// <summary>
        /// States the 35 % merge distance in text only. Changing the mesher's actual threshold does
        /// not update this sentence.
        /// </summary>
        public static string GetString225() => ": points closer than 35 % of that size are merged.";
        /// <summary>
        /// Labels ending in an ellipsis read as running progress, while the short names such as
        /// "Surface intersections" read as stage names.
        /// </summary>
        public static string GetString226() => "Intersecting surfaces...";
        public static string GetString227() => "Surface intersections";
        public static string GetString228() => "Curve splitting";
        public static string GetString229() => "Building the size field...";
        public static string GetString230() => "Sampling edges...";
        public static string GetString231() => "Edge sampling";
        public static string GetString232() => "Preparing faces...";
        /// <summary>
        /// Ends in a colon and space so a following reason or name reads as one line.
        /// </summary>
        public static string GetString233() => "Face skipped: ";
        public static string GetString234() => "Face preparation";
        public static string GetString235() => "Face meshing";
        public static string GetString236() => "Stitching...";
        public static string GetString237() => "Face meshing failed: ";
        public static string GetString238() => "Mesh assembly";
        /// <summary>
        /// The warnings for remeshing an existing mesh: an input mesh without faces, or nothing to
        /// embed.
        /// </summary>
        public static string GetString239() => "The input mesh has no faces.";
        public static string GetString240() => "No curves or points to embed: the mesh is left as it is.";
        public static string GetString241() => "Flat regions";
        public static string GetString242() => "Collecting flat regions...";
        public static string GetString243() => "Region skipped: ";
        public static string GetString244() => "Region preparation";
        public static string GetString245() => "Region remeshing";
        public static string GetString246() => "Mapping faces...";
        public static string GetString247() => "Face mapping";
        /// <summary>
        /// A separator and a millisecond suffix for timing lines.
        /// </summary>
        public static string GetString254() => ": ";
        public static string GetString256() => " ms";
        /// <summary>
        /// Progress prefixes, each ending in a space before a following number or name.
        /// </summary>
        public static string GetString257() => "Meshing face ";
        public static string GetString258() => "Remeshing region ";
    }
}
