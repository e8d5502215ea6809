/*
 * Creates a LoadCase from a required name, a factor, an optional tagged partial factor text and
 * two dropdowns whose selected positions are cast to the LoadNature and LoadCaseType enums. The
 * dropdown option lists come from Enum.GetNames, so they follow the enum definitions. Inputs and
 * the output are addressed by the fixed positions 0 to 2, which must stay in step with the
 * registration order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Valdelio.Core.Loads;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;

namespace Valdelio.Grasshopper.Components.Loads;

/// <summary>
/// Creates a Valdelio <see cref="LoadCase"/> with dropdown controls for semantic load category/type.
/// </summary>
public sealed class GH_LoadCaseComponent : GH_ValdelioDropDownComponent
{
    /// <summary>
    /// Enum.GetNames lists names in order of their underlying values, so the cast in SolveInstance
    /// yields the right member only while each enum's values run 0, 1, 2 and so on without gaps.
    /// </summary>
    private static readonly string[] LoadNatureOptions = Enum.GetNames(typeof(LoadNature));
    private static readonly string[] LoadCaseTypeOptions = Enum.GetNames(typeof(LoadCaseType));

    private const int LoadNatureDropdown = 0;
    private const int LoadCaseTypeDropdown = 1;

    public GH_LoadCaseComponent()
        : base(ComponentStrings.LoadCaseParamName,
            ComponentStrings.LoadCaseNickname,
            ComponentStrings.LoadCaseComponentDescription,
            ComponentStrings.ValdelioLoadCategory)
    {
    }

    public override Guid ComponentGuid => new(ComponentStrings.LoadCaseComponentGuid);
    protected override Bitmap? Icon => ResourceBitmaps.LoadBitmap(ComponentStrings.LoadCaseComponentIcon);
    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    protected override void InitialiseDropdowns()
    {
        // The first dropdown is nature and the second is type, matching LoadNatureDropdown and
        // LoadCaseTypeDropdown; both start on the first enum name.
        SpacerDescriptions = new List<string>(new[] { ComponentStrings.LoadNatureName, ComponentStrings.LoadCaseTypeName });
        DropDownItems = new List<List<string>>(new[] { LoadNatureOptions.ToList(), LoadCaseTypeOptions.ToList() });
        SelectedItems = new List<string>(new[] { LoadNatureOptions[0], LoadCaseTypeOptions[0] });

        IsInitialised = true;
    }

    public override void SetSelected(int dropdownIndex, int itemIndex)
    {
        SelectedItems[dropdownIndex] = DropDownItems[dropdownIndex][itemIndex];
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddTextParameter(ComponentStrings.Name, ComponentStrings.Name,
            "Name of the load case.", GH_ParamAccess.item);
        pManager.AddNumberParameter(ComponentStrings.FactorName, ComponentStrings.FactorName,
            "Multiplication factor of the load case (used by combinations).",
            GH_ParamAccess.item, 0.0);
        pManager.AddTextParameter(ComponentStrings.TaggedPartialFactorName,
            ComponentStrings.TaggedPartialFactorName,
            "Tagged partial factor — eg γ2024.11 (G) or γ2014.10-vsd (Q).",
            GH_ParamAccess.item, string.Empty);
        // Position 2 is the tagged partial factor; the name input stays required.
        pManager[2].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter(ComponentStrings.LoadCaseParamName, ComponentStrings.LoadCaseNickname,
            ComponentStrings.LoadCaseOutputDescription, GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        // These seeds are the values used when the factor or tag inputs yield nothing: a factor of
        // 0.0 and an empty tag.
        string name = string.Empty;
        string taggedFactor = string.Empty;
        double factor = 0.0;

        // A missing, empty or whitespace-only name stops the solve with a warning and no output; a
        // name of "  " is rejected.
        if (!da.GetData(0, ref name) || string.IsNullOrWhiteSpace(name))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Load case name is required.");
            return;
        }

        da.GetData(1, ref factor);
        da.GetData(2, ref taggedFactor);

        // With the second nature option selected, index 1 is cast to the LoadNature member whose
        // value is 1.
        var loadCase = new LoadCase(
            name,
            (LoadNature)GetDropdownSelectedIndex(LoadNatureDropdown),
            (LoadCaseType)GetDropdownSelectedIndex(LoadCaseTypeDropdown),
            factor,
            taggedFactor);

        da.SetData(0, new GH_LoadCase(loadCase));
    }

    private int GetDropdownSelectedIndex(int dropdownIndex)
    {
        // Unknown selection text falls back to 0, the first enum name.
        int index = DropDownItems[dropdownIndex].IndexOf(SelectedItems[dropdownIndex]);

        return index < 0 ? 0 : index;
    }
}
