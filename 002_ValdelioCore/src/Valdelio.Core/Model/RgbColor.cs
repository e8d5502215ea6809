/*
 * Holds an immutable four-byte RGBA color, opaque by default, and formats it for display.
 */
namespace Valdelio.Core.Model
{
    /// <summary>
    /// Small platform-neutral RGBA color value.
    /// </summary>
    public readonly struct RgbColor
    {
        public RgbColor(byte r, byte g, byte b, byte a = 255)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public byte A { get; }

        /// <summary>
        /// Alpha 255 drops the fourth value: (10, 20, 30) gives rgb(10, 20, 30), while alpha 128
        /// gives rgba(10, 20, 30, 128).
        /// </summary>
        public override string ToString() => this.A == 255
            ? string.Format("rgb({0}, {1}, {2})", this.R, this.G, this.B)
            : string.Format("rgba({0}, {1}, {2}, {3})", this.R, this.G, this.B, this.A);
    }
}
