/*
 * Component that builds one added-mass load from an optional load case, a factor and an axis
 * vector, and outputs it wrapped as a GH_Load. The axis arrives as a Rhino vector and is copied
 * component by component into the core Vector3. The mass distribution is always fixed to the full
 * element.
 */
using Rhino.Geometry;
using Grasshopper.Kernel;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Grasshopper.Types;
using Valdelio.Grasshopper.Utils;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Components.ComponentUI;

namespace Valdelio.Grasshopper.Components.Loads
{
    public sealed class GH_AddedMass : GH_ValdelioComponent
    {
        /// <summary>
        /// Input slot positions. They must match the order in which RegisterInputParams adds the
        /// three inputs (load case, factor, axis), because both the Optional flags and the GetData
        /// calls address inputs by these numbers.
        /// </summary>
        private const int LoadCaseIndex = 0;
        private const int FactorIndex = 1;
        private const int AxisIndex = 2;

        public GH_AddedMass() : base(StringLiterals.AddedMass, StringLiterals.AddedMassAcronym, StringLiterals.AddedMassDescription, GH_ComponentCategories.Loads) { }

        public override Guid ComponentGuid => new("5343C44E-CDAF-458D-8E1B-B1B846CBA5E6");

        /// <summary>
        /// Falls back to the generic component icon when the lookup of the specific bitmap returns
        /// null.
        /// </summary>
        protected override System.Drawing.Bitmap? Icon => ResourceBitmaps.LoadBitmap(StringLiterals.AddedMassIconName) ?? ResourceBitmaps.LoadBitmap(StringLiterals.GH_ValdelioComponentIconName);
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(StringLiterals.LoadCase, StringLiterals.LoadCaseAcronym, StringLiterals.LoadCaseInputDescription, GH_ParamAccess.item);
            pManager.AddNumberParameter(StringLiterals.Factor, StringLiterals.MassFactorAcronym, StringLiterals.AddedMassFactorDescription, GH_ParamAccess.item, 0.0);
            pManager.AddVectorParameter(StringLiterals.Axis, StringLiterals.AxisAcronym, StringLiterals.AddedMassAxisInputDescription, GH_ParamAccess.item, new Vector3d(0.0, 0.0, -1.0));
            pManager[LoadCaseIndex]!.Optional = true;
            pManager[AxisIndex]!.Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(StringLiterals.Load, StringLiterals.LoadAcronym, StringLiterals.LoadOutputDescription, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            LoadCase loadCase = LoadCaseParameterHelper.GetLoadCase(da, LoadCaseIndex);
            double factor = 0.0;
            // The locals start at the same values as the registered defaults: a factor of 0 and an
            // axis pointing down the negative Z direction, (0, 0, -1).
            Vector3d axis = new Vector3d(0.0, 0.0, -1.0);
            da.GetData(FactorIndex, ref factor);
            da.GetData(AxisIndex, ref axis);

            Load load = new AddedMassLoad(loadCase, factor, MassDistribution.FullElement, new Vector3(axis.X, axis.Y, axis.Z));

            da.SetData(0, new GH_Load(load));
        }
    }
}
