/*
 * Exercises the load, support and load-combination components. The tests cover load cases set by
 * dropdowns and carried into loads, line-load axes, point loads and supports deconstructed back,
 * Eurocode and code-preset combination factors, and a load viewer whose colours and hidden cases
 * are checked. Solve adds the given objects to a new document, makes each (from, output, to,
 * input) wire and solves; With sets persistent data on inputs beforehand, and Out, OutList and
 * Warning read the results. Canvas clicks go through ClickableCanvas, which shows a document on a
 * form, lays it out by rendering once and presses the mouse at points computed from a component's
 * bounds.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Components.Loads;
using Valdelio.Grasshopper.Types;
using Xunit;

namespace Valdelio.Tests.Grasshopper;

public class LoadsTests
{
    // Puts the components on a document, wires each (from, output, to, input), sets user input on inputs and solves.
    private static GH_Document Solve(IEnumerable<IGH_DocumentObject> objects, params (GH_Component From, int Output, GH_Component To, int Input)[] wires)
    {
        var document = new GH_Document();
        foreach (var obj in objects)
            document.AddObject(obj, false);
        foreach (var (from, output, to, input) in wires)
            to.Params.Input[input].AddSource(from.Params.Output[output]);
        document.NewSolution(false);
        return document;
    }

    /// <summary>
    /// Persistent data is set before the component joins a document, so the first solution already
    /// sees it; the same instance is returned so calls can be nested.
    /// </summary>
    private static T With<T>(T component, params (int Input, object Value)[] inputs) where T : GH_Component
    {
        foreach (var (input, value) in inputs)
            component.Params.Input[input].SetPersistentData(value);
        return component;
    }

    /// <summary>
    /// Single fails unless the output holds exactly one item across all branches.
    /// </summary>
    private static object Out(GH_Component component, int output) =>
        component.Params.Output[output].VolatileData.AllData(true).Single().ScriptVariable();

    private static IList<object> OutList(GH_Component component, int output) =>
        component.Params.Output[output].VolatileData.AllData(true).Select(g => g.ScriptVariable()).ToList();

    private static string Warning(GH_ActiveObject component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single();

    [Fact]
    public void LoadCaseFromTheDropdownsCarriesIntoEveryLoadWithItsValues()
    {
        // Inputs 0 to 2 set the name, a self-weight multiplier of 0.5 and the description, and the
        // two dropdowns set the nature and the case type by enum value.
        var loadCase = With(new GH_LoadCaseComponent(), (0, "Office"), (1, 0.5), (2, "γQ"));
        loadCase.SetSelected(0, (int)LoadNature.Live);
        loadCase.SetSelected(1, (int)LoadCaseType.Permanent);
        // Start force -2 and end force -4 along Z, with a start position of 0.25; the end position
        // and axes are left unset and are expected to come out as 1.0 and Local.
        var line = With(new GH_LineLoad(), (1, new Vector3d(0, 0, -2)), (2, new Vector3d(0, 0, -4)), (3, 0.25));
        var patch = With(new GH_LoadPatch(), (1, new Vector3d(0, 0, -3)));
        // Dropdown 0 set to 1 is expected to give the OneWayX distribution.
        patch.SetSelected(0, 1);
        var pressure = With(new GH_AreaPressureLoad(), (1, 0.004));
        var vector = With(new GH_AreaVectorLoad(), (1, new Vector3d(1.5, 0, 0)));
        var mass = With(new GH_AddedMass(), (1, 250.0));
        var loads = new GH_Component[] { line, patch, pressure, vector, mass };
        // The load case goes first in the object list, and its output 0 is wired into input 0 of
        // every load.
        Solve(loads.Prepend(loadCase), loads.Select(l => ((GH_Component)loadCase, 0, l, 0)).ToArray());

        var created = (LoadCase)Out(loadCase, 0);
        Assert.Equal(("Office", LoadNature.Live, LoadCaseType.Permanent, 0.5, "γQ"),
            (created.Name, created.Nature, created.Type, created.SelfWeightMultiplier, created.Description));
        Assert.All(loads, l => Assert.Equal("Office", ((Load)Out(l, 0)).CaseName));

        var lineLoad = (LineLoad)Out(line, 0);
        Assert.Equal((new Vector3(0, 0, -2), new Vector3(0, 0, -4), 0.25, 1.0, LoadAxes.Local),
            (lineLoad.ForcePerLengthStart, lineLoad.ForcePerLengthEnd, lineLoad.StartPosition, lineLoad.EndPosition, lineLoad.Axes));
        var patchLoad = (LoadPatch)Out(patch, 0);
        Assert.Equal((new Vector3(0, 0, -3), LoadPatchDistribution.OneWayX), (patchLoad.ForcePerArea, patchLoad.Distribution));
        Assert.Equal(0.004, ((AreaPressureLoad)Out(pressure, 0)).Pressure);
        Assert.Equal(new Vector3(1.5, 0, 0), ((AreaVectorLoad)Out(vector, 0)).ForcePerArea);
        var added = (AddedMassLoad)Out(mass, 0);
        // Added mass without further inputs is expected to spread over the full element and point
        // straight down.
        Assert.Equal((250.0, MassDistribution.FullElement, new Vector3(0, 0, -1)), (added.Value, added.Distribution, added.Direction));
    }

    [Theory]
    [InlineData("global", null, LoadAxes.Global)]
    [InlineData("global", 0, LoadAxes.Local)]
    [InlineData("local", 1, LoadAxes.Global)]
    public void LineLoadAxesFollowTheDropdownUnlessTheInputIsWired(string dropdown, int? axesInput, LoadAxes expected)
    {
        var line = With(new GH_LineLoad(), (1, new Vector3d(0, 0, -1)));
        // Dropdown index 0 means local and index 1 means global. When input 5 is wired, its
        // integer decides instead, 0 giving Local and 1 giving Global, whatever the dropdown says.
        line.SetSelected(0, dropdown == "local" ? 0 : 1);
        var objects = new List<IGH_DocumentObject> { line };
        if (axesInput.HasValue)
        {
            var axes = new global::Grasshopper.Kernel.Parameters.Param_Integer();
            axes.SetPersistentData(axesInput.Value);
            line.Params.Input[5].AddSource(axes);
            objects.Add(axes);
        }
        Solve(objects);

        var load = (LineLoad)Out(line, 0);
        Assert.Equal(expected, load.Axes);
        // Without a case wired in, the load books against the default dead case.
        Assert.Equal(("Dead", LoadNature.Dead, LoadCaseType.Permanent), (load.Case.Name, load.Case.Nature, load.Case.Type));
    }

    [Fact]
    public void LoadCaseWithoutANameGivesTheComponentsWarning()
    {
        // A name made only of whitespace counts as missing: one warning and no output.
        var loadCase = With(new GH_LoadCaseComponent(), (0, " "));
        Solve(new[] { loadCase });
        Assert.Equal("Load case name is required.", Warning(loadCase));
        Assert.Empty(loadCase.Params.Output[0].VolatileData.AllData(true));
    }

    [Fact]
    public void PointLoadOnANodeDrawsItsArrowsAndDeconstructsBack()
    {
        // Id 4 at (3,0,0), with a force of -10 along Z and a moment of 2 about Y.
        var point = With(new GH_PointLoad(), (0, 4), (1, new Point3d(3, 0, 0)), (2, new Vector3d(0, 0, -10)), (3, new Vector3d(0, 2, 0)));
        var deconstruct = new GH_DeconstructLoad();
        Solve(new GH_Component[] { point, deconstruct }, (point, 0, deconstruct, 0));

        // Output 0 wraps a point assignment, and the force and moment sit on its load property.
        // The integer id comes back as the text "4", and the name defaults to Load.
        var assignment = (PointAssignment)((GH_GeometryAssignment)point.Params.Output[0].VolatileData.AllData(true).Single()).Value;
        var property = (LoadProperty)assignment.Property;
        Assert.Equal(("4", "Load", new Vector3(3, 0, 0), new Vector3(0, 0, -10), new Vector3(0, 2, 0)),
            (assignment.Id, assignment.Name, assignment.Point, property.Force, property.Moment));
        Assert.Equal(2, OutList(point, 3).Count);   // one arrow for the force, one (two-headed) for the moment

        // The deconstructor's first five outputs give back the id, name, point, force and moment
        // as Rhino types.
        Assert.Equal(new object[] { "4", "Load", new Point3d(3, 0, 0), new Vector3d(0, 0, -10), new Vector3d(0, 2, 0) },
            Enumerable.Range(0, 5).Select(i => Out(deconstruct, i)));
    }

    [Fact]
    public void SupportFixitiesToggledOnTheCanvasAndSpringsFromTheMenuDeconstructBack()
    {
        var support = With(new GH_Support(), (0, 7), (1, new Point3d(1, 2, 0)));
        var deconstruct = new GH_DeconstructSupport();
        var document = Solve(new GH_Component[] { support, deconstruct }, (support, 0, deconstruct, 0));

        using var form = new Form();
        // The support is placed at (300, 60) and the document rendered once, so its bounds are
        // known before the clicks.
        var canvas = ClickableCanvas.Show(form, document, support, new PointF(300, 60));
        // Toggles lie in two rows of three under the component body: free Tz, fix Rx.
        var bounds = support.Attributes.Bounds;
        // Each toggle is a third of the width left after 16 pixels of margins and gaps, and the
        // rows start 44 pixels above the bottom. With a width of 100, a toggle is 28 wide and axis
        // 2 is centred at X + 4 + 64 + 14 = X + 82.
        float width = (bounds.Width - 16f) / 3f, top = bounds.Bottom - 44f;
        PointF Toggle(int row, int axis) => new PointF(bounds.X + 4f + axis * (width + 4f) + width / 2f, top + row * 22f + 9f);
        // Row 0 holds translations and row 1 rotations. Afterwards Tx, Ty and Rx are expected to
        // be fixed, and Tz, Ry and Rz free.
        canvas.MouseDownAt(Toggle(0, 2));
        canvas.MouseDownAt(Toggle(1, 0));

        var menu = new ContextMenuStrip();
        support.AppendAdditionalMenuItems(menu);
        // The menu item is clicked before the spring inputs are looked up by name; Single fails if
        // either input is missing.
        menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Hide spring inputs").PerformClick();
        support.Params.Input.Single(p => p.Name == "Spring Stiffness").SetPersistentData(new Vector3d(1000, 2000, 0));
        support.Params.Input.Single(p => p.Name == "Rotational Spring Stiffness").SetPersistentData(new Vector3d(0, 0, 500));
        // Re-solving lets the deconstructor see the new toggles and springs.
        support.ExpireSolution(true);

        // The fifteen outputs are the id, name and point, then six fixities in Tx, Ty, Tz, Rx, Ry,
        // Rz order, then the translational and rotational spring stiffness per axis.
        Assert.Equal(new object[] { "7", "Support", new Point3d(1, 2, 0), true, true, false, true, false, false, 1000.0, 2000.0, 0.0, 0.0, 0.0, 500.0 },
            Enumerable.Range(0, 15).Select(i => Out(deconstruct, i)));
        Assert.Equal(3, OutList(support, 1).Count);   // cones for Tx and Ty, a box for Rx

        // A wired restraint input wins over the toggle.
        var fixZ = new global::Grasshopper.Kernel.Parameters.Param_Boolean();
        fixZ.SetPersistentData(true);
        document.AddObject(fixZ, false);
        support.Params.Input.Single(p => p.Name == "Tz").AddSource(fixZ);
        document.NewSolution(false);
        // Output 5 is the Tz fixity, now true from the wired input even though its toggle was
        // freed.
        Assert.Equal(true, Out(deconstruct, 5));

        // The toggles and the shown spring inputs come back from a saved file.
        var chunk = new GH_LooseChunk("support");
        // Write and Read use the chunk directly, without a binary round trip.
        support.Write(chunk);
        var restored = new GH_Support();
        restored.Read(chunk);
        // Six flags, translations first and then rotations.
        Assert.Equal(new[] { true, true, true, true, false, false }, restored.Translation.Concat(restored.Rotation));
        Assert.Contains(restored.Params.Input, p => p.Name == "Rotational Spring Stiffness");
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DeconstructingTheOtherKindOfAssignmentGivesTheComponentsWarning(bool supportIntoLoadDeconstructor)
    {
        // Each source feeds the deconstructor of the other kind. The point load gets id 1 on input
        // 0; the support gets only a point.
        GH_Component source = supportIntoLoadDeconstructor
            ? With(new GH_Support(), (1, new Point3d(0, 0, 0)))
            : With(new GH_PointLoad(), (0, 1), (1, new Point3d(0, 0, 0)));
        GH_Component deconstruct = supportIntoLoadDeconstructor ? new GH_DeconstructLoad() : new GH_DeconstructSupport();
        Solve(new[] { source, deconstruct }, (source, 0, deconstruct, 0));
        Assert.Equal(supportIntoLoadDeconstructor ? "The input is not a point load." : "The input is not a support.", Warning(deconstruct));
    }

    /// <summary>
    /// Wraps a bare case, holding only a name and a nature, in its Grasshopper type.
    /// </summary>
    private static GH_LoadCase Case(string name, LoadNature nature) => new(new LoadCase(name, nature));

    // Combinations by the words of their name before the factors ("ULS1 (6.10a)", "SLS frequent"), with the factors of G, Q and W.
    private static Dictionary<string, (double G, double Q, double W)> Factors(GH_Component combinations) =>
        OutList(combinations, 0).Cast<LoadCombination>().ToDictionary(
            c => string.Join(" ", c.Name.Split(' ').TakeWhile(w => !char.IsDigit(w[0]) && w[0] != '_')),
            c => (c.FactorOf("G"), c.FactorOf("Q"), c.FactorOf("W")));

    [Fact]
    public void EurocodeCombinationsUseTheGivenFactorsAndSixTenAB()
    {
        // Inputs 1 to 5 give 1.35 on G, 1.5 on the variable actions, ξ 0.85, ψ0 0.7 for Q and ψ0
        // 0.6 for W, as the expected factors below show; inputs 7 and 8 are set true.
        var combinations = With(new GH_EurocodeLoadCombinations(), (1, 1.35), (2, 1.5), (3, 0.85), (4, 0.7), (5, 0.6), (7, true), (8, true));
        // Three cases, G dead, Q live and W wind, named so that FactorOf can find them.
        combinations.Params.Input[0].SetPersistentData(Case("G", LoadNature.Dead), Case("Q", LoadNature.Live), Case("W", LoadNature.Wind));
        Solve(new[] { combinations });

        var factors = Factors(combinations);
        // Eight combinations: 6.10a and 6.10b for each of the two leading actions, one with
        // favourable G, and three SLS.
        Assert.Equal(new[] { "ULS1 (6.10a)", "ULS1 (6.10b)", "ULS2 (6.10a)", "ULS2 (6.10b)", "ULS3 (G inf)", "SLS characteristic", "SLS frequent", "SLS quasi-permanent" }, factors.Keys);
        Assert.Equal((1.35, 1.5 * 0.7, 1.5 * 0.6), factors["ULS1 (6.10a)"]);      // 6.10a: the variable actions at ψ0
        Assert.Equal((0.85 * 1.35, 1.5, 1.5 * 0.6), factors["ULS1 (6.10b)"]);     // 6.10b: ξγG with the leading imposed load
        Assert.Equal((0.85 * 1.35, 1.5 * 0.7, 1.5), factors["ULS2 (6.10b)"]);     // and with the leading wind
        Assert.Equal((1.0, 0.0, 1.5), factors["ULS3 (G inf)"]);                   // favourable permanent action with wind
        Assert.Equal((1.0, 0.5, 0.0), factors["SLS frequent"]);                   // ψ1 on the imposed load
        // Output 2 is text that begins with a header row naming the cases.
        Assert.StartsWith("ID,G,Q,W", (string)Out(combinations, 2));
        Assert.Equal("8 combinations", combinations.Message);
    }

    // The first two combinations' factors on G, Q and W: the imposed load leads in both (6.10a, 6.10b), or the wind leads in the second (6.10).
    [Theory]
    [InlineData(0, 0, false, 1.35, 1.5, 1.5 * 0.6, 1.35, 1.5 * 0.7, 1.5)]               // no preset, simplified: Expression 6.10, not the ACI set
    [InlineData(1, 0, false, 1.35, 1.5 * 0.7, 1.5 * 0.6, 0.85 * 1.35, 1.5, 1.5 * 0.6)]  // EC0 Ka, expressions 6.10a/6.10b
    [InlineData(1, 1, false, 1.35, 1.5, 1.5 * 0.6, 1.35, 1.5 * 0.7, 1.5)]               // EC0 Ka, expression 6.10
    [InlineData(2, 0, true, 1.35, 1.5 * 0.7, 1.5 * 0.6, 0.89 * 1.35, 1.5, 1.5 * 0.6)]   // Norwegian annex: 6.10a/6.10b with ξ = 0.89, and SLS
    public void CodePresetsGiveTheirCodesFactors(int preset, int variant, bool includeSls, double g1, double q1, double w1, double g2, double q2, double w2)
    {
        // Input 1 switches the SLS combinations on; dropdown 0 picks the preset and dropdown 1 the
        // variant.
        var combinations = With(new GH_CodeLoadCombinations(), (1, includeSls));
        combinations.Params.Input[0].SetPersistentData(Case("G", LoadNature.Dead), Case("Q", LoadNature.Live), Case("W", LoadNature.Wind));
        combinations.SetSelected(0, preset);
        combinations.SetSelected(1, variant);
        Solve(new[] { combinations });

        var combos = OutList(combinations, 0).Cast<LoadCombination>().ToList();
        // Only the first two combinations are compared, as six factors in G, Q, W order.
        Assert.Equal(new[] { g1, q1, w1, g2, q2, w2 }, combos.Take(2).SelectMany(c => new[] { c.FactorOf("G"), c.FactorOf("Q"), c.FactorOf("W") }));
        Assert.Equal(includeSls, combos.Any(c => c.Name.StartsWith("SLS")));
        // Output 1 lists the names in the same order as the combinations in output 0.
        Assert.Equal(combos.Select(c => (object)c.Name), OutList(combinations, 1));
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void CombinationsWithoutAnyNamedCaseGiveTheComponentsWarning(bool codeComponent, bool loadWithoutCase)
    {
        // A model whose only load has no case, or a model without loads: no case to combine.
        var model = ModelWithBeamAndShell();
        // A case with an empty name counts as no case, just like a model without loads.
        if (loadWithoutCase)
            model.LineElements.Single().Loads.Add(new LineLoad(new LoadCase(""), new Vector3(0, 0, -1), LoadAxes.Global));
        GH_Component combinations = codeComponent ? new GH_CodeLoadCombinations() : new GH_EurocodeLoadCombinations();
        combinations.Params.Input[0].SetPersistentData(new GH_Model(model));
        Solve(new[] { combinations });
        // The two components word the same warning differently.
        Assert.Equal(codeComponent ? "No load cases were supplied." : "No Valdelio load cases were supplied.", Warning(combinations));
        Assert.Empty(combinations.Params.Output[0].VolatileData.AllData(true));
    }

    [Fact]
    public void LoadCasesTypedAsTextGetTheirNatureAndEurocodeCombinesThem()
    {
        var line = With(new GH_LineLoad(), (1, new Vector3d(0, 0, -1)));
        // Six case names on input 0 give six loads. The first four are read by their text as dead,
        // live, wind and superimposed dead.
        line.Params.Input[0].SetPersistentData("DL", "LL", "Wind", "SDL roof", "G", "Q");
        Solve(new[] { line });
        var loads = OutList(line, 0).Cast<LineLoad>().ToList();
        Assert.Equal(new[] { LoadNature.Dead, LoadNature.Live, LoadNature.Wind, LoadNature.SuperimposedDead }, loads.Take(4).Select(l => l.Case.Nature).ToArray());

        var model = ModelWithBeamAndShell();
        // Only the G and Q loads go onto the beam, so Eurocode finds one dead and one live case
        // and makes a single combination.
        model.LineElements.Single().Loads.AddRange(loads.Skip(4));
        var combinations = new GH_EurocodeLoadCombinations();
        combinations.Params.Input[0].SetPersistentData(new GH_Model(model));
        Solve(new[] { combinations });
        Assert.Equal((1.35, 1.5, 0.0), Factors(combinations).Single().Value);   // ULS1: 1.35 G + 1.5 Q
    }

    private static StructuralModel ModelWithBeamAndShell()
    {
        // A steel beam 4 long along X and a 4 by 3 shell whose edge it shares, with E 210000, ν
        // 0.3 and density 7850.
        var model = new StructuralModel("loads");
        model.AddMaterial("S355", MaterialType.Steel, 210000, 0.3, 7850);
        model.AddBeam(new Vector3(0, 0, 0), new Vector3(4, 0, 0), model.BeamSec("R300x200", 300, 200, "S355"), "L0", "B1");
        model.AddShell(new[] { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 3, 0), new Vector3(0, 3, 0) },
            model.ShellSec("Slab200", 200, ShellType.ShellKL), "L0", "S1");
        return model;
    }

    /// <summary>
    /// If the field is missing, GetField returns null and the first call to Previews throws.
    /// </summary>
    private static readonly FieldInfo PreviewField = typeof(GH_ValdelioComponent).GetField("_previewGeometry", BindingFlags.NonPublic | BindingFlags.Instance)!;

    private static List<(GeometryBase Geometry, Color Color)> Previews(GH_Component component) =>
        (List<(GeometryBase, Color)>)PreviewField.GetValue(component)!;

    [Fact]
    public void LoadViewerColoursTheLoadsOfAModelAndHidesACaseClickedOnTheCanvas()
    {
        // Loads made by the components, put on their elements: a line load on the beam, area loads on the shell.
        var line = With(new GH_LineLoad(), (0, "Live"), (1, new Vector3d(0, 0, -2)));
        var vector = With(new GH_AreaVectorLoad(), (0, "Wind"), (1, new Vector3d(0, 0, -3)));
        var pressure = With(new GH_AreaPressureLoad(), (0, "Dead"), (1, 0.004));
        // The three loads take their cases as text: a live line load of 2 downward, a wind vector
        // of 3 downward and a dead pressure of 0.004.
        Solve(new GH_Component[] { line, vector, pressure });
        var model = ModelWithBeamAndShell();
        model.LineElements.Single().Loads.Add((Load)Out(line, 0));
        model.AreaElements.Single().Loads.Add((Load)Out(vector, 0));
        model.AreaElements.Single().Loads.Add((Load)Out(pressure, 0));
        // A point load of 10 at the beam's end, added straight to the model without a named case.
        model.AddPointLoad(new Vector3(4, 0, 0), new Vector3(0, 0, -10), Vector3.Zero);

        var viewer = With(new GH_LoadViewer(), (0, new GH_Model(model)));
        var document = Solve(new[] { viewer });
        // Each kind's range comes first, then one visible row per case, Dead, Live and Wind, with
        // the point loads last.
        Assert.Equal(new object[]
        {
            "line loads: 2 to 2 N (model scale)", "area loads: 3 to 4 N (model scale)", "point loads: 10 to 10 N (model scale)",
            "visible: Dead (1 loads)", "visible: Live (1 loads)", "visible: Wind (1 loads)", "visible: (point loads) (1 loads)",
        }, OutList(viewer, 0));
        var previews = Previews(viewer);
        // Each kind is coloured over its own range, so the lone line load and the point load take
        // the high colour, while of the two area loads the 3 takes the low colour and the 4 the
        // high one; meshes are drawn at alpha 170.
        Color high = viewer.MapColor(1.0), low = viewer.MapColor(0.0);
        Assert.Equal(new[] { high, high, high }, previews.Where(p => p.Geometry is LineCurve).Take(3).Select(p => p.Color));
        var arrowAtStart = (LineCurve)previews[0].Geometry;   // from the beam's start up to the arrow's tail, 2 kN/m at scale 1
        Assert.Equal((new Point3d(0, 0, 0), new Point3d(0, 0, 1)), (arrowAtStart.PointAtStart, arrowAtStart.PointAtEnd));
        Assert.Equal(new[] { Color.FromArgb(170, low), Color.FromArgb(170, high) }, previews.Where(p => p.Geometry is Mesh).Select(p => p.Color));
        Assert.Equal(high, previews.Last().Color);            // the point load's arrow

        using var form = new Form();
        var canvas = ClickableCanvas.Show(form, document, viewer, new PointF(100, 400));
        // Case rows follow the three legend rows (33 each) under the header's top margin (5); "Wind" is the third.
        var bounds = viewer.Attributes.Bounds;
        // Y = top + 5 + 99 for the three legend rows + 32 for two case rows of 16 + 8, which lands
        // in the middle of the third case row.
        canvas.MouseDownAt(new PointF(bounds.X + bounds.Width / 2f, bounds.Y + 5f + 3 * 33f + 2 * 16f + 8f));

        // With Wind hidden, only the pressure remains among the area loads, so the range becomes 4
        // to 4 and the one mesh left takes the high colour.
        Assert.Contains("hidden: Wind (1 loads)", OutList(viewer, 0));
        Assert.Contains("area loads: 4 to 4 N (model scale)", OutList(viewer, 0));
        Assert.Equal(new[] { Color.FromArgb(170, high) }, Previews(viewer).Where(p => p.Geometry is Mesh).Select(p => p.Color));
    }

    private sealed class ClickableCanvas : GH_Canvas
    {
        // A canvas on a shown form, the object placed at the pivot and the document drawn once (which lays it out).
        public static ClickableCanvas Show(Form form, GH_Document document, IGH_DocumentObject placed, PointF pivot)
        {
            form.Size = new Size(600, 600);
            var canvas = new ClickableCanvas { Dock = DockStyle.Fill, Document = document };
            form.Controls.Add(canvas);
            form.Show();
            placed.Attributes.Pivot = pivot;
            using (var bitmap = new Bitmap(600, 600))
            using (var graphics = Graphics.FromImage(bitmap))
                canvas.RenderDocument(graphics);
            return canvas;
        }

        /// <summary>
        /// Truncates the point to whole pixels and sends a single left press, with no release after
        /// it.
        /// </summary>
        public void MouseDownAt(PointF location) =>
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, (int)location.X, (int)location.Y, 0));
    }
}
