using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Valdelio.Revit;

/// <summary>
/// The export the Converter hands to the add-in running in Revit: a text file of "Key=Value" lines
/// (lists comma-separated, one "Attributes.&lt;source&gt;" line per source).
/// </summary>
public sealed class ExportJob
{
    public string RevitPath { get; set; } = "";
    public string OutputPath { get; set; } = "";
    public ExportOptions Options { get; set; } = new();

    public void Save(string path)
    {
        var lines = new List<string>
        {
            "RevitPath=" + RevitPath,
            "OutputPath=" + OutputPath,
            "Sources=" + string.Join(",", Options.Sources),
            "Categories=" + string.Join(",", Options.Categories),
            "Hierarchy=" + string.Join(",", Options.Hierarchy),
            "RandomLayerColors=" + Options.RandomLayerColors,
        };
        foreach (var kv in Options.Attributes)
            lines.Add("Attributes." + kv.Key + "=" + string.Join(",", kv.Value));
        File.WriteAllLines(path, lines);
    }

    public static ExportJob Load(string path)
    {
        var job = new ExportJob();
        ExportOptions o = job.Options;
        o.Attributes.Clear();
        foreach (string line in File.ReadAllLines(path))
        {
            int eq = line.IndexOf('=');
            if (eq < 0) continue;
            string key = line.Substring(0, eq), value = line.Substring(eq + 1);
            switch (key)
            {
                case "RevitPath": job.RevitPath = value; break;
                case "OutputPath": job.OutputPath = value; break;
                case "Sources": o.Sources = new HashSet<GeometrySource>(List<GeometrySource>(value)); break;
                case "Categories": o.Categories = List<ExportCategory>(value); break;
                case "Hierarchy": o.Hierarchy = List<Field>(value); break;
                case "RandomLayerColors": o.RandomLayerColors = bool.Parse(value); break;
                default:
                    if (key.StartsWith("Attributes."))
                        o.Attributes[(GeometrySource)Enum.Parse(typeof(GeometrySource), key.Substring("Attributes.".Length))] = List<Field>(value);
                    break;
            }
        }
        return job;
    }

    private static List<T> List<T>(string value) =>
        value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => (T)Enum.Parse(typeof(T), s.Trim())).ToList();
}
