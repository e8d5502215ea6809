/*
 * Collects the display texts of the analytical-model component and its parameters, as nested
 * classes that each hold a name, a nickname and a description. Several class names don't match the
 * parameter they describe: Arc holds the column-axes texts, Beam the beam axes, Depth the
 * thickness, Support the element names, Offset the plan tolerance and SearchTolerance the level
 * tolerance.
 */
namespace Valdelio.Grasshopper.Metadata
{
    /// <summary>Texts of the analytical-model component and its parameters.</summary>
    internal static class ComponentMetadata
    {
        internal static class AnalyticalModel
        {
            public static string Name => "Analytical Model";
            public static string Nickname => "AnaModel";
            public static string Description => "Builds the structural analysis model from a Valdelio model of solids: wall and slab mid-surfaces, column and beam axes, joined at the slab levels into one model of shells and beams. Outputs the assembled model, the wall and slab areas, the column and beam axes, the thicknesses, the element names and the build log.";
            public static string RibbonCategory => "Analysis";
            public static string Guid => "7be5819e-c294-44a4-882c-f7590685b7c8";
        }

        internal static class Model
        {
            public static string Name => "Model";
            public static string Nickname => "M";
            public static string Description => "Valdelio model";
        }

        internal static class SearchTolerance
        {
            public static string Name => "Level Tolerance";
            public static string Nickname => "LT";
            /// <summary>
            /// This is the vertical tolerance. Its description gives the unit as millimetres and
            /// the default as 500, the same as the plan tolerance.
            /// </summary>
            public static string Description => "Vertical distance (mm) within which element ends are joined to a slab level. Default 500.";
        }

        internal static class Offset
        {
            public static string Name => "Plan Tolerance";
            public static string Nickname => "PT";
            public static string Description => "Horizontal distance (mm) within which walls, columns and beams are joined in plan. Default 500.";
        }

        internal static class BuildReinforcement
        {
            public static string Name => "Reinforcement";
            public static string Nickname => "R";
            /// <summary>
            /// When this is switched on, bars lying inside an element add to that element's mass.
            /// </summary>
            public static string Description => "Count the reinforcement bars among the solids into the mass of the elements they lie in. Default off.";
        }

        internal static class AreaGeometry
        {
            public static string Name => "Area Geometry";
            public static string Nickname => "A";
            /// <summary>
            /// One description serves two outputs: walls come first and slabs second.
            /// </summary>
            public static string Description => "Mid-surfaces of the walls (first output) and of the slabs (second output)";
        }

        internal static class Arc
        {
            public static string Name => "Column Axes";
            public static string Nickname => "CA";
            public static string Description => "Axes of the columns";
        }

        internal static class Beam
        {
            public static string Name => "Beam Axes";
            public static string Nickname => "BA";
            public static string Description => "Axes of the beams";
        }

        internal static class Depth
        {
            public static string Name => "Thickness";
            public static string Nickname => "t";
            /// <summary>
            /// One thickness is given per wall and slab, in millimetres.
            /// </summary>
            public static string Description => "Thickness of each wall and slab (mm)";
        }

        internal static class Support
        {
            public static string Name => "Names";
            public static string Nickname => "N";
            /// <summary>
            /// One name is given per wall and slab.
            /// </summary>
            public static string Description => "Name of each wall and slab";
        }

        internal static class Log
        {
            public static string Name => "Log";
            public static string Nickname => "L";
            public static string Description => "Messages of the build and of the assembly";
        }
    }
}
