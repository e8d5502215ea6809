/*
 * Tests the import of Strand7 text files into the structural model, writing them back, conversion
 * of the file's units and reading faulty files. The shared Model text holds nodes, beams, a plate,
 * a rigid link, properties with indented sub-records, load cases and a combination, in m, kN and
 * kPa. After import, values are expected in mm, kN and MPa. Describe turns each element into a
 * sorted line of text so that two imports can be compared field by field.
 */
using System.IO;
using System.Linq;
using Valdelio.Core.Connectors.Strand7;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Xunit;

namespace Valdelio.Tests.Core;

public class Strand7Tests
{
    // A beam, a column, a plate and a rigid link in Strand7 text records (m, kN, kPa, kg).
    private const string Model = @"/ Strand7 text file
   LengthUnit      m
   ForceUnit       kN
   PressureUnit    kPa
   MassUnit        kg
   Title           ""Frame""
   Group           1   16711680   0   0   0   ""\Model\Frame""
   Node            1   1   0   0   0
   Node            2   1   6   0   0
   Node            3   1   6   4   0
   Node            4   1   0   4   0
   Node            5   1   0   0   3
   Beam2           1   1   1   1   1   2
   Beam2           2   1   1   2   1   5
   Quad4           1   1   1   1   1   2   3   4
   RigidLink       1   1   1   3   5   1   XY
   BmAngle         2   1   90
   BmEndReleaseR   1   1   2   R1 R2
   BeamProp        1   16711680   ""IPE300""
     MaterialName  ""Steel""
     Modulus       210000000
     Poisson       0.3
     Density       7850
     SectionType   ISection
     B             0.15
     D             0.3
     D1            0.0107
     D3            0.0071
   BeamProp        2   255   ""R30x50""
     MaterialName  ""Concrete""
     Modulus       33000000
     Poisson       0.2
     Density       2500
     SectionType   SquareSolid
     B             0.3
     D             0.5
   PlateShellProp  1   65535   ""Slab""
     MaterialName  ""Concrete""
     Modulus       33000000
     Poisson       0.2
     Density       2500
     MemThick      0.2
   LoadCase        1   1   ""Dead""
     Type          1
   LoadCase        2   2   ""Live""
   NdFreedom       1   1   1   1   DX DY DZ RX RY RZ
   NdForce         2   3   1   10   0   -5
   BmDistLoadG     1   1   1   Z   2   -2   -2   0   0   0   0
   PlGlobalLoad    2   1   1   P   0   0   -3
   LoadCaseCombination   1   ""ULS""
        1   1   1.35
        2   1   1.5
";

    [Fact]
    public void ImportFile_ReadsNodesElementsPropertiesRestraintsAndLoads()
    {
        // Unlike the SAP2000 import, the model name here comes from the Title record, not the file
        // name.
        string path = Path.Combine(Path.GetTempPath(), "valdelio-frame.txt");
        File.WriteAllText(path, Model);
        Strand7ImportResult result = Strand7Importer.ImportFile(path);
        StructuralModel model = result.Model;

        Assert.Empty(result.Warnings);
        Assert.Equal("Frame", model.Name);
        // Node 5 at z = 3 m is the column top, and it brings the count to five.
        Assert.Equal(5, model.Nodes.Count);
        // Node ids are kept from the file, and metres are scaled to millimetres.
        Assert.Equal(new Vector3(6000, 4000, 0), model.Nodes.Single(n => n.Id == 3).Position);

        var beams = model.LineElements.Cast<BeamElement>().OrderBy(b => b.Name).ToList();
        // D1 and D3 are taken as flange and web thickness, giving 10.7 and 7.1 mm.
        var ipe = Assert.IsType<ISection>(((BeamSectionProperty)beams[0].Property).Section);
        Assert.Equal((300.0, 150.0, 10.7, 7.1), (R(ipe.Height), R(ipe.TopWidth), R(ipe.TopFlangeThickness), R(ipe.WebThickness)));
        // The end release on beam 1 names R1 and R2 at end 2, and must set only M2J and M3J.
        Assert.True(beams[0].Properties.OfType<ReleaseProperties>().Single() is { M2J: true, M3J: true, M2I: false, TJ: false });
        // The group path "\Model\Frame" is split into its two parts as categories.
        Assert.Equal(new[] { "Model", "Frame" }, beams[0].Properties.OfType<CategoriesProperties>().Single().Categories);
        var rect = Assert.IsType<SolidRectangleSection>(((BeamSectionProperty)beams[1].Property).Section);
        Assert.Equal((500.0, 300.0), (R(rect.Height), R(rect.Width)));
        // BmAngle 90 on the vertical beam 2 gives an orientation vector of (-1, 0, 0), rounded to
        // remove residues.
        Assert.Equal(new Vector3(-1, 0, 0), Round(beams[1].Properties.OfType<BeamOrientationProperties>().Single().Vector));
        // A modulus of 210000000 kPa becomes 210000 MPa, and the density of 7850 kg/m³ is kept as
        // given.
        Assert.Equal(("IPE300", "Steel", 210000.0, 0.3, 7850.0), (beams[0].Property.Name, ((BeamSectionProperty)beams[0].Property).Material.Name,
            R(((BeamSectionProperty)beams[0].Property).Material.YoungsModulus), ((BeamSectionProperty)beams[0].Property).Material.PoissonsRatio,
            ((BeamSectionProperty)beams[0].Property).Material.Density));

        var plate = Assert.IsType<ShellElement>(Assert.Single(model.AreaElements));
        // MemThick 0.2 m becomes a 200 mm shell.
        Assert.Equal(200, R(plate.Section.Thickness));
        var link = Assert.IsType<LinkElement>(model.Elements.Single(e => e.Type == ElementType.Link));
        // The rigid link's XY code ties Dx and Dy only, leaving Dz and the rotations free.
        Assert.True(link is { Kind: LinkKind.Rigid, Dx: true, Dy: true, Dz: false, Rx: false });

        var support = Assert.Single(model.Supports);
        // The NdFreedom record on node 1 fixes all six freedoms.
        Assert.True(support is { Tx: true, Ty: true, Tz: true, Rx: true, Ry: true, Rz: true } && support.Node.Id == 1);
        Assert.Equal(new Vector3(10, 0, -5), Assert.Single(model.Loads).Force);
        var line = Assert.IsType<LineLoad>(Assert.Single(beams[0].Loads));
        // Only the Dead case is expected to carry a self-weight multiplier of 1.0, and the
        // distributed load on Z is -2 at both ends.
        Assert.Equal(("Dead", 1.0, -2.0, -2.0), (line.CaseName, line.Case.SelfWeightMultiplier, line.ForcePerLengthStart.Z, line.ForcePerLengthEnd.Z));
        // The global plate pressure becomes an AreaVectorLoad of -3 in Z.
        Assert.Equal(-3, Assert.IsType<AreaVectorLoad>(Assert.Single(plate.Loads)).ForcePerArea.Z);
        var combo = Assert.Single(result.LoadCombinations.Combinations);
        // Combination factors are keyed by load case names, not by the case numbers in the file.
        Assert.Equal(("ULS", 1.35, 1.5), (combo.Name, combo.Factors["Dead"], combo.Factors["Live"]));
    }

