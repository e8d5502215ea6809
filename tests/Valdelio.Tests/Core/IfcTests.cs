/*
 * Tests IFC import and export end to end. An in-memory STEP text for one storey in millimetres is
 * imported as files or as text, and the tests check member names, sections, materials, type
 * labels, storey categories and extrusions. Variants of that text probe type exclusion, skipping
 * fasteners, warnings for bad profiles, draping onto ground, and materials given through a profile
 * set. The last test builds a model, writes it with IfcWriter, checks that the STEP file is
 * well-formed and that every reference resolves, then imports it again and compares the members.
 */
using Valdelio.Core.Connectors.Ifc;
using Valdelio.Core.Geometry;
using Valdelio.Core.Ifc;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Xunit;

namespace Valdelio.Tests.Core
{
    /// <summary>
    /// Every test works from the Storey text or from a model built inside the test, with no shared
    /// mutable state.
    /// </summary>
    public class IfcTests
    {
        // A storey in millimetres holding a column, a beam, a slab and a bolt; the beam's material has mechanical properties.
        private const string Storey = @"ISO-10303-21;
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
#9=IFCDIRECTION((1.,0.,0.));
#10=IFCCOLUMN('c',$,'C1',$,$,#5,#11,$,.COLUMN.);
#11=IFCPRODUCTDEFINITIONSHAPE($,$,(#12));
#12=IFCSHAPEREPRESENTATION($,'Body','SweptSolid',(#13));
#13=IFCEXTRUDEDAREASOLID(#14,#6,#8,3000.);
#14=IFCRECTANGLEPROFILEDEF(.AREA.,'R300x400',$,300.,400.);
#20=IFCBEAM('b',$,'B1',$,$,#5,#21,$,.BEAM.);
#21=IFCPRODUCTDEFINITIONSHAPE($,$,(#22));
#22=IFCSHAPEREPRESENTATION($,'Body','SweptSolid',(#23));
#23=IFCEXTRUDEDAREASOLID(#24,#25,#8,6000.);
#24=IFCISHAPEPROFILEDEF(.AREA.,'IPE300',$,150.,300.,7.1,10.7,15.,$,$);
#25=IFCAXIS2PLACEMENT3D(#26,#9,#27);
#26=IFCCARTESIANPOINT((0.,0.,3000.));
#27=IFCDIRECTION((0.,1.,0.));
#30=IFCSLAB('d',$,'S1',$,$,#5,#31,$,.FLOOR.);
#31=IFCPRODUCTDEFINITIONSHAPE($,$,(#32));
#32=IFCSHAPEREPRESENTATION($,'Body','SweptSolid',(#33));
#33=IFCEXTRUDEDAREASOLID(#34,#35,#8,200.);
#34=IFCARBITRARYCLOSEDPROFILEDEF(.AREA.,$,#36);
#35=IFCAXIS2PLACEMENT3D(#37,$,$);
#36=IFCPOLYLINE((#38,#39,#40,#41,#38));
#37=IFCCARTESIANPOINT((0.,0.,3150.));
#38=IFCCARTESIANPOINT((0.,0.));
#39=IFCCARTESIANPOINT((6000.,0.));
#40=IFCCARTESIANPOINT((6000.,4000.));
#41=IFCCARTESIANPOINT((0.,4000.));
#50=IFCMECHANICALFASTENER('f',$,'Bolt',$,$,#5,#51,$,$,$,.BOLT.);
#51=IFCPRODUCTDEFINITIONSHAPE($,$,(#52));
#52=IFCSHAPEREPRESENTATION($,'Body','SweptSolid',(#53));
#53=IFCEXTRUDEDAREASOLID(#54,#6,#8,50.);
#54=IFCCIRCLEPROFILEDEF(.AREA.,$,$,10.);
#60=IFCRELCONTAINEDINSPATIALSTRUCTURE('r',$,$,$,(#10,#20,#30,#50),#4);
#61=IFCMATERIAL('S355',$,$);
#62=IFCMATERIAL('C30/37',$,$);
#63=IFCRELASSOCIATESMATERIAL('m',$,$,$,(#20,#50),#61);
#64=IFCRELASSOCIATESMATERIAL('n',$,$,$,(#10,#30),#62);
#65=IFCMATERIALPROPERTIES('Pset_MaterialMechanical',$,(#66,#67),#61);
#66=IFCPROPERTYSINGLEVALUE('YoungModulus',$,IFCMODULUSOFELASTICITYMEASURE(210000.),$);
#67=IFCPROPERTYSINGLEVALUE('PoissonRatio',$,IFCPOSITIVERATIOMEASURE(0.3),$);
ENDSEC;
END-ISO-10303-21;
";

