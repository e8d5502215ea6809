/*
 * Maps a value t to an RGB color along one of four piecewise-linear gradients. ColorFromPreset
 * clamps t to [0,1] and picks a stop list by index. MapStops then finds the pair of stops around t
 * and interpolates each channel, rounding the result.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;
using Rhino.Geometry;
using System.Drawing;

namespace Valdelio.Grasshopper.Helpers
{

    internal static class ColorMaps
    {
        /// <summary>
        /// Four names, one for each branch in ColorFromPreset.
        /// </summary>
        public static readonly string[] PresetNames = new string[]
        {
            StringTable.TextValue118(),
            StringTable.TextValue119(),
            StringTable.TextValue120(),
            StringTable.TextValue121()
        };

        public static Color ColorFromPreset(int select, double t)
        {
            // Clamping keeps the stop index computed in MapStops within the array.
            t = t < 0 ? 0 : t > 1 ? 1 : t;
            switch (select)
            {
                case 1: // Coolwarm (Moreland-like)
                    return MapStops(t,
                        (59, 76, 192), (221, 221, 221), (180, 4, 38));
                case 2: // Viridis (approx)
                    return MapStops(t,
                        (68, 1, 84), (59, 82, 139), (33, 145, 140), (94, 201, 98), (253, 231, 37));
                case 3: // Inferno (approx)
                    return MapStops(t,
                        (0, 0, 0), (128, 0, 0), (255, 64, 0), (255, 200, 0), (255, 255, 255));
                // Any select outside 1..3, including 0 and negative values, uses this gradient.
                default: // Jet
                    return MapStops(t,
                        (0, 60, 255), (0, 200, 255), (0, 210, 90), (255, 220, 0), (255, 30, 0));
            }
        }

        private static Color MapStops(double t, params (int r, int g, int b)[] stops)
        {
            // With five stops, t=0.6 gives scaled=2.4, so i=2 and f=0.4 between stops 2 and 3. t=1
            // gives scaled=4, i is capped to 3, and f=1, which returns the last stop exactly.
            double scaled = t * (stops.Length - 1);
            int i = (int)System.Math.Floor(scaled);
            int lastLowerIndex = stops.Length - 2;
            if (i > lastLowerIndex) i = lastLowerIndex;
            double f = scaled - i;
            var a = stops[i];
            var b = stops[i + 1];
            int r = Lerp(a.r, b.r, f);
            int g = Lerp(a.g, b.g, f);
            int bl = Lerp(a.b, b.b, f);
            return Color.FromArgb(r, g, bl);
        }

        /// <summary>
        /// Math.Round rounds ties to even, so Lerp(0,255,0.5)=128. Because f is in [0,1], the
        /// result stays between a and b.
        /// </summary>
        private static int Lerp(int a, int b, double f) => (int)System.Math.Round(a + (b - a) * f);
    }

}
