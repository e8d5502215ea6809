/*
 * Loads icons embedded in this assembly as manifest resources and keeps each decoded Bitmap by
 * file name, so every later request for the same name gets back the one instance already built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Valdelio.Grasshopper.Helpers
{
    internal static class ResourceBitmaps
    {
    	private static readonly Assembly _sourceAssembly = typeof(ResourceBitmaps).Assembly;
    	/// <summary>
    	/// Keys ignore case, so "Icon.png" and "icon.png" share one entry; names that found nothing
    	/// are never stored and are searched again on each call.
    	/// </summary>
    	private static readonly Dictionary<string, Bitmap> _cachedIcons = new Dictionary<string, Bitmap>(StringComparer.OrdinalIgnoreCase);

    	public static Bitmap? LoadBitmap(string iconFilename)
    	{
    		Bitmap? result;
    		if (_cachedIcons.TryGetValue(iconFilename, out result))
    		{
    			return result;
    		}
    		// Only the end of each resource name is compared, the icon folder plus the file name,
    		// ignoring case; the first name that matches wins.
    		string resourceSuffix = ValdelioInfoConstants.ICON_FOLDER + iconFilename;
    		foreach (string resourceName in _sourceAssembly.GetManifestResourceNames())
    		{
    			if (resourceName.EndsWith(resourceSuffix, StringComparison.OrdinalIgnoreCase))
    			{
    				using (Stream? manifestResourceStream = _sourceAssembly.GetManifestResourceStream(resourceName))
    				{
    					if (manifestResourceStream == null)
    					{
    						// A matching name whose stream is null ends the search and yields
    						// null.
    						break;
    					}
    					result = new Bitmap(manifestResourceStream);
    					_cachedIcons[iconFilename] = result;
    					return result;
    				}
    			}
    		}
    		return null;
    	}
    }
}
