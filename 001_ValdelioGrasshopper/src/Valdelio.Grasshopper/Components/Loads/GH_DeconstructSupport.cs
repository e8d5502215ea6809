/*
 * Component that takes one geometry assignment and, when it is a point assignment carrying a
 * support property, outputs its id, name and location. It then outputs six booleans Tx, Ty, Tz,
 * Rx, Ry and Rz and six numbers Kx, Ky, Kz, Krx, Kry and Krz, read straight from the property. It
 * mirrors the load deconstructor, differing only in the property type it accepts and the values it
 * reports. Input that is missing or of any other kind raises a warning and leaves every output
 * unset.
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
    public sealed class GH_DeconstructSupport : GH_ValdelioComponent
    {
        /// <summary>
        /// Index of the single input, set when RegisterInputParams adds it.
        /// </summary>
        private int assignmentIndex;

        /// <summary>
        /// Output positions returned by the Add calls. SolveInstance writes through these fields
        /// rather than fixed numbers, so the registration order can change without breaking which
        /// value lands where.
        /// </summary>
        private int assignmentIdIndex;
        private int assignmentNameIndex;
        private int pointIndex;
        private int trxIndex;
        private int tryIndex;
        private int trzIndex;
        private int rxIndex;
        private int ryIndex;
        private int rzIndex;
        private int kxIndex;
        private int kyIndex;
        private int kzIndex;
        private int krxIndex;
        private int kryIndex;
        private int krzIndex;

        public GH_DeconstructSupport() : base(StringLiterals.DeconstructSupportName, StringLiterals.DeconstructSupportAcronym, StringLiterals.DeconstructSupportDescription, GH_ComponentCategories.Loads) { }

        public override Guid ComponentGuid => new("DA4079AC-8715-43D9-B147-042418056B0E");
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringLiterals.DeconstructSupportIconName)!;
        public override GH_Exposure Exposure => GH_Exposure.octonary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The input is generic, so any goo can arrive; the type check in SolveInstance decides
            // what is accepted.
            assignmentIndex = pManager.AddGenericParameter(StringLiterals.Support, StringLiterals.SupportAcronym, StringLiterals.SupportDescription, GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Geometry Assignment outputs
            assignmentIdIndex = pManager.AddTextParameter(StringLiterals.GeometryAssignmentId, StringLiterals.GeometryAssignmentId, StringLiterals.GeometryAssignmentIdOutputDescription, GH_ParamAccess.item);
            assignmentNameIndex = pManager.AddTextParameter(StringLiterals.Name, StringLiterals.NameAcronym, StringLiterals.GeometryAssignmentNameOutputDescription, GH_ParamAccess.item);
            pointIndex = pManager.AddPointParameter(StringLiterals.Point, StringLiterals.PointAcronym, StringLiterals.PointAssigmentPointOutputDescription, GH_ParamAccess.item);

            // Support outputs
            trxIndex = pManager.AddBooleanParameter(StringLiterals.Tx, StringLiterals.Tx, StringLiterals.TranslationSupportOutputDescription, GH_ParamAccess.item);
            tryIndex = pManager.AddBooleanParameter(StringLiterals.Ty, StringLiterals.Ty, StringLiterals.TranslationSupportOutputDescription, GH_ParamAccess.item);
            trzIndex = pManager.AddBooleanParameter(StringLiterals.Tz, StringLiterals.Tz, StringLiterals.TranslationSupportOutputDescription, GH_ParamAccess.item);
            rxIndex = pManager.AddBooleanParameter(StringLiterals.Rx, StringLiterals.Rx, StringLiterals.RotationSupportOutputDescription, GH_ParamAccess.item);
            ryIndex = pManager.AddBooleanParameter(StringLiterals.Ry, StringLiterals.Ry, StringLiterals.RotationSupportOutputDescription, GH_ParamAccess.item);
            rzIndex = pManager.AddBooleanParameter(StringLiterals.Rz, StringLiterals.Rz, StringLiterals.RotationSupportOutputDescription, GH_ParamAccess.item);
            // Six number outputs follow the six boolean ones. SolveInstance fills them from the
            // matching Kx to Krz members of the support property.
            kxIndex = pManager.AddNumberParameter(StringLiterals.Kx, StringLiterals.Kx, StringLiterals.KxSupportOutputDescription, GH_ParamAccess.item);
            kyIndex = pManager.AddNumberParameter(StringLiterals.Ky, StringLiterals.Ky, StringLiterals.KySupportOutputDescription, GH_ParamAccess.item);
            kzIndex = pManager.AddNumberParameter(StringLiterals.Kz, StringLiterals.Kz, StringLiterals.KzSupportOutputDescription, GH_ParamAccess.item);
            krxIndex = pManager.AddNumberParameter(StringLiterals.Krx, StringLiterals.Krx, StringLiterals.KrxSupportOutputDescription, GH_ParamAccess.item);
            kryIndex = pManager.AddNumberParameter(StringLiterals.Kry, StringLiterals.Kry, StringLiterals.KrySupportOutputDescription, GH_ParamAccess.item);
            krzIndex = pManager.AddNumberParameter(StringLiterals.Krz, StringLiterals.Krz, StringLiterals.KrzSupportOutputDescription, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            GH_GeometryAssignment? geometryAssignment = null;

            // Requires a successful read, a PointAssignment value and a SupportProperty. A point
            // assignment carrying a load property, as handled by the load deconstructor, is
            // rejected here with the support-specific warning.
            if (!da.GetData(assignmentIndex, ref geometryAssignment) || geometryAssignment?.Value is not Core.StructuralModels.PointAssignment assignment || assignment.Property is not SupportProperty property)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringLiterals.SupportAssignmentPropertyNullWarning);
                return;
            }

            da.SetData(assignmentIdIndex, assignment.Id);
            da.SetData(assignmentNameIndex, assignment.Name);
            // The core point is rebuilt as a Rhino Point3d from its X, Y and Z so the point output
            // receives a Rhino type.
            da.SetData(pointIndex, new Point3d(assignment.Point.X, assignment.Point.Y, assignment.Point.Z));
            // Property values pass through unchanged: the six flags go to the boolean outputs and
            // the six numbers to the number outputs, each at the index stored for it.
            da.SetData(trxIndex, property.Tx);
            da.SetData(tryIndex, property.Ty);
            da.SetData(trzIndex, property.Tz);
            da.SetData(rxIndex, property.Rx);
            da.SetData(ryIndex, property.Ry);
            da.SetData(rzIndex, property.Rz);
            da.SetData(kxIndex, property.Kx);
            da.SetData(kyIndex, property.Ky);
            da.SetData(kzIndex, property.Kz);
            da.SetData(krxIndex, property.Krx);
            da.SetData(kryIndex, property.Kry);
            da.SetData(krzIndex, property.Krz);
        }
    }
}
