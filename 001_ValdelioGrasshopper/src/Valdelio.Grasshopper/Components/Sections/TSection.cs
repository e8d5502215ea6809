/*
 * Grasshopper component that builds a T-section from a name, a height, a width and two thickness
 * values, and publishes it through the base-class outputs. All four numbers are required and none
 * has a fallback, unlike the I-section component.
 */
using System;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Valdelio.Core.Sections;
using Grasshopper.Kernel;
using Localization;

namespace Valdelio.Grasshopper.Components.Sections
{
    public sealed class GH_TSection : GH_SectionComponentBase
    {
        public GH_TSection()
            : base(StringTable.TSectionName(), StringTable.TSectionNickname(), StringTable.TSectionDescription()) { }

        public override Guid ComponentGuid => new Guid(StringTable.TSectionGuid());

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.TSectionIcon());

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The name input has a default, so it is the only input that still yields a value when
            // left unconnected.
            pManager.AddTextParameter(StringTable.TextValue74(), StringTable.TextValue237(), StringTable.StandardNameDescription(), GH_ParamAccess.item, StringTable.CachedText401());
            pManager.AddNumberParameter(StringTable.HeightName(), StringTable.HeightNickname(), StringTable.HeightDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.WidthName(), StringTable.CachedText459(), StringTable.TSectionWidthDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.PlateThicknessName(), StringTable.PlateThicknessNickname(), StringTable.PlateThicknessDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.SecondThicknessName(), StringTable.SecondThicknessNickname(), StringTable.TSectionWebDescription(), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            string name = StringTable.CachedText401();
            double height = 0.0, width = 0.0, webThickness = 0.0, flangeThickness = 0.0;

            da.GetData(0, ref name);
            // Inputs are read in index order with short-circuiting; index 3 feeds the web
            // thickness argument and index 4 the flange thickness argument, and any missing value
            // ends the solve with no outputs set.
            if (!da.GetData(1, ref height) || !da.GetData(2, ref width) || !da.GetData(3, ref webThickness) || !da.GetData(4, ref flangeThickness)) return;

            SetSection(da, new TSection(name, height, width, webThickness, flangeThickness));
        }
    }
}
