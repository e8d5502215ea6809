/*
 * Builds a LineLoad for a load case from start and end load vectors, start and end positions and a
 * local-or-global axes choice, and outputs it wrapped in GH_Load. The axes choice comes from a
 * single dropdown, and ReadDropdownOverride is handed the integer axes input and that dropdown
 * before the selection is read. A right-click menu sets the display division count held in
 * _displayDivisions. That count is recorded for undo, triggers a recompute when changed, and is
 * saved and restored through Write and Read so it stays with the document.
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
/// Creates a load-case-level distributed line load.
/// </summary>
public sealed class GH_LineLoad : GH_ValdelioDropDownComponent
{
    /// <summary>
    /// Order matters: SolveInstance maps index 0 to LoadAxes.Local and any other index to
    /// LoadAxes.Global.
    /// </summary>
    private static readonly string[] LoadAxesOptions = { "local", "global" };

    /// <summary>Discrete subdivision counts the component offers as display options.</summary>
    private static readonly int[] DivisionOptions = { 1, 2, 4, 8, 16, 32 };

    /// <summary>
    /// Position of the axes dropdown in DropDownItems and SelectedItems; it is the only dropdown
    /// here.
    /// </summary>
    private const int LoadAxesDropdown = 0;

    private int _forLoadCase;
    private int _forStartLoad;
    private int _forEndLoad;
    private int _forLoadAxes;
    private int _forStartPosition;
    private int _forEndPosition;

    /// <summary>Number of display divisions; defaults to 1.</summary>
    private int _displayDivisions = 1;

    public GH_LineLoad()
        : base(ComponentStrings.LineLoadName,
            ComponentStrings.LineLoadNickname,
            ComponentStrings.LineLoadDescription,
            ComponentStrings.ValdelioLoadCategory)
    {
    }

    public override Guid ComponentGuid => new(ComponentStrings.LineLoadGuid);

    protected override Bitmap? Icon =>
        ResourceBitmaps.LoadBitmap(ComponentStrings.LineLoadIcon) ??
        ResourceBitmaps.LoadBitmap(ComponentStrings.DeadLoadIcon);

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    /// <summary>
    /// SpacerDescriptions, DropDownItems and SelectedItems are parallel lists indexed by dropdown;
    /// the initial selection is "local".
    /// </summary>
    protected override void InitialiseDropdowns()
    {
        SpacerDescriptions = new List<string>(new[] { ComponentStrings.LoadAxesParamName });
        DropDownItems = new List<List<string>>(new[] { LoadAxesOptions.ToList() });
        SelectedItems = new List<string>(new[] { LoadAxesOptions[0] });

        IsInitialised = true;
    }

    /// <summary>
    /// Stores the item text rather than its index; GetDropdownSelectedIndex converts it back by
    /// lookup.
    /// </summary>
    public override void SetSelected(int dropdownIndex, int itemIndex)
    {
        SelectedItems[dropdownIndex] = DropDownItems[dropdownIndex][itemIndex];
    }

    protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {
        base.AppendAdditionalComponentMenuItems(menu);

        // Adds one submenu entry per DivisionOptions value, checked when it equals the current
        // count.
        var divisionsMenu = Menu_AppendItem(menu, ComponentStrings.LineLoadDisplayDivisionsName);

        foreach (var division in DivisionOptions)
        {
            // Each click handler captures its own copy, so it sets the count it was created for.
            int currentDivision = division;
            Menu_AppendItem(divisionsMenu.DropDown, currentDivision.ToString(System.Globalization.CultureInfo.InvariantCulture),
                (_, _) =>
                {
                    // The undo record is taken before the field changes so undo restores the
                    // previous count, and ExpireSolution(true) reruns SolveInstance so the new
                    // count reaches the emitted LineLoad.
                    RecordUndoEvent(ComponentStrings.DisplayDivisionsUndoEvent);
                    _displayDivisions = currentDivision;
                    ExpireSolution(true);
                },
                enabled: true, _displayDivisions == currentDivision);
        }
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        _forLoadCase = pManager.AddGenericParameter(ComponentStrings.LoadCaseParamName,
            ComponentStrings.LoadCaseNickname, ComponentStrings.LoadCaseDescription, GH_ParamAccess.item);
        // The start load defaults to zero; the end load has no default and is optional so it can
        // fall back to the start value.
        _forStartLoad = pManager.AddVectorParameter(ComponentStrings.LoadStart, ComponentStrings.LoadStartNickname,
            ComponentStrings.LoadStartDescription, GH_ParamAccess.item, Vector3d.Zero);
        _forEndLoad = pManager.AddVectorParameter(ComponentStrings.LoadEnd, ComponentStrings.LoadEndNickname,
            ComponentStrings.LoadEndDescription, GH_ParamAccess.item);
        _forStartPosition = pManager.AddNumberParameter(ComponentStrings.StartPositionName,
            ComponentStrings.StartPositionNickname, ComponentStrings.StartPositionDescription,
            GH_ParamAccess.item, 0.0);
        _forEndPosition = pManager.AddNumberParameter(ComponentStrings.EndPositionName,
            ComponentStrings.EndPositionNickname, ComponentStrings.EndPositionDescription,
            GH_ParamAccess.item, 1.0);
        _forLoadAxes = pManager.AddIntegerParameter(ComponentStrings.LoadAxesParamName,
            ComponentStrings.LoadAxesParamNickname, ComponentStrings.LoadAxesParamDescription, GH_ParamAccess.item);

        // Load case, end load and axes may be left unconnected; SolveInstance supplies its own
        // fallbacks for the end load and the axes index.
        pManager[_forLoadCase].Optional = true;
        pManager[_forEndLoad].Optional = true;
        pManager[_forLoadAxes].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter(ComponentStrings.LoadParamNickname, ComponentStrings.LoadParamName,
            ComponentStrings.LoadParamDescription, GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        LoadCase loadCase = LoadCaseParameterHelper.GetLoadCase(da, _forLoadCase);

        Vector3d start = Vector3d.Zero;
        da.GetData(_forStartLoad, ref start);
        // Seeding end with start makes an unconnected end input give a uniform load: a start of
        // (0,0,-5) with no end yields an end of (0,0,-5).
        Vector3d end = start;
        da.GetData(_forEndLoad, ref end);

        // These local defaults mirror the registered defaults of 0.0 and 1.0.
        double startPosition = 0.0;
        double endPosition = 1.0;
        da.GetData(_forStartPosition, ref startPosition);
        da.GetData(_forEndPosition, ref endPosition);

        // Runs before GetDropdownSelectedIndex, so the axes decision sees whatever
        // ReadDropdownOverride does with the integer input.
        ReadDropdownOverride(da, _forLoadAxes, LoadAxesDropdown);
        var axes = GetDropdownSelectedIndex(LoadAxesDropdown) == 0 ? LoadAxes.Local : LoadAxes.Global;

        // Rhino vectors are copied component by component into the core Vector3 type, and Math.Max
        // turns a display count of 0 or a negative value read from a file into 1.
        var load = new LineLoad(loadCase,
            new Vector3(start.X, start.Y, start.Z),
            new Vector3(end.X, end.Y, end.Z),
            startPosition,
            endPosition,
            axes)
        {
            DisplayDivisions = Math.Max(1, _displayDivisions)
        };

        // Written by position 0 because the single output's index is not stored.
        da.SetData(0, new GH_Load(load));
    }

    private int GetDropdownSelectedIndex(int dropdownIndex)
    {
        // Selection text not found in the list, such as one restored with different options, falls
        // back to index 0, which means Local.
        int index = DropDownItems[dropdownIndex].IndexOf(SelectedItems[dropdownIndex]);

        return index < 0 ? 0 : index;
    }

    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        // The count is written before the base data, under the same key that Read looks up.
        writer.SetInt32(ComponentStrings.LineLoadDisplayDivisionsName, _displayDivisions);

        return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        // Starts from the current value so a file without the key keeps the default of 1; any
        // stored integer is accepted here and is clamped only when the load is built.
        int divisions = _displayDivisions;

        if (reader.TryGetInt32(ComponentStrings.LineLoadDisplayDivisionsName, ref divisions))
        {
            _displayDivisions = divisions;
        }

        return base.Read(reader);
    }
}
