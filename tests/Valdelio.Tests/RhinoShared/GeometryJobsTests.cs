/*
 * These tests run Rhino geometry through the shared conversion, meshing, mid-surface and
 * solid-building jobs, and check counts, lengths, areas and volumes against hand-computed values.
 * Curves and planar Breps become a structural model and are turned back into curves and meshes.
 * Surfaces are meshed at a target size. Flat meshes are re-cut along curves, and thin box meshes
 * collapse to plates. The helpers P and Rectangle are internal static, so other test classes can
 * import them with a static using.
 */
using Rhino.Geometry;
using Valdelio.Core.Geometry;
using Valdelio.Core.Meshing;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Valdelio.RhinoShared;
using Xunit;

namespace Valdelio.Tests.RhinoShared;

public class GeometryJobsTests
{
    /// <summary>
    /// z defaults to 0, so two-argument points lie in the world XY plane.
    /// </summary>
    internal static Point3d P(double x, double y, double z = 0) => new Point3d(x, y, z);

    internal static void Near(Point3d expected, Point3d actual) =>
        Assert.True(expected.DistanceTo(actual) <= 1e-6, $"expected {expected}, got {actual}");

    /// <summary>
    /// The first corner is repeated as the fifth vertex, so the polyline is closed and can bound a
    /// planar Brep.
    /// </summary>
    internal static Curve Rectangle(double x0, double y0, double x1, double y1, double z = 0) =>
        new PolylineCurve(new[] { P(x0, y0, z), P(x1, y0, z), P(x1, y1, z), P(x0, y1, z), P(x0, y0, z) });

    /// <summary>
    /// CreatePlanarBreps treats the inner rectangle as a hole, giving a net area of 10000·6000 −
    /// 2000·2000 = 56,000,000.
    /// </summary>
    private static Brep PlateWithHole() =>
        Brep.CreatePlanarBreps(new[] { Rectangle(0, 0, 10000, 6000), Rectangle(4000, 2000, 6000, 4000) }, 0.001)[0];

    [Fact]
    public void LinesAndPlanarSurfaceBecomeBeamsAndShellAndComeBack()
    {
        // The polyline has two 3000-long segments, so it yields two line elements; with the 4000
        // line that makes three elements totalling 10000. The rectangle is raised to z = 3000.
        var geometry = new GeometryBase[]
        {
            new LineCurve(P(0, 0), P(4000, 0)),
            new PolylineCurve(new[] { P(0, 0), P(0, 3000), P(0, 3000, 3000) }),
            Brep.CreatePlanarBreps(Rectangle(0, 0, 4000, 3000, 3000), 0.001)[0],
        };

        StructuralModel model = GeometryModelConverter.ToModel(geometry, null, 1.0);

        Assert.Equal(3, model.LineElements.Count());
        Element shell = Assert.Single(model.AreaElements);
        Assert.Equal(4, shell.Nodes.Count);
        Assert.All(shell.Nodes, n => Assert.Equal(3000, n.Position.Z, 6));

        List<Curve> beams = ModelToGeometry.BeamCurves(model);
        Assert.Equal(10000, beams.Sum(c => c.GetLength()), 6);
        Mesh mesh = Assert.Single(ModelToGeometry.ShellMeshes(model));
        Assert.Equal(4000 * 3000, AreaMassProperties.Compute(mesh).Area, 3);
    }

    [Fact]
    public void CurvedCurveBecomesChordsAboutThreeUnitsLong()
    {
        // The arc through (-10,0), (0,10) and (10,0) is a semicircle of radius 10, about 31.4
        // long. Chords of about 3 give 10 elements, and every chord start lies 10 from the origin.
        var arc = new ArcCurve(new Arc(P(-10, 0), P(0, 10), P(10, 0)));

        StructuralModel model = GeometryModelConverter.ToModel(new GeometryBase[] { arc }, null, 0.001);

        Assert.Equal(10, model.LineElements.Count());
        Assert.All(model.LineElements, e => Assert.Equal(10, Vector3.Distance(e.Nodes[0].Position, Vector3.Zero), 6));
    }

    [Fact]
    public void ClosedCurveKeepsItsClosingChord()
    {
        var circle = new ArcCurve(new Circle(Plane.WorldXY, 10));

        StructuralModel model = GeometryModelConverter.ToModel(new GeometryBase[] { circle }, null, 0.001);

        // The circumference is about 62.8, which gives 21 chords. If the closing chord were
        // dropped, the count would be 20. Each chord spans 2r·sin(π/21), so the total is
        // 21·20·sin(π/21).
        Assert.Equal(21, model.LineElements.Count());
        Assert.Equal(21 * 20 * Math.Sin(Math.PI / 21), ModelToGeometry.BeamCurves(model).Sum(c => c.GetLength()), 6);
    }

