using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Valdelio.Core.Connectors.Ifc;
using Valdelio.Core.Geometry;
using Valdelio.Core.Ifc;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;
using Valdelio.RhinoShared;
using Xunit;
using static Valdelio.Tests.RhinoShared.GeometryJobsTests;

namespace Valdelio.Tests.RhinoShared;

public class ModelJobsTests
{
    /// <summary>A square 300 x 300 profile extruded from <paramref name="origin"/> along <paramref name="extrusion"/>, typed as an IFC element.</summary>
    private static SolidAssignment Extruded(string ifcType, Vector3 origin, Vector3 xAxis, Vector3 yAxis, Vector3 extrusion)
    {
        var square = new[] { new ProfileVertex(-150, -150), new ProfileVertex(150, -150), new ProfileVertex(150, 150), new ProfileVertex(-150, 150) };
        return new SolidAssignment(new SolidProperty(ifcType, ifcType) { TypeLabel = ifcType })
        {
            Name = ifcType,
            Geometry = new ExtrudedGeometry(origin, xAxis, yAxis, extrusion, new[] { square }),
        };
    }

    /// <summary>Two columns and the beam on them; the second column stops 10 short of the beam.</summary>
    private static StructuralModel Frame()
    {
        var model = new StructuralModel("frame");
        Vector3 x = new Vector3(1, 0, 0), y = new Vector3(0, 1, 0), z = new Vector3(0, 0, 1);
        model.AddSolid(Extruded("IfcColumn", new Vector3(0, 0, 0), x, y, new Vector3(0, 0, 3000)));
        model.AddSolid(Extruded("IfcColumn", new Vector3(5000, 0, 0), x, y, new Vector3(0, 0, 2990)));
        model.AddSolid(Extruded("IfcBeam", new Vector3(0, 0, 3000), y, z, new Vector3(5000, 0, 0)));
        return model;
    }

    [Fact]
    public void ColumnsAndBeamBecomeAxesThatMeetInOneModel()
    {
        AnalyticalModelBuilder.BuildResult built = AnalyticalModelBuilder.Build(Frame(), SolidGeometryConvert.ToRhino);

        Assert.Equal(2, built.Elements.Count(e => e.Kind == AnalyticalModelBuilder.Kind.Column));
        AnalyticalModelBuilder.AnalyticalElement beam = Assert.Single(built.Elements, e => e.Kind == AnalyticalModelBuilder.Kind.Beam);
        Assert.Equal(5000, beam.Axis.GetLength(), 6);

        AnalyticalModelAssembler.Result assembled = AnalyticalModelAssembler.Assemble(built.Elements, "frame", 20);

        Assert.Equal(3, assembled.Beams);
        Assert.Equal(4, assembled.Nodes);
        Assert.Equal(3, assembled.BeamsWithoutSection);
        Assert.Contains(assembled.Log, l => l.Contains("Stabelemente ohne Profilzuordnung"));
    }

    [Theory]
    [InlineData(0.5, 3)]
    [InlineData(2.0, 4)]
    public void EndsWithinTheToleranceShareANode(double gap, int nodes)
    {
        var elements = new[]
        {
            new AnalyticalModelBuilder.AnalyticalElement { Kind = AnalyticalModelBuilder.Kind.Beam, Axis = new LineCurve(P(0, 0), P(1000, 0)) },
            new AnalyticalModelBuilder.AnalyticalElement { Kind = AnalyticalModelBuilder.Kind.Beam, Axis = new LineCurve(P(1000 + gap, 0), P(1000, 1000)) },
        };

        AnalyticalModelAssembler.Result result = AnalyticalModelAssembler.Assemble(elements, "", 1.0);

        Assert.Equal(nodes, result.Nodes);
        Assert.Equal(2, result.Beams);
        Assert.Equal("Analytisches Modell", result.Model.Name);
    }

    [Fact]
    public void AreaWithFourCornersIsOneShellAndOthersAreMeshed()
    {
        var quad = Brep.CreatePlanarBreps(Rectangle(0, 0, 1000, 1000), 0.001)[0];
        var lShape = Brep.CreatePlanarBreps(new PolylineCurve(new[] { P(0, 0), P(2000, 0), P(2000, 1000), P(1000, 1000), P(1000, 2000), P(0, 2000), P(0, 0) }), 0.001)[0];
        var elements = new[]
        {
            new AnalyticalModelBuilder.AnalyticalElement { Kind = AnalyticalModelBuilder.Kind.Slab, Area = quad, Thickness = 200 },
            new AnalyticalModelBuilder.AnalyticalElement { Kind = AnalyticalModelBuilder.Kind.Slab, Area = lShape },
        };

        AnalyticalModelAssembler.Result result = AnalyticalModelAssembler.Assemble(elements, "slabs", 1.0);

        Assert.True(result.Shells > 2);
        Assert.Equal(1, result.AreasWithoutThickness);
        Assert.Equal(4, result.Model.AreaElements.First().Nodes.Count);
    }

    [Fact]
    public void BakedModelIsInTheDocumentOnItsLayersWithUserStrings()
    {
        RhinoDoc doc = RhinoDoc.ActiveDoc;
        var model = new StructuralModel("bake");
        model.AddMaterial("S355", MaterialType.Steel, 210000, 0.3, 7850);
        var section = model.BeamSec("R300x200", 300, 200, "S355");
        model.AddBeam(new Vector3(0, 0, 0), new Vector3(3000, 0, 0), section, "L0", "B1");
        model.AddShell(new[] { new Vector3(0, 0, 0), new Vector3(3000, 0, 0), new Vector3(3000, 2000, 0), new Vector3(0, 2000, 0) },
            model.ShellSec("S200", 200, ShellType.ShellKL), "L0", "S1");
        model.AddSolid(Extruded("IfcColumn", new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 3000)));
        int before = doc.Objects.Count;
        var steps = new List<int>();

