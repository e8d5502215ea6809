/*
 * Extends a component's canvas box with a column of clickable buttons below its body and, while
 * the owner reports progress, a progress bar under them. Layout computes one rectangle per button
 * and grows the bounds to cover them. Render draws each label in the rectangle with the same
 * index, and a left mouse press inside a rectangle runs that button's action. Both Render and
 * mouse handling read the rectangles Layout fills, so Layout has to run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Valdelio.Grasshopper.Helpers;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Valdelio.Grasshopper.Components.ComponentUI
{
    /// <summary>
    /// Component attributes with a row of labelled buttons under the body, one per
    /// (label, action) pair, stacked top to bottom; a click on a button runs its action.
    /// A progress bar follows while the owner reports progress.
    /// </summary>
    public class ActionButtonsComponentAttributes : GH_ComponentAttributes
    {
        private const float ButtonHeight = 22f;
        private const float ButtonGap = 3f;
        private const float Margin = 4f;

        private readonly (string Label, Action Click)[] _buttons;
        private readonly List<RectangleF> _buttonRects = new();
        private RectangleF _progressRect = RectangleF.Empty;

        public ActionButtonsComponentAttributes(GH_Component owner, params (string, Action)[] buttons)
            : base(owner)
        {
            // A null array becomes empty, so Layout adds no buttons and the box only grows by 5
            // pixels.
            _buttons = buttons ?? Array.Empty<(string, Action)>();
        }

        protected override void Layout()
        {
            base.Layout();
            _buttonRects.Clear();

            RectangleF body = Bounds;
            // Buttons get at least 90 pixels of width, less a 4-pixel margin on each side.
            float width = Math.Max(body.Width, 90f);
            float top = body.Bottom + Margin;
            foreach (var _ in _buttons)
            {
                _buttonRects.Add(new RectangleF(body.X + Margin, top, width - 2 * Margin, ButtonHeight));
                top += ButtonHeight + ButtonGap;
            }
            // With two buttons, top = body bottom + 4 + 2 × 25. Dropping the last gap and adding
            // the margin makes the box 55 pixels taller than the body.
            Bounds = new RectangleF(body.X, body.Y, width, top - ButtonGap + Margin - body.Y);

            _progressRect = RectangleF.Empty;
            // Room for the bar is reserved only if progress is reported at layout time: 2 pixels
            // above a 16-pixel bar and 2 below it, 20 in all.
            if (ProgressPainter.TryGetProgress(Owner, out _, out _))
            {
                _progressRect = new RectangleF(body.X + Margin, Bounds.Bottom + 2f, width - 2 * Margin, 16f);
                Bounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height + 20f);
            }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel != GH_CanvasChannel.Objects) return;

            using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };
            for (int i = 0; i < _buttonRects.Count; i++)
            {
                using (var capsule = GH_Capsule.CreateCapsule(_buttonRects[i], GH_Palette.Black))
                    capsule.Render(graphics, false, Owner.Locked, false);
                graphics.DrawString(_buttons[i].Label, GH_FontServer.StandardAdjusted, Brushes.White, _buttonRects[i], format);
            }

            if (ProgressPainter.TryGetProgress(Owner, out float fraction, out string label))
                ProgressPainter.DrawProgressBar(graphics, _progressRect, fraction, label);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                for (int i = 0; i < _buttonRects.Count; i++)
                {
                    if (!_buttonRects[i].Contains(e.CanvasLocation)) continue;
                    // The press counts as handled even when the action is null, so the base class
                    // never sees a press on a button. Presses elsewhere, or with other mouse
                    // buttons, fall through to it.
                    _buttons[i].Click?.Invoke();
                    return GH_ObjectResponse.Handled;
                }
            }
            return base.RespondToMouseDown(sender, e);
        }
    }
}
