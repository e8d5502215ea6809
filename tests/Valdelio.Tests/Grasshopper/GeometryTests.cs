/*
 * Runs the geometry components on small hand-built inputs and checks their outputs, their runtime
 * messages and their Message text. Solve wires each non-null argument, as persistent data of its
 * own generic parameter, into the input with the same index, then adds everything to a new
 * document and solves it. Out and Out<T> read an output flattened across branches. Components
 * behind the preview guard are checked through Guarded, which expects either their result or only
 * the guard's error. The meshing components compute in the background, so their tests wait with
 * AwaitBackgroundRun and change a slider by dragging it on a canvas through DragSlider.
 */
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Valdelio.Core;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Components.Geometry;
using Xunit;
using Point3d = Rhino.Geometry.Point3d;

namespace Valdelio.Tests.Grasshopper;

public class GeometryTests
{
    /// <summary>
    /// z defaults to 0, so most test geometry lies in the world XY plane.
    /// </summary>
    private static Point3d P(double x, double y, double z = 0) => new(x, y, z);

    private static Curve Line(Point3d a, Point3d b) => new LineCurve(a, b);

    /// <summary>
    /// A closed polyline of five points, the last repeating the first, all at height z.
    /// </summary>
    private static Curve Rectangle(double x0, double y0, double x1, double y1, double z = 0) =>
        new PolylineCurve(new[] { P(x0, y0, z), P(x1, y0, z), P(x1, y1, z), P(x0, y1, z), P(x0, y0, z) });

    /// <summary>
    /// A box from the origin to (x, y, z) aligned with world XY, turned into a closed brep.
    /// </summary>
    private static Brep Box(double x, double y, double z) =>
        new Box(Plane.WorldXY, new Interval(0, x), new Interval(0, y), new Interval(0, z)).ToBrep();

    /// <summary>Wires each non-null input as user data from its own generic parameter, then solves the document.</summary>
    private static T Solve<T>(T component, params object?[] inputs) where T : GH_Component
    {
        var document = new GH_Document();
        for (int i = 0; i < inputs.Length; i++)
        {
            // A null leaves that input unwired, but the index still advances, so later arguments
            // keep their own input positions.
            if (inputs[i] is null) continue;
            var source = new Param_GenericObject();
            // An array is spread into one item per element, so a list input gets several values;
            // any other value becomes a single item. For example new[] { P(1, 0), P(2, 3) } gives
            // two points on one input.
            source.SetPersistentData(inputs[i] is Array items ? items.Cast<object>().ToArray() : new[] { inputs[i]! });
            component.Params.Input[i].AddSource(source);
            document.AddObject(source, false);
        }
        document.AddObject(component, false);
        // The document is solved once here; components that compute in the background are awaited
        // separately by their tests.
        document.NewSolution(false);
        return component;
    }

    /// <summary>
    /// ScriptVariable unwraps each item to its plain value; the null-conditional operator turns a
    /// null item into null instead of throwing.
    /// </summary>
    private static List<object> Out(GH_Component component, int index) =>
        component.Params.Output[index].VolatileData.AllData(true).Select(g => g?.ScriptVariable()).ToList<object>();

    /// <summary>
    /// Cast throws on an item of another type, so an output of the wrong type fails the test.
    /// </summary>
    private static List<T> Out<T>(GH_Component component, int index) => Out(component, index).Cast<T>().ToList();

    /// <summary>
    /// Points within 1e-6 of each other count as equal; the failure message shows both points.
    /// </summary>
    private static void Near(Point3d expected, Point3d actual) =>
        Assert.True(expected.DistanceTo(actual) <= 1e-6, $"expected {expected}, got {actual}");

    /// <summary>
    /// Fails unless there is exactly one warning, and returns its text.
    /// </summary>
    private static string Warning(GH_Component component) =>
        Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

