/*
 * Each test writes an ExportJob into a fresh folder laid out by StandInRevit, starts Revit.exe
 * from that folder with the job path, and checks the result text it leaves beside the job. Job
 * builds the layout and saves the job. Each test disposes the layout with using, which deletes the
 * folder. The first two tests read the written .3dm with rhino3dm and are skipped where its native
 * library cannot load. The third checks a failed run and then a rerun of the same job.
 */
extern alias rhino3dm;
using rhino3dm::Rhino.FileIO;
using Valdelio.Revit;
using Xunit;

namespace Valdelio.Tests.Revit;

/// <summary>The add-in run by the stand-in Revit through its manifest and VALDELIO_JOB, as the Converter runs it.</summary>
public class AddinTests
{
    /// <summary>
    /// The model defaults to the Tower text; null leaves model/Tower.rvt unwritten. Both the input
    /// and the output paths lie in root/model.
    /// </summary>
    private static (StandInRevit.Layout layout, string root, string job) Job(ExportOptions options, string? model = StandInRevit.Tower)
    {
        var layout = StandInRevit.NewRoot(model);
        string root = layout.Root, job = Path.Combine(root, "job.cocojob");
        new ExportJob { RevitPath = Path.Combine(root, "model", "Tower.rvt"), OutputPath = Path.Combine(root, "model", "Tower.3dm"), Options = options }.Save(job);
        return (layout, root, job);
    }

    [SkippableFact]
    public void WritesLayersPerHierarchyAndUserStringsPerSource()
    {
        Skip.IfNot(StandInRevit.Rhino3dmLoads, "Rhino3dm's native library does not load on this machine");
        var options = new ExportOptions
        {
            Sources = new() { GeometrySource.Centerline, GeometrySource.Solid },
            Hierarchy = new() { Field.Category, Field.Type },
            Attributes = new() { [GeometrySource.Solid] = new() { Field.Mark, Field.Level }, [GeometrySource.Centerline] = new() { Field.Length, Field.Slope } },
        };
        var (layout, root, job) = Job(options);
        using var _ = layout;

        // Centerlines of the linear column, beam and pipe (the walls' only as solids), and the five solids.
        Assert.Equal("OK\nWritten=8\nSkipped=0", StandInRevit.Run(root, job));
        // Reads the .3dm the add-in wrote at the job's OutputPath.
        var file = File3dm.Read(Path.Combine(root, "model", "Tower.3dm"));
        Assert.Equal(rhino3dm::Rhino.UnitSystem.Millimeters, file.Settings.ModelUnitSystem);
        // Maps an object's layer index to its full path, whose levels are joined by "::".
        string LayerOf(File3dmObject o) => file.AllLayers.FindIndex(o.Attributes.LayerIndex).FullPath;
        var objects = new List<File3dmObject>();
        foreach (File3dmObject o in file.Objects) objects.Add(o);   // (its list indexer gives nulls)

        Assert.Equal(
            new[] { "Tower::Pipes::<none>", "Tower::Structural Columns::C300", "Tower::Structural Framing::W12x26", "Tower::Walls::<none>", "Tower::Walls::Generic 300" },
            objects.Select(LayerOf).Distinct().OrderBy(s => s, StringComparer.Ordinal));

        // Mark is asked only for solids, so only the first wall's solid carries "W1".
        var wall = objects.Single(o => o.Attributes.GetUserString("Revit::Mark") == "W1");
        Assert.Equal("Tower::Walls::Generic 300", LayerOf(wall));
        Assert.Equal("Level 1", wall.Attributes.GetUserString("Revit::Level"));
        // The model is in feet. The wall box runs to x = 20 ft, which is 20 × 304.8 = 6096 mm.
        Assert.Equal(6096, wall.Geometry.GetBoundingBox(true).Max.X, 3);

        // The beam line goes from (0, 7.5, 10) to (16, 7.5, 22): dx 16 and dz 12 give 20 ft = 6096
        // mm, and atan(12/16) = 36.87°.
        var beamAxis = objects.Single(o => LayerOf(o).EndsWith("W12x26") && o.Geometry is rhino3dm::Rhino.Geometry.Curve);
        Assert.Equal("6096", beamAxis.Attributes.GetUserString("Revit::Length [mm]"));
        Assert.Equal("36.87", beamAxis.Attributes.GetUserString("Revit::Slope [deg]"));
        // The centerline carries exactly its two asked fields, in this order. The solid-only Mark
        // and Level are absent.
        Assert.Equal(new[] { "Revit::Length [mm]", "Revit::Slope [deg]" }, beamAxis.Attributes.GetUserStrings().AllKeys);
    }

    [SkippableFact]
    public void LogsTheElementsItSkips()
    {
        Skip.IfNot(StandInRevit.Rhino3dmLoads, "Rhino3dm's native library does not load on this machine");
        // Rhino refuses a layer named "[temporary]", so that wall is skipped and logged; the other one is written.
        var (layout, root, job) = Job(new ExportOptions(), StandInRevit.Tower.Replace("\"Generic 300\"", "\"[temporary]\""));
        using var _ = layout;

        // The log sits beside the output as its name plus ".export-log.txt", and the result names
        // it on its Log line.
        string log = Path.Combine(root, "model", "Tower.3dm.export-log.txt");
        Assert.Equal("OK\nWritten=4\nSkipped=1\nLog=" + log, StandInRevit.Run(root, job));
        string[] lines = File.ReadAllLines(log);
        Assert.Equal("Written: 4   Skipped: 1", lines[1]);
        // The fifth log line gives the count, category, source and exception type of the skipped
        // element.
        Assert.StartsWith("       1  Walls [Solid] :: InvalidOperationException: ", lines[4]);
    }

    [Fact]
    public void ReportsAFailureAndEndsRevitWhenTheModelCannotBeOpenedThenTheNextRunsResult()
    {
        // With no model file, opening it fails with FileNotFoundException.
        var (layout, root, job) = Job(new ExportOptions(), model: null);
        using var _ = layout;
        Assert.StartsWith("Failed: FileNotFoundException: ", StandInRevit.Run(root, job));

        // The same job again, once the model is there: its result replaces the earlier one.
        File.WriteAllText(Path.Combine(root, "model", "Tower.rvt"), StandInRevit.Tower);
        // The rerun reads the same .result path, so it sees only the new text. That text is OK on
        // x64, else the native rhino3dm load failure.
        Assert.StartsWith(StandInRevit.Rhino3dmLoads ? "OK\n" : "Failed: DllNotFoundException: ", StandInRevit.Run(root, job));
    }
}
