using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Components.Properties;
using Valdelio.Grasshopper.Components.Sections;
using Valdelio.Grasshopper.Components.UtilityProperties;
using Valdelio.Grasshopper.Types;
using Xunit;
using MaterialComponent = Valdelio.Grasshopper.Components.Materials.GH_Material;
using ShellSectionComponent = Valdelio.Grasshopper.Components.Sections.GH_ShellSection;

namespace Valdelio.Tests.Grasshopper;

public class PropertiesTests
{
    // IPE 300-like plates (mm): height, flange width, web and flange thickness.
    private const double H = 300, B = 150, Tw = 7.1, Tf = 10.7;
    /// <summary>
    /// Lengths in mm: a 6 m beam and a 4 m by 3 m slab, 200 mm thick.
    /// </summary>
    private const double BeamLength = 6000, SlabX = 4000, SlabY = 3000, SlabThickness = 200;

    /// <summary>
    /// Two flanges plus the web between them: 2·150·10.7 + (300 − 21.4)·7.1 = 3210 + 1978.06 =
    /// 5188.06 mm².
    /// </summary>
    private static readonly double Area = 2 * B * Tf + (H - 2 * Tf) * Tw;
    /// <summary>
    /// mm² times mm gives mm³, and dividing by 1e9 gives m³, taken at 7850 kg/m³: 5188.06·6000 =
    /// 31,128,360 mm³ = 0.0311 m³, about 244.36 kg.
    /// </summary>
    private static readonly double SteelKg = Area * BeamLength / 1e9 * 7850;
    /// <summary>
    /// 4000·3000·200 = 2.4e9 mm³ = 2.4 m³, which at 2500 kg/m³ gives 6000 kg.
    /// </summary>
    private static readonly double ConcreteKg = SlabX * SlabY * SlabThickness / 1e9 * 2500;

    [Fact]
    public void ISectionAreaAndInertiasMatchAHandCalculation()
    {
        var section = ISectionComponent();
        Solve(section);

        double hw = H - 2 * Tf;
        Assert.Equal(Area, Number(section, "Area"), 6);
        // Iy is the full B·H³ rectangle minus the two voids beside the web, (B − Tw)·hw³, all over
        // 12.
        Assert.Equal((B * H * H * H - (B - Tw) * hw * hw * hw) / 12, Number(section, "Iy"), 3);
        // Iz adds both flanges about their own centre, 2·Tf·B³/12, and the web, hw·Tw³/12.
        Assert.Equal(2 * Tf * B * B * B / 12 + hw * Tw * Tw * Tw / 12, Number(section, "Iz"), 3);
        Assert.Equal("I300X150X150X7.1X10.7X10.7", Single<GH_String>(section, "Name").Value);
    }

    [Fact]
    public void BeamOnALineWithTheSectionAndAReleaseExtrudesTheSectionOutline()
    {
        // The release text is six comma-separated flags in Tx, Ty, Tz, Rx, Ry, Rz order. F keeps a
        // direction fixed and R releases it, so only Ry and Rz are released at the start.
        var (beam, _) = Beam(startRelease: "F,F,F,F,R,R");

        var assignment = Assert.IsType<CurveAssignment>(Single<GH_GeometryAssignment>(beam, "Beam").Value);
        Assert.Equal(2, assignment.Points.Count);
        // The curve starts at the origin and runs along X, so the second point's X equals the beam
        // length.
        Assert.Equal(BeamLength, assignment.Points[1].X, 9);
        Assert.Equal(new[] { false, false, false, false, true, true }, Flags(assignment.StartRelease));
        Assert.DoesNotContain(true, Flags(assignment.EndRelease));
        var property = Assert.IsType<BeamProperty>(assignment.Property);
        Assert.Equal(Area, property.Section!.Area, 6);
        Assert.Equal("S355", property.Material!.Name);

        // The I outline has 12 corners: 24 vertices, 12 side faces and two caps.
        var brep = Single<GH_Brep>(beam, "Geometry").Value;
        Assert.Equal(24, brep.Vertices.Count);
        Assert.Equal(14, brep.Faces.Count);
        // The box spans the length along X and the section's width and height along Y and Z, so
        // the outline stands normal to the axis with its height along Z.
        var box = brep.GetBoundingBox(true);
        Assert.Equal(BeamLength, box.Max.X - box.Min.X, 6);
        Assert.Equal(B, box.Max.Y - box.Min.Y, 6);
        Assert.Equal(H, box.Max.Z - box.Min.Z, 6);
        Assert.Equal(2, Data(beam, "Release Symbols").Count);
    }

