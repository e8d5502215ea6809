/*
 * Grasshopper component that builds an angle cross-section from a standard name and three numeric
 * inputs, then publishes it through the shared SetSection outputs of GH_SectionComponentBase. Only
 * the input list and the construction call are defined here; the five outputs and their order come
 * from the base class.
 */
using System;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Valdelio.Core.Sections;
using Grasshopper.Kernel;
using Localization;

namespace Valdelio.Grasshopper.Components.Sections
{
    public sealed class GH_AngleSection : GH_SectionComponentBase
    {
        public GH_AngleSection()
            : base(StringTable.AngleSectionName(), StringTable.AngleSectionNickname(), StringTable.AngleSectionDescription()) { }

        public override Guid ComponentGuid => new Guid(StringTable.AngleSectionGuid());

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.AngleSectionIcon());

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The name input carries a default, so it still yields a value when left unconnected.
            pManager.AddTextParameter(StringTable.TextValue74(), StringTable.TextValue237(), StringTable.StandardNameDescription(), GH_ParamAccess.item, StringTable.CachedText414());
            pManager.AddNumberParameter(StringTable.AngleHeightName(), StringTable.TextValue332(), StringTable.AngleHeightDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.AngleThicknessName(), StringTable.TextValue335(), StringTable.AngleThicknessDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.CachedText533(), StringTable.CachedText447(), StringTable.EffectiveWidthDescription(), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            string standardName = StringTable.CachedText414();
            double height = 0.0;
            double width = 0.0;
            double thickness = 0.0;

            da.GetData(0, ref standardName);
            // The three numeric inputs are read in index order and the check short-circuits, so
            // the first missing one stops further reads; the method then returns and no outputs
            // are set for this solve.
            if (!da.GetData(1, ref height) || !da.GetData(2, ref width) || !da.GetData(3, ref thickness))
            {
                return;
            }

            SetSection(da, new AngleSection(standardName, height, width, thickness));
        }
    }
}
