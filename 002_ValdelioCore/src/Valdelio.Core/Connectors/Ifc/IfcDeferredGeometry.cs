using Valdelio.Core.Geometry;

namespace Valdelio.Core.Connectors.Ifc
{
    /// <summary>An object placement: an origin and three axes in world coordinates.</summary>
    public struct IfcPlacement
    {
        /// <summary>Object-placement origin.</summary>
        public Vector3 Origin;
        /// <summary>The placement's local X, Y and Z axes in world coordinates.</summary>
        public Vector3 X, Y, Z;

        /// <summary>The identity placement: origin 0, axes X/Y/Z.</summary>
        public static IfcPlacement Identity => new() { Origin = Vector3.Zero, X = new Vector3(1, 0, 0), Y = new Vector3(0, 1, 0), Z = new Vector3(0, 0, 1) };

        /// <summary>Maps a local-frame point into world coordinates via this placement.</summary>
        /// <param name="p">The local point.</param>
        /// <returns>The world point.</returns>
        public Vector3 Apply(Vector3 p) => Origin + X * p.X + Y * p.Y + Z * p.Z;
        /// <summary>Maps a local-frame direction into world coordinates (rotation only, no origin).</summary>
        /// <param name="d">The local direction.</param>
        /// <returns>The world direction.</returns>
        public Vector3 ApplyDir(Vector3 d) => X * d.X + Y * d.Y + Z * d.Z;
    }

    /// <summary>An IFC product's geometry, held unparsed: the STEP file plus the representation id, tessellated only when rendered.</summary>
    public sealed class IfcDeferredGeometry : SolidGeometry
    {
        /// <summary>The parsed STEP file holding the representation.</summary>
        public IfcFile File { get; set; } = null!;
        /// <summary>The id of the representation-item entity to tessellate.</summary>
        public int RepresentationId { get; set; }
        /// <summary>The enclosing product's object placement.</summary>
        public IfcPlacement Placement { get; set; }
        /// <summary>The file's length unit → metres conversion.</summary>
        public double Scale { get; set; } = 1.0;
        /// <summary>Metres added to the decoded local coordinate before the placement.</summary>
        public Vector3 BaseOffset { get; set; }

        /// <summary>
        /// Prints the representation id in STEP reference form, so RepresentationId 42 prints
        /// "#42". The file, placement, scale and offset are left out, so instances built from
        /// different files or placements can print the same text.
        /// </summary>
        public override string ToString() => $"#{RepresentationId}";
    }
}
