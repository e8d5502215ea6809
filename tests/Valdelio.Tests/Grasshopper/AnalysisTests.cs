/*
 * These tests exercise Grasshopper components the way a user wires them. The components are placed
 * on a GH_Document, inputs are given typed values or wired to other components' outputs, then
 * NewSolution runs and the tests read output volatile data, runtime messages and drawn pixels.
 * Small private builders assemble models in millimetres and kN, so expectations mix N·mm hand
 * formulas with kN outputs. xUnit creates a new instance for each test, so the document field and
 * its wired objects never carry over between tests. A window and canvas are made lazily on the
 * first Render and closed in Dispose.
 */
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Valdelio.Core.Geometry;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.Analysis;
using MaterialComponent = Valdelio.Grasshopper.Components.Materials.GH_Material;
using Valdelio.Grasshopper.Components.Loads;
using Valdelio.Grasshopper.Components.Model;
using Valdelio.Grasshopper.Components.Properties;
using Valdelio.Grasshopper.Components.UtilityProperties;
using Valdelio.Grasshopper.Components.Sections;
using Valdelio.Grasshopper.Types;
using Xunit;
using V3 = Valdelio.Core.Geometry.Vector3;

namespace Valdelio.Tests.Grasshopper;

/// <summary>Model, analysis and design components wired on a document as a user wires them.</summary>
public class AnalysisTests : IDisposable
{
    // ---- wiring -------------------------------------------------------------------------------

    private readonly GH_Document _document = new();

    /// <summary>
    /// Objects must be on the document to be computed by NewSolution. The builders return the same
    /// instance so their calls can be nested.
    /// </summary>
    private T Add<T>(T component) where T : IGH_DocumentObject
    {
        _document.AddObject(component, false);
        return component;
    }

    private static IGH_Param In(GH_Component component, string name) => component.Params.Input.First(p => p.Name == name);

    private static IGH_Param Out(GH_Component component, string name) => component.Params.Output.First(p => p.Name == name);

    /// <summary>Values typed into an input, or outputs of other components wired into it.</summary>
    private static void Set(GH_Component component, string input, params object[] values)
    {
        // Inputs are found by the first parameter with that name, so duplicate input names would
        // make Set pick the wrong one.
        var param = In(component, input);
        // Any IGH_Param argument becomes a wired source. Calling Set again adds further sources
        // instead of replacing the earlier ones.
        foreach (var source in values.OfType<IGH_Param>()) param.AddSource(source);
        // Plain values are stored only when no parameter was passed; in a mixed call the plain
        // values are dropped.
        if (!values.OfType<IGH_Param>().Any()) param.SetPersistentData(values);
    }

    /// <summary>Data internalised in a generic parameter.</summary>
    private Param_GenericObject Data(params IGH_Goo[] items)
    {
        // This feeds ready-made goo, such as a GH_Model, straight into an input without building
        // it from components.
        var param = Add(new Param_GenericObject());
        param.SetPersistentData(items);
        return param;
    }

    /// <summary>
    /// AllData(true) flattens all branches and skips nulls, so indices follow branch order, not
    /// tree paths.
    /// </summary>
    private static List<IGH_Goo> Values(GH_Component component, string output) =>
        Out(component, output).VolatileData.AllData(true).ToList();

    private Param_Boolean Toggle(bool value)
    {
        var toggle = Add(new Param_Boolean());
        toggle.SetPersistentData(value);
        return toggle;
    }

    /// <summary>Supports at points: pinned, or with their rotations fixed too.</summary>
    private IGH_Param Supports(bool fixedRotations, params Point3d[] at)
    {
        // All the points go into one support component, giving one Support output for every node.
        var support = Add(new GH_Support());
        Set(support, "Node", at.Cast<object>().ToArray());
        if (fixedRotations)
            foreach (string rotation in new[] { "Rx", "Ry", "Rz" })
                Set(support, rotation, Toggle(true));
        return Out(support, "Support");
    }

    /// <summary>A vertical point load (kN) on the node at a point.</summary>
    private IGH_Param PointLoad(Point3d at, double fz)
    {
        var load = Add(new GH_PointLoad());
        Set(load, "Id", 1);
        Set(load, "Node", at);
        // fz is in kN along Z, so a negative value points down.
        Set(load, "Force", new Vector3d(0, 0, fz));
        return Out(load, "Load");
    }

    /// <summary>A beam on a line (model units: mm) with a section component's output and a material.</summary>
    private GH_Beam Beam(IGH_Param section, IGH_Param material, params Point3d[] points)
    {
        var beam = Add(new GH_Beam());
        // Every point becomes a polyline vertex, and the tests that pass three points rely on the
        // mid vertex splitting the beam in two.
        Set(beam, "Curve", new PolylineCurve(points));
        Set(beam, "Section", section);
        Set(beam, "Material", material);
        return beam;
    }

