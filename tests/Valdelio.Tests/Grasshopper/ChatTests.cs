using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Valdelio.Core;
using Valdelio.Core.Geometry;
using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.Analysis;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Components.Connectors.Etabs;
using Valdelio.Grasshopper.Components.Connectors.IFC;
using Valdelio.Grasshopper.Components.Connectors.SAP2000;
using Valdelio.Grasshopper.Components.Connectors.Strand7;
using Valdelio.Grasshopper.Components.Loads;
using Valdelio.Grasshopper.Components.Model;
using Valdelio.Grasshopper.Types;
using Valdelio.Tests.Core;
using Xunit;

namespace Valdelio.Tests.Grasshopper;

// GH_ModelChat on the stand-in host, talking to the stand-in Messages API server.
[Collection("Messages API stand-in")]
public class ChatTests
{
    private static (GH_Document Document, GH_ModelChat Chat) Definition(StructuralModel model, string apiKey, GH_ModelChat? chat = null)
    {
        chat ??= new GH_ModelChat();
        var modelParam = new Param_GenericObject();
        modelParam.SetPersistentData(new GH_Model(model));
        var key = new Param_String();
        key.SetPersistentData(apiKey);
        chat.Params.Input[0].AddSource(modelParam);
        chat.Params.Input[2].AddSource(key);
        var document = new GH_Document();
        document.AddObject(modelParam, false);
        document.AddObject(key, false);
        document.AddObject(chat, false);
        document.NewSolution(false);
        return (document, chat);
    }

    // Runs a submit and waits for the solution that ends the chat turn.
    private static void Submit(GH_Document document, Action submit)
    {
        using var solved = new ManualResetEventSlim();
        EventHandler onEnd = (s, e) => solved.Set();
        document.SolutionEnd += onEnd;
        submit();
        Assert.True(solved.Wait(TimeSpan.FromSeconds(60)));
        document.SolutionEnd -= onEnd;
    }

    private static string[] Output(GH_Component chat, int index) =>
        chat.Params.Output[index].VolatileData.AllData(true).Select(g => g.ToString()).ToArray();

    [Fact]
    public void PromptTypedIntoThePanelRunsTheModelToolAndItsHistoryComesBackThroughWriteAndRead()
    {
        StructuralModel model = ModelTests.Cantilever(10);
        var (document, chat) = Definition(model, "sk-ant-test");
        if (PreviewExpiry.Expired)
        {
            Assert.Contains(PreviewExpiry.Message, chat.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Submit(document, () => chat.ChatSubmit("How big is the model?"));
            Assert.Empty(chat.ChatEntries);
            return;
        }

        // The panel's text box lives on the canvas once the component is drawn; Enter sends its text.
        using var form = new Form { Width = 700, Height = 700 };
        var canvas = new GH_Canvas { Dock = DockStyle.Fill, Document = document };
        form.Controls.Add(canvas);
        form.Show();
        Assert.IsType<ChatComponentAttributes>(chat.Attributes);
        chat.Attributes.Pivot = new PointF(40, 40);
        using (var bitmap = new Bitmap(700, 700))
        using (var graphics = Graphics.FromImage(bitmap))
            canvas.RenderDocument(graphics);
        var textBox = canvas.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<TextBox>()).Single();
        textBox.Text = "How big is the model?";
        Submit(document, () => typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(textBox, new object[] { new KeyEventArgs(Keys.Enter) }));

        string reply = Assert.Single(Output(chat, 0));
        Assert.Equal("You asked: How big is the model?\nThe model says: " + model.Describe(), reply);
        string[] log = Output(chat, 3);
        Assert.StartsWith("get_model_overview: ", log[0]);
        Assert.StartsWith("get_model_overview result ", log[1]);
        Assert.Matches(@"^Tokens: [1-9]\d* in, [1-9]\d* out over 2 requests$", chat.ChatFooter);
        Assert.Equal(new[] { ChatRole.User, ChatRole.System, ChatRole.System, ChatRole.Assistant }, chat.ChatEntries.Select(e => e.Role).ToArray());
        Assert.StartsWith("get model overview: ", chat.ChatEntries[1].Text);
        Assert.Equal("1 prompt(s)", chat.Message);

        var chunk = new GH_LooseChunk("chat");
        Assert.True(chat.Write(chunk));
        string history = string.Empty;
        Assert.True(chunk.TryGetString("ChatSession", ref history));
        Assert.Contains("\"tool_use\"", history);
        var saved = new GH_LooseChunk("chat");
        saved.Deserialize_Binary(chunk.Serialize_Binary());
        var restored = new GH_ModelChat();
        Assert.True(restored.Read(saved));
        Definition(model, "sk-ant-test", restored);
        Assert.Equal(reply, Assert.Single(Output(restored, 0)));
        var again = new GH_LooseChunk("chat");
        restored.Write(again);
        string restoredHistory = string.Empty;
        again.TryGetString("ChatSession", ref restoredHistory);
        Assert.Equal(history, restoredHistory);
    }

