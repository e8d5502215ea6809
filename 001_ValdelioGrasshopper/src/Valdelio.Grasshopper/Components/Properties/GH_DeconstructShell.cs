/*
 * Unpacks a shell's surface assignment into Grasshopper outputs: id, description, Rhino geometry,
 * property type, material, thicknesses, main level, properties and loads. Registration stores each
 * parameter's returned index in a field, and SolveInstance uses those fields to read the single
 * input and write the outputs. SolveInstance reads the ShellProperty once, and outputs that depend
 * on it stay empty when the assignment holds another kind of property. Geometry conversion works
 * from the whole assignment, not from the property.
 */
using System.Drawing;

using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Valdelio.RhinoShared;

using Grasshopper.Kernel;

using Rhino.Geometry;

using GH_IO.Serialization;

namespace Valdelio.Grasshopper.Components.Properties;

public sealed class GH_DeconstructShell : GH_ValdelioComponent
{
    private int InputAssignment;
    private int OutputId;
    private int OutputDescription;
    private int OutputGeometry;
    private int OutputType;
    private int OutputMaterial;
    private int OutputThickness;
    private int OutputLevel;
    private int OutputProperties;
    private int OutputLoads;

    public GH_DeconstructShell() : base("Deconstruct Shell", "dSh", "Recover shell property from assignment.", SubCategoryName.ElementProperties())
    {
    }

    public override Guid ComponentGuid => new("{0877fd8f-d7ef-4907-964a-7e13125f8c73}");

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap("GH_DSh");

    public override GH_Exposure Exposure => GH_Exposure.octonary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        InputAssignment = pManager.AddGenericParameter("Assignment", "As", "Input shell assignment", GH_ParamAccess.item);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        OutputId = pManager.AddTextParameter("Id", "Id", "Assignment index", GH_ParamAccess.item);
        OutputDescription = pManager.AddTextParameter("Description", "Desc", "Element description.", GH_ParamAccess.item);
        OutputGeometry = pManager.AddGeometryParameter("Geometry", "G", "Geometry reference.", GH_ParamAccess.item);
        OutputType = pManager.AddTextParameter("Type", "Type", "Property type", GH_ParamAccess.item);
        OutputMaterial = pManager.AddGenericParameter("Material", "Ma", "Material", GH_ParamAccess.item);
        // Thickness is registered as a list output, so a property can expose several thickness
        // values in one solve.
        OutputThickness = pManager.AddNumberParameter("Thickness", "Th", "Element thickness", GH_ParamAccess.list);
        OutputLevel = pManager.AddTextParameter("Main Level", "ML", "Main assigned level", GH_ParamAccess.item);
        OutputProperties = pManager.AddGenericParameter("Properties", "Pr", "Assignment properties", GH_ParamAccess.list);
        OutputLoads = pManager.AddGenericParameter("Assigned Loads", "Ld", "Loads assigned to beam.", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        GH_GeometryAssignment? ghAssignment = null;
        // A missing input, or a value that does not wrap a SurfaceAssignment, produces a warning
        // and leaves every output empty.
        if (!da.GetData(InputAssignment, ref ghAssignment) || ghAssignment?.Value is not SurfaceAssignment assignment)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Cannot data from input");
            return;
        }

        var shellProperty = assignment.Property as ShellProperty;

        da.SetData(OutputId, assignment.Id);
        // The description is the shell property's name or an empty string. Unlike the solid
        // component, there is no fallback to the assignment's own name.
        da.SetData(OutputDescription, string.IsNullOrEmpty(shellProperty?.Name) ? string.Empty : shellProperty.Name);
        // The conversion receives the whole assignment; a null result leaves the geometry output
        // empty rather than writing null.
        var rhinoGeometry = ShellGeometry.ToRhino(assignment);
        if (rhinoGeometry is not null)
        {
            da.SetData(OutputGeometry, rhinoGeometry);
        }

        // Type, material and thicknesses all come from the shell property, so a missing or
        // non-shell property leaves all three unset.
        if (shellProperty is not null)
        {
            da.SetData(OutputType, shellProperty.Type.ToString());

            if (shellProperty.Material is not null)
            {
                da.SetData(OutputMaterial, new GH_Material(shellProperty.Material));
            }

            // The thickness values are passed through as a list, in the order the property stores
            // them.
            da.SetDataList(OutputThickness, shellProperty.Thicknesses);
        }
        if (assignment.Properties != null && assignment.Properties.Count > 0)
        {
            // Only the first LevelProperties entry gives the main level; the full property list is
            // still written next.
            var levelOnly = assignment.Properties.OfType<LevelProperties>().FirstOrDefault();
            if (levelOnly != null)
            {
                da.SetData(OutputLevel, levelOnly.Level);
            }
            da.SetDataList(OutputProperties, assignment.Properties.Select(p => new GH_AssignmentProperties(p)));
        }

        // Loads are written only when the assignment has at least one; otherwise the output stays
        // empty.
        if (assignment.Loads != null && assignment.Loads.Count > 0)
        {
            da.SetDataList(OutputLoads, assignment.Loads.Select(p => new GH_Load(p)));
        }
    }
}
