/*
 * Checks the e2k text connector on one small storey model. One test imports it and checks every
 * converted value, and another writes it out and reads it back. Further tests cover a pipe
 * section, unit conversion for four force and length pairs, and six empty or faulty inputs that
 * must report warnings or skipped counts instead of throwing. Imported models come out in
 * millimetres and megapascals, so most expected values are file metres times 1000. Positions and
 * Describe flatten a model into sorted strings so two models compare regardless of node or element
 * order, and R rounds to nine decimals to absorb floating-point noise from unit scaling.
 */
using System.IO;
using System.Linq;
using Valdelio.Core.Connectors.Etabs;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Xunit;

namespace Valdelio.Tests.Core;

public class EtabsTests
{
    // One storey: a column, a beam, a slab and a wall, in the layout ETABS exports (kN, m).
    private const string Model = @"$ File frame.e2k saved 1/1/2026 1:00:00 PM
$ PROGRAM INFORMATION
  PROGRAM  ""ETABS""  VERSION ""21.0.0""
$ CONTROLS
  UNITS  ""KN""  ""M""  ""C""
$ STORIES - IN SEQUENCE FROM TOP
  STORY ""Story1""  HEIGHT 3  MASTERSTORY ""Yes""
  STORY ""Base""  ELEV 0
$ MATERIAL PROPERTIES
  MATERIAL  ""S355""  TYPE ""Steel""  WEIGHTPERVOLUME 76.98
  MATERIAL  ""S355""  SYMTYPE ""Isotropic""  E 210000000  U 0.3
  MATERIAL  ""C30""  TYPE ""Concrete""  WEIGHTPERVOLUME 24.5
  MATERIAL  ""C30""  SYMTYPE ""Isotropic""  E 33000000  U 0.2
$ FRAME SECTIONS
  FRAMESECTION  ""IPE300""  MATERIAL ""S355""  SHAPE ""Steel I/Wide Flange""  D 0.3 B 0.15 TF 0.0107 TW 0.0071
  FRAMESECTION  ""R30x50""  MATERIAL ""C30""  SHAPE ""Concrete Rectangular""  D 0.5 B 0.3
$ SLAB PROPERTIES
  SHELLPROP  ""S20""  PROPTYPE  ""Slab""  MATERIAL ""C30""  MODELINGTYPE ""ShellThin""  SLABTYPE ""Slab""  SLABTHICKNESS 0.2
$ WALL PROPERTIES
  SHELLPROP  ""W25""  PROPTYPE  ""Wall""  MATERIAL ""C30""  MODELINGTYPE ""ShellThin""  WALLTHICKNESS 0.25
$ POINT COORDINATES
  POINT ""1""  0 0
  POINT ""2""  6 0
  POINT ""3""  6 4
  POINT ""4""  0 4
$ LINE CONNECTIVITIES
  LINE  ""C1""  COLUMN  ""1""  ""1""  1
  LINE  ""B1""  BEAM  ""1""  ""2""  0
$ AREA CONNECTIVITIES
  AREA ""F1""  FLOOR  4  ""1""  ""2""  ""3""  ""4""  0  0  0  0
  AREA ""W1""  PANEL  4  ""3""  ""4""  ""4""  ""3""  1  1  0  0
$ POINT ASSIGNS
  POINTASSIGN  ""1""  ""Base""  RESTRAINT ""UX UY UZ RX RY RZ""
$ LINE ASSIGNS
  LINEASSIGN  ""C1""  ""Story1""  SECTION ""R30x50""
  LINEASSIGN  ""B1""  ""Story1""  SECTION ""IPE300""  CARDINALPT 8  RELEASE ""M2J M3J""
$ AREA ASSIGNS
  AREAASSIGN  ""F1""  ""Story1""  SECTION ""S20""
  AREAASSIGN  ""W1""  ""Story1""  SECTION ""W25""
$ LOAD PATTERNS
  LOADPATTERN ""Dead""  TYPE  ""Dead""  SELFWEIGHT  1
  LOADPATTERN ""Live""  TYPE  ""Live""  SELFWEIGHT  0
$ FRAME OBJECT LOADS
  LINELOAD  ""B1""  ""Story1""  TYPE ""UNIFF""  DIR ""GRAV""  LC ""Dead""  FVAL 2
  LINELOAD  ""B1""  ""Story1""  TYPE ""TRAPF""  DIR ""GRAV""  LC ""Live""  FSTART 1  FEND 3  RDSTART 0  RDEND 0.5
$ SHELL OBJECT LOADS
  AREALOAD  ""F1""  ""Story1""  TYPE ""UNIFF""  DIR ""GRAV""  LC ""Live""  FVAL 3
$ LOAD COMBINATIONS
  COMBO ""ULS""  TYPE ""Linear Add""
  COMBO ""ULS""  LOADCASE ""Dead""  SF 1.35
  COMBO ""ULS""  LOADCASE ""Live""  SF 1.5
$ END OF MODEL FILE
";

