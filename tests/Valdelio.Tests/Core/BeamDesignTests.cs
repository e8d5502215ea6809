using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Valdelio.Core.Analysis;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Reporting;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Xunit;

namespace Valdelio.Tests.Core;

public class BeamDesignTests
{
    /// <summary>A 6 m simply supported beam of two members under a midspan load: M = P·L/4.</summary>
    private static (StructuralModel Model, AnalysisResult Result) SimpleBeam(double load)
    {
        var model = new StructuralModel("beam");
        model.AddMaterial("S355", MaterialType.Steel, 210000, 0.3, 7850);
        var section = model.BeamSec("200x100", 200, 100, "S355");
        model.AddBeam(new Vector3(0, 0, 0), new Vector3(3, 0, 0), section, null, "left");
        model.AddBeam(new Vector3(3, 0, 0), new Vector3(6, 0, 0), section, null, "right");
        model.Add(new Support(1, model.NodeAt(Vector3.Zero), true, true, true, true, false, false));
        model.Add(new Support(2, model.NodeAt(new Vector3(6, 0, 0)), false, true, true, false, false, false));
        model.AddPointLoad(new Vector3(3, 0, 0), new Vector3(0, 0, -load), Vector3.Zero);
        return (model, LinearAnalysis.Solve(model, SolverUnits.Metres));
    }

    [Fact]
    public void AnalysedBeamUtilisationMatchesTheHandCheck()
    {
        var (model, result) = SimpleBeam(10);
        double expected = 15e6 / (100 * 200.0 * 200 / 6) / 355; // M / (Wy·fy)

        var checks = BeamDesign.Check(model, result);
        Assert.Equal(2, checks.Count);
        Assert.All(checks.Values, u =>
        {
            Assert.Equal(expected, u.Combined, 4);
            Assert.Equal("bendingY", u.Governing);
        });

        var report = BeamDesignReport.Build(model, result, null, SolverUnits.Metres);
        Assert.Equal(2, report.Count);
        Assert.Equal(expected, report.MaxOverallUtilisation, 4);
        Assert.Equal(0, report.OverstressedCountOverall);
        Assert.All(report.Members, m => Assert.Equal(15, Math.Abs(m.My), 3));
    }

    [Theory]
    [InlineData(false, 0.8)]
    [InlineData(true, 0.5)]
    public void MemberCheckAddsTheAxialAndBendingRatios(bool axialOnly, double expected)
    {
        // 200×100: A = 20 000 mm², Wy = 666 667 mm³, Wz = 333 333 mm³; ratios 0.5 + 0.2 + 0.1 at the end.
        var section = new SolidRectangleSection("200x100", 200, 100);
        var forces = new double[12];
        forces[6] = -0.5 * 20000 * 355 / 1000;
        forces[10] = 0.2 * section.SectionModulusY * 355 / 1e6;
        forces[11] = -0.1 * section.SectionModulusZ * 355 / 1e6;

        var u = BeamDesign.CheckMember(7, forces, section, 355, axialOnly);

        Assert.Equal(expected, u.Combined, 4);
        Assert.Equal("axial", u.Governing);
        Assert.Equal(1, u.GoverningEnd);
    }

    [Theory]
    [InlineData(-500, true, 1.360, 0.364, 1294)]
    [InlineData(500, false, 0, 1, 0)]
    public void FlexuralBucklingOfA100SquareOver3Metres(double axial, bool relevant, double slenderness, double chi, double resistance)
    {
        // λ̄ = Lcr/(i·π·√(E/fy)), curve c (α = 0.49): Φ = ½(1 + α(λ̄ − 0.2) + λ̄²), χ = 1/(Φ + √(Φ² − λ̄²)).
        var b = BeamDesign.FlexuralBuckling(axial, new SolidRectangleSection("100x100", 100, 100), 210000, 355, 3000, 3000);

        Assert.Equal(relevant, b.Relevant);
        Assert.Equal(slenderness, b.GoverningSlenderness, 3);
        Assert.Equal(chi, b.Chi, 3);
        Assert.Equal(resistance, b.Resistance, 0);
        Assert.Equal(relevant ? 500 / b.Resistance : 0, b.Utilisation, 6);
    }

    [Fact]
    public void BeamDesignPdfHasTheSummaryAndALinkedSheetPerMember()
    {
        var (model, result) = SimpleBeam(10);

        string all = Latin1(BeamDesignPdf.Build(model, result, SolverUnits.Metres));
        string one = Latin1(BeamDesignPdf.Build(model, result, SolverUnits.Metres, null, new[] { 2 }));

        Assert.StartsWith("%PDF-1.4", all);
        Assert.Contains("/Count 3", all);                        // summary page + two member sheets
        Assert.Equal(2, Regex.Matches(all, "/Subtype /Link").Count);
        Assert.Contains("(Member left \\(#1\\)) Tj", all);
        Assert.Contains("(Beam design summary ", all);
        int xref = int.Parse(Regex.Match(all, @"startxref\n(\d+)\n%%EOF").Groups[1].Value);
        Assert.StartsWith("xref\n0 ", all.Substring(xref));
        Assert.Contains("/Count 1", one);                        // one chosen member: its sheet only
        Assert.Contains("(Member right \\(#2\\)) Tj", one);
        Assert.DoesNotContain("Beam design summary", one);
    }

    [Fact]
    public void BeamDesignPdfKeepsAccentedLetters()
    {
        var (model, result) = SimpleBeam(10);
        model.LineElements.First().Name = "señal";

        string one = Latin1(BeamDesignPdf.Build(model, result, SolverUnits.Metres, null, new[] { 1 }));

        Assert.Contains("(Member señal \\(#1\\)) Tj", one);
    }

    [Fact]
    public void OptimizerPicksTheLightestCatalogueSectionThatPasses()
    {
        var (model, result) = SimpleBeam(100); // M = 150 kN·m
        var sorted = SectionCatalog.All("IPE ");

        var optimization = SectionOptimizer.Optimize(model, result, sorted, 0.1, units: SolverUnits.Metres);

        var chosen = optimization.Choices.Select(c => c.Section).Distinct().Single();
        double Utilisation(CrossSection s) => BeamDesign.CheckMember(1, result.MemberEndForces[1], s, 355).Combined;
        int index = sorted.ToList().IndexOf(chosen);
        Assert.True(index > 0);
        Assert.InRange(Utilisation(chosen), 0.5, 0.9);
        Assert.True(sorted.Take(index).All(s => Utilisation(s) > 0.9));

        var converged = SectionOptimizer.OptimizeConverged(model, SolverUnits.Metres, Array.Empty<LoadCombination>(), sorted);
        Assert.True(converged.Converged);
        Assert.All(converged.Model.LineElements.OfType<BeamElement>(),
            b => Assert.Equal(chosen.StandardName, ((BeamSectionProperty)b.Property).Section.StandardName));
    }

    private static string Latin1(byte[] bytes) => Encoding.GetEncoding("ISO-8859-1").GetString(bytes);
}
