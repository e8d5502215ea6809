namespace Valdelio.RevitConverter;

using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Valdelio.Revit;

/// <summary>
/// Valdelio launcher: pick a Revit model, choose where to save the .3dm and the export options, then
/// let an installed Revit with the Valdelio add-in do the export.
/// </summary>
static class Program
{
    const string ConvertDialogTitle = "Valdelio";

    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        const string dialogFilter = "Revit model (*.rvt)|*.rvt";

        using var open = new OpenFileDialog
        {
            Title = "Valdelio — select a Revit model to convert",
            Filter = dialogFilter,
            CheckFileExists = true,
        };
        if (open.ShowDialog() != DialogResult.OK) return;
        string revitPath = open.FileName;

        using var save = new SaveFileDialog
        {
            Title = "Valdelio — save the Rhino model as",
            Filter = "Rhino 3D Model (*.3dm)|*.3dm",
            FileName = Path.GetFileNameWithoutExtension(revitPath) + ".3dm",
            InitialDirectory = Path.GetDirectoryName(revitPath),
            OverwritePrompt = true,
            AddExtension = true,
            DefaultExt = "3dm",
        };
        if (save.ShowDialog() != DialogResult.OK) return;
        string outPath = save.FileName;

        ExportOptions options;
        using (var dialog = new ExportDialog(new ExportOptions()))
        {
            if (dialog.ShowDialog() != DialogResult.OK) return;
            options = dialog.Options;
        }

