/*
 * Tests CurveExtender, SurfaceExtender, CurvePointProjector, Projector and CurveNodes on small
 * lines, arcs and planar breps. The helpers P, Near and Rectangle come from GeometryJobsTests
 * through using static. Most cases use Member and Target, whose 100 gap decides which reaches
 * succeed. Each test checks a result point or curve against numbers traced from that geometry.
 */
using Rhino.Geometry;
using Valdelio.RhinoShared;
using Xunit;
using static Valdelio.Tests.RhinoShared.GeometryJobsTests;

namespace Valdelio.Tests.RhinoShared;

/// <summary>A line along X ending at x = 1000 and a crossing line at x = 1100: a gap of 100.</summary>
public class ExtendProjectTests
{
    /// <summary>
    /// Member runs from x = 0 to 1000 along y = 0.
    /// </summary>
    private static readonly Curve Member = new LineCurve(P(0, 0), P(1000, 0));
    /// <summary>
    /// Target crosses y = 0 at x = 1100, spanning y from -500 to 500.
    /// </summary>
    private static readonly Curve Target = new LineCurve(P(1100, -500), P(1100, 500));

    [Theory]
    [InlineData(500, true, 1100)]
    [InlineData(50, false, 1000)]
    public void CurveEndExtendsToTheCrossingLineWithinReach(double maxExtension, bool found, double x)
    {
        // A reach of 500 covers the 100 gap. A reach of 50 fails, and hit is then left at the
        // start, x = 1000.
        Assert.Equal(found, CurveExtender.TryExtendEnd(P(1000, 0), Vector3d.XAxis, new[] { Target }, 0.01, maxExtension, out Point3d hit));
        Assert.Equal(x, hit.X, 6);

        var index = new CurveTargetIndex(new[] { Member, Target });
        // The indexed overload must agree. Its 0 is Member's position in an index that also holds
        // Target.
        Assert.Equal(found, CurveExtender.TryExtendEnd(P(1000, 0), Vector3d.XAxis, index, 0, 0.01, maxExtension, out Point3d indexed));
        Assert.Equal(x, indexed.X, 6);
    }

    [Fact]
    public void TargetShorterThanTheMissIsExtendedToBeHit()
    {
        // This target spans y 100 to 500 and misses y = 0, yet the hit is still (1100, 0).
        var shortTarget = new LineCurve(P(1100, 100), P(1100, 500));

        Assert.True(CurveExtender.TryExtendEnd(P(1000, 0), Vector3d.XAxis, new[] { shortTarget }, 0.01, 500, out Point3d hit));
        Near(P(1100, 0), hit);
    }

    [Fact]
    public void RawEndMovesOntoTheTargetKeepingDirection()
    {
        // A line stays a LineCurve of length 1100. The arc keeps its start and ends on (1100, 0).
        Curve line = CurveExtender.ExtendRawEnd(Member, CurveEnd.End, P(1100, 0), 0.01);
        Curve arc = CurveExtender.ExtendRawEnd(new ArcCurve(new Arc(P(0, 0), P(500, 200), P(1000, 0))), CurveEnd.End, P(1100, 0), 0.01);

        Assert.IsType<LineCurve>(line);
        Assert.Equal(1100, line.GetLength(), 6);
        Near(P(0, 0), arc.PointAtStart);
        Near(P(1100, 0), arc.PointAtEnd);
    }

    [Theory]
    [InlineData(false, 1100)]
    [InlineData(true, 1050)]
    public void EndExtendsToTheNearestSurfaceOrPlane(bool withPlane, double x)
    {
        Brep wall = Brep.CreatePlanarBreps(new PolylineCurve(new[] { P(1100, -500, -500), P(1100, 500, -500), P(1100, 500, 500), P(1100, -500, 500), P(1100, -500, -500) }), 0.001)[0];
        // The plane at x = 1050 lies nearer than the wall at 1100, so with it the hit moves to
        // 1050.
        var planes = withPlane ? new[] { new Plane(P(1050, 0), Vector3d.XAxis) } : new Plane[0];

        Assert.True(SurfaceExtender.TryExtendEnd(P(1000, 0), Vector3d.XAxis, new[] { wall }, planes, 0.01, 0, out Point3d hit));
        Near(P(x, 0), hit);
        // Along -X both the wall and the plane lie behind the start, so nothing is hit.
        Assert.False(SurfaceExtender.TryExtendEnd(P(1000, 0), -Vector3d.XAxis, new[] { wall }, planes, 0.01, 0, out _));
    }

    [Fact]
    public void EndPassesThroughAnOpeningToTheWallBehind()
    {
        // The wall at z = 1100 has a 200 × 200 hole around the axis, so the ray along Z passes
        // through it to the back wall at z = 1500.
        Brep wall = Brep.CreatePlanarBreps(new[] { Rectangle(-500, -500, 500, 500, 1100), Rectangle(-100, -100, 100, 100, 1100) }, 0.001)[0];
        Brep back = Brep.CreatePlanarBreps(Rectangle(-500, -500, 500, 500, 1500), 0.001)[0];

        Assert.True(SurfaceExtender.TryExtendEnd(P(0, 0), Vector3d.ZAxis, new[] { wall, back }, new Plane[0], 0.01, 0, out Point3d hit));
        Near(P(0, 0, 1500), hit);
    }

