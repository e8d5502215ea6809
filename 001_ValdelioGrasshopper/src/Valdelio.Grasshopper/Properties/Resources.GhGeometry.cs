using System.Drawing;
using Valdelio.Grasshopper.Helpers;

namespace Valdelio.Grasshopper.Properties
{
    /// <summary>Bitmaps of the plug-in's resources; null where the icon is not embedded, as with <see cref="ResourceBitmaps"/>.</summary>
    internal static partial class Resources
    {
        /// <summary>
        /// This is loaded on each access, and the cache in ResourceBitmaps makes repeat reads
        /// cheap. It is null when no embedded resource ends in this name.
        /// </summary>
        internal static Bitmap? ConnectionCount => ResourceBitmaps.LoadBitmap("connection_count.png");
    }
}
