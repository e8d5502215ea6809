/*
 * Immutable 2D point and vector with the arithmetic the triangulation needs: add, subtract, scale,
 * dot product, 2D cross product and distances.
 */
using System;

namespace Valdelio.Core.Meshing
{
    /// <summary>Minimal immutable 2D vector used by the meshing kernel.</summary>
    public readonly struct Vec2 : IEquatable<Vec2>
    {
        public double X { get; }
        public double Y { get; }

        public Vec2(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static Vec2 operator +(Vec2 a, Vec2 b) => new Vec2(a.X + b.X, a.Y + b.Y);
        public static Vec2 operator -(Vec2 a, Vec2 b) => new Vec2(a.X - b.X, a.Y - b.Y);
        public static Vec2 operator *(Vec2 v, double s) => new Vec2(v.X * s, v.Y * s);
        public static double Dot(Vec2 a, Vec2 b) => a.X * b.X + a.Y * b.Y;
        /// <summary>
        /// The z part of the 3D cross product. It is positive when b turns counter-clockwise from
        /// a, matching the sign used by Orient.
        /// </summary>
        public static double Cross(Vec2 a, Vec2 b) => a.X * b.Y - a.Y * b.X;
        public static double Distance(Vec2 a, Vec2 b) => (a - b).Length;
        public static double DistanceSq(Vec2 a, Vec2 b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            return dx * dx + dy * dy;
        }

        public double Length => Math.Sqrt(X * X + Y * Y);

        /// <summary>
        /// Exact equality on both coordinates with no tolerance. Near-coincident points are merged
        /// by the triangulation's weld distance instead.
        /// </summary>
        public bool Equals(Vec2 other) => X.Equals(other.X) && Y.Equals(other.Y);
        public override bool Equals(object obj) => obj is Vec2 other && Equals(other);
        public override int GetHashCode() => (X.GetHashCode() * 397) ^ Y.GetHashCode();
        public override string ToString() => $"({X}, {Y})";
    }
}
