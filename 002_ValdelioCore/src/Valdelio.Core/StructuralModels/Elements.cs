/*
 * Defines the model's element types and its geometry-bound assignment types. Element validates and
 * stores an id, a fixed node list and an optional section. LinkElement, BeamElement and
 * ShellElement add their own settings and report an ElementType, which the model uses to split
 * line elements from area elements. GeometryAssignment and its four subclasses carry a property,
 * loads and a colour tied to raw coordinates or solid geometry instead of nodes, and each names
 * its GeometryDimension for ToString. MembranePrestress is an immutable membrane force triple that
 * a shell holds as its initial state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;

namespace Valdelio.Core.StructuralModels
{
    /// <summary>
    /// Base of every analysis element. The id, node list and section are set once in a constructor.
    /// Name, Color and the Properties and Loads lists stay editable afterwards.
    /// </summary>
    public abstract class Element
    {
        private readonly int _id;
        private readonly IReadOnlyList<Node> _nodes;
        private readonly SectionProperty _property;

        /// <summary>
        /// Chains to the node-only constructor first, so the node checks run before the section
        /// check. A null section throws ArgumentNullException, which makes the section mandatory
        /// for beams and shells.
        /// </summary>
        protected Element(int id, IReadOnlyList<Node> nodes, SectionProperty property)
            : this(id, nodes)
        {
            _property = property ?? throw new ArgumentNullException(nameof(property));
        }

        /// <summary>
        /// Rejects a null list, an empty list or any null entry, then keeps the given list
        /// reference as it is. It does not check the node count against the element kind or look
        /// for repeated nodes. Elements built through this constructor alone, such as LinkElement,
        /// have a null Property.
        /// </summary>
        protected Element(int id, IReadOnlyList<Node> nodes)
        {
            if (nodes == null) throw new ArgumentNullException(nameof(nodes));
            if (nodes.Count == 0) throw new ArgumentException("Una entidad debe tener al menos un nodo.", nameof(nodes));
            if (nodes.Any(n => n == null)) throw new ArgumentException("Los nodos no pueden ser nulos.", nameof(nodes));

            _id = id;
            _nodes = nodes;
        }

        public int Id => _id;
        public string Name { get; set; } = string.Empty;
        public IReadOnlyList<Node> Nodes => _nodes;
        public SectionProperty Property => _property;
        /// <summary>
        /// Holds per-element assignment data. StructuralModel reads the first LevelProperties entry
        /// as the element's level and every CategoriesProperties entry as its categories.
        /// </summary>
        public List<AssignmentProperties> Properties { get; } = new List<AssignmentProperties>();
        public List<Load> Loads { get; } = new List<Load>();
        public RgbColor? Color { get; set; }

        public abstract ElementType Type { get; }
    }

    /// <summary>
    /// A connection between two nodes. <see cref="Dx"/>…<see cref="Rz"/> are its 6 DOF fixities.
    /// </summary>
    public sealed class LinkElement : Element
    {
        private LinkKind _kind;
        /// <summary>
        /// All six fixities start true, so a new link couples every translation and rotation until
        /// a flag is cleared.
        /// </summary>
        private bool _dx = true, _dy = true, _dz = true, _rx = true, _ry = true, _rz = true;

        /// <summary>
        /// Uses the node-only base constructor, so a link carries no section and its Property is
        /// null. Kind defaults to Rigid.
        /// </summary>
        public LinkElement(int id, Node start, Node end, LinkKind kind = LinkKind.Rigid)
            : base(id, new[] { start, end })
        {
            Kind = kind;
        }

        public override ElementType Type => ElementType.Link;
        /// <summary>
        /// The base receives a two-item array, so index 0 is always the start node and index 1 the
        /// end node.
        /// </summary>
        public Node Start => Nodes[0];
        public Node End => Nodes[1];
        public LinkKind Kind { get => _kind; set => _kind = value; }

        public bool Dx { get => _dx; set => _dx = value; }
        public bool Dy { get => _dy; set => _dy = value; }
        public bool Dz { get => _dz; set => _dz = value; }
        public bool Rx { get => _rx; set => _rx = value; }
        public bool Ry { get => _ry; set => _ry = value; }
        public bool Rz { get => _rz; set => _rz = value; }
    }

    public sealed class BeamElement : Element
    {
        private double _rotationDegrees;
        private BeamType _beamType;
        private double _prestressForce;

        public BeamElement(int id, Node start, Node end, SectionProperty section)
            : base(id, new[] { start, end }, section)
        {
        }

        public override ElementType Type => ElementType.Beam;
        public Node Start => Nodes[0];
        public Node End => Nodes[1];
        /// <summary>
        /// Starts at GeometryCenter; StructuralModel.AddBeam overwrites it with the justification
        /// passed to each call.
        /// </summary>
        public BeamJustification Justification { get; set; } = BeamJustification.GeometryCenter;

        public double RotationDegrees
        {
            get => _rotationDegrees;
            set => _rotationDegrees = value;
        }

        /// <summary>Local axis direction used to derive the section's local coordinate system.
        /// Defaults to global +Z.</summary>
        public Vector3 Orientation { get; set; } = new Vector3(0, 0, 1);

        /// <summary>
        /// StructuralModel.AddCable sets this to Cable. BuildCableRoof later picks out cables by
        /// this value together with the element name.
        /// </summary>
        public BeamType BeamType
        {
            get => _beamType;
            set => _beamType = value;
        }

        /// <summary>Member end releases (<see cref="BeamRelease"/>), per end.</summary>
        public BeamRelease StartRelease { get; set; } = BeamRelease.None;
        public BeamRelease EndRelease { get; set; } = BeamRelease.None;
        /// <summary>
        /// True when either end has any release; a beam with both ends at BeamRelease.None reports
        /// false.
        /// </summary>
        public bool HasReleases => StartRelease.Any || EndRelease.Any;

        public Vector3 Offset { get; set; } = Vector3.Zero;

        /// <summary>
        /// Axial prestress stored with the beam. BuildCableRoof writes it on the cable members it
        /// has tagged.
        /// </summary>
        public double PrestressForce
        {
            get => _prestressForce;
            set => _prestressForce = value;
        }

        /// <summary>
        /// Distancia entre los nodos extremos del eje.
        /// El <see cref="Justification"/> y el <see cref="Offset"/> no modifican este valor.
        /// </summary>
        public double Length => Vector3.Distance(Start.Position, End.Position);
    }

    /// <summary>
    /// Area element over three or more nodes. Shells created by StructuralModel.AddShell may repeat
    /// a node, as long as at least three distinct nodes remain.
    /// </summary>
    public sealed class ShellElement : Element
    {
        /// <summary>
        /// RequireNodes runs while the base constructor's arguments are evaluated. The three-node
        /// rule is therefore checked before the base class checks for null entries.
        /// </summary>
        public ShellElement(int id, IEnumerable<Node> nodes, ShellSectionProperty section)
            : base(id, RequireNodes(nodes), section)
        {
        }

        public override ElementType Type => ElementType.Shell;
        /// <summary>
        /// The only constructor takes a ShellSectionProperty, and Property cannot change
        /// afterwards, so this cast holds for every shell.
        /// </summary>
        public ShellSectionProperty Section => (ShellSectionProperty)Property;
        public MembranePrestress Prestress { get; set; } = MembranePrestress.None;

        private static IReadOnlyList<Node> RequireNodes(IEnumerable<Node> nodes)
        {
            if (nodes == null) throw new ArgumentNullException(nameof(nodes));

            // Materializes the sequence once, so a lazy enumerable is not enumerated again when
            // the nodes are read later.
            var list = nodes.ToList();
            if (list.Count < 3)
                throw new ArgumentException("Un shell debe tener al menos tres nodos.", nameof(nodes));

            return list;
        }
    }

    /// <summary>
    /// Base for data attached to raw geometry instead of model nodes. Every member is a settable
    /// field-backed property, and Dimension tells the four subclasses apart.
    /// </summary>
    public abstract class GeometryAssignment
    {
        private string _id = string.Empty;
        private string _name = string.Empty;
        private int _index;
        private Properties.Property _property;
        private List<AssignmentProperties> _properties = new List<AssignmentProperties>();
        private List<Load> _loads = new List<Load>();
        private RgbColor? _color;

        /// <summary>
        /// Stores the property without a null check, so an assignment can exist with a null
        /// Property.
        /// </summary>
        protected GeometryAssignment(Properties.Property property)
        {
            Property = property;
        }

        public string Id { get => _id; set => _id = value; }
        public string Name { get => _name; set => _name = value; }
        public int Index { get => _index; set => _index = value; }
        public Properties.Property Property { get => _property; set => _property = value; }
        /// <summary>
        /// These setters replace the whole list, so a caller can also set Properties or Loads to
        /// null.
        /// </summary>
        public List<AssignmentProperties> Properties { get => _properties; set => _properties = value; }
        public List<Load> Loads { get => _loads; set => _loads = value; }
        public RgbColor? Color { get => _color; set => _color = value; }
        public abstract GeometryDimension Dimension { get; }

        /// <summary>
        /// Prints the dimension enum name, then the name, then the id in brackets only when the id
        /// is non-empty. Dimension Curve, Name "Eje 1", Id "c7" gives "Curve: Eje 1 (c7)"; with an
        /// empty Id it gives "Curve: Eje 1".
        /// </summary>
        public override string ToString()
        {
            return $"{Dimension}: {Name}"
                + (string.IsNullOrEmpty(Id) ? string.Empty : $" ({Id})");
        }
    }

    /// <summary>
    /// Asignación puntual de información sobre un nodo existente.
    /// No crea ni define automáticamente la geometría del nodo.
    /// </summary>
    public sealed class PointAssignment : GeometryAssignment
    {
        public PointAssignment(Properties.Property property)
            : base(property)
        {
        }

        public Vector3 Point { get; set; }

        public override GeometryDimension Dimension => GeometryDimension.Point;
    }

    /// <summary>
    /// Asignación lineal de información.
    /// </summary>
    public sealed class CurveAssignment : GeometryAssignment
    {
        /// <summary>
        /// Null until a caller sets it; nothing here checks the number of points.
        /// </summary>
        private IReadOnlyList<Vector3> _points;
        /// <summary>
        /// Same default direction as BeamElement.Orientation.
        /// </summary>
        private Vector3 _orientation = new Vector3(0, 0, 1);
        private double _rotationDegrees;
        private Vector3 _offset;
        private BeamJustification _justification = BeamJustification.GeometryCenter;
        private BeamRelease _startRelease = BeamRelease.None, _endRelease = BeamRelease.None;

        public CurveAssignment(Properties.Property property)
            : base(property)
        {
        }

        public IReadOnlyList<Vector3> Points { get => _points; set => _points = value; }
        public Vector3 Orientation { get => _orientation; set => _orientation = value; }
        public double RotationDegrees { get => _rotationDegrees; set => _rotationDegrees = value; }
        public Vector3 Offset { get => _offset; set => _offset = value; }
        public BeamJustification Justification { get => _justification; set => _justification = value; }
        public BeamRelease StartRelease { get => _startRelease; set => _startRelease = value; }
        public BeamRelease EndRelease { get => _endRelease; set => _endRelease = value; }
        public override GeometryDimension Dimension => GeometryDimension.Curve;
    }

    /// <summary>
    /// Asignación superficial de información.
    /// </summary>
    public sealed class SurfaceAssignment : GeometryAssignment
    {
        /// <summary>
        /// Null until set. The outline and Geometry are independent, and both may be filled.
        /// </summary>
        private IReadOnlyList<Vector3> _boundaryPoints;
        private SolidGeometry _geometry;
        private Vector3 _offset;

        public SurfaceAssignment(Properties.Property property)
            : base(property)
        {
        }

        public IReadOnlyList<Vector3> BoundaryPoints { get => _boundaryPoints; set => _boundaryPoints = value; }
        public SolidGeometry Geometry { get => _geometry; set => _geometry = value; }
        public Vector3 Offset { get => _offset; set => _offset = value; }
        public override GeometryDimension Dimension => GeometryDimension.Surface;
    }

    /// <summary>
    /// Asignación volumétrica de información.
    /// </summary>
    public sealed class SolidAssignment : GeometryAssignment
    {
        private SolidGeometry _geometry;

        public SolidAssignment(Properties.Property property)
            : base(property)
        {
        }

        public SolidGeometry Geometry { get => _geometry; set => _geometry = value; }
        public override GeometryDimension Dimension => GeometryDimension.Solid;
    }

    /// <summary>
    /// Esfuerzo de membrana (Nx, Ny, Nxy) de un shell como estado inicial de esfuerzo, no como carga.
    /// </summary>
    public readonly struct MembranePrestress
    {
        public MembranePrestress(double nx, double ny, double nxy)
        {
            Nx = nx;
            Ny = ny;
            Nxy = nxy;
        }

        public double Nx { get; }
        public double Ny { get; }
        public double Nxy { get; }

        /// <summary>
        /// All three forces are zero, so Any is false and ToString prints "ninguno".
        /// </summary>
        public static MembranePrestress None => new MembranePrestress(0, 0, 0);

        /// <summary>Esfuerzo de membrana isótropo Nx=Ny=<paramref name="n0"/>, Nxy=0.</summary>
        public static MembranePrestress Isotropic(double n0) => new MembranePrestress(n0, n0, 0);

        /// <summary>
        /// Uses exact comparisons: any non-zero component, however small, counts, while -0.0
        /// compares equal to 0.
        /// </summary>
        public bool Any => Nx != 0 || Ny != 0 || Nxy != 0;

        public override string ToString()
        {
            if (!Any) return "ninguno";
            // The short form is used only for an isotropic state. Isotropic(2.5) prints
            // "Nx=Ny=2.5", while (1, 2, 0) prints "Nx=1, Ny=2, Nxy=0". The G format uses the
            // current culture's decimal separator.
            return Nxy == 0 && Nx == Ny ? $"Nx=Ny={Nx:G}" : $"Nx={Nx:G}, Ny={Ny:G}, Nxy={Nxy:G}";
        }
    }
}
