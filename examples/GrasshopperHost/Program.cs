/*
 * Runs a Grasshopper plug-in assembly outside the canvas and prints what it finds to the console.
 * Main resolves the assembly path and calls PluginHost.Load, which loads the assembly by
 * reflection, creates its assembly info and runs each priority loader. Describe, ListComponents
 * and SolveDefinition then print, in that order. Components are created anew by reflection on
 * every lookup. SolveDefinition builds a GH_Document of points, a tolerance, the duplicate-point
 * cull and a cantilever chain, solves it once, and reports each component's messages and output
 * data.
 */
using System.Reflection;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace GrasshopperHost;

/// <summary>
/// Does Grasshopper's part for the Valdelio plug-in: loads the plug-in assembly, reads its
/// GH_AssemblyInfo, runs its GH_AssemblyPriority, lists its components and solves a small
/// definition wired from them.
/// </summary>
public static class Program
{
    /// <summary>
    /// Returns 1 when the plug-in file is missing and 0 after printing. Exceptions from loading or
    /// solving are not caught, so they end the run.
    /// </summary>
    public static int Main(string[] args)
    {
        // The first argument gives the plug-in path; without one, the host looks for
        // Valdelio.Grasshopper.dll beside its own executable.
        string path = args.Length > 0
            ? args[0]
            : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Valdelio.Grasshopper.dll");
        if (!File.Exists(path))
        {
            Console.Error.WriteLine("Plug-in not found: " + path);
            return 1;
        }

        // Load runs the priority loaders, so their results exist before Describe prints them.
        var plugin = PluginHost.Load(path);
        plugin.Describe(Console.Out);
        Console.Out.WriteLine();
        plugin.ListComponents(Console.Out);
        Console.Out.WriteLine();
        plugin.SolveDefinition(Console.Out);
        return 0;
    }
}

/// <summary>A loaded plug-in assembly and what the host reads from it.</summary>
public sealed class PluginHost
{
    /// <summary>
    /// The constructor is private, so hosts come only from Load and always start from a loaded
    /// assembly.
    /// </summary>
    private PluginHost(Assembly assembly)
    {
        Assembly = assembly;
    }

    public Assembly Assembly { get; }

    /// <summary>
    /// Null when the assembly has no concrete GH_AssemblyInfo subtype; Describe then prints one
    /// line and stops.
    /// </summary>
    public GH_AssemblyInfo? Info { get; private set; }

    /// <summary>
    /// Holds one result per concrete GH_AssemblyPriority type, in the order GetTypes lists them.
    /// </summary>
    public List<GH_LoadingInstruction> PriorityResults { get; } = new();

    /// <summary>Loads the assembly, reads its assembly info and runs its priority loaders.</summary>
    public static PluginHost Load(string path)
    {
        var host = new PluginHost(Assembly.LoadFrom(path));
        // Abstract types are dropped because Activator cannot create them.
        var types = host.Assembly.GetTypes().Where(t => !t.IsAbstract).ToList();

        // Only the first concrete GH_AssemblyInfo subtype is used; any others are ignored.
        var infoType = types.FirstOrDefault(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t));
        if (infoType != null)
            host.Info = (GH_AssemblyInfo)Activator.CreateInstance(infoType)!;

        // Each priority type needs a parameterless constructor, or CreateInstance throws and the
        // load fails.
        foreach (var priorityType in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
        {
            var priority = (GH_AssemblyPriority)Activator.CreateInstance(priorityType)!;
            host.PriorityResults.Add(priority.PriorityLoad());
        }
        return host;
    }

