namespace Valdelio.Core.Materials
{
    /// <summary>
    /// Converts material data between force and length unit systems: Young's modulus (force per
    /// area) and weight per volume to mass density.
    /// </summary>
    public static class MaterialUnits
    {
        private const double StandardGravity = 9.80665;

        /// <summary>Modulus of elasticity after a force/length unit switch: E scales with the force
        /// factor (in kN, times 1000) divided by the squared length factor. A non-positive factor or
        /// length is a no-op so no caller can divide by zero.</summary>
        public static double YoungsToMpa(double e, double forceToKilonewtons, double lengthToMillimetres)
        {
            if (lengthToMillimetres <= 0 || forceToKilonewtons <= 0)
            {
                return e;
            }

            double stressFactor = forceToKilonewtons * 1e3;
            return e * stressFactor / (lengthToMillimetres * lengthToMillimetres);
        }

        /// <summary>Mass density from a weight per volume after a force/length unit switch, divided
        /// by standard gravity. A non-positive factor or length is a no-op (no division by zero).</summary>
        public static double WeightPerVolumeToMassDensity(double weightPerVolume, double forceToKilonewtons, double lengthToMillimetres)
        {
            if (lengthToMillimetres <= 0 || forceToKilonewtons <= 0)
            {
                return weightPerVolume;
            }

            double stressFactor = forceToKilonewtons * 1e3;
            double metresPerMillimetre = lengthToMillimetres / 1e3;
            return weightPerVolume * stressFactor / (metresPerMillimetre * metresPerMillimetre * metresPerMillimetre) / StandardGravity;
        }
    }
}
