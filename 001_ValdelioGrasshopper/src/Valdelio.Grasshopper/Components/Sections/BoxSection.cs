/*
 * Grasshopper component that turns a height, a width and up to two wall thicknesses into either a
 * solid or a hollow rectangle section and sends it to the base-class outputs. The wall thickness
 * input decides the shape: a non-positive value gives a solid rectangle and ignores the second
 * thickness, otherwise a hollow rectangle is built.
 */
using System;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Valdelio.Core.Sections;
using Grasshopper.Kernel;
using Localization;

namespace Valdelio.Grasshopper.Components.Sections
{
    public sealed class GH_BoxSection : GH_SectionComponentBase
    {
        public GH_BoxSection()
            : base(StringTable.BoxSectionName(), StringTable.BoxSectionNickname(), StringTable.BoxSectionDescription()) { }

        public override Guid ComponentGuid => new Guid(StringTable.BoxSectionGuid());

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.BoxSectionIcon());

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(StringTable.TextValue74(), StringTable.TextValue237(), StringTable.StandardNameDescription(), GH_ParamAccess.item, StringTable.BoxSectionDefaultName());
            pManager.AddNumberParameter(StringTable.HeightName(), StringTable.HeightNickname(), StringTable.HeightDescription(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.WidthName(), StringTable.CachedText459(), StringTable.BoxWidthDescription(), GH_ParamAccess.item);
            // Both thickness inputs default to 0.0, which is what selects the solid rectangle when
            // nothing is connected.
            pManager.AddNumberParameter(StringTable.PlateThicknessName(), StringTable.PlateThicknessNickname(), StringTable.WallThicknessDescription(), GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter(StringTable.SecondThicknessName(), StringTable.SecondThicknessNickname(), StringTable.SecondThicknessDescription(), GH_ParamAccess.item, 0.0);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            string name = StringTable.BoxSectionDefaultName();
            double height = 0.0;
            double width = 0.0;
            double wallThickness = 0.0;
            double wallThicknessY = 0.0;

            da.GetData(0, ref name);
            // Height and width are the only values that must be present; without either the solve
            // ends with no outputs set.
            if (!da.GetData(1, ref height) || !da.GetData(2, ref width)) return;
            da.GetData(3, ref wallThickness);
            da.GetData(4, ref wallThicknessY);

            if (wallThickness <= 0.0)
            {
                SetSection(da, new SolidRectangleSection(name, height, width));
                return;
            }

            // A non-positive second thickness falls back to the first, so thickness 8 with second
            // thickness 0 builds the hollow rectangle with both thickness arguments equal to 8.
            if (wallThicknessY <= 0.0) wallThicknessY = wallThickness;

            SetSection(da, new HollowRectangleSection(name, height, width, wallThickness, wallThicknessY));
        }
    }
}
