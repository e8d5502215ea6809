/*
 * Adds three stacked gradient buttons below the normal component body and, while ProgressPainter
 * reports progress for the owner, a progress strip below those. Each time Grasshopper lays the
 * component out, Layout recomputes the button rectangles and grows Bounds to fit them. Render
 * paints into those rectangles, and RespondToMouseDown hit-tests against the same list, so clicks
 * land on the positions from the latest Layout. Each button's Click delegate is bound once, in the
 * constructor, to a method of the owning GH_ReadEtabs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Valdelio.Grasshopper.Components.Connectors.Etabs;
using Valdelio.Grasshopper.Helpers;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Localization;

namespace Valdelio.Grasshopper.Components.ComponentUI
{
    /// <summary>
    /// Custom attributes for <see cref="GH_ReadEtabs"/>: a vertical stack of
    /// three action buttons — select the file, read, and read-and-bake —
    /// followed by a progress bar while the component reports progress.
    /// </summary>
    public class ReadEtabsComponentAttributes : GH_ComponentAttributes
    {
        private const int _buttonHeight = 22;
        private const int _buttonGap = 3;
        private const int _outerMargin = 4;
        private const float _cornerRadius = 5f;

        private static readonly Color _buttonTopColor = Color.FromArgb(102, 187, 106);
        private static readonly Color _buttonBottomColor = Color.FromArgb(46, 125, 50);
        private static readonly Color _buttonBorderColor = Color.FromArgb(27, 94, 32);

        private readonly GH_ReadEtabs _owner;
        /// <summary>
        /// The order here sets the top-to-bottom drawing order and the index that maps a hit
        /// rectangle back to its Click delegate.
        /// </summary>
        private readonly (string Label, Action Click)[] _buttons;
        /// <summary>
        /// Rebuilt by every Layout; its indices match those of _buttons.
        /// </summary>
        private readonly List<RectangleF> _buttonRects = new();
        /// <summary>
        /// Stays empty while no progress is reported; Render draws into it only after
        /// TryGetProgress succeeds.
        /// </summary>
        private RectangleF _progressRect = RectangleF.Empty;

        public ReadEtabsComponentAttributes(GH_ReadEtabs owner)
            : base(owner)
        {
            _owner = owner;
            _buttons = new[]
            {
                (Label: StringTable.TextValue262(), Click: (Action) owner.SelectFile),
                (Label: StringTable.TextValue263(), Click: (Action) owner.RequestRead),
                (Label: StringTable.TextValue264(), Click: (Action) owner.RequestReadAndBake)
            };
        }

        protected override void Layout()
        {
            base.Layout();

            _buttonRects.Clear();

            var bounds = Bounds;
            // Narrow components are widened to at least 90 units so the button labels have room.
            var width = Math.Max(bounds.Width, 90f);
            // With three buttons this is 3*22 + 2*3 gaps + 2*4 margins = 80 units added below the
            // body.
            var totalButtonHeight = (_buttons.Length * _buttonHeight) + ((_buttons.Length - 1) * _buttonGap) + (_outerMargin * 2);
            Bounds = new RectangleF(bounds.X, bounds.Y, width, bounds.Height + totalButtonHeight);

            // Positions come from the bounds captured before growing, so with three buttons they
            // start at 4, 29 and 54 units below the original body bottom.
            var top = bounds.Bottom + _outerMargin;
            for (var i = 0; i < _buttons.Length; i++)
            {
                _buttonRects.Add(new RectangleF(bounds.X + _outerMargin, top, width - (_outerMargin * 2), _buttonHeight));
                top += _buttonHeight + _buttonGap;
            }

            // Checked only at layout time, so the extra 20 units appear or disappear only when the
            // attributes are laid out again.
            if (ProgressPainter.TryGetProgress(Owner, out _, out _))
            {
                // Measured from the already grown Bounds, so the 16-unit bar sits 2 units under
                // the button margin, and the 20-unit growth leaves 2 units beneath it.
                _progressRect = new RectangleF(bounds.X + _outerMargin, Bounds.Bottom + 2f, width - (_outerMargin * 2), 16f);
                Bounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height + 20f);
            }
            else
            {
                _progressRect = RectangleF.Empty;
            }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            // Buttons and bar are drawn only in the Objects channel, on top of what the base has
            // already painted.
            if (channel != GH_CanvasChannel.Objects)
            {
                return;
            }

            // The smoothing mode is saved here and put back at the end so later drawing on the
            // shared Graphics is unaffected.
            var oldSmoothingMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            for (var i = 0; i < _buttonRects.Count; i++)
            {
                var rect = _buttonRects[i];
                using var path = CreateRoundedRectangle(rect, _cornerRadius);
                using var brush = new LinearGradientBrush(
                    RectangleF.Inflate(rect, 1f, 1f),
                    _buttonTopColor,
                    _buttonBottomColor,
                    LinearGradientMode.Vertical);
                using var border = new Pen(_buttonBorderColor, 1f);
                graphics.FillPath(brush, path);
                graphics.DrawPath(border, path);

                // Labels are centred in their button and cut with an ellipsis when wider than it.
                using var format = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center,
                    Trimming = StringTrimming.EllipsisCharacter
                };
                graphics.DrawString(_buttons[i].Label, GH_FontServer.StandardAdjusted, Brushes.White, rect, format);
            }

            if (ProgressPainter.TryGetProgress(Owner, out var fraction, out var label))
            {
                ProgressPainter.DrawProgressBar(graphics, _progressRect, fraction, label);
            }

            graphics.SmoothingMode = oldSmoothingMode;
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                for (var i = 0; i < _buttonRects.Count; i++)
                {
                    // The test uses canvas coordinates, the same space the rectangles were laid
                    // out in.
                    if (_buttonRects[i].Contains(e.CanvasLocation))
                    {
                        _buttons[i].Click?.Invoke();
                        // Returning Handled stops the click from reaching the base handler below.
                        return GH_ObjectResponse.Handled;
                    }
                }
            }

            // Right clicks and clicks outside the buttons keep the normal component behaviour.
            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// Builds the outline from four quarter arcs, clockwise from the top-left corner.
        /// GraphicsPath joins consecutive arcs with the straight sides, and CloseFigure joins the
        /// last arc back to the first. A radius over half the rectangle's height would make the
        /// arcs overlap; here 5 against 22-unit buttons.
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
