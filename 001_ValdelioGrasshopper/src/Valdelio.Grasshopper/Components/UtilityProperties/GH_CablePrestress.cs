/*
 * Reads one optional axial-force value and wraps it unchanged in a cable prestress
 * assignment-properties record.
 */
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using System.Drawing;

namespace Valdelio.Grasshopper.Components.UtilityProperties;

/// <summary>
/// Cable pretension as an <see cref="AssignmentProperties"/> record holding
/// <see cref="CablePrestressProperties.AxialForce"/>.
/// </summary>
public sealed class GH_CablePrestress : GH_ValdelioComponent
{
    public GH_CablePrestress() : base("Cable Prestress",
        "CablePrestress",
        "Create or Update cable prestress as assignment properties. Only members assigned as Cable are affected.",
        GROUP_UTILITY_PROPERTIES)
    { }

    public override Guid ComponentGuid => new("48A25F4A-5790-4D26-97D2-275F94C1C85E");

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap("GH_CablePrestress");

    /// <summary>
    /// quarternary places the component in the fourth section of its toolbar panel.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.quarternary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // With a default of 0.0, an unconnected input still yields a record, holding zero
        // pretension, rather than no output.
        pManager.AddNumberParameter("Nprestress",
            "AxialForce",
            "Pretension the cable is hung at. Applied as an initial equilibrium state, so self-weight adds to it rather than adding afterwards.",
            GH_ParamAccess.item,
            0.0);

        pManager[0].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("AssignmentProperties",
            "AP",
            "Created assignment properties containing cable prestress.",
            GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        // Matches the registered default, so a failed GetData gives the same zero force.
        double axialForce = 0.0;
        da.GetData(0, ref axialForce);

        // There is no range check here: zero or negative forces pass straight into AxialForce, so
        // an input of -50 is stored as -50.
        da.SetData(0, new GH_AssignmentProperties(new CablePrestressProperties
        {
            AxialForce = axialForce
        }));
    }
}
