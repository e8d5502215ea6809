/*
 * Holds the settings for an IFC import, with defaults of a length factor of 1.0, a limit of 64
 * faces, and coordinate reduction and block use switched on. IfcKnownTypes keeps a separate fixed,
 * case-insensitive set of fastener type names.
 */
using System;
using System.Collections.Generic;

namespace Valdelio.Core.Ifc
{
    public sealed class IfcImportOptions
    {
        public double TargetLengthToMillimetres { get; set; } = 1.0;

        public int MaxBrepFaces { get; set; } = 64;

        public bool ReduceLargeCoordinates { get; set; } = true;

        public bool UseBlocks { get; set; } = true;

        /// <summary>
        /// Zero unless assigned.
        /// </summary>
        public double DropDistantGeometryMetres { get; set; }

        public bool SkipFasteners { get; set; }

        /// <summary>
        /// Null unless assigned. IfcExcludeGroups.Resolve returns a set of this type.
        /// </summary>
        public HashSet<string> ExcludeTypes { get; set; }

        public bool DrapeOnGround { get; set; }

        public HashSet<string> GroundNameKeywords { get; set; }

        public HashSet<string> DrapeNameKeywords { get; set; }

        /// <summary>Name parts of the elements that form the ground, used when <see cref="GroundNameKeywords"/> is not set.</summary>
        public static IEnumerable<string> DefaultGroundNameKeywords { get; } = new[] { "Terrain", "Topography", "Toposolid", "Landscape" };

        /// <summary>Name parts of the elements draped onto the ground, used when <see cref="DrapeNameKeywords"/> is not set.</summary>
        public static IEnumerable<string> DefaultDrapeNameKeywords { get; } = new[] { "Footing", "Foundation", "Fence", "Kerb", "Paving" };

        /// <summary>
        /// Both arrays are filled from lookup calls once, when the type is initialised, and are
        /// only reachable inside this assembly.
        /// </summary>
        internal static readonly string[] DrapeSkipTypes = {
            f.kj.fkm(), f.kj.fkn(), f.kj.fko()
        };
        internal static readonly string[] FastenerTypes = {
            f.kj.fkp(), f.kj.fkq(), f.kj.fkr(), f.kj.fks(), f.kj.fkt()
        };
    }

    internal static class IfcKnownTypes
    {
        /// <summary>
        /// Membership tests on this set ignore the casing of type names.
        /// </summary>
        public static readonly HashSet<string> Fasteners =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                f.kj.fku(), f.kj.fkv()
            };
    }
}
