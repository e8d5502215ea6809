using System.Diagnostics;
using System.Runtime.InteropServices;
using Xunit;

namespace Valdelio.Tests.Revit;

/// <summary>
/// Lays out a folder as the Converter and the stand-in Revit.exe find it under Mono: "Autodesk/Revit 2024/Revit.exe"
/// (relative to the current folder) and the add-in's manifest with its build in "config/Autodesk/Revit/Addins/2024"
/// (XDG_CONFIG_HOME = "config"), plus a small stand-in model in "model/Tower.rvt".
/// </summary>
internal static class StandInRevit
{
    // Rhino3dm's native library loads on x64 only (on arm64 Debian 12 it needs a newer glibc).
    public static bool Rhino3dmLoads => RuntimeInformation.ProcessArchitecture == Architecture.X64;

    // Feet. Two walls (the second without a type), a sloped beam, a column at a point, a pipe.
    public const string Tower = """
        category OST_Walls Walls
        category OST_StructuralFraming "Structural Framing"
        category OST_StructuralColumns "Structural Columns"
        category OST_PipeCurves Pipes
        element OST_Walls
          line 0 0 0 20 0 0
          box 0 -0.5 0 20 0.5 10
          param Type "Generic 300"
          param Mark "W1"
          param "Base Constraint" "Level 1"
        element OST_Walls
          line 20 0 0 20 15 0
          box 19.5 0 0 20.5 15 10
        element OST_StructuralFraming
          line 0 7.5 10 16 7.5 22
          extrusion 0.3 7 9.6 0.3 8 9.6 -0.3 8 10.4 -0.3 7 10.4 / 16 0 12
          param Type "W12x26"
          param Mark "B1"
        element OST_StructuralColumns
          point 10 7.5 0
          box 9.5 7 0 10.5 8 10
          param Type "C300"
        element OST_PipeCurves
          line 0 3 8 20 3 8
          cylinder 0 3 8 0.25 / 20 0 0
        """;

    /// <summary>The laid-out folder, deleted on Dispose.</summary>
    public sealed class Layout : IDisposable
    {
        /// <summary>
        /// Set by NewRoot. Dispose deletes the whole tree under it.
        /// </summary>
        public string Root = "";
        public void Dispose() => Directory.Delete(Root, true);
    }

    /// <summary>
    /// A new GUID-named root per call keeps runs and leftovers of earlier runs apart. manifest and
    /// addin set to false lay out the two cases in which no Revit runs the add-in.
    /// </summary>
    public static Layout NewRoot(string? model = Tower, bool manifest = true, bool addin = true)
    {
        string bin = AppDomain.CurrentDomain.BaseDirectory;
        string root = Path.Combine(Path.GetTempPath(), "valdelio-revit-" + Guid.NewGuid().ToString("N"));
        string revit = Directory.CreateDirectory(Path.Combine(root, "Autodesk", "Revit 2024")).FullName;
        foreach (string f in new[] { "Revit.exe", "RevitAPI.dll", "RevitAPIUI.dll" }) File.Copy(Path.Combine(bin, f), Path.Combine(revit, f));
        // Revit.exe is started directly as a program, not through a shell, so it needs the execute
        // bit.
        Process.Start("chmod", $"+x \"{Path.Combine(revit, "Revit.exe")}\"")!.WaitForExit();

        // Creates ".../2024/Valdelio" and keeps its parent. The manifest goes in "2024", the build
        // in "Valdelio".
        string addins = Directory.CreateDirectory(Path.Combine(root, "config", "Autodesk", "Revit", "Addins", "2024", "Valdelio")).Parent!.FullName;
        if (manifest) File.Copy(Path.Combine(bin, "Valdelio.addin"), Path.Combine(addins, "Valdelio.addin"));
        if (addin)
            foreach (string f in new[] { "Valdelio.Revit.dll", "Rhino3dm.dll", "librhino3dm_native.so" })
                File.Copy(Path.Combine(bin, f), Path.Combine(addins, "Valdelio", f));

        // The model folder always exists, so an output can be written there even when the model is
        // left out.
        Directory.CreateDirectory(Path.Combine(root, "model"));
        if (model != null) File.WriteAllText(Path.Combine(root, "model", "Tower.rvt"), model);
        return new Layout { Root = root };
    }

    /// <summary>Starts the stand-in Revit as the Converter does, with VALDELIO_JOB; returns the result file's text.</summary>
    public static string? Run(string root, string jobPath)
    {
        var psi = new ProcessStartInfo(Path.Combine(root, "Autodesk", "Revit 2024", "Revit.exe"), "/viewer") { UseShellExecute = false, RedirectStandardOutput = true };
        psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(root, "config");
        psi.EnvironmentVariables["VALDELIO_JOB"] = jobPath;
        using var p = Process.Start(psi)!;
        // Standard output is drained before waiting, so a full pipe cannot stall the child and
        // trip the 120 s limit.
        p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(120_000), "Revit (stand-in) did not exit");
        // Null when Revit ended without writing a result.
        return File.Exists(jobPath + ".result") ? File.ReadAllText(jobPath + ".result") : null;
    }
}
