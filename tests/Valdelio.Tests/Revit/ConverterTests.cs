using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Valdelio.Tests.Revit;

// The Converter finds Revit relative to the current folder and its add-in through XDG_CONFIG_HOME, both
// process-wide: these tests run alone.
[CollectionDefinition(nameof(ConverterTests), DisableParallelization = true)]
public class ConverterCollection { }

/// <summary>
/// The Converter's Main run in-process on an STA thread, as under `xvfb-run -a mono Converter.exe` from a folder
/// laid out by <see cref="StandInRevit"/>; a timer on that thread answers each dialog Main opens, through its controls.
/// </summary>
[Collection(nameof(ConverterTests))]
public class ConverterTests
{
    /// <summary>
    /// Collects what the timer saw while Main ran.
    /// </summary>
    private sealed class Run
    {
        public readonly List<string> Dialogs = new();   // titles of the dialogs and forms, in order (not message boxes)
        public readonly List<string> Messages = new();  // texts of the message boxes
        public bool Cancel;                             // Cancel at the first dialog
    }

    /// <summary>
    /// Runs Main on its own STA thread, which WinForms dialogs need. The current folder and XDG
    /// variables are switched for the run and always restored in the finally block.
    /// </summary>
    private static Run Convert(string root, bool cancel = false)
    {
        var run = new Run { Cancel = cancel };
        string cwd = Environment.CurrentDirectory, config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), desktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
        Exception? error = null;
        var thread = new Thread(() =>
        {
            var seen = new Dictionary<Form, int>();
            // At 250 ms a tick, answering on ticks 2, 10, 18, … gives the first answer about a
            // quarter second after a form shows, then one every 2 s.
            var timer = new System.Windows.Forms.Timer { Interval = 250 };
            timer.Tick += (_, _) =>
            {
                // Forms of this thread only. Each is answered on the tick after it shows and every 2 s while it stays
                // open, a message box first (Mono's file dialog may warn that its last folder is gone).
                var forms = Application.OpenForms.Cast<Form>().Where(f => f.Visible && !f.InvokeRequired).ToList();
                // While a message box is open, other forms are left alone, so the box is always
                // answered first.
                bool boxOpen = forms.Any(IsMessageBox);
                foreach (Form f in forms)
                {
                    seen.TryGetValue(f, out int ticks);
                    seen[f] = ++ticks;
                    // Mono's MessageBoxForm keeps its text in a private field, read here by
                    // reflection. Any other form is recorded by its title.
                    if (ticks == 1 && IsMessageBox(f)) run.Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(f));
                    else if (ticks == 1) run.Dialogs.Add(f.Text);
                    else if (ticks % 8 == 2 && (IsMessageBox(f) || !boxOpen)) Answer(f, root, run);
                }
            };
            timer.Start();
            // No arguments are passed, so this only works for a Main without parameters.
            try { Assembly.Load("Converter").EntryPoint.Invoke(null, null); }
            catch (Exception e) { error = e; }
            // The timer is disposed on the thread that created it, once Main has returned or
            // thrown.
            timer.Dispose();
        });
        thread.SetApartmentState(ApartmentState.STA);
        // A background thread means a Converter that never ends cannot keep the test process alive
        // after the join times out.
        thread.IsBackground = true;
        try
        {
            Environment.CurrentDirectory = root;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            // Mono's file dialog opens in the folder it last used (gone with the last test's), else on the desktop.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", root);
            thread.Start();
            // On timeout, the dialogs and messages seen so far show where it stopped.
            Assert.True(thread.Join(TimeSpan.FromMinutes(1)), "the Converter did not end; dialogs: " + string.Join(" | ", run.Dialogs.Concat(run.Messages)));
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
        }
        // Main's exception is rethrown only after the environment is restored, so a failure cannot
        // leak into the next test.
        if (error != null) throw error;
        return run;
    }

    private static void Answer(Form f, string root, Run run)
    {
        // The search is recursive, because the buttons and boxes of Mono's dialogs sit inside
        // nested panels.
        var controls = All(f).ToList();
        // Clicked from the message loop, after this tick: Mono's file dialogs can hang when clicked inside a timer tick.
        void Click(string text) { Button b = controls.OfType<Button>().First(b => b.Text == text && b.Visible); f.BeginInvoke(new Action(b.PerformClick)); }
        if (IsMessageBox(f))
            Click(controls.OfType<Button>().Any(b => b.Text == "No") ? "No" : "OK");
        else if (f.Text == "Valdelio — select a Revit model to convert")
        {
            if (run.Cancel) { Click("Cancel"); return; }
            // The file name box is the one beside the "File name:" label: fill it, then open.
            var label = controls.OfType<Label>().First(l => l.Text == "File name:");
            // Matched by its vertical position within 10 px of the label, since the box has no
            // name to find it by.
            var name = controls.OfType<ComboBox>().First(c => Math.Abs(c.Top - label.Top) < 10);
            name.Text = Path.Combine(root, "model", "Tower.rvt");
            Click("Open");
        }
        else if (f.Text == "Valdelio — save the Rhino model as") Click("Save");  // its default: Tower.3dm beside the model
        else if (f is Valdelio.Revit.ExportDialog dialog)
        {
            var sources = (CheckedListBox)dialog.Controls["sources"];
            // Centerline is ticked on top of whatever the dialog shows, which is why the run
            // writes eight objects.
            sources.SetItemChecked(sources.Items.IndexOf(Valdelio.Revit.GeometrySource.Centerline), true);
            Click("OK");
        }
    }

    /// <summary>
    /// Matched by type name, because Mono's MessageBoxForm is not a public type.
    /// </summary>
    private static bool IsMessageBox(Form f) => f.GetType().Name == "MessageBoxForm";

    /// <summary>
    /// Depth first, each control before its own children.
    /// </summary>
    private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

    [Fact]
    public void ConvertsAModelThroughItsDialogsAndTheStandInRevit()
    {
        using var layout = StandInRevit.NewRoot();
        string root = layout.Root;
        Run run = Convert(root);

        // The order of these titles is the order in which Main opens them.
        Assert.Equal(new[] { "Valdelio — select a Revit model to convert", "Valdelio — save the Rhino model as", "Valdelio — export options", "Valdelio — converting" }, run.Dialogs);
        string message = Assert.Single(run.Messages);
        string output = Path.Combine(root, "model", "Tower.3dm");
        if (StandInRevit.Rhino3dmLoads)
            // Five solids and the centerlines of the column, the beam and the pipe.
            Assert.Equal($"Converted successfully.\n\n{output}\nWritten=8   Skipped=0\n\nOpen the containing folder?", message);
        else
            Assert.StartsWith("Conversion failed.\n\nFailed: DllNotFoundException: librhino3dm_native", message);
    }

    [Fact]
    public void CancelAtTheFirstDialogEndsQuietly()
    {
        using var layout = StandInRevit.NewRoot();
        Run run = Convert(layout.Root, cancel: true);
        Assert.Equal(new[] { "Valdelio — select a Revit model to convert" }, run.Dialogs);
    }

    /// <summary>
    /// Without the manifest, Revit is not found at all. Without the add-in's build, Revit runs but
    /// leaves no result file.
    /// </summary>
    [Theory]
    [InlineData(false, true, "No Revit installation with the Valdelio add-in was found.")]         // no manifest
    [InlineData(true, false, "Revit closed without producing a result — the conversion may have failed.")]  // the add-in does not load
    public void WarnsWhenNoRevitRunsTheAddin(bool manifest, bool addin, string warning)
    {
        using var layout = StandInRevit.NewRoot(manifest: manifest, addin: addin);
        Run run = Convert(layout.Root);
        Assert.Equal(warning, Assert.Single(run.Messages).Split('\n')[0]);
    }
}
