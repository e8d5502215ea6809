namespace Valdelio.Grasshopper.Helpers
{
    internal static class Globals
    {
        /// <summary>Ribbon panel (sub-category) of the file connectors.</summary>
        public const string RibbonCategoryName = "Connectors";
    }
}