    [Fact]
    public void Write_ThenImport_GivesTheSameModelBack()
    {
        Strand7ImportResult first = Strand7Importer.ImportText(Model);
        // The model is in millimetres after import, so 0.001 converts it back to metres for
        // writing.
        var options = new Strand7WriteOptions { ModelLengthToMetres = 0.001 };
        options.Combinations.AddRange(first.LoadCombinations.Combinations);

        string text = Strand7Writer.Write(first.Model, options);
        // The writer puts ForceUnit before LengthUnit, with the values padded into a fixed column.
        Assert.Contains("   ForceUnit                kN\n   LengthUnit               m\n", text);
        // Written element records put a comma after the element number.
        Assert.Contains("   Beam2 1 ,  1 1 1 2\n", text);

        Strand7ImportResult second = Strand7Importer.ImportText(text);
        StructuralModel a = first.Model, b = second.Model;
        Assert.Empty(second.Warnings);
        Assert.Equal(a.Name, b.Name);
        // Node ids and positions must come back in the same order, not just as a set.
        Assert.Equal(a.Nodes.Select(n => (n.Id, n.Position)), b.Nodes.Select(n => (n.Id, n.Position)));
        Assert.Equal(Describe(a), Describe(b));
        // Supports are compared in order, with all six flags and the node id.
        Assert.Equal(a.Supports.Select(s => (s.Node.Id, s.Tx, s.Ty, s.Tz, s.Rx, s.Ry, s.Rz)), b.Supports.Select(s => (s.Node.Id, s.Tx, s.Ty, s.Tz, s.Rx, s.Ry, s.Rz)));
        Assert.Equal(a.Loads.Single().Force, b.Loads.Single().Force);
        Assert.Equal(first.LoadCombinations.Combinations.Single().Factors, second.LoadCombinations.Combinations.Single().Factors);
    }

    [Fact]
    public void NodalLoad_KeepsItsLoadCaseThroughWriteAndImport()
    {
        Strand7ImportResult first = Strand7Importer.ImportText(Model);
        string text = Strand7Writer.Write(first.Model, new Strand7WriteOptions { ModelLengthToMetres = 0.001 });

        // The nodal force belongs to case 2, whose name is Live, both before and after the write.
        Assert.Equal("Live", Assert.Single(first.Model.Loads).CaseName);
        Assert.Equal("Live", Assert.Single(Strand7Importer.ImportText(text).Model.Loads).CaseName);
    }

