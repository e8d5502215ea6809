namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// A point object of the ETABS model, holding its name and raw coordinates.
    /// </summary>
    public sealed class EtabsPoint
    {
        /// <summary>
        /// Z is optional. Leaving it out makes HasExplicitZ false, which is not the same as passing
        /// 0; callers can tell a missing Z from a zero one.
        /// </summary>
        public EtabsPoint(string name, double x, double y, double? z = null)
        {
            Name = name;
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>The point object's name, e.g. <c>A1</c>.</summary>
        public string Name { get; }

        /// <summary>X coordinate, in <see cref="EtabsUnits.Length"/>.</summary>
        public double X { get; }

        /// <summary>Y coordinate, in <see cref="EtabsUnits.Length"/>.</summary>
        public double Y { get; }

        /// <summary>
        /// Z coordinate, in <see cref="EtabsUnits.Length"/>; <c>null</c> when the point has no
        /// explicit Z.
        /// </summary>
        public double? Z { get; }

        /// <summary>Whether the row carried an explicit Z coordinate.</summary>
        public bool HasExplicitZ => Z.HasValue;
    }
}