    [Fact]
    public void ImportFile_ReadsStoriesPointsLinesAreasSectionsMaterialsAndLoads()
    {
        // Writing to a temp file exercises the path-based ImportFile entry point; the other tests
        // go through ImportText.
        string path = Path.Combine(Path.GetTempPath(), "valdelio-frame.e2k");
        File.WriteAllText(path, Model);
        EtabsImportResult result = EtabsImporter.ImportFile(path);
        StructuralModel model = result.Model;

        Assert.Empty(result.Warnings);
        // Seven distinct nodes: points 1 to 4 at Story1 (z 3000) from the beam and slab, plus
        // points 1, 3 and 4 at Base (z 0) from the column and the wall's lower corners; shared
        // corners merge, so there are not eleven.
        Assert.Equal(new[] { "0,0,0", "0,0,3000", "0,4000,0", "0,4000,3000", "6000,0,3000", "6000,4000,0", "6000,4000,3000" }, Positions(model));

        var column = model.LineElements.Cast<BeamElement>().Single(b => b.Name == "C1");
        // C1 joins point 1 to itself, and its trailing 1 places the lower end at Base, giving z 0
        // to 3000 since Story1 has HEIGHT 3 above ELEV 0.
        Assert.Equal((0.0, 3000.0), (column.Start.Position.Z, column.End.Position.Z));
        var rect = Assert.IsType<SolidRectangleSection>(((BeamSectionProperty)column.Property).Section);
        // D 0.5 and B 0.3 m become Height 500 and Width 300 mm.
        Assert.Equal((500.0, 300.0), (R(rect.Height), R(rect.Width)));
        var beam = model.LineElements.Cast<BeamElement>().Single(b => b.Name == "B1");
        var ipe = Assert.IsType<ISection>(((BeamSectionProperty)beam.Property).Section);
        // D, B, TF and TW map to Height, TopWidth, TopFlangeThickness and WebThickness; rounding
        // hides the float error of products such as 0.0107 × 1000.
        Assert.Equal((300.0, 150.0, 10.7, 7.1), (R(ipe.Height), R(ipe.TopWidth), R(ipe.TopFlangeThickness), R(ipe.WebThickness)));
        // CARDINALPT 8 on B1 must read as top-centre justification.
        Assert.Equal(BeamJustification.TopCenter, beam.Justification);
        // The release list "M2J M3J" must set exactly those two flags, so M3I is checked to stay
        // false.
        Assert.True(beam.Properties.OfType<ReleaseProperties>().Single() is { M2J: true, M3J: true, M3I: false });
        // The level comes from the storey name on the LINEASSIGN line.
        Assert.Equal("Story1", beam.Properties.OfType<LevelProperties>().Single().Level);

        var shells = model.AreaElements.Cast<ShellElement>().OrderBy(s => s.Name).ToList();
        // After sorting, F1 comes first: a 200 mm slab flat at z 3000; W1 is a 250 mm wall
        // spanning z 0 to 3000 because its two 1 flags drop points 3 and 4 to Base.
        Assert.Equal(new[] { ("F1", 200.0, 3000.0, 3000.0), ("W1", 250.0, 0.0, 3000.0) },
            shells.Select(s => (s.Name, R(s.Section.Thickness), s.Nodes.Min(n => n.Position.Z), s.Nodes.Max(n => n.Position.Z))));

        var steel = model.Materials.Single(m => m.Name == "S355");
        // E 210000000 kN/m² times 0.001 gives 210000 MPa; Poisson's ratio has no unit and passes
        // through.
        Assert.Equal((210000.0, 0.3), (R(steel.YoungsModulus), steel.PoissonsRatio));
        // WEIGHTPERVOLUME is a weight in kN/m³; dividing by g = 9.80665 and multiplying by 1000
        // gives a mass density of about 7849.7 kg/m³.
        Assert.Equal(76.98 / 9.80665 * 1000, steel.Density, 6);
        var support = Assert.Single(model.Supports);
        // The six-letter RESTRAINT on point 1 at Base gives one support at z 0; Tx and Rz are the
        // first and last of its six flags.
        Assert.True(support is { Tx: true, Rz: true } && support.Node.Position.Z == 0);

        // Ordering by case name puts Dead at index 0 and Live at index 1.
        var loads = beam.Loads.Cast<LineLoad>().OrderBy(l => l.CaseName).ToList();
        // UNIFF with FVAL 2 and DIR GRAV becomes -2 in Z at both ends, over relative positions 0
        // to 1.
        Assert.Equal(("Dead", LoadNature.Dead, -2.0, -2.0, 0.0, 1.0), Describe(loads[0]));
        // TRAPF goes from -1 to -3 over the first half of the beam (RDSTART 0 to RDEND 0.5); the
        // nature Live comes from the LOADPATTERN TYPE.
        Assert.Equal(("Live", LoadNature.Live, -1.0, -3.0, 0.0, 0.5), Describe(loads[1]));
        // shells[0] is F1 after the sort, and its AREALOAD FVAL 3 under GRAV must become a single
        // vector load pointing down.
        var slabLoad = Assert.IsType<AreaVectorLoad>(Assert.Single(shells[0].Loads));
        Assert.Equal(-3, slabLoad.ForcePerArea.Z);
        // The three COMBO lines for ULS fold into one combination holding both factors.
        var combo = Assert.Single(result.LoadCombinations.Combinations);
        Assert.Equal(("ULS", 1.35, 1.5), (combo.Name, combo.Factors["Dead"], combo.Factors["Live"]));
    }

