// Texts of the load viewer, read as Valdelio.Resources.GH.Loads.Loads.* and Valdelio.Resources.GH.Model.Model.*.
// They sit under the viewer's own namespace, where its "Valdelio.Resources…" binds first: a top-level
// namespace Valdelio.Resources would capture the bare Resources.X (Properties.Resources) of other components.
namespace Valdelio.Grasshopper.Components.Loads.Valdelio.Resources.GH.Loads
{
    /// <summary>
    /// Properties that each return a fixed literal. The class is named after the last namespace
    /// segment so that a call reads as that path followed by the property name.
    /// </summary>
    internal static class Loads
    {
        /// <summary>
        /// Category and the viewer's name, nickname, description, GUID string and icon file.
        /// </summary>
        public static string LoadsCategoryName => "Loads";
        public static string ViewerName => "Load Viewer";
        public static string ViewerNickName => "LoadView";
        public static string ViewerDescription => "Shows the loads of a model in colour: line loads as arrows along the beams, area loads as tinted shells, point loads as arrows, each scaled and coloured by its magnitude. Click the load cases on the component to show or hide them; the palette is chosen from the menu.";
        public static string ViewerGuid => "b963050b-9711-41ad-acf2-b87872427516";
        public static string ViewerIcon => "load_viewer.png";
        /// <summary>
        /// Names recorded on the undo stack when a load case, line loads or area loads are toggled,
        /// or the palette is changed.
        /// </summary>
        public static string ToggleCaseUndoName => "Toggle load case";
        public static string ToggleLineUndoName => "Toggle line loads";
        public static string ToggleAreaUndoName => "Toggle area loads";
        public static string ChangePaletteUndoName => "Change palette";
        /// <summary>
        /// Input and output texts: Lower and Upper fall back to the smallest and largest load when
        /// empty, and Scale is the arrow length of the largest load.
        /// </summary>
        public static string ViewerModelDescription => "Model whose loads are shown";
        public static string ViewerLowerName => "Lower";
        public static string ViewerLowerNickName => "Lo";
        public static string ViewerLowerDescription => "Magnitude at the low end of the colour scale; the smallest load when empty";
        public static string ViewerUpperName => "Upper";
        public static string ViewerUpperNickName => "Up";
        public static string ViewerUpperDescription => "Magnitude at the high end of the colour scale; the largest load when empty";
        public static string ViewerScaleName => "Scale";
        public static string ViewerScaleNickName => "S";
        public static string ViewerScaleDescription => "Length of the arrow of the largest load";
        public static string ViewerReportName => "Report";
        public static string ViewerReportNickName => "R";
        public static string ViewerReportDescription => "Colour range of each load kind, and each load case with its load count and whether it is shown";
    }
}

namespace Valdelio.Grasshopper.Components.Loads.Valdelio.Resources.GH.Model
{
    /// <summary>
    /// The model input's name and nickname, reached from the viewer in the same way as the Loads
    /// texts.
    /// </summary>
    internal static class Model
    {
        public static string ModelName => "Model";
        public static string ModelNickName => "M";
    }
}
