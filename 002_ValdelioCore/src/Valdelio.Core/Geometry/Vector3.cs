/*
 * Holds an immutable point or direction in 3D, with component-wise arithmetic, dot and cross
 * products, length and distance; default(Vector3) is the origin.
 */
using System.Globalization;

namespace Valdelio.Core.Geometry
{
    /// <summary>
    /// A point or direction in model space, in model units.
    /// </summary>
    public readonly struct Vector3 : IFormattable
    {
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The default struct value, (0, 0, 0).
        /// </summary>
        public static Vector3 Zero => default;

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public static double Distance(Vector3 a, Vector3 b) => (a - b).Length;

        public static double Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <summary>
        /// A right-handed cross product: Cross((1,0,0), (0,1,0)) = (0,0,1).
        /// </summary>
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(
            a.Y * b.Z - a.Z * b.Y,
            a.Z * b.X - a.X * b.Z,
            a.X * b.Y - a.Y * b.X);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 v) => new Vector3(-v.X, -v.Y, -v.Z);
        public static Vector3 operator *(Vector3 v, double s) => new Vector3(v.X * s, v.Y * s, v.Z * s);
        public static Vector3 operator *(double s, Vector3 v) => v * s;
        /// <summary>
        /// Dividing by zero gives infinite or NaN components rather than throwing.
        /// </summary>
        public static Vector3 operator /(Vector3 v, double s) => new Vector3(v.X / s, v.Y / s, v.Z / s);

        // "(x, y, z)", each coordinate in the given numeric format.
        public string ToString(string? format, IFormatProvider? provider)
        {
            // A null provider falls back to the invariant culture.
            provider ??= CultureInfo.InvariantCulture;
            return "(" + X.ToString(format, provider) + ", " + Y.ToString(format, provider) + ", " + Z.ToString(format, provider) + ")";
        }

        /// <summary>
        /// The "G" format gives, for example, "(1, 2.5, 0)".
        /// </summary>
        public override string ToString() => ToString("G", CultureInfo.InvariantCulture);
    }
}