    [Fact]
    public void Write_ThenImport_GivesTheSameModelBack()
    {
        // The first model is read from text, so no temp file is needed.
        EtabsImportResult first = EtabsImporter.ImportText(Model);
        StructuralModel a = first.Model;
        // A node load at the top corner, shared by slab and wall, checks that point loads also
        // survive the write and read.
        a.Add(new PointLoad(1, a.Nodes.Single(n => n.Position.X == 6000 && n.Position.Y == 4000 && n.Position.Z == 3000), new Vector3(10, 0, -5)));
        // ModelLengthToMetres 0.001 tells the writer the model is in millimetres; the file is
        // written in kN and m like the source.
        var options = new EtabsWriteOptions { ModelLengthToMetres = 0.001, ForceUnit = EtabsForceUnit.Kilonewton, LengthUnit = EtabsLengthUnit.Meters };
        // Level elevations are in model units, so Story1 at 3000 mm is written as ELEV 3.
        options.Levels.Add(new EtabsLevel("Base", 0));
        options.Levels.Add(new EtabsLevel("Story1", 3000));
        options.Combinations.AddRange(first.LoadCombinations.Combinations);

        string text = EtabsWriter.Write(a, options);
        // Stories are expected top first, with elevations in metres and "\n" line endings.
        Assert.Contains("$ STORIES - IN SEQUENCE FROM TOP\n  STORY \"Story1\" ELEV 3\n  STORY \"Base\" ELEV 0\n", text);
        // The writer spells the shape "I/Wide Flange" while the source used "Steel I/Wide Flange",
        // so the reader has to accept both; the TF value is left open.
        Assert.Contains("  FRAMESECTION \"IPE300\" MATERIAL \"S355\" SHAPE \"I/Wide Flange\" D 0.3 B 0.15 TF ", text);

        EtabsImportResult second = EtabsImporter.ImportText(text);
        StructuralModel b = second.Model;
        Assert.Empty(second.Warnings);
        // The same node positions, to three decimals, show no storey or unit drift.
        Assert.Equal(Positions(a), Positions(b));
        Assert.Equal(Describe(a), Describe(b));
        Assert.Equal(a.Materials.Select(m => (m.Name, R(m.YoungsModulus), m.PoissonsRatio, R(m.Density))).OrderBy(m => m.Name),
            b.Materials.Select(m => (m.Name, R(m.YoungsModulus), m.PoissonsRatio, R(m.Density))).OrderBy(m => m.Name));
        Assert.Equal(a.Supports.Select(s => (s.Node.Position, s.Tx, s.Ty, s.Tz, s.Rx, s.Ry, s.Rz)),
            b.Supports.Select(s => (s.Node.Position, s.Tx, s.Ty, s.Tz, s.Rx, s.Ry, s.Rz)));
        // Loads are summed rather than matched one by one; the sum must equal the single point
        // load added to the first model.
        Assert.Equal(new Vector3(10, 0, -5), b.Loads.Aggregate(Vector3.Zero, (sum, l) => sum + l.Force));
        // Factor dictionaries are compared by key and value.
        Assert.Equal(first.LoadCombinations.Combinations.Single().Factors, second.LoadCombinations.Combinations.Single().Factors);
    }

