namespace Valdelio.Grasshopper.Utils;

/// <summary>
/// Sub-categories of the Valdelio tab that components are listed under.
/// </summary>
internal static class GH_ComponentCategories
{
    /// <summary>The loads panel: loads, load cases and combinations, supports.</summary>
    public const string Loads = "Loads";
}
