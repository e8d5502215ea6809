/*
 * Draws a panel above a load viewer component on the Grasshopper canvas and handles clicks on it.
 * The panel shows a colour legend for each legend row, a checkbox for each load case and two
 * checkboxes for line and area display. Layout grows the component bounds upward by the panel
 * height and stores a rectangle for each case row and toggle. Render and RespondToMouseDown both
 * read those rectangles, so drawing and hit tests follow the latest layout. Row data, colour
 * mapping and toggle state come from the owning GH_LoadViewer, and clicks are passed back to it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Valdelio.Grasshopper.Components.Loads;
using Localization;

namespace Valdelio.Grasshopper.Helpers
{
    internal sealed class LoadViewerAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Height of one legend row, which holds a caption, the colour bar and the minimum and
        /// maximum labels.
        /// </summary>
        private const float RowHeight = 33f;
        /// <summary>
        /// Height of one checkbox row, shared by the case rows and the line and area toggles.
        /// </summary>
        private const float ToggleRowHeight = 16f;
        private const float Gap = 7f;
        private const float Margin = 5f;
        private const float MinimumWidth = 170f;
        private static readonly Color FillColor = Color.FromArgb(245, 247, 249);
        private static readonly Color BorderColor = Color.FromArgb(220, 223, 227);
        private static readonly Color TextColor = Color.FromArgb(42, 46, 51);
        private static readonly Color MutedTextColor = Color.FromArgb(154, 160, 166);
        private static readonly Color ActiveCheckColor = Color.FromArgb(46, 125, 50);
        private static readonly Font Font = GH_FontServer.NewFont(GH_FontServer.Standard, 5F);
        private readonly GH_LoadViewer owner;
        /// <summary>
        /// Filled by Layout; the entry at index i belongs to owner.CaseRows[i].
        /// </summary>
        private readonly System.Collections.Generic.List<RectangleF> caseRowBounds = new();
        /// <summary>
        /// Holds either nothing or exactly two rectangles: the line toggle first, then the area
        /// toggle.
        /// </summary>
        private readonly System.Collections.Generic.List<RectangleF> toggleBounds = new();
        private RectangleF headerBounds;
        private RectangleF separatorBounds;

        public LoadViewerAttributes(GH_LoadViewer owner)
            : base(owner) => this.owner = owner;

        protected override void Layout()
        {
            // The base layout sizes the normal component body first, and the panel is then stacked
            // on top of it.
            base.Layout();
            this.caseRowBounds.Clear();
            this.toggleBounds.Clear();
            this.separatorBounds = RectangleF.Empty;

            var bounds = this.Bounds;
            var width = Math.Max(bounds.Width, MinimumWidth);
            var legendCount = this.owner.LegendRows.Count;
            var caseCount = this.owner.CaseRows.Count;
            var hasRows = legendCount + caseCount > 0;
            // 23 is Gap (7) plus one toggle row (16), which leaves room for the separator and the
            // line and area toggles.
            var separatorHeight = hasRows ? 23f : 0f;
            // Example: 2 legends and 3 cases give 2*33 + 3*16 + 23 + 3*5 = 152 units. With no rows
            // the height is 0 and no panel is drawn.
            var contentHeight = hasRows
                ? (legendCount * RowHeight) + (caseCount * ToggleRowHeight) + separatorHeight + (Margin * 3f)
                : 0f;

            // The top edge moves up by the panel height and the height grows by the same amount,
            // so the component body keeps its place; width is at least 170.
            this.Bounds = new RectangleF(bounds.X, bounds.Y - contentHeight, width, bounds.Height + contentHeight);
            // The last margin is left out, so a 5-unit gap separates the panel from the component
            // body.
            this.headerBounds = contentHeight > 0
                ? new RectangleF(bounds.X, bounds.Y - contentHeight, width, contentHeight - Margin)
                : RectangleF.Empty;

            // Case rows start after the top margin and all legend rows, the same order in which
            // Render draws legends from headerBounds.Y + Margin.
            var y = this.headerBounds.Y + Margin + (legendCount * RowHeight);
            for (var index = 0; index < caseCount; index++)
            {
                this.caseRowBounds.Add(new RectangleF(
                    this.headerBounds.X + 2f,
                    y,
                    this.headerBounds.Width - 4f,
                    ToggleRowHeight));
                y += ToggleRowHeight;
            }

            if (hasRows)
            {
                // The separator line is drawn at the top of this rectangle, half a gap below the
                // last case row.
                var separatorY = y + (Gap / 2f);
                this.separatorBounds = new RectangleF(
                    this.headerBounds.X + 2f,
                    separatorY,
                    this.headerBounds.Width - 4f,
                    separatorHeight - Gap);
                y += Gap;
                // The line and area toggles split the row width in half, inset 2 units on each
                // side like the case rows.
                var halfWidth = (this.headerBounds.Width - 4f) / 2f;
                this.toggleBounds.Add(new RectangleF(this.headerBounds.X + 2f, y, halfWidth, ToggleRowHeight));
                this.toggleBounds.Add(new RectangleF(this.headerBounds.X + 2f + halfWidth, y, halfWidth, ToggleRowHeight));
            }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            // The panel is painted only on the objects channel and only when Layout produced a
            // panel.
            if (channel != GH_CanvasChannel.Objects || this.headerBounds.IsEmpty)
            {
                return;
            }

            // Anti-aliasing is reset in the finally block, so later canvas drawing gets the
            // previous mode back even if painting throws.
            var previousSmoothing = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            try
            {
                using (var path = CreateRoundedPath(this.headerBounds, 4f))
                using (var fill = new SolidBrush(FillColor))
                using (var border = new Pen(BorderColor, 1f))
                {
                    graphics.FillPath(fill, path);
                    graphics.DrawPath(border, path);
                }

                using (var textBrush = new SolidBrush(TextColor))
                using (var subBrush = new SolidBrush(MutedTextColor))
                using (var rightAligned = new StringFormat { Alignment = StringAlignment.Far })
                {
                    var legendY = this.headerBounds.Y + Margin;
                    foreach (var (text, minimum, maximum) in this.owner.LegendRows)
                    {
                        graphics.DrawString(text, Font, textBrush, this.headerBounds.X + 6f, legendY);
                        var barBounds = new RectangleF(
                            this.headerBounds.X + 6f,
                            legendY + 12f,
                            this.headerBounds.Width - 12f,
                            7f);
                        // The gradient is drawn as 48 flat slices, each coloured at the midpoint
                        // of its slice on a 0 to 1 scale: step 0 samples 0.5/48 ≈ 0.0104 and step
                        // 47 samples ≈ 0.9896.
                        const int steps = 48;
                        for (var step = 0; step < steps; step++)
                        {
                            using (var brush = new SolidBrush(this.owner.MapColor((step + 0.5) / steps)))
                            {
                                // Each slice is widened by 0.7 units so that anti-aliasing leaves
                                // no light seams between neighbours.
                                graphics.FillRectangle(
                                    brush,
                                    barBounds.X + (barBounds.Width * step / steps),
                                    barBounds.Y,
                                    (barBounds.Width / steps) + 0.7f,
                                    barBounds.Height);
                            }
                        }
                        using (var pen = new Pen(BorderColor, 1f))
                        {
                            graphics.DrawRectangle(pen, barBounds.X, barBounds.Y, barBounds.Width, barBounds.Height);
                        }
                        graphics.DrawString(
                            minimum.ToString(StringTable.TextValue123()),
                            Font,
                            textBrush,
                            barBounds.X - 1f,
                            barBounds.Bottom + 1f);
                        // The maximum is right-aligned in a box that ends 3 units past the bar's
                        // right edge; the minimum starts at the bar's left edge.
                        graphics.DrawString(
                            maximum.ToString(StringTable.TextValue123()),
                            Font,
                            textBrush,
                            new RectangleF(barBounds.X, barBounds.Bottom + 1f, barBounds.Width + 3f, 11f),
                            rightAligned);
                        legendY += RowHeight;
                    }

                    // Both counts bound the loop so that a CaseRows list that changed since the
                    // last Layout cannot cause an index error.
                    for (var index = 0; index < this.caseRowBounds.Count && index < this.owner.CaseRows.Count; index++)
                    {
                        var (text, active, count) = this.owner.CaseRows[index];
                        this.DrawToggle(graphics, this.caseRowBounds[index], text, active, count, textBrush, subBrush, rightAligned);
                    }

                    if (this.separatorBounds.Height > 0)
                    {
                        using (var pen = new Pen(BorderColor, 1f))
                        {
                            graphics.DrawLine(
                                pen,
                                this.headerBounds.X + 6f,
                                this.separatorBounds.Y,
                                this.headerBounds.Right - 6f,
                                this.separatorBounds.Y);
                        }
                    }

                    if (this.toggleBounds.Count >= 2)
                    {
                        // The display toggles pass no count, so no count label is drawn beside
                        // them.
                        this.DrawToggle(graphics, this.toggleBounds[0], StringTable.TextValue124(), this.owner.ShowLine, null, textBrush, subBrush, rightAligned);
                        this.DrawToggle(graphics, this.toggleBounds[1], StringTable.TextValue125(), this.owner.ShowArea, null, textBrush, subBrush, rightAligned);
                    }
                }
            }
            finally
            {
                graphics.SmoothingMode = previousSmoothing;
            }
        }

        private void DrawToggle(
            Graphics graphics,
            RectangleF bounds,
            string text,
            bool active,
            int? count,
            SolidBrush textBrush,
            SolidBrush subBrush,
            StringFormat rightAligned)
        {
            // A 10-by-10 box inset 3 units from the top sits centred in a 16-unit row.
            var box = new RectangleF(bounds.X + 4f, bounds.Y + 3f, 10f, 10f);
            using (var path = CreateRoundedPath(box, 2f))
            using (var fill = new SolidBrush(active ? ActiveCheckColor : Color.White))
            using (var border = new Pen(active ? ActiveCheckColor : MutedTextColor, 1f))
            {
                graphics.FillPath(fill, path);
                graphics.DrawPath(border, path);
            }

            if (active)
            {
                using (var check = new Pen(Color.White, 1.6f)
                {
                    StartCap = LineCap.Round,
                    EndCap = LineCap.Round,
                })
                {
                    // Two strokes draw a check mark sized to the 10-unit box.
                    graphics.DrawLine(check, box.X + 2.2f, box.Y + 5.2f, box.X + 4.2f, box.Y + 7.4f);
                    graphics.DrawLine(check, box.X + 4.2f, box.Y + 7.4f, box.X + 7.8f, box.Y + 2.6f);
                }
            }

            // Unchecked rows use the muted colour for their label.
            graphics.DrawString(text, Font, active ? textBrush : subBrush, box.Right + 4f, bounds.Y + 1.5f);
            if (count.HasValue)
            {
                // The count sits right-aligned 4 units from the row's right edge, between two
                // table strings.
                graphics.DrawString(
                    $"{StringTable.TextValue126()}{count.Value}{StringTable.TextValue14()}",
                    Font,
                    subBrush,
                    new RectangleF(bounds.X, bounds.Y + 1.5f, bounds.Width - 4f, 11f),
                    rightAligned);
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only left clicks are handled here; other buttons and clicks outside the stored
            // rectangles go to the base handler for normal selection and dragging.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (this.toggleBounds.Count >= 2 && this.toggleBounds[0].Contains(e.CanvasLocation))
                {
                    this.owner.ToggleLine();
                    return GH_ObjectResponse.Handled;
                }
                if (this.toggleBounds.Count >= 2 && this.toggleBounds[1].Contains(e.CanvasLocation))
                {
                    this.owner.ToggleArea();
                    return GH_ObjectResponse.Handled;
                }
                for (var index = 0; index < this.caseRowBounds.Count && index < this.owner.CaseRows.Count; index++)
                {
                    if (this.caseRowBounds[index].Contains(e.CanvasLocation))
                    {
                        // The case is toggled by its text, the first tuple item, not by its
                        // position.
                        this.owner.ToggleCase(this.owner.CaseRows[index].Item1);
                        return GH_ObjectResponse.Handled;
                    }
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// Builds a rounded rectangle from four quarter arcs, clockwise from the top-left corner.
        /// Arcs in one figure are joined by straight edges, and CloseFigure links the last arc back
        /// to the first. The caller disposes the returned path.
        /// </summary>
        private static GraphicsPath CreateRoundedPath(RectangleF bounds, float radius)
        {
            var diameter = radius * 2f;
            var path = new GraphicsPath();
            path.AddArc(bounds.X, bounds.Y, diameter, diameter, 180f, 90f);
            path.AddArc(bounds.Right - diameter, bounds.Y, diameter, diameter, 270f, 90f);
            path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0f, 90f);
            path.AddArc(bounds.X, bounds.Bottom - diameter, diameter, diameter, 90f, 90f);
            path.CloseFigure();
            return path;
        }
    }
}