        /// <summary>
        /// The Storey text contains a column, a beam, a slab and a bolt. S355, which carries a
        /// Young's modulus and a Poisson ratio, is assigned to the beam and the bolt; C30/37 is
        /// assigned to the column and the slab.
        /// </summary>
        [Fact]
        public void ImportFile_ReadsStoreyMembersWithSectionsAndMaterials()
        {
            // A fixed file name in the temp folder; the summary assertion below checks for this
            // name.
            string path = Path.Combine(Path.GetTempPath(), "valdelio-storey.ifc");
            File.WriteAllText(path, Storey);
            IfcImportResult result = IfcImporter.ImportFile(path);
            // The file is deleted before any assertion runs, so a failing assertion still leaves
            // no file behind.
            File.Delete(path);

            var solids = result.Model.Solids.ToDictionary(s => s.Name);
            // Names are sorted ordinally so the check does not depend on import order.
            Assert.Equal(new[] { "B1", "Bolt", "C1", "S1" }, solids.Keys.OrderBy(n => n, StringComparer.Ordinal));
            Assert.Empty(result.Warnings);
            // The summary is expected to count four solids, two materials and one deferred item.
            // The beam is the deferred one, as checked further down.
            Assert.StartsWith("valdelio-storey.ifc: 4 solids, 2 materials, 1 deferred.", result.Summary());

            SolidProperty beam = Property(solids["B1"]);
            var ipe = Assert.IsType<ISection>(beam.Section);
            Assert.Equal("IPE300", ipe.Designation);
            Assert.Equal(300.0, ipe.Height, 6);
            Assert.Equal("S355", beam.Material.Name);
            Assert.Equal(210000.0, beam.Material.YoungsModulus, 6);
            Assert.Equal(0.3, beam.Material.PoissonsRatio, 6);
            Assert.Equal("IfcBeam", beam.TypeLabel);
            Assert.Contains("Storey: Level 1", solids["B1"].Properties.OfType<CategoriesProperties>().Single().Categories);
            // The beam's placement uses an x axis and a y reference direction (#25). It is the
            // solid whose geometry stays deferred instead of becoming an ExtrudedGeometry.
            Assert.IsType<IfcDeferredGeometry>(solids["B1"].Geometry);

            SolidProperty column = Property(solids["C1"]);
            // The column profile sits on the storey placement and is extruded 3000 along (0, 0,
            // 1), giving the vector (0, 0, 3000).
            AssertClose(new Vector3(0, 0, 3000), ((ExtrudedGeometry)solids["C1"].Geometry).Extrusion);
            var rectangle = Assert.IsType<SolidRectangleSection>(column.Section);
            // The IFC rectangle is 300 by 400. The test expects Height = 400 and Width = 300, so
            // the second dimension is read as height.
            Assert.Equal((400.0, 300.0), (rectangle.Height, rectangle.Width));
            Assert.Equal("C30/37", column.Material.Name);

            SolidProperty slab = Property(solids["S1"]);
            // An arbitrary closed polyline profile becomes a GenericSection. The slab is 200
            // thick, extruded along Z.
            Assert.IsType<GenericSection>(slab.Section);
            Assert.Equal("C30/37", slab.Material.Name);
            AssertClose(new Vector3(0, 0, 200), ((ExtrudedGeometry)solids["S1"].Geometry).Extrusion);
        }

        [Fact]
        public void MaterialGivenThroughAProfileSetUsageIsResolved()
        {
            // The direct material link of the beam and bolt is redirected to a profile set usage
            // (#70). Its profile set points to the same S355 material (#61), so the import must
            // follow usage → set → profile → material.
            string text = Storey.Replace("#63=IFCRELASSOCIATESMATERIAL('m',$,$,$,(#20,#50),#61);",
                "#63=IFCRELASSOCIATESMATERIAL('m',$,$,$,(#20,#50),#70);\n#70=IFCMATERIALPROFILESETUSAGE(#71,8,$);\n"
                + "#71=IFCMATERIALPROFILESET('IPE300',$,(#72),$);\n#72=IFCMATERIALPROFILE('IPE300',$,#61,#24,$,$);");

            IfcImportResult result = IfcImporter.ImportText(text);

            Assert.Equal("S355", Property(result.Model.Solids.Single(s => s.Name == "B1")).Material.Name);
        }

