// Stand-in for Revit.exe: plays Revit's part for an add-in — no UI and no .rvt reader of Autodesk's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;

namespace RevitStandIn;

/// <summary>
/// Started as "Autodesk/Revit &lt;year&gt;/Revit.exe" (the year comes from that folder's name), it reads every
/// *.addin manifest in the user's and the machine's Addins/&lt;year&gt; folders, loads each external application
/// (Type="Application": Assembly relative to the manifest, FullClassName), calls its OnStartup, raises
/// ApplicationInitialized, runs the commands posted meanwhile (ExitRevit), calls OnShutdown and exits.
/// The stand-in has no interactive session: with nothing posted it ends there too. "/viewer" is accepted.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        string dir = Path.GetDirectoryName(Path.GetFullPath(Assembly.GetEntryAssembly()!.Location))!;
        var year = Regex.Match(Path.GetFileName(dir), @"^Revit (20\d\d)$");
        if (!year.Success)
        {
            Console.Error.WriteLine("Revit (stand-in): the executable must be in a folder named 'Revit <year>', not " + dir);
            return 2;
        }
        Console.WriteLine($"Revit {year.Groups[1].Value} (stand-in){(args.Contains("/viewer") ? " — viewer mode" : "")}");

        var app = new Application(year.Groups[1].Value);
        var controlled = new ControlledApplication(app);
        var ui = new UIControlledApplication(controlled);
        var started = new List<IExternalApplication>();
        foreach (Environment.SpecialFolder root in new[] { Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.CommonApplicationData })
        {
            string addins = Path.Combine(Environment.GetFolderPath(root), "Autodesk", "Revit", "Addins", app.VersionNumber);
            if (!Directory.Exists(addins)) continue;
            foreach (string manifest in Directory.GetFiles(addins, "*.addin").OrderBy(f => f, StringComparer.Ordinal))
                foreach (XElement addin in XDocument.Load(manifest).Root!.Elements("AddIn").Where(a => (string?)a.Attribute("Type") == "Application"))
                {
                    string assembly = Path.Combine(addins, ((string)addin.Element("Assembly")!).Trim().Replace('\\', Path.DirectorySeparatorChar));
                    string type = ((string)addin.Element("FullClassName")!).Trim();
                    try
                    {
                        var external = (IExternalApplication)Assembly.LoadFrom(assembly).CreateInstance(type, false)!;
                        Result r = external.OnStartup(ui);
                        Console.WriteLine($"  {Path.GetFileName(manifest)}: {type} started ({r})");
                        if (r == Result.Succeeded) started.Add(external);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine($"  {Path.GetFileName(manifest)}: {type} could not start: {ex.GetBaseException().Message}");
                    }
                }
        }

        controlled.RaiseApplicationInitialized();
        while (UIApplication.Posted.Count > 0)
            if (UIApplication.Posted.Dequeue().Command == PostableCommand.ExitRevit) break;

        foreach (var doc in app.Documents.Where(d => d.IsOpen)) doc.Close(false);
        foreach (var external in started) external.OnShutdown(ui);
        Console.WriteLine("Revit (stand-in): exit");
        return 0;
    }
}
