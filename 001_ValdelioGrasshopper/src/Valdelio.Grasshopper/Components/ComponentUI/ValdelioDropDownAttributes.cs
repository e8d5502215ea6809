/*
 * Adds one tile per choice list below the component's normal body, each a caption lane over a
 * rounded combo box, and opens a popup menu when a box is clicked. Layout grows the bounds and
 * records the caption and box rectangles, and both Render and the mouse handler read those stored
 * rectangles, so nothing is drawn or clickable until Layout has run. The item, selection and
 * caption lists belong to the caller and are only read here. Picking a menu entry hands the list
 * index and value index to the caller's callback and then expires the component so it solves
 * again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Valdelio.Grasshopper.Components.ComponentUI
{
	/// <summary>
	/// One enum-valued input drawn as a combo box directly on the component.
	/// </summary>
    public class ValdelioDropDownAttributes : GH_ComponentAttributes
	{
		const int BoxHeight = 22;
		const int LabelHeight = 15;
		const int Pad = 4;
		const int MinWidth = 90;
		const float Round = 5f;

		// No drop shadow is drawn under the tiles.
		static readonly Color FillTop = Color.FromArgb(102, 187, 106);
		static readonly Color FillBottom = Color.FromArgb(46, 125, 50);
		static readonly Color Border = Color.FromArgb(27, 94, 32);
		static readonly Color BorderSelected = Color.FromArgb(200, 230, 201);
		static readonly Color LabelColor = Color.FromArgb(189, 189, 189);
		static readonly Color DisabledColor = Color.FromArgb(117, 117, 117);
		static readonly Color TextColor = Color.FromArgb(46, 125, 50);
		static readonly Color Separator = Color.FromArgb(129, 199, 132);

		/// <summary>
		/// Colours for the popup menu built in ShowMenu, drawn by a ToolStripProfessionalRenderer
		/// with rounded edges.
		/// </summary>
		sealed class ValdelioColorTable : ProfessionalColorTable
		{
			public override Color ToolStripDropDownBackground { get { return Color.FromArgb(241, 248, 233); } }
			public override Color MenuBorder { get { return Color.FromArgb(46, 125, 50); } }
			public override Color MenuItemBorder { get { return Color.FromArgb(67, 160, 71); } }
			public override Color MenuItemSelected { get { return Color.FromArgb(200, 230, 201); } }
			public override Color MenuItemSelectedGradientBegin { get { return Color.FromArgb(200, 230, 201); } }
			public override Color MenuItemSelectedGradientEnd { get { return Color.FromArgb(165, 214, 167); } }
			public override Color CheckBackground { get { return Color.FromArgb(165, 214, 167); } }
			public override Color CheckSelectedBackground { get { return Color.FromArgb(129, 199, 132); } }
			public override Color CheckPressedBackground { get { return Color.FromArgb(129, 199, 132); } }
			public override Color ImageMarginGradientBegin { get { return Color.FromArgb(232, 245, 233); } }
			public override Color ImageMarginGradientMiddle { get { return Color.FromArgb(232, 245, 233); } }
			public override Color ImageMarginGradientEnd { get { return Color.FromArgb(232, 245, 233); } }
		}

		readonly GH_Component _component;
		/// <summary>
		/// Receives the list index and the chosen value index; the box text and the menu checkmark
		/// are read from _selected, so the callback must update that list for the change to show.
		/// </summary>
		readonly Action<int, int> _setSelected;
		/// <summary>
		/// Indexed by list: _items[i] holds the choices, _selected[i] the current text and
		/// _spacers[i] the caption; _selected and _spacers may be shorter, since every read checks
		/// its count first.
		/// </summary>
		readonly List<List<string>> _items;
		readonly List<string> _selected;
		readonly List<string> _spacers;
		/// <summary>
		/// Rebuilt from scratch on each Layout, in list order, so _tags[i] is always the caption
		/// lane directly above _boxes[i].
		/// </summary>
		readonly List<RectangleF> _boxes = new List<RectangleF>();
		readonly List<RectangleF> _tags = new List<RectangleF>();

		public ValdelioDropDownAttributes(GH_Component component, Action<int, int> setSelected, List<List<string>> items, List<string> selected, List<string> spacers)
			: base(component)
		{
			_component = component;
			_setSelected = setSelected;
			_items = items;
			_selected = selected;
			_spacers = spacers;
		}

		protected override void Layout()
		{
			base.Layout();
			_boxes.Clear();
			_tags.Clear();

			var bounds = Bounds;
			// A body only 60 wide is widened to 90 here, keeping the same left edge.
			var width = Math.Max(bounds.Width, MinWidth);
			// Each list adds 15 + 22 + 4 = 41 units, so three lists make the component 123 units
			// taller.
			var added = _items.Count * (LabelHeight + BoxHeight + Pad);
			Bounds = new RectangleF(bounds.X, bounds.Y, width, bounds.Height + added);

			var x = bounds.X;
			// Tiles start at the bottom of the bounds set by base.Layout, below the standard body.
			var y = bounds.Bottom;
			for (var i = 0; i < _items.Count; i++)
			{
				// Label lane first, then the box below it.
				_tags.Add(new RectangleF(x, y, width, LabelHeight));
				y += LabelHeight;
				// The box is inset by Pad on both sides, so a width of 90 gives an 82-wide box.
				_boxes.Add(new RectangleF(x + Pad, y, width - 2 * Pad, BoxHeight));
				y += BoxHeight + Pad;
			}
		}

		protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
		{
			base.Render(canvas, graphics, channel);
			if (channel != GH_CanvasChannel.Objects) return;

			// The caller's smoothing mode is saved here and restored at the end, so the shared
			// Graphics is left as it was found.
			var smoothing = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;

			// One separator above the first tile.
			if (_tags.Count > 0)
			{
				var separatorY = _tags[0].Top;
				using (var pen = new Pen(Separator, 1f))
					graphics.DrawLine(pen, Bounds.Left + Pad, separatorY, Bounds.Right - Pad, separatorY);
			}

			// A locked component draws its fill and captions in grey instead of green.
			var locked = _component.Locked;
			for (var i = 0; i < _boxes.Count; i++)
			{
				// Row spacer caption, centred in the label lane above the box.
				if (i < _spacers.Count && !string.IsNullOrEmpty(_spacers[i]) && i < _tags.Count)
				{
					using (var tag = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
					using (var brush = new SolidBrush(locked ? DisabledColor : TextColor))
						graphics.DrawString(_spacers[i], GH_FontServer.StandardAdjusted, brush, _tags[i], tag);
				}

				var box = _boxes[i];
				using (var path = RoundedRect(box, Round))
				{
					// The gradient rectangle is one unit larger than the box on every side, so the
					// brush spans the whole rounded path.
					using (var fill = new LinearGradientBrush(RectangleF.Inflate(box, 1f, 1f),
						locked ? LabelColor : FillTop,
						locked ? DisabledColor : FillBottom,
						LinearGradientMode.Vertical))
						graphics.FillPath(fill, path);

					// Selected is the component's canvas selection state: a lighter, thicker
					// border while it is selected.
					using (var pen = new Pen(Selected ? BorderSelected : Border, Selected ? 1.6f : 1f))
						graphics.DrawPath(pen, path);
				}

				// A list with no selection entry shows an empty box rather than failing.
				var text = i < _selected.Count ? _selected[i] : string.Empty;
				using (var format = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
				{
					// With Pad 4 the text starts 8 units in and leaves 24 units at the right, the
					// space the chevron occupies.
					var textRect = new RectangleF(box.X + Pad + 4f, box.Y, box.Width - (2 * Pad + 16f), box.Height);
					graphics.DrawString(text, GH_FontServer.StandardAdjusted, Brushes.White, textRect, format);
				}

				// Chevron centred on the text row's center line.
				var cx = box.Right - 13f;
				var cy = box.Y + box.Height / 2f;
				using (var chevron = new Pen(System.Drawing.Color.White, 1.4f)
				{
					StartCap = System.Drawing.Drawing2D.LineCap.Round,
					EndCap = System.Drawing.Drawing2D.LineCap.Round
				})
					graphics.DrawLines(chevron, new[]
					{
						new PointF(cx - 3.2f, cy - 1.8f),
						new PointF(cx, cy + 2f),
						new PointF(cx + 3.2f, cy - 1.8f)
					});
			}

			graphics.SmoothingMode = smoothing;
		}

		/// <summary>
		/// The radius is not clamped; at a radius of 5 the 10-unit corner arcs fit inside the
		/// 22-high boxes.
		/// </summary>
		static GraphicsPath RoundedRect(RectangleF rect, float radius)
		{
			var d = radius * 2f;
			var path = new GraphicsPath();
			path.AddArc(rect.X, rect.Y, d, d, 180f, 90f);
			path.AddArc(rect.Right - d, rect.Y, d, d, 270f, 90f);
			path.AddArc(rect.Right - d, rect.Bottom - d, d, d, 0f, 90f);
			path.AddArc(rect.X, rect.Bottom - d, d, d, 90f, 90f);
			path.CloseFigure();
			return path;
		}

		public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				// The first box that contains the click opens its menu and consumes the event; any
				// other click, or a non-left button, goes to the base handler.
				for (var i = 0; i < _boxes.Count; i++)
				{
					if (!_boxes[i].Contains(e.CanvasLocation)) continue;
					ShowMenu(i, sender);
					return GH_ObjectResponse.Handled;
				}
			}
			return base.RespondToMouseDown(sender, e);
		}

		void ShowMenu(int input, GH_Canvas canvas)
		{
			// Guards against a box index beyond the item lists.
			if (input >= _items.Count) return;
			var menu = new ContextMenuStrip
			{
				Renderer = new ToolStripProfessionalRenderer(new ValdelioColorTable()) { RoundedEdges = true },
				ShowImageMargin = false
			};
			var values = _items[input];
			for (var i = 0; i < values.Count; i++)
			{
				// A for-loop variable is one variable for the whole loop, so without this copy
				// every click handler would see the final index.
				var index = i;
				// The checkmark compares text, so two choices with equal text would both show as
				// checked.
				var checked_ = input < _selected.Count && _selected[input] == values[i];
				var item = new ToolStripMenuItem(values[i]) { Checked = checked_ };
				item.Click += (s, a) =>
				{
					_setSelected(input, index);
					_component.ExpireSolution(true);
				};
				menu.Items.Add(item);
			}
			// The screen mouse position is converted to canvas client coordinates, so the menu
			// opens where the click happened.
			menu.Show(canvas, canvas.PointToClient(Control.MousePosition));
		}
	}
}