        BakeResult result = ModelBaker.Bake(doc, model, new BakeOptions { Prefix = "BakeTest", ByType = true, SolidSweep = true },
            SolidGeometryConvert.ToRhino, (done, total) => steps.Add(done * 10 + total));

        Assert.Equal(3, result.Count);
        Assert.True(result.Complete);
        Assert.Equal(new[] { 13, 23, 33 }, steps);
        List<RhinoObject> baked = doc.Objects.Skip(before).ToList();
        Assert.Equal(new[] { "BakeTest::Members", "BakeTest::Shells", "BakeTest::Solids" }, baked.Select(o => doc.Layers[o.Attributes.LayerIndex].FullPath));
        Assert.Equal(new[] { "Beam", "Shell", "Solid" }, baked.Select(o => o.Attributes.GetUserString("BakeTest::Type")));
        Assert.Equal("200", baked[1].Attributes.GetUserString("BakeTest::Thickness"));
        Assert.Equal(3000 * 300 * 200, VolumeMassProperties.Compute((Brep)baked[0].Geometry).Volume, 0);
        Assert.IsType<Mesh>(baked[1].Geometry);
    }

    [Fact]
    public void SolidsThatDoNotConvertAreCountedAsMissing()
    {
        var model = new StructuralModel("missing");
        model.AddSolid(Extruded("IfcWall", new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 3000)));

        BakeResult result = ModelBaker.Bake(RhinoDoc.ActiveDoc, model, new BakeOptions(), _ => null);

        Assert.Equal(0, result.Count);
        Assert.Equal(1, result.SolidsExpected);
        Assert.False(result.Complete);
    }

    [Theory]
    [InlineData("#17),(#16", ".T.", 0.5)]
    [InlineData("#16),(#17", ".T.", 1.5)]
    [InlineData("#16),(#17", ".F.", 0.5)]
    public void SweptDiskAlongATrimmedCircleHasTheVolumeOfItsArc(string trims, string sense, double quarterTurns)
    {
        string ifc = @"ISO-10303-21;
HEADER;FILE_DESCRIPTION((''),'2;1');FILE_NAME('t.ifc','',(''),(''),'','','');FILE_SCHEMA(('IFC4'));ENDSEC;
DATA;
#1=IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);
#2=IFCUNITASSIGNMENT((#1));
#3=IFCPROJECT('p',$,'P',$,$,$,$,$,#2);
#4=IFCBUILDINGSTOREY('s',$,'Level 1',$,$,#5,$,$,.ELEMENT.,0.);
#5=IFCLOCALPLACEMENT($,#6);
#6=IFCAXIS2PLACEMENT3D(#7,$,$);
#7=IFCCARTESIANPOINT((0.,0.,0.));
#10=IFCMEMBER('m',$,'M1',$,$,#5,#11,$,.MEMBER.);
#11=IFCPRODUCTDEFINITIONSHAPE($,$,(#12));
#12=IFCSHAPEREPRESENTATION($,'Body','AdvancedSweptSolid',(#13));
#13=IFCSWEPTDISKSOLID(#14,50.,$,$,$);
#14=IFCTRIMMEDCURVE(#15,(" + trims + @")," + sense + @",.CARTESIAN.);
#15=IFCCIRCLE(#6,1000.);
#16=IFCCARTESIANPOINT((0.,1000.,0.));
#17=IFCCARTESIANPOINT((1000.,0.,0.));
#20=IFCRELCONTAINEDINSPATIALSTRUCTURE('r',$,$,$,(#10),#4);
ENDSEC;
END-ISO-10303-21;
";
        var pipe = (IfcDeferredGeometry)Assert.Single(IfcImporter.ImportText(ifc).Model.Solids).Geometry;

        Assert.Equal(Math.PI * 50 * 50 * quarterTurns * Math.PI * 1000, IfcBrepBuilder.SweptDiskVolume(pipe, 0.001).GetValueOrDefault(), 3);
    }

    [Fact]
    public void IndexedPolyCurveProfileKeepsThreePointLinesStraight()
    {
        IfcFile file = IfcFile.Parse(@"ISO-10303-21;
HEADER;FILE_DESCRIPTION((''),'2;1');FILE_NAME('t.ifc','',(''),(''),'','','');FILE_SCHEMA(('IFC4'));ENDSEC;
DATA;
#1=IFCEXTRUDEDAREASOLID(#2,#5,#7,100.);
#2=IFCARBITRARYCLOSEDPROFILEDEF(.AREA.,$,#3);
#3=IFCINDEXEDPOLYCURVE(#4,(IFCLINEINDEX((1,2,3)),IFCLINEINDEX((3,4,1))),.F.);
#4=IFCCARTESIANPOINTLIST2D(((0.,0.),(1000.,0.),(1000.,1000.),(0.,1000.)));
#5=IFCAXIS2PLACEMENT3D(#6,$,$);
#6=IFCCARTESIANPOINT((0.,0.,0.));
#7=IFCDIRECTION((0.,0.,1.));
ENDSEC;
END-ISO-10303-21;
");

        Assert.Equal(1000 * 1000 * 100, VolumeMassProperties.Compute(IfcBrepBuilder.BuildSingleItem(file, 1, 0.001)).Volume, 0);
    }

    [Theory]
    [InlineData(null, "Valdelio::")]
    [InlineData(" ETABS ", "ETABS::")]
    [InlineData("IFC::", "IFC::")]
    public void KeyPrefixEndsWithOneSeparator(string prefix, string expected)
    {
        Assert.Equal(expected, new BakeOptions { Prefix = prefix }.KeyPrefix());
    }
}
