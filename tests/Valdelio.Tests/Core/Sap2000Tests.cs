/*
 * Tests the import of SAP2000 text table files into the structural model, writing a model back in
 * that format and importing it again, and reading faulty files. The shared Model text describes a
 * one-bay frame in kN and m. After import its coordinates, sections and moduli are expected in mm
 * and N/mm². Positions and Describe reduce a model to sorted strings, so that two imports can be
 * compared without depending on element or node order.
 */
using System.IO;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Properties;
using Valdelio.Core.Sap2000;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Xunit;

namespace Valdelio.Tests.Core;

public class Sap2000Tests
{
    // A one-bay frame with a slab, in the layout SAP2000 exports (kN, m).
    private const string Model = @"File frame.s2k was saved on m/d/yy at h:mm:ss
TABLE:  ""PROGRAM CONTROL""
   ProgramName=SAP2000   Version=20.0.0   CurrUnits=""KN, m, C""
TABLE:  ""MATERIAL PROPERTIES 01 - GENERAL""
   Material=S355   Type=Steel   SymType=Isotropic   Color=Red
   Material=C30   Type=Concrete   SymType=Isotropic   Color=Gray4
TABLE:  ""MATERIAL PROPERTIES 02 - BASIC MECHANICAL PROPERTIES""
   Material=S355   UnitWeight=76.98   E1=210000000   U12=0.3
   Material=C30   UnitWeight=24.5   E1=33000000   U12=0.2
TABLE:  ""FRAME SECTION PROPERTIES 01 - GENERAL""
   SectionName=IPE300   Material=S355   Shape=""I/Wide Flange""   t3=0.3   t2=0.15   tf=0.0107   tw=0.0071
   SectionName=R30x50   Material=C30   Shape=Rectangular   t3=0.5   t2=0.3
TABLE:  ""AREA SECTION PROPERTIES""
   Section=SLAB20   Material=C30   AreaType=Shell   Type=Shell-Thick   Thickness=0.2   BendThick=0.2
TABLE:  ""JOINT COORDINATES""
   Joint=1   CoordSys=GLOBAL   CoordType=Cartesian   XorR=0   Y=0   Z=0
   Joint=2   CoordSys=GLOBAL   CoordType=Cartesian   XorR=6   Y=0   Z=0
   Joint=3   CoordSys=GLOBAL   CoordType=Cartesian   XorR=6   Y=4   Z=0
   Joint=4   CoordSys=GLOBAL   CoordType=Cartesian   XorR=0   Y=4   Z=0
TABLE:  ""CONNECTIVITY - FRAME""
   Frame=1   JointI=1   JointJ=2   IsCurved=No
   Frame=2   JointI=2 _
        JointJ=3
TABLE:  ""CONNECTIVITY - AREA""
   Area=A1   NumJoints=4   Joint1=1   Joint2=2   Joint3=3   Joint4=4
TABLE:  ""FRAME SECTION ASSIGNMENTS""
   Frame=1   SectionType=""I/Wide Flange""   AutoSelect=N.A.   AnalSect=IPE300   MatProp=Default
   Frame=2   SectionType=Rectangular   AutoSelect=N.A.   AnalSect=R30x50   MatProp=Default
TABLE:  ""AREA SECTION ASSIGNMENTS""
   Area=A1   Section=SLAB20   MatProp=Default
TABLE:  ""FRAME INSERTION POINT ASSIGNMENTS""
   Frame=1   CardinalPt=""8 (Top Center)""   Mirror2=No   StiffTransform=Yes
TABLE:  ""FRAME RELEASE ASSIGNMENTS 1 - GENERAL""
   Frame=2   PI=No   V2I=No   V3I=No   TI=No   M2I=No   M3I=No   PJ=No   V2J=No   V3J=No   TJ=No   M2J=Yes   M3J=Yes
TABLE:  ""GROUPS 2 - ASSIGNMENTS""
   GroupName=Beams   ObjectType=Frame   ObjectLabel=1
TABLE:  ""JOINT RESTRAINT ASSIGNMENTS""
   Joint=1   U1=Yes   U2=Yes   U3=Yes   R1=No   R2=No   R3=No
   Joint=4   U1=Yes   U2=Yes   U3=Yes   R1=Yes   R2=Yes   R3=Yes
TABLE:  ""LOAD PATTERN DEFINITIONS""
   LoadPat=DEAD   DesignType=Dead   SelfWtMult=1
   LoadPat=LIVE   DesignType=Live   SelfWtMult=0
TABLE:  ""JOINT LOADS - FORCE""
   Joint=3   LoadPat=LIVE   CoordSys=GLOBAL   F1=10   F2=0   F3=-5   M1=0   M2=0   M3=0
TABLE:  ""FRAME LOADS - DISTRIBUTED""
   Frame=1   LoadPat=DEAD   CoordSys=GLOBAL   Type=Force   Dir=Gravity   DistType=RelDist   RelDistA=0   RelDistB=1   FOverLA=2   FOverLB=2
TABLE:  ""AREA LOADS - UNIFORM""
   Area=A1   LoadPat=LIVE   CoordSys=GLOBAL   Dir=Gravity   UnifLoad=3
TABLE:  ""COMBINATION DEFINITIONS""
   ComboName=ULS   ComboType=""Linear Add""   AutoDesign=No   CaseName=DEAD   ScaleFactor=1.35
   ComboName=ULS   CaseName=LIVE   ScaleFactor=1.5
END TABLE DATA
";

