// Stand-in for Grasshopper's application services (Instances, GH_ComponentServer, GH_AssemblyInfo, GH_AssemblyPriority).
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    /// <summary>
    /// Holds one shared component server and the active canvas. The server stores category icons
    /// and symbols under case-insensitive names and gives null or '\0' for unknown categories, and
    /// RedrawCanvas refreshes the active canvas only when one is set.
    /// </summary>
    public static class Instances
    {
        private static readonly GH_ComponentServer _componentServer = new GH_ComponentServer();

        public static GH_ComponentServer ComponentServer => _componentServer;

        /// <summary>The canvas the user works on; null when no editor is open.</summary>
        public static GH_Canvas ActiveCanvas { get; set; }

        public static void RedrawCanvas()
        {
            ActiveCanvas?.Refresh();
        }
    }
}

namespace Grasshopper.Kernel
{
    public enum GH_LoadingInstruction
    {
        Proceed,
        Abort
    }

    /// <summary>Describes a plug-in assembly to the host.</summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => string.Empty;
        public virtual Bitmap Icon => null;
        public virtual string Description => string.Empty;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => string.Empty;
        public virtual string AuthorContact => string.Empty;
        public virtual string Version => string.Empty;
        public virtual string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }

    /// <summary>Runs once when the host loads the plug-in, before its components are listed.</summary>
    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    /// <summary>The host's registry of component categories.</summary>
    public class GH_ComponentServer
    {
        private readonly Dictionary<string, Bitmap> _icons = new Dictionary<string, Bitmap>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, char> _symbols = new Dictionary<string, char>(StringComparer.OrdinalIgnoreCase);

        public void AddCategoryIcon(string category, Bitmap icon)
        {
            _icons[category] = icon;
        }

        public void AddCategorySymbolName(string category, char symbol)
        {
            _symbols[category] = symbol;
        }

        public Bitmap GetCategoryIcon(string category) => _icons.TryGetValue(category, out var icon) ? icon : null;

        public char GetCategorySymbolName(string category) => _symbols.TryGetValue(category, out var symbol) ? symbol : '\0';
    }
}

namespace Grasshopper.GUI.Base
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Grasshopper.Documentation
{
    internal static class NamespaceAnchor
    {
    }
}
