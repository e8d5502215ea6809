using System;
using System.Collections.Generic;
using Valdelio.Core.Loads;

namespace Valdelio.Core.Model
{
    /// <summary>Base class for source-geometry assignment records.</summary>
    public abstract class GeometryAssignment
    {
        /// <summary>Initializes a new assignment with the section it carries.</summary>
        protected GeometryAssignment(Property property)
        {
            // The property is stored as given with no null check. Id and Name default to empty
            // strings, so ToString leaves out the bracketed Id until one is set. For example, a
            // curve assignment named B1 with no Id prints "Curve 'B1'", and with Id 7 prints
            // "Curve 'B1' (7)". Properties and Loads start as empty lists rather than null, but
            // their setters accept a replacement list. Color stays null when no colour is set.
            // Index is only stored here and is not kept in step with any collection. The point
            // lists of curve and surface assignments have no default and stay null until assigned.
            Property = property;
        }

        /// <summary>Gets or sets the optional geometry identifier.</summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>Gets or sets the optional geometry name.</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>Gets or sets the zero-based index of the geometry in its collection.</summary>
        public int Index { get; set; }

        /// <summary>Gets the dimension of the assigned geometry (point, curve, surface or solid).</summary>
        public abstract GeometryDimension Dimension { get; }

        /// <summary>Gets or sets the section or property assigned to this source geometry.</summary>
        public Property Property { get; set; }

        /// <summary>Gets the assignment-specific property records.</summary>
        public List<AssignmentProperties> Properties { get; set; } = new List<AssignmentProperties>();

        /// <summary>Gets the ordered source load collection.</summary>
        public List<Load> Loads { get; set; } = new List<Load>();

        /// <summary>Gets or sets the display colour, or null when none is set.</summary>
        public RgbColor? Color { get; set; }

        /// <summary>Returns a concise geometry-assignment identifier.</summary>
        public override string ToString() =>
            $"{Dimension} '{Name}'" + (string.IsNullOrEmpty(Id) ? string.Empty : $" ({Id})");
    }

    /// <summary>Represents source point geometry.</summary>
    public sealed class PointAssignment : GeometryAssignment
    {
        /// <summary>Initializes a new point assignment with the section it carries.</summary>
        public PointAssignment(Property property)
            : base(property)
        {
        }

        /// <summary>Gets or sets the global source-point coordinate.</summary>
        public Vector3 Point { get; set; }

        /// <inheritdoc/>
        public override GeometryDimension Dimension => GeometryDimension.Point;
    }

    /// <summary>Represents beam source geometry.</summary>
    public sealed class CurveAssignment : GeometryAssignment
    {
        /// <summary>Initializes a new curve assignment with the section it carries.</summary>
        public CurveAssignment(Property property)
            : base(property)
        {
        }

        /// <summary>Gets or sets the source-geometry coordinates of the curve.</summary>
        public IReadOnlyList<Vector3> Points { get; set; }

        /// <summary>Gets or sets the reference-direction input.</summary>
        public Vector3 Orientation { get; set; } = new Vector3(0, 0, 1);

        /// <summary>Gets or sets the section roll angle in degrees, measured about the local x-axis.</summary>
        public double RotationDegrees { get; set; }

        /// <summary>Gets or sets the source offset.</summary>
        public Vector3 Offset { get; set; }

        /// <summary>Gets or sets the local beam justification option.</summary>
        public BeamJustification Justification { get; set; } = BeamJustification.GeometryCenter;

        /// <summary>Gets or sets the beam start moment releases.</summary>
        public BeamRelease StartRelease { get; set; } = BeamRelease.None;

        /// <summary>Gets or sets the beam end moment releases.</summary>
        public BeamRelease EndRelease { get; set; } = BeamRelease.None;

        /// <inheritdoc/>
        public override GeometryDimension Dimension => GeometryDimension.Curve;
    }

    /// <summary>Represents surface source geometry.</summary>
    public sealed class SurfaceAssignment : GeometryAssignment
    {
        /// <summary>Initializes a new surface assignment with the section it carries.</summary>
        public SurfaceAssignment(Property property)
            : base(property)
        {
        }

        /// <summary>Gets or sets the boundary coordinates of the surface.</summary>
        public IReadOnlyList<Vector3> BoundaryPoints { get; set; }

        /// <summary>Gets or sets the optional source geometry discriminator for extruded surfaces.</summary>
        public SolidGeometry Geometry { get; set; }

        /// <summary>Gets or sets the optional source surface offset.</summary>
        public Vector3 Offset { get; set; }

        /// <inheritdoc/>
        public override GeometryDimension Dimension => GeometryDimension.Surface;
    }

    /// <summary>Represents solid source geometry.</summary>
    public sealed class SolidAssignment : GeometryAssignment
    {
        /// <summary>Initializes a new solid-geometry assignment with the section it carries.</summary>
        public SolidAssignment(Property property)
            : base(property)
        {
        }

        /// <summary>Gets or sets the optional source geometry discriminator for extruded solids.</summary>
        public SolidGeometry Geometry { get; set; }

        /// <inheritdoc/>
        public override GeometryDimension Dimension => GeometryDimension.Solid;
    }
}
