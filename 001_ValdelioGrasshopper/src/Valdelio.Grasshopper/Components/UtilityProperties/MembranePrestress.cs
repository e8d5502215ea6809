/*
 * Grasshopper component that turns either an isotropic value or three directional components into
 * a MembranePrestress and outputs it as assignment properties. The directional components take
 * priority: the isotropic input is used only when all three are exactly zero, and when everything
 * is zero the prestress is MembranePrestress.None.
 */
using System;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Valdelio.Core.StructuralModels;
using Grasshopper.Kernel;
using Localization;

namespace Valdelio.Grasshopper.Components.UtilityProperties
{
    public sealed class GH_MembranePrestress : GH_ValdelioComponent
    {
        public GH_MembranePrestress()
            : base(StringTable.CachedText417(), StringTable.CachedText418(), StringTable.CachedText419(), StringTable.TextValue287()) { }
        public override Guid ComponentGuid => new Guid(StringTable.CachedText420());
        
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.CachedText421());
        
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter(StringTable.CachedText422(), StringTable.CachedText422(), StringTable.CachedText423(), GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter(StringTable.CachedText424(), StringTable.CachedText424(), StringTable.CachedText425(), GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter(StringTable.CachedText426(), StringTable.CachedText426(), StringTable.CachedText427(), GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter(StringTable.CachedText428(), StringTable.CachedText428(), StringTable.CachedText429(), GH_ParamAccess.item, 0.0);

            // The count of 4 matches the four inputs registered above and must change if an input
            // is added or removed.
            for (int i = 0; i < 4; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(StringTable.TextValue290(), StringTable.TextValue291(), StringTable.CachedText430(), GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess da)
        {
            // Locals start at 0.0 to match the registered defaults.
            double isotropic = 0.0;
            double nx = 0.0;
            double ny = 0.0;
            double nxy = 0.0;

            da.GetData(0, ref isotropic);
            da.GetData(1, ref nx);
            da.GetData(2, ref ny);
            da.GetData(3, ref nxy);

            // Comparisons are exact, so even a tiny nonzero component selects the directional
            // form. For example, isotropic 2 with all components 0 gives Isotropic(2), while
            // isotropic 2 with nx 1 gives MembranePrestress(1, 0, 0) and the 2 is ignored.
            MembranePrestress prestress = (nx != 0.0 || ny != 0.0 || nxy != 0.0)
                ? new MembranePrestress(nx, ny, nxy)
                : (isotropic != 0.0 ? MembranePrestress.Isotropic(isotropic) : MembranePrestress.None);

            da.SetData(0, new GH_AssignmentProperties(new MembranePrestressProperties{ Prestress = prestress }));
        }
    }
}
