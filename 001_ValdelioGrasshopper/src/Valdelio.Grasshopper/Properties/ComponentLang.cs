/*
 * Holds the texts of the connection count component: its name, category and identity, the names
 * and help texts of its inputs and outputs, and the wording and key of one context-menu option.
 * They are const, so their values are copied into the code that uses them at compile time, and a
 * change takes effect only once that code is rebuilt.
 */
namespace Valdelio.Grasshopper.Properties
{
    /// <summary>Texts of the connection count component.</summary>
    internal static class ComponentLang
    {
        public const string GH_ConnectionCount_Name = "Connection Count";
        public const string GH_ConnectionCount_NickName = "ConnCount";
        /// <summary>
        /// By this counting rule, two curves crossing mid-span give 4 at their crossing, one curve
        /// ending on a shell gives 2, and three curves ending at one node give 3.
        /// </summary>
        public const string GH_ConnectionCount_Description = "Finds the points where curves meet each other or shells, and counts the members connected at each point. A curve running through a point counts twice and a curve ending there once; a shell counts once.";
        public const string GH_ConnectionCount_Category = "Geometry";
        /// <summary>
        /// This is the component's identity in saved definitions, so it must stay unique and
        /// unchanged.
        /// </summary>
        public const string GH_ConnectionCount_Guid = "0b7e4c2a-6d91-4f38-a5e3-9c1d8b6f2a47";

        public const string ValdelioConnectionCount_ParamInput_Curves_Name = "Curves";
        public const string ValdelioConnectionCount_ParamInput_Curves_NickName = "C";
        public const string ValdelioConnectionCount_ParamInput_Curves_Description = "Member curves";
        public const string ValdelioConnectionCount_ParamInput_Shells_Name = "Shells";
        public const string ValdelioConnectionCount_ParamInput_Shells_NickName = "S";
        public const string ValdelioConnectionCount_ParamInput_Shells_Description = "Shell surfaces the curves may connect to (optional)";
        public const string ValdelioConnectionCount_ParamInput_Points_Name = "Exclude Points";
        public const string ValdelioConnectionCount_ParamInput_Points_NickName = "X";
        public const string ValdelioConnectionCount_ParamInput_Points_Description = "Connection points near these points (within the tolerance) are not reported, e.g. supports or columns (optional)";
        public const string ValdelioConnectionCount_ParamInput_Min_Name = "Min";
        public const string ValdelioConnectionCount_ParamInput_Min_NickName = "Min";
        public const string ValdelioConnectionCount_ParamInput_Min_Description = "Smallest connection count to report (optional)";
        public const string ValdelioConnectionCount_ParamInput_Max_Name = "Max";
        public const string ValdelioConnectionCount_ParamInput_Max_NickName = "Max";
        public const string ValdelioConnectionCount_ParamInput_Max_Description = "Largest connection count to report (optional)";
        public const string ValdelioConnectionCount_ParamInput_Tolerance_Name = "Tolerance";
        public const string ValdelioConnectionCount_ParamInput_Tolerance_NickName = "Tol";
        /// <summary>
        /// One value serves two purposes, the intersection distance and the merge radius. A larger
        /// value therefore both finds more contacts and merges nearby points into one.
        /// </summary>
        public const string ValdelioConnectionCount_ParamInput_Tolerance_Description = "Distance for intersections and for merging nearby connection points; 0 or less uses the document tolerance";

        public const string OutputParam_Point_Name = "Points";
        public const string OutputParam_Point_NickName = "P";
        public const string OutputParam_Point_Description = "Connection points";
        public const string ValdelioConnectionCount_ParamOutput_Connections_Name = "Connections";
        public const string ValdelioConnectionCount_ParamOutput_Connections_NickName = "N";
        public const string ValdelioConnectionCount_ParamOutput_Connections_Description = "Number of connections at each point";
        public const string OutputParam_Colour_Name = "Colours";
        public const string OutputParam_Colour_NickName = "Col";
        public const string OutputParam_Colour_Description = "Colour of each point by its count: blue for few connections, through green, to red for many";

        /// <summary>
        /// This is the shown wording only. The key below is a separate string, so rewording the
        /// menu leaves it unchanged.
        /// </summary>
        public const string GH_Connections_MenuEntry = "Count curves through a point twice";
        public const string GH_Connections_IncludeEndpointsTwiceKey = "IncludeEndpointsInCountTwice";
    }
}
