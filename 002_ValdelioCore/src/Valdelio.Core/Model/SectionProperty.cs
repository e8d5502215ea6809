/*
 * Defines named section properties tied to a material. A shared base checks the name and material
 * once, and the beam and shell variants add a cross-section, or a thickness with a shell type.
 * Every value is fixed at construction except the shell's bending thickness, which can be
 * overridden later.
 */
using System;
using Valdelio.Core.Sections;

namespace Valdelio.Core.Model
{
    public abstract class SectionProperty
    {
        protected SectionProperty(int id, string name, Material material)
        {
            // Whitespace-only names are rejected, as well as null or empty ones.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Section name must not be empty.", nameof(name));
            }

            this.Id = id;
            this.Name = name;
            this.Material = material ?? throw new ArgumentNullException(nameof(material));
        }

        public int Id { get; }

        public string Name { get; }

        public Material Material { get; }
    }

    public sealed class BeamSection : SectionProperty
    {
        public BeamSection(int id, string name, Material material, CrossSection section)
            : base(id, name, material)
        {
            this.Section = section;
        }

        public CrossSection Section { get; }
    }

    public sealed class ShellSection : SectionProperty
    {
        /// <summary>
        /// Null until assigned, so BendingThickness follows Thickness: a thickness of 0.2 reads 0.2
        /// until it is set to 0.15.
        /// </summary>
        private double? bendingThickness;

        public ShellSection(
            int id,
            string name,
            Material material,
            double thickness,
            ShellType type = ShellType.ShellKL)
            : base(id, name, material)
        {
            // Zero thickness passes; only negative values throw.
            if (thickness < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(thickness), "Thickness must not be negative.");
            }

            this.Thickness = thickness;
            this.Type = type;
        }

        public double Thickness { get; }

        /// <summary>
        /// Thickness used for bending stiffness. Defaults to
        /// <see cref="Thickness"/> until it is set.
        /// </summary>
        public double BendingThickness { get => this.bendingThickness ?? this.Thickness; set => this.bendingThickness = value; }

        public ShellType Type { get; }
    }
}
