/*
 * Extends the ends of input curves until they meet another input curve or an optional target
 * curve, within a hit tolerance and an extension limit. SolveInstance resolves each input item to
 * a Curve through CurveAssignmentTarget. It builds one CurveTargetIndex over the inputs followed
 * by the targets. CurveEndExtension.ExtendCurveEnds then calls CurveExtender.TryExtendEnd for the
 * ends, passing the curve's own position in that index. Outputs stay aligned with the inputs: one
 * result and one success flag per item, and items that resolve to no curve are passed through
 * unchanged.
 */
using Valdelio.Grasshopper.Components.ComponentUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Valdelio.RhinoShared;
using Valdelio.Grasshopper.Helpers;
using Localization;

namespace Valdelio.Grasshopper.Components.Geometry
{
    /// <summary>
    /// Extends curve endpoints until they intersect another curve.
    /// </summary>
    public sealed class GH_ExtendCurvesToCurves : GH_ValdelioComponent
    {
        private int inIndexCurves;
        private int inIndexTargets;
        private int inIndexHitTolerance;
        private int inIndexExtensionLimit;
        private int outIndexCurves;
        private int outIndexSuccessful;

        /// <summary>
        /// Initializes a new instance of the <see cref="GH_ExtendCurvesToCurves"/> class.
        /// </summary>
        public GH_ExtendCurvesToCurves()
            : base(StringTable.GH_ExtendCurvesToCurves_Name(), StringTable.GH_ExtendCurvesToCurves_Nickname(),
                StringTable.GH_ExtendCurvesToCurves_Description(), StringTable.GeometryCategory())
        {
        }

        /// <inheritdoc />
        public override Guid ComponentGuid => new Guid(StringTable.GH_ExtendCurvesToCurves_ComponentGuid());

        /// <inheritdoc />
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.GH_ExtendCurvesToCurves_IconResourceName());

        /// <inheritdoc />
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        /// <inheritdoc />
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            inIndexCurves = pManager.AddGenericParameter(StringTable.GH_ExtendCurvesToCurves_InCurves_Name(),
                StringTable.TextValue75(), StringTable.GH_ExtendCurvesToCurves_InCurves_Description(),
                GH_ParamAccess.list);

            inIndexTargets = pManager.AddGenericParameter(StringTable.GH_ExtendCurvesToCurves_InTargets_Name(),
                StringTable.GH_ExtendCurvesToCurves_InTargets_Nickname(), StringTable.GH_ExtendCurvesToCurves_InTargets_Description(),
                GH_ParamAccess.list);

            // Defaults to GeometryHelpers.GetTolerance(), evaluated once at registration; the
            // extension limit below defaults to 0.0.
            inIndexHitTolerance = pManager.AddNumberParameter(StringTable.GropperConstCommon_inTolerance_Name(),
                StringTable.GropperConstCommon_inTolerance_Nickname(), StringTable.GH_ExtendCurvesToCurves_InHitTolerance_Description(),
                GH_ParamAccess.item, GeometryHelpers.GetTolerance());

            inIndexExtensionLimit = pManager.AddNumberParameter(StringTable.GH_ExtendCurvesToCurves_InExtensionLimit_Name(),
                StringTable.GH_ExtendCurvesToCurves_InExtensionLimit_Nickname(), StringTable.GH_ExtendCurvesToCurves_InExtensionLimit_Description(),
                GH_ParamAccess.item, 0.0);

            // Because the index also holds the input curves, they can be extended against each
            // other when no targets are given.
            pManager[inIndexTargets].Optional = true;
        }

        /// <inheritdoc />
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            outIndexCurves = pManager.AddGenericParameter(StringTable.GH_ExtendCurvesToCurves_OutCurves_Name(),
                StringTable.TextValue75(), StringTable.GH_ExtendCurvesToCurves_OutCurves_Description(),
                GH_ParamAccess.list);

            outIndexSuccessful = pManager.AddBooleanParameter(StringTable.GH_ExtendCurvesToCurves_OutSuccessful_Name(),
                StringTable.TextValue267(), StringTable.GH_ExtendCurvesToCurves_OutSuccessful_Description(),
                GH_ParamAccess.list);
        }

        /// <inheritdoc />
        protected override void SolveInstance(IGH_DataAccess da)
        {
            List<IGH_Goo> inCurveGoos = new();
            // A failed read or no curves returns with no outputs set.
            if (!da.GetDataList(inIndexCurves, inCurveGoos) || inCurveGoos.Count == 0)
            {
                return;
            }

            List<IGH_Goo> inTargetGoos = new();
            // The result is ignored. A missing optional list leaves inTargetGoos empty, so the
            // index then holds only the input curves.
            da.GetDataList(inIndexTargets, inTargetGoos);

            double hitTolerance = GeometryHelpers.GetTolerance();
            double extensionLimit = 0.0;
            // Each GetData keeps the preset value when nothing can be read.
            da.GetData(inIndexHitTolerance, ref hitTolerance);
            da.GetData(inIndexExtensionLimit, ref extensionLimit);

            // Nulls are kept so that curves[i] stays aligned with inCurveGoos[i]. Target items
            // that resolve to no curve are dropped instead.
            List<Curve?> curves = inCurveGoos.Select(g => CurveAssignmentTarget.Create(g).Curve).ToList();
            List<Curve?> targets = inTargetGoos.Select(g => CurveAssignmentTarget.Create(g).Curve).Where(c => c is not null).ToList();

            List<Curve> all = new(curves);
            all.AddRange(targets.OfType<Curve>());
            // Input curves fill positions 0 to n-1 of all, in input order, with targets after
            // them. So position i in the index is the same curve as curves[i], and the kept null
            // entries preserve that alignment.
            CurveTargetIndex index = new(all);

            List<IGH_Goo> outGoos = new(inCurveGoos.Count);
            List<bool> outSuccess = new(inCurveGoos.Count);

            for (int i = 0; i < inCurveGoos.Count; i++)
            {
                IGH_Goo goo = inCurveGoos[i];
                Curve? curve = curves[i];
                // An item that is not a curve is passed through unchanged and flagged false.
                if (curve is null)
                {
                    outGoos.Add(goo);
                    outSuccess.Add(false);
                    continue;
                }

                // The loop variable is copied for the lambda because a for-loop's i is one
                // variable shared by all iterations. Capturing it directly would see whatever
                // value it holds when the delegate runs.
                int ownIndex = i;
                (IGH_Goo extended, bool every) = CurveEndExtension.ExtendCurveEnds(goo, curve, hitTolerance,
                    (Point3d point, Vector3d tangent, out Point3d result) =>
                        CurveExtender.TryExtendEnd(point, tangent, index, ownIndex, hitTolerance, extensionLimit,
                            out result));

                // The returned goo and its flag are stored at the same position as the input item.
                outGoos.Add(extended);
                outSuccess.Add(every);
            }

            da.SetDataList(outIndexCurves, outGoos);
            da.SetDataList(outIndexSuccessful, outSuccess);
        }
    }
}