    [Fact]
    public void ImportFile_ReadsJointsFramesAreasSectionsMaterialsAndLoads()
    {
        // The file name becomes the model name, as asserted below.
        string path = Path.Combine(Path.GetTempPath(), "valdelio-frame.s2k");
        File.WriteAllText(path, Model);
        Sap2000ImportResult result = Sap2000Importer.ImportFile(path);
        StructuralModel model = result.Model;

        Assert.Empty(result.Warnings);
        Assert.Equal("valdelio-frame.s2k", model.Name);
        Assert.Equal(4, model.Nodes.Count);
        // Joint 3 at (6, 4, 0) m is scaled to millimetres.
        Assert.Contains(model.Nodes, n => n.Position.X == 6000 && n.Position.Y == 4000 && n.Position.Z == 0);

        var beams = model.LineElements.Cast<BeamElement>().OrderBy(b => b.Name).ToList();
        // Frame 2's connectivity row continues onto the next line after a trailing underscore, and
        // it must still be read as a frame.
        Assert.Equal(new[] { "1", "2" }, beams.Select(b => b.Name));
        var ipe = Assert.IsType<ISection>(((BeamSectionProperty)beams[0].Property).Section);
        // tf = 0.0107 m and tw = 0.0071 m become 10.7 and 7.1 mm, and R rounds away scaling noise
        // before the tuple comparison.
        Assert.Equal((300.0, 150.0, 10.7, 7.1), (R(ipe.Height), R(ipe.TopWidth), R(ipe.TopFlangeThickness), R(ipe.WebThickness)));
        // CardinalPt "8 (Top Center)" maps to TopCenter.
        Assert.Equal(BeamJustification.TopCenter, beams[0].Justification);
        // The Beams group assignment becomes a category on frame 1.
        Assert.Equal(new[] { "Beams" }, beams[0].Properties.OfType<CategoriesProperties>().Single().Categories);
        var rect = Assert.IsType<SolidRectangleSection>(((BeamSectionProperty)beams[1].Property).Section);
        Assert.Equal((500.0, 300.0), (R(rect.Height), R(rect.Width)));
        var release = beams[1].Properties.OfType<ReleaseProperties>().Single();
        // Only the J-end moments are released, matching the Yes flags in the file.
        Assert.True(release.M2J && release.M3J && !release.M3I);

        var slab = Assert.IsType<ShellElement>(Assert.Single(model.AreaElements));
        Assert.Equal(200, slab.Section.Thickness, 9);
        // A Shell-Thick area section maps to ShellRM, and its 0.2 m thickness maps to 200.
        Assert.Equal(ShellType.ShellRM, slab.Section.Type);

        var steel = model.Materials.Single(m => m.Name == "S355");
        // E1 = 210000000 kN/m² is 210000 N/mm².
        Assert.Equal(210000, steel.YoungsModulus, 6);
        Assert.Equal(0.3, steel.PoissonsRatio);
        // A unit weight of 76.98 kN/m³ divided by g gives about 7.85 t/m³, and the factor of 1000
        // makes that about 7850 kg/m³.
        Assert.Equal(76.98 / 9.80665 * 1000, steel.Density, 6);

        Assert.Equal(2, model.Supports.Count);
        // Joint 4 restrains all six freedoms, so one support has both Tz and Rz set.
        Assert.Contains(model.Supports, s => s.Tz && s.Rz);

        var line = Assert.IsType<LineLoad>(Assert.Single(beams[0].Loads));
        // A Gravity direction turns FOverLA = 2 into -2 along global Z.
        Assert.Equal((0.0, 0.0, -2.0), (line.ForcePerLengthStart.X, line.ForcePerLengthStart.Y, line.ForcePerLengthStart.Z));
        Assert.Equal(("DEAD", LoadNature.Dead), (line.Case.Name, line.Case.Nature));
        // A uniform area load becomes a LoadPatch, and the gravity direction again makes 3 into
        // -3.
        var patch = Assert.IsType<LoadPatch>(Assert.Single(slab.Loads));
        Assert.Equal(-3, patch.ForcePerArea.Z);
        Assert.Equal(LoadNature.Live, patch.Case.Nature);
        var point = Assert.Single(model.Loads);
        // F1 = 10 and F3 = -5 are kept as given, because forces stay in kN.
        Assert.Equal((10.0, -5.0), (point.Force.X, point.Force.Z));

        var combo = Assert.Single(result.LoadCombinations.Combinations);
        // The two ULS rows, the second without a combination type, join into one combination.
        Assert.Equal(("ULS", 1.35, 1.5), (combo.Name, combo.Factors["DEAD"], combo.Factors["LIVE"]));
    }

