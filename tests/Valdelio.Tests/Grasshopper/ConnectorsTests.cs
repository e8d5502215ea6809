using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Geometry;
using Valdelio.Core;
using Valdelio.Core.Connectors.Etabs;
using Valdelio.Core.Connectors.Strand7;
using Valdelio.Core.Geometry;
using Valdelio.Core.Ifc;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sap2000;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.Connectors.Etabs;
using Valdelio.Grasshopper.Components.Connectors.IFC;
using Valdelio.Grasshopper.Components.Connectors.SAP2000;
using Valdelio.Grasshopper.Components.Connectors.Strand7;
using Valdelio.Grasshopper.Components.Model;
using Valdelio.Grasshopper.Components.Properties;
using Valdelio.Grasshopper.Components.UtilityProperties;
using Valdelio.Grasshopper.Types;
using Xunit;

namespace Valdelio.Tests.Grasshopper;

public class ConnectorsTests
{
    // A beam and a slab on four joints (kN, m).
    private const string S2k = @"TABLE:  ""PROGRAM CONTROL""
   ProgramName=SAP2000   Version=20.0.0   CurrUnits=""KN, m, C""
TABLE:  ""MATERIAL PROPERTIES 02 - BASIC MECHANICAL PROPERTIES""
   Material=S355   UnitWeight=76.98   E1=210000000   U12=0.3
TABLE:  ""FRAME SECTION PROPERTIES 01 - GENERAL""
   SectionName=R30x50   Material=S355   Shape=Rectangular   t3=0.5   t2=0.3
TABLE:  ""AREA SECTION PROPERTIES""
   Section=SLAB20   Material=S355   AreaType=Shell   Type=Shell-Thick   Thickness=0.2
TABLE:  ""JOINT COORDINATES""
   Joint=1   XorR=0   Y=0   Z=0
   Joint=2   XorR=6   Y=0   Z=0
   Joint=3   XorR=6   Y=4   Z=0
   Joint=4   XorR=0   Y=4   Z=0
TABLE:  ""CONNECTIVITY - FRAME""
   Frame=1   JointI=1   JointJ=2
TABLE:  ""CONNECTIVITY - AREA""
   Area=A1   NumJoints=4   Joint1=1   Joint2=2   Joint3=3   Joint4=4
TABLE:  ""FRAME SECTION ASSIGNMENTS""
   Frame=1   AnalSect=R30x50
TABLE:  ""AREA SECTION ASSIGNMENTS""
   Area=A1   Section=SLAB20
";

    // A column and a beam on one storey (kN, m).
    private const string E2k = @"  UNITS  ""KN""  ""M""  ""C""
$ STORIES - IN SEQUENCE FROM TOP
  STORY ""Story1""  HEIGHT 3
  STORY ""Base""  ELEV 0
$ MATERIAL PROPERTIES
  MATERIAL  ""S355""  SYMTYPE ""Isotropic""  E 210000000  U 0.3
$ FRAME SECTIONS
  FRAMESECTION  ""R30x50""  MATERIAL ""S355""  SHAPE ""Concrete Rectangular""  D 0.5 B 0.3
$ POINT COORDINATES
  POINT ""1""  0 0
  POINT ""2""  6 0
$ LINE CONNECTIVITIES
  LINE  ""C1""  COLUMN  ""1""  ""1""  1
  LINE  ""B1""  BEAM  ""1""  ""2""  0
$ LINE ASSIGNS
  LINEASSIGN  ""C1""  ""Story1""  SECTION ""R30x50""
  LINEASSIGN  ""B1""  ""Story1""  SECTION ""R30x50""
";

