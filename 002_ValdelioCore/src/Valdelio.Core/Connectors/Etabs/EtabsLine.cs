namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// A line object of the ETABS model, holding the line object's name and the names of its
    /// two end points.
    /// </summary>
    public sealed class EtabsLine
    {
        /// <summary>
        /// Stores the values as given. The point names are not checked against any point here, and
        /// a line built without a level offset gets 0.
        /// </summary>
        public EtabsLine(string name, EtabsLineType type, string pointI, string pointJ, int levelOffset = 0)
        {
            Name = name;
            Type = type;
            PointI = pointI;
            PointJ = pointJ;
            LevelOffset = levelOffset;
        }

        /// <summary>The line object's name.</summary>
        public string Name { get; }

        /// <summary>Whether this line object is a frame member or a tendon.</summary>
        public EtabsLineType Type { get; }

        /// <summary>
        /// Name of the I-end point object, resolved against <see cref="EtabsPoint.Name"/>.
        /// </summary>
        public string PointI { get; }

        /// <summary>
        /// Name of the J-end point object, resolved against <see cref="EtabsPoint.Name"/>.
        /// </summary>
        public string PointJ { get; }

        /// <summary>The level offset of the line's endpoints; 0 by default.</summary>
        public int LevelOffset { get; }
    }
}
