/*
 * Grasshopper component that builds a shell section from a name, a list of thicknesses and an
 * optional id, and outputs it wrapped for the canvas. It derives directly from
 * GH_ValdelioComponent rather than the cross-section base, so it has a single output and none of
 * the area or inertia outputs.
 */
using System;
using System.Collections.Generic;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Core.Sections;
using Grasshopper.Kernel;
using Localization;

namespace Valdelio.Grasshopper.Components.Sections
{
    public sealed class GH_ShellSection : GH_ValdelioComponent
    {
        public GH_ShellSection()
            : base(StringTable.TextValue58(), StringTable.CachedText441(), StringTable.CachedText442(), StringTable.CachedText431()) { }

        public override Guid ComponentGuid => new Guid(StringTable.CachedText443());

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.CachedText444());
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(StringTable.TextValue74(), StringTable.TextValue237(), StringTable.CachedText445(), GH_ParamAccess.item, StringTable.TextValue61());

            pManager.AddNumberParameter(StringTable.CachedText446(), StringTable.CachedText447(), StringTable.CachedText448(), GH_ParamAccess.list);

            // Optional id
            pManager.AddTextParameter(StringTable.TextValue96(), StringTable.TextValue96(), StringTable.CachedText449(), GH_ParamAccess.item, StringTable.TextValue62());
            // Only the id is optional; the thickness list at index 1 is required.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(StringTable.TextValue51(), StringTable.CachedText432(), StringTable.CachedText450(), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            string name = StringTable.TextValue61();
            string id = string.Empty;
            var thicknesses = new List<double>();

            da.GetData(0, ref name);
            // An unread or empty thickness list is an error and stops the solve with nothing
            // output.
            if (!da.GetDataList(1, thicknesses) || thicknesses.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.CachedText451());
                return;
            }

            da.GetData(2, ref id);

            // A single thickness only raises a remark; the section is still built from that one
            // value.
            if (thicknesses.Count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, StringTable.CachedText452());
            }

            var section = new ShellSection(thicknesses, name, id: id);
            // Qualified with Types because inside this class the bare name GH_ShellSection refers
            // to the component itself, not the wrapper type.
            da.SetData(0, new Types.GH_ShellSection(section));
        }
    }
}
