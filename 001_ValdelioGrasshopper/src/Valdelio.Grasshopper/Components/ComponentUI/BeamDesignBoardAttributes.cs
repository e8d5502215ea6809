/*
 * Draws a design-results board under a component on the canvas. It shows a summary line, then for
 * each member a label, a utilisation bar with its value, and the governing check and case. When
 * the owner holds a single member, it shows that member's five section checks instead. Layout
 * sizes the board from the owner's row count and largest height and stores how many rows fit.
 * Render and DrawRow read that count and the board rectangle, so Layout must run first, and
 * nothing is drawn while the owner has no report.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Valdelio.Core.Analysis;
using Valdelio.Grasshopper.Components.Analysis;
using Valdelio.Grasshopper.Helpers;

namespace Valdelio.Grasshopper.Components.ComponentUI
{
    /// <summary>
    /// The beam design board below the component: a summary line, then one row per member with its
    /// utilisation bar, governing check and case, cut at the owner's largest height. A single member
    /// shows its section checks one per row instead.
    /// </summary>
    internal sealed class BeamDesignBoardAttributes : GH_ComponentAttributes
    {
        private const float RowHeight = 18f;
        private const float Gap = 4f;
        private const float Padding = 6f;
        private const float BoardWidth = 420f;
        private const float LabelWidth = 110f;
        private const float BarWidth = 90f;

        private static readonly Color BoardFill = Color.FromArgb(245, 247, 249);
        private static readonly Color BoardBorder = Color.FromArgb(200, 205, 212);
        private static readonly Color TextColor = Color.FromArgb(42, 46, 51);
        private static readonly Color FailColor = Color.Magenta;
        private static readonly Font BoardFont = GH_FontServer.NewFont(GH_FontServer.Standard, 6f);

        private readonly GH_BeamDesignBoard _board;
        private RectangleF _boardRect;
        /// <summary>
        /// This is the number of rows drawn; Layout sets it and Render reads it. Rows beyond it are
        /// counted in the "+N members" line.
        /// </summary>
        private int _visibleRows;

        public BeamDesignBoardAttributes(GH_BeamDesignBoard owner)
            : base(owner)
        {
            _board = owner;
        }

        protected override void Layout()
        {
            base.Layout();
            var bounds = Bounds;
            if (_board.Report == null)
            {
                _boardRect = RectangleF.Empty;
                return;
            }

            int rows = _board.SingleMember ? Checks(_board.Rows[0]).Length : _board.Rows.Count;
            // One row is kept for the summary line, and at least one row is always shown. A
            // MaxHeight of 200 gives (200 − 12) / 18 = 10.4, truncated to 10, minus 1, so 9 rows.
            int fitting = Math.Max(1, (int)((_board.MaxHeight - 2 * Padding) / RowHeight) - 1);
            _visibleRows = Math.Min(rows, fitting);
            // The height covers the summary row, the visible rows and an overflow line when rows
            // are cut. With 30 rows and 9 visible, that is 12 + (9 + 1 + 1) × 18 = 210 pixels.
            float height = 2 * Padding + (_visibleRows + 1 + (rows > _visibleRows ? 1 : 0)) * RowHeight;
            float width = Math.Max(BoardWidth, bounds.Width);
            _boardRect = new RectangleF(bounds.X, bounds.Bottom + Gap, width, height);
            // The bounds grow down to the board's bottom and right to its edge, so the board lies
            // inside the rectangle the canvas uses for this object.
            Bounds = RectangleF.FromLTRB(bounds.Left, bounds.Top, Math.Max(bounds.Right, _boardRect.Right), _boardRect.Bottom);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel != GH_CanvasChannel.Objects || _boardRect.IsEmpty || _board.Report == null)
                return;

            // Anti-aliasing is switched on for the board and the previous mode is restored at the
            // end, so other drawing on this Graphics is unaffected.
            var smoothing = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var fill = new SolidBrush(BoardFill))
                graphics.FillRectangle(fill, _boardRect);
            using (var border = new Pen(BoardBorder, 1f))
                graphics.DrawRectangle(border, _boardRect.X, _boardRect.Y, _boardRect.Width, _boardRect.Height);

            using var text = new SolidBrush(TextColor);
            float x = _boardRect.X + Padding;
            float y = _boardRect.Y + Padding;
            var report = _board.Report;
            graphics.DrawString(string.Format(CultureInfo.InvariantCulture, RhinoString.BeamDesignBoardSummary,
                report.Count, report.MaxOverallUtilisation, report.OverstressedCountOverall), BoardFont, text, x, y);
            y += RowHeight;

            if (_board.SingleMember)
            {
                var checks = Checks(_board.Rows[0]);
                for (int i = 0; i < _visibleRows; i++, y += RowHeight)
                    DrawRow(graphics, text, x, y, checks[i].Label, checks[i].Utilisation, string.Empty);
            }
            else
            {
                for (int i = 0; i < _visibleRows; i++, y += RowHeight)
                {
                    MemberDesignResult row = _board.Rows[i];
                    DrawRow(graphics, text, x, y, RhinoString.BeamDesignBoardSelectedMember + row.ElementId + " " + row.Section,
                        row.OverallUtilisation, row.OverallGoverning + " / " + row.GoverningCase);
                }
            }

            // This recounts rows the same way as Layout, so the overflow count matches the extra
            // line Layout reserved. The text lands below the last drawn row because the loops
            // advance y.
            int hidden = (_board.SingleMember ? Checks(_board.Rows[0]).Length : _board.Rows.Count) - _visibleRows;
            if (hidden > 0)
                graphics.DrawString("+" + hidden + RhinoString.BeamDesignBoardResultsSuffix, BoardFont, text, x, y);
            graphics.SmoothingMode = smoothing;
        }

        // Label, utilisation bar with its value, and a note to the right of the bar.
        private void DrawRow(Graphics graphics, Brush text, float x, float y, string label, double utilisation, string note)
        {
            using var trimmed = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
            graphics.DrawString(label, BoardFont, text, new RectangleF(x, y + 2f, LabelWidth - 6f, RowHeight), trimmed);
            float barX = x + LabelWidth;
            var bar = new RectangleF(barX, y + 3f, BarWidth, RowHeight - 6f);
            // Values above 1.0 are drawn magenta; 1.0 itself and anything lower take the gradient
            // colour.
            var colour = utilisation > 1.0 ? FailColor : ColorScale.GetGradientColor(utilisation);
            using (var fill = new SolidBrush(colour))
                graphics.FillRectangle(fill, bar.X, bar.Y, bar.Width * (float)Math.Min(1.0, Math.Max(0.0, utilisation)), bar.Height);
            using (var outline = new Pen(BoardBorder, 1f))
                graphics.DrawRectangle(outline, bar.X, bar.Y, bar.Width, bar.Height);
            graphics.DrawString(utilisation.ToString("0.00", CultureInfo.InvariantCulture), BoardFont, text, bar.Right + 4f, y + 2f);
            // The 36 pixels after the bar leave room for the value text, and the note is cut with
            // an ellipsis at the board's right padding.
            float noteX = bar.Right + 36f;
            graphics.DrawString(note, BoardFont, text, new RectangleF(noteX, y + 2f, _boardRect.Right - Padding - noteX, RowHeight), trimmed);
        }

        /// <summary>
        /// The five checks come in a fixed order. Layout and Render both take its length of 5 as
        /// the row count of the single-member view.
        /// </summary>
        private static (string Label, double Utilisation)[] Checks(MemberDesignResult member) => new[]
        {
            (RhinoString.BeamDesignBoardAxialCheck, member.Axial),
            (RhinoString.BeamDesignBoardBendingYCheck, member.BendingY),
            (RhinoString.BeamDesignBoardBendingZCheck, member.BendingZ),
            (RhinoString.BeamDesignBoardCombinedCheck, member.Combined),
            (RhinoString.BeamDesignBoardBucklingCheck, member.BucklingUtilisation),
        };
    }
}
