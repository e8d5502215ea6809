using System;
using System.Globalization;

namespace Valdelio.Core.Sections
{
    /// <summary>
    /// Base for all profiles. Subclasses set Area, Iy, Iz and J in their constructors through the
    /// protected setters.
    /// </summary>
    public abstract class CrossSection
    {
        private readonly string _designation;
        private double _area;
        private double _iy;
        private double _iz;
        private double _j;

        protected CrossSection(string designation)
        {
            // A null designation becomes empty, so Designation is never null.
            _designation = designation ?? string.Empty;
        }

        /// <summary>
        /// The name of the catalog profile this section represents.
        /// </summary>
        public abstract string StandardName { get; }

        /// <summary>
        /// Returns a copy of this section with a different display designation.
        /// </summary>
        public abstract CrossSection WithDesignation(string designation);

        /// <summary>
        /// The display designation of this section.
        /// </summary>
        public string Designation => _designation;

        public double Area
        {
            get => _area;
            protected set => _area = value;
        }

        public double Iy
        {
            get => _iy;
            protected set => _iy = value;
        }

        public double Iz
        {
            get => _iz;
            protected set => _iz = value;
        }

        public double J
        {
            get => _j;
            protected set => _j = value;
        }

        /// <summary>
        /// This default is exact for a solid rectangle: Iy/Area = h²/12, so sqrt(3·h²/12) = h/2.
        /// For h = 200 it gives 100.
        /// </summary>
        public virtual double ExtremeFibreY => Area > 0 ? Math.Sqrt(3 * Iy / Area) : 0;

        public virtual double ExtremeFibreZ => Area > 0 ? Math.Sqrt(3 * Iz / Area) : 0;

        /// <summary>
        /// A zero fibre distance yields a zero modulus instead of a division by zero.
        /// </summary>
        public double SectionModulusY => ExtremeFibreY > 0 ? Iy / ExtremeFibreY : 0;

        public double SectionModulusZ => ExtremeFibreZ > 0 ? Iz / ExtremeFibreZ : 0;

        public override string ToString()
        {
            return Designation == StandardName ? Designation : Designation + " (" + StandardName + ")";
        }

        /// <summary>
        /// Formats a variable dimension for standard names so generated catalog profiles get distinct names.
        /// </summary>
        protected static string F(double v)
        {
            // Invariant culture always gives '.' as the separator. 12.5 gives "12.5" and 10 gives
            // "10"; sizes differing only past the fifth decimal share a name.
            return v.ToString("0.#####", CultureInfo.InvariantCulture);
        }
    }
}
