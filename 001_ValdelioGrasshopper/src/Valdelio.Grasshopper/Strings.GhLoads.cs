/*
 * Gives the point load component its display texts as read-only properties. These are the
 * component's name and description, the names, nicknames and descriptions of its node, force,
 * moment, scale, symbol size, colour and symbol parameters, and the warning shown when no valid
 * node arrives. Each property returns the same fixed literal on every read.
 */
namespace Valdelio.Grasshopper
{
    // Texts of the point load component. Strings is a partial class: the other components that read it declare their texts in their own part.
    internal static partial class Strings
    {
        public static string GH_PointLoad_CompName => "Point Load";
        /// <summary>
        /// The one-head and two-head rule in this text is how the preview tells the force arrow
        /// from the moment arrow.
        /// </summary>
        public static string GH_PointLoad_Description => "Creates a point load on a node: a force and a moment vector, shown as arrows (one head for the force, two for the moment).";
        public static string GH_PointLoad_LoadDescription => "Point load assignment and the ID it is known by";
        public static string GH_PointLoad_ForceDescription => "Force vector of the point load";
        public static string GH_PointLoad_MomentDescription => "Moment vector of the point load";
        /// <summary>
        /// As these texts put it, arrow length is the scale times the magnitude of the vector, and
        /// the symbol size sets only the width of the heads.
        /// </summary>
        public static string GH_PointLoad_ScaleDescription => "Arrow length per unit of force or moment";
        public static string GH_PointLoad_SymbolSizeDescription => "Width of the arrow heads";
        public static string GH_PointLoad_Warning => "No valid node was supplied.";
        public static string GH_ID_CompName => "Id";
        public static string GH_Node_CompName => "Node";
        public static string GH_Node_Description => "Node the load acts on";
        public static string GH_Force_CompName => "Force";
        public static string GH_Force_Nickname => "F";
        public static string GH_Moment_CompName => "Moment";
        public static string GH_Moment_Nickname => "M";
        public static string GH_Scale_CompName => "Scale";
        public static string GH_Scale_Nickname => "Sc";
        public static string GH_SymbolSize_CompName => "Symbol Size";
        public static string GH_Color_CompName => "Colour";
        public static string GH_Color_Description => "Preview colour; the default colour when empty";
        public static string GH_Symbol_Nickname => "Sym";
        public static string GH_Symbol_Description => "Arrows of the force and the moment";
    }
}