    [Fact]
    public void Write_ThenImport_GivesTheSameModelBack()
    {
        Sap2000ImportResult first = Sap2000Importer.ImportText(Model);
        // The imported model is in millimetres, so 0.001 converts lengths back to the metres
        // stated in the header.
        var options = new Sap2000WriteOptions { ModelLengthToMetres = 0.001 };
        options.Combinations.AddRange(first.LoadCombinations.Combinations);

        string text = Sap2000Writer.Write(first.Model, options);
        // Every written row ends in three spaces before the newline, and the program control row
        // declares kN and m.
        Assert.StartsWith("TABLE:  \"PROGRAM CONTROL\"\n   ProgramName=SAP2000   Version=20.0.0   CurrUnits=\"KN, m, C\"   \n", text);
        Assert.Contains("TABLE:  \"CONNECTIVITY - FRAME\"\n   Frame=1   JointI=1   JointJ=2   \n", text);

        Sap2000ImportResult second = Sap2000Importer.ImportText(text);
        StructuralModel a = first.Model, b = second.Model;
        Assert.Empty(second.Warnings);
        // Positions are compared as sorted text to three decimals, so small scaling residues and
        // node order do not matter.
        Assert.Equal(Positions(a), Positions(b));
        Assert.Equal(Describe(a), Describe(b));
        // Density goes through g in both directions, so it is compared only to six decimals.
        Assert.Equal(a.Materials.Select(m => (m.Name, m.YoungsModulus, m.PoissonsRatio, System.Math.Round(m.Density, 6))).OrderBy(m => m.Name),
            b.Materials.Select(m => (m.Name, m.YoungsModulus, m.PoissonsRatio, System.Math.Round(m.Density, 6))).OrderBy(m => m.Name));
        // Supports are ordered by Y because the two imports may list them in different orders.
        Assert.Equal(a.Supports.Select(s => (s.Node.Position, s.Tx, s.Rz)).OrderBy(s => s.Position.Y),
            b.Supports.Select(s => (s.Node.Position, s.Tx, s.Rz)).OrderBy(s => s.Position.Y));
        Assert.Equal(a.Loads.Single().Force, b.Loads.Single().Force);
        var combo = Assert.Single(second.LoadCombinations.Combinations);
        // The factors of the written combination must come back unchanged from the second import.
        Assert.Equal(first.LoadCombinations.Combinations[0].Factors, combo.Factors);
    }

    [Fact]
    public void JointLoads_KeepTheirLoadPatternAndAMomentWithoutForce()
    {
        StructuralModel a = Sap2000Importer.ImportText(Model).Model;
        PointLoad live = a.Loads.Single();
        // Adds a second load on joint 3 in the same case, with no force and only a moment of 7
        // about Z.
        a.Add(new PointLoad(2, live.Node, Vector3.Zero, new Vector3(0, 0, 7), live.Case));

        string text = Sap2000Writer.Write(a, new Sap2000WriteOptions { ModelLengthToMetres = 0.001 });

        // The moment-only load must be written as its own row under LIVE, with all forces zero and
        // M3 = 7.
        Assert.Contains("   Joint=3   LoadPat=LIVE   F1=0   F2=0   F3=0   M1=0   M2=0   M3=7   \n", text);
        // After the second import, the first load must still belong to LIVE.
        Assert.Equal("LIVE", Sap2000Importer.ImportText(text).Model.Loads.First().CaseName);
    }

