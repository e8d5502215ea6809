namespace Valdelio.Core.Geometry
{
    /// <summary>
    /// An RGB color with an alpha channel.
    /// </summary>
    public readonly struct RgbColor
    {
        /// <summary>
        /// Alpha defaults to 255, so a three-argument color is opaque and prints as six hex digits.
        /// </summary>
        public RgbColor(byte r, byte g, byte b, byte a = 255)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        // Alpha; 255 is opaque.
        public byte A { get; }

        // "#RRGGBB", or "#RRGGBBAA" when not opaque.
        public override string ToString() => A == 255
            ? $"#{R:X2}{G:X2}{B:X2}"
            : $"#{R:X2}{G:X2}{B:X2}{A:X2}";
    }
}