    private MaterialComponent Steel()
    {
        var steel = Add(new MaterialComponent());
        Set(steel, "Name", "S355");
        return steel;
    }

    // IPE 200-like plates: h 200, b 100, tw 5.6, tf 8.5 (no root radius).
    private GH_ISection ISection()
    {
        // Iy is never typed in: the tests read it back from this component's output to build their
        // hand formulas.
        var section = Add(new GH_ISection());
        Set(section, "Name", "I200");
        Set(section, "Height", 200.0);
        Set(section, "Top Width", 100.0);
        Set(section, "Web Thickness", 5.6);
        Set(section, "Flange Thickness", 8.5);
        return section;
    }

    private GH_AssembleModel Assemble(params IGH_Param[] items)
    {
        var assemble = Add(new GH_AssembleModel());
        // Each item is wired as one more source of the single Items input.
        foreach (var item in items) Set(assemble, "Items", item);
        return assemble;
    }

    /// <summary>A 2 m steel cantilever along x, fixed at the origin, with a load (kN) down at its tip.</summary>
    private (GH_ISection Section, GH_AssembleModel Assemble) Cantilever(double load = 10)
    {
        var section = ISection();
        var beam = Beam(Out(section, "Section"), Out(Steel(), "Material"), new Point3d(0, 0, 0), new Point3d(2000, 0, 0));
        // The fixed support carries rotations as well, and the tip load is -load kN at x 2000 mm.
        var assemble = Assemble(Out(beam, "Beam"), Supports(true, Point3d.Origin), PointLoad(new Point3d(2000, 0, 0), -load));
        return (section, assemble);
    }

    /// <summary>
    /// Single throws unless the output holds exactly one value.
    /// </summary>
    private static double Number(GH_Component component, string output) => ((GH_Number)Values(component, output).Single()).Value;

    // ---- model ----------------------------------------------------------------------------------

    /// <summary>
    /// A two-span beam on level L1 at z 3000, a steel tie from its end rising 50 to (6000, 3000, 3050) on
    /// the same level, a 200 mm concrete slab on the first span, two supports and a load.
    /// </summary>
    private GH_AssembleModel Floor()
    {
        var level = Add(new GH_LevelProperties());
        Set(level, "Level", "L1");
        var steel = Out(Steel(), "Material");
        var section = Out(ISection(), "Section");
        var beam = Beam(section, steel, new Point3d(0, 0, 3000), new Point3d(3000, 0, 3000), new Point3d(6000, 0, 3000));
        // The tie ends 50 mm above the level's 3000, which is the one offset the level audit tests
        // expect to find.
        var tie = Beam(section, steel, new Point3d(6000, 0, 3000), new Point3d(6000, 3000, 3050));
        Set(beam, "Properties", Out(level, "Properties"));
        Set(tie, "Properties", Out(level, "Properties"));

        var concrete = Add(new MaterialComponent());
        Set(concrete, "Name", "C30/37");
        var thickness = Add(new Valdelio.Grasshopper.Components.Sections.GH_ShellSection());
        Set(thickness, "Name", "slab");
        Set(thickness, "Thicknesses", 200.0);
        var slab = Add(new GH_Shell());
        Set(slab, "Name", "slab");
        // The closed square outline at z 3000 becomes a planar surface, and the first brep is the
        // slab.
        Set(slab, "Geometry", Brep.CreatePlanarBreps(new PolylineCurve(new[] { new Point3d(0, 0, 3000), new Point3d(3000, 0, 3000), new Point3d(3000, 3000, 3000), new Point3d(0, 3000, 3000), new Point3d(0, 0, 3000) }), 0.001)[0]);
        Set(slab, "Section", Out(thickness, "Section"));
        Set(slab, "Material", Out(concrete, "Material"));

        // Both supports are pinned (rotations free). The load sits on the slab's far corner.
        return Assemble(Out(beam, "Beam"), Out(tie, "Beam"), Out(slab, "Shell"),
            Supports(false, new Point3d(0, 0, 3000), new Point3d(6000, 3000, 3050)), PointLoad(new Point3d(3000, 3000, 3000), -5));
    }

