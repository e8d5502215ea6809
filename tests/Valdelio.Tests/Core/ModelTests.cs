/*
 * Unit tests of the structural core. Each test builds a small StructuralModel, or a list of load
 * cases, through the model's Add… helpers. It then calls one service and checks the output against
 * hand arithmetic or a stated invariant. The services are the linear and combination solvers, the
 * combination generator and CSV table, the comparer, the culler, merger and inserter, the level
 * audit, the classifier and the section factory. The shared Cantilever builder is internal, so
 * other classes in the test assembly can call it. The class has no fields, so every test works on
 * models of its own and tests can run in any order.
 */
using Valdelio.Core;
using Valdelio.Core.Analysis;
using Valdelio.Core.Diagnostics;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Xunit;

namespace Valdelio.Tests.Core;

public class ModelTests
{
    // A 3 m steel cantilever along X, fixed at the origin, in metres, with a tip load in kN.
    internal static StructuralModel Cantilever(double tipLoadKn)
    {
        var model = new StructuralModel("cantilever");
        model.AddMaterial("S355", MaterialType.Steel, 210000, 0.3, 7850);
        var sec = model.BeamSec("R300x200", 300, 200, "S355");
        model.AddBeam(new Vector3(0, 0, 0), new Vector3(3, 0, 0), sec, "L0", "B1");
        // The true flag gives the clamped end that both the deflection formula P·L³/(3·E·I) and
        // the reaction check assume.
        model.AddSupportAt(new Vector3(0, 0, 0), true);
        model.AddPointLoad(new Vector3(3, 0, 0), new Vector3(0, 0, -tipLoadKn), Vector3.Zero);
        return model;
    }

    [Fact]
    public void ModelBuildsNodesElementsAndLoads()
    {
        var model = Cantilever(10);
        var slab = model.ShellSec("Slab200", 200, ShellType.ShellKL);
        model.AddShell(new[] { new Vector3(0, 0, 0), new Vector3(3, 0, 0), new Vector3(3, 2, 0), new Vector3(0, 2, 0) }, slab, "L0", "S1");
        var live = new LoadCase("Live", LoadNature.Live);
        // The Live case reaches the model only through these element loads, and the LoadCases()
        // assertion below expects the model to collect it from them.
        model.AreaElements.Single().Loads.Add(new AreaPressureLoad(live, -2.0));
        model.LineElements.Single().Loads.Add(new LineLoad(live, new Vector3(0, 0, -1), LoadAxes.Global));

        Assert.Equal(4, model.Nodes.Count);            // two shell corners are the beam's nodes
        Assert.Equal(2, model.Elements.Count);
        Assert.Single(model.Supports);
        Assert.Contains(model.LoadCases(), c => c.Name == "Live");
        string summary = model.ToString();
        Assert.Contains("cantilever", summary);
        // This is a loose check that the node count appears somewhere in the summary text.
        Assert.Contains("4", summary);
        Assert.Empty(model.Validate());
    }

    [Fact]
    public void CantileverTipDeflectionMatchesBeamTheory()
    {
        var model = Cantilever(10);
        var result = LinearAnalysis.Solve(model, SolverUnits.Metres);
        var tip = model.NodeAt(new Vector3(3, 0, 0));
        // I = 200·300³/12 = 4.5e8 mm⁴. Then δ = 10000 N·3000³ mm³ / (3·210000·4.5e8) =
        // 2.7e14/2.835e14 ≈ 0.952 mm, which is about -0.000952 m after dividing by 1000.
        double i = 200.0 * Math.Pow(300.0, 3) / 12.0;                          // mm^4
        double expectedMm = 10000.0 * Math.Pow(3000.0, 3) / (3 * 210000.0 * i);
        Assert.Equal(-expectedMm / 1000.0, result.Displacements[tip.Id][2], 6); // model units: m
        var fixedEnd = model.NodeAt(Vector3.Zero);
        // The only support must carry the whole 10 kN tip load upward.
        Assert.Equal(10.0, result.Reactions[fixedEnd.Id][2], 3);                // kN up
    }

