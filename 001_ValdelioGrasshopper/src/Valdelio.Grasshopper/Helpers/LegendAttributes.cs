/*
 * Grows the component's attributes upward to make room for a legend panel above the normal body.
 * Layout sizes the panel from how many samples the ISampleSource holds. Render walks the same
 * Samples list and draws, for each sample, a label, a 48-slice colour bar from ColorForValue over
 * 0 to 1, and the minimum and maximum under the bar's ends. Row positions come from the list at
 * render time but the panel height from layout time, so the two agree only if Layout runs after
 * the samples change.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Localization;

namespace Valdelio.Grasshopper.Helpers
{
    /// <summary>
    /// Component attributes that draw a colour legend above the component:
    /// one labelled gradient bar per sample, with its minimum and maximum.
    /// </summary>
    internal sealed class LegendAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Per row: the label at the top, the bar 12 units down and 7 tall, and the min/max text
        /// from 20 units down; 33 leaves spacing before the next row.
        /// </summary>
        private const float _rowHeight = 33f;
        private const float _margin = 5f;
        private const float _minimumWidth = 150f;

        private static readonly Color _backgroundColor = Color.FromArgb(245, 247, 249);
        private static readonly Color _borderColor = Color.FromArgb(220, 223, 227);
        private static readonly Color _textColor = Color.FromArgb(42, 46, 51);
        private static readonly Font _labelFont = GH_FontServer.NewFont(GH_FontServer.Standard, 5f);

        private readonly ISampleSource _source;
        private RectangleF _legendRect;

        public LegendAttributes(GH_Component owner, ISampleSource source)
            : base(owner)
        {
            _source = source;
        }

        protected override void Layout()
        {
            base.Layout();

            var bounds = Bounds;
            var count = _source.Samples.Count;
            // Example: two samples give 2*33 + 10 = 76 units; with no samples the legend takes no
            // space at all.
            var legendHeight = count > 0 ? (count * _rowHeight) + 10f : 0f;
            var width = Math.Max(bounds.Width, _minimumWidth);
            // Y moves up by the legend height, so the body keeps its place and the legend grows
            // above it.
            Bounds = new RectangleF(bounds.X, bounds.Y - legendHeight, width, bounds.Height + legendHeight);
            // The panel is 5 units shorter than the space reserved, which leaves a gap above the
            // body; for two samples it is 71 tall.
            _legendRect = legendHeight > 0f
                ? new RectangleF(bounds.X, bounds.Y - legendHeight, width, legendHeight - _margin)
                : RectangleF.Empty;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            // An empty rectangle means there were no samples at the last Layout, so nothing extra
            // is drawn.
            if (channel != GH_CanvasChannel.Objects || _legendRect.IsEmpty)
            {
                return;
            }

            var oldSmoothingMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // The finally block restores the caller's smoothing mode even if drawing a sample
            // throws.
            try
            {
                using (var path = CreateRoundedRectangle(_legendRect, 4f))
                {
                    using (var fill = new SolidBrush(_backgroundColor))
                    {
                        graphics.FillPath(fill, path);
                    }

                    using (var border = new Pen(_borderColor, 1f))
                    {
                        graphics.DrawPath(border, path);
                    }
                }

                using var textBrush = new SolidBrush(_textColor);
                using var rightAligned = new StringFormat { Alignment = StringAlignment.Far };

                var y = _legendRect.Y + _margin;
                foreach (var (label, minimum, maximum) in _source.Samples)
                {
                    graphics.DrawString(label, _labelFont, textBrush, _legendRect.X + 6f, y);

                    var bar = new RectangleF(_legendRect.X + 6f, y + 12f, _legendRect.Width - 12f, 7f);
                    // 48 flat slices approximate a gradient. Each is coloured at its midpoint, so
                    // the first uses 0.5/48 and the last 47.5/48, and the exact ends 0 and 1 are
                    // never sampled.
                    for (var step = 0; step < 48; step++)
                    {
                        using var stepBrush = new SolidBrush(_source.ColorForValue((step + 0.5) / 48.0));
                        // Each slice is drawn 0.7 units wider than its share so it overlaps the
                        // next one and fractional edges leave no visible seams.
                        graphics.FillRectangle(stepBrush, bar.X + (bar.Width * step / 48f), bar.Y, (bar.Width / 48f) + 0.7f, bar.Height);
                    }

                    using (var outline = new Pen(_borderColor, 1f))
                    {
                        graphics.DrawRectangle(outline, bar.X, bar.Y, bar.Width, bar.Height);
                    }

                    // The minimum starts under the bar's left end. The maximum is right-aligned in
                    // a box 3 units wider than the bar, so it ends near the bar's right end. Both
                    // use the same format string from the string table.
                    graphics.DrawString(minimum.ToString(StringTable.TextValue123()), _labelFont, textBrush, bar.X - 1f, bar.Bottom + 1f);
                    graphics.DrawString(
                        maximum.ToString(StringTable.TextValue123()),
                        _labelFont,
                        textBrush,
                        new RectangleF(bar.X, bar.Bottom + 1f, bar.Width + 3f, 11f),
                        rightAligned);
                    y += _rowHeight;
                }
            }
            finally
            {
                graphics.SmoothingMode = oldSmoothingMode;
            }
        }

        /// <summary>
        /// Same quarter-arc outline as the button shape in the other attributes; a radius of 4
        /// gives 8-unit corner arcs on the panel.
        /// </summary>
        private static GraphicsPath CreateRoundedRectangle(RectangleF rect, float radius)
        {
            var diameter = radius * 2f;
            var path = new GraphicsPath();
            path.AddArc(rect.X, rect.Y, diameter, diameter, 180f, 90f);
            path.AddArc(rect.Right - diameter, rect.Y, diameter, diameter, 270f, 90f);
            path.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0f, 90f);
            path.AddArc(rect.X, rect.Bottom - diameter, diameter, diameter, 90f, 90f);
            path.CloseFigure();
            return path;
        }
    }
}
