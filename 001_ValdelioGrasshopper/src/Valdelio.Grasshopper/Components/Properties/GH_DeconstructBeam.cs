/*
 * Unpacks a beam's curve assignment into separate Grasshopper outputs: identity, description, axis
 * polyline, property type, section, material, orientation, rotation, offset, justification, end
 * releases, level, properties and loads. The registration methods store the parameter index that
 * each Add call returns in a field, and SolveInstance addresses every input and output through
 * those fields. SolveInstance reads the assignment's BeamProperty once and uses it for the
 * description, type, section and material. GetPropertyName picks the description text, and
 * ReleaseFlags turns each end release into a six-digit text code.
 */
using System.Drawing;

using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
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

public sealed class GH_DeconstructBeam : GH_ValdelioComponent
{
    /// <summary>
    /// Each field holds the index returned when its parameter was registered, so SolveInstance
    /// writes to the right slot even though outputs are registered in a different order from these
    /// declarations.
    /// </summary>
    private int InputAssignment;
    private int OutputId;
    private int OutputType;
    private int OutputSection;
    private int OutputMaterial;
    private int OutputDescription;
    private int OutputAxisPoints;
    private int OutputOrientation;
    private int OutputRotation;
    private int OutputOffset;
    private int OutputJustification;
    private int OutputStartRelease;
    private int OutputEndRelease;
    private int OutputLevel;
    private int OutputProperties;
    private int OutputLoads;

    public GH_DeconstructBeam() : base("Deconstruct Beam", "dBeam", "Recover beam property from assignment.", SubCategoryName.ElementProperties())
    {
    }

    public override Guid ComponentGuid => new("{3de90d04-e85f-45bc-9045-f4470ecada43}");

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap("GH_DBm");

    public override GH_Exposure Exposure => GH_Exposure.octonary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        InputAssignment = pManager.AddGenericParameter("Assignment", "As", "Input beam assignment", GH_ParamAccess.item);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        OutputId = pManager.AddTextParameter("Id", "Id", "Assignment index", GH_ParamAccess.item);
        OutputDescription = pManager.AddTextParameter("Description", "Desc", "Element description.", GH_ParamAccess.item);
        OutputAxisPoints = pManager.AddCurveParameter("Axis Points", "P", "Axis points for beam", GH_ParamAccess.item);
        OutputType = pManager.AddTextParameter("Type", "Type", "Property type", GH_ParamAccess.item);
        OutputSection = pManager.AddGenericParameter("Section", "Se", "Beam cross section", GH_ParamAccess.item);
        OutputMaterial = pManager.AddGenericParameter("Material", "Ma", "Material", GH_ParamAccess.item);
        OutputOrientation = pManager.AddVectorParameter("Orientation", "Or", "Section orientation vector", GH_ParamAccess.item);
        OutputRotation = pManager.AddNumberParameter("Rotation", "Ro", "Degrees of section rotation", GH_ParamAccess.item);
        OutputOffset = pManager.AddVectorParameter("Offset", "Of", "Section offset", GH_ParamAccess.item);
        OutputJustification = pManager.AddTextParameter("Justification", "Ju", "Justification", GH_ParamAccess.item);
        OutputStartRelease = pManager.AddTextParameter("Start Releases", "rS", "Start node beam release", GH_ParamAccess.item);
        OutputEndRelease = pManager.AddTextParameter("End Releases", "rE", "End node beam release", GH_ParamAccess.item);
        OutputLevel = pManager.AddTextParameter("Main Level", "ML", "Main assigned level", GH_ParamAccess.item);
        OutputProperties = pManager.AddGenericParameter("Properties", "Pr", "Assignment properties", GH_ParamAccess.list);
        OutputLoads = pManager.AddGenericParameter("Assigned Loads", "Ld", "Loads assigned to beam.", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        GH_GeometryAssignment? ghAssignment = null;
        // The input is rejected with a warning when it cannot be read, or when it wraps anything
        // other than a CurveAssignment, such as a surface assignment; every output then stays
        // empty.
        if (!da.GetData(InputAssignment, ref ghAssignment) || ghAssignment?.Value is not CurveAssignment assignment)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Cannot data from input");
            return;
        }

