/*
 * Component that turns an optional load case and a single pressure number into an AreaPressureLoad
 * and outputs it wrapped as a GH_Load. Inputs are addressed by position: slot 0 is the load case
 * and slot 1 is the pressure, which defaults to 0.
 */
using Grasshopper.Kernel;
using Valdelio.Core.Loads;
using Valdelio.Grasshopper.Types;
using Valdelio.Grasshopper.Utils;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Components.ComponentUI;

namespace Valdelio.Grasshopper.Components.Loads
{
    public sealed class GH_AreaPressureLoad : GH_ValdelioComponent
    {
        public GH_AreaPressureLoad() : base(StringLiterals.AreaPressureLoad, StringLiterals.AreaPressureLoadAcronym, StringLiterals.AreaPressureLoadDescription, GH_ComponentCategories.Loads) { }

        public override Guid ComponentGuid => new("FB0CCC55-A29C-4D39-B6B9-2AB9EFC3C395");

        protected override System.Drawing.Bitmap? Icon => ResourceBitmaps.LoadBitmap(StringLiterals.AreaPressureLoadIconName) ?? ResourceBitmaps.LoadBitmap(StringLiterals.GH_ValdelioComponentIconName);
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(StringLiterals.LoadCase, StringLiterals.LoadCaseAcronym, StringLiterals.LoadCaseInputDescription, GH_ParamAccess.item);
            pManager.AddNumberParameter(StringLiterals.AreaPressureLoad, StringLiterals.AreaPressureLoadAcronym, StringLiterals.AreaPressureLoadInputDescription, GH_ParamAccess.item, 0.0);
            // Only the load case input is optional; the pressure input carries a registered
            // default of 0 instead.
            pManager[0]!.Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(StringLiterals.Load, StringLiterals.LoadAcronym, StringLiterals.LoadOutputDescription, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            LoadCase loadCase = LoadCaseParameterHelper.GetLoadCase(da, 0);
            double pressure = 0.0;
            // The starting value of 0 mirrors the registered default of the pressure input.
            da.GetData(1, ref pressure);

            Load load = new AreaPressureLoad(loadCase, pressure);

            // Output slot 0 is the only output and holds the wrapped load.
            da.SetData(0, new GH_Load(load));
        }
    }
}
