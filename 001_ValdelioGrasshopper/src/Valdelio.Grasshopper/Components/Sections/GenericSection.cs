/*
 * Grasshopper component that accepts any input that GH_CrossSection.TryRead can turn into a
 * cross-section and republishes it through the base-class outputs, plus one extra text output. On
 * failure the read message is written to that extra output and raised as an error; when no message
 * is given, a generic error is raised instead.
 */
using System;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using Localization;

namespace Valdelio.Grasshopper.Components.Sections
{
    /// <summary>
    /// Generic section component that outputs a CrossSection from an existing CrossSection
    /// Provides a consistent input/output interface for all section types
    /// </summary>
    public sealed class GH_GenericSection : GH_SectionComponentBase
    {
        /// <summary>
        /// Index 5 is the text output added after the five outputs registered by the base class.
        /// </summary>
        private const int NameOutputIndex = 5;

        public GH_GenericSection()
            : base(StringTable.TextValue51(), StringTable.CachedText432(), StringTable.GenericSectionDescription()) { }

        public override Guid ComponentGuid => new Guid(StringTable.GenericSectionGuid());

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.SectionIcon());

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(StringTable.GenericSectionInputName(), StringTable.CachedText685(), StringTable.GenericSectionInputDescription(), GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Called first so the base outputs keep indices 0 to 4 and the added text output lands
            // at NameOutputIndex.
            base.RegisterOutputParams(pManager);
            pManager.AddTextParameter(StringTable.GenericSectionNameOutput(), StringTable.TextValue75(), StringTable.GenericSectionNameDescription(), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            if (GH_CrossSection.TryRead(da, 0, out var section, out var message))
            {
                // On success the extra text output at index 5 is not written.
                SetSection(da, section.Value);
                return;
            }

            if (!string.IsNullOrEmpty(message))
            {
                da.SetData(NameOutputIndex, message);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
                return;
            }

            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.GenericSectionUnableToCreate());
        }
    }
}