    [Fact]
    public void Import_OfAPipeSection_KeepsItsWall()
    {
        // Points supplies storey S at elevation 3 and two plan points. There is no UNITS line, yet
        // D 0.3 is expected to read as 300 mm.
        EtabsImportResult result = EtabsImporter.ImportText(Points + "$ MATERIAL PROPERTIES\n  MATERIAL \"M\" E 200000000 U 0.3\n"
            + "$ FRAME SECTIONS\n  FRAMESECTION \"P\" MATERIAL \"M\" SHAPE \"Pipe\" D 0.3 TW 0.01\n"
            + "$ LINE CONNECTIVITIES\n  LINE \"B1\" BEAM \"1\" \"2\" 0\n$ LINE ASSIGNS\n  LINEASSIGN \"B1\" \"S\" SECTION \"P\"\n");

        var beam = result.Model.LineElements.Cast<BeamElement>().Single();
        var pipe = Assert.IsType<HollowCircleSection>(((BeamSectionProperty)beam.Property).Section);
        // D becomes the diameter and TW the wall thickness: 0.01 m gives 10 mm.
        Assert.Equal((300.0, 10.0), (R(pipe.Diameter), R(pipe.Thickness)));
    }

    [Theory]
    [InlineData("KN", "M", 1.0, 1.0)]
    [InlineData("N", "MM", 0.001, 0.001)]
    [InlineData("TONF", "M", 9.80665, 1.0)]
    [InlineData("KIP", "FT", 4.4482216152605, 0.3048)]
    public void Import_ConvertsTheFileUnitsToMillimetresAndMegapascals(string force, string length, double kilonewtons, double metres)
    {
        // UNITS comes first so it applies to every later line; the restraint on point 1 is what
        // turns that point into a node this test can read.
        EtabsImportResult result = EtabsImporter.ImportText($"  UNITS \"{force}\" \"{length}\" \"C\"\n  MATERIAL \"M\" E 1000 U 0.3\n"
            + "  STORY \"S\" ELEV 0\n$ POINT COORDINATES\n  POINT \"1\" 2 0\n  POINTASSIGN \"1\" \"S\" RESTRAINT \"UX\"\n");

        // Expected E in MPa is 1000 file units × kN per force unit / (m per length unit)² × 0.001.
        // For N and MM this is 1000 × 0.001 / 0.000001 × 0.001 = 1000; for KIP and FT it is about
        // 47.88.
        Assert.Equal(kilonewtons / (metres * metres), result.Model.Materials.Single().YoungsModulus, 9);
        // Point X = 2 file lengths; in feet that is 2 × 0.3048 × 1000 = 609.6 mm.
        Assert.Equal(2 * metres * 1000, result.Model.Supports.Single().Node.Position.X, 9);
    }

    /// <summary>
    /// The cases are: empty text; truncated POINT and LINE lines with an undefined section; a
    /// material without E; a shell property without thickness; an unknown frame shape; and an area
    /// whose boundary repeats a point.
    /// </summary>
    [Theory]
    [InlineData("", 0, null)]
    [InlineData("$ POINT COORDINATES\n  POINT \"1\"  0 0\n  POINT\n$ LINE CONNECTIVITIES\n  LINE \"B1\" BEAM\n$ LINE ASSIGNS\n  LINEASSIGN \"B1\" \"S\" SECTION \"X\"\n", 0, null)]
    [InlineData("$ MATERIAL PROPERTIES\n  MATERIAL \"M\" TYPE \"Steel\"\n", 0, "Material M has no elastic modulus and was not imported.")]
    [InlineData("$ SLAB PROPERTIES\n  SHELLPROP \"S\" PROPTYPE \"Slab\"\n", 0, "Shell property S has no thickness and cannot be converted to a shell section.")]
    [InlineData(Points + "$ LINE CONNECTIVITIES\n  LINE \"B1\" BEAM \"1\" \"2\" 0\n$ FRAME SECTIONS\n  FRAMESECTION \"ZZ\" SHAPE \"Weird\"\n"
        + "$ LINE ASSIGNS\n  LINEASSIGN \"B1\" \"S\" SECTION \"ZZ\"\n", 0,
        "1 ETABS frame section(s) could not be converted to an RENNENOR cross section (enabled reinforcement or size data was unsupported or inconsistent): ZZ.")]
    [InlineData(Points + "$ SLAB PROPERTIES\n  SHELLPROP \"S\" SLABTHICKNESS 0.2\n$ AREA CONNECTIVITIES\n  AREA \"F1\" FLOOR 3 \"1\" \"2\" \"2\"\n"
        + "$ AREA ASSIGNS\n  AREAASSIGN \"F1\" \"S\" SECTION \"S\"\n", 1, "Area F1 has 2 boundary point(s); at least 3 are required.")]
    public void Import_OfAnEmptyOrFaultyFile_ReportsInsteadOfThrowing(string text, int skipped, string? warning)
    {
        EtabsImportResult result = EtabsImporter.ImportText(text);

        // Only the area case counts a skipped element: "1", "2", "2" leave two distinct points,
        // too few for a shell.
        Assert.Equal(skipped, result.SkippedElements);
        // Each case yields either no warning or exactly one, with the wording matched in full; the
        // truncated-line case must stay silent.
        Assert.Equal(warning == null ? new string[0] : new[] { warning }, result.Warnings);
        // Summary has to work even for an empty model.
        Assert.Contains("nodes", result.Summary());
    }