    [Fact]
    public void BeamsShellSupportsAndLoadsAssembleIntoAModelThatDeconstructsIntoThem()
    {
        var assemble = Floor();
        var deconstruct = Add(new GH_DeconstructModel());
        Set(deconstruct, "Model", Out(assemble, "Model"));
        // New objects are unsolved, so a solution without expiring everything still computes them
        // all.
        _document.NewSolution(false);

        // Nodes: the beam gives 3, the tie adds 1 beyond its shared start, and the slab adds the 2
        // corners at y 3000, so 3 + 1 + 2 = 6. Elements: two beam segments, the tie and the slab
        // make 4.
        Assert.Equal("4 elements, 6 nodes", assemble.Message);
        var counts = deconstruct.Params.Output.ToDictionary(p => p.Name, p => p.VolatileData.DataCount);
        Assert.Equal(new Dictionary<string, int>
        {
            ["Nodes"] = 6, ["Materials"] = 2, ["Sections"] = 2, ["Line Elements"] = 3, ["Area Elements"] = 1,
            ["Solids"] = 0, ["Supports"] = 2, ["Loads"] = 1, ["Load Cases"] = 1,
        }, counts);
        var slab = (SurfaceAssignment)((GH_GeometryAssignment)Values(deconstruct, "Area Elements").Single()).Value;
        Assert.Equal(4, slab.BoundaryPoints.Count);
        Assert.Equal(200, ((ShellProperty)slab.Property).Thickness);
        // The last line element is the tie: its end keeps z 3050 and its LevelProperties survive
        // assembly.
        var tie = (CurveAssignment)((GH_GeometryAssignment)Values(deconstruct, "Line Elements").Last()).Value;
        Assert.Equal(new V3(6000, 3000, 3050), tie.Points[1]);
        Assert.Equal("L1", tie.Properties.OfType<LevelProperties>().Single().Level);
    }

