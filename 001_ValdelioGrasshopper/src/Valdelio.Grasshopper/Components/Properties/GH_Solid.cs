/*
 * Grasshopper component that reads an id, a name, a geometry, an optional material, optional
 * assignment properties and an optional colour, and outputs one solid assignment that wraps a new
 * solid property. The registration methods store each parameter's index in fields, and
 * SolveInstance uses those fields to read inputs, so registration must run before solving. Meshes
 * become MeshGeometry with their triangle and quad faces. Breps and surfaces (surfaces are turned
 * into breps) are serialized to a binary chunk and stored as BrepGeometry. Missing or
 * unconvertible geometry ends the solve with a warning and no output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;
using Rhino.Geometry;
using GeoBrep = Rhino.Geometry.Brep;
using GeoMesh = Rhino.Geometry.Mesh;

namespace Valdelio.Grasshopper.Components.Properties;

/// <summary>
/// Grasshopper component that represents a solid property.
/// </summary>
public sealed class GH_Solid : GH_ValdelioComponent
{
    /// <summary>
    /// Positions returned by the parameter managers at registration; SolveInstance reads and writes
    /// data only through these.
    /// </summary>
    int m_iIdParameterIndex;
    int m_iNameParameterIndex;
    int m_iGeometryParameterIndex;
    int m_iMaterialParameterIndex;
    int m_iAssignmentPropertyParameterIndex;
    int m_iColorParameterIndex;
    int m_iResultIndex;

    /// <summary>
    /// Creates a new instance of the <see cref="GH_Solid"/> component.
    /// </summary>
    public GH_Solid()
        : base(StringTable.CachedText508(), StringTable.CachedText508(), StringTable.LookupString736(), StringTable.CachedText456())
    {
    }

    /// <inheritdoc/>
    public override Guid ComponentGuid => new(StringTable.LookupString737());

    /// <inheritdoc/>
    protected override System.Drawing.Bitmap Icon =>
        ResourceBitmaps.LoadBitmap(StringTable.LookupString738()) ?? ResourceBitmaps.LoadBitmap(StringTable.LookupString739());

    /// <inheritdoc/>
    public override GH_Exposure Exposure => GH_Exposure.primary;

    /// <inheritdoc/>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        m_iIdParameterIndex = pManager.AddTextParameter(
            StringTable.TextValue96(),
            StringTable.TextValue96(),
            StringTable.CachedText461(),
            GH_ParamAccess.item,
            StringTable.TextValue62());

        m_iNameParameterIndex = pManager.AddTextParameter(
            StringTable.LookupString740(),
            StringTable.TextValue237(),
            StringTable.CachedText462(),
            GH_ParamAccess.item,
            StringTable.CachedText508());

        m_iGeometryParameterIndex = pManager.AddGeometryParameter(
            StringTable.TextValue81(),
            StringTable.CachedText496(),
            StringTable.LookupString741(),
            GH_ParamAccess.item);

        m_iMaterialParameterIndex = pManager.AddGenericParameter(
            StringTable.TextValue48(),
            StringTable.CachedText466(),
            StringTable.LookupString742(),
            GH_ParamAccess.item);

        m_iAssignmentPropertyParameterIndex = pManager.AddGenericParameter(
            StringTable.TextValue290(),
            StringTable.TextValue291(),
            StringTable.CachedText485(),
            GH_ParamAccess.list);

        m_iColorParameterIndex = pManager.AddColourParameter(
            StringTable.LookupString743(),
            StringTable.LookupString744(),
            StringTable.LookupString745(),
            GH_ParamAccess.item);

        // Only the id, material, assignment properties and colour are optional, so a missing name
        // or geometry input is treated as required by Grasshopper.
        pManager[m_iIdParameterIndex].Optional = true;
        pManager[m_iMaterialParameterIndex].Optional = true;
        pManager[m_iAssignmentPropertyParameterIndex].Optional = true;
        pManager[m_iColorParameterIndex].Optional = true;
    }

    /// <inheritdoc/>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        m_iResultIndex = pManager.AddGenericParameter(
            StringTable.CachedText508(),
            StringTable.CachedText508(),
            StringTable.LookupString746(),
            GH_ParamAccess.item);
    }

    /// <inheritdoc/>
    protected override void SolveInstance(IGH_DataAccess da)
    {
        // The GetData results below are ignored, so these defaults remain when nothing is
        // supplied.
        string id = string.Empty;
        string name = StringTable.CachedText508();

        da.GetData(m_iIdParameterIndex, ref id);
        da.GetData(m_iNameParameterIndex, ref name);

        // A null, empty or whitespace-only name falls back to the same default string used for the
        // name input, and both property and assignment receive it.
        string effectiveName = string.IsNullOrWhiteSpace(name) ? StringTable.CachedText508() : name;

        // Geometry input
        IGH_GeometricGoo? geometricGoo = null;
        // A failed read and a null item are handled alike, and both stop before any output is set.
        if (!da.GetData(m_iGeometryParameterIndex, ref geometricGoo) || geometricGoo is null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.LookupString747());
            return;
        }

        // Geometry that is neither a mesh, a brep nor a surface fails here.
        if (!TryConvertToSolidGeometry(geometricGoo, out SolidGeometry? solidGeometry))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.LookupString748());
            return;
        }

        // Material input
        GH_Material? materialGoo = null;
        da.GetData(m_iMaterialParameterIndex, ref materialGoo);

        // Assignment properties input
        List<GH_AssignmentProperties> assignmentPropertiesGoo = new();
        da.GetDataList(m_iAssignmentPropertyParameterIndex, assignmentPropertiesGoo);

        // Entries that are null or carry a null Value are dropped, so with nothing connected the
        // list is empty rather than null.
        List<AssignmentProperties> assignmentProperties = assignmentPropertiesGoo
            .Where(x => x?.Value is not null)
            .Select(x => x.Value)
            .ToList();

        // Build the property and assignment in Core
        SolidProperty property = new(id ?? string.Empty, effectiveName)
        {
            Material = materialGoo?.Value,
        };

        // The assignment repeats the property's id and name, and `id ?? string.Empty` keeps both
        // non-null even if the id read produced null.
        SolidAssignment assignment = new(property)
        {
            Id = id ?? string.Empty,
            Name = effectiveName,
            Geometry = solidGeometry,
            Properties = assignmentProperties,
            Color = ReadColor(da, m_iColorParameterIndex).ToCore(),
        };

        // Preview of the input geometry
        AddPreview(GH_Convert.ToGeometryBase(geometricGoo), assignment.Color.ToRhinoOrDefault());

        // Output
        da.SetData(m_iResultIndex, new GH_GeometryAssignment(assignment));
    }

    static bool TryConvertToSolidGeometry(IGH_GeometricGoo goo, out SolidGeometry? solidGeometry)
    {
        solidGeometry = null;

        // Returns null when the goo holds no convertible geometry, which makes the conversion
        // fail.
        GeometryBase? geometryBase = GH_Convert.ToGeometryBase(goo);
        if (geometryBase is null)
        {
            return false;
        }

        // Meshes are tested first and always succeed.
        if (geometryBase is GeoMesh mesh)
        {
            solidGeometry = ConvertMesh(mesh);
            return true;
        }

        // A brep is used directly, and a surface is turned into a brep with ToBrep; other geometry
        // such as curves or points leaves brep null and returns false.
        GeoBrep? brep = geometryBase as GeoBrep ?? (geometryBase as Surface)?.ToBrep();
        if (brep is not null)
        {
            solidGeometry = new BrepGeometry(SerializeBrep(brep), StringTable.TextValue64());
            return true;
        }

        return false;
    }

    /// <summary>
    /// Converts a Rhino mesh into the Valdelio <see cref="MeshGeometry"/> type.
    /// Quads and triangles are preserved.
    /// </summary>
    static MeshGeometry ConvertMesh(GeoMesh mesh)
    {
        // The Select is passed to MeshGeometry unevaluated, and each Rhino point maps to one core
        // vector with the same X, Y and Z.
        var vertices = mesh.Vertices.ToPoint3dArray()
                           .Select(p => new Valdelio.Core.Geometry.Vector3(p.X, p.Y, p.Z));

        // Capacity equals the face count because each face adds exactly one element, so element i
        // matches mesh face i.
        List<IReadOnlyList<int>> elements = new(mesh.Faces.Count);
        foreach (MeshFace face in mesh.Faces)
        {
            // A quad keeps its four vertex indices in A, B, C, D order; a triangle keeps only A, B
            // and C, so a face with indices 0, 1, 2 becomes [0, 1, 2].
            if (face.IsQuad)
            {
                elements.Add(new[] { face.A, face.B, face.C, face.D });
            }
            else
            {
                elements.Add(new[] { face.A, face.B, face.C });
            }
        }

        return new MeshGeometry(vertices, elements, null);
    }

    /// <summary>
    /// Serializes a Rhino B-rep into Grasshopper's loose-chunk byte format.
    /// </summary>
    static byte[] SerializeBrep(GeoBrep brep)
    {
        // The brep is wrapped in GH_Brep so it writes itself into the chunk, and the chunk is then
        // serialized to bytes for BrepGeometry.
        GH_LooseChunk chunk = new(StringTable.TextValue63());
        new GH_Brep(brep).Write(chunk);
        return chunk.Serialize_Binary();
    }
}
