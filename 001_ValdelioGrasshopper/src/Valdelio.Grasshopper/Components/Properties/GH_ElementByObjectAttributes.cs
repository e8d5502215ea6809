/*
 * Turns Grasshopper geometry into structural model assignments, using the user strings stored on
 * each geometry's Rhino object. SolveInstance looks up each input's referenced document object and
 * reads its user strings into a case-insensitive map, optionally filtered by a key prefix. It then
 * dispatches on the geometry type to build a curve, point, surface or solid assignment. Each
 * builder reads values through a resolve callback that checks the map first and then
 * SemanticKeyAliases. Small text parsers turn those values into releases, stiffness modifiers,
 * loads, offsets, supports and springs. A second output gives a text summary of each object's
 * attributes, with one entry per input, matching the assignment list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Material = Valdelio.Core.Materials.Material;
using Point = Rhino.Geometry.Point;

namespace Valdelio.Grasshopper.Components.Properties;

/// <summary>
/// Its only instance state is the parameter indices recorded at registration. Every conversion
/// helper is static and reads attribute values through the resolve callback rather than the
/// attribute map itself.
/// </summary>
public sealed class GH_ElementByObjectAttributes : GH_ValdelioComponent
{
    /// <summary>
    /// Maps a semantic key to fallback keys that ResolveAttribute tries in order when the key
    /// itself is missing or empty. Lookups on this map ignore case, as do lookups on the attribute
    /// map.
    /// </summary>
    private static readonly Dictionary<string, string[]> SemanticKeyAliases = new(StringComparer.OrdinalIgnoreCase)
    {
        [StringTable.CachedText532()] = new[] { StringTable.CachedText467() },
        [StringTable.CachedText529()] = new[] { StringTable.TextValue96() },
        [StringTable.CachedText531()] = new[] { StringTable.CachedText572(), StringTable.TextValue74() }
    };

    public GH_ElementByObjectAttributes()
        : base(
            StringTable.CachedText516(),
            StringTable.CachedText517(),
            StringTable.CachedText518(),
            StringTable.CachedText456())
    {
    }

    /// <summary>
    /// Grasshopper identifies saved instances of the component by this GUID, so the string it is
    /// parsed from must not change.
    /// </summary>
    public override Guid ComponentGuid => new(StringTable.CachedText519());

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.CachedText520());

    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    /// <summary>
    /// The four indices below are set during parameter registration and read in SolveInstance.
    /// Grasshopper registers parameters before it solves, so they are valid by the time they are
    /// read.
    /// </summary>
    private int _geometryIndex;
    private int _attributeKeyIndex;
    private int _assignmentOutputIndex;
    private int _attributesOutputIndex;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // List access lets SolveInstance see all the geometry at once and emit parallel output
        // lists.
        _geometryIndex = pManager.AddGeometryParameter(
            StringTable.TextValue81(),
            StringTable.CachedText496(),
            StringTable.CachedText521(),
            GH_ParamAccess.list);

        _attributeKeyIndex = pManager.AddTextParameter(
            StringTable.CachedText522(),
            StringTable.TextValue291(),
            StringTable.CachedText523(),
            GH_ParamAccess.item,
            string.Empty);
        // Left empty, the prefix is treated as absent, and ReadAttributes strips each key's source
        // part instead of filtering.
        pManager[_attributeKeyIndex].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        _assignmentOutputIndex = pManager.AddGenericParameter(
            StringTable.CachedText524(),
            StringTable.TextValue75(),
            StringTable.CachedText525(),
            GH_ParamAccess.list);

        _attributesOutputIndex = pManager.AddTextParameter(
            StringTable.CachedText526(),
            StringTable.CachedText392(),
            StringTable.CachedText527(),
            GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        List<IGH_GeometricGoo> geometries = new List<IGH_GeometricGoo>();
        // With no geometry, no output is set and both outputs stay empty.
        if (!da.GetDataList(_geometryIndex, geometries) || geometries.Count == 0)
        {
            return;
        }

        string inputKey = string.Empty;
        da.GetData(_attributeKeyIndex, ref inputKey);
        // Makes the prefix end with the CachedText528 separator: input "A" becomes "A" plus the
        // separator, and input that already ends with it is kept as is. Null tells ReadAttributes
        // to use its separator-stripping branch.
        string? fullPrefix = string.IsNullOrWhiteSpace(inputKey)
            ? null
            : inputKey.EndsWith(StringTable.CachedText528())
                ? inputKey
                : inputKey + StringTable.CachedText528();

        // ActiveDoc can be null. In that case no referenced object is looked up, and the geometry
        // comes from the goo alone with no attributes.
        RhinoDoc? doc = RhinoDoc.ActiveDoc;

        List<GH_GeometryAssignment?> assignmentOutputs = new List<GH_GeometryAssignment?>();
        List<string> attributesOutputs = new List<string>();

        foreach (IGH_GeometricGoo? goo in geometries)
        {
            // A null item still adds one entry to each output, so both outputs keep the input's
            // indexing.
            if (goo is null)
            {
                assignmentOutputs.Add(null);
                attributesOutputs.Add(StringTable.TextValue62());
                continue;
            }

            Guid referenceId = goo.ReferenceID;
            // Only referenced geometry found in the document supplies attributes. Internalized
            // geometry has no ReferenceID, so every resolve returns null and each builder falls
            // back to its defaults.
            RhinoObject? rhinoObject = doc is not null && referenceId != Guid.Empty
                ? doc.Objects.FindId(referenceId)
                : null;

            // The document object's geometry takes precedence over the goo's own conversion.
            GeometryBase geometry = rhinoObject?.Geometry ?? GH_Convert.ToGeometryBase(goo);
            ObjectAttributes? attributes = rhinoObject?.Attributes;

            // The summary is added before the null-geometry check, so the attributes output always
            // grows by one for each input.
            attributesOutputs.Add(SerializeAttributeSummary(attributes, doc));

            if (geometry is null)
            {
                assignmentOutputs.Add(null);
                continue;
            }

            Dictionary<string, string> attributeValues = ReadAttributes(attributes, fullPrefix);
            // The attribute map is read once per object and captured by the closure, so every
            // resolve call for this object shares it.
            GeometryAssignment? assignment = ConvertToAssignment(geometry, attributes, key => ResolveAttribute(attributeValues, key), doc);
            assignmentOutputs.Add(assignment is not null ? new GH_GeometryAssignment(assignment) : null);
        }

        da.SetDataList(_assignmentOutputIndex, assignmentOutputs);
        da.SetDataList(_attributesOutputIndex, attributesOutputs);
    }

    private static GeometryAssignment? ConvertToAssignment(GeometryBase geometry, ObjectAttributes? attributes, Func<string, string?> resolve, RhinoDoc? doc)
    {
        // Extrusion is tested before Surface because Extrusion derives from Surface. Extrusions
        // can therefore become solids, while plain surfaces always become shells. Any unlisted
        // geometry type yields null.
        switch (geometry)
        {
            case Curve curve:
                return ToCurveAssignment(curve, attributes, resolve);
            case Point point:
                return ToPointAssignment(point.Location, attributes, resolve);
            case Extrusion extrusion:
                return ToSurfaceOrSolidAssignment(extrusion.ToBrep(), attributes, resolve, doc);
            case Surface surface:
                return ToSurfaceAssignment(surface.ToBrep(), attributes, resolve);
            case Brep brep:
                return ToSurfaceOrSolidAssignment(brep, attributes, resolve, doc);
            case Mesh mesh:
                return ToMeshAssignment(mesh, attributes, resolve);
            default:
                return null;
        }
    }

    /// <summary>
    /// A brep becomes a solid only when it is closed and the TextValue78 key does not equal
    /// TextValue61 (ignoring case). Setting that key therefore forces a closed brep to be treated
    /// as a surface.
    /// </summary>
    private static GeometryAssignment? ToSurfaceOrSolidAssignment(Brep? brep, ObjectAttributes? attributes, Func<string, string?> resolve, RhinoDoc? doc)
    {
        if (brep is null)
        {
            return null;
        }

        string? type = resolve(StringTable.TextValue78());
        return !string.Equals(type, StringTable.TextValue61(), StringComparison.OrdinalIgnoreCase) && brep.IsSolid
            ? ToSolidAssignment(brep, attributes, resolve, doc)
            : ToSurfaceAssignment(brep, attributes, resolve);
    }

    private static GeometryAssignment? ToCurveAssignment(Curve curve, ObjectAttributes? attributes, Func<string, string?> resolve)
    {
        // The property name comes from the TextValue74 key, then the object's Name, then the
        // default.
        string name = resolve(StringTable.TextValue74()) ?? attributes?.Name ?? StringTable.TextValue43();
        BeamProperty beam = new(resolve(StringTable.CachedText529()) ?? StringTable.TextValue62(), name)
        {
            Section = ResolveSection(resolve),
            Material = ResolveMaterial(resolve),
            Type = BeamType.Beam
        };

        // Parsed once and used twice: as an entry in the property list and as the per-end releases
        // below.
        ReleaseProperties? releases = ParseReleases(resolve(StringTable.CachedText530()));

        CurveAssignment assignment = new(beam)
        {
            Id = resolve(StringTable.CachedText529()) ?? StringTable.TextValue62(),
            Name = resolve(StringTable.CachedText531()) ?? attributes?.Name ?? StringTable.TextValue62(),
            Points = ReadCurvePoints(curve),
            Justification = ParseJustification(resolve(StringTable.CachedText476())),
            RotationDegrees = ToDouble(resolve(StringTable.CachedText532())),
            Offset = ParseOffset(resolve(StringTable.CachedText473())),
            Properties = CollectProperties(resolve, releases),
            Loads = ParseLoads(resolve(StringTable.TextValue112())),
            Color = ExtractColor(attributes)
        };

        if (releases is not null)
        {
            assignment.StartRelease = new BeamRelease(
                releases.PI, releases.V2I, releases.V3I, releases.TI, releases.M2I, releases.M3I);
            assignment.EndRelease = new BeamRelease(
                releases.PJ, releases.V2J, releases.V3J, releases.TJ, releases.M2J, releases.M3J);
        }

        return assignment;
    }

    private static GeometryAssignment? ToSurfaceAssignment(Brep brep, ObjectAttributes? attributes, Func<string, string?> resolve)
    {
        string name = resolve(StringTable.TextValue74()) ?? attributes?.Name ?? StringTable.TextValue61();
        ShellProperty shell = new(resolve(StringTable.CachedText529()) ?? StringTable.TextValue62(), name)
        {
            Material = ResolveMaterial(resolve)
        };
        // Only a positive thickness is applied. Zero, a negative value or unparseable text leave
        // the ShellProperty's own thickness unchanged.
        double thickness = ToDouble(resolve(StringTable.CachedText533()));
        if (thickness > 0d)
        {
            shell.Thickness = thickness;
        }

        SurfaceAssignment assignment = new(shell)
        {
            Id = resolve(StringTable.CachedText529()) ?? StringTable.TextValue62(),
            Name = resolve(StringTable.CachedText531()) ?? attributes?.Name ?? StringTable.TextValue62(),
            BoundaryPoints = ReadSurfaceBoundary(brep),
            Properties = CollectProperties(resolve, null),
            Loads = ParseLoads(resolve(StringTable.TextValue112())),
            Color = ExtractColor(attributes)
        };
        return assignment;
    }

    private static GeometryAssignment? ToPointAssignment(Point3d location, ObjectAttributes? attributes, Func<string, string?> resolve)
    {
        // The ID falls back from the CachedText529 key to the TextValue96 key, then to the
        // default. The support name does not consult the object's Name.
        SupportProperty constraints = new(
            resolve(StringTable.CachedText529()) ?? resolve(StringTable.TextValue96()) ?? StringTable.TextValue62(),
            resolve(StringTable.TextValue74()) ?? StringTable.TextValue44());

        // Both calls change the same SupportProperty in place. Constraint flags and spring values
        // set separate members, so the order does not change the result.
        ApplyConstraintTokens(constraints, resolve(StringTable.CachedText534()));
        ApplySpringTokens(constraints, resolve(StringTable.CachedText535()));

        PointAssignment assignment = new(constraints)
        {
            Id = resolve(StringTable.CachedText529()) ?? resolve(StringTable.TextValue96()) ?? StringTable.TextValue62(),
            Name = resolve(StringTable.CachedText531()) ?? attributes?.Name ?? StringTable.TextValue44(),
            Point = new Vector3(location.X, location.Y, location.Z),
            Properties = CollectProperties(resolve, null),
            Color = ExtractColor(attributes)
        };
        return assignment;
    }

    /// <summary>
    /// A mesh is treated as a solid whether or not it is closed. A mesh with no faces gives null.
    /// </summary>
    private static GeometryAssignment? ToMeshAssignment(Mesh mesh, ObjectAttributes? attributes, Func<string, string?> resolve)
    {
        SolidGeometry? geometry = ConvertMeshToSolidGeometry(mesh);
        return geometry is not null ? ToSolidAssignment(geometry, attributes, resolve) : null;
    }

    /// <summary>
    /// Meshes each brep face with FastRenderMesh settings and merges the pieces into one mesh. A
    /// null result from CreateFromBrep counts as no meshes.
    /// </summary>
    private static GeometryAssignment? ToSolidAssignment(Brep brep, ObjectAttributes? attributes, Func<string, string?> resolve, RhinoDoc? doc)
    {
        Mesh[] meshes = Mesh.CreateFromBrep(brep, MeshingParameters.FastRenderMesh) ?? Array.Empty<Mesh>();
        Mesh combinedMesh = new();
        foreach (Mesh mesh in meshes)
        {
            combinedMesh.Append(mesh);
        }

        // If meshing produced no faces, the brep is kept as a surface assignment so it is not
        // lost.
        if (combinedMesh.Faces.Count == 0)
        {
            return ToSurfaceAssignment(brep, attributes, resolve);
        }

        // The face count was checked above, so ConvertMeshToSolidGeometry cannot return null here.
        return ToSolidAssignment(ConvertMeshToSolidGeometry(combinedMesh)!, attributes, resolve);
    }

    private static GeometryAssignment ToSolidAssignment(SolidGeometry geometry, ObjectAttributes? attributes, Func<string, string?> resolve)
    {
        // Unlike the curve and surface builders, the property name does not fall back to the
        // object's Name.
        string name = resolve(StringTable.TextValue74()) ?? StringTable.CachedText508();
        SolidAssignment assignment = new(new SolidProperty(resolve(StringTable.CachedText529()) ?? StringTable.TextValue62(), name)
        {
            Material = ResolveMaterial(resolve),
            Section = ResolveSection(resolve)
        })
        {
            Id = resolve(StringTable.CachedText529()) ?? StringTable.TextValue62(),
            Name = resolve(StringTable.CachedText531()) ?? attributes?.Name ?? StringTable.TextValue62(),
            Geometry = geometry,
            Properties = CollectProperties(resolve, null),
            Color = ExtractColor(attributes)
        };
        return assignment;
    }

    /// <summary>
    /// Builds the list in a fixed order: level, categories, releases, then stiffness modifiers.
    /// Each entry is left out when its source is missing or empty.
    /// </summary>
    private static List<AssignmentProperties> CollectProperties(Func<string, string?> resolve, ReleaseProperties? releases)
    {
        List<AssignmentProperties> list = new();
        string? level = resolve(StringTable.CachedText410());
        if (!string.IsNullOrEmpty(level))
        {
            list.Add(new LevelProperties(StringTable.TextValue62()) { Level = level! });
        }
        string? categories = resolve(StringTable.TextValue349());
        if (!string.IsNullOrEmpty(categories))
        {
            // Categories are split on the same separator used for key prefixes, and empty pieces
            // are dropped.
            list.Add(new CategoriesProperties(categories!.Split(new[] { StringTable.CachedText528() }, StringSplitOptions.RemoveEmptyEntries)));
        }
        if (releases is not null)
        {
            list.Add(releases);
        }
        StiffnessModifierProperties? stiffness = ParseStiffnessModifiers(resolve(StringTable.CachedText536()));
        if (stiffness is not null)
        {
            list.Add(stiffness);
        }
        return list;
    }

    /// <summary>
    /// The CachedText537 value is parsed in preference to the TextValue51 value. When parsing
    /// succeeds and TextValue51 is set, the template takes that designation. When parsing fails, a
    /// GenericSection is named by TextValue51 if present, else by CachedText537. Resolve never
    /// returns empty strings, so the ?? fallback has a non-empty value to use.
    /// </summary>
    private static CrossSection? ResolveSection(Func<string, string?> resolve)
    {
        string? sectionName = resolve(StringTable.CachedText537());
        string? sectionDesignation = resolve(StringTable.TextValue51());
        string? designation = !string.IsNullOrEmpty(sectionName) ? sectionName : sectionDesignation;
        if (string.IsNullOrEmpty(designation))
        {
            return null;
        }

        if (SectionFactory.TryParse(designation!, out CrossSection? template))
        {
            return string.IsNullOrEmpty(sectionDesignation) ? template : template!.WithDesignation(sectionDesignation!);
        }

        return new GenericSection(sectionDesignation ?? sectionName!, null);
    }

    private static Material? ResolveMaterial(Func<string, string?> resolve)
    {
        string? material = resolve(StringTable.TextValue48());
        if (string.IsNullOrEmpty(material))
        {
            return null;
        }

        // The identifier is fixed at 0, and the material type is always Generic. Each of the three
        // numeric keys becomes 0 when missing or unparseable.
        return new Material(0, material!, ToDouble(resolve(StringTable.CachedText538())), ToDouble(resolve(StringTable.CachedText539())), ToDouble(resolve(StringTable.CachedText540())), MaterialType.Generic, null);
    }

    private static ReleaseProperties? ParseReleases(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        ReleaseProperties releases = new();
        // Tokens can be separated by spaces or commas and are upper-cased before matching, so
        // matching ignores case. Unknown tokens are ignored, and a repeated token simply sets its
        // flag again.
        string[] tokens = text!.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string token in tokens)
        {
            string normalized = token.Trim().ToUpperInvariant();
            if (normalized == StringTable.CachedText541()) releases.PI = true;
            else if (normalized == StringTable.CachedText545()) releases.V2I = true;
            else if (normalized == StringTable.CachedText546()) releases.V3I = true;
            else if (normalized == StringTable.CachedText543()) releases.TI = true;
            else if (normalized == StringTable.CachedText549()) releases.M2I = true;
            else if (normalized == StringTable.CachedText550()) releases.M3I = true;
            else if (normalized == StringTable.CachedText542()) releases.PJ = true;
            else if (normalized == StringTable.CachedText547()) releases.V2J = true;
            else if (normalized == StringTable.CachedText548()) releases.V3J = true;
            else if (normalized == StringTable.CachedText544()) releases.TJ = true;
            else if (normalized == StringTable.CachedText551()) releases.M2J = true;
            else if (normalized == StringTable.CachedText552()) releases.M3J = true;
        }
        // Returns null when no flag was set, so callers treat an empty release as none at all.
        return releases.Any ? releases : null;
    }

    private static StiffnessModifierProperties? ParseStiffnessModifiers(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        StiffnessModifierProperties modifiers = new();
        // Segments are separated by spaces only and must have the form key=value. A segment with
        // no '=' or a leading '=' is skipped, as is one whose value fails invariant parsing. Keys
        // keep their original case, and a later duplicate overwrites an earlier one. Example:
        // "a=0.5 b=x a=2" stores a=2 only.
        string[] segments = text!.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string segment in segments)
        {
            int equalsIndex = segment.IndexOf('=');
            if (equalsIndex > 0)
            {
                string key = segment.Substring(0, equalsIndex);
                if (double.TryParse(segment.Substring(equalsIndex + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out double factor))
                {
                    modifiers.Factors[key] = factor;
                }
            }
        }
        return modifiers.Any ? modifiers : null;
    }

    private static BeamJustification ParseJustification(string? text)
    {
        // Matching ignores case, and Enum.TryParse also accepts numeric text. Null or unmatched
        // text gives ApplyLoadsToBeamCenter.
        return Enum.TryParse(text, true, out BeamJustification justification)
            ? justification
            : BeamJustification.ApplyLoadsToBeamCenter;
    }

    private static Vector3 ParseOffset(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return new Vector3(0, 0, 0);
        }
        string[] parts = text!.Split(new[] { ',' }, StringSplitOptions.None);
        return new Vector3(
            parts.Length > 0 ? ToDouble(parts[0]) : 0,
            parts.Length > 1 ? ToDouble(parts[1]) : 0,
            parts.Length > 2 ? ToDouble(parts[2]) : 0);
    }

    private static List<Load> ParseLoads(string? text)
    {
        List<Load> loads = new();
        if (string.IsNullOrWhiteSpace(text))
        {
            return loads;
        }
        // Tokens that LoadSerialization cannot parse are dropped without notice. The method always
        // returns a list, which may be empty.
        foreach (string token in text!.Split(new[] { StringTable.CachedText528() }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (LoadSerialization.TryParse(token, out Load? load) && load is not null)
            {
                loads.Add(load);
            }
        }
        return loads;
    }

    private static void ApplyConstraintTokens(SupportProperty constraints, string? tokens)
    {
        if (string.IsNullOrWhiteSpace(tokens))
        {
            return;
        }
        // CachedText553 and CachedText554 only act when they are the whole string, ignoring case:
        // the first fixes all six directions, and the second leaves them all free. Any other text
        // is read token by token below. Flags are only ever set to true here, never cleared.
        if (string.Equals(tokens, StringTable.CachedText553(), StringComparison.OrdinalIgnoreCase))
        {
            constraints.Tx = constraints.Ty = constraints.Tz = constraints.Rx = constraints.Ry = constraints.Rz = true;
            return;
        }
        if (string.Equals(tokens, StringTable.CachedText554(), StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        foreach (string token in tokens!.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string normalized = token.Trim().ToUpperInvariant();
            if (normalized == StringTable.CachedText555()) constraints.Tx = true;
            else if (normalized == StringTable.CachedText556()) constraints.Ty = true;
            else if (normalized == StringTable.CachedText557()) constraints.Tz = true;
            else if (normalized == StringTable.CachedText558()) constraints.Rx = true;
            else if (normalized == StringTable.CachedText559()) constraints.Ry = true;
            else if (normalized == StringTable.CachedText560()) constraints.Rz = true;
        }
    }

    private static void ApplySpringTokens(SupportProperty constraints, string? tokens)
    {
        if (string.IsNullOrWhiteSpace(tokens))
        {
            return;
        }
        // Spring keys are trimmed and lower-cased before matching, unlike stiffness modifier keys.
        // Values use invariant culture, and unknown keys or unparseable values are ignored.
        foreach (string segment in tokens!.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int equalsIndex = segment.IndexOf('=');
            if (equalsIndex > 0)
            {
                string key = segment.Substring(0, equalsIndex).Trim().ToLowerInvariant();
                if (double.TryParse(segment.Substring(equalsIndex + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    if (key == StringTable.CachedText561()) constraints.Kx = value;
                    else if (key == StringTable.CachedText562()) constraints.Ky = value;
                    else if (key == StringTable.CachedText563()) constraints.Kz = value;
                    else if (key == StringTable.CachedText564()) constraints.Krx = value;
                    else if (key == StringTable.CachedText565()) constraints.Kry = value;
                    else if (key == StringTable.CachedText566()) constraints.Krz = value;
                }
            }
        }
    }

    /// <summary>
    /// Uses one of three strategies: polyline vertices, the two endpoints of a linear curve, or 16
    /// equal-length spans. For a closed curve, DivideByCount does not repeat the start point, so it
    /// is appended to keep the point list closed.
    /// </summary>
    private static List<Vector3> ReadCurvePoints(Curve curve)
    {
        List<Vector3> points = new();
        if (curve.TryGetPolyline(out Polyline polyline))
        {
            foreach (Point3d p in polyline)
            {
                points.Add(new Vector3(p.X, p.Y, p.Z));
            }
        }
        else if (curve.IsLinear())
        {
            Point3d start = curve.PointAtStart;
            Point3d end = curve.PointAtEnd;
            points.Add(new Vector3(start.X, start.Y, start.Z));
            points.Add(new Vector3(end.X, end.Y, end.Z));
        }
        else
        {
            double[]? parameters = curve.DivideByCount(16, true);
            if (parameters is not null)
            {
                foreach (double t in parameters)
                {
                    Point3d p = curve.PointAt(t);
                    points.Add(new Vector3(p.X, p.Y, p.Z));
                }
                if (curve.IsClosed && points.Count > 0)
                {
                    points.Add(points[0]);
                }
            }
        }
        return points;
    }

    /// <summary>
    /// The boundary is the outer loop's 3D curve. If there is none, all edges are joined and the
    /// first joined curve is used.
    /// </summary>
    private static List<Vector3>? ReadSurfaceBoundary(Brep brep)
    {
        if (brep is null)
        {
            return null;
        }

        Curve? outer = brep.Loops.FirstOrDefault(l => l.LoopType == BrepLoopType.Outer)?.To3dCurve();
        if (outer is null && brep.Edges.Count > 0)
        {
            outer = Curve.JoinCurves(brep.Edges.Select(e => e.EdgeCurve.DuplicateCurve())).FirstOrDefault();
        }
        if (outer is null)
        {
            return null;
        }

        List<Point3d> sampled = new();
        if (outer.TryGetPolyline(out Polyline polyline))
        {
            sampled.AddRange(polyline);
        }
        else
        {
            // Non-polyline boundaries are sampled into 24 spans.
            double[]? parameters = outer.DivideByCount(24, true);
            if (parameters is not null)
            {
                foreach (double parameter in parameters)
                {
                    sampled.Add(outer.PointAt(parameter));
                }
            }
        }

        // A closing duplicate within 1e-6 is removed, so the boundary is returned as an open ring.
        // By contrast, ReadCurvePoints keeps the closing point.
        if (sampled.Count > 1 && sampled[0].DistanceTo(sampled[sampled.Count - 1]) < 1e-6)
        {
            sampled.RemoveAt(sampled.Count - 1);
        }
        return sampled.Select(p => new Vector3(p.X, p.Y, p.Z)).ToList();
    }

    private static SolidGeometry? ConvertMeshToSolidGeometry(Mesh mesh)
    {
        if (mesh is null || mesh.Faces.Count == 0)
        {
            return null;
        }
        List<Vector3> vertices = mesh.Vertices.Select(v => new Vector3(v.X, v.Y, v.Z)).ToList();
        List<IReadOnlyList<int>> triangles = new(mesh.Faces.Count);
        // Quad faces keep four indices and triangles keep three, so despite the list's name its
        // entries can hold either count.
        foreach (MeshFace face in mesh.Faces)
        {
            triangles.Add(face.IsQuad
                ? new[] { face.A, face.B, face.C, face.D }
                : new[] { face.A, face.B, face.C });
        }
        return new MeshGeometry(vertices, triangles, null);
    }

    /// <summary>
    /// Returns a color only when the object sets its own color. Colors that come from the layer or
    /// the material give null. Alpha is carried over.
    /// </summary>
    private static RgbColor? ExtractColor(ObjectAttributes? attributes)
    {
        if (attributes is null || attributes.ColorSource != ObjectColorSource.ColorFromObject)
        {
            return null;
        }
        Color color = attributes.ObjectColor;
        return new RgbColor(color.R, color.G, color.B, color.A);
    }

    /// <summary>
    /// Uses invariant culture, and NumberStyles.Float does not allow thousands separators. So "1.5"
    /// gives 1.5, while "1,5", null or empty text gives 0.
    /// </summary>
    private static double ToDouble(string? text)
    {
        return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;
    }

    /// <summary>
    /// Builds a case-insensitive map of short keys to values. When an entry is missing,
    /// ResolveAttribute returns null and the builders fall back to their defaults.
    /// </summary>
    private static Dictionary<string, string> ReadAttributes(ObjectAttributes? attributes, string? prefix)
    {
        Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);
        if (attributes is null)
        {
            return values;
        }

        NameValueCollection? userStrings = attributes.GetUserStrings();
        foreach (string key in userStrings.AllKeys)
        {
            if (key is null)
            {
                continue;
            }

            string? shortKey;
            if (prefix is not null)
            {
                // The prefix is matched ordinally, so this filter is case-sensitive even though
                // the resulting map is not.
                if (!key.StartsWith(prefix, StringComparison.Ordinal))
                {
                    continue;
                }
                shortKey = key.Substring(prefix.Length);
            }
            else
            {
                int sourceSeparator = key.IndexOf(StringTable.CachedText528(), StringComparison.Ordinal);
                // Without a prefix, the short key starts two characters after where the first
                // separator begins. Keys with no separator are used whole.
                shortKey = sourceSeparator >= 0 ? key.Substring(sourceSeparator + 2) : key;
            }

            shortKey = StripPacketIndex(shortKey);
            // When two raw keys reduce to the same short key, the first one in AllKeys order wins.
            if (string.IsNullOrEmpty(shortKey) || values.ContainsKey(shortKey))
            {
                continue;
            }
            values[shortKey] = userStrings[key]!;
        }
        return values;
    }

    /// <summary>
    /// Cuts the key at the first occurrence of the TextValue277 marker and trims it. Keys that
    /// differ only after the marker therefore merge into one short key.
    /// </summary>
    private static string? StripPacketIndex(string shortKey)
    {
        if (string.IsNullOrEmpty(shortKey))
        {
            return shortKey;
        }
        string marker = StringTable.TextValue277();
        int markerIndex = shortKey.IndexOf(marker, StringComparison.Ordinal);
        return markerIndex < 0 ? shortKey : shortKey.Substring(0, markerIndex).Trim();
    }

    /// <summary>
    /// An empty value counts as missing, so the aliases are tried next. Null means the caller uses
    /// its default.
    /// </summary>
    private static string? ResolveAttribute(Dictionary<string, string> attributes, string semanticKey)
    {
        if (attributes.TryGetValue(semanticKey, out string? direct) && !string.IsNullOrEmpty(direct))
        {
            return direct;
        }
        if (SemanticKeyAliases.TryGetValue(semanticKey, out string[]? aliases))
        {
            foreach (string alias in aliases)
            {
                if (attributes.TryGetValue(alias, out string? value) && !string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Summary items are added in this order: name, layer full path (only when the layer index is
    /// in range and a document exists), object color as R, G and B, and then every user string.
    /// User strings are listed without prefix filtering.
    /// </summary>
    private static string SerializeAttributeSummary(ObjectAttributes? attributes, RhinoDoc? doc)
    {
        if (attributes is null)
        {
            // Objects without attributes, including internalized geometry, get this fixed
            // placeholder.
            return StringTable.CachedText567();
        }

        List<string> parts = new();
        if (!string.IsNullOrEmpty(attributes.Name))
        {
            parts.Add(StringTable.CachedText568() + attributes.Name);
        }
        if (doc is not null && attributes.LayerIndex >= 0 && attributes.LayerIndex < doc.Layers.Count)
        {
            parts.Add(StringTable.CachedText569() + doc.Layers[attributes.LayerIndex].FullPath);
        }
        if (attributes.ColorSource == ObjectColorSource.ColorFromObject)
        {
            parts.Add($"{StringTable.CachedText570()}{attributes.ObjectColor.R}{StringTable.TextValue111()}{attributes.ObjectColor.G}{StringTable.TextValue111()}{attributes.ObjectColor.B}");
        }

        NameValueCollection userStrings = attributes.GetUserStrings();
        foreach (string key in userStrings.AllKeys)
        {
            parts.Add(key + StringTable.CachedText571() + userStrings[key]);
        }

        return string.Join(StringTable.TextValue103(), parts);
    }
}
