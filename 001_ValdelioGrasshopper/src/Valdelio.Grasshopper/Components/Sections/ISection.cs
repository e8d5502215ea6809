/*
 * Grasshopper component that builds an I-section from a height, a top width, two thickness values
 * and optional bottom-side values, and publishes it through the base-class outputs. Leaving the
 * optional inputs unconnected copies the top values to the bottom, giving a symmetric section.
 */
using System;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Valdelio.Core.Sections;
using Grasshopper.Kernel;
using Localization;

namespace Valdelio.Grasshopper.Components.Sections
{
    public sealed class GH_ISection : GH_SectionComponentBase
    {
        public GH_ISection()
            : base(StringTable.ISectionName(), StringTable.ISectionNickname(), StringTable.ISectionDescription()) { }

        public override Guid ComponentGuid => new Guid(StringTable.ISectionGuid());

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.ISectionIcon());

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(StringTable.TextValue74(), StringTable.TextValue237(), StringTable.StandardNameDescription(), GH_ParamAccess.item, StringTable.LookupString827());
            pManager.AddNumberParameter(StringTable.HeightName(), StringTable.HeightNickname(), StringTable.HeightDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.TopFlangeName(), StringTable.TopFlangeNickname(), StringTable.TopFlangeDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.BottomFlangeName(), StringTable.BottomFlangeNickname(), StringTable.BottomFlangeDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.PlateThicknessName(), StringTable.PlateThicknessNickname(), StringTable.PlateThicknessDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.WebName(), StringTable.WebNickname(), StringTable.WebDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.BottomWidthName(), StringTable.BottomWidthNickname(), StringTable.BottomWidthDescription(), GH_ParamAccess.item);

            // Only inputs 3 and 6 are optional; SolveInstance substitutes top-side values for them
            // when they carry no data.
            pManager[3].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            string name = StringTable.LookupString827();
            double height = 0.0, topWidth = 0.0, bottomWidth = 0.0, webThickness = 0.0, topFlangeThickness = 0.0, bottomFlangeThickness = 0.0;

            da.GetData(0, ref name);
            // Inputs 1, 2, 4 and 5 are required and read with short-circuiting, so the first
            // missing one ends the solve with no outputs set, before the optional inputs are read.
            if (!da.GetData(1, ref height) || !da.GetData(2, ref topWidth) || !da.GetData(4, ref webThickness) || !da.GetData(5, ref topFlangeThickness)) return;
            // For example, with top width 200 and no value at input 3, the bottom width argument
            // also becomes 200.
            if (!da.GetData(3, ref bottomWidth)) bottomWidth = topWidth;
            // Likewise, a missing input 6 makes the bottom flange thickness equal the value read
            // from input 5.
            if (!da.GetData(6, ref bottomFlangeThickness)) bottomFlangeThickness = topFlangeThickness;

            SetSection(da, new ISection(name, height, topWidth, bottomWidth, webThickness, topFlangeThickness, bottomFlangeThickness));
        }
    }
}