    [Fact]
    public void MemberDiagramOfTheCantileverShowsItsTipDeflectionInModelUnits()
    {
        var model = Cantilever(10);
        var result = LinearAnalysis.Solve(model, SolverUnits.Metres);
        // Sample returns a nullable diagram, and the ! asserts one exists for the single beam. The
        // last DispZ sample is the tip and must equal the node result to 9 places.
        var diagram = MemberForceDiagram.Sample(model, result, model.LineElements.Single().Id, SolverUnits.Metres)!;
        var tip = model.NodeAt(new Vector3(3, 0, 0));
        Assert.Equal(result.Displacements[tip.Id][2], diagram.DispZ.Last(), 9);  // m, as the node's displacement
    }

    [Fact]
    public void CantileverSlabDeflectsLikeABeam()
    {
        // A 3 m × 1 m, 200 mm slab fixed along x = 0 with 10 kN along its free edge; with ν = 0 the strip bends as a beam.
        var model = new StructuralModel("slab");
        model.AddMaterial("C", MaterialType.Concrete, 30000, 0, 0);
        var slab = model.ShellSec("S200", 200, ShellType.ShellKL, "C");
        // A 6 × 2 grid of 0.5 m squares covers 3 m × 1 m with 7 × 3 = 21 nodes. Three of those
        // nodes lie on the fixed edge at y = 0, 0.5 and 1.
        for (int i = 0; i < 6; i++)
            for (int j = 0; j < 2; j++)
                model.AddShell(new[] { new Vector3(0.5 * i, 0.5 * j, 0), new Vector3(0.5 * i + 0.5, 0.5 * j, 0),
                    new Vector3(0.5 * i + 0.5, 0.5 * j + 0.5, 0), new Vector3(0.5 * i, 0.5 * j + 0.5, 0) }, slab, "L0", "S");
        foreach (double y in new[] { 0, 0.5, 1 })
        {
            model.AddSupportAt(new Vector3(0, y, 0), true);
            // The edge nodes get 2.5, 5 and 2.5 kN: tributary halves of a uniform 10 kN edge load,
            // summing to 10 kN.
            model.AddPointLoad(new Vector3(3, y, 0), new Vector3(0, 0, y == 0.5 ? -5 : -2.5), Vector3.Zero);
        }

        var result = LinearAnalysis.Solve(model, SolverUnits.Metres);

        // I = 1000·200³/12 ≈ 6.667e8 mm⁴, so δ = 2.7e14/(3·30000·6.667e8) = 4.5 mm. The assertion
        // checks -0.0045 m within 1 %, that is ±0.000045 m.
        double expectedMm = 10000.0 * Math.Pow(3000, 3) / (3 * 30000 * 1000 * Math.Pow(200, 3) / 12); // P·L³/(3·E·I)
        Assert.Equal(-expectedMm / 1000, result.Displacements[model.NodeAt(new Vector3(3, 0, 0)).Id][2], 0.01 * expectedMm / 1000);
    }

    [Fact]
    public void RunAndSummariseReportsAFailureAsText()
    {
        var model = new StructuralModel("empty");
        // An empty model cannot be analysed. The test only requires the outcome to come back as
        // non-blank text; an escaping exception would fail it.
        string text = new LinearAnalysis().RunAndSummarise(model, null, 1000);
        Assert.False(string.IsNullOrWhiteSpace(text));
    }

    [Theory]
    [InlineData(DesignCode.Eurocode)]
    [InlineData(DesignCode.Asce7)]
    [InlineData(DesignCode.Nbcc)]
    [InlineData(DesignCode.AsNzs1170)]
    public void CombinationsOfEachCodeFactorDeadAndLive(DesignCode code)
    {
        var cases = new[] { new LoadCase("Dead", LoadNature.Dead), new LoadCase("Live", LoadNature.Live) };
        var combos = LoadCombinationGenerator.Generate(code, "", cases);
        Assert.NotEmpty(combos);
        // Every combination must load Dead, and at least one must amplify Live above 1.
        Assert.All(combos, c => Assert.True(c.FactorOf("Dead") > 0));
        Assert.Contains(combos, c => c.FactorOf("Live") > 1.0);
    }

    [Fact]
    public void EurocodeFundamentalCombinationUsesEn1990Factors()
    {
        var cases = new[] { new LoadCase("G", LoadNature.Dead), new LoadCase("Q", LoadNature.Live) };
        var combos = LoadCombinationGenerator.Generate(DesignCode.Eurocode, "", cases);
        Assert.Contains(combos, c => Math.Abs(c.FactorOf("G") - 1.35) < 1e-9 && Math.Abs(c.FactorOf("Q") - 1.5) < 1e-9);
    }

