/*
 * Each method takes no arguments and returns one constant English literal, so no call depends on
 * state or on the order of other calls. The texts cover support restraint labels and the sentences
 * built from them, input and output names with their descriptions, settings labels and their
 * space-free forms, image file names, a numeric format and a GUID string.
 */
#pragma warning disable

namespace Localization
{
    // Texts of the load components: GH_Support, GH_PointLoad, the default load case, the load viewer's legend.
    // Those they share with other components (TextValue31/44/62/81/96/142/171/265, CachedText401/471/486/672, LookupString731/743-745)
    // are in Localization.GhProperties.cs and Localization.GhConnectors.cs.
    internal partial class StringTable
    {
        /// <summary>
        /// A closing parenthesis; TextValue126 is the matching opening one.
        /// </summary>
        public static string TextValue14() => ")";
        /// <summary>
        /// Six degree-of-freedom labels in order: translations along x, y and z, then rotations
        /// about x, y and z. The support description below refers to them as the Tx to Rz toggles.
        /// </summary>
        public static string TextValue87() => "Tx";
        public static string TextValue88() => "Ty";
        public static string TextValue89() => "Tz";
        public static string TextValue90() => "Rx";
        public static string TextValue91() => "Ry";
        public static string TextValue92() => "Rz";
        public static string TextValue97() => "Force";
        public static string TextValue98() => "Moment";
        public static string TextValue122() => "Dead";
        /// <summary>
        /// This is a custom .NET numeric format that shows up to three decimals, rounds the rest
        /// and drops trailing zeros: 2.5 gives "2.5", 1.23456 gives "1.235" and 4.0 gives "4". The
        /// decimal separator follows the formatting culture.
        /// </summary>
        public static string TextValue123() => "0.###";
        public static string TextValue124() => "Line loads";
        public static string TextValue125() => "Area loads";
        public static string TextValue126() => "(";

        public static string LookupString996() => "Loads";
        public static string LookupString999() => "point_load.png";
        public static string LookupString1143() => "Sym";
        public static string LookupString1145() => "No valid node was supplied.";
        public static string LookupString1146() => "Support on a node: the translations and rotations it restrains, optional spring stiffnesses, and its symbol. Click the Tx to Rz toggles on the component to fix or free each degree of freedom.";
        /// <summary>
        /// GUID text in the standard 8-4-4-4-12 hex form; changing any digit gives a different
        /// GUID.
        /// </summary>
        public static string LookupString1147() => "a16a3a8c-4436-4cfc-83d2-0269d0fc08e4";
        public static string LookupString1148() => "support.png";
        public static string LookupString1149() => "Toggle translation restraint";
        public static string LookupString1150() => "Toggle rotation restraint";
        public static string LookupString1151() => "Identifier of the support";
        public static string LookupString1152() => "Node to support";
        /// <summary>
        /// This prefix reads as a sentence when followed by 1154 or 1155 and then 1156. Its
        /// trailing space and the suffix's leading space join the parts, for example "Restrain the
        /// rotation degree of freedom (true = fixed). ...".
        /// </summary>
        public static string LookupString1153() => "Restrain the ";
        public static string LookupString1154() => "translation";
        public static string LookupString1155() => "rotation";
        public static string LookupString1156() => " degree of freedom (true = fixed). When nothing is wired in, the toggle on the component is used.";
        public static string LookupString1157() => "Pl";
        public static string LookupString1158() => "Plane whose axes orient the support and its symbol";
        public static string LookupString1159() => "S";
        public static string LookupString1160() => "Support assignment on the node";
        public static string LookupString1161() => "Symbol of the support: a cone for each restrained translation, a box for each restrained rotation";
        public static string LookupString1162() => "Hide restraint inputs";
        public static string LookupString1163() => "Hide support symbol";
        public static string LookupString1164() => "Hide spring inputs";
        public static string LookupString1165() => "Spring Stiffness";
        public static string LookupString1166() => "Rotational Spring Stiffness";
        public static string LookupString1167() => "Symbol Size";
        public static string LookupString1168() => "Box Size";
        /// <summary>
        /// Space-free forms of the three Hide labels just above (1162 to 1164), in the same order.
        /// </summary>
        public static string LookupString1169() => "HideRestraintInputs";
        public static string LookupString1170() => "HideSymbol";
        public static string LookupString1171() => "HideSpringInputs";
        /// <summary>
        /// Short names are each followed by their description: Size with 1173, Box with 1175, K
        /// with 1177 and Kr with 1179.
        /// </summary>
        public static string LookupString1172() => "Size";
        public static string LookupString1173() => "Base radius of the cones drawn for restrained translations";
        public static string LookupString1174() => "Box";
        public static string LookupString1175() => "Edge length of the boxes drawn for restrained rotations";
        public static string LookupString1176() => "K";
        /// <summary>
        /// The vector's x, y and z components hold Kx, Ky and Kz; the rotational vector in 1179
        /// does the same for Krx, Kry and Krz.
        /// </summary>
        public static string LookupString1177() => "Translational spring stiffnesses (Kx, Ky, Kz) as a vector";
        public static string LookupString1178() => "Kr";
        public static string LookupString1179() => "Rotational spring stiffnesses (Krx, Kry, Krz) as a vector";
    }
}
