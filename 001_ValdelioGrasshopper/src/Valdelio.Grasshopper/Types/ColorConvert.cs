/*
 * Maps the core RgbColor to System.Drawing.Color and back, copying the four 0–255 channels one to
 * one; a missing core colour falls back to a fixed opaque default.
 */
using Valdelio.Core.Geometry;

namespace Valdelio.Grasshopper.Types
{
    /// <summary>
    /// Converts between the core RGBA colour and <see cref="System.Drawing.Color"/>.
    /// </summary>
    public static class ColorConvert
    {
        public static readonly System.Drawing.Color Default = System.Drawing.Color.FromArgb(255, 150, 170, 200);

        public static RgbColor? ToCore(this System.Drawing.Color? c)
        {
            if (!c.HasValue)
                return null;

            // RgbColor takes alpha last, while FromArgb in ToRhino takes it first; the argument
            // orders differ but each channel lands in the same place.
            return new RgbColor(c.Value.R, c.Value.G, c.Value.B, c.Value.A);
        }

        public static System.Drawing.Color ToRhino(RgbColor c)
        {
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        public static System.Drawing.Color ToRhinoOrDefault(this RgbColor? c)
        {
            if (!c.HasValue)
                return Default;

            return ToRhino(c.Value);
        }
    }
}