    /// <summary>
    /// The cases are: empty text; stray lines around a frame whose joints do not exist, which is
    /// the one skipped element; a section with an unknown shape, which gets a generic section; and
    /// an area without a section assignment, which gets a placeholder. Each case expects its own
    /// warning text or none.
    /// </summary>
    [Theory]
    [InlineData("", 0, null)]
    [InlineData("garbage\nTABLE:  \"CONNECTIVITY - FRAME\"\n   Frame=1   JointI=1   JointJ=2\nno fields here\n", 1, null)]
    [InlineData(Joints + "TABLE:  \"FRAME SECTION PROPERTIES 01 - GENERAL\"\n   SectionName=ZZ   Material=X   Shape=Weird\n"
        + "TABLE:  \"CONNECTIVITY - FRAME\"\n   Frame=1   JointI=1   JointJ=2\n"
        + "TABLE:  \"FRAME SECTION ASSIGNMENTS\"\n   Frame=1   AnalSect=ZZ\n", 0, "1 section(s) could not be mapped and use a generic section: ZZ.")]
    [InlineData(Joints + "TABLE:  \"CONNECTIVITY - AREA\"\n   Area=9   NumJoints=3   Joint1=1   Joint2=2   Joint3=3\n", 0,
        "1 area object(s) without an area section, or on the Default section, use a zero-thickness placeholder section.")]
    public void Import_OfAnEmptyOrFaultyFile_ReportsInsteadOfThrowing(string text, int skipped, string? warning)
    {
        Sap2000ImportResult result = Sap2000Importer.ImportText(text);

        Assert.Equal(skipped, result.SkippedElements);
        Assert.Equal(warning == null ? new string[0] : new[] { warning }, result.Warnings);
        // Even an empty import gives a summary that mentions nodes.
        Assert.Contains("node(s)", result.Summary());
    }

    /// <summary>
    /// Three joints that the faulty-file cases use so that their frames and areas have real end
    /// points; a const can appear in the attribute data.
    /// </summary>
    private const string Joints = "TABLE:  \"JOINT COORDINATES\"\n   Joint=1   XorR=0   Y=0   Z=0\n   Joint=2   XorR=1   Y=0   Z=0\n   Joint=3   XorR=1   Y=1   Z=0\n";

    /// <summary>
    /// Formats each node to three decimals and sorts the results, so the comparison ignores node
    /// order and tiny residues.
    /// </summary>
    private static string[] Positions(StructuralModel model) =>
        model.Nodes.Select(n => $"{n.Position.X:0.###},{n.Position.Y:0.###},{n.Position.Z:0.###}").OrderBy(p => p).ToArray();

    // Every element with its name, section, placement, releases and loads, as text.
    private static string[] Describe(StructuralModel model) => model.Elements.Select(e =>
    {
        // Beams are described by section type and area rounded to six decimals, and shells by type
        // and thickness, so the section must survive the round trip in kind and size.
        string section = e.Property switch
        {
            BeamSectionProperty p => $"{p.Name}/{p.Material.Name}/{p.Section.GetType().Name}/{System.Math.Round(p.Section.Area, 6)}",
            ShellSectionProperty p => $"{p.Name}/{p.Material.Name}/{p.Type}/{p.Thickness:0.###}",
            _ => "?",
        };
        // Justification, rotation and offset are the placement fields SAP2000 insertion points are
        // checked against.
        string placement = e is BeamElement beam ? $"{beam.Justification}/{beam.RotationDegrees}/{beam.Offset}" : "";
        // Only the M2J, M3J and M3I flags of each release are compared.
        string releases = string.Join(",", e.Properties.OfType<ReleaseProperties>().Select(r => $"{r.M2J}{r.M3J}{r.M3I}"));
        string groups = string.Join(",", e.Properties.OfType<CategoriesProperties>().SelectMany(c => c.Categories));
        // Line loads and patches list their values, and any other load type falls back on its
        // Summary text.
        string loads = string.Join(";", e.Loads.Select(l => l switch
        {
            LineLoad line => $"{l.CaseName}:{line.ForcePerLengthStart}:{line.ForcePerLengthEnd}:{line.StartPosition}:{line.EndPosition}",
            LoadPatch patch => $"{l.CaseName}:{patch.ForcePerArea}",
            _ => l.Summary(),
        }));
        // The fields are joined with | into one line per element, and the lines are sorted below
        // so element order does not matter.
        return $"{e.Name}|{e.Type}|{section}|{placement}|{releases}|{groups}|{loads}";
    }).OrderBy(s => s).ToArray();

    /// <summary>
    /// Rounds to nine decimals so values scaled between units compare equal.
    /// </summary>
    private static double R(double value) => System.Math.Round(value, 9);
}
