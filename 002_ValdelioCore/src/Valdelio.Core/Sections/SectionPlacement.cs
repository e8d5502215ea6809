/*
 * Immutable record of a part in a composite section: the part itself, its offset along Y and Z,
 * and a rotation in degrees. CompositeSection treats the offset as the part's centroid and uses
 * the rotation to mix the part's Iy and Iz.
 */
using System;

namespace Valdelio.Core.Sections
{
    /// <summary>
    /// A section placed at an offset and rotation within a composite section.
    /// </summary>
    public struct SectionPlacement
    {
        private readonly CrossSection _section;
        private readonly double _offsetY;
        private readonly double _offsetZ;
        private readonly double _rotationDegrees;

        public SectionPlacement(CrossSection section, double offsetY = 0, double offsetZ = 0, double rotationDegrees = 0)
        {
            _section = section ?? throw new ArgumentNullException(nameof(section));
            _offsetY = offsetY;
            _offsetZ = offsetZ;
            _rotationDegrees = rotationDegrees;
        }

        public CrossSection Section => _section;

        public double OffsetY => _offsetY;

        public double OffsetZ => _offsetZ;

        public double RotationDegrees => _rotationDegrees;
    }
}
