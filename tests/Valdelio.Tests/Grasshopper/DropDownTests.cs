/*
 * Checks that the dropdown mode of the cull-duplicate-points component is kept through a binary
 * round trip of a loose chunk, and that it changes when a click on the canvas opens the menu and
 * an item is picked. Both tests build the same definition through Definition and read the first
 * culled point's X through FirstX. The mode therefore shows in where the merged point lies: 0 with
 * the default mode and 0.0002 once Average, the mean of 0 and 0.0004, is chosen.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Valdelio.Grasshopper.Components.Geometry;
using Xunit;

namespace Valdelio.Tests.Grasshopper;

public class DropDownTests
{
    // Two points 0.0004 apart and one far away: the mode decides where the merged point lies.
    private static (GH_Document Document, GH_CullDuplicatePoints Cull) Definition(GH_CullDuplicatePoints cull)
    {
        // Input 0 takes the three points and input 1 the tolerance 0.001, so the points at 0 and
        // 0.0004 fall within the tolerance of each other while the point at x = 3 stays apart.
        var points = new Param_Point();
        points.SetPersistentData(new Point3d(0, 0, 0), new Point3d(0.0004, 0, 0), new Point3d(3, 0, 0));
        var tolerance = new Param_Number();
        tolerance.SetPersistentData(0.001);
        cull.Params.Input[0].AddSource(points);
        cull.Params.Input[1].AddSource(tolerance);
        var document = new GH_Document();
        document.AddObject(points, false);
        document.AddObject(tolerance, false);
        document.AddObject(cull, false);
        // The document is solved before returning, so output 0 already holds data when FirstX
        // reads it.
        document.NewSolution(false);
        return (document, cull);
    }

    /// <summary>
    /// Reads the first item of output 0 across all branches; First throws if the output is empty.
    /// </summary>
    private static double FirstX(GH_Component cull) =>
        ((GH_Point)cull.Params.Output[0].VolatileData.AllData(true).First()).Value.X;

    [Fact]
    public void SelectionSurvivesWriteAndReadThroughALooseChunk()
    {
        // Index 1 on dropdown 0 is set before writing. A fresh component gives 0.0, as the other
        // test shows, so a result of 0.0002 after reading can only come from the chunk.
        var original = new GH_CullDuplicatePoints();
        original.SetSelected(0, 1);
        var chunk = new GH_LooseChunk("component");
        Assert.True(original.Write(chunk));
        var restoredChunk = new GH_LooseChunk("component");
        // The chunk goes through Serialize_Binary and Deserialize_Binary, so the check covers the
        // binary form and not only the chunk in memory.
        restoredChunk.Deserialize_Binary(chunk.Serialize_Binary());

        var restored = new GH_CullDuplicatePoints();
        Assert.True(restored.Read(restoredChunk));
        // Read has to come before Definition, because Definition solves straight away with
        // whatever mode the component holds at that moment.
        var (_, cull) = Definition(restored);

        // Average merges 0 and 0.0004 into 0.0002, compared to nine decimals.
        Assert.Equal(0.0002, FirstX(cull), 9);
    }

    [Fact]
    public void ClickingTheDropdownOnTheCanvasChangesTheModeAndSolvesAgain()
    {
        var (document, cull) = Definition(new GH_CullDuplicatePoints());
        // With the default selection the merged point keeps the first point's X of 0.
        Assert.Equal(0.0, FirstX(cull), 9);

        // The canvas is docked into a shown 600 by 400 form and made the active canvas before the
        // click is sent.
        using var form = new Form { Width = 600, Height = 400 };
        var canvas = new ClickableCanvas { Dock = DockStyle.Fill, Document = document };
        form.Controls.Add(canvas);
        form.Show();
        Instances.ActiveCanvas = canvas;
        // Placing the pivot at 100,100, running PerformLayout and rendering once into an
        // off-screen bitmap give the component the bounds that the click position is computed
        // from.
        cull.Attributes.Pivot = new PointF(100, 100);
        cull.Attributes.PerformLayout();
        using (var bitmap = new Bitmap(600, 400))
        using (var graphics = Graphics.FromImage(bitmap))
            canvas.RenderDocument(graphics);

        var bounds = cull.Attributes.Bounds;
        // Clicks at the horizontal centre, 15 pixels above the bottom of the bounds, where the
        // test expects the dropdown. DoEvents lets queued window messages run so that the menu can
        // appear.
        canvas.MouseDownAt(new System.Drawing.Point((int)(bounds.X + bounds.Width / 2), (int)(bounds.Bottom - 15)));
        Application.DoEvents();

        // Single fails the test if the click opened no visible menu or more than one.
        var menu = OpenMenus().Single(m => m.Visible);
        Assert.Equal(new[] { "First", "Average", "Dominant" }, menu.Items.OfType<ToolStripMenuItem>().Select(i => i.Text));
        var average = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Average");
        // No new solution is started after the click, so the changed output must come from the
        // menu item re-solving by itself.
        average.PerformClick();
        menu.Close();

        Assert.Equal(0.0002, FirstX(cull), 9);
        // ActiveCanvas is static, so it is cleared to keep this canvas out of later tests.
        Instances.ActiveCanvas = null;
    }

    private sealed class ClickableCanvas : GH_Canvas
    {
        /// <summary>
        /// Exposes the protected OnMouseDown so a single left-button press can be sent at a canvas
        /// coordinate.
        /// </summary>
        public void MouseDownAt(System.Drawing.Point location) =>
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, location.X, location.Y, 0));
    }

    // WinForms keeps every live tool strip in a static list of ToolStripManager; the shown menu is among them.
    private static IEnumerable<ContextMenuStrip> OpenMenus()
    {
        // Reads every static field of ToolStripManager by reflection, public or not, and skips any
        // field whose value is not enumerable.
        foreach (var field in typeof(ToolStripManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
        {
            if (field.GetValue(null) is not System.Collections.IEnumerable list) continue;
            foreach (var entry in list)
            {
                // Entries may be weak references, so their target is taken instead; a collected
                // target is null and fails the type test.
                var strip = entry is WeakReference weak ? weak.Target : entry;
                if (strip is ContextMenuStrip menu) yield return menu;
            }
        }
    }
}