    [Fact]
    public void ClickingAReleaseToggleOnTheCanvasReleasesThatEnd()
    {
        // Without a start release both ends begin fully fixed, so the click is the only change.
        var (beam, document) = Beam(startRelease: null);
        using var form = new Form { Width = 800, Height = 800 };
        var canvas = new ClickableCanvas { Dock = DockStyle.Fill, Document = document };
        form.Controls.Add(canvas);
        form.Show();
        // ActiveCanvas is global state; it is reset in finally so later tests do not see this
        // form's canvas.
        Instances.ActiveCanvas = canvas;
        try
        {
            Assert.IsType<BeamComponentAttributes>(beam.Attributes);
            // Pivot and layout are set first so the bounds used to aim the click are final.
            beam.Attributes.Pivot = new PointF(100, 50);
            beam.Attributes.PerformLayout();
            // Renders once to an off-screen bitmap so the attributes are drawn, as on the canvas,
            // before the click is sent.
            using (var bitmap = new Bitmap(800, 800))
            using (var graphics = Graphics.FromImage(bitmap))
                canvas.RenderDocument(graphics);

            // The end row is the last one; Rz is its sixth toggle.
            var bounds = beam.Attributes.Bounds;
            // The toggle row spans the bounds minus a 4 px margin on each side, split into six
            // equal cells; a 200 px wide box gives (200 − 8) / 6 = 32 px per cell.
            float cell = (bounds.Width - 8) / 6f;
            // Offsetting 5.5 cells from the left margin lands in the middle of the sixth cell
            // (Rz); the Y sits 7 px above the bottom margin, inside the last row.
            canvas.MouseDownAt(new System.Drawing.Point((int)(bounds.X + 4 + 5.5f * cell), (int)(bounds.Bottom - 4 - 7)));

            // The flag must flip on the component, and the assignment read afterwards must carry
            // it, so the click also has to bring about a new solution.
            Assert.True(beam.EndReleaseState[5]);
            var assignment = (CurveAssignment)Single<GH_GeometryAssignment>(beam, "Beam").Value;
            Assert.True(assignment.EndRelease.Rz);
            Assert.DoesNotContain(true, Flags(assignment.StartRelease));
        }
        finally
        {
            Instances.ActiveCanvas = null;
        }
    }

    [Fact]
    public void ShellOnAPlanarSurfaceCarriesItsSectionAndMaterial()
    {
        var shell = Shell();
        var assignment = Assert.IsType<SurfaceAssignment>(Single<GH_GeometryAssignment>(shell, "Shell").Value);
        // The joined outer edges: four corners, the first repeated at the end.
        Assert.Equal(5, assignment.BoundaryPoints.Count);
        // The closed boundary's area is 4000·3000 = 12,000,000 mm².
        Assert.Equal(SlabX * SlabY, Valdelio.Grasshopper.Types.Quantities.PolygonArea(assignment.BoundaryPoints), 6);
        var property = Assert.IsType<ShellProperty>(assignment.Property);
        // A single thickness input gives a one-element array.
        Assert.Equal(new[] { SlabThickness }, property.Thicknesses);
        // No type input is wired, so ShellKL is the component's default.
        Assert.Equal(ShellType.ShellKL, property.Type);
        Assert.Equal("C30/37", property.Material!.Name);
    }

