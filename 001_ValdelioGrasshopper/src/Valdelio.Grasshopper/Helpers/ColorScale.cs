using System;
using System.Drawing;
using Rhino.Display;

namespace Valdelio.Grasshopper.Helpers;

/// <summary>
/// Shared display helpers: ids handed out per redraw, and a green–yellow–red gradient.
/// </summary>
internal static class ColorScale
{
    public const int IdStride = 118;

    private static readonly object SyncRoot = new object();
    private static int _nextIndex;
    private static bool _hooked;

    public static readonly Color accentColor = Color.FromArgb(8, 145, 178);

    /// <summary>
    /// Returns <paramref name="baseId"/> offset by the next free stride; the counter starts over
    /// before every redraw of the viewports.
    /// </summary>
    public static int NextId(int baseId)
    {
        lock (SyncRoot)
        {
            EnsureHooked();
            // Within one redraw, base 1000 yields 1000, 1118, 1236. The counter resets, so the
            // same call order gets the same ids on every redraw.
            return baseId + _nextIndex++ * IdStride;
        }
    }

    private static void EnsureHooked()
    {
        // This check runs under the lock, so the handler is attached only once, even if the first
        // calls happen concurrently.
        if (_hooked)
            return;
        DisplayPipeline.PreDrawObjects += OnPreDraw;
        _hooked = true;
    }

    private static void OnPreDraw(object sender, DrawEventArgs e)
    {
        lock (SyncRoot)
        {
            // The reset runs on every PreDrawObjects event.
            _nextIndex = 0;
        }
    }

    /// <summary>Maps 0..1 onto green → yellow → red; values outside the range are clamped.</summary>
    public static Color GetGradientColor(double value)
    {
        value = value < 0d ? 0d : value > 1d ? 1d : value;
        // 0.5 gives pure yellow. 0.25 gives fraction 0.5 toward yellow: (140, 190, 30).
        if (value < 0.5)
            return Blend((40, 170, 60), (240, 210, 0), value / 0.5);
        return Blend((240, 210, 0), (210, 20, 20), (value - 0.5) / 0.5);
    }

    private static Color Blend((int R, int G, int B) from, (int R, int G, int B) to, double fraction)
    {
        return Color.FromArgb(Channel(from.R, to.R), Channel(from.G, to.G), Channel(from.B, to.B));

        // The endpoints are 0..255 and fraction is 0..1, so the rounded channels stay within
        // range.
        int Channel(int start, int end) => (int)Math.Round(start + (end - start) * fraction);
    }
}
