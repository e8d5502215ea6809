using System;
using Grasshopper.Kernel;

namespace Valdelio.Grasshopper.Helpers
{
    internal static class PreviewGuard
    {
        public static DateTime GetExpiryDate() => Core.PreviewExpiry.Date;
        public static bool IsPreviewExpired() => Core.PreviewExpiry.Expired;

        /// <summary>Returns true while the preview has not expired; otherwise adds the expiry message
        /// to the component as an error and returns false.</summary>
        public static bool EnsureAvailable(GH_Component component)
        {
            // The component is left untouched while the preview is still valid. A false result
            // means an Error message was added.
            if (!IsPreviewExpired()) return true;
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Core.PreviewExpiry.Message);
            return false;
        }
    }
}
