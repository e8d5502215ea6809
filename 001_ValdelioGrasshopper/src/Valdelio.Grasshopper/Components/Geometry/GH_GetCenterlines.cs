/*
 * A Grasshopper component that turns each input geometry into a centreline curve built from its
 * vertex points, returning one curve and one label per input. Vertex points come from
 * GeometryUtilities.GetVertexPoints, the curve comes from
 * AnalyticalModelBuilder.CentrelineFromPoints using the tolerance input, and labels come from
 * GeometryUtilities.GetObjectName. A failed item keeps a null slot, so the curve and label lists
 * stay aligned with the input list. The component then reports how many items failed and shows a
 * succeeded-of-total count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Localization;

namespace Valdelio.Grasshopper.Components.Geometry
{
    public sealed class GH_GetCenterlines : GH_ValdelioComponent
    {
        public GH_GetCenterlines()
            : base(StringTable.CenterlinesName(),
                StringTable.CenterlinesNickname(),
                StringTable.CenterlinesDescription(),
                StringTable.DataSubcategory())
        {
        }
        public override Guid ComponentGuid => new Guid(StringTable.CenterlinesGuid());
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.CenterlinesIcon());
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        int inpGeometry;
        int inpTolerance;
        int outCenterlines;
        int outAssignment;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            inpGeometry = pManager.AddGeometryParameter(StringTable.TextValue81(), StringTable.CachedText496(), StringTable.CenterlinesGeometryDescription(), GH_ParamAccess.list);
            inpTolerance = pManager.AddNumberParameter(StringTable.ToleranceName(), StringTable.CachedText401(), StringTable.ToleranceDescription(), GH_ParamAccess.item, 1.0);
            pManager[inpTolerance].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            outCenterlines = pManager.AddCurveParameter(StringTable.CenterlinesNickname(), StringTable.CachedText353(), StringTable.CenterlinesOutputDescription(), GH_ParamAccess.list);
            outAssignment = pManager.AddTextParameter(StringTable.AssignmentName(), StringTable.CachedText401(), StringTable.CenterlinesAssignmentDescription(), GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            if (!PreviewGuard.EnsureAvailable(this))
            {
                return;
            }

            List<IGH_GeometricGoo> items = new List<IGH_GeometricGoo>();
            // With no geometry data the method exits and the outputs stay unset.
            if (!da.GetDataList(inpGeometry, items))
            {
                return;
            }

            double tol = 1.0;
            da.GetData(inpTolerance, ref tol);
            // A missing, zero, negative or NaN tolerance ends up as 1.0.
            tol = GeometryUtilities.PositiveOrDefault(tol);

            List<Curve> centerlines = new List<Curve>();
            List<string> assignments = new List<string>();
            int count = 0;

            for (int i = 0; i < items.Count; i++)
            {
                IGH_GeometricGoo item = items[i];
                GeometryBase raw = GH_Convert.ToGeometryBase(item);
                // An unsupported geometry type yields an empty point list, which then fails the
                // count check below.
                List<Point3d> points = raw != null ? GeometryUtilities.GetVertexPoints(raw) : null;
                // At least four vertex points are required. Fewer points, or a null conversion,
                // leave centerline null without calling the builder.
                Curve centerline = points != null && points.Count >= 4
                    ? AnalyticalModelBuilder.CentrelineFromPoints(points, tol)
                    : null;

                // Nulls are added on purpose, so that index i in both outputs matches input i.
                centerlines.Add(centerline);
                assignments.Add(GeometryUtilities.GetObjectName(item, i));
                if (centerline != null)
                {
                    count++;
                }
            }

            da.SetDataList(outCenterlines, centerlines);
            da.SetDataList(outAssignment, assignments);

            // Example: 5 inputs with 3 centrelines give an error message starting with 2, and a
            // Message built from 3, the separator text and 5.
            if (count < items.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{items.Count - count}{StringTable.CenterlinesFailureText()}");
            }

            Message = count.ToString(StringTable.TextValue133()) + StringTable.CenterlinesCountSeparator() + items.Count.ToString(StringTable.TextValue133());
        }
    }
}
