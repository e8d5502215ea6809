/*
 * Maps a fixed list of colour names to RgbColor values, each built with 255 as its fourth
 * component. Lookup ignores letter case and surrounding whitespace.
 */
using System;
using System.Collections.Generic;
using Valdelio.Core.Geometry;

namespace Valdelio.Core.Sap2000
{
    public static class Sap2000Colors
    {
        /// <summary>
        /// Ignoring case lets "darkred" and "DarkRed" reach the same entry.
        /// </summary>
        private static readonly Dictionary<string, RgbColor> Names =
            new Dictionary<string, RgbColor>(StringComparer.OrdinalIgnoreCase)
        {
            { "Black", new RgbColor(0, 0, 0, 255) },
            { "White", new RgbColor(255, 255, 255, 255) },
            { "Red", new RgbColor(255, 0, 0, 255) },
            { "Green", new RgbColor(0, 192, 0, 255) },
            { "Blue", new RgbColor(0, 0, 255, 255) },
            { "Yellow", new RgbColor(255, 255, 0, 255) },
            { "Cyan", new RgbColor(0, 255, 255, 255) },
            { "Magenta", new RgbColor(255, 0, 255, 255) },
            { "Orange", new RgbColor(255, 165, 0, 255) },
            { "Pink", new RgbColor(255, 192, 203, 255) },
            { "Brown", new RgbColor(165, 42, 42, 255) },
            { "Violet", new RgbColor(128, 0, 128, 255) },
            { "DarkRed", new RgbColor(128, 0, 0, 255) },
            { "DarkGreen", new RgbColor(0, 100, 0, 255) },
            { "DarkBlue", new RgbColor(0, 0, 128, 255) },
            { "Gray0", new RgbColor(224, 224, 224, 255) },
            { "Gray1", new RgbColor(200, 200, 200, 255) },
            { "Gray2", new RgbColor(176, 176, 176, 255) },
            { "Gray3", new RgbColor(144, 144, 144, 255) },
            { "Gray4", new RgbColor(112, 112, 112, 255) },
            { "Gray5", new RgbColor(88, 88, 88, 255) },
            { "Gray6", new RgbColor(72, 72, 72, 255) },
            { "Gray7", new RgbColor(56, 56, 56, 255) }
        };

        /// <summary>
        /// Returns null for null, blank or unlisted names, so callers must handle a missing colour.
        /// For example, " red " trims to "red" and matches Red, giving (255, 0, 0, 255).
        /// </summary>
        public static RgbColor? Resolve(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            return Names.TryGetValue(name.Trim(), out RgbColor color) ? color : (RgbColor?)null;
        }
    }
}
