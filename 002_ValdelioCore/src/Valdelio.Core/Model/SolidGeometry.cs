using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdelio.Core.Model
{
    /// <summary>
    /// Base for solid boundary representations.
    /// </summary>
    public abstract class SolidGeometry
    {
        protected SolidGeometry()
        {
        }
    }

    /// <summary>
    /// Mesh boundary; <see cref="FaceHoles"/> maps a face index to its hole loops.
    /// </summary>
    public sealed class MeshGeometry : SolidGeometry
    {
        /// <summary>
        /// Vertices and faces are copied into arrays, so later changes to the source sequences do
        /// not show here. Face indices are not checked against Vertices.
        /// </summary>
        public MeshGeometry(
            IEnumerable<Vector3> vertices,
            IEnumerable<IReadOnlyList<int>> faces,
            IReadOnlyDictionary<int, IReadOnlyList<IReadOnlyList<int>>> faceHoles = null)
        {
            this.Vertices = (vertices ?? throw new ArgumentNullException(nameof(vertices))).ToArray();
            // Each face is copied on its own. A null face makes ToArray throw
            // ArgumentNullException.
            this.Faces = (faces ?? throw new ArgumentNullException(nameof(faces))).Select(a => a.ToArray()).ToArray();
            // Kept by reference and may be null when no face has holes, so readers must check
            // before use.
            this.FaceHoles = faceHoles;
        }

        public IReadOnlyList<Vector3> Vertices { get; }

        public IReadOnlyList<IReadOnlyList<int>> Faces { get; }

        public IReadOnlyDictionary<int, IReadOnlyList<IReadOnlyList<int>>> FaceHoles { get; }

        public override string ToString()
            => $"Mesh {this.Vertices.Count}v {this.Faces.Count}f";
    }

    /// <summary>
    /// Polyhedral BRep boundary with planar faces.
    /// </summary>
    public sealed class PolyhedralBrepGeometry : SolidGeometry
    {
        /// <summary>
        /// The construction rules match MeshGeometry: inputs are copied, indices are not checked,
        /// and planarity is not verified.
        /// </summary>
        public PolyhedralBrepGeometry(
            IEnumerable<Vector3> vertices,
            IEnumerable<IReadOnlyList<int>> faces,
            IReadOnlyDictionary<int, IReadOnlyList<IReadOnlyList<int>>> faceHoles = null)
        {
            this.Vertices = (vertices ?? throw new ArgumentNullException(nameof(vertices))).ToArray();
            this.Faces = (faces ?? throw new ArgumentNullException(nameof(faces))).Select(a => a.ToArray()).ToArray();
            this.FaceHoles = faceHoles;
        }

        public IReadOnlyList<Vector3> Vertices { get; }

        public IReadOnlyList<IReadOnlyList<int>> Faces { get; }

        public IReadOnlyDictionary<int, IReadOnlyList<IReadOnlyList<int>>> FaceHoles { get; }

        /// <summary>
        /// The prefix is the same as BrepGeometry's, so "Brep 8v 6f" and "Brep rhino 1024b" are the
        /// only way to tell the two apart in text.
        /// </summary>
        public override string ToString()
            => $"Brep {this.Vertices.Count}v {this.Faces.Count}f";
    }

    /// <summary>
    /// A planar profile vertex. <see cref="Bulge"/> describes the segment from this
    /// vertex to the next (0 for a straight line).
    /// </summary>
    public readonly struct ProfileVertex
    {
        public ProfileVertex(double u, double v, double bulge = 0)
        {
            this.U = u;
            this.V = v;
            this.Bulge = bulge;
        }

        public double U { get; }

        public double V { get; }

        public double Bulge { get; }
    }

    /// <summary>
    /// Extrusion of one or more planar profile loops along an extrusion vector.
    /// </summary>
    public sealed class ExtrudedGeometry : SolidGeometry
    {
        /// <summary>
        /// Origin, axes and extrusion are stored as given, with no normalization or orthogonality
        /// check. Loops are kept by reference, not copied.
        /// </summary>
        public ExtrudedGeometry(
            Vector3 origin,
            Vector3 xAxis,
            Vector3 yAxis,
            Vector3 extrusion,
            IReadOnlyList<IReadOnlyList<ProfileVertex>> loops)
        {
            this.Origin = origin;
            this.XAxis = xAxis;
            this.YAxis = yAxis;
            this.Extrusion = extrusion;
            this.Loops = loops ?? throw new ArgumentNullException(nameof(loops));
        }

        public Vector3 Origin { get; }

        public Vector3 XAxis { get; }

        public Vector3 YAxis { get; }

        public Vector3 Extrusion { get; }

        /// <summary>Profile loops in local coordinates of the profile plane.</summary>
        public IReadOnlyList<IReadOnlyList<ProfileVertex>> Loops { get; }

        /// <summary>
        /// The length prints with three significant digits, e.g. 2.5 gives "2.5" and 1234.5 gives
        /// "1.23E+03".
        /// </summary>
        public override string ToString()
            => $"Extruded {this.Loops.Count}loops {this.Extrusion.Length:g3}";
    }

    /// <summary>
    /// Rigid placement of a shared solid definition addressed by
    /// <see cref="DefinitionKey"/>, positioned by an origin and three axes.
    /// </summary>
    public sealed class InstanceGeometry : SolidGeometry
    {
        /// <summary>
        /// Only the definition is required. definitionName may be null, and the placement vectors
        /// are stored as given.
        /// </summary>
        public InstanceGeometry(
            SolidGeometry definition,
            int definitionKey,
            string definitionName,
            Vector3 o,
            Vector3 x,
            Vector3 y,
            Vector3 z)
        {
            this.Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            this.DefinitionKey = definitionKey;
            this.DefinitionName = definitionName;
            this.O = o;
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        /// <summary>The shared definition boundary this instance refers to.</summary>
        public SolidGeometry Definition { get; }

        /// <summary>Key of the shared definition.</summary>
        public int DefinitionKey { get; }

        /// <summary>Name of the shared definition.</summary>
        public string DefinitionName { get; }

        public Vector3 O { get; }

        public Vector3 X { get; }

        public Vector3 Y { get; }

        public Vector3 Z { get; }

        /// <summary>
        /// Embeds the definition's own text, e.g. "Instance#7 (Mesh 8v 6f)". A nested instance or
        /// compound expands recursively.
        /// </summary>
        public override string ToString()
            => $"Instance#{this.DefinitionKey} ({this.Definition})";
    }

    /// <summary>
    /// Compound solid composed of several child solid boundaries.
    /// </summary>
    public sealed class CompoundGeometry : SolidGeometry
    {
        /// <summary>
        /// The list is kept by reference. Null entries inside it are not rejected.
        /// </summary>
        public CompoundGeometry(IReadOnlyList<SolidGeometry> parts)
        {
            this.Parts = parts ?? throw new ArgumentNullException(nameof(parts));
        }

        public IReadOnlyList<SolidGeometry> Parts { get; }

        public override string ToString()
            => $"Compound {this.Parts.Count}parts";
    }

    /// <summary>
    /// BRep boundary stored as serialized data. <see cref="Format"/> names the data
    /// format and defaults to "rhino".
    /// </summary>
    public sealed class BrepGeometry : SolidGeometry
    {
        /// <summary>
        /// Null data becomes an empty array, and a null or empty format becomes "rhino". Data and
        /// Format are therefore never null, and ToString can read Data.Length. A non-null array is
        /// kept by reference.
        /// </summary>
        public BrepGeometry(byte[] data, string format = "rhino")
        {
            this.Data = data ?? Array.Empty<byte>();
            this.Format = string.IsNullOrEmpty(format) ? "rhino" : format;
        }

        public byte[] Data { get; }

        public string Format { get; }

        public override string ToString()
            => $"Brep {this.Format} {this.Data.Length}b";
    }
}
