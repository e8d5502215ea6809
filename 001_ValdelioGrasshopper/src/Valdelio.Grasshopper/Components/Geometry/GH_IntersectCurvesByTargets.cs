/*
 * Inserts nodes into curves where they cross targets given as numbers, planes or geometry that
 * converts to a brep. InterpretInputs turns the mixed target items into ProjectionTarget values,
 * and a ProjectionIndex built with the tolerance supplies the candidate targets for each curve's
 * bounds. Each candidate's IntersectCurve points are added to that curve's node list and to a
 * shared list. Nodes are then inserted and the outputs match the other curve components. If no
 * target item can be interpreted, a warning is raised and the curve items are passed through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Grasshopper.Helpers;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;

namespace Valdelio.Grasshopper.Components.Geometry;

public sealed class GH_IntersectCurvesByTargets
    : Valdelio.Grasshopper.Components.ComponentUI.GH_ValdelioComponent
{
    private int inputCurves;
    private int inputTargets;

    private int inTolerance;
    private int inNodeTolerance;

    private int outPolylines;
    private int outIntersectionPoints;
    private int outSplitStatus;

    public GH_IntersectCurvesByTargets()
        : base(
            StringTable.ecw(),
            StringTable.ecx(),
            StringTable.ecy(),
            StringTable.ead())
    { }

    public override Guid ComponentGuid =>
        new(StringTable.ecz());
    protected override System.Drawing.Bitmap Icon =>
        ResourceBitmaps.LoadBitmap(StringTable.eda());
    public override GH_Exposure Exposure =>
        GH_Exposure.tertiary;

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {

        inputCurves = pManager.AddGenericParameter(StringTable.eag(), StringTable.CachedText353(),
            StringTable.ecd(), GH_ParamAccess.list);
        inputTargets = pManager.AddGenericParameter(StringTable.ebu(), StringTable.CachedText401(),
            StringTable.edb(), GH_ParamAccess.list);

        inTolerance = pManager.AddNumberParameter(StringTable.dyx(), StringTable.ebg(),
            StringTable.ece(), GH_ParamAccess.item, GeometryHelpers.GetTolerance());
        inNodeTolerance = pManager.AddNumberParameter(StringTable.ecf(), StringTable.ecg(),
            StringTable.ech(), GH_ParamAccess.item, GeometryHelpers.GetTolerance());
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {

        outPolylines =
            pManager.AddGenericParameter(StringTable.TextValue81(), StringTable.CachedText496(), StringTable.eci(),
            GH_ParamAccess.list);
        outIntersectionPoints =
            pManager.AddPointParameter(StringTable.ecj(), StringTable.TextValue291(), StringTable.eck(),
            GH_ParamAccess.list);
        outSplitStatus = pManager.AddBooleanParameter(StringTable.ebn(), StringTable.TextValue267(),
            StringTable.ecl(), GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {

        List<IGH_Goo> inputProxies = [];
        if (!da.GetDataList(inputCurves, inputProxies) || inputProxies.Count == 0)
            return;

        List<IGH_Goo> targetProxies = [];
        da.GetDataList(inputTargets, targetProxies);


        double tolerance = GeometryHelpers.GetTolerance();
        double nodeTolerance = tolerance;
        da.GetData(inTolerance, ref tolerance);
        da.GetData(inNodeTolerance, ref nodeTolerance);


        //Attempt to cast inputs
        List<ProjectionTarget> targets = InterpretInputs(targetProxies);

        // This branch is also reached when target items were supplied but none could be converted.
        if (targets.Count == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.ebx());
            da.SetDataList(outPolylines, inputProxies);
            da.SetDataList(outSplitStatus, inputProxies.Select(_ => false).ToList());
            return;
        }

        //Now, spacial representation of the problem
        ProjectionIndex index = new(targets, tolerance);
        // The targets are created after the early return, so the pass-through case outputs the raw
        // input items.
        List<CurveAssignmentTarget> inputs = GeometryHelpers.CreateTargets(inputProxies);


        List<Rhino.Geometry.Point3d> intersectionPoints = [];

        foreach (CurveAssignmentTarget proxy in inputs)
        {
            // Items without a curve get no nodes but still keep their position in the outputs.
            if (!proxy.HasCurve())
            {
                continue;
            }

            //Carry out intersections
            foreach (ProjectionTarget target in index.Candidates(proxy.Bounds))
            {
                foreach (Rhino.Geometry.Point3d pt in target.IntersectCurve(proxy.Curve, tolerance))
                {
                    proxy.NodePoints.Add(pt);
                    intersectionPoints.Add(pt);
                }
            }
        }


        List<IGH_Goo> lines = [.. inputs.Select(r => r.InsertNodes(nodeTolerance))];


        da.SetDataList(outPolylines, lines);
        da.SetDataList(outIntersectionPoints, GeometryHelpers.CullPoints(intersectionPoints, nodeTolerance));
        da.SetDataList(outSplitStatus, inputs.Select(r => r.IsModified()).ToList());
    }


    /// <summary>
    /// The checks run in order and the first match wins. Exact number, integer and plane wrappers
    /// come first, then conversion to a brep, a plane and finally a double. So an item that
    /// converts to both a brep and a plane becomes a Surface target. Items matching nothing are
    /// dropped without a message, so the result can be shorter than the input.
    /// </summary>
    private static List<ProjectionTarget> InterpretInputs(List<IGH_Goo> raw)
    {
        List<ProjectionTarget> res = [];
        foreach (IGH_Goo r in raw)
        {
            if (r is GH_Number numRes)
            {
                res.Add(ProjectionTarget.Level(numRes.Value));
                continue;
            }


            if (r is GH_Integer intRes)
            {
                // The integer is widened to a double level, so 3 and 3.0 give the same target.
                res.Add(ProjectionTarget.Level(intRes.Value));
                continue;
            }


            if (r is GH_Plane planeRes)
            {
                res.Add(ProjectionTarget.Plane(planeRes.Value));
                continue;
            }


            Rhino.Geometry.Brep brep = null;
            // The plane starts as Unset and is used only when ToPlane succeeds.
            Rhino.Geometry.Plane plane = Rhino.Geometry.Plane.Unset;
            // A successful conversion that still yields a null brep falls through to the plane and
            // number checks.
            if (GH_Convert.ToBrep(r, ref brep, GH_Conversion.Both) && brep != null)
            {
                res.Add(ProjectionTarget.Surface(brep));
                continue;
            }

            //Via implicit cast to plane
            if (GH_Convert.ToPlane(r, ref plane, GH_Conversion.Both))
            {
                res.Add(ProjectionTarget.Plane(plane));
                continue;
            }

            //Via implicit cast to double
            if (GH_Convert.ToDouble(r, out double value, GH_Conversion.Both))
            {
                res.Add(ProjectionTarget.Level(value));
            }
        }

        return res;
    }

}
