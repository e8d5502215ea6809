/*
 * Checks that ExportOptions survive a save and load through ExportJob. It also checks that
 * ExportDialog shows given options and returns what is ticked once it closes. Chosen sets every
 * kind of option, including an empty attribute list for Centerline. AssertSame compares sources
 * and categories in any order, hierarchy in order, and attributes sorted by key.
 */
using System.Windows.Forms;
using Valdelio.Revit;
using Xunit;

namespace Valdelio.Tests.Revit;

public class ExportOptionsTests
{
    private static readonly ExportOptions Chosen = new()
    {
        Sources = new() { GeometrySource.Analytical, GeometrySource.Centerline },
        Categories = new() { ExportCategory.Pipes, ExportCategory.StructuralFraming },
        Hierarchy = new() { Field.Level, Field.Category, Field.Mark, Field.Type, Field.Source },
        Attributes = new() { [GeometrySource.Analytical] = new() { Field.Length, Field.Area }, [GeometrySource.Centerline] = new(), [GeometrySource.Solid] = new() { Field.Slope } },
        RandomLayerColors = true,
    };

    /// <summary>
    /// Hierarchy is compared in order because its order is the layer nesting. The sets are sorted
    /// first so that their order does not count.
    /// </summary>
    private static void AssertSame(ExportOptions expected, ExportOptions actual)
    {
        Assert.Equal(expected.Sources.OrderBy(s => s), actual.Sources.OrderBy(s => s));
        Assert.Equal(expected.Categories.OrderBy(c => c), actual.Categories.OrderBy(c => c));
        Assert.Equal(expected.Hierarchy, actual.Hierarchy);
        Assert.Equal(expected.Attributes.OrderBy(kv => kv.Key), actual.Attributes.OrderBy(kv => kv.Key));
        Assert.Equal(expected.RandomLayerColors, actual.RandomLayerColors);
    }

    [Fact]
    public void JobSavedAndLoadedGivesBackTheSameJob()
    {
        string path = Path.GetTempFileName();
        // The Revit path holds an '=', so the round trip also covers a value with that character.
        new ExportJob { RevitPath = "/m/a=b.rvt", OutputPath = "/m/out.3dm", Options = Chosen }.Save(path);
        ExportJob job = ExportJob.Load(path);
        // The temp file is removed once loaded; the checks below use the loaded job only.
        File.Delete(path);

        Assert.Equal("/m/a=b.rvt", job.RevitPath);
        Assert.Equal("/m/out.3dm", job.OutputPath);
        AssertSame(Chosen, job.Options);
    }

    [Fact]
    public void DialogShowsTheOptionsAndGivesBackWhatIsTicked()
    {
        using var dialog = new ExportDialog(Chosen);
        // Shown fires once the dialog is visible. The handler edits the controls and clicks OK,
        // which ends the modal ShowDialog below.
        dialog.Shown += (_, _) =>
        {
            var sources = (CheckedListBox)dialog.Controls["sources"];
            // Ticking Solid adds a third source to the two already chosen.
            sources.SetItemChecked(sources.Items.IndexOf(GeometrySource.Solid), true);
            ((ComboBox)dialog.Controls["level1"]).SelectedIndex = 0;    // "(none)": that level drops out
            ((Button)dialog.Controls["ok"]).PerformClick();
        };
        Assert.Equal(DialogResult.OK, dialog.ShowDialog());

        // Setting level1 to "(none)" drops Category, the second level. The later levels move up,
        // leaving Level, Mark, Type, Source.
        AssertSame(new ExportOptions
        {
            Sources = new() { GeometrySource.Analytical, GeometrySource.Centerline, GeometrySource.Solid },
            Categories = Chosen.Categories,
            Hierarchy = new() { Field.Level, Field.Mark, Field.Type, Field.Source },
            Attributes = Chosen.Attributes,
            RandomLayerColors = true,
        }, dialog.Options);
    }
}
