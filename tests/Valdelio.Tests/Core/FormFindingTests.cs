/*
 * Tests the nonlinear form-finding solver against results that follow from hand statics or a
 * closed form. The cases are a prestressed four-cable cross, a deliberately unconverged run, an
 * unprestressed mechanism, a beam-column with axial amplification, a membrane under area load
 * given two ways, and a generated cable roof. Geometry is in metres, while sections are in
 * millimetres and E in MPa, so the hand formulas scale EA by 1e3 and EI by 1e9 to reach kN and
 * kN·m².
 */
using System;
using System.Linq;
using Valdelio.Core.Analysis;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;
using Xunit;

namespace Valdelio.Tests.Core;

public class FormFindingTests
{
    /// <summary>
    /// Span is each cable's plan length, Prestress its initial tension and Load the total downward
    /// centre load.
    /// </summary>
    private const double Span = 10, Prestress = 10, Load = 20; // m, kN, kN

    /// <summary>Four cables from pinned supports at (±10, 0) and (0, ±10) to a loaded centre node.</summary>
    private static StructuralModel CableCross(double prestress)
    {
        var model = new StructuralModel("cable cross");
        model.AddMaterial("S355", MaterialType.Steel, 210000, 0.3, 7850);
        // A 20 × 20 section has 400 mm², so EA = 210000 × 400 N = 84000 kN.
        var section = model.BeamSec("cable", 20, 20, "S355");
        foreach (var end in new[] { new Vector3(Span, 0, 0), new Vector3(-Span, 0, 0), new Vector3(0, Span, 0), new Vector3(0, -Span, 0) })
        {
            model.AddCable(end, Vector3.Zero, section, null, "cable");
            // Each outer end is supported; the centre node is shared by all four cables and stays
            // free.
            model.AddSupportAt(end, false);
        }
        // Every cable gets the same initial tension; passing 0 leaves the flat net with no
        // stiffness across its plane.
        foreach (var cable in model.LineElements.OfType<BeamElement>()) cable.PrestressForce = prestress;
        model.AddPointLoad(Vector3.Zero, new Vector3(0, 0, -Load), Vector3.Zero);
        return model;
    }

    [Fact]
    public void CableNetSagsToTheShapeAndForcesOfStatics()
    {
        var model = CableCross(Prestress);
        var result = new FormFinding().SolveCase(model, SolverUnits.Metres, null);

        // Statics of the sagged cross: 4·T·s/l = W, T = T0 + EA·(l − a)/a, l = √(a² + s²).
        double ea = 210000 * 20 * 20 / 1000.0;
        // Tension grows with the cable's elastic stretch: its length goes from a = Span to l =
        // √(a² + s²).
        double Tension(double s) => Prestress + ea * (Math.Sqrt(Span * Span + s * s) - Span) / Span;
        double lo = 0, hi = Span;
        // Bisection works because the total vertical pull 4·T·s/l rises with sag s; if it exceeds
        // the load, the sag is too large. 200 halvings take the interval far below double
        // precision.
        for (int i = 0; i < 200; i++)
        {
            double s = 0.5 * (lo + hi);
            if (4 * Tension(s) * s / Math.Sqrt(Span * Span + s * s) > Load) hi = s; else lo = s;
        }
        // This gives a sag of about 0.48 m: at s = 0.48, T ≈ 106.8 kN and 4·T·s/l ≈ 20.5 kN.
        double sag = 0.5 * (lo + hi), t = Tension(sag), l = Math.Sqrt(Span * Span + sag * sag);

        int centre = model.NodeAt(Vector3.Zero).Id;
        Assert.InRange(sag, 0.4, 0.6);
        // Index 2 is the vertical displacement, which must equal the hand sag to four decimals.
        Assert.Equal(-sag, result.Displacements[centre][2], 4);
        // By symmetry the centre does not move sideways.
        Assert.Equal(0, result.Displacements[centre][0], 6);
        // Entry 6 of every member's end forces is compared with the hand tension.
        Assert.All(result.MemberEndForces.Values, f => Assert.Equal(t, f[6], 2));
        Assert.All(result.Reactions.Values, r =>
        {
            // Each support carries the vertical share of one cable's tension, T·s/l, about 5 kN.
            Assert.Equal(t * sag / l, r[2], 2);
            // Each cable lies along x or along y, so the sum of the two absolute horizontal
            // reactions is that cable's horizontal pull T·a/l.
            Assert.Equal(t * Span / l, Math.Abs(r[0]) + Math.Abs(r[1]), 2);
        });
        Assert.DoesNotContain(result.Warnings, w => w.Contains("converge"));
    }

