/*
 * Draws one slider row under the component body for each entry of the owner's Sliders, and lets
 * the user drag a knob to set its value. Layout widens the body to at least MinWidth, moves the
 * output grips to the new right edge, and stores one row and one track rectangle per slider.
 * Render and the mouse handlers look these up by the slider's index, so their order follows
 * Sliders. A drag starts on mouse down, which captures the mouse, and each move writes the value
 * under the cursor through Set. Only mouse up expires the solution, so the component recomputes
 * once per drag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Valdelio.Grasshopper.Components.ComponentUI
{
	/// <summary>
	/// The sliders of an <see cref="ISliderComponent"/> drawn under the component body: drag a knob to set its value.
	/// A slider whose input is wired shows the value used and cannot be dragged.
	/// </summary>
	public class SliderComponentAttributes : GH_ComponentAttributes
	{
		/// <summary>
		/// Each row holds the label (LabelWidth) at the left and the value text (ValueWidth) at the
		/// right, with the track between them. The track is inset by the knob radius so that a knob
		/// at either end stays inside the row.
		/// </summary>
		const int RowHeight = 20;
		const int Pad = 4;
		const int LabelWidth = 30;
		const int ValueWidth = 34;
		const int MinWidth = 150;
		const float KnobRadius = 5f;

		static readonly Color Track = Color.FromArgb(165, 214, 167);
		static readonly Color Knob = Color.FromArgb(46, 125, 50);
		static readonly Color KnobBorder = Color.FromArgb(27, 94, 32);
		static readonly Color TextColor = Color.FromArgb(46, 125, 50);
		static readonly Color DisabledColor = Color.FromArgb(117, 117, 117);
		static readonly Color Separator = Color.FromArgb(129, 199, 132);

		readonly GH_Component _component;
		readonly List<RectangleF> _rows = new List<RectangleF>();
		readonly List<RectangleF> _tracks = new List<RectangleF>();
		/// <summary>
		/// Index of the slider being dragged, or -1; move and up events act only while it is set.
		/// </summary>
		int _dragging = -1;

		public SliderComponentAttributes(GH_Component owner)
			: base(owner)
		{
			_component = owner;
		}

		/// <summary>
		/// An owner that is not an ISliderComponent gives no sliders, and so no rows.
		/// </summary>
		IReadOnlyList<ComponentSlider> Sliders => (_component as ISliderComponent)?.Sliders ?? Array.Empty<ComponentSlider>();

		protected override void Layout()
		{
			base.Layout();
			_rows.Clear();
			_tracks.Clear();

			var bounds = Bounds;
			var width = Math.Max(bounds.Width, MinWidth);
			var sliders = Sliders;
			// Grows the height by one row per slider plus Pad. The rows begin Pad below the old
			// bottom, so the last row ends exactly on the new bottom.
			Bounds = new RectangleF(bounds.X, bounds.Y, width, bounds.Height + sliders.Count * RowHeight + Pad);
			// Outputs move right by the added width so their grips stay on the widened edge: a
			// body 120 wide grows to 150 and the outputs move 30.
			foreach (var output in _component.Params.Output)
			{
				var pb = output.Attributes.Bounds;
				output.Attributes.Bounds = new RectangleF(pb.X + (width - bounds.Width), pb.Y, pb.Width, pb.Height);
			}

			var y = bounds.Bottom + Pad;
			for (var i = 0; i < sliders.Count; i++)
			{
				var row = new RectangleF(bounds.X + Pad, y, width - 2 * Pad, RowHeight);
				_rows.Add(row);
				// At width 150 a row is 142 wide and its track is 142 - 30 - 34 - 10 = 68 wide,
				// starting 35 in from the row.
				_tracks.Add(new RectangleF(row.X + LabelWidth + KnobRadius, row.Y, row.Width - LabelWidth - ValueWidth - 2 * KnobRadius, RowHeight));
				y += RowHeight;
			}
		}

		protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
		{
			base.Render(canvas, graphics, channel);
			if (channel != GH_CanvasChannel.Objects) return;

			var sliders = Sliders;
			// No rows, either because there are no sliders or because Layout has not run, leaves
			// only the base drawing.
			if (_rows.Count == 0) return;

			var smoothing = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;

			using (var pen = new Pen(Separator, 1f))
				graphics.DrawLine(pen, Bounds.Left + Pad, _rows[0].Top - Pad / 2f, Bounds.Right - Pad, _rows[0].Top - Pad / 2f);

			var font = GH_FontServer.StandardAdjusted;
			// Bounded by both counts in case Sliders has changed since the last Layout.
			for (var i = 0; i < _rows.Count && i < sliders.Count; i++)
			{
				var slider = sliders[i];
				var row = _rows[i];
				var track = _tracks[i];
				// A locked component or a wired input greys the row and blocks dragging; the
				// number shown is whatever Get returns.
				var disabled = _component.Locked || slider.IsWired();
				var colour = disabled ? DisabledColor : TextColor;
				var value = slider.Get();

				using (var brush = new SolidBrush(colour))
				using (var near = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
				using (var far = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
				{
					graphics.DrawString(slider.Label, font, brush, new RectangleF(row.X, row.Y, LabelWidth, row.Height), near);
					graphics.DrawString(value.ToString("F" + slider.Decimals, CultureInfo.CurrentCulture), font, brush,
						new RectangleF(row.Right - ValueWidth, row.Y, ValueWidth, row.Height), far);
				}

				var mid = track.Y + track.Height / 2f;
				using (var pen = new Pen(disabled ? DisabledColor : Track, 3f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
					graphics.DrawLine(pen, track.Left, mid, track.Right, mid);

				var x = XOf(slider, track, value);
				var knob = new RectangleF(x - KnobRadius, mid - KnobRadius, 2 * KnobRadius, 2 * KnobRadius);
				using (var fill = new SolidBrush(disabled ? DisabledColor : Knob))
					graphics.FillEllipse(fill, knob);
				// A white border marks the knob being dragged.
				using (var pen = new Pen(_dragging == i ? Color.White : KnobBorder, 1.2f))
					graphics.DrawEllipse(pen, knob);
			}

			graphics.SmoothingMode = smoothing;
		}

		/// <summary>
		/// Maps the value linearly onto the track and clamps it to the ends; a span of zero or less
		/// puts the knob at the left. For the range 0..10, value 2.5 on a track 68 wide lands 17
		/// units in.
		/// </summary>
		static float XOf(ComponentSlider slider, RectangleF track, double value)
		{
			var span = slider.Max - slider.Min;
			var t = span > 0 ? (value - slider.Min) / span : 0.0;
			t = Math.Max(0.0, Math.Min(1.0, t));
			return (float)(track.Left + t * track.Width);
		}

		/// <summary>
		/// The inverse of XOf, clamped and rounded to Decimals: 34 units into a track 68 wide gives
		/// t = 0.5, which is 5 for the range 0..10.
		/// </summary>
		static double ValueAt(ComponentSlider slider, RectangleF track, float x)
		{
			var t = track.Width > 0 ? (x - track.Left) / track.Width : 0.0;
			t = Math.Max(0.0, Math.Min(1.0, t));
			return Math.Round(slider.Min + t * (slider.Max - slider.Min), slider.Decimals);
		}

		void SetFrom(int index, PointF location)
		{
			var slider = Sliders[index];
			slider.Set(ValueAt(slider, _tracks[index], location.X));
		}

		public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			// The whole row is the hit area, not only the knob, so a click anywhere jumps the
			// value there; wired sliders are skipped. Returning Capture routes the following moves
			// and the release to these attributes.
			if (e.Button == MouseButtons.Left && !_component.Locked)
			{
				var sliders = Sliders;
				for (var i = 0; i < _rows.Count && i < sliders.Count; i++)
				{
					if (!_rows[i].Contains(e.CanvasLocation) || sliders[i].IsWired()) continue;
					_dragging = i;
					SetFrom(i, e.CanvasLocation);
					sender.Invalidate();
					return GH_ObjectResponse.Capture;
				}
			}
			return base.RespondToMouseDown(sender, e);
		}

		public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			if (_dragging < 0) return base.RespondToMouseMove(sender, e);
			SetFrom(_dragging, e.CanvasLocation);
			sender.Invalidate();
			return GH_ObjectResponse.Handled;
		}

		public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			// The value is set once more at the release point and the drag is cleared before
			// ExpireSolution(true) recomputes; Release ends the capture.
			if (_dragging < 0) return base.RespondToMouseUp(sender, e);
			SetFrom(_dragging, e.CanvasLocation);
			_dragging = -1;
			_component.ExpireSolution(true);
			return GH_ObjectResponse.Release;
		}
	}
}