    /// <summary>
    /// Each row gives millimetres per file length unit, kilonewtons per force unit and megapascals
    /// per pressure unit. For example, in ft the node at 2 lands at 609.6 mm, and a modulus of 1000
    /// ksi becomes about 6894.757 MPa.
    /// </summary>
    [Theory]
    [InlineData("m", "kN", "kPa", 1000.0, 1.0, 0.001)]
    [InlineData("mm", "N", "MPa", 1.0, 0.001, 1.0)]
    [InlineData("ft", "kip", "ksi", 304.8, 4.4482216152605, 6.894757)]
    public void Import_ConvertsTheFileUnitsToMillimetresKilonewtonsAndMegapascals(string length, string force, string stress,
        double millimetres, double kilonewtons, double megapascals)
    {
        // One node at x = 2, a force of 3 along X and a BeamProp with only a modulus of 1000 are
        // enough to check each conversion.
        Strand7ImportResult result = Strand7Importer.ImportText($"   LengthUnit {length}\n   ForceUnit {force}\n   PressureUnit {stress}\n"
            + "   Node 1 1 2 0 0\n   NdForce 1 1 1 3 0 0\n   BeamProp 1 0 \"B\"\n     Modulus 1000\n");

        Assert.Equal(2 * millimetres, result.Model.Nodes.Single().Position.X, 9);
        Assert.Equal(3 * kilonewtons, result.Model.Loads.Single().Force.X, 9);
        Assert.Equal(1000 * megapascals, result.Model.Materials.Single().YoungsModulus, 9);
    }

    /// <summary>
    /// Empty text gives nothing. Truncated or unreadable records give exactly one skipped element
    /// and no warning. A node mass on node 3, which no element uses, must give the one warning.
    /// </summary>
    [Theory]
    [InlineData("", 0, null)]
    [InlineData("   Node 1\n   Beam2 1 1 1 1 1 2\n   Quad4 7\n   NdForce x y z\nno header\n", 1, null)]
    [InlineData("   Node 1 1 0 0 0\n   Node 2 1 1 0 0\n   Node 3 1 9 9 9\n   BeamProp 1 0 \"B\"\n   Beam2 1 1 1 1 1 2\n   NdNSMass 1 3 1 5\n", 0,
        "1 node mass(es) lie on no element and were not imported.")]
    public void Import_OfAnEmptyOrFaultyFile_ReportsInsteadOfThrowing(string text, int skipped, string? warning)
    {
        Strand7ImportResult result = Strand7Importer.ImportText(text);

        Assert.Equal(skipped, result.SkippedElements);
        Assert.Equal(warning == null ? new string[0] : new[] { warning }, result.Warnings);
        // Even an empty import gives a summary that mentions nodes.
        Assert.Contains("nodes", result.Summary());
    }

    // Every element with its name, section, material, nodes, orientation, releases, categories and loads, as text.
    private static string[] Describe(StructuralModel model) => model.Elements.Select(e =>
    {
        // Beams compare section type, rounded area, material name, rounded modulus and density,
        // and plates compare thickness and material, so properties must survive the round trip.
        string section = e.Property switch
        {
            BeamSectionProperty p => $"{p.Name}/{p.Section.GetType().Name}/{R(p.Section.Area)}/{p.Material.Name}/{R(p.Material.YoungsModulus)}/{p.Material.Density}",
            ShellSectionProperty p => $"{p.Name}/{R(p.Thickness)}/{p.Material.Name}",
            _ => "",
        };
        // Node ids are listed because the Strand7 round trip is expected to keep them.
        string nodes = string.Join(",", e.Nodes.Select(n => n.Id));
        string orientation = string.Join(",", e.Properties.OfType<BeamOrientationProperties>().Select(o => Round(o.Vector)));
        // Only the M2J, M3J and M2I flags of each release are compared.
        string releases = string.Join(",", e.Properties.OfType<ReleaseProperties>().Select(r => $"{r.M2J}{r.M3J}{r.M2I}"));
        string groups = string.Join(",", e.Properties.OfType<CategoriesProperties>().SelectMany(c => c.Categories));
        // Links add their kind and four of their freedom flags, and other elements leave this
        // field empty.
        string link = e is LinkElement l ? $"{l.Kind}{l.Dx}{l.Dy}{l.Dz}{l.Rx}" : "";
        // Line loads include their axes, and any load other than a line or area vector load falls
        // back on its Summary text.
        string loads = string.Join(";", e.Loads.Select(load => load switch
        {
            LineLoad line => $"{load.CaseName}:{line.ForcePerLengthStart}:{line.ForcePerLengthEnd}:{line.Axes}",
            AreaVectorLoad area => $"{load.CaseName}:{area.ForcePerArea}",
            _ => load.Summary(),
        }));
        // One line per element, sorted below, so the comparison does not depend on element order.
        return $"{e.Name}|{e.Type}|{section}|{nodes}|{orientation}|{releases}|{groups}|{link}|{loads}";
    }).OrderBy(s => s).ToArray();

    /// <summary>
    /// Rounds each component so orientation vectors compare without floating residues.
    /// </summary>
    private static Vector3 Round(Vector3 v) => new Vector3(R(v.X), R(v.Y), R(v.Z));

    /// <summary>
    /// Adding 0.0 turns a rounded -0 into +0, so a tiny negative residue formats as 0 in the text
    /// that Describe compares.
    /// </summary>
    private static double R(double value) => System.Math.Round(value, 9) + 0.0;
}
