/*
 * Reads crane capacity, per-wheel load, wheel count and a classification label from four optional
 * inputs and wraps them in one crane assignment-properties record. Parameter indices 0 to 3 are
 * shared by registration, the Optional loop and the GetData calls in SolveInstance, so all three
 * must change together.
 */
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using System.Drawing;

namespace Valdelio.Grasshopper.Components.UtilityProperties;

/// <summary>
/// Crane definition as an <see cref="AssignmentProperties"/> record: lifting <see cref="CranageProperties.Capacity">capacity</see>,
/// per-wheel <see cref="CranageProperties.WheelLoad">wheel load</see>, <see cref="CranageProperties.Wheels">wheel count</see>, and a
/// <see cref="CranageProperties.Classification">classification</see> label.
/// </summary>
public sealed class GH_CranageProperties : GH_ValdelioComponent
{
    public GH_CranageProperties() : base("Crane Properties",
        "CraneProps",
        "Create or Update crane properties (capacity, wheel load, wheel count, classification).",
        GROUP_UTILITY_PROPERTIES)
    { }

    public override Guid ComponentGuid => new("26DC0058-05FD-4ACE-BC75-EC4AC8386E7D");

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap("GH_CranageProperties");

    /// <summary>
    /// hidden keeps the component off the toolbar panels, though it can still be placed through
    /// search.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddNumberParameter("Q",
            "Capacity",
            "Lifting capacity.",
            GH_ParamAccess.item,
            0.0);

        pManager.AddNumberParameter("F",
            "WheelLoad",
            "Load per wheel.",
            GH_ParamAccess.item,
            0.0);

        pManager.AddIntegerParameter("n",
            "Wheels",
            "Number of wheels.",
            GH_ParamAccess.item,
            0);

        // The default label comes from Cranage.UNDEFINED_CLASSIFICATION, so an unconnected input
        // carries that label rather than an empty string.
        pManager.AddTextParameter("ClassType",
            "ClassType",
            "Crane classification.",
            GH_ParamAccess.item,
            Cranage.UNDEFINED_CLASSIFICATION);

        for (int i = 0; i < 4; i++)
        {
            pManager[i].Optional = true;
        }
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("AssignmentProperties",
            "AP",
            "Created assignment properties containing crane definition.",
            GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        double capacity = 0.0;
        double wheelLoad = 0.0;
        int wheels = 0;
        // string.Empty survives only when GetData supplies no value, and it differs from the
        // registered default.
        string classification = string.Empty;

        da.GetData(0, ref capacity);
        da.GetData(1, ref wheelLoad);
        da.GetData(2, ref wheels);
        da.GetData(3, ref classification);

        // Values are stored without checks, so a wheel count of -2 or a capacity of 0 passes
        // through unchanged. The ?? operator turns a null label into an empty string.
        da.SetData(0, new GH_AssignmentProperties(new CranageProperties
        {
            Capacity = capacity,
            WheelLoad = wheelLoad,
            Wheels = wheels,
            Classification = classification ?? string.Empty
        }));
    }
}
