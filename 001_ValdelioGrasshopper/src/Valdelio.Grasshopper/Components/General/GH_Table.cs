using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Grasshopper.Kernel;
using Localization;
using SystemDrawing = System.Drawing;

namespace Valdelio.Grasshopper.Components.General;

/// <summary>
/// Shows text data as a table on the canvas (see <see cref="TableComponentAttributes"/>): each
/// branch of the data is one row, with optional headers and the first column as row titles.
/// </summary>
public sealed class GH_Table : GH_ValdelioComponent
{
    private int _headersInIndex;
    private int _dataInIndex;
    private int _titlesInIndex;

    private readonly List<string[]> _rows = new();
    private string[] _headers = Array.Empty<string>();

    public GH_Table()
        : base(StringTable.TableName(),
               StringTable.TableNickname(),
               StringTable.TableDescription(),
               StringTable.ValdelioCategory())
    {
    }

    public override Guid ComponentGuid => new(StringTable.TableGuid());
    protected override SystemDrawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.TableIcon());

    /// <summary>Number of columns: the longest row or the header count, whichever is larger.</summary>
    public int ColumnCount { get; private set; }

    /// <summary>Column headers, one per column; empty when none are given.</summary>
    public string[] Headers => _headers;

    /// <summary>Whether the first column is drawn as row titles.</summary>
    public bool FirstColumnTitles { get; private set; }

    /// <summary>The rows, each with one cell per column.</summary>
    public IReadOnlyList<string[]> Rows => _rows;

    /// <summary>Largest width and height of the table on the canvas; beyond them it scrolls.</summary>
    public double MaxWidth => 480;
    public double MaxHeight => 320;

    public override void CreateAttributes()
    {
        m_attributes = new TableComponentAttributes(this);
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        _headersInIndex = pManager.AddTextParameter(StringTable.TableHeadersName(),
                                                    StringTable.TableHeadersNickname(),
                                                    StringTable.TableHeadersDescription(),
                                                    GH_ParamAccess.list);
        _dataInIndex = pManager.AddTextParameter(StringTable.TableDataName(),
                                                 StringTable.CachedText685(),
                                                 StringTable.TableDataDescription(),
                                                 GH_ParamAccess.list);
        _titlesInIndex = pManager.AddBooleanParameter(StringTable.TableTitlesName(),
                                                      StringTable.TableTitlesNickname(),
                                                      StringTable.TableTitlesDescription(),
                                                      GH_ParamAccess.item, false);
        pManager[_headersInIndex].Optional = true;
        pManager[_dataInIndex].Optional = true;
        pManager[_titlesInIndex].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        // The table is shown on the canvas only.
    }

    /// <summary>
    /// SolveInstance appends one row per branch, so rows, headers and the column count are reset
    /// once before each whole solution.
    /// </summary>
    protected override void BeforeSolveInstance()
    {
        _rows.Clear();
        _headers = Array.Empty<string>();
        ColumnCount = 0;
    }

    // Each data branch arrives in its own solve and becomes one row.
    protected override void SolveInstance(IGH_DataAccess da)
    {
        // Headers and the titles flag are read again on every branch, and the last branch's values
        // win.
        var headers = new List<string>();
        da.GetDataList(_headersInIndex, headers);
        _headers = headers.ToArray();

        bool titles = false;
        da.GetData(_titlesInIndex, ref titles);
        FirstColumnTitles = titles;

        var cells = new List<string>();
        // A branch with no data, or with an empty list, adds no row.
        if (da.GetDataList(_dataInIndex, cells) && cells.Count > 0)
            _rows.Add(cells.ToArray());
    }

    protected override void AfterSolveInstance()
    {
        // Headers of 2 and rows of lengths 3 and 5 give 5 columns. Zero rows with no headers gives
        // 0.
        ColumnCount = Math.Max(_headers.Length, _rows.Count == 0 ? 0 : _rows.Max(row => row.Length));
        if (_headers.Length > 0)
            Array.Resize(ref _headers, ColumnCount);
        for (int r = 0; r < _rows.Count; r++)
        {
            var row = _rows[r];
            // Array.Resize allocates a new array, so it must be stored back. Short rows are padded
            // with null cells.
            Array.Resize(ref row, ColumnCount);
            _rows[r] = row;
        }
        Message = string.Format(StringTable.TableMessage(), _rows.Count, ColumnCount);
        // Attributes may not exist yet. Expiring the layout lets the canvas table resize to the
        // new data.
        Attributes?.ExpireLayout();
    }
}