    [Fact]
    public void ABeamWithoutSectionAndAShellWithoutThicknessAreLeftOutWithTheAssemblysWarning()
    {
        var beam = Add(new GH_Beam());
        Set(beam, "Curve", new LineCurve(Point3d.Origin, new Point3d(1000, 0, 0)));
        var shell = Add(new GH_Shell());
        Set(shell, "Name", "slab");
        // Neither the beam nor the shell is given a section, so assembly skips both. Only the
        // support node remains.
        Set(shell, "Geometry", Brep.CreatePlanarBreps(new PolylineCurve(new[] { Point3d.Origin, new Point3d(1000, 0, 0), new Point3d(1000, 1000, 0), Point3d.Origin }), 0.001)[0]);
        var assemble = Assemble(Out(beam, "Beam"), Out(shell, "Shell"), Supports(false, Point3d.Origin));
        _document.NewSolution(false);

        Assert.Equal("Skipped 2 assignment(s) without a section, thickness or enough points.", assemble.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
        Assert.Equal("0 elements, 1 nodes", assemble.Message);
    }

    [Theory]
    [InlineData(0, "6 nodes, 1 levels, 3 level-tagged geometries, 1 off their level.", "1 off level")]
    [InlineData(40, "6 nodes, 1 levels, 3 level-tagged geometries, 0 off their level (offsets up to 40).", "All on level")]
    [InlineData(60, "6 nodes, 1 levels, 3 level-tagged geometries, 1 off their level (offsets up to 60).", "1 off level")]
    public void LevelAuditFindsTheMemberOffItsLevelWithinTheTolerance(double tolerance, string info, string message)
    {
        var deconstruct = Add(new GH_DeconstructModel());
        Set(deconstruct, "Model", Out(Floor(), "Model"));
        var audit = Add(new GH_LevelPlacementAudit());
        Set(audit, "Geometry", Out(deconstruct, "Line Elements"));
        Set(audit, "Tolerance", tolerance);
        _document.NewSolution(false);

        Assert.Equal(info, ((GH_String)Values(audit, "Info").Single()).Value);
        Assert.Equal(message, audit.Message);
        // Of the model's six nodes, one (the tie's raised end) sits at 3050 and five sit at 3000,
        // the row marked as the level height.
        Assert.Equal(new[] { "Height\tLevels\tNodes", "3050\tL1\t1", "3000\tL1\t5\tlevel height" },
            Values(audit, "Heights").Select(h => h.ToString()));
        // The offset outputs are read only in the rows that report a member off level. The offset
        // there is 3050 − 3000 = 50.
        if (tolerance != 40)
        {
            Assert.Equal(50, ((GH_Number)Values(audit, "Offset").Single()).Value, 9);
            Assert.Equal(new V3(6000, 3000, 3050), ((CurveAssignment)((GH_GeometryAssignment)Values(audit, "Offset Geometry").Single()).Value).Points[1]);
        }
    }

    /// <summary>Two 3 m columns 5 m apart and the beam on them, as typed solids (an IFC model read in).</summary>
    private static StructuralModel Frame()
    {
        // The profile is a 300 × 300 square centred on the local origin, shared by all three
        // solids.
        var square = new[] { new ProfileVertex(-150, -150), new ProfileVertex(150, -150), new ProfileVertex(150, 150), new ProfileVertex(-150, 150) };
        SolidAssignment Extruded(string type, V3 origin, V3 x, V3 y, V3 extrusion) =>
            new(new SolidProperty(type, type) { TypeLabel = type }) { Name = type, Geometry = new ExtrudedGeometry(origin, x, y, extrusion, new[] { square }) };
        var model = new StructuralModel("frame");
        V3 ex = new(1, 0, 0), ey = new(0, 1, 0), ez = new(0, 0, 1);
        model.AddSolid(Extruded("IfcColumn", new V3(0, 0, 0), ex, ey, new V3(0, 0, 3000)));
        model.AddSolid(Extruded("IfcColumn", new V3(5000, 0, 0), ex, ey, new V3(0, 0, 3000)));
        // The beam's profile plane is y–z, and it is extruded 5000 along x from the first column's
        // top.
        model.AddSolid(Extruded("IfcBeam", new V3(0, 0, 3000), ey, ez, new V3(5000, 0, 0)));
        return model;
    }

    [Fact]
    public void AnalyticalModelOfColumnsAndBeamSolidsIsTheirAxesUntilThePreviewEnds()
    {
        var analytical = Add(new GH_AnalyticalModel());
        Set(analytical, "Model", Data(new GH_Model(Frame())));
        _document.NewSolution(false);

        // After the preview expires, the component must report the expiry message as its error and
        // fill no output.
        if (Valdelio.Core.PreviewExpiry.Expired)
        {
            Assert.Equal(Valdelio.Core.PreviewExpiry.Message, analytical.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
            Assert.All(analytical.Params.Output, p => Assert.Equal(0, p.VolatileData.DataCount));
            return;
        }
        // The two columns and the beam are all reported as beam axes. Shared ends reduce their six
        // end points to 4 nodes.
        Assert.Equal("3 beams, 0 shells", analytical.Message);
        Assert.Equal(new[] { 3000.0, 3000.0 }, Values(analytical, "Column Axes").Select(c => ((GH_Curve)c).Value.GetLength()));
        Assert.Equal(5000, ((GH_Curve)Values(analytical, "Beam Axes").Single()).Value.GetLength(), 6);
        var model = ((GH_Model)Values(analytical, "Model").Single()).Value;
        Assert.Equal(4, model.Nodes.Count);
        Assert.Equal("frame_mesh", model.Name);
    }

    [Theory]
    [InlineData(typeof(GH_DeconstructModel), GH_RuntimeMessageLevel.Error, "Input is not a Valdelio model.")]
    [InlineData(typeof(GH_Analyze), GH_RuntimeMessageLevel.Warning, "A structural model must be provided.")]
    [InlineData(typeof(GH_FormFinding), GH_RuntimeMessageLevel.Error, "A Valdelio model is required.")]
    [InlineData(typeof(GH_OptimizeSections), GH_RuntimeMessageLevel.Warning, "A Valdelio model is required.")]
    [InlineData(typeof(GH_AnalyticalModel), GH_RuntimeMessageLevel.Warning, "Provide a valid Valdelio model.")]
    public void AnEmptyModelGivesTheComponentsOwnMessage(Type type, GH_RuntimeMessageLevel level, string message)
    {
        // Each type listed has an input named Model, which Set finds by name.
        var component = Add((GH_Component)Activator.CreateInstance(type)!);
        Set(component, "Model", Data(new GH_Model())); // a model parameter holding an empty model
        _document.NewSolution(false);

        // The analytical model component's expiry error replaces its usual warning once the
        // preview has ended.
        if (type == typeof(GH_AnalyticalModel) && Valdelio.Core.PreviewExpiry.Expired)
            (level, message) = (GH_RuntimeMessageLevel.Error, Valdelio.Core.PreviewExpiry.Message);
        Assert.Equal(message, component.RuntimeMessages(level).Single());
        Assert.All(component.Params.Output, p => Assert.Equal(0, p.VolatileData.DataCount));
    }

    // ---- analysis -------------------------------------------------------------------------------

    [Fact]
    public void CantileverDeflectsAndIsHeldAsHandCalculationSays()
    {
        var (section, assemble) = Cantilever();
        var analyze = Add(new GH_Analyze());
        Set(analyze, "Model", Out(assemble, "Model"));
        _document.NewSolution(false);

        Assert.Empty(analyze.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        double iy = Number(section, "Iy");
        double tip = 10_000 * Math.Pow(2000, 3) / (3 * 210_000 * iy); // P·L³ / (3·E·I), N and mm
        var displacements = Values(analyze, "Nodal displacements").Cast<GH_Vector>().Select(v => v.Value).ToList();
        var locations = Values(analyze, "Node locations").Cast<GH_Point>().Select(p => p.Value).ToList();
        // Node locations are in mm, so the tip is found by exact x 2000. Displacements are
        // compared to 2 decimals of a mm.
        Assert.Equal(-tip, displacements[locations.FindIndex(p => p.X == 2000)].Z, 2);
        // The single fixed support gives one reaction, equal to the 10 kN load.
        Assert.Equal(10, ((GH_Vector)Values(analyze, "Nodal reactions").Single()).Value.Z, 6);
        string forces = ((GH_String)Values(analyze, "Element forces").Single()).Value;
        Assert.StartsWith("Element 1: F=[0E+0,0E+0,1E+1], M=[0E+0,-2E+1,0E+0]", forces); // shear P, fixed-end moment P·L = 20 kNm
    }

    [Fact]
    public void TrapezoidOnTheSecondHalfOfATwoSegmentBeamIsHeldAsHandStaticsSays()
    {
        // 2 → 6 kN/m on t 0.5–1 of a 6 m beam, vertex at mid-span: 6 kN at 4.5 m and 6 kN at 5 m, so R = 57/6 = 9.5 and 12 − 9.5 = 2.5 kN.
        var line = Add(new GH_LineLoad());
        Set(line, "Start Load", new Vector3d(0, 0, -2));
        Set(line, "End Load", new Vector3d(0, 0, -6));
        Set(line, "Start Position", 0.5);
        Set(line, "End Position", 1.0);
        var beam = Beam(Out(ISection(), "Section"), Out(Steel(), "Material"), new Point3d(0, 0, 0), new Point3d(3000, 0, 0), new Point3d(6000, 0, 0));
        Set(beam, "Loads", Out(line, "Load"));
        var pins = Add(new GH_Support());   // pinned ends, held against twisting
        Set(pins, "Node", new Point3d(0, 0, 0), new Point3d(6000, 0, 0));
        // Only Rx is added to the default pinned support, to stop the beam spinning about its own
        // axis.
        Set(pins, "Rx", Toggle(true));
        var analyze = Add(new GH_Analyze());
        Set(analyze, "Model", Out(Assemble(Out(beam, "Beam"), Out(pins, "Support")), "Model"));
        _document.NewSolution(false);

        // Reactions come in support order, the x 0 end first. Rounding to 6 places lets exact
        // values be compared.
        Assert.Equal(new[] { 2.5, 9.5 }, Values(analyze, "Nodal reactions").Select(r => Math.Round(((GH_Vector)r).Value.Z, 6)));
    }

    [Fact]
    public void PrestressedCableCrossFormFindsToTheStaticsOfItsSag()
    {
        // Four 10 m cables (Ø20, S355, 10 kN prestress) from pinned ends to a centre loaded with 20 kN.
        var section = Add(new GH_CircularSection());
        Set(section, "Name", "Ø20");
        Set(section, "Diameter", 20.0);
        Set(section, "Thickness", 0.0);
        var prestress = Add(new GH_CablePrestress());
        Set(prestress, "Nprestress", 10.0);
        var ends = new[] { new Point3d(10000, 0, 0), new Point3d(-10000, 0, 0), new Point3d(0, 10000, 0), new Point3d(0, -10000, 0) };
        var cables = Add(new GH_Beam());
        // One beam component receives four lines, each running from a support to the centre.
        Set(cables, "Curve", ends.Select(end => (object)new LineCurve(end, Point3d.Origin)).ToArray());
        Set(cables, "Section", Out(section, "Section"));
        Set(cables, "Material", Out(Steel(), "Material"));
        // The beam type input takes the enum as an integer.
        Set(cables, "Type", (int)BeamType.Cable);
        Set(cables, "Properties", Out(prestress, "AssignmentProperties"));
        var assemble = Assemble(Out(cables, "Beam"), Supports(false, ends), PointLoad(Point3d.Origin, -20));
        var formFinding = Add(new GH_FormFinding());
        Set(formFinding, "Model", Out(assemble, "Model"));
        _document.NewSolution(false);

        var result = ((GH_AnalysisResult)Values(formFinding, "Result").Single()).Value.Result;
        var found = ((GH_Model)Values(formFinding, "Model").Single()).Value;
        double sag = -found.Nodes.Min(n => n.Position.Z); // the centre, moved to the found form
        // l is the sagged cable's length, from support to centre. For example, a sag of 500 gives
        // l ≈ 10012.5, and then 4·T·500/l = 20 needs T ≈ 100 kN.
        double length = Math.Sqrt(10000.0 * 10000 + sag * sag);
        Assert.InRange(sag, 300, 700);
        // f[6] is read as each cable's tension T. Vertical equilibrium of the centre needs 4·T·s/l
        // to equal the 20 kN load within 0.02.
        Assert.All(result.MemberEndForces.Values, f => Assert.Equal(20, 4 * f[6] * sag / length, 0.02)); // 4·T·s/l = W
        // The vertical reactions of the four supports must add up to the load.
        Assert.Equal(20, Values(formFinding, "Support Reactions").Sum(r => ((GH_Vector)r).Value.Z), 4);
        Assert.Equal(4, Values(formFinding, "Member End Forces").Count);
        // No warning may report a failure to converge.
        Assert.DoesNotContain(Values(formFinding, "Warnings"), w => w.ToString().Contains("converge"));
    }
    [Theory]
    [InlineData("IPE", false)]
    [InlineData("no such shape", true)]
    public void CantileverSectionIsOptimisedToTheSmallestCatalogueFit(string catalogue, bool noMatch)
    {
        var (_, assemble) = Cantilever();
        var optimize = Add(new GH_OptimizeSections());
        Set(optimize, "Model", Out(assemble, "Model"));
        // An unknown catalogue name must raise the no-match warning, yet a section is still
        // chosen.
        Set(optimize, "Catalogue", catalogue);
        _document.NewSolution(false);

        Assert.Equal(noMatch, optimize.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Any(m => m.StartsWith("No catalogue section matches")));
        string chosen = Values(optimize, "Section").Single().ToString();
        double utilisation = Number(optimize, "Utilisation");
        Assert.InRange(utilisation, 0.5, 0.9); // sized to 1 − margin 0.1
        Assert.Equal("Beam", Values(optimize, "Category").Single().ToString());
        var optimised = ((GH_Model)Values(optimize, "Model").Single()).Value;
        var section = ((BeamSectionProperty)optimised.LineElements.Single().Property).Section;
        // The chosen name must match both the section in the returned model and the Beam Sections
        // output.
        Assert.Equal(chosen, section.StandardName);
        Assert.Equal(chosen, Values(optimize, "Beam Sections").Single().ToString());
        Assert.StartsWith("Converged in", optimize.Message);
        // The IPE prefix is checked only when the catalogue name matched.
        if (!noMatch) Assert.StartsWith("IPE", section.Designation);
    }
    [Fact]
    public void StartSolvesAndPrintsItsSectionBeamModelAnalysisChain()
    {
        var output = new StringWriter();
        // This loads the plugin assembly, solves the definition it carries and prints the solved
        // chain to output.
        var document = GrasshopperHost.PluginHost.Load(typeof(GH_Analyze).Assembly.Location).SolveDefinition(output);

        double iy = Number(document.Objects.OfType<GH_ISection>().Single(), "Iy");
        double tip = 10_000 * Math.Pow(2000, 3) / (3 * 210_000 * iy);
        Assert.Equal(-tip, ((GH_Vector)Values(document.Objects.OfType<GH_Analyze>().Single(), "Nodal displacements").Last()).Value.Z, 6);
        Assert.Contains("Assemble Model [1 elements, 2 nodes]", output.ToString());
        // Line endings are normalised and the tip is rounded to 2 places in invariant culture, so
        // the text matches on any platform.
        Assert.Contains("    Nodal displacements:\n      {0, 0, 0}\n      {0, 0, -" + Math.Round(tip, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) + "}", output.ToString().Replace("\r", ""));
    }

    // ---- design ---------------------------------------------------------------------------------

    private GH_Analyze Analyze(GH_AssembleModel assemble)
    {
        var analyze = Add(new GH_Analyze());
        Set(analyze, "Model", Out(assemble, "Model"));
        return analyze;
    }

    /// <summary>
    /// The window and canvas are created on the first Render and reused by later renders in the
    /// same test.
    /// </summary>
    private Form? _form;
    private ClickableCanvas? _canvas;

    /// <summary>
    /// Disposing the form also disposes the canvas it contains.
    /// </summary>
    public void Dispose() => _form?.Dispose();

    private sealed class ClickableCanvas : GH_Canvas
    {
        /// <summary>
        /// This exposes the protected mouse-down handler as a left click at a canvas point, so the
        /// table test can click its scroll bar.
        /// </summary>
        public void MouseDownAt(PointF location) =>
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, (int)location.X, (int)location.Y, 0));
    }

    /// <summary>Lays the document out on a canvas in a window, components side by side, and renders it as Grasshopper draws it.</summary>
    private Bitmap Render(params GH_Component[] components)
    {
        // Components are placed only on the first call, 400 apart from x 40 at y 200. Later calls
        // render the existing layout and ignore their arguments.
        if (_form == null)
        {
            _form = new Form { Width = 900, Height = 700 };
            _canvas = new ClickableCanvas { Dock = DockStyle.Fill, Document = _document };
            _form.Controls.Add(_canvas);
            _form.Show();
            float x = 40;
            foreach (var component in components)
            {
                component.Attributes.Pivot = new PointF(x, 200);
                x += 400;
            }
        }
        // The bitmap matches the form's size, and RenderDocument draws the document into it as the
        // canvas would.
        var bitmap = new Bitmap(900, 700);
        using (var graphics = Graphics.FromImage(bitmap))
            _canvas!.RenderDocument(graphics);
        return bitmap;
    }

    [Theory]
    [InlineData(10, new int[0])]
    [InlineData(70, new[] { 1 })]
    public void CantileverUtilisationIsItsBendingStressOverYieldAndIsColouredWithALegend(double load, int[] failing)
    {
        var (section, assemble) = Cantilever(load);
        var design = Add(new GH_BeamDesign());
        // Set finds inputs by name, so duplicate names would make it wire the wrong input.
        Assert.Equal(design.Params.Input.Count, design.Params.Input.Select(p => p.Name).Distinct().Count());
        Set(design, "Analysis", Out(Analyze(assemble), "Analysis"));
        // The layout is done before solving, so plainHeight is the height without the legend.
        design.CreateAttributes();
        design.Attributes.PerformLayout();
        float plainHeight = design.Attributes.Bounds.Height;
        _document.NewSolution(false);

        // M = load·2000 mm·1000 in N·mm, and the lever is h/2 = 100 mm. With Iy ≈ 1.85e7 mm⁴, 10
        // kN gives about 0.31 and 70 kN about 2.1, so only the 70 kN row fails member 1.
        double expected = load * 2000 * 1000 * 100 / (Number(section, "Iy") * 355); // M·(h/2) / (Iy·fy), S355
        Assert.Equal(expected, Number(design, "Utilisation"), 6);
        Assert.Equal("bendingY", Values(design, "Governing Check").Single().ToString());
        Assert.Equal(failing, Values(design, "Failing Ids").Select(v => ((GH_Integer)v).Value));
        Assert.Equal(failing.Length > 0, design.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Contains("1 member(s) exceed utilisation 1.0."));

        // The legend sits above the component: a bar from green (0) through yellow to red (1).
        using var picture = Render(design);
        var bounds = design.Attributes.Bounds;
        // The legend adds 43 to the component's height.
        Assert.Equal(plainHeight + 43, bounds.Height, 1);
        // The bar's row is 5 + 12 + 3.5 below the top. The pixels 9 in from each side must be
        // green at the left end and red at the right end.
        int barY = (int)(bounds.Y + 5 + 12 + 3.5);
        Color low = picture.GetPixel((int)bounds.X + 9, barY), high = picture.GetPixel((int)bounds.Right - 9, barY);
        Assert.True(low.G > 150 && low.R < 100, low.ToString());
        Assert.True(high.R > 180 && high.G < 60, high.ToString());
    }
    /// <summary>
    /// Clicks a menu item of the component that opens a save dialog and answers the dialog as a user
    /// does: picks the home folder among the places, types the file's path and presses Save.
    /// </summary>
    private static void SaveThroughMenu(GH_Component component, string itemStart, string path)
    {
        var menu = new ContextMenuStrip();
        component.AppendMenuItems(menu);
        // The item is found by an ordinal prefix of its text, and it must be enabled.
        var item = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text.StartsWith(itemStart, StringComparison.Ordinal));
        Assert.True(item.Enabled);
        using var timer = new System.Windows.Forms.Timer { Interval = 200 };
        // The dialog opened by the item runs its own loop, so the timer polls every 200 ms for the
        // "Save As" form.
        timer.Tick += (_, _) =>
        {
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Save As");
            if (dialog == null) return;
            // Stopping first makes sure the dialog is answered only once.
            timer.Stop();
            var controls = All(dialog).ToList();
            var home = controls.First(c => c.GetType().Name == "PopupButton" && c.Text == "Personal");
            // A place button exposes no public click, so the protected OnClick is called through
            // reflection.
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(home, new object[] { EventArgs.Empty });
            var label = controls.OfType<Label>().First(l => l.Text == "File name:");
            // The file name box is the combo box level with the "File name:" label, within 10 px.
            controls.OfType<ComboBox>().First(c => Math.Abs(c.Top - label.Top) < 10).Text = path;
            var save = controls.OfType<Button>().First(b => b.Text == "Save");
            // BeginInvoke defers the Save press until this tick handler has returned.
            dialog.BeginInvoke(new Action(save.PerformClick));
        };
        timer.Start();
        item.PerformClick();
    }

