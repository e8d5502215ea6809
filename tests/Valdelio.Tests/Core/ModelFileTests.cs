/*
 * Checks that a structural model survives a JSON save and load, and that the small JSON reader and
 * writer parse and reject text as expected. The round-trip test builds a model with a material,
 * two sections, beams, a cable, a shell, supports and loads. It saves the model, loads it back and
 * matches elements with ModelComparer. It then checks fields the comparer may not cover. Finally
 * it requires that saving the loaded model gives back the same text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Xunit;

namespace Valdelio.Tests.Core;

public class ModelFileTests
{
    [Fact]
    public void SavedModelLoadsBackUnchanged()
    {
        // The quotes inside the name make the round trip escape and unescape a string; the name is
        // compared after loading.
        var model = new StructuralModel("frame \"A\"");
        var steel = model.AddMaterial("S355", MaterialType.Steel, 210000, 0.3, 7850);
        steel.DesignStrength = 275;
        var beam = model.BeamSec("RS300x150", 300, 150, "S355");
        var slab = model.ShellSec("slab", 200, ShellType.ShellKL, "S355");
        model.AddBeam(new Vector3(0, 0, 0), new Vector3(0, 0, 3), beam, "L0", "column");
        model.AddBeam(new Vector3(0, 0, 3), new Vector3(5, 0, 3), beam, "L1", "girder");
        // The cable gets a null level, so an element without a level also has to round-trip.
        model.AddCable(new Vector3(5, 0, 3), new Vector3(5, 0, 0), beam, null, "tie");
        model.AddShell(new[] { new Vector3(0, 0, 3), new Vector3(5, 0, 3), new Vector3(5, 4, 3), new Vector3(0, 4, 3) }, slab, "L1", "floor");
        model.AddSupportAt(Vector3.Zero, true);
        model.AddSupportAt(new Vector3(5, 0, 0), false);
        model.AddPointLoad(new Vector3(5, 0, 3), new Vector3(1.5, 0, -2.25), Vector3.Zero);
        var girder = model.LineElements.OfType<BeamElement>().Single(b => b.Name == "girder");
        girder.Loads.Add(new LineLoad(new LoadCase("live", LoadNature.Live), new Vector3(0, 0, -4), LoadAxes.Global));
        model.LineElements.OfType<BeamElement>().Single(b => b.Name == "tie").PrestressForce = 12.5;

        // Save and Load report problems through their out lists instead of throwing, and both
        // lists must stay empty here.
        string json = StructuralModelSerializer.Save(model, out var saveWarnings);
        var loaded = StructuralModelSerializer.Load(json, out var loadWarnings);

        Assert.Empty(saveWarnings);
        Assert.Empty(loadWarnings);
        // With a 1e-9 tolerance, every element of the original must find a match and neither side
        // may have leftovers.
        var comparison = ModelComparer.Compare(model, loaded, 1e-9);
        Assert.Equal(0, comparison.UniqueToFirst);
        Assert.Equal(0, comparison.UniqueToSecond);
        Assert.Equal(model.Elements.Count, comparison.MatchedInFirst);
        Assert.Equal(model.Name, loaded.Name);
        Assert.Equal(275, loaded.Materials.Single().DesignStrength);
        Assert.Equal(12.5, loaded.LineElements.OfType<BeamElement>().Single(b => b.Name == "tie").PrestressForce);
        Assert.Equal("live", loaded.LineElements.OfType<BeamElement>().Single(b => b.Name == "girder").Loads.Single().CaseName);
        // A second save of the loaded model must equal the first text character for character, so
        // output order and number formatting may not depend on how a model was built.
        Assert.Equal(json, StructuralModelSerializer.Save(loaded, out _));
    }

    [Fact]
    public void EditedSmallSectionValuesOfAListedDesignationAreKept()
    {
        // A 50 mm square bar in metres: its inertia (5.2e-7 m⁴) is edited in the file to 1e-6.
        var model = new StructuralModel("metres");
        model.AddMaterial("S355", MaterialType.Steel, 210e9, 0.3, 7850);
        var bar = model.BeamSec("RS0.05x0.05", 0.05, 0.05, "S355");
        model.AddBeam(Vector3.Zero, new Vector3(3, 0, 0), bar, "L0", "B1");
        // The "R" format with the invariant culture gives the exact text expected in the file for
        // this inertia, about 5.2083e-7 (0.05⁴ / 12).
        string iy = "\"iy\":" + bar.Section.Iy.ToString("R", System.Globalization.CultureInfo.InvariantCulture);

        string json = StructuralModelSerializer.Save(model, out _);
        // Confirms that the Replace below really finds the inertia, so the load sees the edited
        // value.
        Assert.Contains(iy, json);
        var loaded = StructuralModelSerializer.Load(json.Replace(iy, "\"iy\":1e-6"), out _);

        // The edited 1e-6 must win over the value that the designation RS0.05x0.05 would give on
        // its own.
        Assert.Equal(1e-6, loaded.Properties.OfType<BeamSectionProperty>().Single().Section.Iy);
    }

    [Fact]
    public void MiniJsonReadsEveryValueKind()
    {
        var value = MiniJson.Parse(" {\"a\": [1, -2.5e3, true, false, null], \"s\": \"q\\\"\\\\\\n\\u00e9/\", \"o\": {}} ");

        var root = Assert.IsType<Dictionary<string, object>>(value);
        // Every number comes back as a double, the integer 1 included, and null stays a null list
        // entry.
        Assert.Equal(new List<object> { 1.0, -2500.0, true, false, null }, root["a"]);
        Assert.Equal("q\"\\\né/", root["s"]);
        Assert.Empty(Assert.IsType<Dictionary<string, object>>(root["o"]));
        // The written form is compact: -2.5e3 becomes -2500, 1 has no decimal point, and é and the
        // slash are written as plain characters, not escapes.
        Assert.Equal("{\"a\":[1,-2500,true,false,null],\"s\":\"q\\\"\\\\\\né/\",\"o\":{}}", MiniJson.Serialize(value));
        // 0.1 + 0.2 is 0.30000000000000004, so the written text must keep enough digits to read
        // back the same double.
        Assert.Equal(0.1 + 0.2, (double)MiniJson.Parse(MiniJson.Serialize(0.1 + 0.2)));
    }

    /// <summary>
    /// Unclosed object, trailing comma, unquoted key, unterminated string, extra content after the
    /// value and a truncated literal each must raise FormatException.
    /// </summary>
    [Theory]
    [InlineData("{\"a\":1")]
    [InlineData("[1,]")]
    [InlineData("{a:1}")]
    [InlineData("\"open")]
    [InlineData("[1] 2")]
    [InlineData("tru")]
    public void MiniJsonRejectsMalformedText(string text)
    {
        Assert.Throws<FormatException>(() => MiniJson.Parse(text));
    }
}
