/*
 * Each method returns one constant English literal and takes no arguments, so none of them depends
 * on call order or shared state. The texts cover type names and descriptions with their null
 * placeholders, colour-map names, a font family, input and output names, dropdown keys, and the
 * pieces of the about text. Several pieces read correctly only when joined with others, with the
 * spaces and newlines they carry placed at the joins.
 */
#pragma warning disable

namespace Localization
{
    // Texts of the shared machinery: category, goo type names, base components, dropdowns, colour maps, GH_Info.
    internal partial class StringTable
    {
        public static string TextValue0() => "valdelio_logo.png";
        public static string TextValue1() => "Valdelio";
        public static string TextValue15() => "Null section";
        public static string TextValue45() => "Node";
        public static string TextValue46() => "A Valdelio structural node";
        public static string TextValue47() => "Null node";
        public static string TextValue48() => "Material";
        public static string TextValue49() => "A Valdelio material";
        public static string TextValue50() => "Null material";
        public static string TextValue51() => "Section";
        public static string TextValue52() => "A Valdelio section property";
        /// <summary>
        /// A space, then a double quote. The sequence Section, this text, a name X and then
        /// TextValue54 reads: Section "X".
        /// </summary>
        public static string TextValue53() => " \"";
        public static string TextValue54() => "\"";
        public static string TextValue55() => "Model";
        public static string TextValue56() => "A Valdelio structural model";
        public static string TextValue57() => "Null model";
        public static string TextValue74() => "Name";
        /// <summary>
        /// Names of four colour maps, in this order.
        /// </summary>
        public static string TextValue118() => "Jet";
        public static string TextValue119() => "Coolwarm";
        public static string TextValue120() => "Viridis";
        public static string TextValue121() => "Inferno";
        public static string TextValue237() => "N";
        /// <summary>
        /// Font family name of a font that ships with Windows.
        /// </summary>
        public static string TextValue239() => "Segoe UI";
        public static string TextValue260() => "Select a folder";
        /// <summary>
        /// Ends in a colon and a space, so a path appended directly after it reads as a separate
        /// phrase.
        /// </summary>
        public static string TextValue261() => "Could not connect the path: ";
        public static string TextValue291() => "P";

        public static string CachedText353() => "C";
        public static string CachedText383() => "V";
        public static string CachedText392() => "A";
        public static string CachedText431() => "Sections";
        public static string CachedText432() => "S";
        public static string CachedText433() => "The cross-section";
        public static string CachedText434() => "Standard name of the cross-section";
        public static string CachedText435() => "Area";
        /// <summary>
        /// Areas are given in mm² and second moments of area in mm⁴, which matches area as length
        /// squared and second moment as length to the fourth power.
        /// </summary>
        public static string CachedText436() => "Cross-sectional area (mm²)";
        public static string CachedText437() => "Iy";
        public static string CachedText438() => "Second moment of area about the major y axis (mm⁴)";
        public static string CachedText439() => "Iz";
        public static string CachedText440() => "Second moment of area about the minor z axis (mm⁴)";
        public static string CachedText580() => "W";

        public static string LookupString826() => "Info";
        public static string LookupString827() => "I";

        /// <summary>
        /// Two distinct key texts: one for the number of dropdowns and one for the selected index.
        /// </summary>
        public static string DropdownSelectionCountKey() => "DropdownCount";
        public static string DropdownSelectionIndexKey() => "DropdownSelection";

        public static string GeometryCategory() => "Geometry";
        public static string GropperConstCommon_inTolerance_Name() => "Tolerance";
        public static string GropperConstCommon_inTolerance_Nickname() => "Tol";
        public static string GH_CullDuplicatePoints_Points_Name() => "Points";
        /// <summary>
        /// Separator with a space on each side; joining 3 and 5 with it gives "3 / 5".
        /// </summary>
        public static string GH_CullDuplicatePoints_MsgSeparator() => " / ";

        public static string AboutName() => "Valdelio Info";
        public static string AboutDescription() => "About the Valdelio plug-in: its version, the date its preview ends, the website and the contact e-mail.";
        public static string ValdelioCategory() => "General";
        /// <summary>
        /// GUID text in the standard hex form; any changed digit makes a different GUID.
        /// </summary>
        public static string AboutGuid() => "3b9f6c1e-2d84-4a57-b0e3-7c5a1d9e8f26";
        public static string AboutOutDescription() => "About text with the version and the date the preview ends";
        public static string VersionOutputName() => "Version";
        public static string AboutVersionOutDescription() => "Version of the Valdelio plug-in";
        public static string WebsiteOutputName() => "Website";
        public static string AboutWebsiteOutDescription() => "Valdelio website";
        public static string EmailsOutputName() => "E-mail";
        public static string AboutEmailsOutDescription() => "Sales contact e-mail address";
        /// <summary>
        /// Placed before a version text, so "v" followed by 1.2.0 reads v1.2.0.
        /// </summary>
        public static string MessagePrefix() => "v";
        public static string AboutWebsite() => "https://www.valdelio-software.com";
        public static string AboutSalesEmail() => "sales@valdelio-software.com";
        /// <summary>
        /// Read in order, the about pieces are: this header, the version, AboutVersionSuffix, the
        /// expiry prefix, a date in AboutExpiryFormat, AboutExpirySuffix, then the footer. The
        /// newlines inside the header and in both suffixes put the title, the version line, the
        /// expiry line and the footer on separate lines.
        /// </summary>
        public static string AboutHeader() => "Valdelio for Grasshopper\nVersion ";
        public static string AboutVersionSuffix() => "\n";
        public static string AboutExpiryPrefix() => "Preview valid until ";
        /// <summary>
        /// This is a custom .NET date format with a four-digit year, a two-digit month and a
        /// two-digit day. MM is the month, whereas mm would mean minutes. The hyphens are literal,
        /// so unlike "/" they do not follow the culture's date separator.
        /// </summary>
        public static string AboutExpiryFormat() => "yyyy-MM-dd";
        public static string AboutExpirySuffix() => "\n";
        public static string AboutFooter() => "Structural modelling, analysis and design in Rhino and Grasshopper.";
        /// <summary>
        /// The version in the same dotted three-part form, with all three parts set to zero.
        /// </summary>
        public static string FallbackVersion() => "0.0.0";
        public static string WebsiteMenuItem() => "Open the Valdelio website";
        public static string EmailMenuItem() => "E-mail Valdelio";
        public static string SupportEmailMenuItem() => "E-mail Valdelio support";
    }
}
