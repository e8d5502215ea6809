/*
 * Grasshopper component that wraps a single level name in LevelProperties and outputs it as
 * assignment properties.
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
    public sealed class GH_LevelProperties : GH_ValdelioComponent
    {
        public GH_LevelProperties()
            : base(StringTable.CachedText409(), StringTable.CachedText410(), StringTable.CachedText411(), StringTable.TextValue287()) { }
        public override Guid ComponentGuid => new Guid(StringTable.CachedText412());
        
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.CachedText413());

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The input carries a default, so the component produces output even when nothing is
            // connected.
            pManager.AddTextParameter(StringTable.CachedText410(), StringTable.CachedText414(), StringTable.CachedText415(), GH_ParamAccess.item, StringTable.TextValue62());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(StringTable.TextValue290(), StringTable.TextValue291(), StringTable.CachedText416(), GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess da)
        {
            // Starts empty and is overwritten by the input's value; no validation is applied, so
            // whatever text arrives is passed through as the level.
            string level = string.Empty;
            da.GetData(0, ref level);

            // A new properties object is created on every solve.
            da.SetData(0, new GH_AssignmentProperties(new LevelProperties(level)));
        }
    }
}
