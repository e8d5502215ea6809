/*
 * Adds two rows of release toggles, one row for each end of the beam, under the dropdown area that
 * the base attributes lay out. Layout stores a caption strip and six toggle rectangles per end and
 * grows Bounds to hold them. Render reads each end's release array from the owning GH_Beam and
 * fills each toggle by its state. RespondToMouseDown hit-tests the same rectangles and passes a
 * click to ToggleRelease. Layout must run before Render or any click, because both read the
 * rectangles it stores.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Localization;
using Valdelio.Grasshopper.Components.Properties;

namespace Valdelio.Grasshopper.Components.ComponentUI
{
	/// <summary>
	/// The beam's dropdowns, then a row of six release toggles for each end (start, end);
	/// clicking a toggle releases or fixes that degree of freedom through <see cref="GH_Beam.ToggleRelease"/>.
	/// </summary>
	public class BeamComponentAttributes : ValdelioDropDownAttributes
	{
		/// <summary>
		/// Sizes in canvas units: the caption strip above each row, the side of each square toggle,
		/// and the padding at the sides of a row and below it.
		/// </summary>
		const int LabelHeight = 15;
		const int ToggleSize = 14;
		const int Pad = 4;

		/// <summary>
		/// Fill for a released degree of freedom and for a fixed one; a label on the released fill
		/// is drawn in white instead of TextColor.
		/// </summary>
		static readonly Color ReleasedFill = Color.FromArgb(230, 90, 30);
		static readonly Color FixedFill = Color.FromArgb(241, 248, 233);
		static readonly Color Border = Color.FromArgb(27, 94, 32);
		static readonly Color TextColor = Color.FromArgb(46, 125, 50);

		/// <summary>
		/// Kept so that Render and the mouse handler can test for GH_Beam; any other component gets
		/// every toggle drawn as fixed and has its clicks passed to the base.
		/// </summary>
		readonly GH_Component _component;
		/// <summary>
		/// One caption strip per end, rebuilt on every Layout; Render draws nothing extra until
		/// both exist.
		/// </summary>
		readonly List<RectangleF> _captions = new List<RectangleF>();
		// [end][dof]: end 0 is the start of the beam, 1 its end.
		readonly RectangleF[][] _toggles = { new RectangleF[6], new RectangleF[6] };

		public BeamComponentAttributes(GH_Component component, Action<int, int> setSelected, List<List<string>> items, List<string> selected, List<string> spacers)
			: base(component, setSelected, items, selected, spacers)
		{
			_component = component;
		}

		protected override void Layout()
		{
			// The base lays out the body and dropdowns first, and the toggle rows start at the
			// bottom of the bounds it leaves.
			base.Layout();
			_captions.Clear();

			var bounds = Bounds;
			var y = bounds.Bottom;
			// The width less side padding is cut into six equal cells, each with a toggle centred
			// in it: a width of 150 gives cells of (150 - 8) / 6 ≈ 23.67, so the first toggle
			// starts 4 + 4.83 in from the left edge.
			var cell = (bounds.Width - 2 * Pad) / 6f;
			for (var end = 0; end < 2; end++)
			{
				_captions.Add(new RectangleF(bounds.X, y, bounds.Width, LabelHeight));
				y += LabelHeight;
				for (var dof = 0; dof < 6; dof++)
					_toggles[end][dof] = new RectangleF(bounds.X + Pad + dof * cell + (cell - ToggleSize) / 2f, y, ToggleSize, ToggleSize);
				y += ToggleSize + Pad;
			}
			// The height grows by two rows of 15 + 14 + 4, so 66 units in all.
			Bounds = new RectangleF(bounds.X, bounds.Y, bounds.Width, y - bounds.Y);
		}

		protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
		{
			base.Render(canvas, graphics, channel);
			// The count check skips the toggles when Layout has not run yet.
			if (channel != GH_CanvasChannel.Objects || _captions.Count < 2) return;

			var smoothing = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			var beam = _component as GH_Beam;
			string[] captions = { StringTable.CachedText478(), StringTable.CachedText481() };
			for (var end = 0; end < 2; end++)
			{
				// End 0 reads StartReleaseState and end 1 reads EndReleaseState; true at index dof
				// means released. A null state draws the whole row as fixed.
				var state = beam == null ? null : end == 0 ? beam.StartReleaseState : beam.EndReleaseState;
				using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
				using (var brush = new SolidBrush(TextColor))
					graphics.DrawString(captions[end], GH_FontServer.StandardAdjusted, brush, _captions[end], format);

				for (var dof = 0; dof < 6; dof++)
				{
					var box = _toggles[end][dof];
					var released = state != null && state[dof];
					using (var fill = new SolidBrush(released ? ReleasedFill : FixedFill))
						graphics.FillRectangle(fill, box);
					using (var pen = new Pen(Border, 1f))
						graphics.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);
					using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
					using (var brush = new SolidBrush(released ? Color.White : TextColor))
						graphics.DrawString(ReleaseLabel(dof), GH_FontServer.StandardAdjusted, brush, box, format);
				}
			}
			// Restores the caller's smoothing so later drawing on the same Graphics is unaffected.
			graphics.SmoothingMode = smoothing;
		}

		/// <summary>
		/// Any index above 4 falls to the sixth label.
		/// </summary>
		static string ReleaseLabel(int dof)
		{
			switch (dof)
			{
				case 0: return StringTable.ReleaseToggleLabel0();
				case 1: return StringTable.ReleaseToggleLabel1();
				case 2: return StringTable.ReleaseToggleLabel2();
				case 3: return StringTable.ReleaseToggleLabel3();
				case 4: return StringTable.ReleaseToggleLabel4();
				default: return StringTable.ReleaseToggleLabel5();
			}
		}

		public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			// Only a left click on a GH_Beam is taken, and the first toggle that contains the
			// point wins; end 1 is passed as true, the end of the beam. Other clicks go to the
			// base so the dropdowns still respond.
			if (e.Button == System.Windows.Forms.MouseButtons.Left && _component is GH_Beam beam)
			{
				for (var end = 0; end < 2; end++)
					for (var dof = 0; dof < 6; dof++)
					{
						if (!_toggles[end][dof].Contains(e.CanvasLocation)) continue;
						beam.ToggleRelease(end == 1, dof);
						return GH_ObjectResponse.Handled;
					}
			}
			return base.RespondToMouseDown(sender, e);
		}
	}
}
