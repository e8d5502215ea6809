using System.Linq;
using Valdelio.Core.Materials;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Valdelio.Grasshopper.Types
{
    /// <summary>
    /// Shared, optional "LCA" input for components that take a material: when plugged and
    /// fed LCA Data, the material's embodied-carbon / end-of-life factors are available.
    /// <see cref="Update"/> drives its presence — the input only exists while enabled.
    /// </summary>
    public static class LcaMaterialInputs
    {
        /// <summary>
        /// The input is found by this name alone, both in Present and in Read. Any other input with
        /// the same name would be taken for it.
        /// </summary>
        private const string InputName = "LCA Data";

        public static bool Present(IGH_Component comp)
        {
            return comp.Params.Input.Any(p => p.Name == InputName);
        }

        /// <summary>Adds/removes the optional LCA Data input to match <paramref name="enabled"/>.</summary>
        public static void Update(GH_Component comp, bool enabled)
        {
            bool present = Present(comp);
            // Only acts when the wanted state differs, so repeated calls with the same flag never
            // register a second input.
            if (enabled && !present)
            {
                var param = new Param_GenericObject();
                param.Name = InputName;
                param.NickName = "lca";
                param.Description = "Optional LCA Data (from Create LCA Data) — embodied-carbon and end-of-life factors for the material above.";
                param.Access = GH_ParamAccess.item;
                // Optional, so the component still solves while the input is unconnected.
                param.Optional = true;
                comp.Params.RegisterInputParam(param);
                // Tells Grasshopper the parameter list changed so the component redraws with the
                // new input.
                comp.Params.OnParametersChanged();
            }
            else if (!enabled && present)
            {
                IGH_Param? param = comp.Params.Input.FirstOrDefault(p => p.Name == InputName);
                if (param != null)
                {
                    comp.Params.UnregisterInputParameter(param);
                    comp.Params.OnParametersChanged();
                }
            }
        }

        /// <summary>
        /// The connected LCA data, or null when the input is absent/unconnected or the data
        /// cannot be read as <see cref="GH_LcaData"/>.
        /// </summary>
        public static LcaProperties? Read(GH_Component comp, IGH_DataAccess da)
        {
            // Checked first so data is never requested by name from an input the component lacks.
            if (!Present(comp))
                return null;

            GH_LcaData? data = null;
            // False or null covers an unconnected input and an item that cannot be cast to
            // GH_LcaData.
            if (!da.GetData(InputName, ref data) || data == null)
                return null;

            return data.Value;
        }
    }
}
