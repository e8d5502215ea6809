/*
 * Expands the generic input items into geometry assignments and feeds them to a private Assembly
 * that builds one StructuralModel. Assembly turns curve, surface, point and solid assignments into
 * elements, supports, point loads and solids. It shares nodes by position through Model.NodeAt and
 * reuses a material or section property whenever its key matches. Items that yield no assignment
 * stop the solve with a warning and no output, and assignments Assembly cannot build are counted
 * and reported. The message shows the element and node counts, and the model goes out wrapped in
 * GH_Model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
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

namespace Valdelio.Grasshopper.Components.Model;

/// <summary>
///     A Grasshopper component that assembles element, support and load assignments into a model.
/// </summary>
public sealed class GH_AssembleModel : GH_ValdelioComponent
{
    /// <summary>
    /// Indices returned when the parameters are registered; SolveInstance reads and writes through
    /// them.
    /// </summary>
    private int _indexInputName;
    private int _indexInputItems;
    private int _indexOutputModel;

    public GH_AssembleModel()
        : base(
            StringTable.AssembleModelName(),
            StringTable.AssembleModelNickname(),
            StringTable.AssembleModelDescription(),
            StringTable.LookupString751())
    {
    }

    public override Guid ComponentGuid => new(StringTable.AssembleModelGuid());

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.AssembleModelIcon());

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        _indexInputName = pManager.AddTextParameter(
            StringTable.TextValue74(),
            StringTable.TextValue237(),
            StringTable.AssembleModelNameDescription(),
            GH_ParamAccess.item,
            StringTable.TextValue100());

        _indexInputItems = pManager.AddGenericParameter(
            StringTable.TextValue101(),
            StringTable.AssembleModelItemsNickname(),
            StringTable.AssembleModelItemsDescription(),
            GH_ParamAccess.list);

        pManager[_indexInputName].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        _indexOutputModel = pManager.AddGenericParameter(
            StringTable.TextValue100(),
            StringTable.TextValue171(),
            StringTable.AssembleModelOutDescription(),
            GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        string name = StringTable.TextValue100();
        // With the optional input empty, GetData leaves the default name in place.
        DA.GetData(_indexInputName, ref name);

        var items = new List<IGH_Goo>();
        DA.GetDataList(_indexInputItems, items);
        // The factor passed is model units per millimetre: a model unit of 1000 mm gives 0.001.
        List<GeometryAssignment> assignments = ModelAssignments.Expand(items, 1.0 / MillimetresPerModelUnit());
        if (assignments.Count == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.AssembleModelNoItems());
            return;
        }

        var assembly = new Assembly(name);
        // Count walks every assignment, so each one is added, and only those whose Add returns
        // false are counted as skipped.
        int skipped = assignments.Count(assignment => !assembly.Add(assignment));
        if (skipped > 0)
        {
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Warning,
                StringTable.AssembleModelSkippedPrefix() + skipped + StringTable.AssembleModelSkippedSuffix());
        }

        StructuralModel model = assembly.Model;
        Message = string.Format(StringTable.AssembleModelMessage(), model.Elements.Count, model.Nodes.Count);
        DA.SetData(_indexOutputModel, new GH_Model(model));
    }

    /// <summary>
    ///     A model being built from assignments: nodes are shared by position, materials and section
    ///     properties by what they hold, and every added object gets an id of its own.
    /// </summary>
    private sealed class Assembly
    {
        /// <summary>
        /// Materials are keyed by the material's own equality and map to the instance that the
        /// model holds.
        /// </summary>
        private readonly Dictionary<Material, Material> _materials = new();
        /// <summary>
        /// The same name, section and material, or the same name, thickness, type and material,
        /// share one section property.
        /// </summary>
        private readonly Dictionary<(string, CrossSection, Material?), BeamSectionProperty> _beamSections = new();
        private readonly Dictionary<(string, double, ShellType, Material?), ShellSectionProperty> _shellSections = new();
        /// <summary>
        /// Counters for new ids. Each element, support, load and property takes the counter after
        /// ++, so ids start at 1, and beams, links and shells share the one element counter. The
        /// material counter instead tracks the highest id in use.
        /// </summary>
        private int _lastMaterialId;
        private int _lastPropertyId;
        private int _lastElementId;
        private int _lastSupportId;
        private int _lastLoadId;

        public Assembly(string name)
        {
            Model = new StructuralModel(name);
        }

        public StructuralModel Model { get; }

        /// <summary>Adds one assignment; false when nothing could be built from it.</summary>
        public bool Add(GeometryAssignment assignment)
        {
            // The first matching case wins. Beams need a section and at least two points, links
            // need two points, and shells need a positive thickness, though AddShells can still
            // fail. Anything else returns false and is counted as skipped.
            switch (assignment)
            {
                case CurveAssignment { Property: BeamProperty beam } curve when beam.Section != null && curve.Points?.Count >= 2:
                    AddBeams(curve, beam);
                    return true;
                case CurveAssignment { Property: LinkProperty link } curve when curve.Points?.Count >= 2:
                    // A link joins only the first and last points; the points between them are
                    // ignored.
                    var linkElement = new LinkElement(++_lastElementId, Model.NodeAt(curve.Points[0]), Model.NodeAt(curve.Points[curve.Points.Count - 1]), link.Kind)
                    {
                        Name = curve.Name,
                        Dx = link.Dx, Dy = link.Dy, Dz = link.Dz,
                        Rx = link.Rx, Ry = link.Ry, Rz = link.Rz
                    };
                    Model.Add(linkElement);
                    return true;
                case SurfaceAssignment { Property: ShellProperty shell } surface when shell.Thickness > 0:
                    return AddShells(surface, shell);
                // The six restraint flags and six stiffnesses pass straight through to the support
                // at that node.
                case PointAssignment { Property: SupportProperty support } point:
                    Model.Add(new Support(++_lastSupportId, Model.NodeAt(point.Point),
                        support.Tx, support.Ty, support.Tz, support.Rx, support.Ry, support.Rz,
                        support.Kx, support.Ky, support.Kz, support.Krx, support.Kry, support.Krz));
                    return true;
                case PointAssignment { Property: LoadProperty load } point:
                    Model.Add(new PointLoad(++_lastLoadId, Model.NodeAt(point.Point), load.Force, load.Moment));
                    return true;
                // Solids go to the model as given.
                case SolidAssignment solid:
                    Model.AddSolid(solid);
                    return true;
                default:
                    return false;
            }
        }

        // One beam element per segment of the assignment's polyline; the releases sit at its two ends.
        private void AddBeams(CurveAssignment curve, BeamProperty beam)
        {
            BeamSectionProperty property = BeamSection(beam);
            // The axial force of the first cable prestress property, or 0 when there is none.
            double prestress = curve.Properties.OfType<CablePrestressProperties>().Select(p => p.AxialForce).FirstOrDefault();
            // Index of the last segment: n points give n - 1 segments.
            int last = curve.Points.Count - 2;
            // total is the polyline length, and done is the length covered before the current
            // segment.
            double total = Enumerable.Range(0, last + 1).Sum(i => Vector3.Distance(curve.Points[i], curve.Points[i + 1])), done = 0;
            for (int i = 0; i <= last; i++)
            {
                // The segment's start and end as fractions of the whole length. For points 3 and 1
                // apart, total is 4, so segment 0 covers 0 to 0.75 and segment 1 covers 0.75 to 1.
                double from = done / total, to = (done += Vector3.Distance(curve.Points[i], curve.Points[i + 1])) / total;
                // A zero-length segment makes no element and uses no element id.
                if (Vector3.Distance(curve.Points[i], curve.Points[i + 1]) < 1e-9)
                {
                    continue;
                }

                var element = new BeamElement(++_lastElementId, Model.NodeAt(curve.Points[i]), Model.NodeAt(curve.Points[i + 1]), property)
                {
                    Name = curve.Name,
                    BeamType = beam.Type,
                    Justification = curve.Justification,
                    Orientation = curve.Orientation,
                    RotationDegrees = curve.RotationDegrees,
                    Offset = curve.Offset,
                    StartRelease = i == 0 ? curve.StartRelease : BeamRelease.None,
                    EndRelease = i == last ? curve.EndRelease : BeamRelease.None,
                    PrestressForce = prestress,
                    Color = curve.Color
                };
                element.Properties.AddRange(curve.Properties);
                // Each line load is cut to this segment by Part, and parts that fall off it are
                // dropped; every other load is copied whole to each segment.
                element.Loads.AddRange(curve.Loads.Select(load => load is LineLoad line ? Part(line, from, to) : load).Where(load => load != null)!);
                Model.Add(element);
            }
        }

        // The part of a line load (positions along the whole beam) on its stretch from..to, re-mapped to that stretch; null off it.
        private static Load? Part(LineLoad load, double from, double to)
        {
            // The overlap of the load's span with from..to, with the force interpolated linearly
            // in whole-beam positions. A load of 10 to 20 over 0..1, on the segment 0.75..1, gives
            // 17.5 to 20 over 0..1 of the segment. A load whose start equals its end always gives
            // end <= start, so it returns null before any division.
            double start = Math.Max(load.StartPosition, from), end = Math.Min(load.EndPosition, to);
            Vector3 At(double t) => load.ForcePerLengthStart + (load.ForcePerLengthEnd - load.ForcePerLengthStart) * ((t - load.StartPosition) / (load.EndPosition - load.StartPosition));
            return end <= start ? null : new LineLoad(load.Case, At(start), At(end), (start - from) / (to - from), (end - from) / (to - from), load.Axes) { DisplayDivisions = load.DisplayDivisions };
        }

        // One shell element on the boundary points, or one per face of the surface's mesh.
        private bool AddShells(SurfaceAssignment surface, ShellProperty shell)
        {
            // Boundary points with at least three entries win; otherwise each mesh face becomes
            // the list of its vertex positions.
            var faces = new List<IReadOnlyList<Vector3>>();
            if (surface.BoundaryPoints?.Count >= 3)
            {
                faces.Add(surface.BoundaryPoints);
            }
            else if (surface.Geometry is MeshGeometry mesh)
            {
                faces.AddRange(mesh.Faces.Select(face => face.Select(index => mesh.Vertices[index]).ToList()));
            }

            // No usable geometry makes the assignment count as skipped.
            if (faces.Count == 0)
            {
                return false;
            }

            ShellSectionProperty property = ShellSection(shell);
            // The first membrane prestress property, or the type's default when there is none.
            MembranePrestress prestress = surface.Properties.OfType<MembranePrestressProperties>().Select(p => p.Prestress).FirstOrDefault();
            foreach (IReadOnlyList<Vector3> face in faces)
            {
                // A closed boundary repeats its first point: the same node.
                List<Node> nodes = face.Select(Model.NodeAt).Distinct().ToList();
                // Faces with fewer than three distinct nodes are skipped, and the method still
                // returns true.
                if (nodes.Count < 3)
                {
                    continue;
                }

                var element = new ShellElement(++_lastElementId, nodes, property)
                {
                    Name = surface.Name,
                    Prestress = prestress,
                    Color = surface.Color
                };
                element.Properties.AddRange(surface.Properties);
                // Every face element gets the same loads and properties.
                element.Loads.AddRange(surface.Loads);
                Model.Add(element);
            }

            return true;
        }

        private BeamSectionProperty BeamSection(BeamProperty beam)
        {
            var key = (beam.Name, beam.Section, beam.Material);
            if (!_beamSections.TryGetValue(key, out BeamSectionProperty property))
            {
                // The beam's own material, or a default made for its section, is registered only
                // once.
                Material material = Register(beam.Material ?? SectionDefaults.CreateDefaultMaterial(beam.Section));
                // A blank name falls back to the section's standard name.
                string name = string.IsNullOrWhiteSpace(beam.Name) ? beam.Section.StandardName : beam.Name;
                property = Model.Add(new BeamSectionProperty(++_lastPropertyId, name, material, beam.Section));
                _beamSections[key] = property;
            }

            return property;
        }

        private ShellSectionProperty ShellSection(ShellProperty shell)
        {
            var key = (shell.Name, shell.Thickness, shell.Type, shell.Material);
            if (!_shellSections.TryGetValue(key, out ShellSectionProperty property))
            {
                Material material = Register(shell.Material ?? SectionDefaults.CreateDefaultMaterial(null));
                // A blank name falls back to the shell type's name.
                string name = string.IsNullOrWhiteSpace(shell.Name) ? shell.Type.ToString() : shell.Name;
                property = Model.Add(new ShellSectionProperty(++_lastPropertyId, name, material, shell.Thickness, shell.Type));
                _shellSections[key] = property;
            }

            return property;
        }

        // A material joins the model once; it keeps its id unless another material holds it already.
        private Material Register(Material material)
        {
            // A material seen before maps to the same registered instance.
            if (_materials.TryGetValue(material, out Material registered))
            {
                return registered;
            }

            // The material keeps its id unless the model already holds one with that id; otherwise
            // a copy with the same values takes _lastMaterialId + 1. Two different materials both
            // with id 1 end up as 1 and 2.
            registered = Model.GetMaterial(material.Id) == null
                ? material
                : new Material(_lastMaterialId + 1, material.Name, material.YoungsModulus, material.PoissonsRatio, material.Density, material.Type, material.Lca)
                {
                    DesignStrength = material.DesignStrength
                };
            Model.Add(registered);
            // Keeps the counter at the highest id so far, so that the next copy comes after it.
            _lastMaterialId = Math.Max(_lastMaterialId, registered.Id);
            _materials[material] = registered;
            return registered;
        }
    }
}