    /// <summary>Components behind the preview guard give their result before the expiry date and the guard's error after it.</summary>
    private static void Guarded(GH_Component component, Action result)
    {
        // After expiry the guard's message must be the only error and every output must be empty;
        // the test's own checks are skipped.
        if (PreviewExpiry.Expired)
        {
            Assert.Equal(PreviewExpiry.Message, Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
            Assert.All(component.Params.Output, o => Assert.Equal(0, o.VolatileData.DataCount));
        }
        else
        {
            // Before expiry the guard's message must be absent from the errors, and then the
            // test's own checks run.
            Assert.DoesNotContain(PreviewExpiry.Message, component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            result();
        }
    }

    [Fact]
    public void NodeFromAPointKeepsItsIdAndPosition()
    {
        // Input 0 stays unwired in both; input 1 gets the id 7 or nothing, and input 2 gets the
        // point.
        var withId = Solve(new GH_Node(), null, 7, P(1, 2, 3));
        var withoutId = Solve(new GH_Node(), null, null, P(4, 5, 6));

        var node = Assert.Single(Out<Valdelio.Core.Geometry.Node>(withId, 0));
        Assert.Equal(7, node.Id);
        Assert.Equal(new Valdelio.Core.Geometry.Vector3(1, 2, 3), node.Position);
        Assert.Equal(7, Assert.Single(Out<int>(withId, 1)));
        Near(P(1, 2, 3), Assert.Single(Out<Point3d>(withId, 2)));
        // Without an id the node carries -1 and output 1 stays empty.
        Assert.Equal(-1, Assert.Single(Out<Valdelio.Core.Geometry.Node>(withoutId, 0)).Id);
        Assert.Empty(Out(withoutId, 1));
    }

    [Fact]
    public void ConnectionCountsOfATFrameWeighCurvesRunningThroughTwice()
    {
        // A beam and a column standing on its middle.
        Curve[] frame = { Line(P(0, 0), P(4, 0)), Line(P(2, 0), P(2, 0, 3)) };

        // Inputs 1 to 4 stay unwired and the tolerance is 0.001. Sorted by X and then Z, the
        // expected counts are 1 at (0,0,0), 3 at the joint (2,0,0), 1 at the column top (2,0,3)
        // and 1 at (4,0,0). The beam runs through the joint and counts twice, and the column's end
        // adds one more.
        var weighted = Solve(new GH_ConnectionCount(), frame, null, null, null, null, 0.001);
        var counts = Out<Point3d>(weighted, 0).Zip(Out<int>(weighted, 1), (p, n) => (p, n)).OrderBy(c => c.p.X).ThenBy(c => c.p.Z).ToList();
        Assert.Equal(new[] { 1, 3, 1, 1 }, counts.Select(c => c.n));
        Near(P(2, 0), counts[1].p);
        // Output 2 holds four items, the same number as the counted points.
        Assert.Equal(4, Out(weighted, 2).Count);

        // At the joint only (Min 2), without the point given to exclude; then counted by members through the menu.
        var filtered = Solve(new GH_ConnectionCount(), frame, null, P(0, 0), 2, null, 0.001);
        // Only the joint reaches the minimum of 2, so a single count of 3 is left.
        Assert.Equal(3, Assert.Single(Out<int>(filtered, 1)));
        using var menu = new ContextMenuStrip();
        filtered.AppendMenuItems(menu);
        // The toggle starts checked. No new solution is started after the click, so the count of 2
        // members at the joint must come from the component re-solving by itself.
        var toggle = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Count curves through a point twice");
        Assert.True(toggle.Checked);
        toggle.PerformClick();
        Assert.Equal(2, Assert.Single(Out<int>(filtered, 1)));
    }

    [Theory]
    [InlineData(0, 0.06)]
    [InlineData(1, 0.045)]
    [InlineData(2, 0.02)]
    public void DuplicatePointsAreCulledByTheChosenMode(int mode, double x)
    {
        // Four points within 0.1 of the first, three of them with x near 0, and one far away.
        var cull = new GH_CullDuplicatePoints();
        // Dropdown 0 sets the mode before solving. Mode 0 keeps the first point at x 0.06, mode 1
        // averages the four nearby points to (0.06 + 0 + 0 + 0.12) / 4 = 0.045, and mode 2 is
        // expected to give 0.02.
        cull.SetSelected(0, mode);
        Solve(cull, new[] { P(0.06, 0), P(0, 0), P(0, 0), P(0.12, 0), P(3, 0) }, 0.1);

        Assert.Equal(x, Out<Point3d>(cull, 0)[0].X, 9);
        // The group sizes 4 and 1 add up to the five inputs, and the Message reads 2 / 5 for two
        // points kept out of five.
        Assert.Equal(new[] { 4, 1 }, Out<int>(cull, 1));
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Out<int>(cull, 2));
        Assert.Equal("2 / 5", cull.Message);
    }

    [Fact]
    public void CurvesExtendToTargetCurvesWithinTheLimit()
    {
        var free = Line(P(0, 0), P(1, 0));
        var target = Line(P(3, -1), P(3, 1));

        // The target crosses y = 0 at x = 3, two units past the free end. A limit of 0 lets the
        // curve reach it, while a limit of 1 leaves it at length 1 and output 1 false.
        var reached = Solve(new GH_ExtendCurvesToCurves(), free, target, 0.001, 0.0);
        var limited = Solve(new GH_ExtendCurvesToCurves(), free, target, 0.001, 1.0);

        var extended = Assert.Single(Out<Curve>(reached, 0));
        Near(P(0, 0), extended.PointAtStart);
        Near(P(3, 0), extended.PointAtEnd);
        Assert.True(Assert.Single(Out<bool>(reached, 1)));
        Assert.False(Assert.Single(Out<bool>(limited, 1)));
        Assert.Equal(1, Assert.Single(Out<Curve>(limited, 0)).GetLength(), 9);
    }

    [Fact]
    public void CurvesExtendToSurfacesAndLevels()
    {
        var column = Line(P(1, 1, 1), P(1, 1, 2));
        var floor = Brep.CreatePlanarBreps(Rectangle(0, 0, 4, 4), 0.001)[0];

        // List input 1 mixes a planar floor at z 0 and the number 5.0 as a level height; the
        // column from z 1 to z 2 is expected to stretch down to the floor and up to z 5.
        var component = Solve(new GH_ExtendCurvesToSurfaces(), column, new object[] { floor, 5.0 }, 0.001, 0.0);
        // Text is not a valid target, so the column passes on unchanged, with output 1 false and
        // exactly one warning.
        var nothing = Solve(new GH_ExtendCurvesToSurfaces(), column, "roof", 0.001, 0.0);

        var extended = Assert.Single(Out<Curve>(component, 0));
        Near(P(1, 1, 0), extended.PointAtStart);
        Near(P(1, 1, 5), extended.PointAtEnd);
        Assert.False(Assert.Single(Out<bool>(nothing, 1)));
        Assert.Equal("No surface, plane or level to extend to: the curves are passed on unchanged.", Warning(nothing));
    }

    /// <summary>
    /// Each row holds the component, its inputs in order and how many curves output 2 should flag
    /// as split. In the curve case the crossing line is split as well, which gives 2; the point (2,
    /// 3) lies off the line.
    /// </summary>
    public static IEnumerable<object[]> Splits()
    {
        // The first curve is always the line from (0,0,0) to (4,0,0); it is split at x = 1.
        yield return new object[] { new GH_IntersectCurvesByCurves(), new object?[] { new[] { Line(P(0, 0), P(4, 0)), Line(P(1, -1), P(1, 1)) }, 0.001, 0.001 }, 2 };
        yield return new object[] { new GH_IntersectCurvesByPoints(), new object?[] { Line(P(0, 0), P(4, 0)), new[] { P(1, 0), P(2, 3) }, 0.001, 0.001 }, 1 };
        yield return new object[] { new GH_IntersectCurvesByTargets(), new object?[] { Line(P(0, 0), P(4, 0)), new Plane(P(1, 0), Vector3d.XAxis), 0.001, 0.001 }, 1 };
    }

    [Theory]
    [MemberData(nameof(Splits))]
    public void CurvesAreSplitAtIntersections(GH_Component component, object?[] inputs, int splitCurves)
    {
        Solve(component, inputs);

        var first = Out<Curve>(component, 0)[0];
        Assert.True(first.TryGetPolyline(out Polyline polyline));
        // Read as a polyline, the first result keeps its ends and gains a vertex at the split,
        // giving X values 0, 1 and 4.
        Assert.Equal(new[] { 0.0, 1.0, 4.0 }, polyline.Select(p => Math.Round(p.X, 9)));
        Near(P(1, 0), Assert.Single(Out<Point3d>(component, 1)));
        Assert.Equal(splitCurves, Out<bool>(component, 2).Count(s => s));
    }

    [Fact]
    public void CurvesWithoutTargetsAreNotSplitAndWarned()
    {
        // Text is no target here, so the 4-unit line comes back whole, together with one warning.
        var component = Solve(new GH_IntersectCurvesByTargets(), Line(P(0, 0), P(4, 0)), "level 1", 0.001, 0.001);

        Assert.Equal(4, Assert.Single(Out<Curve>(component, 0)).GetLength(), 9);
        Assert.Equal("No valid target: give surfaces, planes or level heights. The curves are passed on unchanged.", Warning(component));
    }

    [Fact]
    public void CurveVerticesAreProjectedToPointsWithinTheTolerance()
    {
        var curve = new PolylineCurve(new[] { P(0, 0), P(1, 0), P(2, 0) });
        var points = new[] { P(2.05, 0.02), P(1, 5) };

        // The vertex (2,0) lies about 0.054 from (2.05, 0.02), which is within 0.1 but not within
        // 0.01. The vertex (1,0) is 5 away from (1,5), so only the end vertex moves.
        var moved = Solve(new GH_ProjectCurvesToPoints(), curve, points, 0.1);
        var tight = Solve(new GH_ProjectCurvesToPoints(), curve, points, 0.01);
        var unlimited = Solve(new GH_ProjectCurvesToPoints(), curve, points, 0.0);

        var projected = Assert.Single(Out<Curve>(moved, 0));
        Near(P(0, 0), projected.PointAtStart);
        Near(P(2.05, 0.02), projected.PointAtEnd);
        Assert.True(Assert.Single(Out<bool>(moved, 1)));
        Assert.False(Assert.Single(Out<bool>(tight, 1)));
        Assert.Equal("No curve vertex lies within the tolerance of a point.", Assert.Single(tight.RuntimeMessages(GH_RuntimeMessageLevel.Blank)));
        // A tolerance of 0 sets no limit: every vertex goes to its nearest point.
        Near(P(2.05, 0.02), Assert.Single(Out<Curve>(unlimited, 0)).PointAtStart);
    }

    [Fact]
    public void GeometryIsProjectedToTargetsWithinTheTolerance()
    {
        // A point at height 0.3 and a line rising from z 0.2 to z 4, with level 0 on input 1 and
        // 1.0 on input 2. The point and the line's start lie within 1 of the level and drop onto
        // it, while the line's end at z 4 stays where it is.
        var inputs = new object[] { P(1, 1, 0.3), Line(P(0, 0, 0.2), P(5, 0, 4)) };

        var component = Solve(new GH_ProjectToTargets(), inputs, 0.0, 1.0, null);
        var none = Solve(new GH_ProjectToTargets(), inputs, "ground", 1.0, null);

        var output = Out(component, 0);
        Near(P(1, 1, 0), (Point3d)output[0]);
        var line = (Curve)output[1];
        Near(P(0, 0, 0), line.PointAtStart);
        Near(P(5, 0, 4), line.PointAtEnd);
        Assert.Equal(new[] { true, true }, Out<bool>(component, 1));
        Assert.Equal("No valid target: give surfaces, planes or level heights. The inputs are passed on unchanged.", Warning(none));
    }

    [Fact]
    public void ClosedCurvesInOnePlaneBecomeASurfaceWithAHole()
    {
        var curves = new Curve[]
        {
            Rectangle(0, 0, 10, 6), Rectangle(4, 2, 6, 4), Rectangle(0, 0, 2, 2, 3), Line(P(0, 0), P(1, 1)),
        };

        // The 10 by 6 rectangle with a 2 by 2 hole gives 60 - 4 = 56, and the rectangle at z 3
        // gives 4 in its own plane. Output 2 holds the hole's boundary, with a perimeter of 8. The
        // open line is left out with a warning.
        var component = Solve(new GH_PlanarSurfaces(), curves, 0.0);

        var areas = Out<Brep>(component, 0).Select(b => AreaMassProperties.Compute(b).Area).OrderBy(a => a).ToList();
        Assert.Equal(new[] { 4.0, 56.0 }, areas.Select(a => Math.Round(a, 6)));
        Assert.Equal(2, Out(component, 1).Count);
        Assert.Equal(8, Assert.Single(Out<Curve>(component, 2)).GetLength(), 9);
        Assert.Equal("1 open curve(s) left out.", Warning(component));
        Assert.Equal("2 plane(s), 2 surface(s), 1 hole(s)", Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Blank)));
    }

    [Fact]
    public void BoxBeamGivesItsCentreLine()
    {
        // Input 0 holds a 6000 by 300 by 500 box and a plain line. The box gives a centre line
        // along X at y 150, z 250, the line gives none, and the Message reports 1 / 2.
        var component = Solve(new GH_GetCenterlines(), new object[] { Box(6000, 300, 500), Line(P(0, 0), P(1, 0)) }, 1.0);

        Guarded(component, () =>
        {
            var line = Out<Curve>(component, 0)[0];
            var ends = new[] { line.PointAtStart, line.PointAtEnd }.OrderBy(p => p.X).ToArray();
            Near(P(0, 150, 250), ends[0]);
            Near(P(6000, 150, 250), ends[1]);
            Assert.Equal(new[] { "Object 0", "Object 1" }, Out<string>(component, 1));
            // This error comes from the component itself; it is the only error because the guard's
            // message is absent before expiry.
            Assert.Equal("1 object(s) gave no centre line.", Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
            Assert.Equal("1 / 2", component.Message);
        });
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SlabGivesItsMidSurfaceAndThickness(bool meshes)
    {
        GH_Component component = meshes ? new GH_GetCenterMeshes() : new GH_GetCenterSurfaces();
        // A 4000 by 3000 box, 200 thick. The mid-plate is expected to be flat at z 100 with the
        // full plan area of 12,000,000 and a thickness of 200.
        Solve(component, Box(4000, 3000, 200), 1.0, 1000.0);

        Guarded(component, () =>
        {
            var plate = Assert.Single(Out<GeometryBase>(component, 0));
            Assert.IsType(meshes ? typeof(Mesh) : typeof(Brep), plate);
            var box = plate.GetBoundingBox(true);
            Assert.Equal(100, box.Min.Z, 6);
            Assert.Equal(100, box.Max.Z, 6);
            Assert.Equal(4000 * 3000, meshes ? AreaMassProperties.Compute((Mesh)plate).Area : AreaMassProperties.Compute((Brep)plate).Area, 3);
            Assert.Equal(200, Assert.Single(Out<double>(component, 1)), 6);
            Assert.Equal("1 plates", component.Message);
        });
    }

    // ---- background meshing, with a slider dragged on the canvas ----

    private sealed class MouseCanvas : GH_Canvas
    {
        /// <summary>
        /// Sends a press, one move and a release as a single left-button drag, truncating the
        /// coordinates to whole pixels.
        /// </summary>
        public void Drag(PointF from, PointF to)
        {
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, (int)from.X, (int)from.Y, 0));
            OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, (int)to.X, (int)to.Y, 0));
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, (int)to.X, (int)to.Y, 0));
        }
    }

    /// <summary>Puts the component on a canvas and drags one of its sliders past the end of its track.</summary>
    private static void DragSlider(GH_Component component, int index, bool toMaximum)
    {
        using var form = new Form { Width = 600, Height = 500 };
        // The canvas shows the document the component already belongs to, so the drag acts on the
        // solved component.
        var canvas = new MouseCanvas { Dock = DockStyle.Fill, Document = component.OnPingDocument() };
        form.Controls.Add(canvas);
        form.Show();
        Instances.ActiveCanvas = canvas;
        // The drag depends on slider attributes, so any other attributes fail here before anything
        // is clicked.
        Assert.IsType<SliderComponentAttributes>(component.Attributes);
        component.Attributes.Pivot = new PointF(100, 50);
        using (var bitmap = new Bitmap(600, 500))
        using (var graphics = Graphics.FromImage(bitmap))
            canvas.RenderDocument(graphics);

        int sliders = ((ISliderComponent)component).Sliders.Count;
        var bounds = component.Attributes.Bounds;
        // Sliders are taken as 20-pixel rows stacked at the bottom of the bounds, with the last
        // one lowest, and the click aims 10 pixels into the row. With 3 sliders and index 1 this
        // gives Bottom - 40 + 10 = Bottom - 30.
        float row = bounds.Bottom - (sliders - index) * 20 + 10;
        // Drags from the middle of the row to 50 pixels past the right or left edge, beyond the
        // end of the track.
        canvas.Drag(new PointF(bounds.Left + bounds.Width / 2, row), new PointF(toMaximum ? bounds.Right + 50 : bounds.Left - 50, row));
        Instances.ActiveCanvas = null;
    }

    /// <summary>Waits for the background run to finish and its result to be solved into the outputs.</summary>
    private static void AwaitBackgroundRun(GH_Component component)
    {
        // The 60-second deadline turns a run that never finishes into a test failure instead of a
        // hang.
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (((IBusyOwner)component).Busy || component.Message == "computing")
        {
            Assert.True(DateTime.UtcNow < deadline, "background run did not finish");
            Thread.Sleep(20);
        }
    }

    [Fact]
    public void SurfaceIsMeshedAtTheTargetSizeWithTheSliderValue()
    {
        var plate = Brep.CreatePlanarBreps(Rectangle(0, 0, 4, 3), 0.001)[0];
        // A 4 by 3 plate with 1.0 on input 3; inputs 1 and 2 stay unwired.
        var component = Solve(new GH_MeshSurfaces(), plate, null, null, 1.0);
        // After expiry no background run is awaited: only the guard's empty outputs are checked
        // and the rest of the test is skipped.
        if (PreviewExpiry.Expired)
        {
            Guarded(component, () => { });
            return;
        }
        AwaitBackgroundRun(component);
        // Slider 0 reads 3.0 before the drag; the report checked afterwards belongs to the run
        // that follows the drag past the left end.
        Assert.Equal(3.0, ((ISliderComponent)component).Sliders[0].Get());

        DragSlider(component, 0, false);
        AwaitBackgroundRun(component);

        Guarded(component, () =>
        {
            var mesh = Assert.Single(Out<Mesh>(component, 0));
            // The area of 12 matches the 4 by 3 plate, and the curve length of 14 is its
            // perimeter, 2 × (4 + 3).
            Assert.Equal(12, AreaMassProperties.Compute(mesh).Area, 6);
            Assert.InRange(mesh.Faces.Count, 12, 80);
            Assert.Equal(14, Assert.Single(Out<Curve>(component, 1)).GetLength(), 6);
            Assert.Contains("Target size 1, refinement 1, grading 0.35, regularity 0", Out<string>(component, 2));
            Assert.Matches(@"^\d+ elements in \d+ ms$", component.Message);
        });
    }

    [Fact]
    public void RegularityChangesTheLayout()
    {
        // The same 6 by 2 plate with size 0.5 on input 3 and the regularity on input 6; the two
        // meshes must differ in their vertex positions.
        GH_MeshSurfaces Meshed(double regularity) =>
            Solve(new GH_MeshSurfaces(), Brep.CreatePlanarBreps(Rectangle(0, 0, 6, 2), 0.001)[0], null, null, 0.5, null, regularity);
        var loose = Meshed(0.0);
        var even = Meshed(1.0);
        // Both runs are awaited before the comparison. After expiry the waits are skipped and only
        // the guard is checked.
        if (!PreviewExpiry.Expired) { AwaitBackgroundRun(loose); AwaitBackgroundRun(even); }
        Guarded(even, () => Assert.NotEqual(
            Assert.Single(Out<Mesh>(loose, 0)).Vertices.ToPoint3dArray(), Assert.Single(Out<Mesh>(even, 0)).Vertices.ToPoint3dArray()));
    }

    [Fact]
    public void MeshIsConstrainedToACurveWithTheSliderValue()
    {
        // A 3 by 3 grid of vertices 500 apart makes four quads covering 1000 by 1000. Faces are
        // indexed row by row, so the first face is 0, 1, 4, 3.
        var grid = new Mesh();
        for (int j = 0; j <= 2; j++)
            for (int i = 0; i <= 2; i++) grid.Vertices.Add(i * 500, j * 500, 0);
        for (int j = 0; j < 2; j++)
            for (int i = 0; i < 2; i++) grid.Faces.AddFace(j * 3 + i, j * 3 + i + 1, j * 3 + i + 4, j * 3 + i + 3);
        // The cut line spans the whole grid at y 250, through the middle of the lower row of
        // faces.
        var cut = Line(P(-100, 250), P(1100, 250));

        // Inputs 5 to 7 get false, 4.0 and 0.0; the second slider is dragged to its maximum
        // afterwards.
        var component = Solve(new GH_ConstrainMesh(), grid, cut, null, null, null, false, 4.0, 0.0);
        if (PreviewExpiry.Expired)
        {
            Guarded(component, () => { });
            return;
        }
        AwaitBackgroundRun(component);
        DragSlider(component, 1, true);
        AwaitBackgroundRun(component);

        Guarded(component, () =>
        {
            var mesh = Assert.Single(Out<Mesh>(component, 0));
            Assert.Equal(1000 * 1000, AreaMassProperties.Compute(mesh).Area, 3);
            // The area stays at 1,000,000, and at least three vertices must lie on y 250 strictly
            // inside the grid, which shows that the mesh follows the cut.
            Assert.True(mesh.Vertices.ToPoint3dArray().Count(p => Math.Abs(p.Y - 250) < 1e-6 && p.X > 1 && p.X < 999) >= 3);
            var report = Out<string>(component, 2);
            Assert.Equal("1 patches were remeshed, 0 unchanged", report[0]);
            // The third report entry gives the density and resolution that were in effect after
            // the drag.
            Assert.Equal("Density is 3, res. is 2, tolerance 0.001", report[2]);
        });
    }

    [Fact]
    public void MissingMeshInputsAndAZeroTargetSizeGiveTheComponentsOwnMessages()
    {
        // A string on input 0 makes the constrain component warn twice, once for the skipped input
        // and once for having no faces, while a target size of 0 is an error for the surface
        // mesher.
        var noMesh = Solve(new GH_ConstrainMesh(), new object[] { "not a mesh" }, null, null, null, null, false, 4.0, 0.0);
        var zeroSize = Solve(new GH_MeshSurfaces(), Box(1, 1, 1), null, null, 0.0);

        // After expiry both components show only the guard's error, so the component messages are
        // not checked.
        if (PreviewExpiry.Expired)
        {
            Guarded(noMesh, () => { });
            Guarded(zeroSize, () => { });
            return;
        }
        Assert.Equal(new[] { "An input cannot be read as a mesh or a shell assignment; it is skipped.", "No mesh faces to use." },
            noMesh.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        Assert.Equal("The target size must be greater than 0.", Assert.Single(zeroSize.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
    }
}
