/*
 * Creates a LoadPatch for a load case from a projection direction and a distribution chosen in a
 * single dropdown, and outputs it wrapped in GH_Load. The dropdown position is cast straight to
 * LoadPatchDistribution, so the three option strings stand for enum values 0, 1 and 2 in that
 * order. Inputs are read through the LoadCaseInput and ProjectionDirectionInput constants, which
 * must match the registration order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Components.Loads;

/// <summary>
/// Creates a load-case-level load patch with a projection direction and distribution.
/// </summary>
public sealed class GH_LoadPatch : GH_ValdelioDropDownComponent
{
    /// <summary>
    /// Reordering these strings changes which LoadPatchDistribution member each label produces,
    /// because the selected position is cast directly.
    /// </summary>
    private static readonly string[] DistributionOptions = { "uniform projected area", "uniform surface area", "tributary area" };

    /// <summary>
    /// Input positions follow registration order, load case first and direction second;
    /// DistributionDropdown indexes the dropdown lists, not the inputs.
    /// </summary>
    private const int LoadCaseInput = 0;
    private const int ProjectionDirectionInput = 1;
    private const int DistributionDropdown = 0;

    public GH_LoadPatch()
        : base(ComponentStrings.LoadPatchName,
            ComponentStrings.LoadPatchNickname,
            ComponentStrings.LoadPatchDescription,
            ComponentStrings.ValdelioLoadCategory)
    {
    }

    public override Guid ComponentGuid => new(ComponentStrings.LoadPatchGuid);

    protected override Bitmap? Icon =>
        ResourceBitmaps.LoadBitmap(ComponentStrings.LoadPatchIcon) ??
        ResourceBitmaps.LoadBitmap(ComponentStrings.DeadLoadIcon);

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override void InitialiseDropdowns()
    {
        SpacerDescriptions = new List<string>(new[] { ComponentStrings.LoadPatchDistributionName });
        DropDownItems = new List<List<string>>(new[] { DistributionOptions.ToList() });
        SelectedItems = new List<string>(new[] { DistributionOptions[0] });

        IsInitialised = true;
    }

    public override void SetSelected(int dropdownIndex, int itemIndex)
    {
        SelectedItems[dropdownIndex] = DropDownItems[dropdownIndex][itemIndex];
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddGenericParameter(ComponentStrings.LoadCaseParamName,
            ComponentStrings.LoadCaseNickname, ComponentStrings.LoadCaseDescription, GH_ParamAccess.item);
        // The default direction (0,0,-1) points down the global Z axis.
        pManager.AddVectorParameter(ComponentStrings.ProjectionDirectionName,
            ComponentStrings.ProjectionDirectionNickname, ComponentStrings.ProjectionDirectionDescription,
            GH_ParamAccess.item, new Vector3d(0.0, 0.0, -1.0));

        // Only the load case is optional; the direction input has a default instead.
        pManager[LoadCaseInput].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter(ComponentStrings.LoadParamNickname, ComponentStrings.LoadParamName,
            ComponentStrings.LoadParamDescription, GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        LoadCase loadCase = LoadCaseParameterHelper.GetLoadCase(da, LoadCaseInput);

        // Seeded with the same downward vector, so the direction stays (0,0,-1) if GetData yields
        // nothing.
        Vector3d direction = new Vector3d(0.0, 0.0, -1.0);
        da.GetData(ProjectionDirectionInput, ref direction);

        // Selecting "tributary area" gives index 2, which is cast to the LoadPatchDistribution
        // member with value 2.
        var distribution = (LoadPatchDistribution)GetDropdownSelectedIndex(DistributionDropdown);

        // The Rhino Vector3d components are copied into the core Vector3 type.
        var load = new LoadPatch(loadCase,
            new Vector3(direction.X, direction.Y, direction.Z),
            distribution);

        da.SetData(0, new GH_Load(load));
    }

    private int GetDropdownSelectedIndex(int dropdownIndex)
    {
        // Falls back to the first option, "uniform projected area", when the stored selection text
        // is not in the list.
        int dropdownItemIndex = DropDownItems[dropdownIndex].IndexOf(SelectedItems[dropdownIndex]);

        return dropdownItemIndex < 0 ? 0 : dropdownItemIndex;
    }
}
