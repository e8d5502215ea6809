/*
 * Holds SI unit labels for forces, line and area loads, pressure and masses.
 */
namespace Valdelio.Core.Loads
{
    /// <summary>
    /// Published load unit constants.
    /// </summary>
    public static class LoadUnits
    {
        /// <summary>
        /// As const strings, these are copied into calling assemblies at compile time.
        /// </summary>
        public const string Force = "kN";
        public const string LineForce = "kN/m";
        public const string AreaForce = "kN/m²";
        public const string Pressure = "MPa";
        public const string MassPerVolume = "kg/m³";
        public const string MassPerArea = "kg/m²";
        public const string MassPerLength = "kg/m";
    }
}