    // One rectangular column on a storey (mm).
    private const string Ifc = @"ISO-10303-21;
HEADER;FILE_DESCRIPTION((''),'2;1');FILE_NAME('t.ifc','',(''),(''),'','','');FILE_SCHEMA(('IFC4'));ENDSEC;
DATA;
#1=IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);
#2=IFCUNITASSIGNMENT((#1));
#3=IFCPROJECT('p',$,'P',$,$,$,$,$,#2);
#4=IFCBUILDINGSTOREY('s',$,'Level 1',$,$,#5,$,$,.ELEMENT.,0.);
#5=IFCLOCALPLACEMENT($,#6);
#6=IFCAXIS2PLACEMENT3D(#7,$,$);
#7=IFCCARTESIANPOINT((0.,0.,0.));
#8=IFCDIRECTION((0.,0.,1.));
#10=IFCCOLUMN('c',$,'C1',$,$,#5,#11,$,.COLUMN.);
#11=IFCPRODUCTDEFINITIONSHAPE($,$,(#12));
#12=IFCSHAPEREPRESENTATION($,'Body','SweptSolid',(#13));
#13=IFCEXTRUDEDAREASOLID(#14,#6,#8,3000.);
#14=IFCRECTANGLEPROFILEDEF(.AREA.,'R300x400',$,300.,400.);
#60=IFCRELCONTAINEDINSPATIALSTRUCTURE('r',$,$,$,(#10),#4);
ENDSEC;
END-ISO-10303-21;
";

