using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Valdelio.Core.Chat;
using Valdelio.Core.Geometry;
using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;
using Xunit;

namespace Valdelio.Tests.Core;

public class ChatToolsTests
{
    [Fact]
    public void ChatToolsBuildAnalyseAndRenderAModel()
    {
        var model = new StructuralModel("chat");
        string Run(string name, params (string Key, object Value)[] args) => ChatToolsTests.Run(model, name, args);

        // A 6 m cantilever in millimetres (default 500×300 concrete beam) with 10 kN at its tip.
        Assert.Equal("Beam added.", Run("add_beam", ("x0", 0.0), ("y0", 0.0), ("z0", 0.0), ("x1", 6000.0), ("y1", 0.0), ("z1", 0.0)));
        Run("add_support", ("x", 0.0), ("y", 0.0), ("z", 0.0));
        Run("add_point_load", ("x", 6000.0), ("y", 0.0), ("z", 0.0), ("fz", -10.0));
        Assert.Single(model.LineElements);

        string overview = Run("get_model_overview");
        string linear = Run("run_analysis");
        string formFound = Run("run_analysis", ("formFinding", true));
        string image = Run("render_model", ("view", "iso"));

        Assert.Equal(model.Describe(), overview);
        double tip = 10e3 * Math.Pow(6000, 3) / (3 * model.Materials.Single().YoungsModulus * 300 * Math.Pow(500, 3) / 12); // P·L³/(3·E·I), mm
        Assert.Contains(tip.ToString("0.00"), linear);
        Assert.Contains(tip.ToString("0.00"), formFound);
        Assert.True(ChatImageResult.TryDecode(image, out string type, out string? base64, out _));
        Assert.Equal("image/png", type);
        using var bitmap = new Bitmap(new MemoryStream(Convert.FromBase64String(base64!)));
        Assert.Equal(new Size(760, 560), bitmap.Size);
    }

    private static string Run(StructuralModel model, string name, params (string Key, object Value)[] args) =>
        ModelChatTools.Create(() => model, m => { }).Single(t => t.Name == name).Execute(args.ToDictionary(a => a.Key, a => a.Value));

    [Fact]
    public void FilterKeysTheToolsOfferSelectTheMatchingElements()
    {
        StructuralModel model = ModelTests.Cantilever(10);
        model.AddShell(new[] { new Vector3(0, 0, 0), new Vector3(3, 0, 0), new Vector3(3, 2, 0), new Vector3(0, 2, 0) },
            model.ShellSec("Slab200", 200, ShellType.ShellKL), "L0", "S1");
        model.AreaElements.Single().Properties.Add(new CategoriesProperties(new[] { "core" }));

        foreach (var filter in new[] { ("elementKind", "area"), ("group", "core"), ("elementName", "S1"), ("tag", "core") })
            Assert.StartsWith("1 elementos", Run(model, "describe_elements", filter));
    }

    [Fact]
    public void ALinkIsDescribedOnItsLevelAndSelectedByTheLinkKindWithTheBeams()
    {
        StructuralModel model = ModelTests.Cantilever(10);
        var link = new LinkElement(100, model.NodeAt(new Vector3(3, 0, 0)), model.NodeAt(new Vector3(3, 0, 1)));
        link.Properties.Add(new LevelProperties("L0"));
        model.Add(link);

        Assert.StartsWith("Nivel 'L0': 1 barras", Run(model, "describe_level", ("level", "L0")));
        Assert.StartsWith("2 elementos", Run(model, "describe_elements", ("elementKind", "link")));
    }

    [Fact]
    public void CladdingABracedPanelAddsItsTwoTrianglesOnly()
    {
        var model = new StructuralModel("braced");
        var sec = model.BeamSec("R300x200", 300, 200);
        var corners = new[] { new Vector3(0, 0, 0), new Vector3(3, 0, 0), new Vector3(3, 0, 3), new Vector3(0, 0, 3) };
        for (int i = 0; i < 4; i++)
            model.AddBeam(corners[i], corners[(i + 1) % 4], sec, "L0", "B" + i);
        model.AddBeam(corners[0], corners[2], sec, "L0", "brace");

        Assert.StartsWith("Revestimiento añadido: 0 paneles de cubierta y 2 de fachada", Run(model, "add_cladding"));
        Assert.Equal(2, model.AreaElements.Count());
    }

    [Fact]
    public void TagElementsSetsLevelNameAndCategory()
    {
        StructuralModel model = ModelTests.Cantilever(10);
        Run(model, "tag_elements", ("setLevel", "L1"), ("setName", "Girder"), ("setTag", "primary"));

        Element beam = model.LineElements.Single();
        Assert.Equal(("L1", "Girder"), (beam.Properties.OfType<LevelProperties>().Single().Level, beam.Name));
        Assert.Equal("primary", beam.Properties.OfType<CategoriesProperties>().Single().Categories.Single());
    }

    [Fact]
    public void TagElementsRegroupsTheMatchingElements()
    {
        StructuralModel model = ModelTests.Cantilever(10);
        Run(model, "tag_elements", ("setGroup", "primary"));

        Assert.Equal("primary", model.LineElements.Single().Properties.OfType<CategoriesProperties>().Single().Categories.Single());
        Assert.StartsWith("1 elementos", Run(model, "describe_elements", ("group", "primary")));
    }

    [Fact]
    public void GeneratedBuildingHasBeamsWhateverItsBase()
    {
        var model = new StructuralModel("building");
        string result = Run(model, "generate_building", ("storeys", 1.0), ("fixedBase", "false"), ("bracing", "none"));

        Assert.StartsWith("Edificio de 1 plantas: 16 pilares, 24 vigas, 9 losas, 0 muros de núcleo", result);
    }
}
