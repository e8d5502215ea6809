/*
 * Grasshopper component that collects frame stiffness modifier factors into a
 * StiffnessModifierProperties object and outputs it as assignment properties. A static table
 * drives both the input registration and the solve: each entry becomes one optional number input
 * defaulting to 1.0, and in SolveInstance the entry at the same index supplies the dictionary key
 * for that input's value. Only factors that differ from 1.0 are stored.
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
    public sealed class GH_FrameStiffnessModifiers : GH_ValdelioComponent
    {
        /// <summary>
        /// Order matters: the array position is the input index used in SolveInstance, so
        /// reordering or inserting entries shifts which input each key reads; in each entry the key
        /// is the same string as the nickname.
        /// </summary>
        private static readonly (string Name, string Nickname, string Description, string ModifierKey)[] ModifierSpecs =
        {
            (StringTable.CachedText391(), StringTable.CachedText392(), StringTable.CachedText393(), StringTable.CachedText392()),
            (StringTable.CachedText394(), StringTable.CachedText395(), StringTable.CachedText396(), StringTable.CachedText395()),
            (StringTable.CachedText397(), StringTable.CachedText398(), StringTable.CachedText399(), StringTable.CachedText398()),
            (StringTable.CachedText400(), StringTable.CachedText401(), StringTable.CachedText402(), StringTable.CachedText401()),
            (StringTable.CachedText403(), StringTable.CachedText404(), StringTable.CachedText405(), StringTable.CachedText404()),
            (StringTable.CachedText406(), StringTable.CachedText407(), StringTable.CachedText408(), StringTable.CachedText407()),
            (StringTable.TextValue317(), StringTable.TextValue317(), StringTable.TextValue318(), StringTable.TextValue317()),
            (StringTable.TextValue319(), StringTable.TextValue319(), StringTable.TextValue320(), StringTable.TextValue319())
        };

        public GH_FrameStiffnessModifiers()
            : base(StringTable.CachedText386(), StringTable.CachedText387(), StringTable.CachedText388(), StringTable.TextValue287()) { }

        public override Guid ComponentGuid => new Guid(StringTable.CachedText389());

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.CachedText390());

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            foreach (var spec in ModifierSpecs)
            {
                // The returned index is used rather than a separate counter, so the Optional flag
                // lands on the parameter just added.
                int index = pManager.AddNumberParameter(spec.Name, spec.Nickname, spec.Description, GH_ParamAccess.item, 1.0);
                pManager[index].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(StringTable.TextValue290(), StringTable.TextValue291(), StringTable.TextValue292(), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            var properties = new StiffnessModifierProperties();
            for (int i = 0; i < ModifierSpecs.Length; i++)
            {
                var (_, _, _, modifierKey) = ModifierSpecs[i];
                double value = 1.0;
                da.GetData(i, ref value);
                // Values within 1e-9 of 1.0 are treated as unmodified and left out of Factors; for
                // example, inputs of 1.0 and 0.5 store only the second entry's key, with 0.5.
                if (Math.Abs(value - 1.0) > 1e-9)
                {
                    properties.Factors[modifierKey] = value;
                }
            }

            da.SetData(0, new GH_AssignmentProperties(properties));
        }
    }
}
