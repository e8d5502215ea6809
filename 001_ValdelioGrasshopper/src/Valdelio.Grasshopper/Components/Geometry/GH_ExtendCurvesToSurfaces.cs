/*
 * Extends the ends of input curves until they reach a Brep, a plane, or a horizontal plane at a
 * given elevation. ParseTargets sorts the target items into Breps and planes, with numbers
 * becoming planes through Elevation. The Breps go into one SurfaceExtendIndex shared by all
 * curves. For each item that resolves to a curve, CurveEndExtension.ExtendCurveEnds calls
 * SurfaceExtender.TryExtendEnd with that index and the plane list. Outputs keep one item and one
 * success flag per input. When no usable target remains, the inputs are returned as they are with
 * a warning.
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
    /// Extends curve endpoints until they reach a surface or plane.
    /// </summary>
    public sealed class GH_ExtendCurvesToSurfaces : GH_ValdelioComponent
    {
        private int inIndexCurves;
        private int inIndexSurfaces;
        private int inIndexHitTolerance;
        private int inIndexExtensionLimit;
        private int outIndexCurves;
        private int outIndexSuccessful;

        /// <summary>
        /// Initializes a new instance of the <see cref="GH_ExtendCurvesToSurfaces"/> class.
        /// </summary>
        public GH_ExtendCurvesToSurfaces()
            : base(StringTable.GH_ExtendCurvesToSurfaces_Name(), StringTable.GH_ExtendCurvesToSurfaces_Nickname(),
                StringTable.GH_ExtendCurvesToSurfaces_Description(), StringTable.GeometryCategory())
        {
        }

        /// <inheritdoc />
        public override Guid ComponentGuid => new Guid(StringTable.GH_ExtendCurvesToSurfaces_ComponentGuid());

        /// <inheritdoc />
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.GH_ExtendCurvesToSurfaces_IconResourceName());

        /// <inheritdoc />
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        /// <inheritdoc />
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            inIndexCurves = pManager.AddGenericParameter(StringTable.GH_ExtendCurvesToCurves_InCurves_Name(),
                StringTable.TextValue75(), StringTable.GH_ExtendCurvesToCurves_InCurves_Description(),
                GH_ParamAccess.list);

            // Accepts mixed items: anything convertible to a Brep, planes, and numbers read as
            // elevations.
            inIndexSurfaces = pManager.AddGenericParameter(StringTable.GH_ExtendCurvesToSurfaces_InSurfaces_Name(),
                StringTable.CachedText401(), StringTable.GH_ExtendCurvesToSurfaces_InSurfaces_Description(),
                GH_ParamAccess.list);

            // Defaults to GeometryHelpers.GetTolerance(), evaluated at registration; the extension
            // limit defaults to 0.0.
            inIndexHitTolerance = pManager.AddNumberParameter(StringTable.GropperConstCommon_inTolerance_Name(),
                StringTable.GropperConstCommon_inTolerance_Nickname(), StringTable.GH_ExtendCurvesToSurfaces_InHitTolerance_Description(),
                GH_ParamAccess.item, GeometryHelpers.GetTolerance());

            inIndexExtensionLimit = pManager.AddNumberParameter(StringTable.GH_ExtendCurvesToCurves_InExtensionLimit_Name(),
                StringTable.GH_ExtendCurvesToCurves_InExtensionLimit_Nickname(), StringTable.GH_ExtendCurvesToCurves_InExtensionLimit_Description(),
                GH_ParamAccess.item, 0.0);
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

            List<IGH_Goo> inSurfaceGoos = new();
            // The result is ignored. A failed read leaves the list empty, which leads to the
            // no-target warning below.
            da.GetDataList(inIndexSurfaces, inSurfaceGoos);

            List<Brep> surfaces = new();
            List<Plane> planes = new();
            // Fills both lists in place; items that convert to nothing are dropped without a
            // message.
            ParseTargets(inSurfaceGoos, surfaces, planes);

            double hitTolerance = GeometryHelpers.GetTolerance();
            double extensionLimit = 0.0;
            // Each GetData keeps the preset value when nothing can be read.
            da.GetData(inIndexHitTolerance, ref hitTolerance);
            da.GetData(inIndexExtensionLimit, ref extensionLimit);

            List<IGH_Goo> outGoos = new(inCurveGoos.Count);
            List<bool> outSuccess = new(inCurveGoos.Count);

            // One index over all parsed Breps, reused for every curve below.
            SurfaceExtendIndex index = new(surfaces);

            // With neither Breps nor planes, nothing can be reached. Each input is returned
            // unchanged with a false flag, so the outputs stay the same length as the input.
            if (surfaces.Count == 0 && planes.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.GH_ExtendCurvesToSurfaces_NothingExtended());
                da.SetDataList(outIndexCurves, inCurveGoos);
                da.SetDataList(outIndexSuccessful, inCurveGoos.Select(_ => false).ToList());
                return;
            }

            foreach (IGH_Goo goo in inCurveGoos)
            {
                // Resolved per item; an item that yields no curve is passed through and flagged
                // false.
                Curve? curve = CurveAssignmentTarget.Create(goo).Curve;
                if (curve is null)
                {
                    outGoos.Add(goo);
                    outSuccess.Add(false);
                    continue;
                }

                (IGH_Goo extended, bool every) = CurveEndExtension.ExtendCurveEnds(goo, curve, hitTolerance,
                    (Point3d point, Vector3d tangent, out Point3d result) =>
                        SurfaceExtender.TryExtendEnd(point, tangent, index, planes, hitTolerance, extensionLimit,
                            out result));

                // The flag from ExtendCurveEnds becomes this item's Successful value at the same
                // position as the input.
                outGoos.Add(extended);
                outSuccess.Add(every);
            }

            da.SetDataList(outIndexCurves, outGoos);
            da.SetDataList(outIndexSuccessful, outSuccess);
        }

        /// <summary>
        /// The order of checks matters. Typed numbers, integers and valid planes are taken
        /// directly. Anything else is tried as a Brep, then as a plane, then as a double, and the
        /// first success wins. Items that pass none of these are skipped.
        /// </summary>
        private static void ParseTargets(List<IGH_Goo> goos, List<Brep> surfaces, List<Plane> planes)
        {
            foreach (IGH_Goo goo in goos)
            {
                if (goo is GH_Number number)
                {
                    planes.Add(Elevation(number.Value));
                    continue;
                }

                if (goo is GH_Integer integer)
                {
                    planes.Add(Elevation(integer.Value));
                    continue;
                }

                // An invalid GH_Plane is not rejected here; it falls through to the conversions
                // below.
                if (goo is GH_Plane plane && plane.Value.IsValid)
                {
                    planes.Add(plane.Value);
                    continue;
                }

                Brep? brep = null;
                Plane converted = Plane.Unset;
                // GH_Conversion.Both allows both primary and secondary conversions, and the ref
                // arguments receive the converted values.
                if (GH_Convert.ToBrep(goo, ref brep, GH_Conversion.Both) && brep is not null)
                {
                    surfaces.Add(brep);
                }
                else if (GH_Convert.ToPlane(goo, ref converted, GH_Conversion.Both) && converted.IsValid)
                {
                    planes.Add(converted);
                }
                else if (GH_Convert.ToDouble(goo, out double numeric, GH_Conversion.Both))
                {
                    planes.Add(Elevation(numeric));
                }
            }
        }

        /// <summary>
        /// A horizontal plane through (0,0,z) with normal +Z. For example, 3.5 gives the plane z =
        /// 3.5.
        /// </summary>
        private static Plane Elevation(double z)
        {
            return new Plane(new Point3d(0, 0, z), Vector3d.ZAxis);
        }
    }
}
