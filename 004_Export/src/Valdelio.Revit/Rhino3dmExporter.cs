/*
 * Writes reader items into a new millimetre .3dm file. Each item goes on a layer whose path is
 * built from the hierarchy field values under a root named after the document, and selected field
 * values are attached as user strings. Write catches each item's failure so one bad element does
 * not stop the export, counts written and skipped items, and tallies skip reasons by category. It
 * then writes the model and, only if something was skipped, a text log next to it. A failed model
 * write throws IOException before any log is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Curve = Rhino.Geometry.Curve;
using Mesh = Rhino.Geometry.Mesh;

namespace Valdelio.Revit;

/// <summary>
/// Writes the collected items to a .3dm file, one layer per hierarchy path.
/// </summary>
internal static class Rhino3dmExporter
{
    public const string KeyPrefix = "Revit::";

    public struct Result
    {
        public int Written;
        public int Skipped;
        public string? LogPath;          // written when anything was skipped
    }

    public static Result Write(Document doc, ExportOptions options, IReadOnlyList<RevitModelReader.Item> items, string path)
    {
        var file = new File3dm();
        // Millimetres match the scaling applied by RevitToRhino.FeetToMm.
        file.Settings.ModelUnitSystem = Rhino.UnitSystem.Millimeters;

        var tree = new LayerTree(file, Sanitize(Path.GetFileNameWithoutExtension(doc.Title)), options.RandomLayerColors);
        var result = new Result();
        // Keys look like "Walls [Solid] :: reason", and the value is how many items hit that
        // reason.
        var reasons = new Dictionary<string, int>(StringComparer.Ordinal);

        foreach (RevitModelReader.Item it in items)
        {
            try
            {
                string? failure = WriteItem(file, tree, doc, options, it);
                if (failure == null) result.Written++;
                else { result.Skipped++; Bump(reasons, Category(it) + " :: " + failure); }
            }
            catch (Exception ex)
            {
                result.Skipped++;
                // The exception type and the first 160 characters of its message form the reason,
                // so identical failures group together.
                Bump(reasons, Category(it) + " :: " + ex.GetType().Name + ": " + Truncate(ex.Message));
            }
        }

        // The second argument is the .3dm file version to write.
        if (!file.Write(path, 7))
            throw new IOException("Could not write the .3dm file: " + path);

        if (result.Skipped > 0)
            result.LogPath = WriteLog(path, result, reasons);
        return result;
    }

    // Returns null on success, otherwise a short human-readable skip reason.
    private static string? WriteItem(File3dm file, LayerTree tree, Document doc, ExportOptions options, RevitModelReader.Item it)
    {
        if (it.Geometry == null) return "no geometry";

        var path = new List<string>();
        foreach (Field f in options.Hierarchy)
        {
            string? v = ElementInfo.Value(doc, it.Element, it.Source, f);
            path.Add(string.IsNullOrWhiteSpace(v) ? "<none>" : Sanitize(v!));
        }
        int layerIndex = tree.GetOrCreate(path);

        var attr = new ObjectAttributes { LayerIndex = layerIndex };
        if (options.Attributes.TryGetValue(it.Source, out var fields))
        {
            foreach (Field f in fields)
            {
                string? v = ElementInfo.Value(doc, it.Element, it.Source, f);
                if (!string.IsNullOrEmpty(v))
                    attr.SetUserString(KeyPrefix + f.ToString() + Unit(f), v!);
            }
        }

        switch (it.Geometry)
        {
            case Curve c:
                return file.Objects.AddCurve(c, attr) != Guid.Empty ? null : "AddCurve returned empty";

            case Brep b:
                // Rhino brep booleans/checks can throw on imported Revit solids -> fall back to mesh.
                Guid bid;
                // Exceptions from AddBrep are swallowed so the fallback mesh can be tried instead.
                try { bid = file.Objects.AddBrep(b, attr); } catch { bid = Guid.Empty; }
                if (bid != Guid.Empty) return null;
                if (it.FallbackMesh != null && file.Objects.AddMesh(it.FallbackMesh, attr) != Guid.Empty) return null;
                return "AddBrep failed (no mesh fallback)";

            case Mesh m:
                return file.Objects.AddMesh(m, attr) != Guid.Empty ? null : "AddMesh returned empty";
        }
        return "unsupported geometry " + it.Geometry!.GetType().Name;
    }

    private static string Category(RevitModelReader.Item it)
    {
        // Reading the element's category can throw, so a fallback label keeps the skip counting
        // going.
        try { return (it.Element?.Category?.Name ?? "?") + " [" + it.Source + "]"; }
        catch { return "? [" + it.Source + "]"; }
    }

    private static void Bump(Dictionary<string, int> map, string key) =>
        map[key] = map.TryGetValue(key, out var n) ? n + 1 : 1;

    private static string Truncate(string? s) => string.IsNullOrEmpty(s) ? "" : (s!.Length > 160 ? s.Substring(0, 160) : s!);

    /// <summary>
    /// The log sits beside the model as "&lt;model path&gt;.export-log.txt" and lists reasons by
    /// descending count, with the count right-aligned in six characters. Any write failure returns
    /// null and leaves the export result unchanged.
    /// </summary>
    private static string? WriteLog(string modelPath, Result result, Dictionary<string, int> reasons)
    {
        try
        {
            string log = modelPath + ".export-log.txt";
            var lines = new List<string>
            {
                "Valdelio .3dm export log",
                $"Written: {result.Written}   Skipped: {result.Skipped}",
                "",
                "Skipped, by category and reason (count):",
            };
            foreach (var kv in reasons.OrderByDescending(k => k.Value))
                lines.Add($"  {kv.Value,6}  {kv.Key}");
            File.WriteAllText(log, string.Join(System.Environment.NewLine, lines));
            return log;
        }
        catch { return null; }
    }

    /// <summary>
    /// Degrees for slope, and millimetres for the length-like fields; every other field gets no
    /// suffix.
    /// </summary>
    private static string Unit(Field f) => f switch
    {
        Field.Slope => " [deg]",
        Field.Length or Field.Width or Field.Depth or Field.Height or Field.Thickness or Field.Area => " [mm]", // 3D length is feet -> mm
        _ => "",
    };

    private static string Sanitize(string s) => string.IsNullOrWhiteSpace(s) ? "<none>" : s.Replace("::", "-").Trim();
}