    [Fact]
    public void LinkTiesTheNamedDegreesOfFreedomAsATruss()
    {
        var link = new GH_Link();
        var curve = Param<Param_Curve>(new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 500)));
        var kind = Param<Param_String>("Truss");
        // Fixity names degrees of freedom separated by spaces; dx and rz set Dx and Rz, and every
        // unnamed one stays false.
        var fixity = Param<Param_String>("dx rz");
        In(link, "Curve").AddSource(curve);
        In(link, "Kind").AddSource(kind);
        In(link, "Fixity").AddSource(fixity);
        Solve(curve, kind, fixity, link);

        var assignment = (CurveAssignment)Single<GH_GeometryAssignment>(link, "Link").Value;
        var property = Assert.IsType<LinkProperty>(assignment.Property);
        Assert.Equal(LinkKind.Truss, property.Kind);
        Assert.Equal(new[] { true, false, false, false, false, true },
            new[] { property.Dx, property.Dy, property.Dz, property.Rx, property.Ry, property.Rz });
    }

    [Fact]
    public void ElementsAreReadFromObjectLayersAndUserStrings()
    {
        // The objects are added to the active Rhino document so the component can look up their
        // attributes through the ReferenceID on each goo.
        var doc = RhinoDoc.ActiveDoc;
        int layer = doc.Layers.Add(new Layer { Name = "Frames" });
        var beamAttributes = new ObjectAttributes { Name = "B1", LayerIndex = layer };
        beamAttributes.SetUserString("Valdelio::Type", "Beam");
        beamAttributes.SetUserString("Valdelio::Id", "17");
        beamAttributes.SetUserString("Valdelio::Material", "Oak");
        beamAttributes.SetUserString("Valdelio::Density", "700");
        beamAttributes.SetUserString("Valdelio::Level", "L2");
        // M2J and M3J release Ry and Rz at the end and leave the start untouched, as the assertion
        // below checks.
        beamAttributes.SetUserString("Valdelio::Releases", "M2J M3J");
        beamAttributes.SetUserString("Revit::Level", "ignored with the Valdelio prefix");
        var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(3000, 0, 0));
        Guid beamId = doc.Objects.Add(line, beamAttributes);
        var supportAttributes = new ObjectAttributes { LayerIndex = layer };
        // The value Fixed sets all six support fixities, as checked below.
        supportAttributes.SetUserString("Valdelio::Support", "Fixed");
        Guid supportId = doc.Objects.Add(new Rhino.Geometry.Point(new Point3d(0, 0, 0)), supportAttributes);

        var component = new GH_ElementByObjectAttributes();
        var geometry = new Param_Geometry();
        // ReferenceID ties each goo to its Rhino object; the assignments come out in the order of
        // this persistent data, beam first.
        geometry.PersistentData.Append(new GH_Curve(line) { ReferenceID = beamId });
        geometry.PersistentData.Append(new GH_Point(new Point3d(0, 0, 0)) { ReferenceID = supportId });
        var prefix = Param<Param_String>("Valdelio");
        In(component, "Geometry").AddSource(geometry);
        In(component, "Key Prefix").AddSource(prefix);
        Solve(geometry, prefix, component);

        var assignments = Data(component, "Assignments").Cast<GH_GeometryAssignment>().Select(a => a.Value).ToList();
        var beam = Assert.IsType<CurveAssignment>(assignments[0]);
        Assert.Equal("17", beam.Id);
        Assert.Equal("B1", beam.Name);
        Assert.Equal("L2", beam.Properties.OfType<LevelProperties>().Single().Level);
        Assert.True(beam.EndRelease.Ry && beam.EndRelease.Rz && !beam.StartRelease.Ry);
        // Oak is no catalogue grade, so the density comes from the user string, parsed as a
        // number.
        Assert.Equal(700, ((BeamProperty)beam.Property).Material!.Density);
        var support = Assert.IsType<PointAssignment>(assignments[1]);
        var fixity = (SupportProperty)support.Property;
        Assert.True(fixity.Tx && fixity.Ty && fixity.Tz && fixity.Rx && fixity.Ry && fixity.Rz);

        // The first summary item belongs to the beam and lists its name, its layer name and its
        // prefixed user strings.
        string summary = Data(component, "Attributes").Cast<GH_String>().First().Value;
        Assert.Contains("Name: B1", summary);
        Assert.Contains("Layer: Frames", summary);
        Assert.Contains("Valdelio::Level = L2", summary);
    }

    [Fact]
    public void EstimatedWeightOfKnownMembers()
    {
        // The beam and the shell share one document so the weight component reads both outputs in
        // the same solution.
        var (beam, document) = Beam(startRelease: null);
        var shell = Shell(document);
        var weight = new GH_EstimateWeight();
        In(weight, "Elements").AddSource(beam.Params.Output[0]);
        In(weight, "Elements").AddSource(shell.Params.Output[0]);
        document.AddObject(weight, false);
        document.NewSolution(false);

        // Weights follow the order the sources were added: the steel beam first, the concrete slab
        // second.
        var weights = Data(weight, "Weights").Cast<GH_Number>().Select(n => n.Value).ToList();
        Assert.Equal(SteelKg, weights[0], 6);
        Assert.Equal(ConcreteKg, weights[1], 6);
        Assert.Equal(SteelKg + ConcreteKg, Number(weight, "Total mass (kg)"), 6);
        // The tonne output is rounded to one decimal: (244.36 + 6000) / 1000 = 6.244, which gives
        // 6.2.
        Assert.Equal(Math.Round((SteelKg + ConcreteKg) / 1000, 1), Number(weight, "Total mass (t)"), 9);
        // The comparer is relative above 1, so 1e-9 allows about 6e-6 kg on the slab's 6000 kg.
        Assert.Equal(new[] { SteelKg, ConcreteKg }, Data(weight, "Mass").Cast<GH_Number>().Select(n => n.Value), new Tolerance(1e-9));
        Assert.Equal(ConcreteKg / 1000, Number(weight, "Concrete (met.t)"), 9);
        Assert.Equal(SteelKg / 1000, Number(weight, "Steel (met.t)"), 9);
        // Neither member has a material outside steel and concrete, so this bucket is exactly
        // zero.
        Assert.Equal(0, Number(weight, "Other (met.t)"));
        Assert.Equal(SteelKg + ConcreteKg, Number(weight, "Total weight (kg)"), 6);
        Assert.Equal(Math.Round((SteelKg + ConcreteKg) / 1000, 1), Number(weight, "Mass (met.t)"), 9);
    }

    [Fact]
    public void EachExampleInTheSectionDescriptionGivesASection()
    {
        // Takes the comma-separated list inside "(e.g. …)" from the component's description, so
        // every example added to that text becomes a case here.
        string examples = Regex.Match(new GH_GenericSection().Description, @"\(e\.g\. ([^)]+)\)").Groups[1].Value;
        foreach (string example in examples.Split(new[] { ", " }, StringSplitOptions.None))
        {
            // A fresh component per example keeps one designation from affecting the next.
            var section = new GH_GenericSection();
            In(section, "Designation").SetPersistentData(example);
            Solve(section);
            // The example text is the failure message, naming the designation that gave no area.
            Assert.True(Number(section, "Area") > 0, example);
        }
    }

    [Fact]
    public void DeconstructBeamGivesBackWhatWasPutIn()
    {
        var level = new GH_LevelProperties();
        var levelName = Param<Param_String>("L3");
        In(level, "Level").AddSource(levelName);
        var (beam, document) = Beam(startRelease: "F,F,F,F,R,R", extra: new IGH_DocumentObject[] { levelName, level });
        // The Properties wire is added after the beam's first solution; the NewSolution below
        // picks it up.
        In(beam, "Properties").AddSource(level.Params.Output[0]);
        var deconstruct = new GH_DeconstructBeam();
        In(deconstruct, "Assignment").AddSource(beam.Params.Output[0]);
        document.AddObject(deconstruct, false);
        document.NewSolution(false);

        var section = (ISection)Single<GH_CrossSection>(deconstruct, "Section").Value;
        // The deconstructed section must be an ISection carrying the plate sizes that were put in.
        Assert.Equal(new[] { H, B, Tw, Tf }, new[] { section.Height, section.TopWidth, section.WebThickness, section.TopFlangeThickness });
        Assert.Equal("S355", Single<GH_Material>(deconstruct, "Material").Value.Name);
        // Releases come back as 0/1 digits in Tx…Rz order, matching the F,F,F,F,R,R input.
        Assert.Equal("0,0,0,0,1,1", Single<GH_String>(deconstruct, "Start Releases").Value);
        Assert.Equal("0,0,0,0,0,0", Single<GH_String>(deconstruct, "End Releases").Value);
        Assert.Equal("L3", Single<GH_String>(deconstruct, "Main Level").Value);
        Assert.Equal("Beam", Single<GH_String>(deconstruct, "Type").Value);
        Assert.Equal(BeamLength, Single<GH_Curve>(deconstruct, "Axis Points").Value.GetLength(), 6);
    }

    [Fact]
    public void LcaChartBarsComeFromTheQuantitiesAndSaveAsPngAndSvg()
    {
        var (beam, document) = Beam(startRelease: null);
        var shell = Shell(document);
        var lca = new GH_Lca();
        // Truck distance in km, used for the A4 transport term.
        var truck = Param<Param_Number>(100.0);
        In(lca, "Model").AddSource(beam.Params.Output[0]);
        In(lca, "Model").AddSource(shell.Params.Output[0]);
        In(lca, "Truck Distance").AddSource(truck);
        document.AddObject(truck, false);
        document.AddObject(lca, false);
        document.NewSolution(false);

        // Default factors per kg (steel, concrete): A1-A3 1.55 / 0.13, A5 0.05 / 0.005, C 0.04 / 0.008, D -0.40 / -0.005;
        // A4 by truck: 0.1 per tonne and km.
        double a13 = 1.55 * SteelKg + 0.13 * ConcreteKg;
        // A4 adds 0.1 kg CO2e per tonne-km: 6.244 t · 100 km · 0.1 ≈ 62.44 on top of the A5 terms.
        double a45 = 0.05 * SteelKg + 0.005 * ConcreteKg + (SteelKg + ConcreteKg) / 1000 * 100 * 0.1;
        double c = 0.04 * SteelKg + 0.008 * ConcreteKg;
        double d = -0.40 * SteelKg - 0.005 * ConcreteKg;
        // Stage B is expected to sum to zero with these inputs.
        Assert.Equal(new[] { "A1-A3", "A4-A5", "B", "C", "D" }, lca.Bars.Select(b => b.Label));
        Assert.Equal(new[] { a13, a45, 0, c, d }, lca.Bars.Select(b => b.Segments.Sum()), new Tolerance(1e-6));
        // The total adds A1-A3, A4-A5 and C but leaves out the negative module D.
        Assert.Equal(a13 + a45 + c, Number(lca, "Total"), 6);
        // With D negative, the lowest value on the chart is D itself.
        Assert.Equal(d, lca.BarMin, 6);

        var chart = Assert.IsType<BarChartComponentAttributes>(lca.Attributes);
        // A unique temp folder per run, deleted recursively in finally even when an assertion
        // fails.
        string folder = Path.Combine(Path.GetTempPath(), "valdelio-lca-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            string png = Path.Combine(folder, "lca.png"), svg = Path.Combine(folder, "lca.svg");
            chart.SavePng(png);
            chart.SaveSvg(svg);
            using (var image = new Bitmap(png))
                Assert.True(image.Width > 100 && image.Height > 100);
            var root = XDocument.Load(svg).Root!;
            XNamespace ns = "http://www.w3.org/2000/svg";
            Assert.Equal(ns + "svg", root.Name);
            var texts = root.Elements(ns + "text").Select(t => t.Value).ToList();
            Assert.Contains("Embodied carbon by stage (kg CO2e)", texts);
            Assert.Contains("A1-A3 Product", texts);
            // One rectangle per non-zero segment, besides the card and the five legend swatches.
            Assert.Equal(1 + 4 + 5, root.Elements(ns + "rect").Count());
            // Stage labels are centred on their bars.
            Assert.Equal("middle", root.Elements(ns + "text").First(t => t.Value == "A4-A5").Attribute("text-anchor")!.Value);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void LcaPerFloorAreaByLevelDividesEachLevelByItsOwnSlabArea()
    {
        var document = new GH_Document();
        var shells = new[] { Shell(document), Shell(document) };
        var lca = new GH_Lca();
        // The first shell gets an empty level name, the second L1.
        foreach (var (shell, name) in shells.Zip(new[] { "", "L1" }, (s, n) => (s, n)))
        {
            var level = new GH_LevelProperties();   // left unwired, the level name is empty
            if (name.Length > 0) In(level, "Level").SetPersistentData(name);
            In(shell, "Properties").AddSource(level.Params.Output[0]);
            In(lca, "Model").AddSource(shell.Params.Output[0]);
            document.AddObject(level, false);
        }
        document.AddObject(lca, false);
        // Grouping and per-area settings are chosen through the component's own context menu, as a
        // user would choose them, before solving.
        var menu = new ContextMenuStrip();
        lca.AppendMenuItems(menu);
        // Grouping by level makes one bar per level; the empty level name shows as "(no level)".
        menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Group bars by").DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Level").PerformClick();
        menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Per floor area").PerformClick();
        document.NewSolution(false);

        // Two equal slabs, one per level: both bars show the same impact per m² of their own level.
        Assert.Equal(new[] { "(no level)", "L1" }, lca.Bars.Select(b => b.Label).OrderBy(l => l));
        // Each level holds one 12 m² slab of the same make-up, so the per-area values are equal.
        Assert.Equal(lca.Bars[0].Segments.Sum(), lca.Bars[1].Segments.Sum(), 6);
    }

    [Fact]
    public void LocalLineLoadArrowsFollowTheBeamsLocalYAndZ()
    {
        var load = new Valdelio.Grasshopper.Components.Loads.GH_LineLoad();   // local axes by default
        // Inputs 1 and 2 both get the vector (0, 1, −2).
        load.Params.Input[1].SetPersistentData(new Vector3d(0, 1, -2));
        load.Params.Input[2].SetPersistentData(new Vector3d(0, 1, -2));
        var (beam, document) = Beam(startRelease: null, extra: new IGH_DocumentObject[] { load });
        In(beam, "Loads").AddSource(load.Params.Output[0]);
        document.NewSolution(false);

        // Beam along X with the default orientation Z: local y is global Y, local z is global Z (arrow scale 0.5).
        var box = Assert.IsType<GH_Mesh>(Assert.Single(Data(beam, "Load Arrows"))).Value.GetBoundingBox(true);
        // At arrow scale 0.5, −2 along z reaches z = −1 and 1 along y reaches y = 0.5, over the
        // whole 6000 mm length.
        Assert.Equal(new Point3d(0, 0, -1), box.Min);
        Assert.Equal(new Point3d(BeamLength, 0.5, 0), box.Max);
    }

    [Fact]
    public void LcaChartWidthMenuItemAsksForTheWidthInADialog()
    {
        var lca = new GH_Lca();
        var menu = new ContextMenuStrip();
        lca.AppendMenuItems(menu);
        // The item text shows the current width, 600 px by default.
        var item = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Chart width: 600 px");
        // The dialog blocks PerformClick, so a WinForms timer on the same message loop finds the
        // open dialog, types 800 and clicks OK.
        using var timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (_, _) =>
        {
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "LCA chart");
            // Keeps ticking until a form titled "LCA chart" is open.
            if (dialog == null) return;
            // Stopped first so the handler acts only once.
            timer.Stop();
            dialog.Controls.OfType<TextBox>().Single().Text = "800";
            // BeginInvoke posts the OK click to the dialog's message loop instead of clicking from
            // inside the timer tick.
            dialog.BeginInvoke(new Action(dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick));
        };
        timer.Start();
        item.PerformClick();
        Assert.Equal(800, lca.ChartMaxWidth);
    }

    /// <summary>
    /// Each row holds a case label, a builder that wires and solves a component, and the warning
    /// text the component must give.
    /// </summary>
    public static IEnumerable<object[]> MissingInputs() => new[]
    {
        new object[] { "empty material name", (Func<GH_Component>)(() => Material(" ")), "Give the material's name." },
        new object[] { "material without values", (Func<GH_Component>)(() => Material("Oak")), "The name is no catalogue grade: give Young's modulus, Poisson's ratio and density." },
        new object[] { "shell on a line", (Func<GH_Component>)(() => WithGeometry(new GH_Shell(), new LineCurve(Point3d.Origin, new Point3d(1, 0, 0)))), "The geometry has no boundary of at least three points." },
        new object[] { "solid from a curve", (Func<GH_Component>)(() => WithGeometry(new GH_Solid(), new LineCurve(Point3d.Origin, new Point3d(1, 0, 0)))), "The geometry is neither a brep, a surface nor a mesh." },
        new object[] { "deconstruct without a beam", (Func<GH_Component>)(() => DeconstructOf(new GH_DeconstructShell())), "Cannot data from input" },
    };

    [Theory]
    [MemberData(nameof(MissingInputs))]
    public void MissingOrEmptyRequiredInputGivesTheComponentsOwnWarning(string _, Func<GH_Component> build, string warning)
    {
        // The builder has already solved the component, so its runtime messages are ready to read.
        var component = build();
        Assert.Contains(warning, component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        // A warning for missing input must also leave every output empty.
        Assert.All(component.Params.Output, p => Assert.Equal(0, p.VolatileData.DataCount));
    }

    // ---- definitions

    private static GH_ISection ISectionComponent()
    {
        var section = new GH_ISection();
        // Inputs are found by name, so renaming a parameter breaks these builders.
        foreach (var (name, value) in new[] { ("Height", H), ("Top Width", B), ("Web Thickness", Tw), ("Flange Thickness", Tf) })
            In(section, name).SetPersistentData(value);
        return section;
    }

    /// <summary>
    /// Solves a material component alone, with the given name and any extra numeric inputs set by
    /// parameter name.
    /// </summary>
    private static GH_Component Material(string name, params (string Name, double Value)[] values)
    {
        var material = new MaterialComponent();
        In(material, "Name").SetPersistentData(name);
        foreach (var (input, value) in values)
            In(material, input).SetPersistentData(value);
        Solve(material);
        return material;
    }

    private static (GH_Beam Beam, GH_Document Document) Beam(string? startRelease, IGH_DocumentObject[]? extra = null)
    {
        var section = ISectionComponent();
        var material = new MaterialComponent();
        In(material, "Name").SetPersistentData("S355");
        var curve = Param<Param_Curve>(new LineCurve(new Point3d(0, 0, 0), new Point3d(BeamLength, 0, 0)));
        var beam = new GH_Beam();
        // CreateAttributes gives the beam the attributes that the canvas test needs for its bounds
        // and toggles.
        beam.CreateAttributes();
        In(beam, "Curve").AddSource(curve);
        In(beam, "Section").AddSource(section.Params.Output[0]);
        In(beam, "Material").AddSource(material.Params.Output[0]);
        var objects = new List<IGH_DocumentObject> { section, material, curve };
        if (startRelease != null)
        {
            var release = Param<Param_String>(startRelease);
            In(beam, "Start Release").AddSource(release);
            objects.Add(release);
        }
        objects.AddRange(extra ?? Array.Empty<IGH_DocumentObject>());
        objects.Add(beam);
        return (beam, Solve(objects.ToArray()));
    }

    private static GH_Shell Shell(GH_Document? document = null)
    {
        // The outline repeats the first corner so the curve is closed, which CreatePlanarBreps
        // needs to make a face.
        var outline = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(SlabX, 0, 0), new Point3d(SlabX, SlabY, 0), new Point3d(0, SlabY, 0), new Point3d(0, 0, 0) });
        var surface = Param<Param_Brep>(Brep.CreatePlanarBreps(outline, 0.001)[0]);
        var section = new ShellSectionComponent();
        In(section, "Thicknesses").SetPersistentData(SlabThickness);
        var material = new MaterialComponent();
        In(material, "Name").SetPersistentData("C30/37");
        var shell = new GH_Shell();
        In(shell, "Geometry").AddSource(surface);
        In(shell, "Section").AddSource(section.Params.Output[0]);
        In(shell, "Material").AddSource(material.Params.Output[0]);
        // A new document is made when none is given; passing one lets several shells and other
        // components solve together.
        document ??= new GH_Document();
        foreach (var o in new IGH_DocumentObject[] { surface, section, material, shell }) document.AddObject(o, false);
        // Solves the whole document, including anything already added to it.
        document.NewSolution(false);
        return shell;
    }

    private static GH_Component WithGeometry(GH_Component component, GeometryBase geometry)
    {
        var source = Param<Param_Geometry>(geometry);
        In(component, "Geometry").AddSource(source);
        Solve(source, component);
        return component;
    }

    private static GH_Component DeconstructOf(GH_Component deconstruct)
    {
        // Wires a fresh beam's assignment into the given deconstruct component and solves it in
        // the beam's document.
        var (beam, document) = Beam(startRelease: null);
        In(deconstruct, "Assignment").AddSource(beam.Params.Output[0]);
        document.AddObject(deconstruct, false);
        document.NewSolution(false);
        return deconstruct;
    }

    // ---- helpers

    private static T Param<T>(object value) where T : IGH_Param, new()
    {
        var param = new T();
        param.SetPersistentData(value);
        return param;
    }

    private static GH_Document Solve(params IGH_DocumentObject[] objects)
    {
        var document = new GH_Document();
        foreach (var o in objects) document.AddObject(o, false);
        document.NewSolution(false);
        return document;
    }

    /// <summary>
    /// Single throws when no input, or more than one, has that name.
    /// </summary>
    private static IGH_Param In(GH_Component component, string name) => component.Params.Input.Single(p => p.Name == name);

    /// <summary>
    /// AllData(true) flattens every branch and skips null items.
    /// </summary>
    private static List<IGH_Goo> Data(GH_Component component, string output) =>
        component.Params.Output.Single(p => p.Name == output).VolatileData.AllData(true).ToList();

    private static T Single<T>(GH_Component component, string output) => Assert.IsType<T>(Assert.Single(Data(component, output)));

    private static double Number(GH_Component component, string output) => Single<GH_Number>(component, output).Value;

    private static bool[] Flags(BeamRelease r) => new[] { r.Tx, r.Ty, r.Tz, r.Rx, r.Ry, r.Rz };

    private sealed class Tolerance : IEqualityComparer<double>
    {
        private readonly double _tolerance;
        public Tolerance(double tolerance) => _tolerance = tolerance;
        /// <summary>
        /// The tolerance is absolute when |x| ≤ 1 and relative above: with 1e-6 and x = 1000,
        /// values within 1e-3 match.
        /// </summary>
        public bool Equals(double x, double y) => Math.Abs(x - y) <= _tolerance * Math.Max(1, Math.Abs(x));
        /// <summary>
        /// A constant hash sends every comparison to Equals, so values that match within the
        /// tolerance are never told apart by their hash.
        /// </summary>
        public int GetHashCode(double obj) => 0;
    }

    /// <summary>
    /// Exposes the protected OnMouseDown so a test can send a left click at a given canvas pixel.
    /// </summary>
    private sealed class ClickableCanvas : GH_Canvas
    {
        public void MouseDownAt(System.Drawing.Point location) =>
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, location.X, location.Y, 0));
    }
}
