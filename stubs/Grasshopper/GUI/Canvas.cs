// Stand-in for Grasshopper's canvas (GH_Canvas, GH_Viewport, GH_CanvasMouseEvent, GH_Capsule, GH_FontServer): a WinForms control that lays out, renders and routes mouse events to object attributes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas
{
    /// <summary>
    /// Draws a document's top-level object attributes through a zoom-and-pan viewport and routes
    /// mouse events to them. Each paint lays out every attribute, renders a Wires pass and then an
    /// Objects pass for all of them, and raises CanvasPostPaintObjects. A mouse press hit-tests
    /// from the last attribute to the first, selects only the hit one, and keeps it as the capture
    /// target while its responses ask for capture. Unlike Grasshopper's canvas, this stub has no
    /// wheel zoom or drag panning, and it never renders the Groups or Overlay channels.
    /// </summary>
    public enum GH_CanvasChannel
    {
        Groups,
        Wires,
        Objects,
        Overlay
    }

    public enum GH_ObjectResponse
    {
        Ignore,
        Capture,
        Release,
        Handled
    }

    public enum GH_Palette
    {
        Normal,
        Hidden,
        Locked,
        Warning,
        Error,
        Black,
        White,
        Grey,
        Transparent
    }

    /// <summary>Maps canvas coordinates to control pixels: a zoom and a pan.</summary>
    public class GH_Viewport
    {
        public float Zoom { get; set; } = 1f;
        public PointF Tx { get; set; } = PointF.Empty;

        public PointF ProjectPoint(PointF canvasPoint) =>
            new PointF(canvasPoint.X * Zoom + Tx.X, canvasPoint.Y * Zoom + Tx.Y);

        public PointF UnprojectPoint(PointF controlPoint) =>
            new PointF((controlPoint.X - Tx.X) / Zoom, (controlPoint.Y - Tx.Y) / Zoom);
    }

    /// <summary>The editor surface: draws the document's objects and hands mouse events to their attributes.</summary>
    public class GH_Canvas : UserControl
    {
        public delegate void CanvasPostPaintObjectsEventHandler(GH_Canvas sender);

        private IGH_Attributes _captured;

        public GH_Canvas()
        {
            DoubleBuffered = true;
            BackColor = Color.FromArgb(212, 208, 200);
        }

        public GH_Document Document { get; set; }
        public GH_Viewport Viewport { get; } = new GH_Viewport();

        /// <summary>The graphics being painted to; null outside a paint.</summary>
        public Graphics Graphics { get; private set; }

        public event CanvasPostPaintObjectsEventHandler CanvasPostPaintObjects;

        private IEnumerable<IGH_Attributes> TopLevelAttributes() =>
            Document == null ? Enumerable.Empty<IGH_Attributes>() :
            Document.Objects.Select(o => o.Attributes).Where(a => a != null);

        /// <summary>Draws the document onto any graphics at the current zoom and pan.</summary>
        public void RenderDocument(Graphics graphics)
        {
            var state = graphics.Save();
            Graphics = graphics;
            try
            {
                graphics.TranslateTransform(Viewport.Tx.X, Viewport.Tx.Y);
                graphics.ScaleTransform(Viewport.Zoom, Viewport.Zoom);
                var attributes = TopLevelAttributes().ToList();
                foreach (var a in attributes) a.PerformLayout();
                foreach (var a in attributes) a.RenderToCanvas(this, GH_CanvasChannel.Wires);
                foreach (var a in attributes) a.RenderToCanvas(this, GH_CanvasChannel.Objects);
                CanvasPostPaintObjects?.Invoke(this);
            }
            finally
            {
                Graphics = null;
                graphics.Restore(state);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            RenderDocument(e.Graphics);
        }

        private IGH_Attributes HitTest(PointF canvasPoint)
        {
            foreach (var a in TopLevelAttributes().Reverse())
            {
                a.PerformLayout();
                if (a.Bounds.Contains(canvasPoint)) return a;
            }
            return null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            var args = new GH_CanvasMouseEvent(Viewport, e);
            var target = HitTest(args.CanvasLocation);
            foreach (var a in TopLevelAttributes()) a.Selected = a == target;
            if (target == null)
            {
                Invalidate();
                return;
            }

            var response = target.RespondToMouseDown(this, args);
            if (response == GH_ObjectResponse.Capture) _captured = target;
            if (response == GH_ObjectResponse.Ignore && e.Button == MouseButtons.Right && target.DocObject is GH_DocumentObject obj)
            {
                var menu = new ContextMenuStrip();
                obj.AppendMenuItems(menu);
                menu.Show(this, e.Location);
            }
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var args = new GH_CanvasMouseEvent(Viewport, e);
            var target = _captured ?? HitTest(args.CanvasLocation);
            if (target == null) return;
            if (target.RespondToMouseMove(this, args) == GH_ObjectResponse.Release) _captured = null;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            var args = new GH_CanvasMouseEvent(Viewport, e);
            var target = _captured ?? HitTest(args.CanvasLocation);
            if (target == null) return;
            var response = target.RespondToMouseUp(this, args);
            if (response == GH_ObjectResponse.Release || response == GH_ObjectResponse.Handled) _captured = null;
            Invalidate();
        }
    }

    /// <summary>The rounded box of a component with its parameter grips.</summary>
    public sealed class GH_Capsule : IDisposable
    {
        private readonly RectangleF _box;
        private readonly GH_Palette _palette;
        private readonly List<float> _inputGrips = new List<float>();
        private readonly List<float> _outputGrips = new List<float>();

        private GH_Capsule(RectangleF box, GH_Palette palette)
        {
            _box = box;
            _palette = palette;
        }

        public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette) => new GH_Capsule(box, palette);

        public void AddInputGrip(float y) => _inputGrips.Add(y);
        public void AddOutputGrip(float y) => _outputGrips.Add(y);

        private static Color Fill(GH_Palette palette)
        {
            switch (palette)
            {
                case GH_Palette.Warning: return Color.FromArgb(255, 140, 20);
                case GH_Palette.Error: return Color.FromArgb(200, 0, 0);
                case GH_Palette.Black: return Color.Black;
                case GH_Palette.White: return Color.White;
                case GH_Palette.Grey: return Color.Gray;
                case GH_Palette.Transparent: return Color.Transparent;
                case GH_Palette.Hidden: return Color.FromArgb(140, 140, 140);
                case GH_Palette.Locked: return Color.FromArgb(160, 160, 160);
                default: return Color.FromArgb(200, 200, 200);
            }
        }

        public void Render(Graphics graphics, bool selected, bool locked, bool hidden)
        {
            var palette = locked ? GH_Palette.Locked : hidden ? GH_Palette.Hidden : _palette;
            using (var path = new GraphicsPath())
            {
                float r = Math.Min(6f, Math.Min(_box.Width, _box.Height) / 2f);
                if (r <= 0f) path.AddRectangle(_box);
                else
                {
                    path.AddArc(_box.X, _box.Y, 2 * r, 2 * r, 180, 90);
                    path.AddArc(_box.Right - 2 * r, _box.Y, 2 * r, 2 * r, 270, 90);
                    path.AddArc(_box.Right - 2 * r, _box.Bottom - 2 * r, 2 * r, 2 * r, 0, 90);
                    path.AddArc(_box.X, _box.Bottom - 2 * r, 2 * r, 2 * r, 90, 90);
                    path.CloseFigure();
                }
                using (var brush = new SolidBrush(selected ? Color.FromArgb(150, 220, 120) : Fill(palette)))
                    graphics.FillPath(brush, path);
                using (var pen = new Pen(Color.Black, 1f))
                    graphics.DrawPath(pen, path);
            }
            foreach (var y in _inputGrips) DrawGrip(graphics, _box.Left, y);
            foreach (var y in _outputGrips) DrawGrip(graphics, _box.Right, y);
        }

        private static void DrawGrip(Graphics graphics, float x, float y)
        {
            var grip = new RectangleF(x - 3f, y - 3f, 6f, 6f);
            graphics.FillEllipse(Brushes.White, grip);
            graphics.DrawEllipse(Pens.Black, grip);
        }

        public void Dispose()
        {
        }
    }
}

namespace Grasshopper.GUI
{
    /// <summary>A mouse event on the canvas, in canvas coordinates.</summary>
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(GH_Viewport viewport, MouseEventArgs e)
        {
            Button = e.Button;
            Clicks = e.Clicks;
            Delta = e.Delta;
            ControlLocation = e.Location;
            CanvasLocation = viewport.UnprojectPoint(e.Location);
        }

        public MouseButtons Button { get; }
        public int Clicks { get; }
        public int Delta { get; }
        public Point ControlLocation { get; }
        public PointF CanvasLocation { get; }
    }
}

namespace Grasshopper.Kernel
{
    public static class GH_FontServer
    {
        public static Font Standard { get; } = new Font(FontFamily.GenericSansSerif, 8f);
        public static Font StandardAdjusted { get; } = new Font(FontFamily.GenericSansSerif, 7f);

        public static Font NewFont(Font font, float size) => new Font(font.FontFamily, size, font.Style);

        private static readonly Graphics Measure = Graphics.FromImage(new Bitmap(1, 1));

        public static int StringWidth(string text, Font font)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            lock (Measure)
                return (int)Math.Ceiling(Measure.MeasureString(text, font).Width);
        }
    }
}