    [Fact]
    public void EurocodeServiceabilityCombinationsUseThePsiFactorsOfTheWind()
    {
        var cases = new[] { new LoadCase("G", LoadNature.Dead), new LoadCase("W", LoadNature.Wind) };
        // Single makes the test fail unless exactly one frequent and one quasi-permanent
        // combination exist, matched by name prefix.
        var combos = LoadCombinationGenerator.Generate(DesignCode.Eurocode, "", cases, new EurocodeOptions { IncludeSls = true });
        Assert.Equal(0.2, combos.Single(c => c.Name.StartsWith("SLS frequent")).FactorOf("W"), 9);           // EN 1990 Table A1.1: ψ1 = 0.2
        Assert.Equal(0.0, combos.Single(c => c.Name.StartsWith("SLS quasi-permanent")).FactorOf("W"), 9);    // ψ2 = 0
    }

    [Fact]
    public void ACopyOfAModelKeepsItsGravity()
    {
        // A model with Y up: the self-weight of the copy bends the cantilever along -Y, as in the model itself.
        var model = Cantilever(0);
        // With Y as up and a zero tip load, self-weight is the only load, so the tip must move
        // along -Y.
        model.Gravity = new Vector3(0, -9.80665, 0);
        var selfWeight = new LoadCase("SW", LoadNature.Dead, LoadCaseType.LinearStatic, 1.0);
        int tip = model.NodeAt(new Vector3(3, 0, 0)).Id;

        double[] original = LinearAnalysis.Solve(model, SolverUnits.Metres, selfWeight).Displacements[tip];
        double[] copy = LinearAnalysis.Solve(model.ShallowClone(), SolverUnits.Metres, selfWeight).Displacements[tip];
        Assert.True(original[1] < 0);
        // Assert.Equal on arrays compares each component exactly, so the copy must give the same
        // displacements, not just close ones.
        Assert.Equal(original, copy);
    }

    [Fact]
    public void CombinationSolverAddsFactoredCases()
    {
        var model = Cantilever(0);
        model.AddPointLoad(new Vector3(3, 0, 0), Vector3.Zero, Vector3.Zero);
        var dead = new LoadCase("Dead", LoadNature.Dead);
        var live = new LoadCase("Live", LoadNature.Live);
        var beam = model.LineElements.Single();
        beam.Loads.Add(new LineLoad(dead, new Vector3(0, 0, -2), LoadAxes.Global));
        beam.Loads.Add(new LineLoad(live, new Vector3(0, 0, -1), LoadAxes.Global));
        // Factors are keyed by load case name, so the case names must match the LoadCase names
        // used on the beam.
        var combo = new LoadCombination("ULS", new Dictionary<string, double> { ["Dead"] = 1.35, ["Live"] = 1.5 });

        var solved = CombinationSolver.Solve(model, SolverUnits.Metres, new[] { combo });
        int tip = model.NodeAt(new Vector3(3, 0, 0)).Id;
        double d = LinearAnalysis.Solve(model, SolverUnits.Metres, dead).Displacements[tip][2];
        double l = LinearAnalysis.Solve(model, SolverUnits.Metres, live).Displacements[tip][2];
        // The solver returns a tuple per combination, and Item2 is its result. By linearity, the
        // combined tip deflection must equal 1.35·d + 1.5·l.
        Assert.Equal(1.35 * d + 1.5 * l, solved.Single().Item2.Displacements[tip][2], 9);
        // The dead line load is twice the live one (2 against 1 kN/m), so the ratio must be 2.
        // This also shows each single-case solve picks up only its own loads.
        Assert.Equal(2.0, d / l, 6);
    }

    [Fact]
    public void CombinationTableRoundTripsThroughCsv()
    {
        var cases = new[] { new LoadCase("G", LoadNature.Dead), new LoadCase("Q", LoadNature.Live) };
        var table = new LoadCombinationTable(cases, LoadCombinationGenerator.Generate(DesignCode.Eurocode, "", cases));
        var back = LoadCombinationTable.FromCsv(table.ToCsv());
        Assert.Equal(table.Combinations.Count, back.Combinations.Count);
        // Equal factor matrices show that every factor survives the CSV text.
        Assert.Equal(table.FactorMatrix(), back.FactorMatrix());
    }

