/*
 * Declares solid shapes as indexed vertex and face lists, plus a 2D profile vertex value type. The
 * mesh and polyhedral Brep classes have the same layout: a vertex array, faces given as lists of
 * indices into it, and an optional map from face index to hole loops. They differ only in type and
 * in the ToString label. Both copy the vertices and each face into arrays at construction, while
 * the hole map is kept as passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdelio.Core.Geometry
{
    /// <summary>
    /// Empty abstract base holding no data, so vertices and faces are reachable only through a
    /// concrete subtype.
    /// </summary>
    public abstract class SolidGeometry
    {
        protected SolidGeometry() { }
    }

    /// <summary>
    /// Triangle/polygon mesh.
    /// </summary>
    public sealed class MeshGeometry : SolidGeometry
    {
        private readonly IReadOnlyList<Vector3> _vertices;
        private readonly IReadOnlyList<IReadOnlyList<int>> _faces;
        private readonly IReadOnlyDictionary<int, IReadOnlyList<IReadOnlyList<int>>>? _faceHoles;

        public MeshGeometry(IEnumerable<Vector3> vertices,
            IEnumerable<IReadOnlyList<int>> faces,
            IReadOnlyDictionary<int, IReadOnlyList<IReadOnlyList<int>>>? faceHoles = null)
        {
            // Null vertices or faces throw; the array copies keep later changes to the caller's
            // sequences from reaching this geometry, and face indices are not range-checked
            // against the vertex count.
            _vertices = (vertices ?? throw new ArgumentNullException(nameof(vertices))).ToArray();
            _faces = (faces ?? throw new ArgumentNullException(nameof(faces))).Select(face => (IReadOnlyList<int>)face.ToArray()).ToArray();
            // The hole dictionary and its inner lists are stored by reference, not copied, and may
            // be null.
            _faceHoles = faceHoles;
        }

        public IReadOnlyList<Vector3> Vertices => _vertices;
        public IReadOnlyList<IReadOnlyList<int>> Faces => _faces;

        /// <summary>
        /// Holes per face index; the outer contour stays in Faces.
        /// </summary>
        public IReadOnlyDictionary<int, IReadOnlyList<IReadOnlyList<int>>>? FaceHoles => _faceHoles;

        /// <summary>
        /// For example, 8 vertices and 6 faces print as "Mesh V=8 F=6".
        /// </summary>
        public override string ToString() => $"Mesh V={Vertices.Count} F={Faces.Count}";
    }

    /// <summary>
    /// Polyhedral Brep: closed polygon set.
    /// </summary>
    public sealed class PolyhedralBrepGeometry : SolidGeometry
    {
        private readonly IReadOnlyList<Vector3> _vertices;
        private readonly IReadOnlyList<IReadOnlyList<int>> _faces;
        private readonly IReadOnlyDictionary<int, IReadOnlyList<IReadOnlyList<int>>>? _faceHoles;

        /// <summary>
        /// Same copying and null rules as MeshGeometry: vertices and faces are copied to arrays and
        /// throw on null, while the hole map is kept as passed.
        /// </summary>
        public PolyhedralBrepGeometry(IEnumerable<Vector3> vertices,
            IEnumerable<IReadOnlyList<int>> faces,
            IReadOnlyDictionary<int, IReadOnlyList<IReadOnlyList<int>>>? faceHoles = null)
        {
            _vertices = (vertices ?? throw new ArgumentNullException(nameof(vertices))).ToArray();
            _faces = (faces ?? throw new ArgumentNullException(nameof(faces))).Select(face => (IReadOnlyList<int>)face.ToArray()).ToArray();
            _faceHoles = faceHoles;
        }

        public IReadOnlyList<Vector3> Vertices => _vertices;
        public IReadOnlyList<IReadOnlyList<int>> Faces => _faces;
        public IReadOnlyDictionary<int, IReadOnlyList<IReadOnlyList<int>>>? FaceHoles => _faceHoles;

        public override string ToString() => $"PolyhedralBrep V={Vertices.Count} F={Faces.Count}";
    }

    /// <summary>
    /// A 2D profile vertex: local (u,v) plus a bulge value.
    /// </summary>
    public readonly struct ProfileVertex
    {
        /// <summary>
        /// Bulge defaults to 0.0 when omitted.
        /// </summary>
        public ProfileVertex(double u, double v, double bulge = 0.0)
        {
            U = u;
            V = v;
            Bulge = bulge;
        }

        public double U { get; }
        public double V { get; }
        public double Bulge { get; }
    }
}