    /// <summary>
    /// This walks the control tree depth-first, each parent before its children.
    /// </summary>
    private static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    [Fact]
    public void DesignBoardListsTheMembersWorstFirstAndWritesTheirReportAsPdf()
    {
        // The cantilever in two members: the one at the support carries twice the moment.
        var beam = Beam(Out(ISection(), "Section"), Out(Steel(), "Material"), new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(2000, 0, 0));
        var board = Add(new GH_BeamDesignBoard());
        Set(board, "Results", Out(Analyze(Assemble(Out(beam, "Beam"), Supports(true, Point3d.Origin), PointLoad(new Point3d(2000, 0, 0), -10))), "Analysis"));
        board.CreateAttributes();
        _document.NewSolution(false);

        Assert.Equal(new[] { 1, 2 }, Values(board, "Ids").Select(v => ((GH_Integer)v).Value));
        var utilisations = Values(board, "Utilisation").Select(v => ((GH_Number)v).Value).ToList();
        Assert.Equal(2 * utilisations[1], utilisations[0], 6);
        Assert.Equal("2 members", board.Message);
        using (Render(board))
            Assert.True(board.Attributes.Bounds.Height > 4 * 18); // the board below the component: summary and two rows

        // A unique temporary folder is used, and the finally block deletes it with its files.
        string folder = Path.Combine(Path.GetTempPath(), "valdelio-board-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            SaveThroughMenu(board, "Export all beam design report (PDF)", Path.Combine(folder, "all.pdf"));
            // ISO-8859-1 maps each byte to one character, so text markers in the binary PDF can be
            // searched.
            string all = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(Path.Combine(folder, "all.pdf")));
            Assert.StartsWith("%PDF-1.4", all);
            Assert.Contains("/Count 3", all); // summary and a sheet per member
            Assert.Contains("(Beam design summary ", all);

            // Selecting member 2 and solving with everything expired makes the menu offer the
            // selected report for member 2.
            Set(board, "Ids", 2);
            _document.NewSolution(true);
            SaveThroughMenu(board, "Export selected design report (PDF, member 2)", Path.Combine(folder, "two.pdf"));
            string two = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(Path.Combine(folder, "two.pdf")));
            Assert.Contains("/Count 1", two);
            // The string is matched in its PDF form, with the closing parenthesis escaped.
            Assert.Contains("(#2\\)) Tj", two);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
    // ---- table ----------------------------------------------------------------------------------

