using System;
using System.Collections.Generic;

namespace Valdelio.Core.Geometry
{
    /// <summary>
    /// A solid created by extruding profile loops along a direction.
    /// Carries the sketch-plane frame (origin and axes) and the profile loops.
    /// </summary>
    public sealed class ExtrudedGeometry : SolidGeometry
    {
        /// <summary>
        /// The frame vectors are kept exactly as passed; nothing here checks that the axes are unit
        /// length or orthogonal, or that the extrusion is non-zero.
        /// </summary>
        private readonly Vector3 origin;
        private readonly Vector3 xAxis;
        private readonly Vector3 yAxis;
        private readonly Vector3 extrusion;
        private readonly IReadOnlyList<IReadOnlyList<ProfileVertex>> loops;

        /// <summary>Initializes a new instance.</summary>
        public ExtrudedGeometry(
            Vector3 origin,
            Vector3 xAxis,
            Vector3 yAxis,
            Vector3 extrusion,
            IReadOnlyList<IReadOnlyList<ProfileVertex>> loops)
        {
            this.origin = origin;
            this.xAxis = xAxis;
            this.yAxis = yAxis;
            this.extrusion = extrusion;
            // Only a null list is rejected; an empty list or null inner loops are accepted, and
            // the caller's list object is kept, so later changes to it show through Loops.
            this.loops = loops
                ?? throw new ArgumentNullException(nameof(loops));
        }

        /// <summary>Gets the origin.</summary>
        public Vector3 Origin => origin;

        /// <summary>Gets the x axis.</summary>
        public Vector3 XAxis => xAxis;

        /// <summary>Gets the y axis.</summary>
        public Vector3 YAxis => yAxis;

        /// <summary>Gets the extrusion.</summary>
        public Vector3 Extrusion => extrusion;

        /// <summary>Gets the loops.</summary>
        public IReadOnlyList<IReadOnlyList<ProfileVertex>> Loops => loops;

        /// <summary>Returns a string representation of the instance.</summary>
        public override string ToString()
            => string.Format(
                "Extrusion({0} loops, {1})",
                Loops.Count,
                Extrusion.Length);
    }

    /// <summary>
    /// A shared definition placed by a transform given as an origin and
    /// three axes.
    /// </summary>
    public sealed class InstanceGeometry : SolidGeometry
    {
        private readonly SolidGeometry definition;
        private readonly int definitionKey;
        private readonly string definitionName;
        /// <summary>
        /// Transform of the instance as an origin and three axes; like the extrusion frame, these
        /// are stored without any check.
        /// </summary>
        private readonly Vector3 o;
        private readonly Vector3 x;
        private readonly Vector3 y;
        private readonly Vector3 z;

        /// <summary>Initializes a new instance.</summary>
        public InstanceGeometry(
            SolidGeometry definition,
            int definitionKey,
            string definitionName,
            Vector3 o,
            Vector3 x,
            Vector3 y,
            Vector3 z)
        {
            // Only the definition is required; the key is not validated and the name may be null.
            // One definition object may be shared by many instances.
            this.definition = definition
                ?? throw new ArgumentNullException(nameof(definition));
            this.definitionKey = definitionKey;
            this.definitionName = definitionName;
            this.o = o;
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>Gets the definition.</summary>
        public SolidGeometry Definition => definition;

        /// <summary>Gets the definition key.</summary>
        public int DefinitionKey => definitionKey;

        /// <summary>Gets the definition name.</summary>
        public string DefinitionName => definitionName;

        /// <summary>Gets the o.</summary>
        public Vector3 O => o;

        /// <summary>Gets the x.</summary>
        public Vector3 X => x;

        /// <summary>Gets the y.</summary>
        public Vector3 Y => y;

        /// <summary>Gets the z.</summary>
        public Vector3 Z => z;

        /// <summary>Returns a string representation of the instance.</summary>
        public override string ToString()
            => string.Format(
                "Instance(Definition {0} of {1})",
                DefinitionKey,
                Definition);
    }

    /// <summary>
    /// A body made of several solids, each kept separate.
    /// </summary>
    public sealed class CompoundGeometry : SolidGeometry
    {
        private readonly IReadOnlyList<SolidGeometry> parts;

        /// <summary>Initializes a new instance.</summary>
        public CompoundGeometry(IReadOnlyList<SolidGeometry> parts)
        {
            // A null list throws; an empty list is accepted, and parts may themselves be compounds
            // or instances since any SolidGeometry is allowed.
            this.parts = parts
                ?? throw new ArgumentNullException(nameof(parts));
        }

        /// <summary>Gets the parts.</summary>
        public IReadOnlyList<SolidGeometry> Parts => parts;

        /// <summary>Returns a string representation of the instance.</summary>
        public override string ToString()
            => string.Format("Compound({0} parts)", Parts.Count);
    }

    /// <summary>
    /// An opaque Brep held as raw bytes together with its format name.
    /// </summary>
    public sealed class BrepGeometry : SolidGeometry
    {
        /// <summary>Format name of a Brep serialized as a Grasshopper (GH_IO) chunk.</summary>
        public const string GrasshopperExtension = "gh";

        /// <summary>
        /// Data hands out this same array, so a caller writing into it changes the stored Brep.
        /// </summary>
        private readonly byte[] data;
        private readonly string format;

        /// <summary>Initializes a new instance.</summary>
        public BrepGeometry(byte[] data, string format = "rhino")
        {
            // A null array becomes an empty one, so Data is never null and ToString's Length never
            // throws.
            this.data = data ?? Array.Empty<byte>();
            // Null or empty falls back to "rhino"; any other text, "gh" among it, is kept as
            // given.
            this.format = string.IsNullOrEmpty(format) ? "rhino" : format;
        }

        /// <summary>Gets the data.</summary>
        public byte[] Data => data;

        /// <summary>Gets the format.</summary>
        public string Format => format;

        /// <summary>Returns a string representation of the instance.</summary>
        public override string ToString()
            => string.Format("BRep({0}, {1} bytes)", Format, Data.Length);
    }
}