    [Fact]
    public void CylinderMeshClosesAtItsSeamAndStaysInsideTheSurface()
    {
        // The cylinder has no caps, so the only naked edges are the bottom and top circles. A seam
        // left open would add more naked edges.
        Brep cylinder = new Cylinder(new Circle(Plane.WorldXY, 1000), 3000).ToBrep(false, false);

        SurfaceMeshBuilder.Result result = SurfaceMeshBuilder.MeshSurfaces(new[] { cylinder }, null, null,
            new MesherOptions { TargetSize = 500, Refinement = 1 }, 0.01);

        Assert.Equal(1, result.FacesMeshed);
        Assert.Equal(2, result.Mesh.GetNakedEdges().Length);
        // Flat facets between points on the surface enclose less than the exact lateral area
        // 2π·1000·3000, so the exact area is the upper bound.
        Assert.InRange(AreaMassProperties.Compute(result.Mesh).Area, 0.98 * 2 * Math.PI * 1000 * 3000, 2 * Math.PI * 1000 * 3000);
    }

    private static SurfaceMeshBuilder.Result MeshPlate(double tolerance, bool quads = false) =>
        SurfaceMeshBuilder.MeshSurfaces(new[] { PlateWithHole() }, null, null,
            new MesherOptions { TargetSize = 1000, Refinement = 2, Quads = quads }, tolerance);

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PlanarSurfaceWithHoleIsMeshedAtTheTargetSize(bool quads)
    {
        SurfaceMeshBuilder.Result result = MeshPlate(1.0, quads);

        Assert.Equal(1, result.FacesMeshed);
        Assert.Empty(result.Warnings);
        Assert.Equal(quads, result.QuadCount > 0);
        Mesh mesh = result.Mesh;
        // The lower bound 56 is the net plate area divided by the target size squared: 56,000,000
        // / 1000².
        Assert.InRange(mesh.Faces.Count, 56, 400);
        Assert.Equal(10000 * 6000 - 2000 * 2000, AreaMassProperties.Compute(mesh).Area, 0);
        foreach (MeshFace f in mesh.Faces)
        {
            int[] c = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
            for (int k = 0; k < c.Length; k++)
                Assert.True(mesh.Vertices.Point3dAt(c[k]).DistanceTo(mesh.Vertices.Point3dAt(c[(k + 1) % c.Length])) <= 1.4 * 1000 + 1e-6);
        }
        // The hole stays empty: no face centre inside it.
        Assert.DoesNotContain(Enumerable.Range(0, mesh.Faces.Count).Select(mesh.Faces.GetFaceCenter),
            p => p.X > 4000 && p.X < 6000 && p.Y > 2000 && p.Y < 4000);
    }

    [Fact]
    public void ToleranceLargeAgainstTheMinimumSizeIsWarnedAbout()
    {
        // The expected message gives 500 as the minimum size for target 1000 and refinement 2. A
        // tolerance of 200 is above 35 % of 500, which is 175.
        SurfaceMeshBuilder.Result result = MeshPlate(200);

        string warning = Assert.Single(result.Warnings);
        Assert.Equal("Tolerance 200 is large for the minimum element size 500: points closer than 35 % of that size are merged.", warning);
        Assert.True(result.Mesh.Faces.Count > 0);
    }

    [Fact]
    public void NoSurfacesGiveAnEmptyMeshAndAWarning()
    {
        SurfaceMeshBuilder.Result result = SurfaceMeshBuilder.MeshSurfaces(new Brep[0], null, null, new MesherOptions(), 0.001);

        Assert.Equal(0, result.Mesh.Faces.Count);
        Assert.Equal("No valid surfaces to mesh.", Assert.Single(result.Warnings));
    }

    [Fact]
    public void CurveAcrossAFlatMeshBecomesMeshEdges()
    {
        var mesh = new Mesh();
        // The grid holds 3×3 vertices spaced 500 apart, numbered j·3 + i.
        for (int j = 0; j <= 2; j++)
            for (int i = 0; i <= 2; i++) mesh.Vertices.Add(i * 500, j * 500, 0);
        for (int j = 0; j < 2; j++)
            for (int i = 0; i < 2; i++) mesh.Faces.AddFace(j * 3 + i, j * 3 + i + 1, j * 3 + i + 4, j * 3 + i + 3);
        // The line runs past both sides of the mesh at y = 250, through the middle of the lower
        // row of quads.
        var cut = new LineCurve(P(-100, 250), P(1100, 250));

        SurfaceMeshBuilder.ConstrainResult result = SurfaceMeshBuilder.ConstrainMesh(mesh, new[] { cut }, new Point3d[0], 2, 0.5, 0.001);

        Assert.Equal(1, result.PatchesRemeshed);
        Assert.Equal(1000 * 1000, AreaMassProperties.Compute(result.Mesh).Area, 3);
        // The x range 1 to 999 leaves out the two boundary points, so at least three vertices must
        // lie inside the mesh along the cut.
        Assert.True(result.Mesh.Vertices.ToPoint3dArray().Count(p => Math.Abs(p.Y - 250) < 1e-6 && p.X > 1 && p.X < 999) >= 3);
        // FaceSourceFace must hold one entry for each output face.
        Assert.Equal(result.Mesh.Faces.Count, result.FaceSourceFace.Count);
    }

