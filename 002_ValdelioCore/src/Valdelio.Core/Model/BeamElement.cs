using System;

namespace Valdelio.Core.Model
{
    /// <summary>One-dimensional frame element with optional hinges, rotation and offsets.</summary>
    public sealed class BeamElement : Element
    {
        /// <summary>
        /// Stored in degrees exactly as set; nothing here converts or wraps the angle, so 370 stays
        /// 370.
        /// </summary>
        private double rotation;
        /// <summary>
        /// Left at the enum's default value until a caller assigns a type.
        /// </summary>
        private BeamType beamType;
        /// <summary>
        /// Zero until set, so a new beam carries no prestress.
        /// </summary>
        private double prestressForce;
        private BeamJustification justification = BeamJustification.GeometryCenter;
        /// <summary>
        /// The default reference direction is global +Z, the same default as
        /// CurveAssignment.Orientation.
        /// </summary>
        private Vector3 orientation = new Vector3(0, 0, 1);
        /// <summary>
        /// Both ends start with no hinges, so HasReleases is false until a release with Any set is
        /// assigned to either end.
        /// </summary>
        private BeamRelease startRelease = BeamRelease.None;
        private BeamRelease endRelease = BeamRelease.None;
        /// <summary>
        /// Held in global coordinates, not in the beam's local axes.
        /// </summary>
        private Vector3 offset = Vector3.Zero;

        /// <summary>Initializes a new beam element between two nodes.</summary>
        public BeamElement(int id, Node start, Node end, SectionProperty section)
            : base(id, new[] { start, end }, section)
        {
        }

        /// <inheritdoc />
        public override ElementType Type => ElementType.Beam;

        /// <summary>Gets the start node.</summary>
        public Node Start => Nodes[0];

        /// <summary>Gets the end node.</summary>
        public Node End => Nodes[1];

        /// <summary>Gets or sets the local-axis justification.</summary>
        public BeamJustification Justification { get => justification; set => justification = value; }

        /// <summary>Gets or sets the section roll angle in degrees, measured about the local x-axis.</summary>
        public double RotationDegrees { get => rotation; set => rotation = value; }

        /// <summary>Gets or sets the local-1 reference orientation input.</summary>
        public Vector3 Orientation { get => orientation; set => orientation = value; }

        /// <summary>Gets or sets the structural behaviour type of the beam.</summary>
        public BeamType BeamType { get => beamType; set => beamType = value; }

        /// <summary>Gets or sets the end moment hinges at the start node.</summary>
        public BeamRelease StartRelease { get => startRelease; set => startRelease = value; }

        /// <summary>Gets or sets the end moment hinges at the end node.</summary>
        public BeamRelease EndRelease { get => endRelease; set => endRelease = value; }

        /// <summary>True when at least one end carries a moment hinge.</summary>
        public bool HasReleases => StartRelease.Any || EndRelease.Any;

        /// <summary>Gets or sets the end offset in global coordinates.</summary>
        public Vector3 Offset { get => offset; set => offset = value; }

        /// <summary>Gets or sets the prestress (axial) force of the beam, in the model's load unit.</summary>
        public double PrestressForce { get => prestressForce; set => prestressForce = value; }

        /// <summary>Gets the straight-line beam length in model units.</summary>
        public double Length => Vector3.Distance(Start.Position, End.Position);
    }
}
