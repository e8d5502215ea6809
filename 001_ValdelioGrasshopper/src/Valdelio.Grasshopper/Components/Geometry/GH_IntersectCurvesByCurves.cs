/*
 * Splits curves where they cross each other. The input items are wrapped as targets, and those
 * holding a curve have their tolerance-inflated bounding boxes stored in an RTree, which limits
 * the pairs passed to Rhino's CurveCurve intersection. Each hit is added to the node lists of both
 * curves and to one shared point list. Nodes are inserted into every target only after all pairs
 * are done, so each curve has all of its nodes first. The outputs give one result and one split
 * flag per input item, in input order, plus the collected points passed through CullPoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Grasshopper.Helpers;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;
using Rhino.Geometry.Intersect;

namespace Valdelio.Grasshopper.Components.Geometry;

public sealed class GH_IntersectCurvesByCurves
    : Valdelio.Grasshopper.Components.ComponentUI.GH_ValdelioComponent
{

    /// <summary>
    /// Index returned by the parameter manager. It is set in RegisterInputParams and used in
    /// SolveInstance to read the matching input.
    /// </summary>
    private int inputCurves;

    private int inTolerance;
    private int inNodeTolerance;

    private int outPolylines;
    private int outIntersectionPoints;
    private int outSplitStatus;

    public GH_IntersectCurvesByCurves()
        : base(
            StringTable.eby(),
            StringTable.ebz(),
            StringTable.eca(),
            StringTable.ead())
    { }

    public override Guid ComponentGuid =>
        new(StringTable.ecb());
    protected override System.Drawing.Bitmap Icon =>
        ResourceBitmaps.LoadBitmap(StringTable.ecc());
    public override GH_Exposure Exposure =>
        GH_Exposure.tertiary;

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {

        inputCurves = pManager.AddGenericParameter(StringTable.eag(), StringTable.CachedText353(),
            StringTable.ecd(), GH_ParamAccess.list);

        // Both tolerances default to the same GetTolerance value. The first is used for
        // intersections and the second when inserting and culling nodes.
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


        // Starts from the helper tolerance so both values are still set if either GetData call
        // reads nothing.
        double tolerance = GeometryHelpers.GetTolerance();
        double nodeTolerance = tolerance;
        da.GetData(inTolerance, ref tolerance);
        da.GetData(inNodeTolerance, ref nodeTolerance);

        List<CurveAssignmentTarget> inputs = GeometryHelpers.CreateTargets(inputProxies);


        // Positions in this list serve as the RTree ids, so index i and a search hit id refer to
        // the same entry.
        List<CurveAssignmentTarget> validProxies = [..inputs.Where(i => i.HasCurve())];


        Rhino.Geometry.RTree curveTree = new();
        for (int i = 0; i < validProxies.Count; i++)
        {
            Rhino.Geometry.BoundingBox bb = validProxies[i].Bounds;
            bb.Inflate(tolerance);
            curveTree.Insert(bb, i);
        }

        List<Rhino.Geometry.Point3d> intersectionPoints = [];

        for (int i = 0; i < validProxies.Count; i++)
        {

            Rhino.Geometry.BoundingBox bb = validProxies[i].Bounds;
            bb.Inflate(tolerance);
            List<int> candidates = [];
            curveTree.Search(bb, (_, args) =>
            {
                // The search also finds curve i itself and pairs already tested. Keeping only
                // larger ids tests each unordered pair once: with three curves that is (0,1),
                // (0,2) and (1,2).
                if (args.Id > i)
                {
                    candidates.Add(args.Id);
                }
            });


            foreach (int id in candidates)
            {
                // The same tolerance serves as both the intersection tolerance and the overlap
                // tolerance.
                CurveIntersections intRes = Rhino.Geometry.Intersect.Intersection.CurveCurve(validProxies[i].Curve,
                    validProxies[id].Curve, tolerance, tolerance);

                if (intRes == null)
                {
                    continue;
                }

                foreach (IntersectionEvent intEvent in intRes)
                {
                    // PointA lies on curve i and PointB on curve id, and the two may differ within
                    // tolerance. So each curve gets its own point, while only PointA goes to the
                    // shared list.
                    validProxies[i].NodePoints.Add(intEvent.PointA);
                    validProxies[id].NodePoints.Add(intEvent.PointB);
                    intersectionPoints.Add(intEvent.PointA);
                    // An overlap event also reports the far end of the shared stretch, so both
                    // ends become nodes on both curves.
                    if (!intEvent.IsPoint)
                    {
                        validProxies[i].NodePoints.Add(intEvent.PointA2);
                        validProxies[id].NodePoints.Add(intEvent.PointB2);
                        intersectionPoints.Add(intEvent.PointA2);
                    }
                }
            }
        }


        // Mapped over inputs, not validProxies, so items without a curve still produce one output
        // in their original position.
        List<IGH_Goo> lines = [..inputs.Select(r => r.InsertNodes(nodeTolerance))];


        da.SetDataList(outPolylines, lines);
        // The raw list can repeat a location. For example, three curves meeting at one spot add it
        // once for each of the pairs (0,1), (0,2) and (1,2), giving three entries before
        // CullPoints runs with the node tolerance.
        da.SetDataList(outIntersectionPoints, GeometryHelpers.CullPoints(intersectionPoints, nodeTolerance));
        da.SetDataList(outSplitStatus, inputs.Select(r => r.IsModified()).ToList());
    }

}
