/*
 * Holds the display texts of the surface meshing component as read-only properties of the partial
 * Strings class. They cover the names, nicknames and descriptions of its inputs and outputs, its
 * warnings, its status lines and the lines of its report. Each property returns a fixed literal,
 * so reading one has no side effects and always gives the same text. Several of the texts are
 * composite format strings, and callers fill their placeholders through string.Format.
 */
namespace Valdelio.Grasshopper
{
    /// <summary>Texts of components read as properties; these are the surface meshing component's.</summary>
    internal static partial class Strings
    {
        public static string MeshSurfaces_Name => "Mesh Surfaces";
        public static string MeshSurfaces_NickName => "MeshSrf";
        /// <summary>
        /// This description names the sliders that stand in for three unwired inputs. The
        /// Refinement, Regularity and Grading descriptions below repeat that rule, so a change to
        /// it means editing all four texts.
        /// </summary>
        public static string MeshSurfaces_Description => "Meshes surfaces into a quad-dominant (or triangle) mesh, with vertices at the given points and edges along the given curves. It runs in the background; the Refinement, Grading and Regularity sliders on the component apply unless an input is wired.";

        /// <summary>
        /// The inputs follow as Name, NickName and Description triples. The prefixes differ in case
        /// (shared_, inputs_, Inputs_), so callers must use each property name exactly as it
        /// stands.
        /// </summary>
        public static string shared_Surfaces_Name => "Surfaces";
        public static string shared_Surfaces_NickName => "S";
        public static string shared_Surfaces_Description => "Surfaces or breps to mesh, or shell assignments whose geometry is a surface";
        public static string Inputs_Points_Name => "Points";
        public static string Inputs_Points_NickName => "P";
        public static string Inputs_Points_Description => "Points the mesh must have vertices at (optional)";
        public static string shared_Curves_Name => "Curves";
        public static string shared_Curves_NickName => "C";
        public static string shared_Curves_Description => "Curves the mesh edges must follow (optional)";
        public static string inputs_TargetSize_Name => "Target Size";
        public static string inputs_TargetSize_NickName => "L";
        public static string inputs_TargetSize_Description => "Target edge length of the elements";
        public static string inputs_Refinement_Name => "Refinement";
        public static string inputs_Refinement_NickName => "Ref";
        /// <summary>
        /// The ranges 0 to 20, 0 to 1 and 0 to 2 in these descriptions are text only, and nothing
        /// in this class checks a value against them.
        /// </summary>
        public static string inputs_Refinement_Description => "How much finer the mesh gets near points, curves and short edges, from 0 to 20. When nothing is wired in, the value of the slider on the component is used instead.";
        public static string inputs_Regularity_Name => "Regularity";
        public static string Inputs_Regularity_NickName => "Reg";
        public static string Inputs_Regularity_Description => "How regular the element layout is, from 0 to 1. When nothing is wired in, the value of the slider on the component is used instead.";
        public static string inputs_GradeStrength_Name => "Grading";
        public static string Inputs_GradeStrength_NickName => "Grd";
        public static string Inputs_GradeStrength_Description => "How quickly the element size may change from one element to the next, from 0 to 2. When nothing is wired in, the value of the slider on the component is used instead.";
        public static string inputs_Quads_Name => "Quads";
        public static string inputs_Quads_NickName => "Q";
        public static string inputs_Quads_Description => "True for a quad-dominant mesh; false for triangles only";
        public static string inputs_RefineBoundary_Name => "Refine Boundary";
        public static string inputs_RefineBoundary_NickName => "RB";
        public static string inputs_RefineBoundary_Description => "True to refine the mesh along the surface boundaries as along the curves";
        public static string inputs_MaxAspect_Name => "Max Aspect";
        public static string inputs_MaxAspect_NickName => "MA";
        public static string inputs_MaxAspect_Description => "Largest aspect ratio of an element (at least 1.5)";
        public static string inputs_Tolerance_Name => "Tolerance";
        public static string inputs_Tolerance_NickName => "Tol";
        /// <summary>
        /// As the text states the zero rule, a target size of 2 with a document tolerance of 0.01
        /// gives the larger of 0.01 and 2 / 20 = 0.1, which is 0.1.
        /// </summary>
        public static string inputs_Tolerance_Description => "Distance within which points and curves count as lying on a surface; 0 uses the larger of the document tolerance and a twentieth of the target size";

        /// <summary>
        /// The output texts follow, in the same triples as the inputs.
        /// </summary>
        public static string outputs_Mesh_Name => "Meshes";
        public static string outputs_Mesh_NickName => "M";
        public static string outputs_Mesh_Description => "One mesh per input surface";
        public static string outputs_NakedEdges_Name => "Naked Edges";
        public static string Outputs_NakedEdges_NickName => "E";
        public static string Outputs_NakedEdges_Description => "Naked edges of the mesh, joined";
        public static string outputs_Report_Name => "Report";
        public static string Outputs_Report_NickName => "Rep";
        public static string Outputs_Report_Description => "Meshing stage report";

        /// <summary>
        /// These are single-sentence warnings and status texts with no placeholders, so they can be
        /// shown as they are.
        /// </summary>
        public static string common_GooExtractFailed => "An input cannot be read as a surface; it is skipped.";
        public static string common_Succeeded => "none failed";
        public static string meshsurface_InvalidTargetLength => "The target size must be greater than 0.";
        public static string meshsurface_no_valid_surface => "No surface to mesh.";
        public static string meshsurface_FaceGeometryInvalid => "Meshing produced no faces.";
        public static string meshsurface_Status_AssigningMesh => "Splitting the mesh by surface…";
        public static string meshsurface_Status_CheckingEdges => "Collecting naked edges…";
        /// <summary>
        /// The report lines from here on are format strings. Each placeholder index needs an
        /// argument, and string.Format throws FormatException when one is missing; this line needs
        /// two, and BackgroundResult2 and BackgroundResult4 need four.
        /// </summary>
        public static string MeshSurfaces_BackgroundResult1 => "{0} surface faces meshed, {1}";
        public static string meshsurface_Report_Failed => "{0} failed";
        public static string MeshSurfaces_BackgroundResult2 => "{0} vertices, {1} elements ({2} quads, {3} triangles)";
        public static string MeshSurfaces_BackgroundResult3 => "{0} seam curves";
        public static string MeshSurfaces_BackgroundResult4 => "Target size {0}, refinement {1}, grading {2}, regularity {3}";
        public static string MeshSurfaces_BackgroundResult5 => "Stage timings:";
        /// <summary>
        /// {0} takes the value as given, with no format, so any fraction of a millisecond is
        /// printed in full.
        /// </summary>
        public static string meshsurface_Report_SplitBySurface => "Split by surface: {0} ms";
        public static string meshsurface_Report_FindOpenEdges => "Naked edges: {0} ms";
        /// <summary>
        /// {0:0} rounds to whole milliseconds, so 12.6 prints as 13.
        /// </summary>
        public static string meshsurface_Report_Total => "Total: {0:0} ms";
        /// <summary>
        /// {1:0} rounds the time the same way, while {0} is the element count as passed: 850 and
        /// 412.4 print as "850 elements in 412 ms".
        /// </summary>
        public static string meshsurface_Status_MeshesWithStages => "{0} elements in {1:0} ms";
    }
}