    /// <summary>
    /// Storey S sits at elevation 3 with two points one unit apart, enough for a beam or, with a
    /// repeated point, a faulty area.
    /// </summary>
    private const string Points = "$ STORIES - IN SEQUENCE FROM TOP\n  STORY \"S\" ELEV 3\n$ POINT COORDINATES\n  POINT \"1\" 0 0\n  POINT \"2\" 1 0\n";

    /// <summary>
    /// Formatting to at most three decimals before sorting makes the comparison ignore node order
    /// and tiny float differences.
    /// </summary>
    private static string[] Positions(StructuralModel model) =>
        model.Nodes.Select(n => $"{n.Position.X:0.###},{n.Position.Y:0.###},{n.Position.Z:0.###}").OrderBy(p => p).ToArray();

    // Every element with its section, placement, releases and loads, as text; the writer renames areas.
    private static string[] Describe(StructuralModel model) => model.Elements.Select(e =>
    {
        // Beam sections are compared by their area instead of each dimension, so any section type
        // reduces to one number.
        string section = e.Property switch
        {
            BeamSectionProperty p => $"{p.Name}/{p.Material.Name}/{p.Section.GetType().Name}/{R(p.Section.Area)}",
            ShellSectionProperty p => $"{p.Name}/{p.Material.Name}/{p.Type}/{R(p.Thickness)}",
            _ => "?",
        };
        // Node positions are sorted, so an element whose node order is reversed or rotated still
        // matches.
        string nodes = string.Join(";", e.Nodes.Select(n => n.Position).OrderBy(p => p.X).ThenBy(p => p.Y).ThenBy(p => p.Z));
        // Only beams carry justification and rotation; other elements contribute an empty field.
        string placement = e is BeamElement beam ? $"{beam.Justification}/{beam.RotationDegrees}" : "";
        string releases = string.Join(",", e.Properties.OfType<ReleaseProperties>().Select(r => $"{r.M2J}{r.M3J}{r.M3I}"));
        // Line loads use the same tuple as the import test, area vector loads use case and vector,
        // and anything else uses its Summary text; sorting removes load order.
        string loads = string.Join(";", e.Loads.Select(l => l switch
        {
            LineLoad line => Describe(line).ToString(),
            AreaVectorLoad area => $"{l.CaseName}:{area.ForcePerArea}",
            _ => l.Summary(),
        }).OrderBy(l => l));
        // The element type is used in place of the name, which is why renamed areas still match.
        return $"{e.Type}|{section}|{nodes}|{placement}|{releases}|{loads}";
    }).OrderBy(s => s).ToArray();

    /// <summary>
    /// Loads are described by case, nature, Z values at both ends, and relative start and end
    /// positions.
    /// </summary>
    private static (string, LoadNature, double, double, double, double) Describe(LineLoad load) =>
        (load.CaseName, load.Case.Nature, R(load.ForcePerLengthStart.Z), R(load.ForcePerLengthEnd.Z), load.StartPosition, load.EndPosition);

    /// <summary>
    /// Nine decimals are enough to remove unit-scaling noise such as 0.0071 × 1000 while still
    /// catching real differences.
    /// </summary>
    private static double R(double value) => System.Math.Round(value, 9);
}
