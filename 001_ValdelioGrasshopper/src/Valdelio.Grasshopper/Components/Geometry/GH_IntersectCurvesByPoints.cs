/*
 * Inserts nodes into curves wherever a given point lies within tolerance of them. The points are
 * loaded into an RTree. Each curve's tolerance-inflated bounding box selects nearby points, and
 * each candidate is kept only if the curve's closest point is within tolerance. The resulting
 * on-curve points are added to that curve's node list and to a shared list. After all curves are
 * processed, nodes are inserted and the outputs match the curves component. With no points, the
 * curve items are passed straight through with all split flags false, and the points output is
 * left empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Grasshopper.Helpers;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;

namespace Valdelio.Grasshopper.Components.Geometry;

public sealed class GH_IntersectCurvesByPoints
   : Valdelio.Grasshopper.Components.ComponentUI.GH_ValdelioComponent
{
    private int inputCurves;
    private int inputPoints;

    private int inTolerance;
    private int inNodeTolerance;

    private int outPolylines;
    private int outIntersectionPoints;
    private int outSplitStatus;


    public GH_IntersectCurvesByPoints()
        : base(
            StringTable.ecm(),
            StringTable.ecn(),
            StringTable.eco(),
            StringTable.ead())
    { }

    public override Guid ComponentGuid =>
        new(StringTable.ecp());
    protected override System.Drawing.Bitmap Icon =>
        ResourceBitmaps.LoadBitmap(StringTable.ecq());
    public override GH_Exposure Exposure =>
        GH_Exposure.tertiary;

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        inputCurves = pManager.AddGenericParameter(StringTable.eag(), StringTable.CachedText353(),
           StringTable.ecr(), GH_ParamAccess.list);
        inputPoints = pManager.AddPointParameter(StringTable.ecj(), StringTable.TextValue291(), StringTable.ecs(),
           GH_ParamAccess.list);

        inTolerance = pManager.AddNumberParameter(StringTable.dyx(), StringTable.ebg(),
            StringTable.ect(), GH_ParamAccess.item, GeometryHelpers.GetTolerance());
        inNodeTolerance = pManager.AddNumberParameter(StringTable.ecf(), StringTable.ecg(),
            StringTable.ech(), GH_ParamAccess.item, GeometryHelpers.GetTolerance());
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {

        outPolylines =
            pManager.AddGenericParameter(StringTable.TextValue81(), StringTable.CachedText496(), StringTable.ecu(),
           GH_ParamAccess.list);
        outIntersectionPoints =
            pManager.AddPointParameter(StringTable.ecj(), StringTable.TextValue291(), StringTable.ecv(),
           GH_ParamAccess.list);
        outSplitStatus = pManager.AddBooleanParameter(StringTable.ebn(), StringTable.TextValue267(),
            StringTable.ecl(), GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {

        List<IGH_Goo> inputProxies = [];
        if (!da.GetDataList(inputCurves, inputProxies) || inputProxies.Count == 0)
            return;

        List<Rhino.Geometry.Point3d> helperPoints = [];
        // A false result or an empty list both lead to the pass-through branch below.
        bool hasHelperPoints = da.GetDataList(inputPoints, helperPoints);

        if (!hasHelperPoints || helperPoints.Count == 0)
        {
            // Returns before the tolerances are read, so the original items are output unchanged
            // and nothing is written to outIntersectionPoints.
            da.SetDataList(outPolylines, inputProxies);
            da.SetDataList(outSplitStatus, inputProxies.Select(_ => false).ToList());
            return;
        }

        double tolerance = GeometryHelpers.GetTolerance();
        double nodeTolerance = tolerance;
        da.GetData(inTolerance, ref tolerance);
        da.GetData(inNodeTolerance, ref nodeTolerance);

        Rhino.Geometry.RTree helperTree = Rhino.Geometry.RTree.CreateFromPointArray(helperPoints);


        List<CurveAssignmentTarget> inputs = GeometryHelpers.CreateTargets(inputProxies);


        List<Rhino.Geometry.Point3d> intersectionPoints = [];

        foreach (CurveAssignmentTarget proxy in inputs)
        {
            if (!proxy.HasCurve())
            {
                continue;
            }
            Rhino.Geometry.BoundingBox bb = proxy.Bounds;
            bb.Inflate(tolerance);
            List<int> candidates = [];
            // A point inside the inflated box is only near the curve's box, not necessarily near
            // the curve, so every candidate is checked exactly below.
            helperTree.Search(bb, (_, args) =>
            {
                candidates.Add(args.Id);
            });

            foreach (int id in candidates)
            {
                Rhino.Geometry.Point3d checkPt = helperPoints[id];
                // If ClosestPoint fails, the candidate is skipped without adding a node.
                if (proxy.Curve.ClosestPoint(checkPt, out double t))
                {
                    Rhino.Geometry.Point3d pt = proxy.Curve.PointAt(t);
                    // For example, with a tolerance of 0.01, a point 0.005 from the curve is
                    // accepted and one 0.02 away is rejected. The node stored is the point on the
                    // curve, not the input point, so it lies exactly on the curve.
                    if (pt.DistanceTo(checkPt) <= tolerance)
                    {
                        proxy.NodePoints.Add(pt);
                        intersectionPoints.Add(pt);
                    }
                }
            }
        }


        List<IGH_Goo> lines = [.. inputs.Select(r => r.InsertNodes(nodeTolerance))];

        da.SetDataList(outPolylines, lines);
        // Several curves passing near one point each add their own closest point, so nearby
        // duplicates are expected before culling with the node tolerance.
        da.SetDataList(outIntersectionPoints, GeometryHelpers.CullPoints(intersectionPoints, nodeTolerance));
        da.SetDataList(outSplitStatus, inputs.Select(r => r.IsModified()).ToList());
    }

}
