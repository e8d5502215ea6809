using System;

namespace Valdelio.Core.Materials
{
    /// <summary>Isotropic linear-elastic material.</summary>
    public sealed class Material
    {
        private int id;
        private readonly string name;
        private readonly MaterialType type;
        private readonly LcaProperties lca;
        private readonly double youngsModulus;
        private readonly double poissonsRatio;
        private readonly double density;

        /// <summary>
        /// Initializes a new isotropic material.
        /// </summary>
        /// <param name="id">Stable material identifier within the model.</param>
        /// <param name="name">Readable material name.</param>
        /// <param name="youngsModulus">Young's modulus E in the model's stress unit.</param>
        /// <param name="poissonsRatio">Poisson ratio nu.</param>
        /// <param name="density">Mass density in the consistent mass unit of the model.</param>
        /// <param name="type">Broad structural/LCA category.</param>
        /// <param name="lca">Optional LCA coefficients and distances.</param>
        public Material(int id, string name, double youngsModulus, double poissonsRatio, double density,
            MaterialType type = MaterialType.Other, LcaProperties lca = null)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Material name cannot be empty.", nameof(name));
            }

            if (youngsModulus < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(youngsModulus), "Young's modulus must be non-negative.");
            }

            if (poissonsRatio <= -1 || poissonsRatio >= 0.5)
            {
                throw new ArgumentOutOfRangeException(nameof(poissonsRatio), "Poisson ratio must lie in (-1, 0.5).");
            }

            if (density < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(density), "Density must be non-negative.");
            }

            Id = id;
            this.name = name;
            this.youngsModulus = youngsModulus;
            this.poissonsRatio = poissonsRatio;
            this.density = density;
            this.type = type;
            this.lca = lca;
        }

        /// <summary>Gets the stable material identifier.</summary>
        public int Id { get => id; set => id = value; }

        /// <summary>Gets the material name.</summary>
        public string Name => name;

        /// <summary>Gets the broad structural/LCA category (<see cref="MaterialType.Other"/> when untyped).</summary>
        public MaterialType Type => type;

        /// <summary>Gets the LCA coefficients/distances, or null when none are provided.</summary>
        public LcaProperties Lca => lca;

        /// <summary>Gets Young's modulus E.</summary>
        public double YoungsModulus => youngsModulus;

        /// <summary>Gets Poisson ratio nu.</summary>
        public double PoissonsRatio => poissonsRatio;

        /// <summary>Gets the consistent mass density.</summary>
        public double Density => density;

        /// <summary>Gets or sets the design strength fy in MPa, or null for the type's default.</summary>
        public double? DesignStrength { get; set; }

        /// <summary>Gets the shear modulus G = E / (2 * (1 + nu)).</summary>
        public double ShearModulus => youngsModulus / (2.0 * (1.0 + poissonsRatio));

        /// <summary>
        /// Returns a compact material identifier containing its ID, name and E.
        /// </summary>
        public override string ToString()
        {
            return $"{Id}: {Name}, E={youngsModulus}";
        }
    }
}
