/*
 * Grasshopper component that turns one or more analysis results into a beam design report and
 * exposes its per-member rows as outputs. SolveInstance discards null or incomplete inputs and
 * builds the report from the first item's model and units, together with every labelled result. It
 * then filters rows to any requested element ids and, when enabled, sorts them by utilisation. The
 * model, results, units and ids of the last successful solve are cached so the context menu can
 * export a PDF later. The sort flag and preview height are changed from the menu and persisted
 * through Write and Read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valdelio.Core.Analysis;
using Valdelio.Core.Reporting;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Grasshopper.Kernel;
using Rhino.UI;

namespace Valdelio.Grasshopper.Components.Analysis;

/// <summary>
/// Grasshopper preview and export surface for member-wise beam design. Accepts
/// one or more analysis results, then exposes the design report as functional GH
/// outputs for governing checks, governing cases, utilisation and failing members.
/// </summary>
public sealed class GH_BeamDesignBoard : GH_ValdelioComponent
{
    /// <summary>
    /// Parameter indices are assigned during registration and reused by SolveInstance, so each one
    /// must match the order its parameter was added.
    /// </summary>
    private int _inResultsParameter;
    private int _inElementIdsParameter;
    private int _outElementIdsParameter;
    private int _outUtilisationsParameter;
    private int _outGoverningParameter;
    private int _outCaseParameter;
    private int _outFailingElementsParameter;
    /// <summary>
    /// Element ids exactly as last entered, duplicates included; an empty list selects every member
    /// for both the export label and the PDF selection.
    /// </summary>
    private List<int> _elementIds = new();
    /// <summary>
    /// Rows after filtering and sorting; reset to empty at the start of each solve, so a solve with
    /// no usable input leaves nothing on display.
    /// </summary>
    private IReadOnlyList<MemberDesignResult> _rows = Array.Empty<MemberDesignResult>();
    private bool _sortByUtilisation = true;
    /// <summary>
    /// Preview height passed to the custom attributes; the menu editor never stores less than 120.
    /// </summary>
    private double _maxHeight = 320;
    /// <summary>
    /// Snapshot from the last successful solve, used only by ExportDesignPdf; an early-returning
    /// solve leaves it in place but clears Report, which disables the export item.
    /// </summary>
    private StructuralModel? _sourceModel;
    private List<(string Label, AnalysisResult Result)>? _sourceResults;
    private SolverUnits _sourceSolverUnits;

    public BeamDesignReport? Report { get; private set; }
    public IReadOnlyList<MemberDesignResult> Rows => _rows;
    /// <summary>
    /// True only when filtering leaves exactly one row.
    /// </summary>
    public bool SingleMember => Rows.Count == 1;
    public bool SortByUtilisation
    {
        get => _sortByUtilisation;
        private set => _sortByUtilisation = value;
    }
    public double MaxHeight
    {
        get => _maxHeight;
        private set => _maxHeight = value;
    }

    public GH_BeamDesignBoard()
        : base(RhinoString.BeamDesignBoard,
            RhinoString.BeamDesignBoard,
            RhinoString.AnalysisDescription,
            RhinoString.AnalysisSubCategory)
    {
    }

    public override Guid ComponentGuid => new(RhinoString.BeamDesignBoardGUID);
    protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap("AutodeskDynamoValdelio_Icon_per_Component_Analysis_EC3_64x64");

    public override GH_Exposure Exposure =>
        GH_Exposure.primary | GH_Exposure.obscure | GH_Exposure.hidden;

    public override void CreateAttributes()
    {
        m_attributes = new BeamDesignBoardAttributes(this);
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        _inResultsParameter = pManager.AddGenericParameter(
            RhinoString.InputNicknameAnalysisResult,
            RhinoString.InputNicknameAnalysisResult,
            RhinoString.InputDescriptionAnalysisResult,
            GH_ParamAccess.list);
        _inElementIdsParameter = pManager.AddIntegerParameter(
            RhinoString.InputNicknameElementIds,
            RhinoString.InputNicknameElementIds,
            RhinoString.InputDescriptionBeamDesignBoardElementIds,
            GH_ParamAccess.list);
        // Optional input; with no ids, every member in the report is kept.
        pManager[_inElementIdsParameter].Optional = true;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        _outElementIdsParameter = pManager.AddIntegerParameter(
            RhinoString.OutputNicknameElementIds,
            RhinoString.OutputNicknameElementIds,
            RhinoString.OutputDescriptionBeamDesignBoardElementIds,
            GH_ParamAccess.list);
        _outUtilisationsParameter = pManager.AddNumberParameter(
            RhinoString.OutputNicknameUtilisations,
            RhinoString.OutputNicknameUtilisations,
            RhinoString.OutputDescriptionBeamDesignBoardUtilisations,
            GH_ParamAccess.list);
        _outGoverningParameter = pManager.AddTextParameter(
            RhinoString.OutputNicknameGoverningSummary,
            RhinoString.OutputNicknameGoverningSummary,
            RhinoString.OutputDescriptionBeamDesignBoardGoverningSummary,
            GH_ParamAccess.list);
        _outCaseParameter = pManager.AddTextParameter(
            RhinoString.OutputNicknameGoverningCase,
            RhinoString.OutputNicknameGoverningCase,
            RhinoString.OutputDescriptionBeamDesignBoardGoverningCase,
            GH_ParamAccess.list);
        _outFailingElementsParameter = pManager.AddIntegerParameter(
            RhinoString.OutputNicknameFailedElements,
            RhinoString.OutputNicknameFailedElements,
            RhinoString.OutputDescriptionBeamDesignBoardFailedElements,
            GH_ParamAccess.list);
    }

    protected override void AppendAdditionalComponentMenuItems(
        System.Windows.Forms.ToolStripDropDown menu)
    {
        base.AppendAdditionalComponentMenuItems(menu);
        // The item's check mark reflects the current SortByUtilisation value.
        Menu_AppendItem(menu, RhinoString.BeamDesignBoardSortByUtilisation,
            (_, _) => ToggleSortByUtilisation(), true, SortByUtilisation);
        Menu_AppendItem(menu, $"Preview max height: {MaxHeight:0}…",
            (_, _) => EditMaxHeight());
        Menu_AppendSeparator(menu);
        // Label chosen by id count, for example [7] gives "member 7", [3, 5] gives "2 members" and
        // an empty list gives the all-members label.
        var exportLabel = _elementIds.Count switch
        {
            1 => $"Export selected design report (PDF, member {_elementIds[0]})…",
            > 1 => $"Export selected design report (PDF, {_elementIds.Count} members)…",
            _ => "Export all beam design report (PDF)…"
        };
        // Enabled only when a model is cached and Report has members; a null Report makes the
        // comparison false.
        Menu_AppendItem(menu, exportLabel, (_, _) => ExportDesignPdf(),
            _sourceModel != null && Report?.Count > 0);
    }

    private void ExportDesignPdf()
    {
        if (_sourceModel == null || _sourceResults == null) return;
        try
        {
            // A blank model name falls back to the component name for the suggested file stem.
            var stem = string.IsNullOrWhiteSpace(_sourceModel.Name)
                ? RhinoString.BeamDesignBoard
                : _sourceModel.Name;
            using var dlg = new System.Windows.Forms.SaveFileDialog
            {
                Filter = RhinoString.BeamDesignPdfFilter,
                FileName = stem + RhinoString.BeamDesignPdfExtension,
            };
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            // An empty id list is passed as a null selection, matching the all-members menu label.
            HashSet<int>? selection = _elementIds.Count > 0
                ? new HashSet<int>(_elementIds)
                : null;
            // The PDF is rebuilt from the cached inputs rather than from Report, so it reflects
            // the last successful solve.
            byte[] bytes = BeamDesignPdf.Build(
                _sourceModel,
                _sourceResults,
                _sourceSolverUnits,
                null,
                selection);
            File.WriteAllBytes(dlg.FileName, bytes);
        }
        catch (Exception ex)
        {
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Error,
                $"{RhinoString.BeamDesignPdfExportFailed}{ex.Message}");
        }
    }

    private void ToggleSortByUtilisation()
    {
        // The undo event is recorded before the flag flips, so undo restores the previous
        // ordering.
        RecordUndoEvent(RhinoString.BeamDesignBoardSortByUtilisation);
        SortByUtilisation = !SortByUtilisation;
        // A full recompute is needed because sorting changes the order of every output list.
        ExpireSolution(recompute: true);
    }

    private void EditMaxHeight()
    {
        // Height affects only layout, so unlike sorting no re-solve follows, just a layout expiry
        // and canvas redraw.
        var maxHeight = MaxHeight;
        if (!Dialogs.ShowNumberBox(RhinoString.BeamDesignBoard,
            RhinoString.BeamDesignBoardHeightDialogPrompt, ref maxHeight))
        {
            return;
        }
        RecordUndoEvent(RhinoString.BeamDesignBoardHeightDialogPrompt);
        // Values below 120 are raised to 120, for example 80 becomes 120 while 400 is kept.
        MaxHeight = Math.Max(120, maxHeight);
        Attributes?.ExpireLayout();
        global::Grasshopper.Instances.RedrawCanvas();
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        // Clearing state first keeps outputs from a previous solve from surviving an early return.
        Report = null;
        _rows = Array.Empty<MemberDesignResult>();
        Message = null;
        var acceptedResults = new List<GH_AnalysisResult>();
        da.GetDataList(_inResultsParameter, acceptedResults);
        // Items with a null wrapper, value, result or model are dropped before any are used.
        var resultItems = acceptedResults.Where(a =>
            a?.Value?.Result is not null && a.Value.Model is not null).ToList();
        if (resultItems.Count == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                RhinoString.BeamDesignBoardNoResults);
            Attributes?.ExpireLayout();
            return;
        }

        // Only the first item supplies the model and units; with three inputs, the report still
        // receives three labelled results against that one model.
        var model = resultItems[0].Value.Model;
        var namedResults = resultItems.Select(a => (a.Value.Label, a.Value.Result)).ToList();
        var units = resultItems[0].Value.Units;
        var report = BeamDesignReport.Build(model, namedResults, null, units);
        var inputIds = new List<int>();
        da.GetDataList(_inElementIdsParameter, inputIds);
        // The set removes duplicates, so [4, 4, 9] keeps members 4 and 9; ids with no matching
        // member are ignored.
        var requestedIds = new HashSet<int>(inputIds);
        IEnumerable<MemberDesignResult> rows = report.Members;
        if (requestedIds.Count > 0)
        {
            rows = rows.Where(a => requestedIds.Contains(a.ElementId));
        }
        if (SortByUtilisation)
        {
            // OrderByDescending is stable, so rows with equal utilisation keep report order;
            // without sorting, report order is kept throughout.
            rows = rows.OrderByDescending(a => a.OverallUtilisation);
        }

        // Materialised once so every output enumerates the same rows in the same order.
        var orderedRows = rows.ToList();
        // The export snapshot is updated only here, after a report has been built.
        _sourceModel = model;
        _sourceResults = namedResults;
        _sourceSolverUnits = units;
        _elementIds = inputIds.ToList();
        Report = report;
        _rows = orderedRows;
        // Examples: no rows gives the no-rows text, one row shows its element id, and five rows
        // show "5" plus the results suffix.
        Message = orderedRows.Count switch
        {
            0 => RhinoString.BeamDesignBoardNoRows,
            1 => $"{RhinoString.BeamDesignBoardSelectedMember}{orderedRows[0].ElementId}",
            _ => $"{orderedRows.Count}" + RhinoString.BeamDesignBoardResultsSuffix
        };
        // The first four outputs are parallel lists indexed by row; the failing list below is a
        // shorter subset.
        da.SetDataList(_outElementIdsParameter, orderedRows.Select(a => a.ElementId));
        da.SetDataList(_outUtilisationsParameter,
            orderedRows.Select(a => a.OverallUtilisation));
        da.SetDataList(_outGoverningParameter,
            orderedRows.Select(a => a.OverallGoverning));
        da.SetDataList(_outCaseParameter, orderedRows.Select(a => a.GoverningCase));
        // Members with OverallOk false are listed in the same order as the rows above.
        da.SetDataList(_outFailingElementsParameter,
            orderedRows.Where(a => !a.OverallOk).Select(a => a.ElementId));
        var failing = orderedRows.Count(a => !a.OverallOk);
        // The warning counts the same failing rows sent to the last output.
        if (failing > 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                $"{failing} member(s) exceed utilisation 1.0.");
        }
        // Rows changed, so the attribute layout is expired and the canvas redrawn.
        Attributes?.ExpireLayout();
        global::Grasshopper.Instances.RedrawCanvas();
    }

    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        // These keys must match those read in Read, or saved settings will not load back.
        writer.SetBoolean(RhinoString.BeamDesignBoardSortByUtilisation, SortByUtilisation);
        writer.SetDouble("BeamDesignBoardMaxHeight", MaxHeight);
        return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        var sort = SortByUtilisation;
        // When a key is absent the current value is kept, so files saved without these settings
        // open with the defaults.
        if (reader.TryGetBoolean(RhinoString.BeamDesignBoardSortByUtilisation, ref sort))
        {
            SortByUtilisation = sort;
        }
        var height = MaxHeight;
        if (reader.TryGetDouble("BeamDesignBoardMaxHeight", ref height))
        {
            MaxHeight = height;
        }
        return base.Read(reader);
    }
}
