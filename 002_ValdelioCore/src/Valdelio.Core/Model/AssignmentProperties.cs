/*
 * Defines the records attached to structural model elements: a family of AssignmentProperties
 * subclasses kept in each Element's Properties list, plus beam releases, supports, nodal point
 * loads, the element base type and a two-node link element. The property classes are mutable bags
 * of values whose ToString gives a short Spanish label. Their few computed members derive flags,
 * effective lengths or code strings from the stored values. Element validates its node list once
 * at construction and then exposes live lists, so callers add properties and loads after creating
 * an element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Loads;

namespace Valdelio.Core.Model;

/// <summary>
/// Metadata or analysis-relevant property attached to an element.
/// </summary>
public abstract class AssignmentProperties
{
    /// <summary>
    /// Protected so the base can only be built through a subclass; it holds no state of its own.
    /// </summary>
    protected AssignmentProperties()
    {
    }
}

public sealed class LevelProperties : AssignmentProperties
{
    private string _level;

    public LevelProperties(string level = "")
    {
        // The constructor maps null to an empty string, but the Level setter stores whatever it is
        // given.
        Level = level ?? string.Empty;
    }

    public string Level
    {
        get => _level;
        set => _level = value;
    }

    public override string ToString() => $"Nivel: {Level}";
}

public sealed class CategoriesProperties : AssignmentProperties
{
    private readonly List<string> _categories = new();

    public CategoriesProperties()
    {
    }

    public CategoriesProperties(IEnumerable<string>? categories)
    {
        // A null sequence leaves the list empty rather than throwing; any null items inside a
        // non-null sequence are kept.
        if (categories is not null)
        {
            _categories.AddRange(categories);
        }
    }

    /// <summary>
    /// Returns the owned list itself, so callers edit categories in place and ToString reflects
    /// those edits.
    /// </summary>
    public List<string> Categories => _categories;

    public override string ToString() => $"Categorias: {string.Join(", ", _categories)}";
}

public sealed class StagingProperties : AssignmentProperties
{
    private readonly List<(int Start, int End)> _ranges = new();
    /// <summary>
    /// Stage names are keyed by integer and are not used by RangesText or ToString.
    /// </summary>
    private readonly Dictionary<int, string> _stageNames = new();

    public StagingProperties()
    {
    }

    public List<(int Start, int End)> Ranges => _ranges;

    public Dictionary<int, string> StageNames => _stageNames;

    /// <summary>
    /// A range whose Start equals End prints as one number; for example, (1,1) and (3,5) give "1,
    /// 3–5" with an en dash. An empty list gives an empty string.
    /// </summary>
    public string RangesText() => string.Join(", ", _ranges.Select(r => r.Start == r.End ? r.Start.ToString() : $"{r.Start}–{r.End}"));

    public override string ToString() => $"Etapas: {RangesText()}";
}

public sealed class BeamOrientationProperties : AssignmentProperties
{
    /// <summary>
    /// Optional; ToString appends the node only when this has a value.
    /// </summary>
    private int? _referenceNodeId;
    private Vector3 _vector;

    public int? ReferenceNodeId
    {
        get => _referenceNodeId;
        set => _referenceNodeId = value;
    }

    public Vector3 Vector
    {
        get => _vector;
        set => _vector = value;
    }

    public override string ToString() => $"Orientacion {Vector:F3}" + (ReferenceNodeId is null ? string.Empty : $", nodo {ReferenceNodeId}");
}

public sealed class BucklingProperties : AssignmentProperties
{
    /// <summary>
    /// Both factors default to 1.0, so until they are changed the effective length equals the
    /// member length.
    /// </summary>
    private double _factorY = 1.0;
    private double _factorZ = 1.0;
    /// <summary>
    /// Zero, the default, means no explicit length is given and the factor is used instead.
    /// </summary>
    private double _lengthY;
    private double _lengthZ;
    private double _lengthLateralTorsional;

    public double FactorY
    {
        get => _factorY;
        set => _factorY = value;
    }

    public double FactorZ
    {
        get => _factorZ;
        set => _factorZ = value;
    }

    public double LengthY
    {
        get => _lengthY;
        set => _lengthY = value;
    }

    public double LengthZ
    {
        get => _lengthZ;
        set => _lengthZ = value;
    }

    public double LengthLateralTorsional
    {
        get => _lengthLateralTorsional;
        set => _lengthLateralTorsional = value;
    }

    /// <summary>
    /// Any explicit length above zero wins outright; otherwise the factor scales the member length.
    /// For example, LengthY 0, FactorY 0.7 and memberLength 5 give 3.5, while LengthY 4 gives 4
    /// whatever the factor is. A negative LengthY also falls back to the factor.
    /// </summary>
    public double EffectiveLengthY(double memberLength) => LengthY > 0.0 ? LengthY : FactorY * memberLength;

    public double EffectiveLengthZ(double memberLength) => LengthZ > 0.0 ? LengthZ : FactorZ * memberLength;

    /// <summary>
    /// Shows only the two factors, not the explicit lengths.
    /// </summary>
    public override string ToString() => $"Pandeo Ky={FactorY:G6}, Kz={FactorZ:G6}";
}

public sealed class CranageProperties : AssignmentProperties
{
    private double _capacity;
    private double _wheelLoad;
    private int _wheels;
    private string _classification = string.Empty;

    public double Capacity
    {
        get => _capacity;
        set => _capacity = value;
    }

    public double WheelLoad
    {
        get => _wheelLoad;
        set => _wheelLoad = value;
    }

    public int Wheels
    {
        get => _wheels;
        set => _wheels = value;
    }

    public string Classification
    {
        get => _classification;
        set => _classification = value;
    }

    /// <summary>
    /// WheelLoad and Classification are not part of this text.
    /// </summary>
    public override string ToString() => $"Carga nominal {Capacity:G6}, ruedas {Wheels}";
}

public sealed class ReleaseProperties : AssignmentProperties
{
    private bool _pi;
    private bool _v2i;
    private bool _v3i;
    private bool _ti;
    private bool _m2i;
    private bool _m3i;
    private bool _pj;
    private bool _v2j;
    private bool _v3j;
    private bool _tj;
    private bool _m2j;
    private bool _m3j;

    public bool PI
    {
        get => _pi;
        set => _pi = value;
    }

    public bool V2I
    {
        get => _v2i;
        set => _v2i = value;
    }

    public bool V3I
    {
        get => _v3i;
        set => _v3i = value;
    }

    public bool TI
    {
        get => _ti;
        set => _ti = value;
    }

    public bool M2I
    {
        get => _m2i;
        set => _m2i = value;
    }

    public bool M3I
    {
        get => _m3i;
        set => _m3i = value;
    }

    public bool PJ
    {
        get => _pj;
        set => _pj = value;
    }

    public bool V2J
    {
        get => _v2j;
        set => _v2j = value;
    }

    public bool V3J
    {
        get => _v3j;
        set => _v3j = value;
    }

    public bool TJ
    {
        get => _tj;
        set => _tj = value;
    }

    public bool M2J
    {
        get => _m2j;
        set => _m2j = value;
    }

    public bool M3J
    {
        get => _m3j;
        set => _m3j = value;
    }

    /// <summary>
    /// True as soon as any one of the twelve flags is set.
    /// </summary>
    public bool Any => _pi || _v2i || _v3i || _ti || _m2i || _m3i || _pj || _v2j || _v3j || _tj || _m2j || _m3j;

    /// <summary>
    /// Builds the list in a fixed order, all I-end flags first, then J-end. For example, V2I and
    /// M3J set give "V2I, M3J"; with no flags set the result is empty.
    /// </summary>
    public string Code()
    {
        var parts = new List<string>();
        if (_pi) parts.Add("PI");
        if (_v2i) parts.Add("V2I");
        if (_v3i) parts.Add("V3I");
        if (_ti) parts.Add("TI");
        if (_m2i) parts.Add("M2I");
        if (_m3i) parts.Add("M3I");
        if (_pj) parts.Add("PJ");
        if (_v2j) parts.Add("V2J");
        if (_v3j) parts.Add("V3J");
        if (_tj) parts.Add("TJ");
        if (_m2j) parts.Add("M2J");
        if (_m3j) parts.Add("M3J");
        return string.Join(", ", parts);
    }

    /// <summary>
    /// Checking Any first keeps an empty code string out of the label.
    /// </summary>
    public override string ToString() => Any ? "Liberacion " + Code() : "Sin liberaciones";
}

public sealed class StiffnessModifierProperties : AssignmentProperties
{
    private readonly Dictionary<string, double> _factors = new();

    public Dictionary<string, double> Factors => _factors;

    /// <summary>
    /// True when the dictionary holds at least one entry, whatever its value.
    /// </summary>
    public bool Any => _factors.Count > 0;

    /// <summary>
    /// With no entries this yields "Rigidez " with only a trailing space.
    /// </summary>
    public override string ToString() => "Rigidez " + string.Join(", ", _factors.Select(static kvp => $"{kvp.Key}={kvp.Value:G6}"));
}

/// <summary>
/// Immutable; default(BeamRelease) has every flag false and so equals None.
/// </summary>
public readonly struct BeamRelease
{
    public BeamRelease(bool tx, bool ty, bool tz, bool rx, bool ry, bool rz)
    {
        Tx = tx;
        Ty = ty;
        Tz = tz;
        Rx = rx;
        Ry = ry;
        Rz = rz;
    }

    public bool Tx { get; }

    public bool Ty { get; }

    public bool Tz { get; }

    public bool Rx { get; }

    public bool Ry { get; }

    public bool Rz { get; }

    public static BeamRelease None => new(false, false, false, false, false, false);

    /// <summary>
    /// Frees all three rotations and keeps all translations.
    /// </summary>
    public static BeamRelease Pinned => new(false, false, false, true, true, true);

    /// <summary>
    /// Keeps Rx fixed and frees only Ry and Rz.
    /// </summary>
    public static BeamRelease Moment => new(false, false, false, false, true, true);

    public bool Any => Tx || Ty || Tz || Rx || Ry || Rz;

    public override string ToString()
    {
        // Each set flag adds its name plus a space, except Rz, which comes last. Pinned prints "Rx
        // Ry Rz", while Tx alone prints "Tx " with a trailing space.
        return Any
            ? (Tx ? "Tx " : string.Empty) + (Ty ? "Ty " : string.Empty) + (Tz ? "Tz " : string.Empty) + (Rx ? "Rx " : string.Empty) + (Ry ? "Ry " : string.Empty) + (Rz ? "Rz" : string.Empty)
            : "Sin liberaciones";
    }
}

/// <summary>
/// Constraint flags and spring stiffnesses are fixed at construction; only FreedomCase can change
/// later, and it starts at 1.
/// </summary>
public sealed class Support
{
    private readonly int _id;
    private readonly Node _node;
    private int _freedomCase = 1;
    private readonly bool _tx;
    private readonly bool _ty;
    private readonly bool _tz;
    private readonly bool _rx;
    private readonly bool _ry;
    private readonly bool _rz;
    private readonly double _kx;
    private readonly double _ky;
    private readonly double _kz;
    private readonly double _krx;
    private readonly double _kry;
    private readonly double _krz;

    public Support(int id, Node node, bool tx, bool ty, bool tz, bool rx, bool ry, bool rz, double kx = 0.0, double ky = 0.0, double kz = 0.0, double krx = 0.0, double kry = 0.0, double krz = 0.0)
    {
        _id = id;
        // A support must belong to a node, so null is rejected at once.
        _node = node ?? throw new ArgumentNullException(nameof(node));
        _tx = tx;
        _ty = ty;
        _tz = tz;
        _rx = rx;
        _ry = ry;
        _rz = rz;
        _kx = kx;
        _ky = ky;
        _kz = kz;
        _krx = krx;
        _kry = kry;
        _krz = krz;
    }

    public int Id => _id;

    public Node Node => _node;

    public int FreedomCase
    {
        get => _freedomCase;
        set => _freedomCase = value;
    }

    public bool Tx => _tx;

    public bool Ty => _ty;

    public bool Tz => _tz;

    public bool Rx => _rx;

    public bool Ry => _ry;

    public bool Rz => _rz;

    public double Kx => _kx;

    public double Ky => _ky;

    public double Kz => _kz;

    public double Krx => _krx;

    public double Kry => _kry;

    public double Krz => _krz;

    /// <summary>
    /// True only when all six components are restrained.
    /// </summary>
    public bool IsFullyFixed => _tx && _ty && _tz && _rx && _ry && _rz;

    /// <summary>
    /// Any nonzero stiffness counts, negative values included.
    /// </summary>
    public bool HasSpring => _kx != 0.0 || _ky != 0.0 || _kz != 0.0 || _krx != 0.0 || _kry != 0.0 || _krz != 0.0;

    public static Support Fixed(int id, Node node) => new(id, node, true, true, true, true, true, true);

    /// <summary>
    /// Restrains the three translations and leaves the rotations free.
    /// </summary>
    public static Support Pinned(int id, Node node) => new(id, node, true, true, true, false, false, false);

    /// <summary>
    /// Leaves all six restraint flags false, so the stiffness values alone describe the support.
    /// </summary>
    public static Support Spring(int id, Node node, double kx, double ky, double kz, double krx = 0.0, double kry = 0.0, double krz = 0.0)
        => new(id, node, false, false, false, false, false, false, kx, ky, kz, krx, kry, krz);
}

public sealed class PointLoad : Load
{
    private readonly int _id;
    private readonly Node _node;
    private readonly Vector3 _force;
    private readonly Vector3 _moment;

    /// <summary>
    /// The moment defaults to default(Vector3), and the load goes to DefaultCase.
    /// </summary>
    public PointLoad(int id, Node node, Vector3 force, Vector3 moment = default)
        : this(id, node, force, moment, DefaultCase)
    {
    }

    public PointLoad(int id, Node node, Vector3 force, Vector3 moment, LoadCase loadCase)
        : base(string.IsNullOrEmpty(loadCase.Name) ? DefaultCase : loadCase)
    {
        _id = id;
        _node = node ?? throw new ArgumentNullException(nameof(node));
        _force = force;
        _moment = moment;
    }

    public int Id => _id;

    public Node Node => _node;

    public Vector3 Force => _force;

    public Vector3 Moment => _moment;

    /// <summary>
    /// The moment is shown only when its length is not at or below zero. Written this way, a NaN
    /// length also counts and the moment is printed.
    /// </summary>
    public override string Summary() => !(Moment.Length <= 0.0)
        ? $"F={Force:F3}, M={Moment:F3}"
        : $"F={Force:F3}";

    /// <summary>
    /// Shared by every point load created without a named case.
    /// </summary>
    public static readonly LoadCase DefaultCase = new("Dead", LoadNature.Dead, LoadCaseType.LinearStatic, 0.0, string.Empty);
}

public abstract class Element
{
    private readonly int _id;
    private string _name = string.Empty;
    private readonly IReadOnlyList<Node> _nodes;
    /// <summary>
    /// Stays null when the element is built through the constructor that takes no section property.
    /// </summary>
    private readonly SectionProperty? _property;
    private readonly List<AssignmentProperties> _properties = new();
    private readonly List<Load> _loads = new();
    private RgbColor? _color;

    /// <summary>
    /// Chaining runs the node checks first, so an invalid node list is reported before a null
    /// property.
    /// </summary>
    protected Element(int id, IReadOnlyList<Node> nodes, SectionProperty property)
        : this(id, nodes)
    {
        _property = property ?? throw new ArgumentNullException(nameof(property));
    }

    /// <summary>
    /// Checks run in order: null list, empty list, null entries. The list passes only if all three
    /// pass, and it is then stored as given.
    /// </summary>
    protected Element(int id, IReadOnlyList<Node> nodes)
    {
        if (nodes is null)
        {
            throw new ArgumentNullException(nameof(nodes));
        }

        if (nodes.Count == 0)
        {
            throw new ArgumentException("An element requires at least one node.", nameof(nodes));
        }

        if (nodes.Any(static n => n is null))
        {
            throw new ArgumentException("Element nodes cannot contain null values.", nameof(nodes));
        }

        _id = id;
        _nodes = nodes;
    }

    public int Id => _id;
    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public abstract ElementType Type { get; }
    public IReadOnlyList<Node> Nodes => _nodes;
    public SectionProperty? Property => _property;
    /// <summary>
    /// Both lists are live, so callers add properties and loads to an existing element directly.
    /// </summary>
    public List<AssignmentProperties> Properties => _properties;
    public List<Load> Loads => _loads;
    public RgbColor? Color
    {
        get => _color;
        set => _color = value;
    }
}

public sealed class LinkElement : Element
{
    private LinkKind _kind;
    /// <summary>
    /// All six flags start true.
    /// </summary>
    private bool _dx = true;
    private bool _dy = true;
    private bool _dz = true;
    private bool _rx = true;
    private bool _ry = true;
    private bool _rz = true;

    /// <summary>
    /// Passing exactly two nodes means Start and End can always index 0 and 1; a null start or end
    /// is rejected by the base constructor.
    /// </summary>
    public LinkElement(int id, Node start, Node end, LinkKind kind = LinkKind.Rigid)
        : base(id, new[] { start, end })
    {
        Kind = kind;
    }

    public override ElementType Type => ElementType.Link;
    public Node Start => Nodes[0];
    public Node End => Nodes[1];
    public LinkKind Kind
    {
        get => _kind;
        set => _kind = value;
    }

    public bool Dx
    {
        get => _dx;
        set => _dx = value;
    }

    public bool Dy
    {
        get => _dy;
        set => _dy = value;
    }

    public bool Dz
    {
        get => _dz;
        set => _dz = value;
    }

    public bool Rx
    {
        get => _rx;
        set => _rx = value;
    }

    public bool Ry
    {
        get => _ry;
        set => _ry = value;
    }

    public bool Rz
    {
        get => _rz;
        set => _rz = value;
    }
}
