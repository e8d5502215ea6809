/*
 * Supplies the plug-in metadata that Grasshopper shows for this assembly, taking names, id and
 * version text from ValdelioInfoConstants.
 */
using System;
using System.Drawing;
using Valdelio.Grasshopper.Helpers;
using Grasshopper.Kernel;

namespace Valdelio.Grasshopper
{
    public sealed class ValdelioGrasshopperInfo : GH_AssemblyInfo
    {
        public override string Name => ValdelioInfoConstants.CATEGORY;

        /// <summary>
        /// Goes through the ResourceBitmaps cache, so repeated reads return the same instance, or
        /// null if the icon is absent.
        /// </summary>
        public override Bitmap? Icon => ResourceBitmaps.LoadBitmap("icon_category_valdelio.png");

        public override string Description => ValdelioInfoConstants.DESCRIPTION;
        public override Guid Id => new Guid(ValdelioInfoConstants.GUID);
        public override string AuthorName => ValdelioInfoConstants.AUTHOR;
        public override string AuthorContact => ValdelioInfoConstants.CONTACT;
        public override string Version => ValdelioInfoConstants.VERSION_STRING;
        /// <summary>
        /// Read from the assembly's own version metadata, separate from the Version string above.
        /// </summary>
        public override string AssemblyVersion => GetType().Assembly.GetName().Version!.ToString();
    }
}