    /// <summary>Creates one of every component the assembly holds, ordered by category, sub-category and name.</summary>
    public List<GH_Component> CreateComponents() =>
        Assembly.GetTypes()
            .Where(t => !t.IsAbstract && typeof(GH_Component).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
            .Select(t => (GH_Component)Activator.CreateInstance(t)!)
            .OrderBy(c => c.Category).ThenBy(c => c.SubCategory).ThenBy(c => c.Name)
            .ToList();

    /// <summary>
    /// Builds the whole sorted component list on each call and takes the first exact,
    /// case-sensitive name match. A name that no component has throws InvalidOperationException.
    /// When two components share a name, the one that sorts first by category and sub-category
    /// wins.
    /// </summary>
    public GH_Component CreateComponent(string name) =>
        CreateComponents().First(c => c.Name == name);

    public void Describe(TextWriter output)
    {
        if (Info == null)
        {
            output.WriteLine("No GH_AssemblyInfo in " + Assembly.GetName().Name);
            return;
        }
        output.WriteLine($"Plug-in: {Info.Name} {Info.Version} (assembly {Info.AssemblyVersion})");
        output.WriteLine($"  {Info.Description}");
        output.WriteLine($"  Id {Info.Id}, by {Info.AuthorName} <{Info.AuthorContact}>");
        foreach (var result in PriorityResults)
            output.WriteLine($"  Priority load: {result}");
        // The symbol is looked up with the plug-in's name as the category; a '\0' result prints
        // nothing.
        char symbol = Instances.ComponentServer.GetCategorySymbolName(Info.Name);
        if (symbol != '\0')
            output.WriteLine($"  Category '{Info.Name}' symbol: {symbol}");
    }

    public void ListComponents(TextWriter output)
    {
        // These instances are separate from the ones SolveDefinition creates and wires.
        var components = CreateComponents();
        output.WriteLine($"Components: {components.Count}");
        foreach (var component in components)
        {
            output.WriteLine($"{component.Category} / {component.SubCategory} / {component.Name} ({component.NickName})  {component.ComponentGuid}");
            output.WriteLine($"    {component.Description}");
            foreach (var input in component.Params.Input)
                output.WriteLine($"    in  {input.Name} ({input.NickName}) : {input.TypeName}, {input.Access}{(input.Optional ? ", optional" : string.Empty)}");
            foreach (var param in component.Params.Output)
                output.WriteLine($"    out {param.Name} ({param.NickName}) : {param.TypeName}, {param.Access}");
        }
    }

    /// <summary>
    /// Wires a small definition from the plug-in's components and solves it: the info card, points
    /// with a tolerance fed into the duplicate-point cull, and a 2 m steel cantilever (I section →
    /// beam, support and tip load → assembled model → analysis).
    /// </summary>
    public GH_Document BuildDefinition()
    {
        var document = new GH_Document();

        document.AddObject(CreateComponent("Valdelio Info"), false);

        var points = new Param_Point { NickName = "Points" };
        // Five points in which two pairs lie closer than the 0.001 tolerance: 0.0004 apart at the
        // origin and 0.0002 apart at x = 2. The point (5,1,0) is far from both, so culling within
        // the tolerance would keep three points.
        points.SetPersistentData(new Point3d(0, 0, 0), new Point3d(0.0004, 0, 0), new Point3d(2, 0, 0), new Point3d(2, 0.0002, 0), new Point3d(5, 1, 0));
        var tolerance = new Param_Number { NickName = "Tolerance" };
        tolerance.SetPersistentData(0.001);
        var cull = CreateComponent("Cull Duplicate Points");
        // Inputs are wired by position, so the cull's first input must take points and its second
        // the tolerance.
        cull.Params.Input[0].AddSource(points);
        cull.Params.Input[1].AddSource(tolerance);

        // The free parameters are added alongside the cull, so they are part of the solved
        // document.
        document.AddObject(points, false);
        document.AddObject(tolerance, false);
        document.AddObject(cull, false);

        AddCantilever(document);
        return document;
    }

    /// <summary>
    /// The section → beam → assembled model → analysis chain, in millimetres: an I 200 × 100 section
    /// of S355 on a 2000 mm axis, fixed at the origin, 10 kN down at the tip.
    /// </summary>
    private void AddCantilever(GH_Document document)
    {
        // Creates a component by name, sets each named input and adds the component to the
        // document. A parameter value becomes a wire and any other value becomes persistent data.
        // An input name that does not exist makes First throw.
        GH_Component Component(string name, params (string Input, object Value)[] values)
        {
            var component = CreateComponent(name);
            foreach (var (input, value) in values)
            {
                var param = component.Params.Input.First(p => p.Name == input);
                if (value is IGH_Param source) param.AddSource(source);
                else param.SetPersistentData(value);
            }
            document.AddObject(component, false);
            return component;
        }
        IGH_Param Output(GH_Component component, string name) => component.Params.Output.First(p => p.Name == name);

        // One Boolean parameter set to true feeds all three rotation inputs of the support.
        var fixedRotation = new Param_Boolean { NickName = "Fixed" };
        fixedRotation.SetPersistentData(true);
        document.AddObject(fixedRotation, false);

        var section = Component("I Section", ("Name", "I200"), ("Height", 200.0), ("Top Width", 100.0), ("Web Thickness", 5.6), ("Flange Thickness", 8.5));
        var steel = Component("Material", ("Name", "S355"));
        var beam = Component("Beam", ("Curve", new LineCurve(new Point3d(0, 0, 0), new Point3d(2000, 0, 0))),
            ("Section", Output(section, "Section")), ("Material", Output(steel, "Material")));
        var support = Component("Support", ("Node", new Point3d(0, 0, 0)), ("Rx", fixedRotation), ("Ry", fixedRotation), ("Rz", fixedRotation));
        // The load sits at (2000,0,0), the far end of the beam's axis, so it acts on the tip node.
        var load = Component("Point Load", ("Id", 1), ("Node", new Point3d(2000, 0, 0)), ("Force", new Vector3d(0, 0, -10)));
        var assemble = Component("Assemble Model", ("Name", "Cantilever"));
        // All three outputs wire into the single Items input of Assemble Model, which then holds
        // three sources.
        foreach (var item in new[] { Output(beam, "Beam"), Output(support, "Support"), Output(load, "Load") })
            assemble.Params.Input.First(p => p.Name == "Items").AddSource(item);
        // The Analyze component is not kept in a variable; SolveDefinition finds it again among
        // the document's objects.
        Component("Analyze", ("Model", Output(assemble, "Model")));
    }

    public GH_Document SolveDefinition(TextWriter output)
    {
        var document = BuildDefinition();
        // With true, every object is expired first, so the whole definition is solved anew before
        // the report loop reads the results.
        document.NewSolution(true);
        // Only components are reported; the free point, number and Boolean parameters are not.
        foreach (var component in document.Objects.OfType<GH_Component>())
            Report(component, output);
        return document;
    }

    public static void Report(GH_Component component, TextWriter output)
    {
        // When set, the component's message follows its name in brackets, as "Name [message]".
        output.WriteLine($"{component.Name}{(string.IsNullOrEmpty(component.Message) ? string.Empty : " [" + component.Message + "]")}");
        // Errors are printed first, then warnings, then remarks.
        foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
            foreach (var message in component.RuntimeMessages(level))
                output.WriteLine($"    {level}: {message}");
        foreach (var param in component.Params.Output)
        {
            output.WriteLine($"    {param.Name}:");
            var data = param.VolatileData;
            // Each item's text is split at line breaks and indented. The branch path goes before
            // each line only when the output has more than one branch, and a null item prints as
            // <null>.
            foreach (var path in data.Paths)
                foreach (IGH_Goo? goo in data.Branch(path))
                    foreach (var line in (goo?.ToString() ?? "<null>").Split('\n'))
                        output.WriteLine($"      {(data.PathCount > 1 ? path + " " : string.Empty)}{line.TrimEnd('\r')}");
        }
    }
}
