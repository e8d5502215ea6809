using System;
using System.Collections.Generic;
using Valdelio.Core.Sections;

namespace Valdelio.Core.Model
{
    /// <summary>
    /// Shell section/property. <see cref="Thicknesses"/> holds a list of thicknesses;
    /// <see cref="Thickness"/> accesses the first one.
    /// </summary>
    public sealed class ShellProperty : Property
    {
        /// <summary>
        /// Material is not null-checked here, unlike in SectionProperty, so it may be unset.
        /// </summary>
        private Material material;
        private ShellType type;
        /// <summary>
        /// Starts empty, so Thickness reads 0 until a value is set, and the first write to
        /// Thickness appends to the list instead of replacing an entry.
        /// </summary>
        private List<double> thicknesses = new List<double>();

        public ShellProperty(string id = "", string name = "Shell")
            : base(id, name)
        {
        }

        public Material Material { get => this.material; set => this.material = value; }

        public ShellType Type { get => this.type; set => this.type = value; }

        /// <summary>
        /// The setter keeps the caller's list by reference, so later changes to that list show
        /// here. After null is assigned, Thickness throws on read and on write.
        /// </summary>
        public List<double> Thicknesses { get => this.thicknesses; set => this.thicknesses = value; }

        /// <summary>The first thickness, 0 if absent.</summary>
        public double Thickness { get => this.Thicknesses.Count > 0 ? this.Thicknesses[0] : 0.0; set { if (this.Thicknesses.Count == 0) this.Thicknesses.Add(value); else this.Thicknesses[0] = value; } }

        /// <summary>
        /// Wraps the name in angle brackets, e.g. name "Slab" gives "⟨Slab⟩". Solid and support
        /// properties use the same format.
        /// </summary>
        public override string ToString() => "⟨" + this.Name + "⟩";
    }

    /// <summary>
    /// 3D solid section.
    /// </summary>
    public sealed class SolidProperty : Property
    {
        private Material material;
        private Valdelio.Core.Sections.CrossSection section;
        private string globalId;
        private string tag;
        private string typeLabel;

        public SolidProperty(string id = "", string name = "Solid")
            : base(id, name)
        {
        }

        public Material Material { get => this.material; set => this.material = value; }

        public Valdelio.Core.Sections.CrossSection Section { get => this.section; set => this.section = value; }

        public string GlobalId { get => this.globalId; set => this.globalId = value; }

        public string Tag { get => this.tag; set => this.tag = value; }

        public string TypeLabel { get => this.typeLabel; set => this.typeLabel = value; }

        public override string ToString() => "⟨" + this.Name + "⟩";
    }

    /// <summary>
    /// Supports / boundary conditions.
    /// DOF is (Tx, Ty, Tz, Rx, Ry, Rz).
    /// </summary>
    public sealed class SupportProperty : Property
    {
        /// <summary>
        /// One flag per DOF, in the order given above. Every flag starts false.
        /// </summary>
        private bool tx;

        private bool ty;

        private bool tz;

        private bool rx;

        private bool ry;

        private bool rz;

        /// <summary>
        /// Each stiffness starts at 0. HasSpring treats only an exact 0.0 as absent, so a negative
        /// value or NaN in any of the six counts as a spring.
        /// </summary>
        private double kx;

        private double ky;

        private double kz;

        private double krx;

        private double kry;

        private double krz;

        public SupportProperty(string id = "", string name = "Support")
            : base(id, name)
        {
        }

        /// <summary>
        /// Gets or sets Tx.
        /// </summary>
        public bool Tx { get => this.tx; set => this.tx = value; }

        /// <summary>
        /// Gets or sets Ty.
        /// </summary>
        public bool Ty { get => this.ty; set => this.ty = value; }

        /// <summary>
        /// Gets or sets Tz.
        /// </summary>
        public bool Tz { get => this.tz; set => this.tz = value; }

