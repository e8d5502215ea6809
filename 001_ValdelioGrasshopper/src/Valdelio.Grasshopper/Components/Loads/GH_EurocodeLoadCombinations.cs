/*
 * Reads a list of load cases and a set of partial and combination factors from the Grasshopper
 * inputs, builds an EurocodeOptions from them, and hands both to LoadCombinationGenerator.Generate
 * under DesignCode.Eurocode. The registration methods store each parameter's index in the _for*
 * fields, and SolveInstance reads through those indices rather than fixed positions, so inputs can
 * be reordered in RegisterInputParams without touching the reads. One
 * LoadConverters.SetLoadOutputs call writes all three outputs, and the component message reports
 * how many combinations were produced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Valdelio.Core.Loads;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Valdelio.Grasshopper.Components.Loads;

/// <summary>
/// Generates Eurocode-style combinations from a set of Valdelio load cases.
/// </summary>
public sealed class GH_EurocodeLoadCombinations : GH_ValdelioComponent
{
    /// <summary>
    /// These names also serve as the nicknames of the factor inputs, so the Greek symbols are what
    /// appears on the component.
    /// </summary>
    private const string LoadCasesParamName = "LoadCases";
    private const string GammaGSupName = "γG,sup";
    private const string GammaQName = "γQ";
    private const string XiName = "ξ";
    private const string Psi0ImposedName = "ψ0,imp";
    private const string Psi0WindName = "ψ0,w";
    private const string Psi0SnowName = "ψ0,s";
    private const string UseSixTenABName = "Use 6.10a/b";
    private const string IncludeSlsName = "Include SLS";

    private const string LoadCombinationsName = "LoadCombinations";
    private const string AlphaNumericalName = "AlphaNumerical";
    private const string EquationText3GName = "EquationText3G";

    /// <summary>
    /// Indices returned by the parameter managers during registration; SolveInstance and
    /// SetLoadOutputs address inputs and outputs through them, so they hold meaningful values only
    /// after RegisterInputParams and RegisterOutputParams have run.
    /// </summary>
    private int _forLoadCases;
    private int _forGammaGSup;
    private int _forGammaQ;
    private int _forXi;
    private int _forPsi0Imposed;
    private int _forPsi0Wind;
    private int _forPsi0Snow;
    private int _forUseSixTenAB;
    private int _forIncludeSls;
    private int _forLoadCombinations;
    private int _forAlphaNumerical;
    private int _forEquationText3G;

    public GH_EurocodeLoadCombinations()
        : base(ComponentStrings.LoadCombinationsName,
            ComponentStrings.LoadCombinationsNickname,
            ComponentStrings.LoadCombinationsDescription,
            ComponentStrings.ValdelioLoadCategory)
    {
    }

    public override Guid ComponentGuid => new(ComponentStrings.LoadCombinationsGuid);
    protected override Bitmap? Icon => ResourceBitmaps.LoadBitmap(ComponentStrings.LoadCombinationsIcon);
    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        _forLoadCases = pManager.AddGenericParameter(LoadCasesParamName, ComponentStrings.LoadCasesNickname,
            ComponentStrings.LoadCasesDescription, GH_ParamAccess.list);
        // The registered defaults (1.35, 1.50, 0.85, 0.7, 0.6, 0.5) are what SolveInstance reads
        // for an unconnected input; EurocodeOptions' own defaults survive only when GetData
        // returns false.
        _forGammaGSup = pManager.AddNumberParameter(GammaGSupName, GammaGSupName,
            "γG,sup — load factor for permanent unfavourable actions", GH_ParamAccess.item, 1.35);
        _forGammaQ = pManager.AddNumberParameter(GammaQName, GammaQName,
            "γQ — load factor for variable unfavourable actions", GH_ParamAccess.item, 1.50);
        _forXi = pManager.AddNumberParameter(XiName, XiName, "ξ — reduction factor for unfavourable permanent actions",
            GH_ParamAccess.item, 0.85);
        _forPsi0Imposed = pManager.AddNumberParameter(Psi0ImposedName, Psi0ImposedName,
            "ψ0 for imposed loads — used when breaking ties in 6.10b", GH_ParamAccess.item, 0.7);
        _forPsi0Wind = pManager.AddNumberParameter(Psi0WindName, Psi0WindName, "ψ0 for wind loads",
            GH_ParamAccess.item, 0.6);
        _forPsi0Snow = pManager.AddNumberParameter(Psi0SnowName, Psi0SnowName, "ψ0 for snow loads",
            GH_ParamAccess.item, 0.5);
        _forUseSixTenAB = pManager.AddBooleanParameter(UseSixTenABName, UseSixTenABName,
            "When true, emits both EQU (6.10a) and STR (6.10b) combinations", GH_ParamAccess.item, false);
        _forIncludeSls = pManager.AddBooleanParameter(IncludeSlsName, IncludeSlsName,
            "When true, also emits SLS combinations", GH_ParamAccess.item, false);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        _forLoadCombinations = pManager.AddGenericParameter(LoadCombinationsName, ComponentStrings.LoadCaseNickname,
            ComponentStrings.LoadCasesDescription, GH_ParamAccess.list);
        _forAlphaNumerical = pManager.AddTextParameter(AlphaNumericalName, AlphaNumericalName,
            "Alpha-numerical formula per combination", GH_ParamAccess.list);
        _forEquationText3G = pManager.AddTextParameter(EquationText3GName, EquationText3GName,
            "3G-style recorded combination text", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        var loadCaseGoos = new List<IGH_Goo>();
        _ = da.GetDataList(_forLoadCases, loadCaseGoos);
        // CollectLoadCases turns the raw goo list into LoadCase objects; an empty result stops the
        // solve with a warning, leaving every output unset and the message unchanged.
        List<LoadCase> loadCases = LoadConverters.CollectLoadCases(loadCaseGoos);
        if (loadCases.Count == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No Valdelio load cases were supplied.");
            return;
        }

        // Each factor is seeded with the current option value before GetData, so a failed read
        // leaves that option at its EurocodeOptions default rather than at zero.
        var options = new EurocodeOptions();

        double v = options.GammaGSup;
        if (da.GetData(_forGammaGSup, ref v))
        {
            options.GammaGSup = v;
        }

        v = options.GammaQ;
        if (da.GetData(_forGammaQ, ref v))
        {
            options.GammaQ = v;
        }

        v = options.Xi;
        if (da.GetData(_forXi, ref v))
        {
            options.Xi = v;
        }

        v = options.Psi0Imposed;
        if (da.GetData(_forPsi0Imposed, ref v))
        {
            options.Psi0Imposed = v;
        }

        v = options.Psi0Wind;
        if (da.GetData(_forPsi0Wind, ref v))
        {
            options.Psi0Wind = v;
        }

        v = options.Psi0Snow;
        if (da.GetData(_forPsi0Snow, ref v))
        {
            options.Psi0Snow = v;
        }

        // The flags are seeded with false rather than the option value, but they are copied into
        // options only when GetData succeeds, so a failed read still keeps the option default.
        bool b = false;
        if (da.GetData(_forUseSixTenAB, ref b))
        {
            options.UseSixTenAB = b;
        }

        b = false;
        if (da.GetData(_forIncludeSls, ref b))
        {
            options.IncludeSls = b;
        }

        // The design code and the clause reference string are fixed for this component rather than
        // taken from inputs.
        IReadOnlyList<LoadCombination> combinations = LoadCombinationGenerator.Generate(
            DesignCode.Eurocode,
            "EC0 §6.4.3.2",
            loadCases,
            options,
            includeSls: false);

        // All three outputs are written by one helper call using the stored output indices.
        LoadConverters.SetLoadOutputs(da, _forLoadCombinations, _forAlphaNumerical, _forEquationText3G,
            loadCases, combinations);

        // If Generate returns 12 combinations, the message under the component reads "12
        // combinations".
        Message = $"{combinations.Count} combinations";
    }
}