    [Fact]
    public void CombinationTableCsvKeepsEveryDecimalAndTheColumnsAfterABlankHeader()
    {
        var table = new LoadCombinationTable(new[] { new LoadCase("G", LoadNature.Dead) },
            new[] { new LoadCombination("SLS", new Dictionary<string, double> { ["G"] = 0.875 }) });
        // 0.875 needs three decimals, so this fails if the writer rounds to fewer.
        Assert.Equal(0.875, LoadCombinationTable.FromCsv(table.ToCsv()).Combinations.Single().FactorOf("G"));

        // The header has an empty third column. The reader must drop it and still take 1.5 from
        // the fourth field as Q's factor.
        var back = LoadCombinationTable.FromCsv("Combination,G,,Q\nULS,1.35,,1.5\n");
        Assert.Equal(new[] { "G", "Q" }, back.LoadCases.Select(c => c.Name));
        Assert.Equal(1.5, back.Combinations.Single().FactorOf("Q"));
    }

    [Fact]
    public void LoadCaseCheckerFlagsCasesWithoutNature()
    {
        var model = Cantilever(0);
        model.LineElements.Single().Loads.Add(new LineLoad(new LoadCase("Misc"), new Vector3(0, 0, -1), LoadAxes.Global));
        // A case built from a name alone has no nature, and the report must quote that name.
        Assert.Contains("'Misc'", LoadCaseChecker.Check(model, DesignCode.Eurocode, false));
    }

    [Fact]
    public void ComparerFindsAMovedBeamAndNothingInACopy()
    {
        var a = Cantilever(10);
        var beam = (BeamElement)a.LineElements.Single();
        (beam.StartRelease, beam.BeamType, beam.PrestressForce, beam.Orientation) = (BeamRelease.Pinned, BeamType.Cable, 5.0, new Vector3(0, 1, 0));
        // With only these properties changed, the comparer reports nothing unique to a against a
        // fresh cantilever.
        Assert.Equal(0, ModelComparer.Compare(a, Cantilever(10), 1e-6).UniqueToFirst);
        // A three-point membrane is added so that a holds a shell b lacks.
        a.AddShell(new[] { new Vector3(0, 0, 0), new Vector3(3, 0, 0), new Vector3(3, 2, 0) }, a.ShellSec("M1", 1, ShellType.Membrane), "L0", "S1");
        a.AreaElements.Cast<ShellElement>().Single().Prestress = MembranePrestress.Isotropic(2);
        var b = new StructuralModel("moved");
        var sec = b.BeamSec("R300x200", 300, 200);
        b.AddBeam(new Vector3(0, 0, 1), new Vector3(3, 0, 1), sec, "L0", "B1");
        // b's beam sits 1 m higher, so a's beam and shell are both unique to a, giving a count of
        // 2.
        var diff = ModelComparer.Compare(a, b, 1e-6);
        Assert.Equal(2, diff.UniqueToFirst);
        // The beam listed as only in a keeps the four changed properties, so the comparer's output
        // carries them through.
        Assert.True(diff.OnlyInFirst.LineElements.Single() is BeamElement { StartRelease.Any: true, BeamType: BeamType.Cable, PrestressForce: 5.0, Orientation.Y: 1.0 });
        Assert.True(diff.OnlyInFirst.AreaElements.Cast<ShellElement>().Single().Prestress.Any);
        Assert.False(string.IsNullOrWhiteSpace(diff.Summary("a", "b")));
    }

    [Theory]
    [InlineData(PointCullMode.First, 0.0)]
    [InlineData(PointCullMode.Average, 0.005)]
    public void PointCullerMergesPointsWithinTolerance(PointCullMode mode, double x)
    {
        var points = new[] { new Vector3(0, 0, 0), new Vector3(0.01, 0, 0), new Vector3(5, 0, 0) };
        // The points at 0 and 0.01 lie within 0.05 and merge into one point counted twice, and the
        // point at 5 stays alone. First keeps x = 0, while Average gives (0 + 0.01)/2 = 0.005.
        var kept = PointCuller.Cull(points, 0.05, mode, out IReadOnlyList<int> counts);
        Assert.Equal(2, kept.Count);
        Assert.Equal(new[] { 2, 1 }, counts);
        Assert.Equal(x, kept[0].X, 9);
    }

