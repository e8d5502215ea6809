/*
 * Returns fixed texts used by the IFC import: schema-case type names for the drape-skip list and
 * fastener options, upper-case entity names grouped under exclude-group names, and the format
 * pieces that build the import summary. Each member is a parameterless method returning one
 * literal, so callers combine them; the order of the exclude-group members, a group name then its
 * entity names, is the only structure they carry.
 */
namespace f
{
    /// <summary>Texts of the IFC import: exclude groups and their entity names, option type lists and the import summary.</summary>
    internal static class kj
    {
        // DrapeSkipTypes
        public static string fkm() => "IfcSite";
        public static string fkn() => "IfcEarthworksCut";
        public static string fko() => "IfcEarthworksFill";

        // IfcImportOptions.FastenerTypes
        public static string fkp() => "IfcFastener";
        /// <summary>
        /// Holds both the occurrence types and their matching "Type" counterparts, in mixed schema
        /// case, unlike the upper-case names further down.
        /// </summary>
        public static string fkq() => "IfcMechanicalFastener";
        public static string fkr() => "IfcDiscreteAccessory";
        public static string fks() => "IfcFastenerType";
        public static string fkt() => "IfcMechanicalFastenerType";

        // IFC entity names of the exclude groups (IfcKnownTypes.Fasteners holds the first two)
        public static string fku() => "IFCFASTENER";
        /// <summary>
        /// Upper-case forms of the first two fastener names above, for matching entity names
        /// written in upper case.
        /// </summary>
        public static string fkv() => "IFCMECHANICALFASTENER";

        // Prefix every literal IFC type gets
        public static string fkw() => "IFC";

        // Exclude-group names, each followed by its entities
        public static string fkx() => "Fasteners";
        /// <summary>
        /// Joins the two fastener entities above under the Fasteners group name.
        /// </summary>
        public static string fky() => "IFCDISCRETEACCESSORY";
        public static string fkz() => "Reinforcement";
        public static string fla() => "IFCREINFORCINGBAR";
        public static string flb() => "IFCREINFORCINGMESH";
        public static string flc() => "IFCTENDON";
        public static string fld() => "IFCTENDONANCHOR";
        public static string fle() => "IFCTENDONCONDUIT";
        public static string flf() => "Proxies";
        public static string flg() => "IFCBUILDINGELEMENTPROXY";
        public static string flh() => "Facade";
        public static string fli() => "IFCDOOR";
        public static string flj() => "IFCWINDOW";
        public static string flk() => "IFCCURTAINWALL";
        public static string fll() => "MEP";
        public static string flm() => "IFCFLOWSEGMENT";
        public static string fln() => "IFCFLOWFITTING";
        public static string flo() => "IFCFLOWTERMINAL";
        public static string flp() => "IFCFLOWCONTROLLER";
        public static string flq() => "IFCFLOWMOVINGDEVICE";
        public static string flr() => "IFCFLOWSTORAGEDEVICE";
        public static string fls() => "IFCFLOWTREATMENTDEVICE";
        public static string flt() => "IFCENERGYCONVERSIONDEVICE";
        public static string flu() => "IFCDISTRIBUTIONCONTROLELEMENT";
        public static string flv() => "Furniture";
        public static string flw() => "IFCFURNITURE";
        public static string flx() => "Annotations";
        public static string fly() => "IFCANNOTATION";
        public static string flz() => "Stairs";
        public static string fma() => "IFCSTAIR";
        public static string fmb() => "IFCSTAIRFLIGHT";
        public static string fmc() => "Railings";
        public static string fmd() => "IFCRAILING";
        public static string dro() => "Grids";
        public static string fme() => "IFCGRID";
        public static string fmf() => "Roofs";
        public static string fmg() => "IFCROOF";
        public static string fmh() => "Coverings";
        public static string fmi() => "IFCCOVERING";
        public static string fmj() => "Geographic";
        public static string fmk() => "IFCGEOGRAPHICELEMENT";
        public static string fml() => "Transport";
        public static string fmm() => "IFCTRANSPORTELEMENT";
        public static string fmn() => "Pipework";
        public static string fmo() => "IFCPIPESEGMENT";
        public static string fmp() => "IFCPIPEFITTING";
        public static string fmq() => "IFCDUCTSEGMENT";
        public static string fmr() => "IFCDUCTFITTING";
        public static string fms() => "Ramps";
        public static string fmt() => "IFCRAMP";
        public static string fmu() => "IFCRAMPFLIGHT";
        public static string fmv() => "Openings";
        /// <summary>
        /// The Foundations group follows directly after the Openings name.
        /// </summary>
        public static string fmw() => "Foundations";
        public static string fmx() => "IFCFOOTING";
        public static string fmy() => "IFCPILE";

        // IfcImportResult.Summary formats
        public static string fmz() => "{0}: {1} solids, {2} materials";
        public static string fna() => ", {0} deferred";
        public static string fnb() => ", {0} instances of {1} blocks";
        public static string fnc() => ", {0} skipped";
        public static string fnd() => ", {0} filtered out";
        public static string fne() => " {0} elements draped onto the ground.";
        public static string fnf() => " {0} elements far from the model.";
        /// <summary>
        /// Leaves its parenthesis open for fnh, whose own {0} completes it. "0.###" prints at most
        /// three decimals without trailing zeros: 12.34567 shows as 12.346 and 5 as 5.
        /// </summary>
        public static string fng() => " Coordinate offset ({0:0.###}, {1:0.###}";
        public static string fnh() => ", {0:0.###}) subtracted.";
        /// <summary>
        /// A custom date-time pattern: four-digit year, month, day, then 24-hour hours and minutes.
        /// </summary>
        public static string fni() => " (build {0:yyyy-MM-dd HH:mm})";
    }
}