    [Fact]
    public void TableIsShownBelowItsComponentAndScrollsItsRows()
    {
        var data = Add(new Param_String());
        // Each row is its own branch, with three cells. Odd rows have an empty note.
        for (int r = 0; r < 30; r++)
            foreach (var cell in new[] { "row " + r, (r * 1.5).ToString(System.Globalization.CultureInfo.InvariantCulture), r % 2 == 0 ? "even" : "" })
                data.PersistentData.Append(new GH_String(cell), new GH_Path(r));
        var table = Add(new Valdelio.Grasshopper.Components.General.GH_Table());
        Set(table, "Headers", "Row", "Value", "Note");
        Set(table, "Data", data);
        Set(table, "Row Titles", true);
        table.CreateAttributes();
        // The pivot is set and the layout done before solving, so body holds the component's own
        // bounds without the table.
        table.Attributes.Pivot = new PointF(40, 200);
        table.Attributes.PerformLayout();
        var body = table.Attributes.Bounds;
        _document.NewSolution(false);

        Assert.Equal("30 × 3", table.Message);
        using var first = Render(table);
        var bounds = table.Attributes.Bounds;
        Assert.Equal(body.Bottom + 4 + 320, bounds.Bottom, 1); // 30 rows of 20 overflow the 320 high table: it scrolls
        // This pixel lies inside the header row, 11 below the table's top and 30 in from its right
        // edge.
        Color header = first.GetPixel((int)bounds.Right - 30, (int)body.Bottom + 4 + 11);
        Assert.True(header.G > header.R + 40 && header.G > header.B + 40, header.ToString()); // green header row

        // The view skips the header row and the 14 px scroll bar on the right, so it holds only
        // row cells.
        var view = new Rectangle((int)bounds.X + 1, (int)body.Bottom + 30, (int)bounds.Width - 14, 280);
        _canvas!.MouseDownAt(new PointF(bounds.Right - 5, bounds.Bottom - 8)); // the vertical track below its thumb
        using var scrolled = Render(table);
        // Different pixels show the click scrolled the rows.
        Assert.NotEqual(Pixels(first, view), Pixels(scrolled, view));
    }

    /// <summary>
    /// Every second pixel in each direction is written as hex ARGB, giving a string that compares
    /// two bitmaps over an area.
    /// </summary>
    private static string Pixels(Bitmap bitmap, Rectangle area)
    {
        var text = new System.Text.StringBuilder();
        for (int y = area.Top; y < area.Bottom; y += 2)
            for (int x = area.Left; x < area.Right; x += 2)
                text.Append(bitmap.GetPixel(x, y).ToArgb().ToString("x8"));
        return text.ToString();
    }
}
