namespace Valdelio.Core.Materials
{
    /// <summary>
    /// Concrete grade: characteristic cylinder strength (fck), mean (fcm),
    /// mean tensile (fctm), modulus (E), Poisson ratio, and density.
    /// Poisson ratio is fixed at 0.2 and density at 2400 kg/m³.
    /// </summary>
    public readonly struct ConcreteGrade
    {
        private readonly ConcreteCode code;
        private readonly double fck;
        private readonly double fcm;
        private readonly double fctm;
        private readonly double e;
        private readonly double nu;
        private readonly double density;

        /// <summary>
        /// Stores the values as given, with no range checks or unit conversion. A
        /// default(ConcreteGrade) skips this constructor, so its Nu and Density are 0, not 0.2 and
        /// 2400.
        /// </summary>
        public ConcreteGrade(ConcreteCode code, double fck, double fcm, double fctm, double e)
        {
            this.code = code;
            this.fck = fck;
            this.fcm = fcm;
            this.fctm = fctm;
            this.e = e;
            // Fixed here whatever the grade, so every grade reports the same Poisson ratio and
            // density.
            this.nu = 0.2;
            this.density = 2400;
        }

        /// <summary>Concrete class as listed in <see cref="ConcreteCode"/>.</summary>
        public ConcreteCode Code => code;
        /// <summary>Characteristic cylinder strength, MPa.</summary>
        public double Fck => fck;
        /// <summary>Mean compressive strength, MPa.</summary>
        public double Fcm => fcm;
        /// <summary>Mean axial tensile strength, MPa.</summary>
        public double Fctm => fctm;
        /// <summary>Modulus of elasticity, MPa.</summary>
        public double E => e;
        /// <summary>Poisson ratio.</summary>
        public double Nu => nu;
        /// <summary>Unit weight, kg/m³.</summary>
        public double Density => density;
    }
}