    [Fact]
    public void NodeMergerJoinsNearNodesOfTwoBeams()
    {
        var model = new StructuralModel("two");
        var sec = model.BeamSec("R", 300, 200);
        model.AddBeam(new Vector3(0, 0, 0), new Vector3(3, 0, 0), sec, null, "a");
        // The 0.02 gap between 3 and 3.02 is below the 0.05 tolerance, so the four nodes become
        // three after one merge.
        model.AddBeam(new Vector3(3.02, 0, 0), new Vector3(6, 0, 0), sec, null, "b");
        var merged = StructuralModel.NodeMerger.Merge(model, 0.05, out int count, out int degenerate);
        Assert.Equal(1, count);
        Assert.Equal(0, degenerate);
        Assert.Equal(3, merged.Nodes.Count);
    }

    [Fact]
    public void PolylineNodeInserterSplitsEdgesAtPointsOnThem()
    {
        var line = new[] { new Vector3(0, 0, 0), new Vector3(4, 0, 0) };
        // (3, 0.001) is within 0.01 of the edge and (1, 0) lies on it, while (4.005, 2) is far off
        // and is ignored. The output is ordered along the edge, 0, 1, 3, 4, even though 3 is given
        // before 1.
        var result = PolylineNodeInserter.Insert(line, new[] { new Vector3(3, 0.001, 0), new Vector3(1, 0, 0), new Vector3(4.005, 2, 0) }, 0.01, out var inserted);
        Assert.Equal(new[] { 0.0, 1.0, 3.0, 4.0 }, result.Select(p => Math.Round(p.X, 6)));
        Assert.Equal(2, inserted.Count);
    }

    [Fact]
    public void LevelAuditListsGeometryOffItsLevel()
    {
        // This builds a named beam assignment tagged with a level, at height z.
        CurveAssignment Beam(string level, double z) => new CurveAssignment(new BeamProperty())
        {
            Name = level + z,
            Points = new[] { new Vector3(0, 0, z), new Vector3(5, 0, z) },
            Properties = { new LevelProperties(level) }
        };
        // Three beams at 3 and one at 3.4 share L1. The audit takes 3.0 as the level's height and
        // reports only the fourth beam, at index 3, as off.
        var audit = LevelPlacementAudit.Analyze(new GeometryAssignment[] { Beam("L1", 3), Beam("L1", 3), Beam("L1", 3), Beam("L1", 3.4) }, 0.01, 0);
        var off = Assert.Single(audit.Offsets);
        Assert.Equal(3, off.Index);
        Assert.Equal(3.0, audit.Levels.Single().Height, 6);
    }

    [Theory]
    [InlineData("Acero S275", 7850, 210000, MaterialType.Steel)]
    [InlineData("C30/37", 2500, 33000, MaterialType.Concrete)]
    [InlineData("Glulam GL24h", 420, 11500, MaterialType.Timber)]
    [InlineData("X", 7850, 200000, MaterialType.Steel)]
    public void MaterialClassifierUsesNameThenModulus(string name, double density, double e, MaterialType expected)
    {
        // The first three names carry a material hint. "X" carries none, so density 7850 and E
        // 200000 alone must give Steel.
        Assert.Equal(expected, MaterialClassifier.Classify(name, density, e));
    }

    [Fact]
    public void SectionsComeFromTheCatalogueAndFromDesignations()
    {
        Assert.True(SectionCatalog.Count > 0);
        Assert.True(SectionFactory.TryParse("RHS200x100x8", out var rhs));
        // The hollow area is 200·100 − (200 − 2·8)·(100 − 2·8) = 20000 − 15456 = 4544 mm². This is
        // compared to whole mm², so square corners are assumed.
        double outer = 200.0 * 100.0, inner = 184.0 * 84.0;
        Assert.Equal(outer - inner, rhs!.Area, 0);
        Assert.False(SectionFactory.TryParse("", out _));
        // Any catalogue name must be retrievable by TryGet and give a positive area.
        string name = SectionCatalog.Names.First();
        Assert.True(SectionCatalog.TryGet(name, out var fromCatalog));
        Assert.True(fromCatalog.Area > 0);
    }
}
