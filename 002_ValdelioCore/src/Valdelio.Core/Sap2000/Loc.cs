namespace Valdelio.Core.Localization
{
    /// <summary>
    /// Texts of the SAP2000 importer: its messages and default names, and the SAP2000 keywords it
    /// recognises, in lower case (the importer lower-cases a value before comparing it).
    /// </summary>
    internal static class Loc
    {
        // Default names.
        public static string Untitled() => "Untitled";
        /// <summary>
        /// The material and section defaults share the text "Default".
        /// </summary>
        public static string DefaultMaterialName() => "Default";
        public static string DefaultLoadCaseName() => "SAP Default";
        public static string DefaultSectionName() => "Default";
        /// <summary>
        /// The suffix begins with a space because it is appended directly to an existing name.
        /// </summary>
        public static string PlateSuffix() => " Plate";

        // Warnings of an import.
        public static string ComposedSdSectionsWarning() => "{0} SD section(s) composed from their Section Designer shapes";
        public static string ComposedSdSectionsWarningEnd() => ".";
        public static string DefaultAreaSectionsWarning() => "{0} area object(s) without an area section, or on the Default section, use a zero-thickness placeholder section";
        public static string DefaultAreaSectionsWarningEnd() => ".";
        public static string AreaSkippedPrefix() => "Area '";
        public static string AreaSkippedSeparator() => "' skipped: ";
        /// <summary>
        /// The unresolved names follow the prefix, then ", ..." when the list is cut short, then
        /// the end text.
        /// </summary>
        public static string UnresolvedSectionsWarning() => "{0} section(s) could not be mapped and use a generic section: ";
        public static string MoreSectionsSuffix() => ", ...";
        public static string UnresolvedSectionsWarningEnd() => ".";

        // Load pattern design types.
        public static string NatureDead() => "dead";
        public static string NatureSuperDead() => "super dead";
        /// <summary>
        /// "super dead" and "superimposed dead" are both recognised, as are "quake" and "seismic".
        /// </summary>
        public static string NatureSuperimposedDead() => "superimposed dead";
        public static string NatureLive() => "live";
        public static string NatureReducibleLive() => "reduce live";
        public static string NatureRoofLive() => "roof live";
        public static string NatureWind() => "wind";
        public static string NatureQuake() => "quake";
        public static string NatureSeismic() => "seismic";
        public static string NatureSnow() => "snow";
        public static string NatureTemperature() => "temperature";

        // Load coordinate systems and directions.
        public static string Local() => "local";
        public static string X() => "x";
        public static string Y() => "y";
        public static string Z() => "z";
        /// <summary>
        /// The "x proj" forms are separate keywords from plain "x", "y" and "z".
        /// </summary>
        public static string GlobalX() => "x proj";
        public static string GlobalY() => "y proj";
        public static string GlobalZ() => "z proj";
        /// <summary>
        /// Only local directions 1 and 2 are listed here.
        /// </summary>
        public static string Local1() => "1";
        public static string Local2() => "2";
        public static string TwoWay() => "two way";

        // Area section types.
        public static string ShellMembrane() => "membrane";
        public static string ShellPlate() => "plate";
        public static string ShellThick() => "thick";
        public static string ShellLayered() => "layered";

        // Combination types.
        public static string Envelope() => "envelope";
        public static string AbsAdd() => "abs add";
        public static string Srss() => "srss";
        public static string RangeAdd() => "range add";
    }
}
