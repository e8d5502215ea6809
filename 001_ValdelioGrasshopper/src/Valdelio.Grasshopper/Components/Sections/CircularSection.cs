/*
 * Grasshopper component that builds a circular section from a diameter and an optional wall
 * thickness, choosing a solid circle when the thickness is zero or negative and a hollow circle
 * otherwise, and publishes it through the base-class outputs.
 */
using System;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Valdelio.Core.Sections;
using Grasshopper.Kernel;
using Localization;

namespace Valdelio.Grasshopper.Components.Sections
{
    public sealed class GH_CircularSection : GH_SectionComponentBase
    {
        public GH_CircularSection()
            : base(StringTable.CircularSectionName(), StringTable.CircularSectionNickname(), StringTable.CircularSectionDescription()) { }

        public override Guid ComponentGuid => new Guid(StringTable.CircularSectionGuid());

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.CircularSectionIcon());

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(StringTable.TextValue74(), StringTable.TextValue237(), StringTable.StandardNameDescription(), GH_ParamAccess.item, StringTable.CircularSectionDefaultName());
            pManager.AddNumberParameter(StringTable.DiameterName(), StringTable.CachedText685(), StringTable.DiameterDescription(), GH_ParamAccess.item);
            // Defaults to 0.0, so an unconnected thickness input yields a solid circle.
            pManager.AddNumberParameter(StringTable.CachedText533(), StringTable.CachedText447(), StringTable.WallThicknessDescription(), GH_ParamAccess.item, 0.0);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            string name = StringTable.CircularSectionDefaultName();
            double diameter = 0.0;
            double wallThickness = 0.0;

            da.GetData(0, ref name);
            // The diameter is the only required number; if it is missing the solve returns with no
            // outputs set.
            if (!da.GetData(1, ref diameter)) return;
            da.GetData(2, ref wallThickness);

            // For example, diameter 100 with thickness 0 or -5 gives a solid circle, while
            // thickness 5 gives a hollow circle.
            if (wallThickness <= 0.0)
            {
                SetSection(da, new SolidCircleSection(name, diameter));
                return;
            }

            SetSection(da, new HollowCircleSection(name, diameter, wallThickness));
        }
    }
}