        // Every installed Revit with the Valdelio add-in — not just the first.
        var revits = RevitLocator.ListWithAddin();
        if (revits.Count == 0)
        {
            MessageBox.Show(
                "No Revit installation with the Valdelio add-in was found.\n\n" +
                "Install the Valdelio Revit add-in first — its .addin manifest must be in a Revit Addins folder.",
                ConvertDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        int? fileYear = RevitFileVersion.TryReadYear(revitPath);
        var chosen = ChooseRevit(revits, fileYear, out bool useViewer);
        if (chosen == null) return;

        // Hand the options to the chosen Revit through a job file rather than command-line arguments.
        string jobPath = Path.Combine(Path.GetTempPath(), "valdelio-" + Guid.NewGuid().ToString("N") + ".cocojob");
        new ExportJob { RevitPath = revitPath, OutputPath = outPath, Options = options }.Save(jobPath);

        string resultPath = jobPath + ".result";
        // The wait form treats any existing result file as finished, so a leftover file at this
        // path must be cleared before Revit starts.
        TryDelete(resultPath);

        Process? proc;
        try
        {
            var psi = new ProcessStartInfo(chosen.ExePath) { UseShellExecute = false };
            if (useViewer) psi.Arguments = "/viewer";
            // The add-in finds its job through this variable. Setting EnvironmentVariables
            // requires UseShellExecute = false, otherwise Process.Start throws.
            psi.EnvironmentVariables["VALDELIO_JOB"] = jobPath;
            // Process.Start can return null. WaitForm accepts that, and then only the result file
            // or the deadline ends the wait.
            proc = Process.Start(psi);
        }
        catch (Exception e)
        {
            // The job file is only useful to a running Revit, so it goes when the launch fails.
            TryDelete(jobPath);
            MessageBox.Show("Could not launch Revit:\n" + e.Message, ConvertDialogTitle,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        // The add-in does the export and writes a result file; wait on that, on Revit exiting, or on
        // the deadline. /viewer (Revit 2026 and earlier) runs Revit's Viewer mode; from 2027 the file
        // goes through a licensed session.
        string revitName = chosen.DisplayName + (useViewer ? " — viewer mode" : " — licensed session");
        string? outcome;
        using (var wait = new WaitForm(proc, resultPath, revitName))
        {
            wait.ShowDialog();
            outcome = wait.Result;
        }

        // The job and result files are temporary per run and are removed whatever the outcome.
        TryDelete(jobPath);
        TryDelete(resultPath);
        Report(outcome, outPath);
    }

    static RevitInstall? ChooseRevit(List<RevitInstall> installs, int? fileYear, out bool useViewer)
    {
        // An out parameter must be assigned before the early null returns below.
        useViewer = true;
        // If the year cannot be read from the file, every install is tried.
        var eligible = fileYear == null
            ? installs
            : installs.Where(i => i.Year >= fileYear.Value).ToList();

        // The caller has already rejected an empty list, so this only happens when the file's year
        // is known and every install is older.
        if (eligible.Count == 0)
        {
            MessageBox.Show(
                $"This model was saved in Revit {fileYear}, but no installed Revit with the Valdelio add-in is " +
                $"that version or newer, so none can open it.\n\nInstall Revit {fileYear} (with the add-in) to convert it.",
                ConvertDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return null;
        }

        var viewable = eligible.Where(i => i.SupportsViewer).OrderBy(i => i.Year).ToList();
        if (viewable.Count > 0)
        {
            useViewer = true;
            // The sort is ascending. An install matching the file's year is preferred; otherwise
            // the oldest viewer-capable one at or above that year is used, e.g. file 2023 with
            // 2022, 2024 and 2025 installed gives 2024.
            return (fileYear != null ? viewable.FirstOrDefault(i => i.Year == fileYear.Value) : null) ?? viewable[0];
        }

        // Only installs without Viewer mode remain here. The lowest eligible year is taken.
        var newest = eligible.OrderBy(i => i.Year).First();
        var go = MessageBox.Show(
            $"This model needs {newest.DisplayName}, which has no Viewer mode (Autodesk removed the Viewer " +
            "in Revit 2027).\n\nConverting will open it in a LICENSED session and consume a Revit token. Proceed?",
            "Valdelio — no Viewer available", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (go != DialogResult.Yes) return null;
        useViewer = false;
        return newest;
    }

    /// <summary>Interprets the add-in's result file and, on success, offers to reveal the .3dm.</summary>
    static void Report(string? result, string outPath)
    {
        if (result == null)
        {
            MessageBox.Show(
                "Revit closed without producing a result — the conversion may have failed.",
                ConvertDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // Strip CR so a CRLF result file splits into the same lines as an LF one.
        var lines = result.Replace("\r", "").Split('\n');
        // Success needs a first line of exactly "OK" and the output file on disk. An empty result
        // gives one empty line and is reported as a failure.
        if (lines.Length > 0 && lines[0] == "OK" && File.Exists(outPath))
        {
            string stats = string.Join("   ", Array.FindAll(lines, l => l.StartsWith("Written=") || l.StartsWith("Skipped=")));
            var open = MessageBox.Show(
                $"Converted successfully.\n\n{outPath}\n{stats}\n\nOpen the containing folder?",
                ConvertDialogTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (open == DialogResult.Yes) TryOpenFolder(outPath);
        }
        else
        {
            MessageBox.Show("Conversion failed.\n\n" + string.Join("\n", lines),
                ConvertDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    static void TryOpenFolder(string file)
    {
        // "/select," opens the folder with the file highlighted. The quotes keep paths with spaces
        // in one argument.
        try { Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{file}\"") { UseShellExecute = true }); }
        catch { /* non-fatal */ }
    }

    static void TryDelete(string path) { try { if (File.Exists(path)) File.Delete(path); } catch { } }
}

/// <summary>
/// Finds installed Revit versions and determines which ones carry the Valdelio add-in.
/// </summary>
static class RevitLocator
{
    /// <summary>
    /// Every installed Revit version that has the Valdelio add-in, newest first.
    /// </summary>
    public static List<RevitInstall> ListWithAddin()
    {
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

        var found = new List<RevitInstall>();

        // Every installed Revit, not just LastViewerYear and older; the year is read from the .rvt at
        // convert time.
        for (int year = 2030; year >= 2021; year--)
        {
            string exe = Path.Combine(programFiles, "Autodesk", $"Revit {year}", "Revit.exe");
            if (!File.Exists(exe)) continue;

            // The manifest may be per-user (AppData) or machine-wide (ProgramData), and either one
            // counts.
            bool hasManifest =
                HasManifest(Path.Combine(appData, "Autodesk", "Revit", "Addins", year.ToString()))
                || HasManifest(Path.Combine(programData, "Autodesk", "Revit", "Addins", year.ToString()));
            if (hasManifest)
                found.Add(new RevitInstall { Year = year, ExePath = exe });
        }

        // The loop already runs newest first. This keeps that order if the loop changes.
        return found.OrderByDescending(r => r.Year).ToList();
    }

    /// <summary>The newest installed Revit that has the add-in, or null.</summary>
    public static RevitInstall? FindWithAddin() => ListWithAddin().FirstOrDefault();

    /// <summary>
    /// Last version able to run Revit's Viewer mode; Autodesk removed the Viewer in Revit 2027.
    /// </summary>
    public const int LastViewerYear = 2026;

    /// <summary>
    /// True if the versioned addin folder is present and holds a manifest that mentions Valdelio.
    /// </summary>
    static bool HasManifest(string addinsDir)
    {
        try
        {
            // Any I/O or access failure counts as no manifest. The match is a case-insensitive
            // substring, so any .addin that mentions Valdelio qualifies.
            return Directory.Exists(addinsDir)
                && Directory.GetFiles(addinsDir, "*.addin")
                    .Any(f => File.ReadAllText(f).IndexOf("Valdelio", StringComparison.OrdinalIgnoreCase) >= 0);
        }
        catch { return false; }
    }
}

/// <summary>
/// Reads the Revit version a .rvt was saved in, from its BasicFileInfo stream rather than its name.
/// </summary>
static class RevitFileVersion
{
    const int STGM_READ = 0x00000000;
    const int STGM_SHARE_EXCLUSIVE = 0x00000010;
    /// <summary>
    /// The root is opened deny-write rather than exclusive so the file can still be read while
    /// another process has it open.
    /// </summary>
    const int STGM_SHARE_DENY_WRITE = 0x00000020;

    [DllImport("ole32.dll")]
    static extern int StgOpenStorage(
        [MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
        IStorage? pstgPriority,
        int grfMode,
        IntPtr snbExclude,
        uint reserved,
        out IStorage ppstgOpen);

    /// <summary>The Revit version the file was saved in, or null if it cannot be read.</summary>
    public static int? TryReadYear(string rvtPath)
    {
        try
        {
            string? info = ReadBasicFileInfo(rvtPath);
            return string.IsNullOrEmpty(info) ? null : ParseYear(info);
        }
        catch { return null; }
    }

    /// <summary>The "Format: 2024" / "Autodesk Revit 2024" year in the stream text, or null.</summary>
    static int? ParseYear(string text)
    {
        // Patterns are tried from most to least specific. The loose one only applies when neither
        // labelled form matches.
        string[] patterns =
        {
            @"Autodesk Revit\s+(20\d\d)",   // "Autodesk Revit 2024"
            @"Format:\s*(20\d\d)",          // "Format: 2024"
            @"\b(20[123]\d)\b",             // any standalone year 2010–2039
        };
        foreach (string p in patterns)
        {
            var m = Regex.Match(text, p);
            // The year must fall in 2015–2035, so the loose pattern's 2010–2014 and 2036–2039
            // matches are rejected and the next pattern is tried.
            if (m.Success && int.TryParse(m.Groups[1].Value, out int y) && y >= 2015 && y <= 2035)
                return y;
        }
        return null;
    }

    static string? ReadBasicFileInfo(string path)
    {
        IStorage? root = null;
        System.Runtime.InteropServices.ComTypes.IStream? stream = null;
        try
        {
            if (StgOpenStorage(path, null, STGM_READ | STGM_SHARE_DENY_WRITE, IntPtr.Zero, 0, out root) != 0
                || root == null)
                return null;

            // Structured-storage streams must be opened with STGM_SHARE_EXCLUSIVE. A failure
            // surfaces as an exception, and TryReadYear catches it.
            root.OpenStream("BasicFileInfo", IntPtr.Zero, STGM_READ | STGM_SHARE_EXCLUSIVE, 0, out stream);
            if (stream == null) return null;

            // STATFLAG_NONAME skips allocating the stream name, which is not needed.
            stream.Stat(out var stat, 1 /* STATFLAG_NONAME */);
            // Read at most 1 MiB. This also keeps the long cbSize within int range for the cast.
            int size = (int)Math.Min(stat.cbSize, 1_048_576);
            if (size <= 0) return null;

            var buffer = new byte[size];
            stream.Read(buffer, size, IntPtr.Zero);

            // The stream is tried as UTF-16 first and falls back to ASCII if "Revit" is not found
            // in the decoded text.
            string text = System.Text.Encoding.Unicode.GetString(buffer);
            if (text.IndexOf("Revit", StringComparison.OrdinalIgnoreCase) < 0)
                text = System.Text.Encoding.ASCII.GetString(buffer);
            return text;
        }
        finally
        {
            if (stream != null) Marshal.ReleaseComObject(stream);
            if (root != null) Marshal.ReleaseComObject(root);
        }
    }
}

/// <summary>
/// Only the first two IStorage methods are declared. Their order must match the interface's vtable,
/// and any later method needs every slot before it declared.
/// </summary>
[ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
interface IStorage
{
    void CreateStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, int grfMode, int reserved1, int reserved2,
        out System.Runtime.InteropServices.ComTypes.IStream ppstm);

    void OpenStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, int grfMode, int reserved2,
        out System.Runtime.InteropServices.ComTypes.IStream ppstm);
}

/// <summary>An installed Revit version and its executable.</summary>
sealed class RevitInstall
{
    public int Year;
    public string ExePath = null!;

    public string DisplayName => "Revit " + Year;

    /// <summary>True if this version can still run Revit's Viewer mode (Revit 2026 and earlier).</summary>
    public bool SupportsViewer => Year <= RevitLocator.LastViewerYear;
}

/// <summary>
/// Blocking progress window shown while Revit does the export.
///
/// No buttons and no close box: the conversion cannot be cancelled from here. The window ends on the
/// result file, on Revit exiting, or on a no-result deadline.
/// </summary>
sealed class WaitForm : Form
{
    readonly Process? _proc;
    readonly string _resultPath;
    readonly System.Windows.Forms.Timer _timer;
    public string? Result { get; private set; }

    readonly DateTime _start = DateTime.UtcNow;
    static readonly TimeSpan Deadline = TimeSpan.FromMinutes(15);

    public WaitForm(Process? proc, string resultPath, string revitName)
    {
        _proc = proc;
        _resultPath = resultPath;

        Text = "Valdelio — converting";
        Font = new Font("Segoe UI", 9f);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        MinimizeBox = false;
        MaximizeBox = false;
        ControlBox = false;
        ClientSize = new Size(440, 96);

        var label = new Label
        {
            Text = $"Running {revitName} in the background…\nThis can take a minute or two for large models.",
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleCenter,
            Padding = new Padding(12, 10, 12, 6),
        };
        var bar = new ProgressBar
        {
            Dock = DockStyle.Bottom,
            Style = ProgressBarStyle.Marquee,
            Height = 18,
            MarqueeAnimationSpeed = 30,
        };
        // The bar is added after the filled label, so it is docked first at the bottom and the
        // label fills the rest.
        Controls.Add(label);
        Controls.Add(bar);

        _timer = new System.Windows.Forms.Timer { Interval = 750 };
        _timer.Tick += OnTick;
        _timer.Start();
    }

    void OnTick(object? sender, EventArgs e)
    {
        // The result file is checked before Revit exiting, so a result written just before exit is
        // still picked up. A failed read leaves Result null, which is reported as no result.
        if (File.Exists(_resultPath))
        {
            try { Result = File.ReadAllText(_resultPath); } catch { }
            Finish();
            return;
        }
        if (_proc != null && _proc.HasExited)
        {
            Finish();
            return;
        }
        // After 15 minutes with no result and Revit still running, Revit is killed and the form
        // closes with no result.
        if (DateTime.UtcNow - _start > Deadline)
        {
            KillRevit();
            Finish();
        }
    }

    void Finish()
    {
        _timer.Stop();
        Close();
    }

    void KillRevit()
    {
        try { if (_proc != null && !_proc.HasExited) _proc.Kill(); } catch { }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _timer?.Dispose();
        }
        base.Dispose(disposing);
    }
}
