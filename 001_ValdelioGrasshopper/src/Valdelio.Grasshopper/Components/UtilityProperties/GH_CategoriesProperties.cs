/*
 * Gathers an optional list of text tags and wraps them as a categories assignment-properties
 * record.
 */
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using System.Drawing;

namespace Valdelio.Grasshopper.Components.UtilityProperties;

/// <summary>
/// Element category tags as an <see cref="AssignmentProperties"/> record.
/// </summary>
public sealed class GH_CategoriesProperties : GH_ValdelioComponent
{
    public GH_CategoriesProperties() : base("Categories Properties",
        "CategoriesProps",
        "Create or Update categories properties as assignment properties.",
        GROUP_UTILITY_PROPERTIES)
    { }

    public override Guid ComponentGuid => new("BCD9A113-2255-4021-B27F-3C0B713A0817");

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap("GH_CategoriesProperties");

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // List access hands SolveInstance the whole list in one call instead of one item per
        // iteration.
        pManager.AddTextParameter("Categories", "Cat", "Category tags.", GH_ParamAccess.list);
        pManager[0].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("AssignmentProperties",
            "AP",
            "Created assignment properties containing categories and substitutions.",
            GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        // Starts empty, so an unconnected input produces a record with no categories rather than
        // an error.
        List<string> categories = new();
        da.GetDataList(0, categories);

        // The tags go to the CategoriesProperties constructor as gathered, in input order and with
        // duplicates kept. No trimming or filtering happens in this method.
        da.SetData(0, new GH_AssignmentProperties(new CategoriesProperties(categories)));
    }
}
