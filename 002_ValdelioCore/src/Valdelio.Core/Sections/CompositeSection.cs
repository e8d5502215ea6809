/*
 * Combines placed parts into one section when it is constructed. Part areas and first moments give
 * the composite centroid. Each part's moments are then rotated by its angle and shifted to that
 * centroid. WithDesignation rebuilds from the same parts, so every property is recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdelio.Core.Sections
{
    /// <summary>
    /// A cross-section assembled from several placed parts; Iy and Iz are computed from their positions and rotations, J is the sum of the parts.
    /// </summary>
    public sealed class CompositeSection : CrossSection
    {
        private readonly IReadOnlyList<SectionPlacement> _parts;
        private readonly double _centroidY;
        private readonly double _centroidZ;

        public CompositeSection(string designation, IEnumerable<SectionPlacement> parts) : base(designation)
        {
            // The parts are copied to an array, so later changes to the caller's collection do not
            // reach this section. _parts must be set before Parts.Count is read.
            _parts = (parts ?? throw new ArgumentNullException(nameof(parts))).ToArray();
            if (Parts.Count == 0) throw new ArgumentException("At least one section part is required.", nameof(parts));

            double area = 0;
            double firstMomentY = 0;
            double firstMomentZ = 0;
            foreach (SectionPlacement placement in Parts)
            {
                double a = placement.Section.Area;
                area += a;
                firstMomentY += a * placement.OffsetY;
                firstMomentZ += a * placement.OffsetZ;
            }
            Area = area;
            // Each part's offset is treated as its centroid. Example: areas 10 at OffsetY 0 and 30
            // at OffsetY 4 give 120 / 40 = 3. A zero total area leaves the centroid at 0 instead
            // of dividing.
            _centroidY = area > 0 ? firstMomentY / area : 0;
            _centroidZ = area > 0 ? firstMomentZ / area : 0;

            double iy = 0, iz = 0, j = 0;
            foreach (SectionPlacement placement in Parts)
            {
                double angle = placement.RotationDegrees * Math.PI / 180;
                double sin = Math.Sin(angle), cos = Math.Cos(angle);
                double sin2 = sin * sin, cos2 = cos * cos;
                // At 90 degrees cos² is 0 and sin² is 1, so the part's Iy and Iz swap. At 45
                // degrees each becomes the average of the two.
                double partIy = cos2 * placement.Section.Iy + sin2 * placement.Section.Iz;
                double partIz = cos2 * placement.Section.Iz + sin2 * placement.Section.Iy;
                // This needs the centroid from the loop above. Iy takes the squared Z distance and
                // Iz the squared Y distance.
                double dy = placement.OffsetY - CentroidY, dz = placement.OffsetZ - CentroidZ;
                iy += partIy + placement.Section.Area * dz * dz;
                iz += partIz + placement.Section.Area * dy * dy;
                j += placement.Section.J;
            }
            Iy = iy;
            Iz = iz;
            J = j;
        }

        public IReadOnlyList<SectionPlacement> Parts => _parts;

        public double CentroidY => _centroidY;

        public double CentroidZ => _centroidZ;

        public override string StandardName => string.Format("CMP{0}", Parts.Count);

        public override CrossSection WithDesignation(string designation)
        {
            return new CompositeSection(designation, Parts);
        }
    }
}