    [Theory]
    [InlineData(".s2k", S2k, "SAP2000", "1 A1")]
    [InlineData(".e2k", E2k, "ETABS", "B1 C1")]
    [InlineData(".ifc", Ifc, "IFC", "C1")]
    public void ReadAndBakeButton_ImportsTheFileAndBakesItOnTheReadersLayer(string extension, string text, string layer, string members)
    {
        using var folder = new TempFolder();
        string path = Path.Combine(folder.Path, "model" + extension);
        File.WriteAllText(path, text);
        GH_Component reader = extension switch { ".s2k" => new GH_ReadSap2000(), ".e2k" => new GH_ReadEtabs(), _ => new GH_ReadIfc() };
        var document = Definition(reader, (0, path));
        RhinoDoc rhino = RhinoDoc.ActiveDoc;
        int before = OnLayer(rhino, layer);

        ClickButton(document, reader, 0); // the last button: Read and Bake

        if (GuardStopped(reader)) return;
        Assert.Empty(reader.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        StructuralModel model = ((GH_Model)Output(reader, 0)).Value;
        Assert.Equal(members, string.Join(" ", model.Elements.Select(e => e.Name).Concat(model.Solids.Select(s => s.Name)).OrderBy(n => n)));
        Assert.Equal(model.Elements.Count + model.Solids.Count, OnLayer(rhino, layer) - before);
        Assert.StartsWith("Baked ", reader.Message);
    }

    [Fact]
    public void ReadInput_GivesTheSap2000ModelItsShellMeshesAndCombinations()
    {
        using var folder = new TempFolder();
        string path = Path.Combine(folder.Path, "frame.s2k");
        File.WriteAllText(path, S2k + "TABLE:  \"COMBINATION DEFINITIONS\"\n   ComboName=ULS   CaseName=DEAD   ScaleFactor=1.35\n");
        var reader = new GH_ReadSap2000();
        Definition(reader, (0, path), (1, true));

        if (GuardStopped(reader)) return;
        Assert.Equal(4, ((GH_Model)Output(reader, 0)).Value.Nodes.Count);
        Assert.Contains("ULS", Output(reader, 3).ToString());
        Assert.Single(reader.Params.Output[4].VolatileData.AllData(true));
        Assert.Equal("SLAB20", Output(reader, 5).ToString());
    }

    [Theory]
    [InlineData(".s2k", true)]
    [InlineData(".e2k", false)]
    [InlineData(".txt", true)]
    [InlineData(".ifc", false)]
    public void WriteButtonOrInput_WritesAFileTheCoreImporterReadsBackIntoTheSameMembers(string extension, bool clickButton)
    {
        using var folder = new TempFolder();
        StructuralModel model = Frame();
        GH_Component writer = Writer(extension);
        var document = Definition(writer, (0, new GH_Model(model)), (1, folder.Path));
        if (clickButton)
            ClickButton(document, writer, 0); // the last button: Write
        else
            SetInput(document, writer, "Write", true);

        if (GuardStopped(writer)) return;
        string path = Output(writer, 0).ToString();
        Assert.Equal(Path.Combine(folder.Path, "Frame" + extension), path);
        Assert.Equal("Written", writer.Message);
        if (extension == ".ifc")
        {
            var solids = IfcImporter.ImportFile(path).Model.Solids;
            Assert.Equal(new[] { "B1", "C1", "S1" }, solids.Select(s => s.Name).OrderBy(n => n));
            return;
        }
        StructuralModel back = extension switch
        {
            ".s2k" => Sap2000Importer.ImportFile(path).Model,
            ".e2k" => EtabsImporter.ImportFile(path).Model,
            _ => Strand7Importer.ImportFile(path).Model,
        };
        Assert.Equal(Members(model), Members(back));
    }

    [Theory]
    [InlineData("read", ".s2k", "File not found: ")]
    [InlineData("read", ".e2k", "File not found: ")]
    [InlineData("read", ".ifc", "File not found: ")]
    [InlineData("no path", ".s2k", "No output path: give a folder or a file path (Select Folder).")]
    [InlineData("missing folder", ".txt", "The output folder does not exist: ")]
    [InlineData("folder in the way", ".e2k", "ETABS export failed: ")]
    [InlineData("folder in the way", ".ifc", "IFC export failed: ")]
    public void MissingFileOrUnwritableFolder_GivesTheComponentsOwnError(string problem, string extension, string error)
    {
        using var folder = new TempFolder();
        string missing = Path.Combine(folder.Path, "missing", "model" + extension);
        GH_Component component;
        if (problem == "read")
        {
            component = extension switch { ".s2k" => new GH_ReadSap2000(), ".e2k" => new GH_ReadEtabs(), _ => new GH_ReadIfc() };
            Definition(component, (0, missing), (1, true));
        }
        else
        {
            component = Writer(extension);
            var inputs = new List<(int, object)> { (0, new GH_Model(Frame())) };
            if (problem == "missing folder") inputs.Add((1, missing));
            if (problem == "folder in the way")
            {
                Directory.CreateDirectory(Path.Combine(folder.Path, "Frame" + extension));
                inputs.Add((1, folder.Path));
            }
            var document = Definition(component, inputs.ToArray());
            SetInput(document, component, "Write", true);
        }

        if (GuardStopped(component)) return;
        Assert.StartsWith(error, Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
        Assert.Empty(component.Params.Output[0].VolatileData.AllData(true));
    }

    [Fact]
    public void FrameStiffnessModifiersOnABeam_AreWrittenAsAModAndJModAndReadBack()
    {
        using var folder = new TempFolder();
        var modifiers = new GH_FrameStiffnessModifiers();
        modifiers.Params.Input[0].SetPersistentData(0.5); // Area
        modifiers.Params.Input[3].SetPersistentData(0.1); // Torsion
        var beam = new GH_Beam();
        beam.Params.Input[3].SetPersistentData(new LineCurve(new Point3d(0, 0, 0), new Point3d(6000, 0, 0))); // Curve
        beam.Params.Input[4].SetPersistentData("HEB 200"); // Section
        beam.Params.Input[7].SetPersistentData("S355"); // Material
        beam.Params.Input.Single(p => p.Name == "Properties").AddSource(modifiers.Params.Output[0]);
        var assemble = new GH_AssembleModel();
        assemble.Params.Input.Single(p => p.Name == "Items").AddSource(beam.Params.Output[0]);
        var writer = new GH_WriteSap2000();
        writer.Params.Input[0].AddSource(assemble.Params.Output[0]);
        writer.Params.Input[1].SetPersistentData(folder.Path);
        writer.Params.Input[2].SetPersistentData(true);
        var document = new GH_Document();
        foreach (var o in new IGH_DocumentObject[] { modifiers, beam, assemble, writer }) document.AddObject(o, false);
        document.NewSolution(false);

        if (GuardStopped(writer)) return;
        string path = Output(writer, 0).ToString();
        Assert.Matches(@"AMod=0\.5 .*JMod=0\.1 ", File.ReadAllText(path));
        var given = (StiffnessModifierProperties)((GH_AssignmentProperties)Output(modifiers, 0)).Value;
        var back = Sap2000Importer.ImportFile(path).Model.Elements.Single().Properties.OfType<StiffnessModifierProperties>().Single();
        Assert.Equal(given.Factors.OrderBy(f => f.Key), back.Factors.OrderBy(f => f.Key));
    }

    private static GH_Component Writer(string extension) => extension switch
    {
        ".s2k" => new GH_WriteSap2000(),
        ".e2k" => new GH_WriteEtabs(),
        ".txt" => new GH_WriteStrand7(),
        _ => new GH_WriteIfc(),
    };

    private static StructuralModel Frame()
    {
        var model = new StructuralModel("Frame");
        model.AddMaterial("S355", MaterialType.Steel, 210000, 0.3, 7850);
        var section = model.BeamSec("R200x100", 200, 100, "S355");
        model.AddBeam(new Vector3(0, 0, 0), new Vector3(0, 0, 3000), section, "L1", "C1");
        model.AddBeam(new Vector3(0, 0, 3000), new Vector3(6000, 0, 3000), section, "L1", "B1");
        model.AddShell(new[] { new Vector3(0, 0, 3000), new Vector3(6000, 0, 3000), new Vector3(6000, 4000, 3000), new Vector3(0, 4000, 3000) },
            model.ShellSec("D200", 200, ShellType.ShellKL, "S355"), "L1", "S1");
        return model;
    }

    // Each element as its kind and its nodes' positions.
    private static string[] Members(StructuralModel model) => model.Elements.Select(e => e.Type + ":" + string.Join(";",
        e.Nodes.Select(n => $"{n.Position.X:0.###},{n.Position.Y:0.###},{n.Position.Z:0.###}").OrderBy(p => p))).OrderBy(s => s).ToArray();

    // The component on a document with constant sources wired into the given inputs, solved once.
    private static GH_Document Definition(GH_Component component, params (int Index, object Value)[] inputs)
    {
        var document = new GH_Document();
        foreach (var (index, value) in inputs)
        {
            var source = new Param_GenericObject();
            source.SetPersistentData(value);
            document.AddObject(source, false);
            component.Params.Input[index].AddSource(source);
        }
        document.AddObject(component, false);
        document.NewSolution(false);
        return document;
    }

    private static void SetInput(GH_Document document, GH_Component component, string name, object value)
    {
        var source = new Param_GenericObject();
        source.SetPersistentData(value);
        document.AddObject(source, false);
        component.Params.Input.Single(p => p.Name == name).AddSource(source);
        component.ExpireSolution(true);
    }

    // Clicks the button `fromBottom` places above the lowest one, on a canvas showing the document.
    private static void ClickButton(GH_Document document, GH_Component component, int fromBottom)
    {
        using var canvas = new ClickableCanvas { Document = document, Size = new Size(800, 600) };
        component.Attributes.Pivot = new PointF(200, 100);
        component.Attributes.PerformLayout();
        RectangleF bounds = component.Attributes.Bounds;
        canvas.MouseDownAt(new System.Drawing.Point((int)(bounds.X + bounds.Width / 2), (int)(bounds.Bottom - 15 - 25 * fromBottom)));
    }

    private sealed class ClickableCanvas : GH_Canvas
    {
        public void MouseDownAt(System.Drawing.Point location) =>
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, location.X, location.Y, 0));
    }

    private static object Output(GH_Component component, int index) => component.Params.Output[index].VolatileData.AllData(true).Single();

    private static int OnLayer(RhinoDoc doc, string layer) =>
        doc.Objects.ToList().Count(o => doc.Layers[o.Attributes.LayerIndex].FullPath == layer);

    // After the preview's end the component gives the guard's error and nothing else.
    private static bool GuardStopped(GH_Component component)
    {
        if (!PreviewExpiry.Expired) return false;
        Assert.Equal(PreviewExpiry.Message, Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
        Assert.All(component.Params.Output, o => Assert.Empty(o.VolatileData.AllData(true)));
        return true;
    }

    private sealed class TempFolder : IDisposable
    {
        public string Path { get; } = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "valdelio-" + Guid.NewGuid().ToString("N"))).FullName;
        public void Dispose() => Directory.Delete(Path, true);
    }
}
