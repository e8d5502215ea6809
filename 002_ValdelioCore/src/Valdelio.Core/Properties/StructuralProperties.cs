/*
 * Defines named property records: an abstract base that stores an Id and a Name, and six sealed
 * subclasses for beams, shells, solids, supports, loads and links. Each subclass adds its own
 * settable fields and a ToString that prefixes its kind, for example "Shell Property: Shell" for a
 * default shell. The constructors default Name to the kind word and Id to an empty string.
 */
using System.Collections.Generic;

namespace Valdelio.Core.Properties
{
    public abstract class Property
    {
        protected Property(string id, string name)
        {
            // Null arguments become empty strings only here; the public setters do no such
            // coercion, so a later assignment can still store null.
            Id = id ?? string.Empty;
            Name = name ?? string.Empty;
        }

        public string Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class BeamProperty : Property
    {
        public BeamProperty(string id = "", string name = "Beam") : base(id, name) { }

        public Sections.CrossSection Section { get; set; }
        public Materials.Material Material { get; set; }
        public BeamType Type { get; set; }

        public override string ToString() => $"Beam Property: {Name}";
    }

    public sealed class ShellProperty : Property
    {
        public ShellProperty(string id = "", string name = "Shell") : base(id, name) { }

        public Materials.Material Material { get; set; }
        public ShellType Type { get; set; }
        public List<double> Thicknesses { get; set; } = new List<double>();

        /// <summary>
        /// Thickness reads and writes Thicknesses[0]. Reading an empty list gives 0.0, and setting
        /// on an empty list appends the value so the list then holds one entry. Otherwise only the
        /// first entry is overwritten and any later entries are kept.
        /// </summary>
        public double Thickness
        {
            get => Thicknesses.Count > 0 ? Thicknesses[0] : 0.0;
            set
            {
                if (Thicknesses.Count == 0) Thicknesses.Add(value);
                else Thicknesses[0] = value;
            }
        }

        public override string ToString() => $"Shell Property: {Name}";
    }

    /// <summary>
    /// Volumetric element property (3D solid).
    /// </summary>
    public sealed class SolidProperty : Property
    {
        public SolidProperty(string id = "", string name = "Solid") : base(id, name) { }

        /// <summary>Structural material of the solid.</summary>
        public Materials.Material Material { get; set; }

        /// <summary>
        /// Optional section linkage.
        /// </summary>
        public Sections.CrossSection Section { get; set; }

        /// <summary>
        /// Discriminator GlobalId (e.g. "structural-hex8").
        /// </summary>
        public string GlobalId { get; set; }

        /// <summary>Discriminator string (e.g., "SOLID", "PRISM").</summary>
        public string Tag { get; set; }

        /// <summary>Human-readable type label (e.g., "HEX8", "TET10").</summary>
        public string TypeLabel { get; set; }


        public override string ToString() => $"Solid Property: {Name}";
    }

    public sealed class SupportProperty : Property
    {
        public SupportProperty(string id = "", string name = "Support") : base(id, name) { }

        /// <summary>
        /// Support flags all start false, the opposite of the Dx..Rz defaults on LinkProperty.
        /// </summary>
        public bool Tx { get; set; } = false;
        public bool Ty { get; set; } = false;
        public bool Tz { get; set; } = false;
        public bool Rx { get; set; } = false;
        public bool Ry { get; set; } = false;
        public bool Rz { get; set; } = false;

        // Spring stiffness per DOF (0 = no spring, > 0 = elastic spring).
        // These are independent of the Tx..Rz flags.
        public double Kx { get; set; } = 0.0;
        /// <summary>
        /// Each stiffness defaults to 0.0, and HasSpring tests for any value other than zero, so a
        /// negative stiffness also counts as a spring.
        /// </summary>
        public double Ky { get; set; } = 0.0;
        public double Kz { get; set; } = 0.0;
        public double Krx { get; set; } = 0.0;
        public double Kry { get; set; } = 0.0;
        public double Krz { get; set; } = 0.0;

        /// <summary>True when at least one DOF carries an elastic spring stiffness.</summary>
        public bool HasSpring => Kx != 0.0 || Ky != 0.0 || Kz != 0.0 || Krx != 0.0 || Kry != 0.0 || Krz != 0.0;

        public override string ToString() => $"Support Property: {Name}";
    }

    public sealed class LoadProperty : Property
    {
        public LoadProperty(string id = "", string name = "Load") : base(id, name) { }

        public Geometry.Vector3 Force { get; set; }
        public Geometry.Vector3 Moment { get; set; }

        public override string ToString() => $"Load Property: {Name}";
    }

    public sealed class LinkProperty : Property
    {
        public LinkProperty(string id = "", string name = "Link") : base(id, name) { }

        /// <summary>
        /// Kind starts as the default value of LinkKind, and ToString shows it in parentheses after
        /// the name.
        /// </summary>
        public Valdelio.Core.StructuralModels.LinkKind Kind { get; set; } = default;

        /// <summary>
        /// All six link flags start true, so a new link property has every flag set until the
        /// caller clears some.
        /// </summary>
        public bool Dx { get; set; } = true;
        public bool Dy { get; set; } = true;
        public bool Dz { get; set; } = true;
        public bool Rx { get; set; } = true;
        public bool Ry { get; set; } = true;
        public bool Rz { get; set; } = true;

        public override string ToString() => $"Link Property: {Name} ({Kind})";
    }
}
