using System.Drawing;
using Valdelio.Grasshopper.Helpers;

namespace Valdelio.Grasshopper.Properties
{
    /// <summary>Component icons read from the assembly's embedded images; a blank icon where none is embedded.</summary>
    internal static partial class Resources
    {
        internal static Bitmap AnalyticalModel => ResourceBitmaps.LoadBitmap("AnalyticalModel.png") ?? new Bitmap(24, 24);

        internal static Bitmap OptimizeStiffness => ResourceBitmaps.LoadBitmap("OptimizeStiffness.png") ?? new Bitmap(24, 24);
    }
}
