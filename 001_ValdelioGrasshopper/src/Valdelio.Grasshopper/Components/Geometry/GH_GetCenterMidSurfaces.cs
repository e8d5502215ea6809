/*
 * Two Grasshopper components that take a list of geometry and return mid-surfaces, either as breps
 * or as meshes, with a thickness value and a label for each extracted plate. Both register the
 * same inputs: a geometry list, an optional tolerance that defaults to 1.0 and an optional max
 * distance that defaults to 2000.0. All input reading and processing is handed to
 * MidSurfaceExtractor.ExtractMidSurfaces, and the two components differ only in the output kind
 * they request and the geometry type they publish. The index fields filled in during registration
 * are what SolveInstance later passes to the extractor, so registration has to run before solving.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Localization;

namespace Valdelio.Grasshopper.Components.Geometry
{
    /// <summary>
    /// Brep-output variant. It differs from GH_GetCenterMeshes only in the requested output kind,
    /// the output parameter type and the cast applied before publishing.
    /// </summary>
    public sealed class GH_GetCenterSurfaces : GH_ValdelioComponent
    {
        public GH_GetCenterSurfaces()
            : base(StringTable.CenterSurfacesName(),
                StringTable.CenterSurfacesNickname(),
                StringTable.CenterSurfacesDescription(),
                StringTable.DataSubcategory())
        {
        }
        public override Guid ComponentGuid => new Guid(StringTable.CenterSurfacesGuid());
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.CenterSurfacesIcon());
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        /// <summary>
        /// These hold the parameter indices returned by the manager during registration.
        /// SolveInstance reads and writes data through them, so they are only meaningful after
        /// RegisterInputParams and RegisterOutputParams have run.
        /// </summary>
        int inpGeometry;
        int inpTolerance;
        int inpMaxDistance;
        int outMidSurfaces;
        int outThickness;
        int outAssignment;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            inpGeometry = pManager.AddGeometryParameter(StringTable.TextValue81(), StringTable.CachedText496(), StringTable.CenterSurfacesGeometryDescription(), GH_ParamAccess.list);
            // The extractor repeats these defaults (1.0 and 2000.0) in its own locals. It also
            // replaces a non-positive tolerance with 1.0 and clamps a negative max distance to 0.
            inpTolerance = pManager.AddNumberParameter(StringTable.ToleranceName(), StringTable.CachedText401(), StringTable.ToleranceDescription(), GH_ParamAccess.item, 1.0);
            inpMaxDistance = pManager.AddNumberParameter(StringTable.MaxDistanceName(), StringTable.TextValue171(), StringTable.MaxDistanceDescription(), GH_ParamAccess.item, 2000.0);
            pManager[inpTolerance].Optional = true;
            pManager[inpMaxDistance].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
             outMidSurfaces = pManager.AddBrepParameter(StringTable.CenterSurfacesOutputName(), StringTable.CachedText612(), StringTable.CenterSurfacesOutputDescription(), GH_ParamAccess.list);
             outThickness = pManager.AddNumberParameter(StringTable.CachedText533(), StringTable.CachedText401(), StringTable.CenterSurfacesThicknessDescription(), GH_ParamAccess.list);
             outAssignment = pManager.AddTextParameter(StringTable.AssignmentName(), StringTable.AssignmentNickname(), StringTable.AssignmentDescription(), GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // If the guard does not report the feature as available, the method returns before
            // setting any output.
            if (!PreviewGuard.EnsureAvailable(this))
            {
                return;
            }

            // The extractor reads the inputs itself through da and sets the error message and the
            // Message text. It returns three lists of equal length, with one entry per extracted
            // plate rather than one per input item.
            MidSurfaceExtractor.ExtractMidSurfaces(this, da, inpGeometry, inpTolerance, inpMaxDistance, MeshMidSurface.Output.Brep,
                out List<GeometryBase> midSurfaces, out List<double> thickness, out List<string> assignments);

            // Cast<Brep> throws if any returned geometry is not a Brep, so this depends on the
            // extractor honouring Output.Brep.
            da.SetDataList(outMidSurfaces, midSurfaces.Cast<Brep>());
            da.SetDataList(outThickness, thickness);
            da.SetDataList(outAssignment, assignments);
        }
    }

    /// <summary>
    /// Mesh counterpart of GH_GetCenterSurfaces: it has the same inputs and makes the same
    /// extractor call, but requests MeshMidSurface.Output.Mesh and publishes a mesh list.
    /// </summary>
    public sealed class GH_GetCenterMeshes : GH_ValdelioComponent
    {
        public GH_GetCenterMeshes()
            : base(StringTable.CenterMeshesName(),
                StringTable.CenterMeshesNickname(),
                StringTable.CenterMeshesDescription(),
                StringTable.DataSubcategory())
        {
        }
        public override Guid ComponentGuid => new Guid(StringTable.CenterMeshesGuid());
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.CenterMeshesIcon());
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        int inpGeometry;
        int inpTolerance;
        int inpMaxDistance;
        int outMidSurfaces;
        int outThickness;
        int outAssignment;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            inpGeometry = pManager.AddGeometryParameter(StringTable.TextValue81(), StringTable.CachedText496(), StringTable.CenterMeshesGeometryDescription(), GH_ParamAccess.list);
            inpTolerance = pManager.AddNumberParameter(StringTable.ToleranceName(), StringTable.CachedText401(), StringTable.ToleranceDescription(), GH_ParamAccess.item, 1.0);
            inpMaxDistance = pManager.AddNumberParameter(StringTable.MaxDistanceName(), StringTable.TextValue171(), StringTable.MaxDistanceDescription(), GH_ParamAccess.item, 2000.0);
            pManager[inpTolerance].Optional = true;
            pManager[inpMaxDistance].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            outMidSurfaces = pManager.AddMeshParameter(StringTable.CenterMeshesOutputName(), StringTable.TextValue171(), StringTable.CenterMeshesOutputDescription(), GH_ParamAccess.list);
            outThickness = pManager.AddNumberParameter(StringTable.CachedText533(), StringTable.CachedText401(), StringTable.CenterMeshesThicknessDescription(), GH_ParamAccess.list);
            outAssignment = pManager.AddTextParameter(StringTable.AssignmentName(), StringTable.AssignmentNickname(), StringTable.AssignmentDescription(), GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            if (!PreviewGuard.EnsureAvailable(this))
            {
                return;
            }

            MidSurfaceExtractor.ExtractMidSurfaces(this, da, inpGeometry, inpTolerance, inpMaxDistance, MeshMidSurface.Output.Mesh,
                out List<GeometryBase> midSurfaces, out List<double> thickness, out List<string> assignments);

            // The contract is the same as in the brep component: plates with null geometry have
            // already been dropped, so the three lists line up index by index, and Cast<Mesh>
            // requires every item to be a Mesh.
            da.SetDataList(outMidSurfaces, midSurfaces.Cast<Mesh>());
            da.SetDataList(outThickness, thickness);
            da.SetDataList(outAssignment, assignments);
        }
    }
}
