using Localization;

namespace Valdelio.Grasshopper.Components.Properties;

/// <summary>Sub-category names of the property components.</summary>
internal static class SubCategoryName
{
    /// <summary>The element-property sub-category, where the beam, shell and solid components sit.</summary>
    public static string ElementProperties() => StringTable.CachedText456();
}
