/*
 * Holds named property assignments that pair an id and a material with either a beam cross-section
 * or a shell thickness setting. The base constructor requires a non-blank name and a non-null
 * material for every derived kind. Every value except the shell bending thickness is fixed after
 * construction.
 */
using System;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;

namespace Valdelio.Core.Sections
{
    /// <summary>
    /// Legacy/common base for named material + section assignments.
    /// </summary>
    public abstract class SectionProperty
    {
        private readonly int id;
        private readonly string name;
        private readonly Material material;

        /// <summary>
        /// The id is not range-checked; only the name and the material are validated.
        /// </summary>
        protected SectionProperty(int id, string name, Material material)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Section property name cannot be empty.", nameof(name));
            }

            this.id = id;
            this.name = name;
            this.material = material ?? throw new ArgumentNullException(nameof(material));
        }

        public int Id => id;

        public string Name => name;

        public Material Material => material;
    }

    /// <summary>
    /// Named beam section assignment using the shared CrossSection model.
    /// </summary>
    public sealed class BeamSectionProperty : SectionProperty
    {
        private readonly CrossSection section;

        public BeamSectionProperty(int id, string name, Material material, CrossSection section)
            : base(id, name, material)
        {
            this.section = section;
        }

        public CrossSection Section => section;
    }

    /// <summary>
    /// Named shell section assignment with legacy membrane and bending thicknesses.
    /// </summary>
    public sealed class ShellSectionProperty : SectionProperty
    {
        private readonly double thickness;
        /// <summary>
        /// Null means no separate bending thickness has been set.
        /// </summary>
        private double? bendingThickness;
        private readonly ShellType type;

        public ShellSectionProperty(
            int id,
            string name,
            Material material,
            double thickness,
            ShellType type = ShellType.ShellKL)
            : base(id, name, material)
        {
            // Zero is accepted; only a negative thickness throws.
            if (thickness < 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(thickness), "Shell thickness cannot be negative.");
            }

            this.thickness = thickness;
            this.type = type;
        }

        public double Thickness => thickness;

        public double BendingThickness
        {
            // Until it is set, reads return the membrane thickness. The setter takes a double, so
            // once a value is assigned the property no longer follows Thickness.
            get => bendingThickness ?? Thickness;
            set => bendingThickness = value;
        }

        public ShellType Type => type;
    }
}
