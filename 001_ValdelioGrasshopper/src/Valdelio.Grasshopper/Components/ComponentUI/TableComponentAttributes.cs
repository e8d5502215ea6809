/*
 * Paints a table below a Grasshopper component and scrolls it through thumb drags and track
 * clicks. Layout measures every column from the owner's headers and rows and decides which scroll
 * bars are needed. It then sizes the table area, grows the node's Bounds to enclose it and places
 * the bars. Render paints the body, title column, header row and corner tile, each clipped to its
 * own rectangle, and then draws the frame and scroll bars on top. The mouse handlers change
 * _scrollX/_scrollY and then call UpdateScrollMetrics so the thumbs follow.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Valdelio.Grasshopper.Components.General;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Localization;

namespace Valdelio.Grasshopper.Components.ComponentUI;

/// <summary>
/// The <c>Table</c> component's on-canvas presentation: the table paints itself right below the
/// component body (one tonal header row, and the first column as a tonal title column when the
/// row titles are switched on) and scrolls its body vertically and horizontally with slim custom
/// scroll bars.
/// </summary>
public class TableComponentAttributes : GH_ComponentAttributes
{
    /// <summary>
    /// Row height, which is also the unit for row virtualization: a vertical scroll of 45 px puts
    /// row 2 (45 / 20, floored) at the top.
    /// </summary>
    private const float CellHeight = 20f;
    /// <summary>
    /// Lower bound for every column, so a column whose entries are all empty is still 28 px wide.
    /// </summary>
    private const float DefaultColumnWidth = 28f;
    private const float HeaderHeight = 22f;
    /// <summary>
    /// Width of the vertical bar and height of the horizontal bar. Layout takes it out of the body
    /// whenever that bar is shown.
    /// </summary>
    private const float ScrollBarThickness = 11f;
    /// <summary>
    /// Keeps a thumb large enough to grab when the content is far larger than the view.
    /// </summary>
    private const float MinThumbLength = 18f;
    private const float CellPaddingX = 6f;
    /// <summary>
    /// Space between the bottom of the component body and the top of the table.
    /// </summary>
    private const float BodyGap = 4f;

    /// <summary>
    /// The header gradient pair, also reused for the corner tile and the scroll thumbs.
    /// </summary>
    private static readonly Color HeaderFill = Color.FromArgb(102, 187, 106);
    private static readonly Color HeaderFillEnd = Color.FromArgb(46, 125, 50);
    private static readonly Color HeaderBorder = Color.FromArgb(27, 94, 32);
    private static readonly Color GridLine = Color.FromArgb(128, 165, 214, 167);
    private static readonly Color BandFill = Color.FromArgb(232, 245, 233);
    private static readonly Color BodyFill = Color.White;
    private static readonly Color TextColor = Color.FromArgb(33, 33, 33);
    private static readonly Color EmptyTextColor = Color.FromArgb(158, 158, 158);
    private static readonly Color TitleFill = Color.FromArgb(200, 230, 201);
    private static readonly Color TitleTextColor = Color.FromArgb(27, 94, 32);
    private static readonly Color TrackFill = Color.FromArgb(236, 239, 241);

    private static readonly Font BodyFont = GH_FontServer.StandardAdjusted;
    /// <summary>
    /// Bold face used to measure and draw headers, and to draw the title column.
    /// </summary>
    private static readonly Font HeaderFont = new Font(GH_FontServer.StandardAdjusted, FontStyle.Bold);

    private readonly GH_Table _table;

    /// <summary>Column widths in pixels; <c>_columnWidths.Length</c> is the column count.</summary>
    private float[] _columnWidths = Array.Empty<float>();
    /// <summary>Left edge of each column inside the body.</summary>
    private float[] _columnOffsets = Array.Empty<float>();

    /// <summary>
    /// Outer rectangle of the table in canvas coordinates, recomputed on every Layout.
    /// </summary>
    private float _editorLeft, _editorTop, _editorWidth, _editorHeight;
    private float _headerHeight;
    private float _titleColumnWidth;
    private float _bodyWidth;
    private float _bodyHeight;
    /// <summary>
    /// Index of the first column drawn in the scrolling body: 1 when column 0 is shown as the title
    /// column, otherwise 0.
    /// </summary>
    private int _dataFirstColumn;
    /// <summary>
    /// At least 1, so an empty table still reserves one row of height for the placeholder text.
    /// </summary>
    private int _dataRows;
    private float _dataWidthTotal;
    private float _dataHeightTotal;
    /// <summary>
    /// Largest scroll offsets, never negative. They are 0 when the content fits the body.
    /// </summary>
    private float _maxScrollX;
    private float _maxScrollY;
    private float _scrollX;
    private float _scrollY;
    private bool _needsVertical;
    private bool _needsHorizontal;
    private bool _hasHeaders;
    private bool _hasTitles;

    private RectangleF _editorBounds;
    private RectangleF _cornerRect;
    private RectangleF _headerRowRect;
    private RectangleF _titleColumnRect;
    private RectangleF _bodyRect;
    private RectangleF _verticalTrackRect;
    private RectangleF _verticalThumbRect;
    private RectangleF _horizontalTrackRect;
    private RectangleF _horizontalThumbRect;

    /// <summary>
    /// The press position along the drag axis, and the scroll offset at that moment. Moves are
    /// measured from these rather than step by step.
    /// </summary>
    private bool _dragVertical;
    private bool _dragHorizontal;
    private float _dragOrigin;
    private float _dragOriginScroll;

    public TableComponentAttributes(GH_Table owner) : base(owner)
    {
        _table = owner;
    }

    /// <summary>
    /// base.Layout places the component body first. The table is positioned below those Bounds, and
    /// then Bounds is widened to take the table in.
    /// </summary>
    protected override void Layout()
    {
        base.Layout();

        var columnCount = _table.ColumnCount;
        // With no columns the table takes no room. Render and RespondToMouseDown both bail out on
        // a zero ColumnCount.
        if (columnCount == 0)
        {
            _editorBounds = RectangleF.Empty;
            _columnWidths = Array.Empty<float>();
            _columnOffsets = Array.Empty<float>();
            _needsHorizontal = _needsVertical = false;
            return;
        }

        // derived presentation state
        _hasHeaders = _table.Headers.Length > 0;
        _hasTitles = _table.FirstColumnTitles;
        _headerHeight = _hasHeaders ? HeaderHeight : 0f;
        _dataFirstColumn = _hasTitles ? 1 : 0;
        _dataRows = Math.Max(_table.Rows.Count, 1);
        _dataHeightTotal = _dataRows * CellHeight;

        var bounds = Bounds;
        _editorLeft = bounds.X;
        _editorTop = bounds.Bottom + BodyGap;

        // --- column widths: the longest entry of each column (headers included), padded and
        // clamped at the minimum width ---
        var widths = new float[columnCount];
        for (var c = 0; c < columnCount; c++)
        {
            // Example: a header measuring 30 px and a longest cell of 50 px give max(28, 50 + 12)
            // = 62 px.
            var measured = _hasHeaders ? MeasureText(_table.Headers[c], HeaderFont) : 0f;
            foreach (var row in _table.Rows)
                measured = Math.Max(measured, MeasureText(row[c], BodyFont));
            widths[c] = Math.Max(DefaultColumnWidth, measured + 2 * CellPaddingX);
        }

        var tableWidth = 0f;
        foreach (var columnWidth in widths)
            tableWidth += columnWidth;

        // --- node footprint: smallest rectangle holding the table; overflow scrolls instead ---
        var availableWidth = Math.Max((float)_table.MaxWidth, bounds.Width);
        // The height floor (header + one row + bar + 2) keeps one row visible beside a horizontal
        // bar even when MaxHeight is tiny.
        var availableHeight = Math.Max((float)_table.MaxHeight,
            _headerHeight + CellHeight + ScrollBarThickness + 2f);
        var contentHeight = _headerHeight + _dataHeightTotal;
        var minWidth = Math.Max(tableWidth, bounds.Width);
        // A half-pixel tolerance stops content that fits to within rounding from getting a bar.
        _needsHorizontal = tableWidth > availableWidth + 0.5f;
        _needsVertical = contentHeight > availableHeight + 0.5f;

        // each scroll bar takes room from the other direction, so the checks are repeated
        if (!_needsHorizontal && minWidth + (_needsVertical ? ScrollBarThickness : 0f) > availableWidth + 0.5f)
            _needsHorizontal = true;
        if (!_needsVertical && contentHeight + (_needsHorizontal ? ScrollBarThickness : 0f) > availableHeight + 0.5f)
            _needsVertical = true;
        if (!_needsHorizontal && minWidth + (_needsVertical ? ScrollBarThickness : 0f) > availableWidth + 0.5f)
            _needsHorizontal = true;

        float width;
        // With a horizontal bar the table fills the whole available width and scrolls. Otherwise
        // it hugs the columns.
        if (_needsHorizontal)
            width = availableWidth;
        else
        {
            // a node wider than the table stretches the columns to fill it
            if (tableWidth > 0 && minWidth > tableWidth)
            {
                var scale = minWidth / tableWidth;
                for (var c = 0; c < columnCount; c++)
                    widths[c] *= scale;
            }
            width = minWidth + (_needsVertical ? ScrollBarThickness : 0f);
        }

        _columnWidths = widths;
        // Column 0's width becomes the fixed title column when titles are on, and it is taken out
        // of the scrolling body's width.
        _titleColumnWidth = _hasTitles ? widths[0] : 0f;
        // With a vertical bar the table fills the available height. Otherwise it is exactly the
        // content plus any horizontal bar.
        var height = _needsVertical ? availableHeight : contentHeight + (_needsHorizontal ? ScrollBarThickness : 0f);
        _bodyWidth = width - _titleColumnWidth - (_needsVertical ? ScrollBarThickness : 0f);
        _bodyHeight = height - _headerHeight - (_needsHorizontal ? ScrollBarThickness : 0f);

        // --- body column offsets: the body is the *data* columns only — the first column is
        // the title column, which scrolls vertically with the rows and not horizontally ---
        _columnOffsets = new float[columnCount];
        var offset = 0f;
        for (var c = _dataFirstColumn; c < columnCount; c++)
        {
            _columnOffsets[c] = offset;
            offset += widths[c];
        }
        _dataWidthTotal = offset;

        _maxScrollX = Math.Max(_dataWidthTotal - _bodyWidth, 0f);
        _maxScrollY = Math.Max(_dataHeightTotal - _bodyHeight, 0f);
        // Clamping keeps the current scroll position across relayouts, but pulls it back when the
        // content shrinks, for example after rows are removed.
        _scrollX = Clamp(_scrollX, 0f, _maxScrollX);
        _scrollY = Clamp(_scrollY, 0f, _maxScrollY);

        // --- rectangles ---
        _editorWidth = width;
        _editorHeight = height;
        _editorBounds = new RectangleF(_editorLeft, _editorTop, width, height);

        // The header row sits above the body and the title column to its left. Both share the
        // body's edges, so they stay aligned as the body scrolls.
        var x = _editorLeft + _titleColumnWidth;
        var y = _editorTop + _headerHeight;
        _headerRowRect = new RectangleF(x, _editorTop, _bodyWidth, _headerHeight);
        _titleColumnRect = new RectangleF(_editorLeft, y, _titleColumnWidth, _bodyHeight);
        _bodyRect = new RectangleF(x, y, _bodyWidth, _bodyHeight);
        _cornerRect = new RectangleF(_editorLeft, _editorTop, _titleColumnWidth, _headerHeight);

        // grow the node's own footprint to take in the table
        Bounds = RectangleF.FromLTRB(bounds.Left, bounds.Top,
            Math.Max(bounds.Right, _editorLeft + width), _editorTop + height);

        // Runs last because the thumbs depend on the final rectangles and the clamped scroll
        // offsets.
        UpdateScrollMetrics();
    }

    /// <summary>Places the scroll bar tracks and thumbs for the current scroll offsets.</summary>
    private void UpdateScrollMetrics()
    {
        // Bar rectangles are rebuilt only for bars in use. The other rectangles are read only
        // behind the matching _needs flag.
        if (_needsVertical)
        {
            // Runs down the right edge beside the body, from below the header to the bottom of the
            // body.
            _verticalTrackRect = new RectangleF(_editorLeft + _editorWidth - ScrollBarThickness,
                _editorTop + _headerHeight, ScrollBarThickness, _bodyHeight);
            _verticalThumbRect = ThumbRect(_verticalTrackRect, true, _scrollY, _maxScrollY, _bodyHeight,
                _dataHeightTotal);
        }

        if (_needsHorizontal)
        {
            _horizontalTrackRect = new RectangleF(_editorLeft + _titleColumnWidth,
                _editorTop + _editorHeight - ScrollBarThickness, _bodyWidth, ScrollBarThickness);
            _horizontalThumbRect = ThumbRect(_horizontalTrackRect, false, _scrollX, _maxScrollX, _bodyWidth,
                _dataWidthTotal);
        }
    }

    /// <summary>The scroll thumb: its length shows the visible share of the content, its offset the scroll position.</summary>
    private static RectangleF ThumbRect(RectangleF track, bool vertical, float scroll, float viewMax,
        float viewTotal, float contentTotal)
    {
        // Example: a 200 px view over 800 px of content gives frac 0.25, so a 200 px track has a
        // 50 px thumb. A scroll of 300 out of a maximum of 600 gives offset 0.5 × (200 − 50) = 75
        // px.
        var frac = contentTotal > 0 ? Clamp(viewTotal / contentTotal, 0f, 1f) : 1f;
        var scrollFrac = viewMax > 0 ? scroll / viewMax : 0f;
        if (vertical)
        {
            var length = Math.Max(MinThumbLength, track.Height * frac);
            var offset = track.Y + scrollFrac * (track.Height - length);
            // The thumb is inset 1 px on each side of the cross axis.
            return new RectangleF(track.X + 1, offset, track.Width - 2, length);
        }
        else
        {
            var length = Math.Max(MinThumbLength, track.Width * frac);
            var offset = track.X + scrollFrac * (track.Width - length);
            return new RectangleF(offset, track.Y + 1, length, track.Height - 2);
        }
    }

    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
        base.Render(canvas, graphics, channel);
        // The table is painted only on the Objects channel, after the component itself.
        if (channel != GH_CanvasChannel.Objects || _table.ColumnCount == 0)
            return;

        var previousSmoothing = graphics.SmoothingMode;
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        // Graphics.Clip returns a new Region, so this copy is put back and then disposed in the
        // finally block.
        var previousClip = graphics.Clip;
        try
        {
            // SetClip replaces the clip for each part, so each part stays inside its own
            // rectangle. The corner tile is drawn only when both a title column and a header row
            // exist.
            DrawBody(graphics);
            if (_hasTitles && _titleColumnWidth > 0)
                DrawTitleBar(graphics);
            if (_hasHeaders)
                DrawHeaderBar(graphics);
            if (_titleColumnWidth > 0 && _headerHeight > 0)
                DrawCornerTile(graphics);
        }
        finally
        {
            graphics.Clip = previousClip;
            previousClip.Dispose();
        }

        // frame and dividers on top of everything
        using (var line = new Pen(HeaderBorder, 1f))
        {
            if (_headerHeight > 0)
                graphics.DrawLine(line, _editorLeft, _editorTop + _headerHeight,
                    _editorLeft + _editorWidth, _editorTop + _headerHeight);
            if (_titleColumnWidth > 0)
                graphics.DrawLine(line, _editorLeft + _titleColumnWidth, _editorTop,
                    _editorLeft + _titleColumnWidth, _editorTop + _editorHeight);
            graphics.DrawRectangle(line, Rectangle.Round(_editorBounds));
        }

        // The scroll bars are drawn unclipped and last, so they sit above the frame.
        DrawScrollBars(graphics);
        graphics.SmoothingMode = previousSmoothing;
    }

    /// <summary>The corner tile: the title column's header.</summary>
    private void DrawCornerTile(Graphics g)
    {
        g.SetClip(_cornerRect);
        // The brush rectangle is 1 px taller than the filled area, so the fill stays inside one
        // gradient span.
        using (var fill = new LinearGradientBrush(RectangleF.Inflate(_cornerRect, 0f, 1f),
                   HeaderFill, HeaderFillEnd, LinearGradientMode.Vertical))
            g.FillRectangle(fill, _cornerRect);
        // The title column's header text is the header of column 0.
        DrawCellText(g, _table.Headers[0], _cornerRect, HeaderFont, Color.White, StringAlignment.Center);
    }

    private void DrawBody(Graphics g)
    {
        g.SetClip(_bodyRect);
        if (_table.Rows.Count == 0)
        {
            using (var fill = new SolidBrush(BodyFill))
                g.FillRectangle(fill, _bodyRect);
            // An empty table shows one centred placeholder from the string table instead of rows.
            DrawCellText(g, StringTable.TextValue272(), _bodyRect, BodyFont, EmptyTextColor, StringAlignment.Center);
            return;
        }

        // vertical virtualization: only the rows that touch the visible body are drawn
        var firstRow = Math.Max(0, (int)Math.Floor(_scrollY / CellHeight));
        var lastRow = Math.Min(_dataRows - 1, firstRow + (int)Math.Ceiling(_bodyHeight / CellHeight) + 1);

        using var pen = new Pen(GridLine, 1f);
        for (var r = firstRow; r <= lastRow; r++)
        {
            // The row's canvas Y: its place in the full table, shifted up by the vertical scroll.
            var y = _bodyRect.Y + r * CellHeight - _scrollY;
            var rowRect = new RectangleF(_bodyRect.Left, y, _bodyRect.Width, CellHeight);

            // row band first, so the cell separators drawn next stay visible
            using (var band = new SolidBrush(r % 2 == 0 ? BodyFill : BandFill))
                g.FillRectangle(band, rowRect);

            var row = _table.Rows[r];
            // horizontal virtualization: only the columns that touch the visible body are drawn
            for (var c = _dataFirstColumn; c < _table.ColumnCount; c++)
            {
                var x = _bodyRect.X + _columnOffsets[c] - _scrollX;
                // Columns lying wholly left or right of the body are skipped.
                if (x + _columnWidths[c] < _bodyRect.Left || x > _bodyRect.Right)
                    continue;
                var cellRect = new RectangleF(x, y, _columnWidths[c], CellHeight);
                var value = row[c];
                var empty = string.IsNullOrEmpty(value);
                // Empty cells show a grey placeholder instead of blank space.
                DrawCellText(g, empty ? StringTable.TextValue273() : value, cellRect, BodyFont,
                    empty ? EmptyTextColor : TextColor, StringAlignment.Near);
                // A vertical separator goes on the left edge of every data column except the
                // first, which borders the title column or the frame.
                if (c > _dataFirstColumn)
                    g.DrawLine(pen, x, y, x, y + CellHeight);
            }

            // Each row draws its own top border. The line below the last row is the frame.
            g.DrawLine(pen, _bodyRect.Left, y, _bodyRect.Right, y);
        }
    }

    /// <summary>
    /// Uses the same visible row range and Y formula as DrawBody, so titles stay level with their
    /// rows. The title column ignores the horizontal scroll.
    /// </summary>
    private void DrawTitleBar(Graphics g)
    {
        g.SetClip(_titleColumnRect);
        if (_table.Rows.Count == 0)
        {
            using (var background = new SolidBrush(TitleFill))
                g.FillRectangle(background, _titleColumnRect);
            return;
        }

        var firstRow = Math.Max(0, (int)Math.Floor(_scrollY / CellHeight));
        var lastRow = Math.Min(_dataRows - 1, firstRow + (int)Math.Ceiling(_bodyHeight / CellHeight) + 1);

        using var fill = new SolidBrush(TitleFill);
        using var separator = new Pen(GridLine, 1f);
        for (var r = firstRow; r <= lastRow; r++)
        {
            var y = _bodyRect.Y + r * CellHeight - _scrollY;
            var rect = new RectangleF(_titleColumnRect.X, y, _titleColumnRect.Width, CellHeight);
            g.FillRectangle(fill, rect);
            // The title text is the row's column 0 value, drawn in bold.
            DrawCellText(g, _table.Rows[r][0], rect, HeaderFont, TitleTextColor, StringAlignment.Near);
            g.DrawLine(separator, _titleColumnRect.X, y, _titleColumnRect.X + _titleColumnRect.Width, y);
        }
    }

    /// <summary>
    /// Header cells reuse the body's column offsets and _scrollX, so they scroll sideways with the
    /// data.
    /// </summary>
    private void DrawHeaderBar(Graphics g)
    {
        g.SetClip(_headerRowRect);
        using var separator = new Pen(GridLine, 1f);
        for (var c = _dataFirstColumn; c < _table.ColumnCount; c++)
        {
            var x = _bodyRect.X + _columnOffsets[c] - _scrollX;
            if (x + _columnWidths[c] < _headerRowRect.Left || x > _headerRowRect.Right)
                continue;
            var cellRect = new RectangleF(x, _editorTop, _columnWidths[c], _headerHeight);
            using (var fill = new LinearGradientBrush(RectangleF.Inflate(cellRect, 0f, 1f),
                       HeaderFill, HeaderFillEnd, LinearGradientMode.Vertical))
                g.FillRectangle(fill, cellRect);
            DrawCellText(g, _table.Headers[c], cellRect, HeaderFont, Color.White, StringAlignment.Center);
            if (c > _dataFirstColumn)
                g.DrawLine(separator, x, _editorTop, x, _editorTop + _headerHeight);
        }
    }

    /// <summary>
    /// Each track is filled flat and the thumb with the header gradient. The vertical thumb's
    /// gradient runs across its width.
    /// </summary>
    private void DrawScrollBars(Graphics g)
    {
        if (_needsVertical)
        {
            using (var track = new SolidBrush(TrackFill))
                g.FillRectangle(track, _verticalTrackRect);
            using (var fill = new LinearGradientBrush(RectangleF.Inflate(_verticalThumbRect, 0f, 1f),
                       HeaderFill, HeaderFillEnd, LinearGradientMode.Horizontal))
                g.FillRectangle(fill, _verticalThumbRect);
        }

        if (_needsHorizontal)
        {
            using (var track = new SolidBrush(TrackFill))
                g.FillRectangle(track, _horizontalTrackRect);
            using (var fill = new LinearGradientBrush(RectangleF.Inflate(_horizontalThumbRect, 1f, 0f),
                       HeaderFill, HeaderFillEnd, LinearGradientMode.Vertical))
                g.FillRectangle(fill, _horizontalThumbRect);
        }
    }

    /// <summary>
    /// Draws a single line that is vertically centred, padded by CellPaddingX on each side and cut
    /// with an ellipsis when too long.
    /// </summary>
    private static void DrawCellText(Graphics g, string text, RectangleF rect, Font font, Color color,
        StringAlignment alignment)
    {
        using var brush = new SolidBrush(color);
        using var format = new StringFormat
        {
            Alignment = alignment,
            LineAlignment = StringAlignment.Center,
            Trimming = StringTrimming.EllipsisCharacter,
            FormatFlags = StringFormatFlags.NoWrap
        };
        var padded = RectangleF.Inflate(rect, -CellPaddingX, 0f);
        g.DrawString(text, font, brush, padded, format);
    }

    /// <summary>
    /// Empty text measures 0, so the column falls back to DefaultColumnWidth plus padding.
    /// </summary>
    private static float MeasureText(string text, Font font)
        => string.IsNullOrEmpty(text) ? 0f : GH_FontServer.StringWidth(text, font);

    private static float Clamp(float value, float min, float max)
        => value < min ? min : (value > max ? max : value);

    // ===============================================================
    #region Mouse interaction
    // ===============================================================

    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        // The thumbs are tested before the tracks because each thumb lies inside its track.
        // Returning Capture sends the following moves to this object until the mouse is released.
        if (e.Button == System.Windows.Forms.MouseButtons.Left && _table.ColumnCount > 0)
        {
            var point = e.CanvasLocation;
            if (_needsVertical && _verticalThumbRect.Contains(point))
            {
                _dragVertical = true;
                _dragOrigin = point.Y;
                _dragOriginScroll = _scrollY;
                return GH_ObjectResponse.Capture;
            }
            if (_needsHorizontal && _horizontalThumbRect.Contains(point))
            {
                _dragHorizontal = true;
                _dragOrigin = point.X;
                _dragOriginScroll = _scrollX;
                return GH_ObjectResponse.Capture;
            }
            // clicking on the bare track jumps most of a view page toward the click
            if (_needsVertical && _verticalTrackRect.Contains(point))
            {
                // A track click moves 90 % of the body height toward the click. For example, a 200
                // px body moves by 180 px.
                _scrollY = Clamp(_scrollY + (point.Y < _verticalThumbRect.Y ? -1 : 1) * _bodyHeight * 0.9f,
                    0f, _maxScrollY);
                UpdateScrollMetrics();
                sender.Invalidate();
                return GH_ObjectResponse.Handled;
            }
            if (_needsHorizontal && _horizontalTrackRect.Contains(point))
            {
                _scrollX = Clamp(
                    _scrollX + (point.X < _horizontalThumbRect.X ? -1 : 1) * _bodyRect.Width * 0.9f,
                    0f, _maxScrollX);
                UpdateScrollMetrics();
                sender.Invalidate();
                return GH_ObjectResponse.Handled;
            }
        }

        return base.RespondToMouseDown(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        if (_dragVertical)
        {
            // Maps thumb travel onto scroll range. With 150 px of travel and a 600 px maximum, a
            // 30 px drag scrolls 120 px. With no travel the scroll stays the same.
            var travel = _verticalTrackRect.Height - _verticalThumbRect.Height;
            if (travel > 0)
                _scrollY = Clamp(_dragOriginScroll + (e.CanvasLocation.Y - _dragOrigin) / travel * _maxScrollY,
                    0f, _maxScrollY);
            UpdateScrollMetrics();
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }
        if (_dragHorizontal)
        {
            var travel = _horizontalTrackRect.Width - _horizontalThumbRect.Width;
            if (travel > 0)
                _scrollX = Clamp(_dragOriginScroll + (e.CanvasLocation.X - _dragOrigin) / travel * _maxScrollX,
                    0f, _maxScrollX);
            UpdateScrollMetrics();
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }
        return base.RespondToMouseMove(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        // Ends any drag and releases the capture taken on mouse down.
        if (_dragVertical || _dragHorizontal)
        {
            _dragVertical = _dragHorizontal = false;
            return GH_ObjectResponse.Release;
        }
        return base.RespondToMouseUp(sender, e);
    }

    #endregion
}