    [Theory]
    [InlineData(5, true, 1)]
    [InlineData(2, false, 0)]
    public void NodesSnapOntoTargetPointsWithinTheRadius(double maxDistance, bool changed, int moved)
    {
        // The target point lies 3 from Member's end. A radius of 5 snaps the end there, but 2 does
        // not; the start never moves.
        List<Curve> result = CurvePointProjector.Project(new[] { Member }, new[] { P(1000, 3) }, maxDistance, out bool[] flags, out int movedPoints);

        Assert.Equal(changed, flags[0]);
        Assert.Equal(moved, movedPoints);
        Near(changed ? P(1000, 3) : P(1000, 0), result[0].PointAtEnd);
        Near(P(0, 0), result[0].PointAtStart);
    }

    [Fact]
    public void ProjectorMovesPointsAndCurvesOntoALevelWithinTolerance()
    {
        var index = new ProjectionIndex(new[] { ProjectionTarget.Level(0) }, 5);

        // Level 0 with tolerance 5: z = 3 drops to 0 and z = 8 stays. The curve's start at z = 3
        // moves but its end at z = 9 stays.
        Near(P(10, 0, 0), Projector.ProjectPoint(P(10, 0, 3), index, null, 5, out bool moved));
        Assert.True(moved);
        Near(P(10, 0, 8), Projector.ProjectPoint(P(10, 0, 8), index, null, 5));

        var curve = (Curve)Projector.ProjectControlPoints(new LineCurve(P(0, 0, 3), P(1000, 0, 9)), index, null, 5, out bool changed);
        Assert.True(changed);
        Near(P(0, 0, 0), curve.PointAtStart);
        Near(P(1000, 0, 9), curve.PointAtEnd);
    }

    [Fact]
    public void ProjectorFollowsADirectionOntoABoundedSurface()
    {
        Brep floor = Brep.CreatePlanarBreps(Rectangle(-100, -100, 100, 100), 0.001)[0];
        var index = new ProjectionIndex(new[] { ProjectionTarget.Surface(floor) }, 50);

        // Following (1, 0, -1) from z = 30 reaches z = 0 at x = 30, about 42 along the direction
        // and within 50. With no direction, z = 300 lies beyond 50 and stays.
        Near(P(30, 0, 0), Projector.ProjectPoint(P(0, 0, 30), index, new Vector3d(1, 0, -1), 50));
        Near(P(0, 0, 300), Projector.ProjectPoint(P(0, 0, 300), index, null, 50));
    }

    [Fact]
    public void ProjectorKeepsEveryFaceOfABrepWhoseFacesDoNotJoin()
    {
        // Two separate 100 × 100 pads at z = 3 form one brep with disjoint faces.
        Brep twoPads = Brep.MergeBreps(new[]
        {
            Brep.CreateFromCornerPoints(P(0, 0, 3), P(100, 0, 3), P(100, 100, 3), P(0, 100, 3), 0.001),
            Brep.CreateFromCornerPoints(P(300, 0, 3), P(400, 0, 3), P(400, 100, 3), P(300, 100, 3), 0.001),
        }, 0.001);
        var index = new ProjectionIndex(new[] { ProjectionTarget.Level(0) }, 5);

        var projected = (Brep)Projector.ProjectControlPoints(twoPads, index, null, 5, out bool changed);

        Assert.True(changed);
        Assert.Equal(2, projected.Faces.Count);
        // Both faces survive, with area 2 × 10000, flattened to z = 0.
        Assert.Equal(2 * 100 * 100, AreaMassProperties.Compute(projected).Area, 6);
        Assert.Equal(0, projected.GetBoundingBox(true).Max.Z, 6);
    }

    [Fact]
    public void CurveNodesInsertsPointsNearTheLineAsVertices()
    {
        // (400, 0.5) lies within 1 of the line and becomes a vertex. (1000, 0) is already the end,
        // so only one point is inserted, giving three vertices.
        Curve result = CurveNodes.Insert(Member, new[] { P(400, 0.5), P(1000, 0) }, 1, out List<Point3d> inserted);

        Assert.True(result.TryGetPolyline(out Polyline pl));
        Assert.Equal(3, pl.Count);
        Assert.Single(inserted);
        Assert.Equal(400, inserted[0].X, 6);
        Assert.Equal(1000, result.GetLength(), 3);
    }

    [Fact]
    public void CurveNodesSplitsAnArcAtThePointsAndRejoinsIt()
    {
        // A half circle of radius 100 through (0, 100). The point (0, 101) is within 1, so the arc
        // is split at (0, 100). It is rejoined as two segments, keeping length π × 100.
        var arc = new ArcCurve(new Arc(P(-100, 0), P(0, 100), P(100, 0)));

        Curve result = CurveNodes.Insert(arc, new[] { P(0, 101) }, 1, out List<Point3d> inserted);

        Near(P(0, 100), inserted.Single());
        Assert.Equal(Math.PI * 100, result.GetLength(), 6);
        Assert.Equal(2, ((PolyCurve)result).SegmentCount);
    }
}
