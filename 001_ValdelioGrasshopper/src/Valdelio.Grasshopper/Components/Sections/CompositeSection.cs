/*
 * Grasshopper component that assembles a composite cross-section from a list of existing sections,
 * each placed with its own Y offset, Z offset and rotation taken from three parallel, optional
 * number lists. Items are matched to list entries by position, and GetValueAtIndex fills in
 * entries when a list is shorter or empty. Null section items are reported and skipped, and the
 * composite is built only when at least one valid placement remains.
 */
using System;
using System.Collections.Generic;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Valdelio.Core.Sections;
using Grasshopper.Kernel;
using Localization;

namespace Valdelio.Grasshopper.Components.Sections
{
    /// <summary>
    /// Composite section composed of multiple cross-sections with local offsets.
    /// </summary>
    public sealed class GH_CompositeSection : GH_SectionComponentBase
    {
        public GH_CompositeSection()
            : base(StringTable.CompositeSectionName(), StringTable.CompositeSectionNickname(), StringTable.CompositeSectionDescription()) { }

        public override Guid ComponentGuid => new Guid(StringTable.CompositeSectionGuid());

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.CompositeSectionIcon())
            ?? ResourceBitmaps.LoadBitmap(StringTable.SectionIcon());

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(StringTable.TextValue74(), StringTable.TextValue237(), StringTable.StandardNameDescription(), GH_ParamAccess.item, StringTable.CompositeSectionDefaultName());
            pManager.AddGenericParameter(StringTable.LookupString796(), StringTable.CachedText432(), StringTable.SectionItemDescription(), GH_ParamAccess.list);
            pManager.AddNumberParameter(StringTable.LocalYName(), StringTable.TextValue268(), StringTable.LocalYDescription(), GH_ParamAccess.list);
            pManager.AddNumberParameter(StringTable.LocalZName(), StringTable.TextValue269(), StringTable.LocalZDescription(), GH_ParamAccess.list);
            pManager.AddNumberParameter(StringTable.CachedText470(), StringTable.CachedText471(), StringTable.RotationDescription(), GH_ParamAccess.list);

            // Indices 2 to 4 are the Y, Z and rotation lists, so they may be left unconnected;
            // they are then read as empty lists and every placement gets 0.0 for that value.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            string standardName = StringTable.CompositeSectionDefaultName();
            var sections = new List<GH_CrossSection>();
            var offsetsY = new List<double>();
            var offsetsZ = new List<double>();
            var rotations = new List<double>();

            da.GetData(0, ref standardName);

            // A missing or empty section list is an error because there is nothing to place.
            if (!da.GetDataList(1, sections) || sections.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.CompositeSectionMissingSections());
                return;
            }

            da.GetDataList(2, offsetsY);
            da.GetDataList(3, offsetsZ);
            da.GetDataList(4, rotations);

            var placements = new List<SectionPlacement>(sections.Count);
            // The loop index i is the position in the input list, including skipped null items, so
            // offsets stay aligned with each section's input position rather than with the count
            // of valid placements.
            for (int i = 0; i < sections.Count; i++)
            {
                var nestedSection = sections[i]?.Value;
                if (nestedSection == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{StringTable.InvalidSectionItemPrefix()}{i}{StringTable.InvalidSectionItemSuffix()}");
                    continue;
                }

                double offsetY = GetValueAtIndex(offsetsY, i);
                double offsetZ = GetValueAtIndex(offsetsZ, i);
                double rotation = GetValueAtIndex(rotations, i);

                placements.Add(new SectionPlacement(nestedSection, offsetY, offsetZ, rotation));
            }

            // Reached when every item was null; no composite is produced.
            if (placements.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.CompositeSectionNoValidSections());
                return;
            }

            SetSection(da, new CompositeSection(standardName, placements));
        }

        /// <summary>
        /// Returns the value for the section at index, 0.0 when the list is null or empty, and the
        /// list's last value when index runs past its end; for example, values [0, 50] with three
        /// sections give offsets 0, 50 and 50.
        /// </summary>
        private static double GetValueAtIndex(IReadOnlyList<double> values, int index)
        {
            if (values == null || values.Count == 0)
            {
                return 0.0;
            }

            if (index < values.Count)
            {
                return values[index];
            }

            // Repeat last value when fewer entries than sections
            return values[values.Count - 1];
        }
    }
}
