using Valdelio.Core.Loads;
using Valdelio.Grasshopper.Types;

using Localization;

namespace Valdelio.Grasshopper.Helpers;

/// <summary>
/// Shared helpers for reading a load case input in GH components.
/// </summary>
internal static class LoadCaseParameterHelper
{
    /// <summary>Standard description of a load case input.</summary>
    public const string LoadCaseDescription = "Load case, or a name string that is translated to one (nature inferred from common naming). Examples: D/DL/G/SW → Dead, SDL → Superimposed dead, L/LL/Q → Live, LR → Roof live, W → Wind, E/EQ → Seismic, S → Snow, R → Rain, T → Thermal, P/PT → Prestress, H → Soil, F → Water.";

    /// <summary>
    /// Read a <see cref="LoadCase"/> from a GH data access slot, falling
    /// back to a default load case when the slot is unwired, null, or invalid.
    /// </summary>
    public static LoadCase GetLoadCase(global::Grasshopper.Kernel.IGH_DataAccess da, int index)
    {
        GH_LoadCase? gh = null;
        // The null and IsValid checks only run after GetData has filled gh, so an unwired slot, a
        // null item or an invalid wrapper all fall through to the default.
        if (da.GetData(index, ref gh) && gh != null && gh.IsValid) return gh.Value!;
        // Each call builds a new default Dead, Permanent load case, so callers never share one
        // instance.
        return new LoadCase(StringTable.TextValue122(), LoadNature.Dead, LoadCaseType.Permanent, 0d, StringTable.TextValue62());
    }
}
