namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// An elastic point-spring property of the ETABS model: six stiffness values keyed by name.
    /// </summary>
    public sealed class EtabsPointSpring
    {
        /// <summary>
        /// The six stiffnesses are all doubles taken in the order Ux, Uy, Uz, Rx, Ry, Rz, so
        /// swapping two still compiles and puts a value on the wrong axis. Values are stored as
        /// given, in the model's own units, with no conversion.
        /// </summary>
        public EtabsPointSpring(
            string name,
            double ux,
            double uy,
            double uz,
            double rx,
            double ry,
            double rz)
        {
            Name = name;
            Ux = ux;
            Uy = uy;
            Uz = uz;
            Rx = rx;
            Ry = ry;
            Rz = rz;
        }

        /// <summary>The spring property's name.</summary>
        public string Name { get; }

        /// <summary>
        /// Translational stiffness along the local 1 axis, in the model's force per length units.
        /// </summary>
        public double Ux { get; }

        /// <summary>
        /// Translational stiffness along the local 2 axis, in the model's force per length units.
        /// </summary>
        public double Uy { get; }

        /// <summary>
        /// Translational stiffness along the local 3 axis, in the model's force per length units.
        /// </summary>
        public double Uz { get; }

        /// <summary>
        /// Rotational stiffness about the local 1 axis, in the model's force×length per radian units.
        /// </summary>
        public double Rx { get; }

        /// <summary>
        /// Rotational stiffness about the local 2 axis, in the model's force×length per radian units.
        /// </summary>
        public double Ry { get; }

        /// <summary>
        /// Rotational stiffness about the local 3 axis, in the model's force×length per radian units.
        /// </summary>
        public double Rz { get; }
    }
}
