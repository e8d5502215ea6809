/*
 * Unpacks a solid assignment into Grasshopper outputs: id, description, Rhino geometry, material,
 * section, categories and the raw property list. Registration stores each parameter's returned
 * index in a field, and SolveInstance writes through those fields after checking that the input
 * wraps a SolidAssignment. The assignment's SolidProperty supplies the description, material and
 * section. Categories are gathered from the assignment's property entries, and no loads output is
 * produced.
 */
using System.Drawing;

using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;

using Grasshopper.Kernel;

using Rhino.Geometry;

using GH_IO.Serialization;

namespace Valdelio.Grasshopper.Components.Properties;

public sealed class GH_DeconstructSolid : GH_ValdelioComponent
{
    private int InputAssignment;
    private int OutputId;
    private int OutputDescription;
    private int OutputGeometry;
    private int OutputMaterial;
    private int OutputSection;
    private int OutputCategories;
    private int OutputProperties;

    public GH_DeconstructSolid() : base("Deconstruct Solid", "dSo", "Recover solid property from assignment.", SubCategoryName.ElementProperties())
    {
    }

    public override Guid ComponentGuid => new("{717c59a4-366e-48c9-9474-c009d2e38468}");

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap("GH_DSo");

    public override GH_Exposure Exposure => GH_Exposure.octonary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        InputAssignment = pManager.AddGenericParameter("Assignment", "As", "Input solid assignment from the new property system", GH_ParamAccess.item);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        OutputId = pManager.AddTextParameter("Id", "Id", "Assignment index", GH_ParamAccess.item);
        OutputDescription = pManager.AddTextParameter("Description", "Desc", "Element description.", GH_ParamAccess.item);
        OutputGeometry = pManager.AddGeometryParameter("Geometry", "G", "Geometry reference.", GH_ParamAccess.item);
        OutputMaterial = pManager.AddGenericParameter("Material", "Ma", "Material", GH_ParamAccess.item);
        OutputSection = pManager.AddGenericParameter("Section", "Se", "Section.", GH_ParamAccess.item);
        OutputCategories = pManager.AddTextParameter("Categories", "Cat", "Element property categories.", GH_ParamAccess.list);
        OutputProperties = pManager.AddGenericParameter("Properties", "Pr", "Assignment properties", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        GH_GeometryAssignment? ghAssignment = null;
        // Input that cannot be read, or that does not wrap a SolidAssignment, triggers a warning
        // and leaves every output empty.
        if (!da.GetData(InputAssignment, ref ghAssignment) || ghAssignment?.Value is not SolidAssignment assignment)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Cannot data from input");
            return;
        }

        var solidProperty = assignment.Property as SolidProperty;

        da.SetData(OutputId, assignment.Id);
        // Falls back to the assignment's own Name when the solid property is missing or has an
        // empty name.
        da.SetData(OutputDescription, string.IsNullOrEmpty(solidProperty?.Name) ? assignment.Name : solidProperty.Name);
        // Only the assignment's Geometry is converted. A null result leaves the geometry output
        // unset.
        var rhinoGeometry = Types.SolidConvert.ToRhino(assignment.Geometry);
        if (rhinoGeometry is not null)
        {
            da.SetData(OutputGeometry, rhinoGeometry);
        }

        // The null-conditional check covers both a missing solid property and a property with no
        // material; either way the output stays empty.
        if (solidProperty?.Material is not null)
        {
            da.SetData(OutputMaterial, new GH_Material(solidProperty.Material));
        }
        if (solidProperty?.Section is not null)
        {
            da.SetData(OutputSection, new GH_CrossSection(solidProperty.Section));
        }
        if (assignment.Properties != null && assignment.Properties.Count > 0)
        {
            // Category lists from every CategoriesProperties entry are concatenated in order. For
            // example, entries holding [A, B] and [C] produce [A, B, C], and an empty result
            // leaves the output unset.
            var categories = assignment.Properties.OfType<CategoriesProperties>().SelectMany(a => a.Categories).ToList();
            if (categories.Count > 0)
            {
                da.SetDataList(OutputCategories, categories);
            }
            // Every property entry is wrapped and listed, including the category entries already
            // flattened above.
            da.SetDataList(OutputProperties, assignment.Properties.Select(p => new GH_AssignmentProperties(p)));
        }
    }
}
