/*
 * Checks that the plugin assembly loads through a host and exposes well-formed components. The
 * loader reports a single priority result, every component has a distinct GUID and non-blank
 * texts, and the Info component solves to four outputs. The string table's declared byte lengths
 * match the texts it returns, and a model wrapped in GH_Model passes through a generic input as
 * the same instance. One PluginHost is loaded into a static field and shared by the tests that
 * read the plugin's listing and solved definition. The other tests build their own documents.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using GrasshopperHost;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Types;
using Xunit;

namespace Valdelio.Tests.Grasshopper;

public class PluginStartTests
{
    /// <summary>
    /// Static, so the plugin assembly is loaded once from its file location and shared by every
    /// test in this class.
    /// </summary>
    private static readonly PluginHost Host = PluginHost.Load(typeof(Valdelio.Grasshopper.ValdelioGrasshopperInfo).Assembly.Location);

    [Fact]
    public void StartListsEveryComponentWithItsTexts()
    {
        Assert.Equal("Valdelio", Host.Info!.Name);
        // Assert.Single fails unless the host recorded exactly one priority-loading result, and
        // that result must be Proceed.
        Assert.Equal(GH_LoadingInstruction.Proceed, Assert.Single(Host.PriorityResults));

        var listing = new StringWriter();
        // The listing has one header line per component as category / subcategory / name
        // (nickname) and one line per parameter with direction, name, nickname, type and access,
        // as the three probes below show.
        Host.ListComponents(listing);
        string text = listing.ToString();
        Assert.Contains("Valdelio / Geometry / Cull Duplicate Points (CullPts)", text);
        Assert.Contains("in  Tolerance (Tol) : Number, item", text);
        Assert.Contains("Valdelio / General / Valdelio Info (Info)", text);

        var components = Host.CreateComponents();
        // Comparing the component count with the count of distinct GUIDs fails as soon as two
        // components share a ComponentGuid.
        Assert.Equal(components.Count, components.Select(c => c.ComponentGuid).Distinct().Count());
        foreach (var component in components)
        {
            Assert.All(new[] { component.Name, component.NickName, component.Description, component.SubCategory },
                text => Assert.False(string.IsNullOrWhiteSpace(text)));
            // Inputs and outputs are checked together; a parameter fails if any one of its name,
            // nickname or description is blank.
            Assert.All(component.Params.Input.Concat(component.Params.Output), p =>
                Assert.False(string.IsNullOrWhiteSpace(p.Name) || string.IsNullOrWhiteSpace(p.NickName) || string.IsNullOrWhiteSpace(p.Description)));
        }
    }

    [Fact]
    public void InfoGivesItsFourOutputs()
    {
        // Host output is discarded; only the solved document is inspected.
        var document = Host.SolveDefinition(TextWriter.Null);
        var info = document.Objects.OfType<GH_Component>().Single(c => c.Name == "Valdelio Info");
        // Single throws unless each output holds exactly one item after solving, so the check runs
        // before the count is asserted.
        string[] outputs = info.Params.Output.Select(p => p.VolatileData.AllData(true).Single().ToString()).ToArray();

        Assert.Equal(4, outputs.Length);
        Assert.Contains("Version 0.9.0", outputs[0]);
        // The expected date is read from PreviewExpiry and formatted as yyyy-MM-dd, so the test
        // follows that value rather than a fixed string.
        Assert.Contains("Preview valid until " + Valdelio.Core.PreviewExpiry.Date.ToString("yyyy-MM-dd"), outputs[0]);
        Assert.Equal("0.9.0", outputs[1]);
        Assert.StartsWith("https://", outputs[2]);
        // Accepts one @ between non-blank parts, with a dot and a lowercase suffix after it.
        Assert.Matches(@"^[^@\s]+@[^@\s]+\.[a-z]+$", outputs[3]);
        Assert.Equal("v0.9.0", info.Message);
    }

    [Fact]
    public void StringAtTextsHaveTheByteLengthsOfTheTable()
    {
        // The expected lengths are read from the repository's source file, so they follow the code
        // rather than a copy kept in the test.
        string source = File.ReadAllText(Path.Combine(RepositoryRoot(), "001_ValdelioGrasshopper", "src", "Localization", "Localization.cs"));
        var table = typeof(Valdelio.Grasshopper.ValdelioGrasshopperInfo).Assembly.GetType("Localization.StringTable", true)!;
        // Each match captures the method's number in group 1 and the last argument of
        // DecodeAndCache in group 2, which the loop compares with the UTF-8 byte length of the
        // returned text.
        var entries = Regex.Matches(source, @"StringAt(\d+)\(\)\s*\{\s*return Cache\[\d+\] \?\? DecodeAndCache\(\d+, \d+, (\d+)\);");
        // A fixed count makes a change in the source layout that stops the regex from matching
        // fail here, rather than leaving an empty loop that passes.
        Assert.Equal(151, entries.Count);
        foreach (Match entry in entries)
        {
            // Called through reflection because StringTable is looked up by name in the plugin
            // assembly.
            string text = (string)table.GetMethod("StringAt" + entry.Groups[1].Value)!.Invoke(null, null)!;
            Assert.Equal(int.Parse(entry.Groups[2].Value, CultureInfo.InvariantCulture), Encoding.UTF8.GetByteCount(text));
        }
        // These five entries must return text that Guid.TryParse accepts.
        foreach (int guidIndex in new[] { 2063, 2077, 2088, 2136, 2152 })
            Assert.True(Guid.TryParse((string)table.GetMethod("StringAt" + guidIndex)!.Invoke(null, null)!, out _));
    }

    [Fact]
    public void ModelWiredIntoAGenericInputReachesSolveInstanceAsTheModel()
    {
        var model = new StructuralModel();
        var source = new Param_GenericObject();
        source.SetPersistentData(new GH_Model(model));
        var probe = new ModelProbe();
        // The probe's only input is wired to a source param whose persistent data is the wrapped
        // model.
        probe.Params.Input[0].AddSource(source);
        var document = new GH_Document();
        document.AddObject(source, false);
        document.AddObject(probe, false);

        // Runs one solution, which calls the probe's SolveInstance.
        document.NewSolution(false);

        // Assert.Same requires the very instance, so GetData must hand out the wrapped
        // StructuralModel itself.
        Assert.Same(model, probe.Received);
    }

    /// <summary>
    /// A minimal component that records whatever GetData yields as a StructuralModel on its single
    /// generic input.
    /// </summary>
    private sealed class ModelProbe : GH_Component
    {
        public ModelProbe() : base("Probe", "Probe", "Reads a model", "Test", "Test") { }
        public StructuralModel? Received { get; private set; }
        public override Guid ComponentGuid => new("0f4d5e6a-1b2c-4d3e-8f90-a1b2c3d4e5f6");
        protected override void RegisterInputParams(GH_InputParamManager pManager) =>
            pManager.AddGenericParameter("Model", "M", "A model", GH_ParamAccess.item);
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }
        protected override void SolveInstance(IGH_DataAccess da)
        {
            StructuralModel? model = null;
            // Received stays null when GetData cannot convert the item.
            if (da.GetData(0, ref model)) Received = model;
        }
    }

    /// <summary>
    /// Walks up from the test binary's folder until a folder holding Valdelio.sln is found, and
    /// throws DirectoryNotFoundException when the filesystem root is passed first.
    /// </summary>
    internal static string RepositoryRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Valdelio.sln"))) dir = dir.Parent;
        return dir?.FullName ?? throw new DirectoryNotFoundException("Valdelio.sln not found above " + AppContext.BaseDirectory);
    }
}
