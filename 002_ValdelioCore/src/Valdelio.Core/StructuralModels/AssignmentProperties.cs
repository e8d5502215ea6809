/*
 * Defines property bags that derive from one abstract base, and adds the Support and PointLoad
 * types. The ToString of each type gives a short Spanish label. Collection-backed classes expose
 * their list or dictionary directly, so callers edit it in place. Support and PointLoad reject a
 * null node, and they set every value in their constructors except Support.FreedomCase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;

namespace Valdelio.Core.StructuralModels;

/// <summary>
/// Common base for the property classes below, which can only be created through a subclass because
/// of the protected constructor.
/// </summary>
public abstract class AssignmentProperties
{
    protected AssignmentProperties()
    {
    }
}

public sealed class LevelProperties : AssignmentProperties
{
    public LevelProperties(string level = "")
    {
        // A null level is stored as an empty string, so Level and ToString never see null.
        Level = level ?? string.Empty;
    }

    public string Level { get; set; }

    public override string ToString()
    {
        return string.Concat("Nivel: ", Level);
    }
}

public sealed class CategoriesProperties : AssignmentProperties
{
    private readonly List<string> _categories = new();

    public CategoriesProperties()
    {
    }

    /// <summary>
    /// The given items are copied into the internal list, and a null sequence leaves the list
    /// empty.
    /// </summary>
    public CategoriesProperties(IEnumerable<string>? categories)
    {
        if (categories is not null)
        {
            Categories.AddRange(categories);
        }
    }

    public List<string> Categories => _categories;

    public override string ToString()
    {
        return "Categorías: " + string.Join(", ", Categories);
    }
}

public sealed class StagingProperties : AssignmentProperties
{
    private readonly List<(int Start, int End)> _ranges = new();
    private readonly Dictionary<int, string> _stageNames = new();

    public StagingProperties()
    {
    }

    public List<(int Start, int End)> Ranges => _ranges;

    public Dictionary<int, string> StageNames => _stageNames;

    public string RangesText()
    {
        // A range whose ends match prints as one number, so [(1,4),(6,6)] becomes "1-4, 6".
        // StageNames is not used in this text.
        return string.Join(", ", Ranges.Select(r => r.Start == r.End ? r.Start.ToString() : r.Start + "-" + r.End));
    }

    public override string ToString()
    {
        return "Fases: " + RangesText();
    }
}

public sealed class BeamOrientationProperties : AssignmentProperties
{
    public int? ReferenceNodeId { get; set; }

    public Vector3 Vector { get; set; }

    public override string ToString()
    {
        // The reference node part is appended only when ReferenceNodeId has a value.
        return $"Eje local 1: {Vector}" + (ReferenceNodeId.HasValue ? $"; nodo referencia: {ReferenceNodeId}" : "");
    }
}

public sealed class BucklingProperties : AssignmentProperties
{
    public BucklingProperties()
    {
    }

    /// <summary>
    /// The factors default to 1.0, so without explicit lengths each effective length equals the
    /// member length.
    /// </summary>
    private double _factorY = 1.0;

    public double FactorY
    {
        get => _factorY;
        set => _factorY = value;
    }

    private double _factorZ = 1.0;

    public double FactorZ
    {
        get => _factorZ;
        set => _factorZ = value;
    }

    public double LengthY { get; set; }

    public double LengthZ { get; set; }

    public double LengthLateralTorsional { get; set; }

    // Effective lengths per buckling direction. A length of zero means the
    // member length times the factor.
    public double EffectiveLengthY(double memberLength) => LengthY > 0d ? LengthY : FactorY * memberLength;

    /// <summary>
    /// Any LengthZ that is not positive, including a negative one, falls back to the factor. For
    /// example, LengthZ 0, FactorZ 0.7 and a member length of 5 give 3.5.
    /// </summary>
    public double EffectiveLengthZ(double memberLength) => LengthZ > 0d ? LengthZ : FactorZ * memberLength;

    public override string ToString()
    {
        // Only the two factors are shown, with up to three decimals. The explicit lengths are left
        // out.
        return $"K_local2: {FactorY:0.###}; K_local3: {FactorZ:0.###}";
    }
}

public sealed class CranageProperties : AssignmentProperties
{
    public double Capacity { get; set; }

    public double WheelLoad { get; set; }

    public int Wheels { get; set; }

    public string Classification { get; set; } = string.Empty;

    public override string ToString()
    {
        // WheelLoad and Classification are not part of this label.
        return $"Cap {Capacity:0.###}; {Wheels} ruedas";
    }
}

public sealed class CablePrestressProperties : AssignmentProperties
{
    public CablePrestressProperties()
    {
    }

    public double AxialForce { get; set; }

    public override string ToString()
    {
        return $"N pretensión: {AxialForce:0.###}";
    }
}

public sealed class MembranePrestressProperties : AssignmentProperties
{
    public MembranePrestressProperties()
    {
    }

    public MembranePrestress Prestress { get; set; } = MembranePrestress.None;

    public override string ToString()
    {
        return $"Pretensado membrana: {Prestress}";
    }
}

public sealed class ReleaseProperties : AssignmentProperties
{
    public bool PI { get; set; }
    public bool V2I { get; set; }
    public bool V3I { get; set; }
    public bool TI { get; set; }
    public bool M2I { get; set; }
    public bool M3I { get; set; }
    public bool PJ { get; set; }
    public bool V2J { get; set; }
    public bool V3J { get; set; }
    public bool TJ { get; set; }
    public bool M2J { get; set; }
    public bool M3J { get; set; }

    /// <summary>
    /// True when at least one of the twelve flags is set, which decides whether ToString prints the
    /// code or "Libre".
    /// </summary>
    public bool Any => PI || V2I || V3I || TI || M2I || M3I || PJ || V2J || V3J || TJ || M2J || M3J;

    /// <summary>
    /// Flags are listed in a fixed order, not in the order they were set, so PI and M3J give "PI,
    /// M3J". With no flags the result is an empty string.
    /// </summary>
    public string Code()
    {
        var parts = new List<string>();
        if (PI) parts.Add("PI");
        if (V2I) parts.Add("V2I");
        if (V3I) parts.Add("V3I");
        if (TI) parts.Add("TI");
        if (M2I) parts.Add("M2I");
        if (M3I) parts.Add("M3I");
        if (PJ) parts.Add("PJ");
        if (V2J) parts.Add("V2J");
        if (V3J) parts.Add("V3J");
        if (TJ) parts.Add("TJ");
        if (M2J) parts.Add("M2J");
        if (M3J) parts.Add("M3J");
        return string.Join(", ", parts);
    }

    public override string ToString()
    {
        return Any ? "Liberaciones: " + Code() : "Libre";
    }
}

public sealed class StiffnessModifierProperties : AssignmentProperties
{
    private readonly Dictionary<string, double> _factors = new();

    public StiffnessModifierProperties()
    {
    }

    public Dictionary<string, double> Factors => _factors;

    /// <summary>
    /// True whenever any entry exists, whatever its value, so a stored factor of 1 still counts.
    /// </summary>
    public bool Any => Factors.Count > 0;

    public override string ToString()
    {
        return "Factores rígidos: " + string.Join(", ", Factors.Select(pair => $"{pair.Key}={pair.Value:0.###}"));
    }
}

public sealed class Support
{
    /// <summary>
    /// FreedomCase starts at 1 and is the only member of a support that can change after
    /// construction.
    /// </summary>
    private int _freedomCase = 1;

    public Support(int id, Node node, bool tx, bool ty, bool tz, bool rx, bool ry, bool rz, double kx = 0, double ky = 0, double kz = 0, double krx = 0, double kry = 0, double krz = 0)
    {
        Id = id;
        Node = node ?? throw new ArgumentNullException(nameof(node));
        Tx = tx; Ty = ty; Tz = tz; Rx = rx; Ry = ry; Rz = rz;
        Kx = kx; Ky = ky; Kz = kz; Krx = krx; Kry = kry; Krz = krz;
    }

    public int Id { get; }
    public Node Node { get; }
    public int FreedomCase { get => _freedomCase; set => _freedomCase = value; }
    public bool Tx { get; }
    public bool Ty { get; }
    public bool Tz { get; }
    public bool Rx { get; }
    public bool Ry { get; }
    public bool Rz { get; }
    public double Kx { get; }
    public double Ky { get; }
    public double Kz { get; }
    public double Krx { get; }
    public double Kry { get; }
    public double Krz { get; }

    /// <summary>
    /// Only the six restraint flags are checked, so spring stiffnesses do not affect this result.
    /// </summary>
    public bool IsFullyFixed => Tx && Ty && Tz && Rx && Ry && Rz;
    /// <summary>
    /// Any nonzero stiffness counts, negative values included.
    /// </summary>
    public bool HasSpring => Kx != 0d || Ky != 0d || Kz != 0d || Krx != 0d || Kry != 0d || Krz != 0d;

    public static Support Fixed(int id, Node node)
    {
        return new Support(id, node, true, true, true, true, true, true);
    }

    public static Support Pinned(int id, Node node)
    {
        // Translations are restrained and rotations are left free, with no springs.
        return new Support(id, node, true, true, true, false, false, false);
    }

    public static Support Spring(int id, Node node, double kx, double ky, double kz, double krx = 0, double kry = 0, double krz = 0)
    {
        // No direction is restrained, so this support acts only through the given stiffnesses.
        return new Support(id, node, false, false, false, false, false, false, kx, ky, kz, krx, kry, krz);
    }
}

public sealed class PointLoad : Load
{
    /// <summary>
    /// Serves as the case for the four-argument constructor and as the fallback when a given case
    /// has no name.
    /// </summary>
    public static readonly LoadCase DefaultCase = new(
        "Carga puntual",
        LoadNature.Dead,
        LoadCaseType.LinearStatic,
        0d,
        "");

    public PointLoad(int id, Node node, Vector3 force, Vector3 moment = default) : this(id, node, force, moment, DefaultCase)
    {
    }

    /// <summary>
    /// A case whose Name is null or empty is swapped for DefaultCase before it reaches the base, so
    /// every point load carries a named case.
    /// </summary>
    public PointLoad(int id, Node node, Vector3 force, Vector3 moment, LoadCase loadCase) : base(string.IsNullOrEmpty(loadCase.Name) ? DefaultCase : loadCase)
    {
        Id = id;
        Node = node ?? throw new ArgumentNullException(nameof(node));
        Force = force;
        Moment = moment;
    }

    public int Id { get; }
    public Node Node { get; }
    public Vector3 Force { get; }
    public Vector3 Moment { get; }

    public override string Summary()
    {
        // The moment is included only when its length is not zero or below. Otherwise only the
        // force is printed.
        return !(Moment.Length <= 0) ? $"F={Force}; M={Moment}" : $"F={Force}";
    }
}
