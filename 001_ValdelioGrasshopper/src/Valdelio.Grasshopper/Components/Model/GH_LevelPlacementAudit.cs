/*
 * Checks a list of geometry assignments for nodes that do not sit on level heights. The analysis
 * is delegated to LevelPlacementAudit.Analyze, and its result is formatted into a height table,
 * the offending assignments, their maximum offsets and a one-line report. The tolerance comes from
 * an optional input when one is supplied and non-negative, and otherwise from a value stored on
 * the component. That stored value is edited through a context-menu dialog and saved and loaded
 * with the definition by Write and Read. A change made in the dialog expires the solution so the
 * audit runs again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Valdelio.Core.Diagnostics;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;

namespace Valdelio.Grasshopper.Components.Model;

/// <summary>Geometry diagnostic – nodes placed off the level heights.</summary>
public sealed class GH_LevelPlacementAudit : GH_ValdelioComponent
{
    private int _indexInGeometry;
    private int _indexInTolerance;
    /// <summary>
    /// The offsets output and the offset values output are parallel lists: item i of one matches
    /// item i of the other.
    /// </summary>
    private int _indexOutHeights;
    private int _indexOutOffsets;
    private int _indexOutOffsetValues;
    private int _indexOutReport;

    /// <summary>
    /// The stored tolerance is 0 for a new component and kept non-negative by the dialog handler.
    /// Only a value above 0 is shown as an explicit tolerance in the menu and the report.
    /// </summary>
    private double _tolerance;

    public GH_LevelPlacementAudit()
        : base(
            StringTable.LookupString812(),
            StringTable.LookupString813(),
            StringTable.LookupString814(),
            StringTable.CachedText625())
    {
    }

    public override Guid ComponentGuid => new(StringTable.LookupString815());

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.LookupString816());

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        _indexInGeometry = pManager.AddGenericParameter(
            StringTable.LookupString817(),
            StringTable.CachedText496(),
            StringTable.LookupString818(),
            GH_ParamAccess.list);

        _indexInTolerance = pManager.AddNumberParameter(
            StringTable.LookupString819(),
            StringTable.CachedText685(),
            StringTable.LookupString820(),
            GH_ParamAccess.item);

        // The input is optional so that the stored tolerance applies when nothing is connected.
        pManager[_indexInTolerance].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        _indexOutHeights = pManager.AddTextParameter(
            StringTable.LookupString821(),
            StringTable.CachedText401(),
            StringTable.LookupString822(),
            GH_ParamAccess.list);

        _indexOutOffsets = pManager.AddGenericParameter(
            StringTable.LookupString823(),
            StringTable.CachedText496(),
            StringTable.LookupString824(),
            GH_ParamAccess.list);

        _indexOutOffsetValues = pManager.AddNumberParameter(
            StringTable.CachedText473(),
            StringTable.CachedText468(),
            StringTable.LookupString825(),
            GH_ParamAccess.list);

        _indexOutReport = pManager.AddTextParameter(
            StringTable.LookupString826(),
            StringTable.LookupString827(),
            StringTable.LookupString828(),
            GH_ParamAccess.item);
    }

    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    {
        // The menu label shows the stored value formatted with the invariant culture, or a fixed
        // text when the tolerance is 0.
        string current = _tolerance > 0
            ? _tolerance.ToString(StringTable.TextValue123(), CultureInfo.InvariantCulture)
            : StringTable.LookupString829();
        Menu_AppendItem(
            menu,
            StringTable.LookupString830() + current + StringTable.TextValue14(),
            OnEditTolerance);
    }

    public override bool Write(GH_IWriter writer)
    {
        // The key must match the one Read looks up. The tolerance is written before the base
        // component's data.
        writer.SetDouble(StringTable.LookupString831(), _tolerance);
        return base.Write(writer);
    }

    public override bool Read(GH_IReader reader)
    {
        double value = 0.0;
        // A definition saved without this key leaves the field at its current value instead of
        // resetting it.
        if (reader.TryGetDouble(StringTable.LookupString831(), ref value))
        {
            _tolerance = value;
        }

        return base.Read(reader);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        var inputs = new List<IGH_Goo>();
        if (!da.GetDataList(_indexInGeometry, inputs) || inputs.Count == 0)
        {
            return;
        }

        // Inputs that are not geometry assignments become null rather than being dropped. This
        // keeps positions in the list aligned with the input list, so the Index values in
        // result.Offsets can look items up directly.
        var geometry = inputs.Select(goo => (goo as GH_GeometryAssignment)?.Value).ToList();
        // An error is raised only when no input item is a geometry assignment; a mix of valid and
        // invalid items goes on to the analysis.
        if (geometry.All(item => item == null))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.LookupString832());
            return;
        }

        double tolerance = _tolerance;
        double inputTolerance = 0.0;
        // A connected negative value is ignored. For example, with a stored tolerance of 2 and an
        // input of -1 the audit uses 2, while an input of 0 overrides it to 0.
        if (da.GetData(_indexInTolerance, ref inputTolerance) && inputTolerance >= 0)
        {
            tolerance = inputTolerance;
        }

        LevelPlacementAudit.Result result = LevelPlacementAudit.Analyze(geometry, 0.0, tolerance);

        // The first row of the text table is a header. Each later row holds a height, its levels
        // (or a fixed text when it has none), the node count, and a marker when the row is a level
        // height.
        var heightTable = new List<string> { StringTable.LookupString833() };
        heightTable.AddRange(result.Table.Select(row =>
        {
            string levels = row.Levels.Count > 0
                ? string.Join(StringTable.TextValue226(), row.Levels)
                : StringTable.CachedText696();
            string marker = row.IsLevelHeight ? StringTable.LevelMatchMarker() : StringTable.TextValue62();
            return $"{row.Height.ToString(StringTable.TextValue123(), CultureInfo.InvariantCulture)}{StringTable.TextValue253()}{levels}{StringTable.TextValue253()}{row.NodeCount}{marker}";
        }));

        // Each offset entry points back into the geometry list by its index and yields one output
        // assignment. Its maximum offset goes into the parallel list below.
        var offsets = result.Offsets
            .Select(item => new GH_GeometryAssignment(geometry[item.Index]) as IGH_Goo)
            .ToList();
        var offsetValues = result.Offsets.Select(item => item.MaxOffset).ToList();

        da.SetDataList(_indexOutHeights, heightTable);
        da.SetDataList(_indexOutOffsets, offsets);
        da.SetDataList(_indexOutOffsetValues, offsetValues);
        // The tolerance part of the report depends on whether the effective tolerance, which may
        // have come from the input, is above 0.
        da.SetData(
            _indexOutReport,
            $"{result.TotalNodes}{StringTable.LookupString834()}{result.Levels.Count}{StringTable.LookupString835()}" +
            $"{result.TaggedGeometryCount}{StringTable.LookupString836()}{result.Offsets.Count}{StringTable.LookupString837()}" +
            (tolerance > 0 ? StringTable.LookupString839() + tolerance.ToString(StringTable.TextValue123(), CultureInfo.InvariantCulture) + StringTable.LookupString840() : StringTable.LookupString838()));
        Message = result.Offsets.Count > 0
            ? $"{result.Offsets.Count}{StringTable.LookupString842()}"
            : StringTable.LookupString841();
    }

    private void OnEditTolerance(object sender, EventArgs e)
    {
        double current = _tolerance;
        bool accepted = Rhino.UI.Dialogs.ShowNumberBox(
            StringTable.LookupString812(),
            StringTable.LookupString843(),
            ref current);

        // A cancelled dialog or a negative number leaves the stored tolerance unchanged.
        // ExpireSolution(true) schedules a new solve, so an accepted change takes effect at once.
        if (accepted && current >= 0)
        {
            _tolerance = current;
            ExpireSolution(true);
        }
    }
}
