/*
 * Collects two buckling length factors and three buckling lengths from optional numeric inputs and
 * emits them as one buckling assignment-properties record. Inputs are registered at fixed indices
 * 0 to 4, and SolveInstance reads them back by those same indices. Adding or reordering a
 * parameter therefore means updating both methods and the Optional loop.
 */
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using System.Drawing;

namespace Valdelio.Grasshopper.Components.UtilityProperties;

/// <summary>
/// Buckling properties as an <see cref="AssignmentProperties"/> record: buckling length factors about local
/// y (<see cref="BucklingProperties.FactorY"/>) and local z (<see cref="BucklingProperties.FactorZ"/>), buckling
/// lengths about both axes, and the lateral-torsional buckling length
/// (<see cref="BucklingProperties.LengthLateralTorsional"/>). Negative lengths are clamped to zero.
/// </summary>
public sealed class GH_BucklingProperties : GH_ValdelioComponent
{
    public GH_BucklingProperties() : base("Buckling Properties",
        "BucklingProps",
        "Create or Update buckling/load-bearing properties as assignment properties.",
        GROUP_UTILITY_PROPERTIES)
    { }

    /// <summary>
    /// Grasshopper uses this value to identify the component in saved definitions, so it must not
    /// change.
    /// </summary>
    public override Guid ComponentGuid => new("AA707468-7FC1-424A-A5CC-682637CA4CDA");

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap("GH_BucklingProperties");

    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // Indices follow registration order: βy is 0, βz is 1, Lby is 2, Lbz is 3 and Lltb is 4.
        pManager.AddNumberParameter("βy",
            "BetaY",
            "Buckling length factor (about local y-axis). Only used by members of type Column, which leave it unset resolve to 1.",
            GH_ParamAccess.item,
            1.0);

        pManager.AddNumberParameter("βz",
            "BetaZ",
            "Buckling length factor (about local z-axis). Only used by members of type Column, which leave it unset resolve to 1.",
            GH_ParamAccess.item,
            1.0);

        pManager.AddNumberParameter("Lby",
            "LengthY",
            "Buckling length for buckling about local y-axis.",
            GH_ParamAccess.item,
            0.0);

        pManager.AddNumberParameter("Lbz",
            "LengthZ",
            "Buckling length for buckling about local z-axis.",
            GH_ParamAccess.item,
            0.0);

        pManager.AddNumberParameter("Lltb",
            "LengthLateralTorsional",
            "Buckling length for lateral-torsional buckling.",
            GH_ParamAccess.item,
            0.0);

        // The bound 5 equals the number of parameters added above. A new input needs this count
        // raised before it becomes optional.
        for (int i = 0; i < 5; i++)
        {
            pManager[i].Optional = true;
        }
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("AssignmentProperties",
            "AP",
            "Created assignment properties containing buckling effective lengths and factors.",
            GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        // Locals start at the same defaults as the registered parameters, so a failed GetData
        // yields the same values as an unconnected input.
        double factorY = 1.0;
        double factorZ = 1.0;
        double lengthY = 0.0;
        double lengthZ = 0.0;
        double lengthLateralTorsional = 0.0;

        da.GetData(0, ref factorY);
        da.GetData(1, ref factorZ);
        da.GetData(2, ref lengthY);
        da.GetData(3, ref lengthZ);
        da.GetData(4, ref lengthLateralTorsional);

        // Only the three lengths go through Math.Max, and the factors are stored as received. For
        // example, βy = -1 stays -1, Lby = -2.5 becomes 0.0 and Lbz = 3.2 stays 3.2.
        da.SetData(0, new GH_AssignmentProperties(new BucklingProperties
        {
            FactorY = factorY,
            FactorZ = factorZ,
            LengthY = Math.Max(0.0, lengthY),
            LengthZ = Math.Max(0.0, lengthZ),
            LengthLateralTorsional = Math.Max(0.0, lengthLateralTorsional)
        }));
    }
}