        /// <summary>
        /// Gets or sets Rx.
        /// </summary>
        public bool Rx { get => this.rx; set => this.rx = value; }

        /// <summary>
        /// Gets or sets Ry.
        /// </summary>
        public bool Ry { get => this.ry; set => this.ry = value; }

        /// <summary>
        /// Gets or sets Rz.
        /// </summary>
        public bool Rz { get => this.rz; set => this.rz = value; }

        /// <summary>
        /// Spring stiffness in X (0 when absent).
        /// </summary>
        public double Kx { get => this.kx; set => this.kx = value; }

        /// <summary>
        /// Spring stiffness in Y (0 when absent).
        /// </summary>
        public double Ky { get => this.ky; set => this.ky = value; }

        /// <summary>
        /// Spring stiffness in Z (0 when absent).
        /// </summary>
        public double Kz { get => this.kz; set => this.kz = value; }

        /// <summary>
        /// Rotational spring stiffness about X (0 when absent).
        /// </summary>
        public double Krx { get => this.krx; set => this.krx = value; }

        /// <summary>
        /// Rotational spring stiffness about Y (0 when absent).
        /// </summary>
        public double Kry { get => this.kry; set => this.kry = value; }

        /// <summary>
        /// Rotational spring stiffness about Z (0 when absent).
        /// </summary>
        public double Krz { get => this.krz; set => this.krz = value; }

        /// <summary>
        /// True when any spring stiffness is non-zero.
        /// </summary>
        public bool HasSpring => this.Kx != 0.0 || this.Ky != 0.0 || this.Kz != 0.0 || this.Krx != 0.0 || this.Kry != 0.0 || this.Krz != 0.0;

        /// <summary>
        /// Returns the string representation.
        /// </summary>
        /// <returns>The formatted string.</returns>
        public override string ToString() => "⟨" + this.Name + "⟩";
    }

    /// <summary>
    /// Joint load with force and moment vectors.
    /// </summary>
    public sealed class LoadProperty : Property
    {
        private Vector3 force;

        private Vector3 moment;

        public LoadProperty(string id = "", string name = "Load")
            : base(id, name)
        {
        }

        /// <summary>
        /// Gets or sets the force.
        /// </summary>
        public Vector3 Force { get => this.force; set => this.force = value; }

        /// <summary>
        /// Gets or sets the moment.
        /// </summary>
        public Vector3 Moment { get => this.moment; set => this.moment = value; }

        /// <summary>
        /// Returns the string representation.
        /// </summary>
        /// <returns>The formatted string.</returns>
        public override string ToString() => "⟨" + this.Name + "⟩";
    }

    /// <summary>
    /// End-release / link property (Dx, Dy, Dz, Rx, Ry, Rz flags).
    /// </summary>
    public sealed class LinkProperty : Property
    {
        private LinkKind kind;
        /// <summary>Per-DOF flags; all default to true.</summary>
        private bool dx = true;
        private bool dy = true;
        private bool dz = true;
        private bool rx = true;
        private bool ry = true;
        private bool rz = true;

        /// <summary>
        /// A new link starts with all six DOF flags true, the opposite of SupportProperty, whose
        /// flags start false.
        /// </summary>
        public LinkProperty(string id = "", string name = "Link")
            : base(id, name)
        {
        }

        public LinkKind Kind { get => this.kind; set => this.kind = value; }

        public bool Dx { get => this.dx; set => this.dx = value; }
        public bool Dy { get => this.dy; set => this.dy = value; }
        public bool Dz { get => this.dz; set => this.dz = value; }
        public bool Rx { get => this.rx; set => this.rx = value; }
        public bool Ry { get => this.ry; set => this.ry = value; }
        public bool Rz { get => this.rz; set => this.rz = value; }

        /// <summary>
        /// Unlike the other properties this has no angle brackets. It prints the name, then Kind's
        /// enum name in parentheses.
        /// </summary>
        public override string ToString() => string.Format("{0} ({1})", this.Name, this.Kind);
    }
}