    [Fact]
    public void ThinPlateMeshCollapsesToItsMidSurface()
    {
        var mesh = new Mesh();
        // Rhino meshes the box faces separately, and they are appended into one mesh of a 1000 ×
        // 500 × 20 plate.
        foreach (Mesh part in Mesh.CreateFromBrep(new Box(Plane.WorldXY, new Interval(0, 1000), new Interval(0, 500), new Interval(0, 20)).ToBrep(), MeshingParameters.Default))
            mesh.Append(part);

        MeshMidSurface.Plate meshPlate = Assert.Single(MeshMidSurface.Extract(mesh, 1, 100, MeshMidSurface.Output.Mesh));
        MeshMidSurface.Plate brepPlate = Assert.Single(MeshMidSurface.Extract(mesh, 1, 100, MeshMidSurface.Output.Brep));

        Assert.Equal(20, meshPlate.Thickness, 6);
        Assert.Equal(1, Math.Abs(meshPlate.Normal.Z), 6);
        // The mid-surface lies halfway through the 20 thickness, at z = 10.
        Assert.All(meshPlate.SurfaceMesh.Vertices.ToPoint3dArray(), p => Assert.Equal(10, p.Z, 6));
        Assert.Equal(1000 * 500, AreaMassProperties.Compute(brepPlate.Surface).Area, 3);
        Assert.Equal(10, brepPlate.Surface.GetBoundingBox(true).Center.Z, 6);
        // A maximum thickness of 10 is below the plate's 20, so no plate is found.
        Assert.Empty(MeshMidSurface.Extract(mesh, 1, 10, MeshMidSurface.Output.Mesh));
    }

    [Theory]
    [InlineData(true, 1000, 500, 20, 1, 100)]
    [InlineData(false, 1, 0.5, 0.02, 0.001, 0.1)]
    public void ObliqueOrThinPlateMeshCollapsesToItsMidSurface(bool oblique, double x, double y, double t, double tol, double maxThickness)
    {
        var mesh = new Mesh();
        Plane plane = oblique ? new Plane(Point3d.Origin, new Vector3d(1, -1, 0), Vector3d.ZAxis) : Plane.WorldXY;
        foreach (Mesh part in Mesh.CreateFromBrep(new Box(plane, new Interval(0, x), new Interval(0, y), new Interval(0, t)).ToBrep(), MeshingParameters.Default))
            mesh.Append(part);

        MeshMidSurface.Plate plate = Assert.Single(MeshMidSurface.Extract(mesh, tol, maxThickness, MeshMidSurface.Output.Mesh));

        Assert.Equal(t, plate.Thickness, 4);
    }

    [Theory]
    [InlineData(0, 6000 * (2 * 150 * 10.7 + (300 - 2 * 10.7) * 7.1))]
    [InlineData(45, 6000 * (2 * 150 * 10.7 + (300 - 2 * 10.7) * 7.1))]
    public void BeamExtruderSweepsAnISectionIntoAClosedSolid(double rotation, double volume)
    {
        var assignment = new CurveAssignment(null)
        {
            Points = new[] { new Vector3(0, 0, 0), new Vector3(6000, 0, 0) },
            RotationDegrees = rotation,
        };

        Assert.True(BeamExtruder.TryBuild(assignment, new ISection("IPE300", 300, 150, 7.1, 10.7), true, out Brep brep));

        Assert.True(brep.IsSolid);
        Assert.Equal(volume, VolumeMassProperties.Compute(brep).Volume, 0);
        BoundingBox box = brep.GetBoundingBox(true);
        // However the section is rotated, the solid's length along X stays 6000.
        Assert.Equal(6000, box.Max.X - box.Min.X, 6);
    }

    [Fact]
    public void MemberBoxIsAClosedMeshAroundTheAxis()
    {
        Mesh box = MemberSolids.Box(new Vector3(0, 0, 0), new Vector3(0, 0, 3000), new Vector3(1, 0, 0), 0, 150, 100);

        // 150 and 100 act as half-sizes, so the full cross-section is 300 × 200.
        Assert.Equal(3000 * 300 * 200, VolumeMassProperties.Compute(box).Volume, 3);
    }

    [Fact]
    public void ConstraintAcrossTheDelaunayDiagonalIsRecoveredWithoutExtraPoints()
    {
        var input = new PlanarMeshInput();
        // The diamond's short diagonal 1–3 has length 2, and that is the one Delaunay
        // triangulation picks. The constraint 0–2 forces the long diagonal of length 10 instead.
        input.Points.AddRange(new[] { new Vec2(0, 0), new Vec2(5, -1), new Vec2(10, 0), new Vec2(5, 1) });
        input.OuterLoops.Add(new[] { 0, 1, 2, 3 });
        input.Constraints.Add(new[] { 0, 2 });

        MeshResult result = SurfaceMesher.Mesh(input, new MesherOptions { TargetSize = 100 });

        // Flipping the diagonal recovers the constraint, so there are still four vertices and two
        // triangles.
        Assert.Equal((4, 2), (result.Vertices.Count, result.Faces.Count));
    }
}
