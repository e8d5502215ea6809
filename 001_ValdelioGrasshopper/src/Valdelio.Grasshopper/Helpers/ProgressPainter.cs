using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Valdelio.Grasshopper.Components.ComponentUI;
using Grasshopper.Kernel;
using Localization;

namespace Valdelio.Grasshopper.Helpers
{
	internal static class ProgressPainter
	{
		public const int WarningLevel = 20;

		const int BarHeight = 5;
		const int BarGap = 1;           // between the track and the bottom edge
		const float BarRadius = 2.5f;

		// The track stays inside the component's own width.
		static readonly Color BarTrackColor = Color.FromArgb(225, 225, 225);
		static readonly Color BarBorderColor = Color.FromArgb(160, 160, 160);
		static readonly Color BarFillColor = Color.FromArgb(46, 125, 50);

		static readonly Font CaptionFont = new Font(StringTable.TextValue239(), 4.5f);

		/// <summary>
		/// A component reports progress while its progress fraction is non-negative.
		/// </summary>
		public static bool TryGetProgress(IGH_Component component, out float fraction, out string label)
		{
			fraction = -1f;
			label = string.Empty;
			if (component is GH_ValdelioComponent gh && gh.ProgressFraction >= 0f)
			{
				fraction = gh.ProgressFraction;
				label = gh.ProgressLabel;
				return true;
			}
			return false;
		}

		/// <summary>Draws the caption as its own lane, with the bar beneath it.</summary>
		public static void DrawProgressBar(Graphics graphics, RectangleF bounds, float fraction, string label)
		{
			// The caller's smoothing mode is saved here and put back at the end, so antialiasing
			// stays local to this bar.
			var smoothing = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;

			var railY = bounds.Bottom - BarGap - BarHeight;

			// Caption: phase first, count after.
			if (!string.IsNullOrEmpty(label))
			{
				// The caption box ends at the top of the track, so text never overlaps the bar;
				// long labels are cut with an ellipsis rather than wrapped.
				using (var format = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
					graphics.DrawString(label, CaptionFont, Brushes.DimGray,
						new RectangleF(bounds.X, bounds.Y - 1f, bounds.Width, railY - bounds.Y), format);
			}

			var track = new RectangleF(bounds.X, bounds.Bottom - BarGap - BarHeight, bounds.Width, BarHeight);

			using (var path = RoundedPath(track, BarRadius))
			{
				using (var back = new SolidBrush(BarTrackColor))
					graphics.FillPath(back, path);

				// The fraction is clamped to 0..1, so 1.3 fills the whole track, and 0.5 on a
				// 100-wide track gives a fill 50 wide.
				var width = Math.Max(0f, Math.Min(1f, fraction)) * track.Width;
				// Fills under one unit wide are skipped, so tiny fractions show only the empty
				// track.
				if (width >= 1f)
				{
					using (var fillPath = RoundedPath(new RectangleF(track.X, track.Y, width, track.Height), BarRadius))
					using (var fill = new SolidBrush(BarFillColor))
						graphics.FillPath(fill, fillPath);
				}

				// The border is drawn last so it stays on top of the fill's edge.
				using (var pen = new Pen(BarBorderColor, 0.8f))
					graphics.DrawPath(pen, path);
			}

			graphics.SmoothingMode = smoothing;
		}

		static GraphicsPath RoundedPath(RectangleF rect, float radius)
		{
			// Clamped rather than trusting the caller: below 2*radius wide the corner arcs would cross and the fill would spike inward instead of capping.
			var d = Math.Min(radius * 2f, Math.Min(rect.Width, rect.Height));
			var path = new GraphicsPath();
			if (d <= 0f)
			{
				path.AddRectangle(rect);
				path.CloseFigure();
				return path;
			}
			path.AddArc(rect.X, rect.Y, d, d, 180f, 90f);
			path.AddArc(rect.Right - d, rect.Y, d, d, 270f, 90f);
			path.AddArc(rect.Right - d, rect.Bottom - d, d, d, 0f, 90f);
			path.AddArc(rect.X, rect.Bottom - d, d, d, 90f, 90f);
			path.CloseFigure();
			return path;
		}
	}
}
