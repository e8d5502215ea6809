/*
 * Component that builds an AreaVectorLoad from an optional load case and one vector, and outputs
 * it wrapped as a GH_Load. The vector arrives as a Rhino Vector3d that defaults to zero. It is
 * copied into the core Vector3 one component at a time, so (0, 0, -2) in Rhino becomes Vector3(0,
 * 0, -2) in the core load.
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
    public sealed class GH_AreaVectorLoad : GH_ValdelioComponent
    {
        public GH_AreaVectorLoad() : base(StringLiterals.AreaVectorLoad, StringLiterals.AreaVectorLoadAcronym, StringLiterals.AreaVectorLoadDescription, GH_ComponentCategories.Loads) { }

        public override Guid ComponentGuid => new("A2D65638-F33A-49C9-A9D8-C3839C4BD4B3");

        protected override System.Drawing.Bitmap? Icon => ResourceBitmaps.LoadBitmap(StringLiterals.AreaVectorLoadIconName) ?? ResourceBitmaps.LoadBitmap(StringLiterals.GH_ValdelioComponentIconName);
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(StringLiterals.LoadCase, StringLiterals.LoadCaseAcronym, StringLiterals.LoadCaseInputDescription, GH_ParamAccess.item);
            pManager.AddVectorParameter(StringLiterals.AreaVectorLoad, StringLiterals.AreaVectorLoadAcronym, StringLiterals.AreaVectorLoadInputDescription, GH_ParamAccess.item, Vector3d.Zero);
            // Slot 0 is the load case. Marking it optional lets the component solve with only the
            // vector connected, leaving the case to LoadCaseParameterHelper.GetLoadCase in
            // SolveInstance.
            pManager[0]!.Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(StringLiterals.Load, StringLiterals.LoadAcronym, StringLiterals.LoadOutputDescription, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            LoadCase loadCase = LoadCaseParameterHelper.GetLoadCase(da, 0);
            // Starts at zero, the same as the registered default of the vector input.
            Vector3d areaLoad = Vector3d.Zero;
            da.GetData(1, ref areaLoad);

            Load load = new AreaVectorLoad(loadCase, new Vector3(areaLoad.X, areaLoad.Y, areaLoad.Z));

            da.SetData(0, new GH_Load(load));
        }
    }
}