        /// <summary>
        /// "Fasteners" excludes the bolt by group and "slab" excludes S1. An empty string with
        /// SkipFasteners also drops the bolt. In each case exactly one of the four elements is
        /// filtered.
        /// </summary>
        [Theory]
        [InlineData("Fasteners", false, "Bolt")]
        [InlineData("slab", false, "S1")]
        [InlineData("", true, "Bolt")]
        public void ExcludeGroupsAndFastenerSkip_DropWhatTheyName(string exclude, bool skipFasteners, string dropped)
        {
            var options = new IfcImportOptions
            {
                ExcludeTypes = IfcExcludeGroups.Resolve(exclude.Split(';')),
                SkipFasteners = skipFasteners
            };

            IfcImportResult result = IfcImporter.ImportText(Storey, options);

            Assert.Equal(1, result.FilteredElements);
            Assert.Equal(3, result.Model.Solids.Count);
            Assert.DoesNotContain(result.Model.Solids, s => s.Name == dropped);
        }

        [Theory]
        [InlineData("#24=IFCISHAPEPROFILEDEF(.AREA.,'IPE300',$,150.,300.,7.1,10.7,15.,$,$);", "", false, "1 extruded solid(s) have no profile")]
        [InlineData("IFCISHAPEPROFILEDEF(.AREA.,'IPE300',$,150.,300.,7.1,10.7,15.,$,$)", "IFCZSHAPEPROFILEDEF(.AREA.,'Z200',$,200.,80.,6.,9.,$,$)", false, "use the profile type IFCZSHAPEPROFILEDEF")]
        [InlineData("", "", true, "Drape on ground: no ground element")]
        public void ProblemInput_GivesWarningAndKeepsElements(string replace, string by, bool drape, string warning)
        {
            string text = replace.Length > 0 ? Storey.Replace(replace, by) : Storey;

            IfcImportResult result = IfcImporter.ImportText(text, new IfcImportOptions { DrapeOnGround = drape });

            Assert.Contains(result.Warnings, w => w.Contains(warning));
            // Each warning case must still import all four solids.
            Assert.Equal(4, result.Model.Solids.Count);
        }

