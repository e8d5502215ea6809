using System;
using System.Collections.Generic;

namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// An area object of the ETABS model, holding the area object's name, its connectivity
    /// kind, and its point-object names in loop order.
    /// </summary>
    /// <remarks>
    /// LevelOffsets runs parallel to Points; see <see cref="EtabsLine.LevelOffset"/>.
    /// </remarks>
    public sealed class EtabsArea
    {
        public EtabsArea(string name, string kind, IReadOnlyList<string> points, IReadOnlyList<int> levelOffsets = null)
        {
            Name = name;
            Kind = kind;
            Points = points;
            // A missing list becomes an empty one, so LevelOffsets is never null, but its count
            // matches Points only when offsets were passed; check for empty before indexing it by
            // point.
            LevelOffsets = levelOffsets ?? Array.Empty<int>();
        }

        /// <summary>The area object's name.</summary>
        public string Name { get; }

        /// <summary>
        /// The connectivity kind verbatim from the file.
        /// </summary>
        public string Kind { get; }

        /// <summary>
        /// Point-object names in the row's loop order, resolved against
        /// <see cref="EtabsPoint.Name"/>.
        /// </summary>
        public IReadOnlyList<string> Points { get; }

        /// <summary>
        /// One entry per Points entry; empty when none were given.
        /// </summary>
        public IReadOnlyList<int> LevelOffsets { get; }
    }
}
