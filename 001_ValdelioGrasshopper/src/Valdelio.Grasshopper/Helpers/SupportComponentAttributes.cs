/*
 * Adds a two-by-three grid of clickable degree-of-freedom boxes to the box of the support
 * component it is attached to. Layout makes the component taller and stores each grid box in
 * toggleBounds. Render and the mouse handler both read that array, so the drawing and the hit test
 * always follow the last layout. The owner holds the Translation and Rotation flags: Render only
 * reads them, and a click passes a row and axis back to the owner.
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
    /// <summary>
    /// Draws the support's six degree-of-freedom toggles under the component, translations
    /// (Tx, Ty, Tz) in one row and rotations (Rx, Ry, Rz) in the next; a click fixes or frees one.
    /// </summary>
    internal sealed class SupportComponentAttributes : GH_ComponentAttributes
    {
        private const float ToggleHeight = 18f;
        private const float Margin = 4f;
        private const float MinimumWidth = 120f;
        private static readonly Color FixedColor = Color.FromArgb(46, 125, 50);
        private static readonly Color FreeColor = Color.White;
        private static readonly Color BorderColor = Color.FromArgb(27, 94, 32);
        private static readonly Font Font = GH_FontServer.NewFont(GH_FontServer.Standard, 6F);
        private readonly GH_Support owner;
        /// <summary>
        /// Indexed [row, axis]: row 0 holds the translation boxes and row 1 the rotation boxes.
        /// Until Layout fills the array every rectangle is empty, so no click can hit one.
        /// </summary>
        private readonly RectangleF[,] toggleBounds = new RectangleF[2, 3];

        public SupportComponentAttributes(GH_Support owner)
            : base(owner) => this.owner = owner;

        protected override void Layout()
        {
            base.Layout();
            var bounds = this.Bounds;
            // The grid needs a width of at least 120. The extra height is two toggle rows plus
            // three margins: 2 × 18 + 3 × 4 = 48.
            var width = Math.Max(bounds.Width, MinimumWidth);
            this.Bounds = new RectangleF(bounds.X, bounds.Y, width, bounds.Height + (2f * ToggleHeight) + (3f * Margin));

            // Four margins share the width: the left edge, two gaps and the right edge. At the
            // minimum width each box is (120 − 16) / 3 ≈ 34.7 wide.
            var toggleWidth = (width - (4f * Margin)) / 3f;
            for (var row = 0; row < 2; row++)
            {
                for (var axis = 0; axis < 3; axis++)
                {
                    // The local bounds are from before the enlargement, so the first row starts
                    // one margin below the old bottom and the second row starts 22 lower.
                    this.toggleBounds[row, axis] = new RectangleF(
                        bounds.X + Margin + (axis * (toggleWidth + Margin)),
                        bounds.Bottom + Margin + (row * (ToggleHeight + Margin)),
                        toggleWidth,
                        ToggleHeight);
                }
            }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            // The boxes are drawn only on the objects channel, on top of the body the base has
            // just drawn.
            if (channel != GH_CanvasChannel.Objects)
            {
                return;
            }

            // These labels must be in the same [row, axis] order as toggleBounds and the owner's
            // flags.
            string[,] labels =
            {
                { StringTable.TextValue87(), StringTable.TextValue88(), StringTable.TextValue89() },
                { StringTable.TextValue90(), StringTable.TextValue91(), StringTable.TextValue92() },
            };
            // Restoring the mode in finally keeps it right for later canvas drawing, even if
            // drawing a box throws.
            var previousSmoothing = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            try
            {
                using (var centerFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                using (var border = new Pen(BorderColor, 1f))
                {
                    for (var row = 0; row < 2; row++)
                    {
                        for (var axis = 0; axis < 3; axis++)
                        {
                            var restrained = row == 0 ? this.owner.Translation[axis] : this.owner.Rotation[axis];
                            var box = this.toggleBounds[row, axis];
                            // The colours swap with the state: a fixed freedom is a green box with
                            // white text, and a free one is a white box with green text.
                            using (var fill = new SolidBrush(restrained ? FixedColor : FreeColor))
                            using (var text = new SolidBrush(restrained ? FreeColor : FixedColor))
                            {
                                graphics.FillRectangle(fill, box);
                                graphics.DrawRectangle(border, box.X, box.Y, box.Width, box.Height);
                                graphics.DrawString(labels[row, axis], Font, text, box, centerFormat);
                            }
                        }
                    }
                }
            }
            finally
            {
                graphics.SmoothingMode = previousSmoothing;
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                for (var row = 0; row < 2; row++)
                {
                    for (var axis = 0; axis < 3; axis++)
                    {
                        if (this.toggleBounds[row, axis].Contains(e.CanvasLocation))
                        {
                            // row == 1 selects the rotation flags, which matches Render reading
                            // Rotation for row 1.
                            this.owner.ToggleDof(row == 1, axis);
                            // Handled ends the event here, so the base handler does not also act
                            // on a click meant for a toggle.
                            return GH_ObjectResponse.Handled;
                        }
                    }
                }
            }
            return base.RespondToMouseDown(sender, e);
        }
    }
}