        [Fact]
        public void DrapeOnGround_MovesAnExtrudedFootingOntoTheTerrain()
        {
            // The column is renamed Footing, and a terrain slab #80 is added to the storey's
            // contents. It is inserted before the data section's closing ENDSEC; the header's
            // ENDSEC is followed by DATA, not END, so it is not matched. The terrain is two
            // triangles lying flat at z = -500 over ±5000.
            string text = Storey.Replace("'C1'", "'Footing'").Replace("(#10,#20,#30,#50),#4", "(#10,#20,#30,#50,#80),#4").Replace("ENDSEC;\nEND", @"#80=IFCSLAB('t',$,'Terrain',$,$,#5,#81,$,.BASESLAB.);
#81=IFCPRODUCTDEFINITIONSHAPE($,$,(#82));
#82=IFCSHAPEREPRESENTATION($,'Body','Tessellation',(#83));
#83=IFCTRIANGULATEDFACESET(#84,$,.F.,((1,2,3),(1,3,4)),$);
#84=IFCCARTESIANPOINTLIST3D(((-5000.,-5000.,-500.),(5000.,-5000.,-500.),(5000.,5000.,-500.),(-5000.,5000.,-500.)));
ENDSEC;
END");

            IfcImportResult result = IfcImporter.ImportText(text, new IfcImportOptions { DrapeOnGround = true });

            Assert.Equal(1, result.DrapedElements);
            // The footing's origin starts at z = 0 and must end on the terrain at -500; only this
            // one element is draped.
            Assert.Equal(-500.0, ((ExtrudedGeometry)result.Model.Solids.Single(s => s.Name == "Footing").Geometry).Origin.Z, 6);
        }

        [Fact]
        public void Write_ThenImport_GivesBackTheSameMembers()
        {
            var model = new StructuralModel("Frame");
            model.AddMaterial("S355", MaterialType.Steel, 210000, 0.3, 7850);
            model.AddMaterial("C30/37", MaterialType.Concrete, 33000, 0.2, 2500);
            var beamSection = model.BeamSec("R200x100", 200, 100, "S355");
            var columnSection = model.BeamSec("R300", 300, 300, "C30/37");
            var slabSection = model.ShellSec("D200", 200, ShellType.ShellKL, "C30/37");
            // The beam name contains an apostrophe, which STEP string quoting must carry through
            // the round trip.
            model.AddBeam(new Vector3(0, 0, 3000), new Vector3(6000, 0, 3000), beamSection, "L1", "B'1");
            model.AddBeam(new Vector3(0, 0, 0), new Vector3(0, 0, 3000), columnSection, "L1", "C1");
            // A horizontal slab at z = 3000 and a vertical wall in the plane y = 4000. The test
            // expects them back as IfcSlab and IfcWall.
            model.AddShell(new[] { new Vector3(0, 0, 3000), new Vector3(6000, 0, 3000), new Vector3(6000, 4000, 3000), new Vector3(0, 4000, 3000) },
                slabSection, "L1", "S1");
            model.AddShell(new[] { new Vector3(0, 4000, 0), new Vector3(6000, 4000, 0), new Vector3(6000, 4000, 3000), new Vector3(0, 4000, 3000) },
                slabSection, "L1", "W1");

            // The model is in millimetres, so a factor of 0.001 converts to metres. The project
            // name holds an apostrophe and a backslash to exercise STEP string escaping.
            string text = IfcWriter.Write(model, new IfcWriteOptions { ModelLengthToMetres = 0.001, ProjectName = @"O'Neil \ Frame" });

            Assert.StartsWith("ISO-10303-21;\nHEADER;", text);
            Assert.Contains("FILE_SCHEMA(('IFC4'));", text);
            Assert.EndsWith("ENDSEC;\nEND-ISO-10303-21;\n", text);
            IfcFile file = IfcFile.Parse(text);
            // Every #id referenced by any entity argument, including ids nested in lists, must
            // exist in the parsed file.
            Assert.All(file.Entities.SelectMany(e => References(e.Args)), id => Assert.NotNull(file[id]));
            // The read-back project name keeps the apostrophe single but has the backslash
            // doubled, as the verbatim literal shows.
            Assert.Single(file.OfTypes("IFCPROJECT"), p => p.Arg(2)?.AsText == @"O'Neil \\ Frame");

            IfcImportResult result = IfcImporter.ImportText(text);
            var solids = result.Model.Solids.ToDictionary(s => s.Name);
            Assert.Equal(new[] { "B'1", "C1", "S1", "W1" }, solids.Keys.OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(new[] { "IfcBeam", "IfcColumn", "IfcSlab", "IfcWall" },
                new[] { "B'1", "C1", "S1", "W1" }.Select(n => Property(solids[n]).TypeLabel));
            Assert.Equal(new[] { "S355", "C30/37", "C30/37", "C30/37" },
                new[] { "B'1", "C1", "S1", "W1" }.Select(n => Property(solids[n]).Material.Name));

            var beam = Assert.IsType<SolidRectangleSection>(Property(solids["B'1"]).Section);
            // Values are rounded to six decimals before comparison, because unit scaling on the
            // round trip may leave tiny float differences.
            Assert.Equal((200.0, 100.0), (Math.Round(beam.Height, 6), Math.Round(beam.Width, 6)));
            var beamBody = (ExtrudedGeometry)solids["B'1"].Geometry;
            AssertClose(new Vector3(0, 0, 3000), beamBody.Origin);
            // The beam drawn from (0, 0, 3000) to (6000, 0, 3000) must come back with that start
            // as origin and (6000, 0, 0) as its extrusion.
            AssertClose(new Vector3(6000, 0, 0), beamBody.Extrusion);
            AssertClose(new Vector3(0, 0, 3000), ((ExtrudedGeometry)solids["C1"].Geometry).Extrusion);
            // Only the slab's extrusion length is checked, against its 200 thickness; its
            // direction is not.
            Assert.Equal(200.0, ((ExtrudedGeometry)solids["S1"].Geometry).Extrusion.Length, 6);
        }

        /// <summary>
        /// Fails the test unless the solid's property is a SolidProperty, and returns it typed.
        /// </summary>
        private static SolidProperty Property(SolidAssignment solid) => Assert.IsType<SolidProperty>(solid.Property);

        /// <summary>
        /// Compares points with an absolute tolerance of 1e-6 and reports both values when the
        /// check fails.
        /// </summary>
        private static void AssertClose(Vector3 expected, Vector3 actual)
            => Assert.True(Vector3.Distance(expected, actual) < 1e-6, $"expected {expected}, got {actual}");

        /// <summary>
        /// Flattens argument lists recursively: a reference yields its id, a list yields the
        /// references inside it, and any other argument yields nothing.
        /// </summary>
        private static IEnumerable<int> References(IEnumerable<IfcArg> args)
            => args.SelectMany(a => a.IsRef ? new[] { a.Ref } : a.Kind == IfcArg.K.List ? References(a.Items) : Enumerable.Empty<int>());
    }
}
