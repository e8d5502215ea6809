/*
 * Abstract base for the cross-section components that fixes their category, exposure tier and five
 * shared outputs, and provides SetSection to fill them. Derived classes register their own inputs,
 * build a CrossSection in SolveInstance and pass it to SetSection; a derived class that adds
 * outputs must append them after calling this RegisterOutputParams.
 */
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Types;
using Valdelio.Core.Sections;
using Grasshopper.Kernel;
using Localization;

namespace Valdelio.Grasshopper.Components.Sections
{
    /// <summary>
    /// An abstract base class for creating cross-section Grasshopper components.
    /// </summary>
    public abstract class GH_SectionComponentBase : GH_ValdelioComponent
    {
        protected GH_SectionComponentBase(string name, string nickname, string description)
            : base(name, nickname, description, StringTable.CachedText431()) { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(StringTable.TextValue51(), StringTable.CachedText432(), StringTable.CachedText433(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.TextValue74(), StringTable.TextValue237(), StringTable.CachedText434(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.CachedText435(), StringTable.CachedText392(), StringTable.CachedText436(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.CachedText437(), StringTable.CachedText437(), StringTable.CachedText438(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.CachedText439(), StringTable.CachedText439(), StringTable.CachedText440(), GH_ParamAccess.item);
        }

        /// <summary>
        /// Writes the wrapped section, its standard name, area, Iy and Iz to outputs 0 to 4, so
        /// these indices must stay in step with the registration order above.
        /// </summary>
        protected static void SetSection(IGH_DataAccess da, CrossSection section)
        {
            da.SetData(0, new GH_CrossSection(section));
            da.SetData(1, section.StandardName);
            da.SetData(2, section.Area);
            da.SetData(3, section.Iy);
            da.SetData(4, section.Iz);
        }
    }
}