    [Theory]
    [InlineData("", null, "Error: No API key: connect one to the API Key input.")]
    [InlineData("sk-proj-123", "The API key should start with \"sk-ant-\"; for a subscription token switch on \"Use OAuth token\" in the menu.", "Error: invalid x-api-key (401)")]
    public void MissingOrWronglyPrefixedKeyGivesTheComponentsOwnMessages(string apiKey, string? warning, string panelMessage)
    {
        var (document, chat) = Definition(ModelTests.Cantilever(10), apiKey);
        if (PreviewExpiry.Expired)
        {
            Assert.Contains(PreviewExpiry.Message, chat.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            return;
        }
        Assert.Equal(warning == null ? Array.Empty<string>() : new[] { warning }, chat.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

        Submit(document, () => chat.ChatSubmit("hi"));

        Assert.Equal(panelMessage, chat.ChatEntries.Last(e => e.Role == ChatRole.System).Text);
        Assert.Equal(string.Empty, Assert.Single(Output(chat, 0)));
    }

    [Fact]
    public void MenuItemsPlaceTheModelAsWiredComponentsThatSolve()
    {
        StructuralModel model = ModelTests.Cantilever(10);
        model.AddShell(new[] { new Vector3(0, 0, 0), new Vector3(3, 0, 0), new Vector3(3, 2, 0), new Vector3(0, 2, 0) },
            model.ShellSec("Plate20", 20, ShellType.ShellKL, "S355"), "L0", "S1");
        model.AddSupportAt(new Vector3(0, 2, 0), true);
        model.AddSupportAt(new Vector3(3, 2, 0), true);
        var (document, chat) = Definition(model, "sk-ant-test");
        var menu = new ContextMenuStrip();
        chat.AppendMenuItems(menu);
        var placeComponents = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Place model components");
        var placeCanvas = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Place model canvas");
        if (PreviewExpiry.Expired)
        {
            Assert.Contains(PreviewExpiry.Message, chat.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.False(placeComponents.Enabled || placeCanvas.Enabled);
            return;
        }

        placeComponents.PerformClick();
        Assert.Equal("Placed 1 material(s), 1 beam(s) and 1 shell(s) with their supports and loads, assembled into a model wired into analysis, "
            + "the load viewer and the ETABS, SAP2000, Strand7 and IFC writers", chat.ChatEntries.Last().Text);
        var assemble = document.Objects.OfType<GH_AssembleModel>().Single();
        var assembled = ((GH_Model)assemble.Params.Output[0].VolatileData.AllData(true).Single()).Value;
        Assert.Equal((1, 1, 3, 1, 4), (assembled.LineElements.Count(), assembled.AreaElements.Count(), assembled.Supports.Count, assembled.Loads.Count, assembled.Nodes.Count));
        Assert.Equal(20, ((ShellElement)assembled.AreaElements.Single()).Section.Thickness);
        var analyze = document.Objects.OfType<GH_Analyze>().Single();
        Assert.Empty(analyze.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        Assert.Equal(4, analyze.Params.Output[2].VolatileData.DataCount);
        Assert.All(new GH_Component[] { document.Objects.OfType<GH_WriteEtabs>().Single(), document.Objects.OfType<GH_WriteSap2000>().Single(),
            document.Objects.OfType<GH_WriteStrand7>().Single(), document.Objects.OfType<GH_WriteIfc>().Single(), document.Objects.OfType<GH_LoadViewer>().Single() },
            c => Assert.Same(assemble.Params.Output[0], c.Params.Input[0].Sources.Single()));

        placeCanvas.PerformClick();
        Assert.StartsWith("Placed 1 beam curve(s) and 1 shell mesh(es) wired into", chat.ChatEntries.Last().Text);
        var placedChat = document.Objects.OfType<GH_ModelChat>().Single(c => c != chat);
        placedChat.Params.Input[2].AddSource(chat.Params.Input[2].Sources[0]);
        document.NewSolution(false);
        var fromCurves = ((GH_Model)placedChat.Params.Output[1].VolatileData.AllData(true).Single()).Value;
        Assert.Equal((1, 1), (fromCurves.LineElements.Count(), fromCurves.AreaElements.Count()));
        Assert.Equal(5, document.Objects.OfType<GH_Component>().Count(c => c.Params.Input.Count > 0 && c.Params.Input[0].Sources.Contains(placedChat.Params.Output[1])));
    }

    [Fact]
    public void PlacedComponentsKeepTheTypeOfEachBeamOfOneSection()
    {
        StructuralModel model = ModelTests.Cantilever(10);
        model.AddBeam(new Vector3(3, 0, 0), new Vector3(3, 0, 3), model.BeamSec("R300x200", 300, 200, "S355"), "L0", "T1", type: BeamType.Truss);
        var (document, chat) = Definition(model, "sk-ant-test");
        var menu = new ContextMenuStrip();
        chat.AppendMenuItems(menu);
        if (PreviewExpiry.Expired) return;

        menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Place model components").PerformClick();
        var assembled = ((GH_Model)document.Objects.OfType<GH_AssembleModel>().Single().Params.Output[0].VolatileData.AllData(true).Single()).Value;
        Assert.Equal("Beam Truss", string.Join(" ", assembled.LineElements.OfType<BeamElement>().Select(b => b.BeamType).OrderBy(t => t)));
    }
}
