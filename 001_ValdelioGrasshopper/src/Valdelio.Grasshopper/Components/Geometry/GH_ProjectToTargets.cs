/*
 * Moves geometry onto a set of targets. Each solve collects a list of items and a list of targets,
 * turns the targets into ProjectionTarget values, and builds one ProjectionIndex from them and the
 * tolerance. Every item is then sent through Projector: GeometryAssignment objects are rebuilt
 * with their point data projected, plain Rhino geometry has its control points projected, and
 * anything else passes through. Both outputs run parallel to the input list, with one entry per
 * item in the same order. The second output is a flag saying whether projection reported touching
 * any point of that item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;
using Rhino.Geometry;
using SystemDrawing = System.Drawing;

namespace Valdelio.Grasshopper.Components.Geometry;

public sealed class GH_ProjectToTargets : GH_ValdelioComponent
{
    /// <summary>
    /// Parameter slots set during registration and read in SolveInstance. The items output reuses
    /// the same name and nickname table entries as the items input.
    /// </summary>
    private int _inputsIndex;
    private int _targetsIndex;
    private int _tolIndex;
    private int _dirIndex;
    private int _outputIndex;
    private int _touchedIndex;

    public GH_ProjectToTargets()
        : base(StringTable.ProjectToTargetsName(),
               StringTable.ProjectToTargetsNickname(),
               StringTable.ProjectToTargetsDescription(),
               StringTable.ProjectToTargetsCategory())
    {
    }

    public override Guid ComponentGuid => new(StringTable.ProjectToTargetsGuid());
    protected override SystemDrawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.ProjectToTargetsIcon());
    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        _inputsIndex  = pManager.AddGenericParameter(StringTable.TextValue81(),
                                                     StringTable.CachedText496(),
                                                     StringTable.ProjectInputsDescription(),
                                                     GH_ParamAccess.list);
        _targetsIndex = pManager.AddGenericParameter(StringTable.TargetsInputName(),
                                                     StringTable.CachedText401(),
                                                     StringTable.ProjectTargetsDescription(),
                                                     GH_ParamAccess.list);
        // This default of 1.0 agrees with the local fallback in SolveInstance, so a missing
        // tolerance always resolves to 1.0.
        _tolIndex     = pManager.AddNumberParameter(StringTable.ToleranceInputName(),
                                                    StringTable.ToleranceInputNickname(),
                                                    StringTable.ProjectToleranceDescription(),
                                                    GH_ParamAccess.item, 1.0);
        _dirIndex     = pManager.AddVectorParameter(StringTable.LookupString1003(),
                                                    StringTable.CachedText685(),
                                                    StringTable.ProjectDirectionDescription(),
                                                    GH_ParamAccess.item);
        // Only the direction is optional. Missing targets still produce an empty target list and
        // lead to the warning path.
        pManager[_dirIndex].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        _outputIndex  = pManager.AddGenericParameter(StringTable.TextValue81(),
                                                     StringTable.CachedText496(),
                                                     StringTable.ProjectOutputDescription(),
                                                     GH_ParamAccess.list);
        _touchedIndex = pManager.AddBooleanParameter(StringTable.TouchedOutputName(),
                                                     StringTable.TextValue267(),
                                                     StringTable.ProjectTouchedDescription(),
                                                     GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        var inputs = new List<IGH_Goo>();
        // With no items the method returns before setting any output, so both outputs stay empty
        // instead of being echoed.
        if (!da.GetDataList(_inputsIndex, inputs) || inputs.Count == 0) return;

        var targets = new List<IGH_Goo>();
        // The return value is ignored, because a missing or empty targets list simply parses to no
        // targets.
        da.GetDataList(_targetsIndex, targets);

        double tol = 1.0;
        da.GetData(_tolIndex, ref tol);

        Vector3d? direction = null;
        var dir = Vector3d.Zero;
        // A vector shorter than 1e-12, including the zero default, counts as no direction and is
        // passed on as null.
        if (da.GetData(_dirIndex, ref dir) && dir.Length > 1e-12) direction = dir;

        var projTargets = ParseTargets(targets);
        // Without usable targets the items are echoed unchanged, each with a false flag, which
        // keeps both outputs the same length as the input.
        if (projTargets.Count == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.ProjectNoValidTargetsError());
            da.SetDataList(_outputIndex, inputs);
            da.SetDataList(_touchedIndex, inputs.Select(_ => false).ToList());
            return;
        }

        // Built once per solve and shared by every item, so the targets are indexed only once
        // however many items arrive.
        var index = new ProjectionIndex(projTargets, tol);
        var outInputs = new List<IGH_Goo>(inputs.Count);
        var outTouched = new List<bool>(inputs.Count);

        foreach (var x in inputs)
        {
            // Assignments are tested before generic conversion. A wrapper with a null Value falls
            // through to GH_Convert, and if it cannot become geometry it is passed through with a
            // false flag.
            if (x is GH_GeometryAssignment ga && ga.Value is not null)
            {
                outInputs.Add(ProjectAssignment(ga.Value, index, direction, tol, out bool t));
                outTouched.Add(t);
                continue;
            }
            var geo = GH_Convert.ToGeometryBase(x);
            if (geo is not null)
            {
                bool t;
                var projected = Projector.ProjectControlPoints(geo, index, direction, tol, out t);
                // If ToGooFromGeometry does not map the projected geometry's type, the original
                // item is emitted, but the flag from the projection is still recorded.
                outInputs.Add(ToGooFromGeometry(projected) ?? x);
                outTouched.Add(t);
            }
            else
            {
                outInputs.Add(x);
                outTouched.Add(false);
            }
        }

        da.SetDataList(_outputIndex, outInputs);
        da.SetDataList(_touchedIndex, outTouched);
    }

    /// <summary>
    /// Grasshopper numbers and integers become levels, and planes stay planes. Other items are
    /// tried as a Brep, then as a plane, then as a number, in that order. So anything GH_Convert
    /// can turn into a Brep becomes a surface target, even if it could also be read as a plane.
    /// Items that match none of these are dropped without a warning, so the result can be shorter
    /// than the input.
    /// </summary>
    private static List<ProjectionTarget> ParseTargets(List<IGH_Goo> goos)
    {
        var r = new List<ProjectionTarget>();
        foreach (var x in goos)
        {
            if (x is GH_Number n) { r.Add(ProjectionTarget.Level(n.Value)); continue; }
            if (x is GH_Integer i) { r.Add(ProjectionTarget.Level(i.Value)); continue; }
            if (x is GH_Plane p) { r.Add(ProjectionTarget.Plane(p.Value)); continue; }

            Brep? brep = null;
            var plane = Plane.Unset;
            if (GH_Convert.ToBrep(x, ref brep, GH_Conversion.Both) && brep is not null) r.Add(ProjectionTarget.Surface(brep));
            else if (GH_Convert.ToPlane(x, ref plane, GH_Conversion.Both)) r.Add(ProjectionTarget.Plane(plane));
            else if (GH_Convert.ToDouble(x, out var lv, GH_Conversion.Both)) r.Add(ProjectionTarget.Level(lv));
        }
        return r;
    }

    /// <summary>
    /// Rebuilds the assignment as a new object of the same subtype, with projected point data and
    /// the other members copied; nothing is assigned back to the input assignment. anyTouched
    /// starts false and is ORed over every point visited.
    /// </summary>
    private static GH_GeometryAssignment ProjectAssignment(GeometryAssignment a, ProjectionIndex index, Vector3d? direction, double tol, out bool anyTouched)
    {
        anyTouched = false;
        GeometryAssignment result = a switch
        {
            CurveAssignment c => new CurveAssignment(c.Property)
            {
                Points = ProjectPoints(c.Points, index, direction, tol, ref anyTouched),
                Orientation = c.Orientation,
                RotationDegrees = c.RotationDegrees,
                Offset = c.Offset,
                Justification = c.Justification,
                StartRelease = c.StartRelease,
                EndRelease = c.EndRelease,
            },
            SurfaceAssignment s => new SurfaceAssignment(s.Property)
            {
                BoundaryPoints = ProjectPoints(s.BoundaryPoints, index, direction, tol, ref anyTouched),
                Geometry = ProjectGeometry(s.Geometry, index, direction, tol, ref anyTouched),
                Offset = s.Offset,
            },
            PointAssignment p => new PointAssignment(p.Property) { Point = ProjectPoint(p.Point, index, direction, tol, ref anyTouched) },
            SolidAssignment sa => new SolidAssignment(sa.Property) { Geometry = ProjectGeometry(sa.Geometry, index, direction, tol, ref anyTouched) },
            _ => null!
        };
        // An unrecognised subtype reaches the discard arm, so the original is wrapped as it is and
        // reported as not touched.
        if (result is null) return new GH_GeometryAssignment(a);
        // The subtype initializers above do not set these base members, so they are copied here.
        // This lets the rebuilt object keep the original's id, name, index, properties, loads and
        // colour.
        result.Id = a.Id; result.Name = a.Name; result.Index = a.Index; result.Properties = a.Properties; result.Loads = a.Loads; result.Color = a.Color;
        return new GH_GeometryAssignment(result);
    }

    /// <summary>
    /// Only mesh vertices are projected, and the faces are reused. Every other solid geometry is
    /// returned as the same object and leaves anyTouched unchanged.
    /// </summary>
    private static SolidGeometry ProjectGeometry(SolidGeometry a, ProjectionIndex index, Vector3d? direction, double tol, ref bool anyTouched)
    {
        return a switch
        {
            MeshGeometry m => new MeshGeometry(ProjectPoints(m.Vertices, index, direction, tol, ref anyTouched), m.Faces, null),
            _ => a,
        };
    }

    /// <summary>
    /// A null list stays null rather than becoming empty. Otherwise the result has the same count
    /// and order as the input.
    /// </summary>
    private static List<Vector3>? ProjectPoints(IReadOnlyList<Vector3>? a, ProjectionIndex index, Vector3d? direction, double tol, ref bool anyTouched)
    {
        if (a is null) return null;
        var r = new List<Vector3>(a.Count);
        foreach (var p in a) r.Add(ProjectPoint(p, index, direction, tol, ref anyTouched));
        return r;
    }

    private static Vector3 ProjectPoint(Vector3 a, ProjectionIndex index, Vector3d? direction, double tol, ref bool anyTouched)
    {
        // Converts to Rhino's Point3d for Projector and back to Vector3. A single touched point is
        // enough to mark the whole assignment as touched.
        var r = Projector.ProjectPoint(new Point3d(a.X, a.Y, a.Z), index, direction, tol, out var touched);
        anyTouched |= touched;
        return new Vector3(r.X, r.Y, r.Z);
    }

    /// <summary>
    /// Returns null for geometry types outside these five, which makes the caller keep the original
    /// item.
    /// </summary>
    private static IGH_Goo? ToGooFromGeometry(GeometryBase g)
    {
        return g switch
        {
            Curve c => new GH_Curve(c),
            Brep b => new GH_Brep(b),
            Surface s => new GH_Surface(s),
            Mesh m => new GH_Mesh(m),
            Point p => new GH_Point(p.Location),
            _ => null,
        };
    }
}