    [Fact]
    public void TooFewIterationsAreReportedAndTheUnloadedShapeKept()
    {
        // One load step with one iteration cannot reach equilibrium from the flat start.
        var options = new FormFindingOptions { LoadSteps = 1, MaxIterations = 1 };
        var result = new FormFinding(options).SolveCase(CableCross(Prestress), SolverUnits.Metres, null);

        Assert.Contains(result.Warnings, w => w.Contains("did not converge in load step 1 of 1"));
        // The unconverged step must leave every node at its unloaded height.
        Assert.All(result.Displacements.Values, d => Assert.Equal(0, d[2]));
        // The text summary carries the same non-convergence note.
        Assert.Contains("did not converge", new FormFinding(options).RunAndSummarise(CableCross(Prestress), null, 1000));
    }

    [Fact]
    public void AFlatNetWithoutPrestressIsAMechanism()
    {
        // With zero prestress, the flat cross has no stiffness against the vertical load, and the
        // solver has to throw instead of returning a result.
        Assert.Throws<AnalysisException>(() => new FormFinding().SolveCase(CableCross(0), SolverUnits.Metres, null));
    }

    [Fact]
    public void BeamColumnDeflectionIsAmplifiedByItsAxialLoad()
    {
        // Pinned–roller 100×100 member, 6 m, 8 elements, half its Euler load plus 1 kN at midspan.
        const double length = 6, q = 1;
        var model = new StructuralModel("beam-column");
        model.AddMaterial("S355", MaterialType.Steel, 210000, 0.3, 0);
        var section = model.BeamSec("100x100", 100, 100, "S355");
        // Eight elements of 0.75 m, so a node sits exactly at midspan.
        for (int i = 0; i < 8; i++)
            model.AddBeam(new Vector3(length * i / 8, 0, 0), new Vector3(length * (i + 1) / 8, 0, 0), section, null, "member");
        model.Add(new Support(1, model.NodeAt(Vector3.Zero), true, true, true, true, false, false));
        model.Add(new Support(2, model.NodeAt(new Vector3(length, 0, 0)), false, true, true, false, false, false));
        // I = 100⁴/12 mm⁴; EI = 210000 × 8.33e6 N·mm² / 1e9 = 1750 kN·m².
        double ei = 210000 * Math.Pow(100, 4) / 12 / 1e9; // kN·m²
        // Half the Euler load: 0.5 × π² × 1750 / 36 ≈ 239.9 kN.
        double p = 0.5 * Math.PI * Math.PI * ei / (length * length);
        // The axial load pushes the roller end toward the pinned end, putting the member in
        // compression.
        model.AddPointLoad(new Vector3(length, 0, 0), new Vector3(-p, 0, 0), Vector3.Zero);
        model.AddPointLoad(new Vector3(length / 2, 0, 0), new Vector3(0, 0, -q), Vector3.Zero);

        var result = new FormFinding().SolveCase(model, SolverUnits.Metres, null);
        var linear = LinearAnalysis.Solve(model, SolverUnits.Metres);

        // Beam-column under a central load: δ = Q/(2·P·k)·(tan(kL/2) − kL/2), k = √(P/EI).
        double k = Math.Sqrt(p / ei);
        // k ≈ 0.370 per m and kL/2 ≈ 1.111, so δ ≈ 5.1 mm, about twice the linear value, as 1/(1 −
        // P/Pcr) = 2 predicts.
        double exact = q / (2 * p * k) * (Math.Tan(k * length / 2) - k * length / 2);
        int mid = model.NodeAt(new Vector3(length / 2, 0, 0)).Id;
        // The nonlinear result may differ from the closed form by 2%.
        Assert.Equal(-exact, result.Displacements[mid][2], 0.02 * exact);
        // The linear solve ignores the axial load: Q·L³/(48·EI) = 216/84000 ≈ 2.6 mm, checked
        // within 1% of the exact deflection.
        Assert.Equal(-q * Math.Pow(length, 3) / (48 * ei), linear.Displacements[mid][2], 0.01 * exact);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PrestressedMembraneCarriesItsAreaLoadToTheSupports(bool asPressure)
    {
        // 1 kN/m² downwards on 2 m × 2 m, as a vector load (kN/m²) or as a pressure along the +z normal (N/mm²).
        var model = new StructuralModel("membrane");
        model.AddMaterial("PVC", MaterialType.Other, 600, 0.3, 0);
        var section = model.ShellSec("fabric", 1, ShellType.Membrane, "PVC");
        // Four 1 m square panels meet at the centre node (1, 1).
        for (int i = 0; i < 2; i++)
            for (int j = 0; j < 2; j++)
                model.AddShell(new[] { new Vector3(i, j, 0), new Vector3(i + 1, j, 0), new Vector3(i + 1, j + 1, 0), new Vector3(i, j + 1, 0) }, section, null, "panel");
        // Every node except the centre is supported, giving eight supports.
        foreach (var node in model.Nodes.ToList())
            if (node.Position.X != 1 || node.Position.Y != 1) model.AddSupportAt(node.Position, false);
        var wind = new LoadCase("wind", LoadNature.Wind);
        foreach (var shell in model.AreaElements.OfType<ShellElement>())
        {
            shell.Prestress = MembranePrestress.Isotropic(2);
            // -0.001 N/mm² against the +z normal is 1 kN/m² downward, the same load as the vector
            // form.
            shell.Loads.Add(asPressure ? new AreaPressureLoad(wind, -0.001) : new AreaVectorLoad(wind, new Vector3(0, 0, -1)));
        }

        // The case name selects the wind loads added to the shells.
        var result = new FormFinding().SolveCase(model, SolverUnits.Metres, "wind");

        // 1 kN/m² over 4 m² gives 4 kN, which the supports must return upward.
        Assert.Equal(4.0, result.Reactions.Values.Sum(r => r[2]), 6);
        // The free centre must sag more than 10 mm.
        Assert.True(result.Displacements[model.NodeAt(new Vector3(1, 1, 0)).Id][2] < -0.01);
        Assert.DoesNotContain(result.Warnings, w => w.Contains("converge"));
    }

    [Fact]
    public void BuiltInCableRoofFindsItsPrestressedShape()
    {
        // Its struts can twist freely between cables: form finding holds that rotation instead of refusing the model.
        var model = new StructuralModel("roof");
        model.AddMaterial("S355", MaterialType.Steel, 210000, 0.3, 7850);
        model.BuildCableRoof(Vector3.Zero, 30, 25, 10, 6, 1, true, 200, 2, 4, 5, 0, 0, 0.5, true, model.BeamSec("RS600x400", 600, 400, "S355"), "S355");

        var result = new FormFinding().SolveCase(model, SolverUnits.Metres, null);

        Assert.DoesNotContain(result.Warnings, w => w.Contains("converge"));
        // Prestress alone has to move the roof away from its generated geometry.
        Assert.True(result.Displacements.Values.Max(d => Math.Abs(d[2])) > 1e-4);
        for (int axis = 0; axis < 3; axis++)
            Assert.Equal(0, result.Reactions.Values.Sum(r => r[axis]), 3); // the prestress balances itself
    }
}
