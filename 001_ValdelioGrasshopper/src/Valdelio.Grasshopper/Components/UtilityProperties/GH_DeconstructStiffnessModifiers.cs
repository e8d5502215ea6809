/*
 * Unpacks a stiffness-modifier assignment-properties record into two parallel output lists, one of
 * factor keys and one of factor values.
 */
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using System.Drawing;

namespace Valdelio.Grasshopper.Components.UtilityProperties;

/// <summary>
/// Splits a <see cref="StiffnessModifierProperties"/> back into its parallel name/value lists.
/// </summary>
public sealed class GH_DeconstructStiffnessModifiers : GH_ValdelioComponent
{
    public GH_DeconstructStiffnessModifiers() : base("Deconstruct Stiffness Modifiers",
        "StiffnessModsDec",
        "Deconstruct stiffness modifiers into parallel name list and value list.",
        GROUP_UTILITY_PROPERTIES)
    { }

    public override Guid ComponentGuid => new("072CA542-2393-4F36-8050-BB199B05A23B");

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap("GH_DeconstructProperties");

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddGenericParameter("AssignmentProperties",
            "AP",
            "Assignment properties to deconstruct.",
            GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddTextParameter("Names",
            "Names",
            "Stiffness modifier keys.",
            GH_ParamAccess.list);

        pManager.AddNumberParameter("Values",
            "Values",
            "Stiffness modifier factors (parallel to Names).",
            GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        GH_AssignmentProperties? gh = null;
        // Fails for a missing input, a null wrapper or a record of any other properties type. Each
        // case sets a warning and returns before any output is written.
        if (!da.GetData(0, ref gh) || gh?.Value is not StiffnessModifierProperties stiffness)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input must be Stiffness Modifier Properties.");
            return;
        }

        // Names[i] pairs with Values[i] only because Factors enumerates Keys and Values in the
        // same order. Example: a record holding only AMINx = 0.35 gives Names [AMINx] and Values
        // [0.35]. A record built with all inputs at 1.0 gives two empty lists.
        da.SetDataList(0, stiffness.Factors.Keys);
        da.SetDataList(1, stiffness.Factors.Values);
    }
}