        // The safe cast yields null when the assignment carries some other kind of property. Type,
        // section and material are then left unset, the description becomes empty, and the
        // geometric outputs are still filled from the assignment itself.
        var beamProperty = assignment.Property as BeamProperty;

        da.SetData(OutputId, assignment.Id);
        da.SetData(OutputDescription, GetPropertyName(beamProperty));

        // A polyline needs at least two vertices, so with zero or one point the axis output is
        // left empty instead of producing a degenerate curve.
        if (assignment.Points != null && assignment.Points.Count >= 2)
        {
            var pointsRhino = assignment.Points.Select(p => new Point3d(p.X, p.Y, p.Z)).ToList();
            da.SetData(OutputAxisPoints, new PolylineCurve(pointsRhino));
        }

        if (beamProperty is not null)
        {
            da.SetData(OutputType, beamProperty.Type.ToString());

            if (beamProperty.Section is not null)
            {
                da.SetData(OutputSection, new GH_CrossSection(beamProperty.Section));
            }

            if (beamProperty.Material is not null)
            {
                da.SetData(OutputMaterial, new GH_Material(beamProperty.Material));
            }
        }

        // Orientation and offset are copied component by component into Rhino vectors and are
        // written whether or not a beam property is present.
        da.SetData(OutputOrientation, new Vector3d(assignment.Orientation.X, assignment.Orientation.Y, assignment.Orientation.Z));
        da.SetData(OutputRotation, assignment.RotationDegrees);
        da.SetData(OutputOffset, new Vector3d(assignment.Offset.X, assignment.Offset.Y, assignment.Offset.Z));
        da.SetData(OutputJustification, assignment.Justification.ToString());
        // The start and end releases use the same encoding, so both strings can be compared
        // position by position.
        da.SetData(OutputStartRelease, ReleaseFlags(assignment.StartRelease));
        da.SetData(OutputEndRelease, ReleaseFlags(assignment.EndRelease));
        if (assignment.Properties != null && assignment.Properties.Count > 0)
        {
            // Only the first LevelProperties entry supplies the main level. Any further level
            // entries still appear in the full properties list below.
            var levelOnly = assignment.Properties.OfType<LevelProperties>().FirstOrDefault();
            if (levelOnly != null)
            {
                da.SetData(OutputLevel, levelOnly.Level);
            }
            da.SetDataList(OutputProperties, assignment.Properties.Select(p => new GH_AssignmentProperties(p)));
        }

        // Loads are written only when the list is non-null and non-empty; otherwise the output
        // stays empty.
        if (assignment.Loads != null && assignment.Loads.Count > 0)
        {
            da.SetDataList(OutputLoads, assignment.Loads.Select(p => new GH_Load(p)));
        }
    }
    /// <summary>
    /// Returns the first non-empty value from this order: the property's Name, the section's
    /// Designation, then the section's StandardName. For example, with an empty Name and
    /// Designation "S1", the result is "S1". A null property or no usable value gives an empty
    /// string.
    /// </summary>
    private static string GetPropertyName(BeamProperty? a)
    {
        if (a == null)
        {
            return string.Empty;
        }
        if (!string.IsNullOrEmpty(a.Name))
        {
            return a.Name;
        }
        if (a.Section != null)
        {
            if (!string.IsNullOrEmpty(a.Section.Designation))
            {
                return a.Section.Designation;
            }
            if (!string.IsNullOrEmpty(a.Section.StandardName))
            {
                return a.Section.StandardName;
            }
        }
        return string.Empty;
    }
    /// <summary>
    /// Encodes the six release flags in the fixed order Tx, Ty, Tz, Rx, Ry, Rz, writing "1" for
    /// true and "0" for false. For example, if only Ry and Rz are true, the result is
    /// "0,0,0,0,1,1".
    /// </summary>
    private static string ReleaseFlags(BeamRelease a)
    {
        var activeFlags = new[] {
            a.Tx,
            a.Ty,
            a.Tz,
            a.Rx,
            a.Ry,
            a.Rz,
        };

        return string.Join(",", activeFlags.Select(flag => flag ? "1" : "0"));
    }
}
