/*
 * Reports the plugin's identity inside a Grasshopper definition. Each solve reads the version from
 * this assembly's metadata and shows it in the component's message. The same version string goes
 * to the text outputs, along with a composed about block, the website and the sales address. The
 * output indexes captured during parameter registration are the ones SolveInstance later writes
 * to, so registration must run first. The context menu adds three entries, and each one hands a
 * StringTable string to the operating shell.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Grasshopper.Kernel;
using Localization;
using SystemDrawing = System.Drawing;
using WinForms = System.Windows.Forms;

namespace Valdelio.Grasshopper.Components.General;

/// <summary>
/// About/info card for the plugin. Solving it emits a formatted plain-text block with the
/// version and expiry date, plus the version, website and e-mail as separate outputs.
/// The right-click menu opens the website and the contact addresses.
/// </summary>
public sealed class GH_Info : GH_ValdelioComponent
{
    /// <summary>
    /// Output slots returned by the parameter manager. SolveInstance writes through these rather
    /// than through fixed positions, so reordering the registrations stays consistent.
    /// </summary>
    private int _aboutOutIndex;
    private int _versionOutIndex;
    private int _websiteOutIndex;
    private int _emailsOutIndex;

    public GH_Info()
        : base(StringTable.AboutName(),
               StringTable.LookupString826(),
               StringTable.AboutDescription(),
               StringTable.ValdelioCategory())
    {
    }

    /// <summary>
    /// A new Guid is parsed from the table string on every access. It must stay constant, because
    /// Grasshopper matches saved definitions to components by this value.
    /// </summary>
    public override Guid ComponentGuid => new(StringTable.AboutGuid());
    protected override SystemDrawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.TextValue0());

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // No inputs.
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        _aboutOutIndex   = pManager.AddTextParameter(StringTable.LookupString826(),
                                                     StringTable.LookupString827(),
                                                     StringTable.AboutOutDescription(),
                                                     GH_ParamAccess.item);
        _versionOutIndex = pManager.AddTextParameter(StringTable.VersionOutputName(),
                                                     StringTable.CachedText383(),
                                                     StringTable.AboutVersionOutDescription(),
                                                     GH_ParamAccess.item);
        _websiteOutIndex = pManager.AddTextParameter(StringTable.WebsiteOutputName(),
                                                     StringTable.CachedText580(),
                                                     StringTable.AboutWebsiteOutDescription(),
                                                     GH_ParamAccess.item);
        _emailsOutIndex  = pManager.AddTextParameter(StringTable.EmailsOutputName(),
                                                     StringTable.CachedText353(),
                                                     StringTable.AboutEmailsOutDescription(),
                                                     GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        string version = ReadVersion();

        // Message is drawn beneath the component on the canvas, so the version is visible without
        // connecting any output.
        Message = StringTable.MessagePrefix() + version;

        da.SetData(_aboutOutIndex,   FormattedAboutString(version));
        da.SetData(_versionOutIndex, version);
        da.SetData(_websiteOutIndex, StringTable.AboutWebsite());
        // The emails output carries only the sales address. The two addresses offered in the menu
        // come from other table entries.
        da.SetData(_emailsOutIndex,  StringTable.AboutSalesEmail());
    }

    /// <summary>
    /// The pieces are joined with no separators, so any spacing or line breaks must already be
    /// inside the table strings. The expiry date is fetched and formatted anew on every solve.
    /// </summary>
    private static string FormattedAboutString(string version)
    {
        return string.Concat(
            StringTable.AboutHeader(),
            version,
            StringTable.AboutVersionSuffix(),
            StringTable.AboutExpiryPrefix() + PreviewGuard.GetExpiryDate().ToString(StringTable.AboutExpiryFormat()) + StringTable.AboutExpirySuffix(),
            StringTable.AboutFooter());
    }

    private string ReadVersion()
    {
        // Prefer the informational version.
        var assembly  = GetType().Assembly;
        // GetType() resolves to GH_Info, so this reads the attribute of the assembly that defines
        // this component, not that of Grasshopper or of the caller.
        var infoAttr  = Attribute.GetCustomAttribute(assembly, typeof(AssemblyInformationalVersionAttribute))
                        as AssemblyInformationalVersionAttribute;

        var info = infoAttr?.InformationalVersion;
        // An absent attribute and a blank or whitespace-only value take the same fallback path.
        if (string.IsNullOrWhiteSpace(info))
        {
            // Fallback: assembly version.
            return assembly.GetName().Version?.ToString() ?? StringTable.FallbackVersion();
        }

        // Strip any build metadata after '+'.
        int plus = info.IndexOf('+');
        // For example, "2.1.0+5f3a" gives "2.1.0". Because the test is plus > 0, a string that
        // starts with '+' is returned whole rather than as an empty version.
        return plus > 0 ? info[..plus] : info;
    }

    public override void AppendAdditionalMenuItems(WinForms::ToolStripDropDown menu)
    {
        // The base items come first, so the standard entries stay at the top and the three links
        // follow a separator.
        base.AppendAdditionalMenuItems(menu);

        GH_DocumentObject.Menu_AppendSeparator(menu);
        // Each lambda evaluates its StringTable call when the item is clicked, not when the menu
        // is built.
        GH_DocumentObject.Menu_AppendItem(menu, StringTable.WebsiteMenuItem(),
            (s, a) => OpenInBrowser(StringTable.AboutWebsite()));
        GH_DocumentObject.Menu_AppendItem(menu, StringTable.EmailMenuItem(),
            (s, a) => OpenInBrowser(StringTable.StringAt2187()));
        GH_DocumentObject.Menu_AppendItem(menu, StringTable.SupportEmailMenuItem(),
            (s, a) => OpenInBrowser(StringTable.StringAt2188()));
    }

    private static void OpenInBrowser(string url)
    {
        // Every exception is caught, including one raised when no handler is registered for the
        // target. A failed click therefore shows the user nothing at all.
        try
        {
            // UseShellExecute required on .NET Core/5+ for http(s) URLs.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch
        {
            // Silently ignore — opening a browser is a side-effect, not critical.
        }
    }
}
