/*
 * Holds a single constant that maps UnsetExposure to GH_Exposure.hidden.
 */
using Grasshopper.Kernel;

namespace Valdelio.Grasshopper.Helpers
{
    internal static class GrasshopperDefaults
    {
        public const GH_Exposure UnsetExposure = GH_Exposure.hidden;
    }
}
