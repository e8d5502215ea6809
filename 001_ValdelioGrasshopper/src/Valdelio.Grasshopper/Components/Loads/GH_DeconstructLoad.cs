/*
 * Component that takes one geometry assignment and, when it is a point assignment carrying a load
 * property, splits it into its id, name, location point, force vector and moment vector. Values
 * from the core model are copied component by component into Rhino Point3d and Vector3d outputs.
 * Any other input produces a warning and leaves the outputs unset.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Valdelio.Core.Properties;
using Valdelio.Grasshopper.Types;
using Valdelio.Grasshopper.Utils;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Components.ComponentUI;

namespace Valdelio.Grasshopper.Components.Loads
{
    public sealed class GH_DeconstructLoad : GH_ValdelioComponent
    {
        /// <summary>
        /// Parameter positions recorded by the Register methods. SolveInstance writes each value to
        /// the output it was registered as, even if the Add calls are reordered.
        /// </summary>
        private int assignmentIndex;
        private int assignmentIdIndex;
        private int assignmentNameIndex;
        private int pointIndex;
        private int forceIndex;
        private int momentIndex;

        public GH_DeconstructLoad() : base(StringLiterals.DeconstructLoadName, StringLiterals.DeconstructLoadAcronym, StringLiterals.DeconstructLoadDescription, GH_ComponentCategories.Loads) { }

        public override Guid ComponentGuid => new("26E8A841-5216-4A00-BB2E-7AC2C5F020C7");
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringLiterals.DeconstructLoadIconName)!;
        public override GH_Exposure Exposure => GH_Exposure.octonary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            assignmentIndex = pManager.AddGenericParameter(StringLiterals.Load, StringLiterals.LoadAcronym, StringLiterals.LoadAssignmentInputDescription, GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            assignmentIdIndex = pManager.AddTextParameter(StringLiterals.GeometryAssignmentId, StringLiterals.GeometryAssignmentId, StringLiterals.GeometryAssignmentIdOutputDescription, GH_ParamAccess.item);
            assignmentNameIndex = pManager.AddTextParameter(StringLiterals.Name, StringLiterals.NameAcronym, StringLiterals.GeometryAssignmentNameOutputDescription, GH_ParamAccess.item);
            pointIndex = pManager.AddPointParameter(StringLiterals.Point, StringLiterals.PointAcronym, StringLiterals.PointAssigmentPointOutputDescription, GH_ParamAccess.item);
            forceIndex = pManager.AddVectorParameter(StringLiterals.Force, StringLiterals.ForceAcronym, StringLiterals.PointLoadForceOutputDescription, GH_ParamAccess.item);
            momentIndex = pManager.AddVectorParameter(StringLiterals.Moment, StringLiterals.MomentAcronym, StringLiterals.PointLoadMomentOutputDescription, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            GH_GeometryAssignment? geometryAssignment = null;

            // The guard passes only when GetData succeeds, the wrapped value is a PointAssignment,
            // and its Property is a LoadProperty. A point assignment holding a support property,
            // for instance, falls through to the warning. The pattern variables assignment and
            // property are used after this check.
            if (!da.GetData(assignmentIndex, ref geometryAssignment) || geometryAssignment?.Value is not Core.StructuralModels.PointAssignment assignment || assignment.Property is not LoadProperty property)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringLiterals.PointLoadInputAssignmentPropertyNullWarning);
                return;
            }

            da.SetData(assignmentIdIndex, assignment.Id);
            da.SetData(assignmentNameIndex, assignment.Name);
            // Coordinates are copied one by one from the core point and vectors into the Rhino
            // types that the point and vector outputs carry.
            da.SetData(pointIndex, new Point3d(assignment.Point.X, assignment.Point.Y, assignment.Point.Z));
            da.SetData(forceIndex, new Vector3d(property.Force.X, property.Force.Y, property.Force.Z));
            da.SetData(momentIndex, new Vector3d(property.Moment.X, property.Moment.Y, property.Moment.Z));
        }
    }
}
