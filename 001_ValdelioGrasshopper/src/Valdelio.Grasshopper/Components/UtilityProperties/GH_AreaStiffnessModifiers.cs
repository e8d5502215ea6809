/*
 * Builds an area stiffness-modifier record from ten optional numeric inputs and wraps it as
 * assignment properties on one output. The Inputs table drives both halves. RegisterInputParams
 * adds one parameter per row in table order. SolveInstance reads input i back against row i to
 * find the key under which the value is stored, so input index and table row always line up.
 */
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using System.Drawing;

namespace Valdelio.Grasshopper.Components.UtilityProperties;

/// <summary>
/// Area stiffness modifiers as an <see cref="AssignmentProperties"/> record. Every input is optional and defaults
/// to <c>1.0</c>; only factors that differ from <c>1.0</c> are stored.
/// </summary>
public sealed class GH_AreaStiffnessModifiers : GH_ValdelioComponent
{
    /// <summary>Numeric inputs; the key is the name under which a factor is stored in <see cref="StiffnessModifierProperties.Factors"/>.</summary>
    private static readonly (string Name, string NickName, string Description, string Key)[] Inputs =
    {
        ("Exx",        "AMINx",      "Axial stiffness modifier in local x.",         "AMINx"),
        ("Beyy",       "FMINy",      "Flexural stiffness modifier in local y.",      "FMINy"),
        ("Bezz",       "FMINz",      "Flexural stiffness modifier in local z.",      "FMINz"),
        ("Geyz",       "SMINyz",     "Shear stiffness modifier in local y.",         "SMINyz"),
        ("Gezy",       "SMINzy",     "Shear stiffness modifier in local z.",         "SMINzy"),
        ("Kt",         "TKM",        "Torsional stiffness modifier around local x.", "TKM"),
        ("M7",         "Modifier7",  "Stiffness modifier 7.",                        "Modifier7"),
        ("M8",         "Modifier8",  "Stiffness modifier 8.",                        "Modifier8"),
        ("Modifier9",  "Modifier9",  "Stiffness modifier 9.",                        "Modifier9"),
        ("Modifier10", "Modifier10", "Stiffness modifier 10.",                       "Modifier10")
    };

    public GH_AreaStiffnessModifiers() : base("Area Stiffness Modifiers",
        "AreaMod",
        "Create or Update area stiffness modifiers (cross-section: General).",
        GROUP_UTILITY_PROPERTIES)
    { }

    /// <summary>
    /// Grasshopper identifies the component by this value in saved definitions, so it must stay
    /// fixed.
    /// </summary>
    public override Guid ComponentGuid => new("BBC19C99-09BE-4424-9DCF-91478F7F3E28");

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap("GH_AreaStiffnessModifiers");

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        foreach ((string name, string nickName, string description, _) in Inputs)
        {
            // A default of 1.0 means an unconnected input reads as a neutral factor, which
            // SolveInstance then drops.
            int idx = pManager.AddNumberParameter(name, nickName, description, GH_ParamAccess.item, 1.0);
            pManager[idx].Optional = true;
        }
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("AssignmentProperties",
            "AP",
            "Created assignment properties containing area stiffness modifiers.",
            GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        StiffnessModifierProperties modifiers = new();

        // Example: Exx = 0.35 with every other input at 1.0 leaves Factors holding only AMINx =
        // 0.35. All inputs at 1.0 leave Factors empty.
        for (int i = 0; i < Inputs.Length; i++)
        {
            // Starts neutral, so if GetData supplies nothing the row is skipped below.
            double input = 1;
            da.GetData(i, ref input);

            // Compares against a 1e-9 tolerance rather than exact equality. A value such as
            // 1.0000000001 still counts as neutral and is not stored.
            if (Math.Abs(input - 1.0) > 1e-9)
            {
                modifiers.Factors[Inputs[i].Key] = input;
            }
        }

        da.SetData(0, new GH_AssignmentProperties(modifiers));
    }
}
