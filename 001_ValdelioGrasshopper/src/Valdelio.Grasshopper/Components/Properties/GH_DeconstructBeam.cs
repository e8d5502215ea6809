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
    private int InputIndex;
    private int InputId;
    private int InputType;
    private int InputSection;
    private int InputMaterial;
    private int InputDescription;
    private int InputAxisPoints;
    private int InputOrientation;
    private int InputRotation;
    private int InputOffset;
    private int InputJustification;
    private int InputStartRelease;
    private int InputEndRelease;
    private int InputLevel;
    private int InputProperties;
    private int InputLoads;

    public GH_DeconstructBeam() : base("Deconstruct Beam", "dBeam", "Recover beam property from assignment.", SubCategoryName.Cat1())
    {
    }

    public override Guid ComponentGuid => new("{3de90d04-e85f-45bc-9045-f4470ecada43}");

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap("GH_DBm");

    public override GH_Exposure Exposure => GH_Exposure.octonary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        InputIndex = pManager.AddGenericParameter("Assignment", "As", "Input beam assignment", GH_ParamAccess.item);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        InputId = pManager.AddTextParameter("Id", "Id", "Assignment index", GH_ParamAccess.item);
        InputDescription = pManager.AddTextParameter("Description", "Desc", "Element description.", GH_ParamAccess.item);
        InputAxisPoints = pManager.AddCurveParameter("Axis Points", "P", "Axis points for beam", GH_ParamAccess.item);
        InputType = pManager.AddTextParameter("Type", "Type", "Property type", GH_ParamAccess.item);
        InputSection = pManager.AddGenericParameter("Section", "Se", "Beam cross section", GH_ParamAccess.item);
        InputMaterial = pManager.AddGenericParameter("Material", "Ma", "Material", GH_ParamAccess.item);
        InputOrientation = pManager.AddVectorParameter("Orientation", "Or", "Section orientation vector", GH_ParamAccess.item);
        InputRotation = pManager.AddNumberParameter("Rotation", "Ro", "Degrees of section rotation", GH_ParamAccess.item);
        InputOffset = pManager.AddVectorParameter("Offset", "Of", "Section offset", GH_ParamAccess.item);
        InputJustification = pManager.AddTextParameter("Justification", "Ju", "Justification", GH_ParamAccess.item);
        InputStartRelease = pManager.AddTextParameter("Start Releases", "rS", "Start node beam release", GH_ParamAccess.item);
        InputEndRelease = pManager.AddTextParameter("End Releases", "rE", "End node beam release", GH_ParamAccess.item);
        InputLevel = pManager.AddTextParameter("Main Level", "ML", "Main assigned level", GH_ParamAccess.item);
        InputProperties = pManager.AddGenericParameter("Properties", "Pr", "Assignment properties", GH_ParamAccess.list);
        InputLoads = pManager.AddGenericParameter("Assigned Loads", "Ld", "Loads assigned to beam.", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        GH_GeometryAssignment? ghAssignment = null;
        if (!da.GetData(InputIndex, ref ghAssignment) || ghAssignment?.Value is not CurveAssignment assignment)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Cannot data from input");
            return;
        }

        var beamProperty = assignment.Property as BeamProperty;

        da.SetData(InputId, assignment.Id);
        da.SetData(InputDescription, GetPropertyName(beamProperty));

        if (assignment.Points != null && assignment.Points.Count >= 2)
        {
            var pointsRhino = assignment.Points.Select(p => new Point3d(p.X, p.Y, p.Z)).ToList();
            da.SetData(InputAxisPoints, new PolylineCurve(pointsRhino));
        }

        if (beamProperty is not null)
        {
            da.SetData(InputType, beamProperty.Type.ToString());

            if (beamProperty.Section is not null)
            {
                da.SetData(InputSection, new GH_CrossSection(beamProperty.Section));
            }

            if (beamProperty.Material is not null)
            {
                da.SetData(InputMaterial, new GH_Material(beamProperty.Material));
            }
        }

        da.SetData(InputOrientation, new Vector3d(assignment.Orientation.X, assignment.Orientation.Y, assignment.Orientation.Z));
        da.SetData(InputRotation, assignment.RotationDegrees);
        da.SetData(InputOffset, new Vector3d(assignment.Offset.X, assignment.Offset.Y, assignment.Offset.Z));
        da.SetData(InputJustification, assignment.Justification.ToString());
        da.SetData(InputStartRelease, GetPropertyName(assignment.StartRelease));
        da.SetData(InputEndRelease, GetPropertyName(assignment.EndRelease));
        if (assignment.Properties != null && assignment.Properties.Count > 0)
        {
            var levelOnly = assignment.Properties.OfType<LevelProperties>().FirstOrDefault();
            if (levelOnly != null)
            {
                da.SetData(InputLevel, levelOnly.Level);
            }
            da.SetDataList(InputProperties, assignment.Properties.Select(p => new GH_AssignmentProperties(p)));
        }

        if (assignment.Loads != null && assignment.Loads.Count > 0)
        {
            da.SetDataList(InputLoads, assignment.Loads.Select(p => new GH_Load(p)));
        }
    }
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
    private static string GetPropertyName(BeamRelease a)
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
