/*
 * Runs when Grasshopper loads the assembly, ahead of its components, to give the plug-in category
 * its icon and its letter symbol.
 */
using System.Drawing;
using Valdelio.Grasshopper.Helpers;

namespace Valdelio.Grasshopper
{
    public sealed class ValdelioCategoryIcon : global::Grasshopper.Kernel.GH_AssemblyPriority
    {
        public override global::Grasshopper.Kernel.GH_LoadingInstruction PriorityLoad()
        {
            Bitmap? icon = ResourceBitmaps.LoadBitmap("icon_category_valdelio.png");
            // A missing icon resource only skips the icon; the 'C' symbol is registered either way
            // and loading always proceeds.
            if (icon != null)
                global::Grasshopper.Instances.ComponentServer.AddCategoryIcon(ValdelioInfoConstants.CATEGORY, icon);
            global::Grasshopper.Instances.ComponentServer.AddCategorySymbolName(ValdelioInfoConstants.CATEGORY, 'C');
            return global::Grasshopper.Kernel.GH_LoadingInstruction.Proceed;
        }
    }
}
