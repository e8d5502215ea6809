namespace Valdelio.Grasshopper.Properties
{
    /// <summary>Sub-category of the surface meshing components.</summary>
    internal static class PluginInfo
    {
        /// <summary>
        /// This is the sub-category name for the meshing components; every one of them must use
        /// this exact text to be grouped together.
        /// </summary>
        public const string ParametricQuadMeshingCategory = "Meshing";
    }
}
