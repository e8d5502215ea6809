/*
 * Draws a stacked column chart card below a Grasshopper component, using data from the owner when
 * it implements IBarChartSource, and lets the user scroll the columns and zoom the value axis with
 * the mouse. Layout computes every rectangle and stores it in fields together with the scroll and
 * zoom state. Render and the mouse handlers read those fields, so a layout pass must come before
 * either one uses them, and the zoom buttons call ExpireLayout to get one. DrawChart is shared by
 * the canvas render and RenderBitmap, which passes its own rectangles with no scroll and no zoom.
 * ToSvg repeats the same geometry and stacking as SVG text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Localization;

namespace Valdelio.Grasshopper.Components.ComponentUI;

/// <summary>
/// Component attributes that draw a stacked column chart in a card below the component, with an
/// optional donut pie and a legend. A horizontal scroller appears when the columns do not fit, and
/// plus and minus buttons zoom the value axis. The chart can be exported as a Bitmap, PNG and SVG.
/// </summary>
public class BarChartComponentAttributes : GH_ComponentAttributes
{
    // Layout constants [px]
    private const float SliderSize = 18.0f;     // minimum length of a scroller thumb
    private const float ScrollbarSize = 10.0f;  // thickness of the column scroller and the value zoom bar
    private const float BarWidth = 28.0f;       // width of one column
    private const float ButtonSize = 13.0f;     // side length of the zoom buttons
    private const float PlotLeft = 48.0f;       // axis label area left of the plot
    private const float PlotTop = 33.0f;        // plot top, below the title row

    // Palette
    private static readonly Color Background = Color.White;
    /// <summary>
    /// The same RGB values are written again as hex literals in ToSvg (GridLine 236,239,242 is
    /// #ECEFF2, AxisText is #5F6368), so changing a colour here does not change the SVG export.
    /// </summary>
    private static readonly Color Border = Color.FromArgb(220, 223, 227);
    private static readonly Color GridLine = Color.FromArgb(236, 239, 242);
    private static readonly Color RefLine = Color.FromArgb(154, 160, 166);
    private static readonly Color AxisText = Color.FromArgb(95, 99, 104);
    private static readonly Color TitleText = Color.FromArgb(32, 36, 40);
    private static readonly Color LabelText = Color.FromArgb(154, 160, 166);
    private static readonly Color WidgetFill = Color.FromArgb(236, 239, 242);
    private static readonly Color ZoomFill = Color.FromArgb(182, 188, 196);
    private static readonly Color PanelFill = Color.FromArgb(241, 243, 244);

    /// <summary>
    /// Static initializers run in textual order, so ChartFamily is resolved before the three fonts
    /// below are built from it.
    /// </summary>
    private static readonly FontFamily ChartFamily = ResolveChartFontFamily();
    private static readonly Font TitleFont = new Font(ChartFamily, 9.5f, FontStyle.Bold);
    private static readonly Font LabelFont = new Font(ChartFamily, 5.75f);
    private static readonly Font SmallFont = new Font(ChartFamily, 6.5f, FontStyle.Bold);

    /// <summary>Chart font family, falling back to the Grasshopper standard font when it is not available.</summary>
    private static FontFamily ResolveChartFontFamily()
    {
        try
        {
            // Constructing a FontFamily for a family that is not installed throws, and the catch
            // then falls back to the Grasshopper font family.
            return new FontFamily(StringTable.TextValue135());
        }
        catch
        {
            return GH_FontServer.StandardAdjusted.FontFamily;
        }
    }

    /// <summary>
    /// Null when the owner does not implement IBarChartSource. Count, HasPie and CaptionWidth
    /// return neutral values in that case, and Render falls back to the standard drawing.
    /// </summary>
    private readonly IBarChartSource _source;

    /// <summary>
    /// Component body widened to the card width but kept at the body's own height. The nicknames
    /// and the watermark are placed against it, not against Bounds.
    /// </summary>
    private RectangleF _bounds;
    private RectangleF _panel;     // chart card below the component body
    private RectangleF _plot;      // plot area of the data region
    private RectangleF _pie;       // donut pie right of the plot
    private RectangleF _slider;    // column scroller under the plot
    private RectangleF _thumb;
    private RectangleF _zoom;      // value zoom bar right of the plot
    private RectangleF _zoomThumb;
    private RectangleF _plus;
    private RectangleF _minus;
    private float _contentWidth;   // total width of the bar groups
    /// <summary>
    /// Horizontal pixel offset of the columns, kept between 0 and _maxScroll. The thumb position is
    /// this value divided by _maxScroll.
    /// </summary>
    private float _scroll;
    private float _maxScroll;
    /// <summary>
    /// Divides the visible value span, kept between 1 and 16 by the button handlers. Above 1 the
    /// zoom bar is shown.
    /// </summary>
    private float _zoomFactor = 1.0f;
    private float _valueScroll;    // position of the visible value range, 0..1 of the full range
    private bool _showSlider;
    private bool _showZoom;
    private bool _dragSlider;
    private bool _dragZoom;
    /// <summary>
    /// Canvas X or Y coordinate at mouse down, together with the scroll value at that moment. Both
    /// drags share these two fields, because a mouse down starts at most one drag.
    /// </summary>
    private float _grabPosition;
    private float _grabScroll;

    public BarChartComponentAttributes(GH_Component owner)
        : base(owner)
    {
        _source = owner as IBarChartSource;
    }

    /// <summary>
    /// Zero when there is no source or no Bars list, which turns off the widgets, the mouse
    /// handling and the columns.
    /// </summary>
    private int Count => _source?.Bars?.Count ?? 0;

    /// <summary>
    /// Source height with a floor of 80, and 160 without a source: a ChartHeight of 50 gives 80.
    /// </summary>
    private float PlotHeight => (float)Math.Max(80.0, _source?.ChartHeight ?? 160.0);

    private bool HasPie => _source != null && _source.ShowPie && _source.PieSlices != null && _source.PieSlices.Count > 0;

    /// <summary>
    /// Runs after the base layout has placed the body and the parameters. It widens the body to fit
    /// the chart card, then sets Bounds to cover both so that the canvas hit-tests and redraws the
    /// card.
    /// </summary>
    protected override void Layout()
    {
        base.Layout();

        RectangleF bounds = Bounds;
        float height = PlotHeight;
        // The pie is square, never taller than the plot and never more than 150 px. Its gap adds
        // 18 px of spacing.
        float pieSize = Math.Min(height, 150);
        float pieGap = HasPie ? pieSize + 18 : 0;

        // Width: at least the body, the title and the legend; preferably all columns, capped by the maximum width.
        float barArea = Math.Max(Count * 46 + 18, 64);
        // barArea gives each column a 46 px slot after an 18 px lead, with a minimum of 64, so 3
        // columns need 156 px. minWidth keeps room for the title or legend, the body, and 121 px
        // plus the pie.
        float minWidth = Math.Max(Math.Max(CaptionWidth(), bounds.Width), 121 + pieGap);
        float preferredWidth = PlotLeft + barArea + 9 + pieGap;
        double cap = _source?.ChartMaxWidth ?? 0;
        // A cap of zero or less means no limit, and a cap below minWidth is raised to it. With a
        // cap of 300, minWidth 200 and preferred 500, the width becomes 300.
        float maxWidth = cap > 0 ? Math.Max((float)cap, minWidth) : float.MaxValue;
        float width = Math.Max(minWidth, Math.Min(preferredWidth, maxWidth));

        // The 1.001 threshold hides the zoom bar once repeated divisions by 1.4 bring the factor
        // back to about 1 (the clamp keeps it from going below 1).
        _showZoom = _zoomFactor > 1.001f;
        float gripW = _showZoom ? ScrollbarSize : 0;    // width of the value zoom bar
        // Plot width left after the label gutter, a 9 px right margin, the pie and the zoom bar.
        // For a 300 px card with no pie and no zoom this is 243.
        float viewWidth = width - PlotLeft - 9 - pieGap - gripW;
        // The half-pixel tolerance keeps rounding from showing a scroller when the columns fit
        // exactly.
        _showSlider = barArea > viewWidth + 0.5f;

        // Card height: title row, plot, column labels, column scroller, legend row.
        float panelHeight = PlotTop + height + 28 + (_showSlider ? ScrollbarSize : 0) + 18 + 9;

        // Widen the body to the card and move the outputs along, so their grips stay on the right edge.
        float outerWidth = Math.Max(width, bounds.Width);
        float extend = outerWidth - bounds.Width;
        // The outputs are moved by the amount the body grew so that their grips sit on the new
        // right edge. base.Layout has just placed them against the narrower body.
        if (extend > 0)
        {
            foreach (IGH_Param output in Owner.Params.Output)
            {
                IGH_Attributes attributes = output.Attributes;
                attributes.Pivot = new PointF(attributes.Pivot.X + extend, attributes.Pivot.Y);
                attributes.Bounds = new RectangleF(attributes.Bounds.X + extend, attributes.Bounds.Y, attributes.Bounds.Width, attributes.Bounds.Height);
            }
        }

        // Stores the widened body here before Bounds is replaced with the union at the end of
        // Layout.
        _bounds = new RectangleF(bounds.X, bounds.Y, outerWidth, bounds.Height);
        // Centres the card under the body when the body is wider than the card. outerWidth is
        // never smaller than width, so the offset is never negative.
        float panelX = bounds.X + Math.Max(0, (outerWidth - width) / 2);
        float panelY = bounds.Bottom + 4;
        _panel = new RectangleF(panelX, panelY, width, panelHeight);

        // 9 px padding plus an 18 px title row plus 6 px puts the plot top 33 px into the card,
        // the same as PlotTop used by the exports.
        _plot = new RectangleF(panelX + PlotLeft, panelY + 9 + 18 + 6, viewWidth, height);
        _contentWidth = barArea;
        // The pie sits right of the plot and of any zoom bar, vertically centred on the plot.
        _pie = HasPie ? new RectangleF(_plot.Right + gripW + 9, _plot.Top + (height - pieSize) / 2, pieSize, pieSize) : RectangleF.Empty;

        _maxScroll = Math.Max(0, barArea - viewWidth);
        // Clamped again because a smaller column count or a wider view can lower _maxScroll
        // between layouts.
        _scroll = Clamp(_scroll, 0, _maxScroll);
        _valueScroll = Clamp(_valueScroll, 0, 1f);

        if (_showSlider)
        {
            _slider = new RectangleF(_plot.Left, _plot.Bottom + 28, viewWidth, ScrollbarSize);
            // Thumb length is proportional to the visible share of the columns, with a minimum of
            // 18. A 243 px view of 486 px of columns gives a 121.5 px thumb.
            float thumb = Math.Max(SliderSize, _slider.Width * Clamp(viewWidth / barArea, 0f, 1f));
            float ratio = _maxScroll > 0 ? _scroll / _maxScroll : 0;
            // The thumb is inset by 1 px top and bottom and slides over the track length minus its
            // own length.
            _thumb = new RectangleF(_slider.X + ratio * (_slider.Width - thumb), _slider.Y + 1, thumb, _slider.Height - 2);
        }

        // Value zoom bar at the right end of the plot.
        if (_showZoom)
        {
            _zoom = new RectangleF(_plot.Right + 1, _plot.Top, ScrollbarSize, height);
            // Thumb height is the bar height divided by the zoom, so 160 px at zoom 4 gives 40. At
            // zoom 16 it would be 10, which is raised to 18.
            float thumbHeight = Math.Max(SliderSize, _zoom.Height / _zoomFactor);
            // The thumb's offset from the top of the bar is _valueScroll times the free travel.
            _zoomThumb = new RectangleF(_zoom.X + 1, _zoom.Y + _valueScroll * (_zoom.Height - thumbHeight), _zoom.Width - 2, thumbHeight);
        }

        // Zoom buttons in the top right corner of the plot.
        _minus = new RectangleF(_plot.Right - 2 * ButtonSize - 3, _plot.Top + 2, ButtonSize, ButtonSize);
        // The plus button sits 1 px inside the plot's right edge, and the minus button is placed 2
        // px left of it.
        _plus = new RectangleF(_plot.Right - ButtonSize - 1, _plot.Top + 2, ButtonSize, ButtonSize);

        // Extends the hit area and the redraw region down to the card bottom. Later layouts start
        // again from whatever base.Layout sets.
        Bounds = RectangleF.FromLTRB(_bounds.Left, _bounds.Top, _bounds.Right, _panel.Bottom);
    }

    /// <summary>
    /// Takes over the object channel only, and only when a source exists. In that case it draws the
    /// capsule, the nicknames, the icon, the chart and the widgets itself.
    /// </summary>
    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
        // Only the object channel is drawn here; all other channels use the standard rendering.
        if (channel != GH_CanvasChannel.Objects || _source == null)
        {
            base.Render(canvas, graphics, channel);
            return;
        }

        GH_Palette palette = GH_Palette.Normal;
        // The capsule colour follows the owner's runtime message level: red for errors, orange for
        // warnings.
        if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error)
            palette = GH_Palette.Error;
        else if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning)
            palette = GH_Palette.Warning;

        // One capsule spans the whole Bounds, the body plus the card, and the white card is
        // painted over its lower part afterwards. The grips are added at each parameter's own grip
        // height.
        using (GH_Capsule capsule = GH_Capsule.CreateCapsule(Bounds, palette))
        {
            foreach (IGH_Param input in Owner.Params.Input)
                capsule.AddInputGrip(input.Attributes.InputGrip.Y);
            foreach (IGH_Param output in Owner.Params.Output)
                capsule.AddOutputGrip(output.Attributes.OutputGrip.Y);
            capsule.Render(graphics, Selected, Owner.Locked, false);
        }

        // The base render is skipped on this channel, so the parameter nicknames and the icon are
        // drawn here instead.
        DrawNicknames(graphics);
        DrawWatermark(graphics);

        // Anti-aliased strokes, after the capsule, which resets the smoothing mode.
        SmoothingMode previousMode = graphics.SmoothingMode;
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        // The Graphics.Clip getter returns a new Region, so the saved region is put back and
        // disposed in finally, and the SetClip in DrawChart does not reach other canvas objects.
        Region previousClip = graphics.Clip;
        try
        {
            DrawChart(graphics, _panel, _plot, _pie, _contentWidth, _scroll, _zoomFactor, _valueScroll);
            DrawWidgets(graphics);
        }
        finally
        {
            graphics.Clip = previousClip;
            previousClip.Dispose();
        }
        graphics.SmoothingMode = previousMode;
    }

    /// <summary>
    /// Inputs get left-aligned 80 px boxes 5 px inside the left edge, and outputs get right-aligned
    /// boxes against the widened right edge. Long names end in an ellipsis instead of wrapping.
    /// </summary>
    private void DrawNicknames(Graphics graphics)
    {
        Font nickFont = GH_FontServer.StandardAdjusted;
        using StringFormat left = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
        using StringFormat right = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };

        foreach (IGH_Param input in Owner.Params.Input)
            graphics.DrawString(input.NickName, nickFont, Brushes.Black, new RectangleF(_bounds.Left + 5, input.Attributes.InputGrip.Y - 7, 80, 14), left);
        foreach (IGH_Param output in Owner.Params.Output)
            graphics.DrawString(output.NickName, nickFont, Brushes.Black, new RectangleF(_bounds.Right - 85, output.Attributes.OutputGrip.Y - 7, 80, 14), right);
    }

    /// <summary>
    /// Copy of the owner's 24 px icon, created on first draw. It stays null while the owner has no
    /// icon, so the next render tries again.
    /// </summary>
    private Bitmap _watermark;

    /// <summary>
    /// Draws the component icon in the centre of the component body.
    /// </summary>
    private void DrawWatermark(Graphics graphics)
    {
        try
        {
            if (_watermark == null)
            {
                Bitmap source = Owner.Icon_24x24;
                if (source == null)
                    return;
                _watermark = new Bitmap(source);
            }

            float size = 24;
            // Centred within _bounds, the body alone, so the icon stays in the body and does not
            // move into the card.
            var icon = new RectangleF(_bounds.X + _bounds.Width / 2 - size / 2, _bounds.Y + _bounds.Height / 2 - size / 2, size, size);
            graphics.DrawImage(_watermark, icon);
        }
        catch
        {
            // The icon is decoration only; drawing continues without it.
        }
    }

    /// <summary>
    /// Skipped with no columns, which matches the mouse-down handler ignoring clicks when Count is
    /// zero.
    /// </summary>
    private void DrawWidgets(Graphics graphics)
    {
        if (Count == 0)
            return;

        if (_showSlider)
            DrawGrip(graphics, _slider, _thumb);

        if (_showZoom)
            DrawGrip(graphics, _zoom, _zoomThumb);

        DrawButton(graphics, _minus, false);
        DrawButton(graphics, _plus, true);
    }

    private static void DrawGrip(Graphics graphics, RectangleF track, RectangleF thumb)
    {
        using (var trackBrush = new SolidBrush(WidgetFill))
            graphics.FillRectangle(trackBrush, track);
        using (var thumbBrush = new SolidBrush(ZoomFill))
            graphics.FillRectangle(thumbBrush, thumb);
    }

    private static void DrawButton(Graphics graphics, RectangleF bounds, bool plus)
    {
        using (var brush = new SolidBrush(PanelFill))
            graphics.FillRectangle(brush, bounds);
        using (var pen = new Pen(Border, 1))
            graphics.DrawRectangle(pen, Rectangle.Round(bounds));

        using var glyphPen = new Pen(AxisText, 1.4f);
        float cx = bounds.X + bounds.Width / 2;
        float cy = bounds.Y + bounds.Height / 2;
        // The glyph arms reach 28% of the button width from the centre, about 3.6 px on a 13 px
        // button. A minus gets only the horizontal stroke.
        float half = bounds.Width * 0.28f;
        graphics.DrawLine(glyphPen, cx - half, cy, cx + half, cy);
        if (plus)
            graphics.DrawLine(glyphPen, cx, cy - half, cx, cy + half);
    }

    /// <summary>
    /// Takes its rectangles and view state as arguments so the canvas and RenderBitmap share one
    /// drawing path. It reads _source directly, so the source must not be null.
    /// </summary>
    private void DrawChart(Graphics graphics, RectangleF panel, RectangleF plot, RectangleF pie, float contentWidth, float scroll, float zoom, float valueScroll)
    {
        // Plot panel.
        using (var brush = new SolidBrush(Background))
            graphics.FillRectangle(brush, panel);
        using (var pen = new Pen(Border, 1))
            graphics.DrawRectangle(pen, Rectangle.Round(panel));

        DrawString(graphics, _source.ChartTitle, new RectangleF(panel.X + 9, panel.Y + 9, panel.Width - 18, 18), TitleFont, TitleText, StringAlignment.Near);

        // With no columns, or when BarMax is at most zero and BarMin at least zero, only the
        // placeholder text from StringTable is drawn, centred in the plot.
        if (Count == 0 || (_source.BarMax <= 0 && _source.BarMin >= 0))
        {
            DrawString(graphics, StringTable.TextValue136(), plot, LabelFont, LabelText, StringAlignment.Center);
            return;
        }

        var references = _source.References ?? Array.Empty<(string Name, double Value, Color Colour)>();
        double maxValue = _source.BarMax;
        // Reference values above the tallest column raise the axis maximum, so those lines stay
        // inside the full range.
        for (int r = 0; r < references.Count; r++)
        {
            if (references[r].Value > maxValue)
                maxValue = references[r].Value;
        }
        // Rounds the maximum up to 1, 2 or 5 times a power of ten: 730 becomes 1000 and 130
        // becomes 200.
        double gridMax = NiceNumber(maxValue);
        // A negative minimum is rounded away from zero in the same way: a BarMin of -35 gives -50.
        // Otherwise the axis starts at zero.
        double gridMin = _source.BarMin < 0 ? -NiceNumber(-_source.BarMin) : 0.0;
        double range = gridMax - gridMin;
        // Guards the divisions in GetGridY.
        if (range <= 0)
            range = 1;

        // Value scale: zoom narrows the visible range; valueScroll moves it: 0 shows the bottom of the
        // full range, 1 the top.
        double valueSpan = range / zoom;
        // With a range of 1000 and a zoom of 4 the span is 250. A valueScroll of 0.5 then starts
        // the view 375 above gridMin.
        double valueMin = gridMin + valueScroll * (range - valueSpan);
        float valueLabelsOverlap = gridMin < 0 ? 14 : 0f;
        // The top 14 px stay free for the total labels above columns. With negative values another
        // 14 px at the bottom hold the labels below: a 160 px plot gives 146 px of scale, or 132
        // px with negatives.
        float pixelHeight = plot.Height - 14 - valueLabelsOverlap;
        float baseY = plot.Bottom - valueLabelsOverlap;
        float plotTop = plot.Top;
        float plotBottom = plot.Bottom;

        // Linear map: valueMin lands on baseY and valueMin plus valueSpan lands pixelHeight above
        // it. Values outside the view map outside the plot.
        float GetGridY(double value) => baseY - (float)((value - valueMin) / valueSpan) * pixelHeight;

        using (var grid = new Pen(GridLine, 1))
        {
            // Five grid lines at the quarters of the visible span, each labelled right-aligned in
            // the left gutter.
            for (int i = 0; i <= 4; i++)
            {
                double gridValue = valueMin + valueSpan * i / 4.0;
                float y = GetGridY(gridValue);
                graphics.DrawLine(grid, plot.Left, y, plot.Right, y);
                DrawString(graphics, FormatAxis(gridValue), new RectangleF(panel.X, y - 8, PlotLeft - 4, 16), LabelFont, AxisText, StringAlignment.Far);
            }
        }

        // Zero line.
        float zeroY = GetGridY(0);
        // The zero line is drawn only when the axis includes negatives and zero is currently in
        // view.
        if (gridMin < 0 && zeroY >= plotTop && zeroY <= plotBottom)
        {
            using var pen = new Pen(RefLine, 1.4f);
            graphics.DrawLine(pen, plot.Left, zeroY, plot.Right, zeroY);
        }

        // Clip the columns to the plot and the label row below it.
        Region clip = graphics.Clip;
        // The clip includes the 28 px label row under the plot, so scrolled or zoomed columns and
        // their labels are cut at the plot edges.
        graphics.SetClip(new RectangleF(plot.Left, plot.Top, plot.Width, plot.Height + 28));

        IReadOnlyList<BarDatum> bars = _source.Bars;
        for (int g = 0; g < bars.Count; g++)
        {
            BarDatum bar = bars[g];
            // Each column starts 18 px into the plot plus 46 px per index, minus the scroll.
            // Column 2 at a scroll of 30 starts 80 px in, and columns fully outside the view are
            // skipped.
            float groupX = plot.Left + 18 + g * 46 - scroll;
            if (groupX + BarWidth < plot.Left || groupX > plot.Right)
                continue;

            double positive = 0, negative = 0;
            // Positive and negative segments stack away from zero on separate running totals.
            // Segments 5, -2 and 3 give blocks 0 to 5, 0 to -2 and 5 to 8, with totals of 8 and
            // -2.
            for (int s = 0; s < bar.Segments.Length; s++)
            {
                double raw = bar.Segments[s];
                if (raw == 0)
                    continue;

                // Segments without a matching colour are drawn gray.
                Color colour = s < bar.Colors.Length ? bar.Colors[s] : Color.Gray;
                float y1, y2;
                if (raw > 0)
                {
                    y2 = GetGridY(positive);
                    y1 = GetGridY(positive + raw);
                    positive += raw;
                }
                else
                {
                    y1 = GetGridY(negative);
                    y2 = GetGridY(negative + raw);
                    negative += raw;
                }

                // y1 is always the upper edge, the higher value, so the rectangle height is
                // positive for both signs.
                var rect = new RectangleF(groupX, y1, BarWidth, y2 - y1);
                using var brush = new SolidBrush(colour);
                graphics.FillRectangle(brush, rect);
            }

            // The positive total is written above the stack and the negative total below it, in 46
            // px boxes centred over the 28 px column.
            if (positive > 0)
                DrawString(graphics, FormatAxis(positive), new RectangleF(groupX - 9, GetGridY(positive) - 14, 46, 13), LabelFont, AxisText, StringAlignment.Center);
            if (negative < 0)
                DrawString(graphics, FormatAxis(negative), new RectangleF(groupX - 9, GetGridY(negative) + 1, 46, 13), LabelFont, AxisText, StringAlignment.Center);

            DrawString(graphics, bar.Label, new RectangleF(groupX - 9, plot.Bottom + 2, 46, 26), LabelFont, AxisText, StringAlignment.Center);
        }

        // The reference lines, the pie and the legend below are drawn without the column clip.
        graphics.Clip = clip;

        // Reference lines.
        foreach (var reference in references)
        {
            float y = GetGridY(reference.Value);
            // A reference line more than 1 px outside the plot, for example when zoomed away, is
            // skipped together with its name.
            if (y < plotTop - 1 || y > plotBottom + 1)
                continue;

            using (var pen = new Pen(reference.Colour, 1.2f) { DashStyle = DashStyle.Dash })
                graphics.DrawLine(pen, plot.Left, y, plot.Right, y);
            DrawString(graphics, reference.Name, new RectangleF(plot.Left + 4, y - 11, plot.Width - 8, 10), LabelFont, reference.Colour, StringAlignment.Near);
        }

        // RectangleF.Empty has zero width, so this skips the pie whenever no pie rectangle was
        // laid out.
        if (pie.Width > 0)
            DrawPie(graphics, pie);
        DrawLegend(graphics, panel, plot);
    }

    /// <summary>Donut pie beside the plot: one wedge per slice, the share written on wedges of at least
    /// 16 degrees, and the pie title in the hole.</summary>
    private void DrawPie(Graphics graphics, RectangleF bounds)
    {
        IReadOnlyList<(string Name, double Value, Color Colour)> slices = _source.PieSlices;
        double total = 0;
        foreach ((string _, double value, Color _) in slices)
            total += value;
        // A zero or negative total draws nothing, not even the hole or the title.
        if (total <= 0)
            return;

        float cx = bounds.X + bounds.Width / 2;
        float cy = bounds.Y + bounds.Height / 2;
        float radius = bounds.Width / 2 - 2;
        float hole = radius * 0.55f;
        // The hole is 55% of the radius, and the percentages sit midway through the visible ring.
        float labelRadius = (radius + hole) / 2;

        // GDI+ measures angles clockwise from the positive X axis, so -90 starts the first wedge
        // at twelve o'clock.
        float angle = -90;
        using (var shared = new Pen(Color.White, 1.2f))
        {
            foreach ((string _, double value, Color colour) in slices)
            {
                // A slice of 25 out of 100 sweeps 90 degrees. Wedges under 16 degrees get no
                // percentage label.
                float sweep = (float)(value / total * 360);
                using (var brush = new SolidBrush(colour))
                    graphics.FillPie(brush, bounds.X, bounds.Y, bounds.Width, bounds.Height, angle, sweep);
                // A thin white border separates adjacent wedges.
                graphics.DrawPie(shared, bounds.X, bounds.Y, bounds.Width, bounds.Height, angle, sweep);

                if (sweep >= 16)
                {
                    double mid = (angle + sweep / 2) * Math.PI / 180;
                    float lx = cx + (float)Math.Cos(mid) * labelRadius;
                    float ly = cy + (float)Math.Sin(mid) * labelRadius;
                    DrawString(graphics, (value / total * 100).ToString("0") + "%", new RectangleF(lx - 16, ly - 7, 32, 14), LabelFont, Color.White, StringAlignment.Center);
                }

                angle += sweep;
            }
        }

        // The white disc covers the wedge centres, turning the pie into a donut before the title
        // is written in the hole.
        using (var brush = new SolidBrush(Background))
            graphics.FillEllipse(brush, cx - hole, cy - hole, 2 * hole, 2 * hole);
        DrawString(graphics, _source.PieTitle, new RectangleF(cx - hole, cy - 7, 2 * hole, 14), SmallFont, TitleText, StringAlignment.Center);
    }

    /// <summary>
    /// Swatches start at the plot's left edge in the legend row near the card bottom. Each entry
    /// advances by the swatch, the measured name and fixed gaps, without wrapping.
    /// </summary>
    private void DrawLegend(Graphics graphics, RectangleF panel, RectangleF plot)
    {
        float x = plot.Left;
        float baseline = panel.Bottom - 9 - 18 + 3;
        foreach ((string name, Color colour) in _source.Legend)
        {
            var swatch = new RectangleF(x, baseline, 10, 10);
            using (var brush = new SolidBrush(colour))
                graphics.FillRectangle(brush, swatch);

            float nameWidth = GH_FontServer.StringWidth(name, LabelFont) + 6;
            DrawString(graphics, name, new RectangleF(x + 13, baseline - 3, nameWidth + 6, 16), LabelFont, AxisText, StringAlignment.Near);
            x += 13 + nameWidth + 12;
        }
    }

    /// <summary>
    /// Renders the chart from the underlying source at its natural size: canvas zoom is ignored, so
    /// pixel-faithful copies fall out in one call, e.g. <c>barChart.RenderBitmap().Save(path)</c>.
    /// Covers the chart card only, with all columns visible and no value zoom.
    /// </summary>
    public Bitmap RenderBitmap()
    {
        // Repeats the Layout sizing without the body width, the maximum width cap, the zoom bar or
        // the scroller. The plot is exactly as wide as the columns, so all of them are visible.
        float height = PlotHeight;
        float pieSize = Math.Min(height, 150);
        float pieGap = HasPie ? pieSize + 18 : 0;
        float barArea = Math.Max(Count * 46 + 18, 64);
        float width = Math.Max(PlotLeft + barArea + 9 + pieGap, CaptionWidth());
        float panelHeight = PlotTop + height + 28 + 18 + 9;

        // Rounded up to whole pixels. The caller owns the bitmap and must dispose it, as SavePng
        // does.
        var bitmap = new Bitmap((int)Math.Ceiling(width), (int)Math.Ceiling(panelHeight));
        using Graphics graphics = Graphics.FromImage(bitmap);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.Clear(Color.White);

        var panel = new RectangleF(0, 0, width, panelHeight);
        var plot = new RectangleF(PlotLeft, PlotTop, barArea, height);
        var pie = HasPie ? new RectangleF(plot.Right + 9, plot.Top + (height - pieSize) / 2, pieSize, pieSize) : RectangleF.Empty;
        // Scroll 0, zoom 1 and valueScroll 0 show the full value range, with the columns in their
        // unscrolled positions.
        DrawChart(graphics, panel, plot, pie, barArea, 0, 1f, 0);
        return bitmap;
    }

    /// <summary>Saves the chart card as a PNG at the rendered size.</summary>
    public void SavePng(string path)
    {
        using Bitmap bitmap = RenderBitmap();
        bitmap.Save(path, ImageFormat.Png);
    }

    /// <summary>Saves the chart card as an SVG file.</summary>
    public void SaveSvg(string path)
    {
        File.WriteAllText(path, ToSvg());
    }

    /// <summary>
    /// Rebuilds the RenderBitmap geometry and emits it as SVG markup in a StringBuilder. The value
    /// scale is always the full range, and nothing is clipped.
    /// </summary>
    public string ToSvg()
    {
        IReadOnlyList<BarDatum> bars = _source?.Bars;
        int count = Count;
        float height = PlotHeight;
        float pieSize = Math.Min(height, 150);
        float pieGap = HasPie ? pieSize + 18 : 0;
        float plotWidth = Math.Max(count * 46 + 18, 64);
        float width = Math.Max(PlotLeft + plotWidth + 9 + pieGap, CaptionWidth());
        float totalHeight = PlotTop + height + 28 + 18 + 9;
        float plotX = PlotLeft;
        float plotY = PlotTop;
        float plotBottom = plotY + height;
        var references = _source?.References ?? Array.Empty<(string Name, double Value, Color Colour)>();

        // Without a source the maximum defaults to 1, so the scale still has a non-zero range.
        double maxValue = _source?.BarMax ?? 1;
        for (int r = 0; r < references.Count; r++)
        {
            if (references[r].Value > maxValue)
                maxValue = references[r].Value;
        }
        double gridMax = NiceNumber(maxValue);
        double gridMin = _source != null && _source.BarMin < 0 ? -NiceNumber(-_source.BarMin) : 0;
        double range = gridMax - gridMin;
        if (range <= 0)
            range = 1;
        float valueLabelsOverlap = gridMin < 0 ? 14 : 0f;
        float svgPixelHeight = height - 14 - valueLabelsOverlap;
        float svgBaseY = plotBottom - valueLabelsOverlap;

        // Same mapping as in DrawChart with valueMin fixed to gridMin and the span fixed to the
        // full range.
        float GetGridY(double value) => svgBaseY - (float)((value - gridMin) / range) * svgPixelHeight;

        var svg = new StringBuilder();
        // The header and the border element are assembled from StringTable pieces with the card
        // width and height inserted through Num.
        svg.AppendLine(StringTable.TextValue139() + Num(width) + StringTable.TextValue140() + Num(totalHeight) + StringTable.TextValue141() + Num(width) + StringTable.TextValue142() + Num(totalHeight) + StringTable.TextValue143());
        svg.AppendLine(StringTable.TextValue144() + Num(width - 1) + StringTable.TextValue140() + Num(totalHeight - 1) + StringTable.TextValue145());

        svg.AppendLine(Text(9, 22, _source.ChartTitle, 11, StringTable.TextValue146(), "#202428", true));
        for (int i = 0; i <= 4; i++)
        {
            double value = gridMin + range * i / 4.0;
            float y = GetGridY(value);
            svg.AppendLine($"""  <line x1="{Num(plotX)}" y1="{Num(y)}" x2="{Num(plotX + plotWidth)}" y2="{Num(y)}" stroke="#ECEFF2" stroke-width="0.8" />""");
            // Axis labels are placed at x = 44, 4 px left of the plot, matching the gutter width
            // used on screen.
            svg.AppendLine(Text(44, y + 3, FormatAxis(value), 8, StringTable.TextValue153(), "#5F6368", false));
        }
        if (gridMin < 0)
        {
            float zeroY = GetGridY(0);
            svg.AppendLine($"""  <line x1="{Num(plotX)}" y1="{Num(zeroY)}" x2="{Num(plotX + plotWidth)}" y2="{Num(zeroY)}" stroke="#9AA0A6" stroke-width="1.2" />""");
        }

        if (bars is not null)
        {
            for (int g = 0; g < count; g++)
            {
                BarDatum bar = bars[g];
                // No scroll offset here: columns sit at 18 + 46 × index, as in the bitmap.
                float x = plotX + 18 + g * 46;
                double positive = 0, negative = 0;
                for (int s = 0; s < bar.Segments.Length; s++)
                {
                    double raw = bar.Segments[s];
                    if (raw == 0)
                        continue;

                    Color colour = s < bar.Colors.Length ? bar.Colors[s] : Color.Gray;
                    float y1, y2;
                    if (raw > 0)
                    {
                        y2 = GetGridY(positive);
                        y1 = GetGridY(positive + raw);
                        positive += raw;
                    }
                    else
                    {
                        y1 = GetGridY(negative);
                        y2 = GetGridY(negative + raw);
                        negative += raw;
                    }

                    svg.AppendLine($"""  <rect x="{Num(x)}" y="{Num(y1)}" width="{Num(BarWidth)}" height="{Num(y2 - y1)}" fill="{Hex(colour)}" />""");
                }

                if (positive > 0)
                    svg.AppendLine(Text(x + BarWidth / 2, GetGridY(positive) - 3, FormatAxis(positive), 8, StringTable.TextValue161(), "#5F6368", false));
                if (negative < 0)
                    svg.AppendLine(Text(x + BarWidth / 2, GetGridY(negative) + 9, FormatAxis(negative), 8, StringTable.TextValue161(), "#5F6368", false));

                svg.AppendLine(Text(x + BarWidth / 2, plotBottom + 12, bar.Label, 8, StringTable.TextValue161(), "#5F6368", false));
            }
        }

        foreach (var reference in references)
        {
            float y = GetGridY(reference.Value);
            if (y < plotY - 1 || y > plotBottom + 1)
                continue;
            svg.AppendLine($"""  <line x1="{Num(plotX)}" y1="{Num(y)}" x2="{Num(plotX + plotWidth)}" y2="{Num(y)}" stroke="{Hex(reference.Colour)}" stroke-width="1.2" stroke-dasharray="4 3" />""");
            svg.AppendLine(Text(plotX + 4, y - 2, reference.Name, 8, StringTable.TextValue146(), Hex(reference.Colour), false));
        }

        if (HasPie)
        {
            // Pie centre: right of the plot by the 9 px gap plus half the pie, vertically centred
            // on the plot.
            float pieX = plotX + plotWidth + 9 + pieSize / 2;
            float pieY = plotY + (height - pieSize) / 2 + pieSize / 2;
            float pieRadius = pieSize / 2 - 2;
            double pieTotal = 0;
            foreach ((string _, double value, Color _) in _source.PieSlices)
                pieTotal += value;
            double angle = -90;
            // With a zero total no wedges are written, but the hole and the title still are.
            if (pieTotal > 0)
            {
                foreach ((string _, double value, Color colour) in _source.PieSlices)
                {
                    double sweep = value / pieTotal * 360;
                    svg.AppendLine(Arc(pieX, pieY, pieRadius, angle, angle + sweep, Hex(colour)));
                    angle += sweep;
                }
            }
            float holeRadius = pieRadius * 0.55f;
            svg.AppendLine($"""  <circle cx="{Num(pieX)}" cy="{Num(pieY)}" r="{Num(holeRadius)}" fill="#FFFFFF" />""");
            svg.AppendLine(Text(pieX, pieY + 3, _source.PieTitle, 8, StringTable.TextValue161(), "#202428", true));
        }

        float legendX = plotX;
        float legendY = totalHeight - 9 - 4;
        foreach ((string name, Color colour) in _source.Legend)
        {
            svg.AppendLine($"""  <rect x="{Num(legendX)}" y="{Num(legendY - 9)}" width="10" height="10" fill="{Hex(colour)}" />""");
            svg.AppendLine(Text(legendX + 13, legendY, name, 8, StringTable.TextValue146(), "#5F6368", false));
            // No Graphics is available here, so the legend advance estimates 4.9 px per character
            // instead of measuring the name with the font.
            legendX += 13 + name.Length * 4.9f + 14;
        }
        svg.AppendLine("</svg>");
        return svg.ToString();
    }

    /// <summary>
    /// Handles only left clicks when columns exist. The zoom buttons are tested before the thumbs,
    /// and anything else goes to the base handler.
    /// </summary>
    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        if (e.Button == MouseButtons.Left && Count > 0)
        {
            PointF canvas = e.CanvasLocation;
            if (_plus.Contains(canvas))
            {
                // Each click multiplies or divides the zoom by 1.4 within 1 to 16 (1, 1.4, 1.96,
                // 2.74…). ExpireLayout makes the next layout rebuild the zoom bar and thumb.
                _zoomFactor = Clamp(_zoomFactor * 1.4f, 1f, 16f);
                ExpireLayout();
                sender.Invalidate();
                return GH_ObjectResponse.Handled;
            }
            if (_minus.Contains(canvas))
            {
                _zoomFactor = Clamp(_zoomFactor / 1.4f, 1f, 16f);
                ExpireLayout();
                sender.Invalidate();
                return GH_ObjectResponse.Handled;
            }

            if (_showSlider && _thumb.Contains(canvas))
            {
                _dragSlider = true;
                _grabPosition = canvas.X;
                _grabScroll = _scroll;
                // Capture makes the canvas send the following moves and the mouse-up to this
                // object until Release.
                return GH_ObjectResponse.Capture;
            }

            if (_showZoom && _zoomThumb.Contains(canvas))
            {
                _dragZoom = true;
                _grabPosition = canvas.Y;
                _grabScroll = _valueScroll;
                return GH_ObjectResponse.Capture;
            }
        }

        return base.RespondToMouseDown(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        if (_dragSlider)
        {
            // The thumb's free travel maps to the full scroll range. A 243 px track with a 121.5
            // px thumb and a _maxScroll of 243 turns a 60.75 px drag into 121.5 px of scroll.
            float travel = _slider.Width - _thumb.Width;
            if (travel > 0)
                _scroll = Clamp(_grabScroll + (e.CanvasLocation.X - _grabPosition) / travel * _maxScroll, 0, _maxScroll);
            float ratio = _maxScroll > 0 ? _scroll / _maxScroll : 0;
            // Only the thumb is moved here, without a new layout. Render picks up the new _scroll
            // directly.
            _thumb = new RectangleF(_slider.X + ratio * (_slider.Width - _thumb.Width), _thumb.Y, _thumb.Width, _thumb.Height);
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        if (_dragZoom)
        {
            float travel = _zoom.Height - _zoomThumb.Height;
            // A vertical drag adds its share of the free travel to valueScroll, which is clamped
            // to 0..1 and then moves the thumb.
            if (travel > 0)
                _valueScroll = Clamp(_grabScroll + (e.CanvasLocation.Y - _grabPosition) / travel, 0, 1f);
            _zoomThumb = new RectangleF(_zoomThumb.X, _zoom.Y + _valueScroll * (_zoom.Height - _zoomThumb.Height), _zoomThumb.Width, _zoomThumb.Height);
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        return base.RespondToMouseMove(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        if (_dragSlider || _dragZoom)
        {
            // Clears both drags and returns Release to end the capture started on mouse down.
            _dragSlider = _dragZoom = false;
            return GH_ObjectResponse.Release;
        }

        return base.RespondToMouseUp(sender, e);
    }

    /// <summary>
    /// Widest line the title or the legend row needs, so the card, and hence the right-hand
    /// output grips, stretch before anything is drawn outside the border.
    /// </summary>
    private float CaptionWidth()
    {
        if (_source == null)
            return 0;

        // 18 px covers the 9 px padding on both sides of the title. The legend sum uses the same
        // 13 px swatch and 12 px gap as the drawing.
        float width = GH_FontServer.StringWidth(_source.ChartTitle ?? string.Empty, TitleFont) + 18;
        float legend = PlotLeft + 9;    // swatch placement at the plot's left edge
        IReadOnlyList<(string Name, Color Colour)> entries = _source.Legend;
        if (entries != null)
        {
            foreach ((string Name, Color _) in entries)
                legend += 13 + GH_FontServer.StringWidth(Name, LabelFont) + 12;
        }

        return Math.Max(width, legend);
    }

    private static void DrawString(Graphics graphics, string text, RectangleF bounds, Font font, Color color, StringAlignment alignment)
    {
        using var brush = new SolidBrush(color);
        // Single line, vertically centred, with an ellipsis when the text does not fit its box.
        using var format = new StringFormat { Alignment = alignment, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
        graphics.DrawString(text, font, brush, bounds, format);
    }

    /// <summary>
    /// Rounds up to 1, 2 or 5 times a power of ten: 0.03 has magnitude 0.01 and residual 3, which
    /// gives 0.05. Zero or negative input returns 1.
    /// </summary>
    private static double NiceNumber(double value)
    {
        if (value <= 0)
            return 1;
        double magnitude = Math.Pow(10, Math.Floor(Math.Log10(value)));
        double residual = value / magnitude;
        double nice = residual <= 1 ? 1 : residual <= 2 ? 2 : residual <= 5 ? 5 : 10;
        return nice * magnitude;
    }

    /// <summary>
    /// Values of a million or more are divided by 1e6 and get an M suffix, and thousands get a k:
    /// 2500 becomes 2.5 in the StringTable format, followed by k.
    /// </summary>
    private static string FormatAxis(double value)
    {
        double absolute = Math.Abs(value);
        if (absolute >= 1000000)
            return (value / 1e6).ToString(StringTable.TextValue170()) + "M";
        if (absolute >= 1000)
            return (value / 1e3).ToString(StringTable.TextValue170()) + "k";
        return value.ToString(StringTable.TextValue170());
    }

    private static float Clamp(float value, float min, float max)
        => value < min ? min : (value > max ? max : value);

    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator in SVG coordinates whatever the
    /// machine locale is.
    /// </summary>
    private static string Num(double value) => value.ToString(StringTable.TextValue170(), CultureInfo.InvariantCulture);

    /// <summary>
    /// The alpha channel is dropped, so transparent colours come out fully opaque in the SVG.
    /// </summary>
    private static string Hex(Color colour) => $"#{colour.R:X2}{colour.G:X2}{colour.B:X2}";

    private static string Text(float x, float y, string content, int size, string weight, string fill, bool title = false)
    {
        // Ampersand is replaced first so that the entities added after it are not escaped again.
        string escaped = (content ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        string titleAttributes = title ? StringTable.TextValue180() : StringTable.TextValue62();
        return StringTable.TextValue181() + Num(x) + StringTable.TextValue157() + Num(y) + StringTable.TextValue182() + size + StringTable.TextValue183() + weight + StringTable.TextValue159() + fill + StringTable.TextValue54() + titleAttributes + StringTable.TextValue178() + escaped + StringTable.TextValue184();
    }

    // Pie wedge from angle 'from' to 'to' in degrees, clockwise, with a white separating stroke.
    private static string Arc(float cx, float cy, float r, double from, double to, string fill)
    {
        double fromRad = from * Math.PI / 180;
        double toRad = to * Math.PI / 180;
        float x1 = cx + (float)(Math.Cos(fromRad) * r);
        float y1 = cy + (float)(Math.Sin(fromRad) * r);
        float x2 = cx + (float)(Math.Cos(toRad) * r);
        float y2 = cy + (float)(Math.Sin(toRad) * r);
        // The large-arc flag is needed for wedges over 180 degrees, or the arc would take the
        // short way round. Sweep flag 1 runs clockwise in SVG's y-down coordinates, matching the
        // on-screen pie.
        int largeArc = to - from > 180 ? 1 : 0;
        return $"""<path d="M {Num(cx)} {Num(cy)} L {Num(x1)} {Num(y1)} A {Num(r)} {Num(r)} 0 {largeArc} 1 {Num(x2)} {Num(y2)} Z" fill="{fill}" stroke="#FFFFFF" stroke-width="1.2" />""";
    }
}
