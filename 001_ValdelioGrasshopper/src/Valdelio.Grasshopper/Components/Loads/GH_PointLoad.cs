/*
 * Turns a node and optional force and moment vectors into a point load on the structural model,
 * and draws symbol geometry for it. SolveInstance reads the id and node first. It ends silently
 * when the id is missing and raises a warning when the node is missing. It then builds a load
 * property that carries both vectors, wraps it in a PointAssignment at the node's position, and
 * outputs it together with the raw vectors. It builds symbol breps from the same position and
 * vectors and previews them in the assignment's color.
 */
using System;
using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;
using Valdelio.RhinoShared;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Localization;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Components.Loads
{

    /// <summary>Point load on a node. Creates a PointAssignment with force and/or moment (3-vectors).</summary>
    public sealed class GH_PointLoad : GH_ValdelioComponent
    {
        /// <summary>
        /// Slot indices returned by the parameter managers; the registration methods must fill them
        /// before SolveInstance uses them to address each input and output.
        /// </summary>
        private int idxId, idxNode, idxForce, idxMoment, idxScale, idxSymbolSize, idxColor;
        private int outIdxGeom, outIdxForce, outIdxMoment, outIdxSymbol;

        public GH_PointLoad() : base(Strings.GH_PointLoad_CompName, StringTable.TextValue31(), Strings.GH_PointLoad_Description, StringTable.LookupString996()) { }

        public override Guid ComponentGuid => new Guid("4C0B0F2A-2F0A-4E24-B1C0-5E7A9BAA77D1");
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.LookupString999());
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            idxId = pManager.AddIntegerParameter(Strings.GH_ID_CompName, Strings.GH_ID_CompName, Strings.GH_PointLoad_LoadDescription, GH_ParamAccess.item);
            idxNode = pManager.AddGenericParameter(Strings.GH_Node_CompName, Strings.GH_Node_CompName, Strings.GH_Node_Description, GH_ParamAccess.item);
            // Force and moment default to zero vectors, so a load can carry only one of them.
            idxForce = pManager.AddVectorParameter(Strings.GH_Force_CompName, Strings.GH_Force_Nickname, Strings.GH_PointLoad_ForceDescription, GH_ParamAccess.item, Vector3d.Zero);
            idxMoment = pManager.AddVectorParameter(Strings.GH_Moment_CompName, Strings.GH_Moment_Nickname, Strings.GH_PointLoad_MomentDescription, GH_ParamAccess.item, Vector3d.Zero);
            idxScale = pManager.AddNumberParameter(Strings.GH_Scale_CompName, Strings.GH_Scale_Nickname, Strings.GH_PointLoad_ScaleDescription, GH_ParamAccess.item, 1.0);
            idxSymbolSize = pManager.AddNumberParameter(Strings.GH_SymbolSize_CompName, "Size", Strings.GH_PointLoad_SymbolSizeDescription, GH_ParamAccess.item, 0.3);
            idxColor = pManager.AddColourParameter(Strings.GH_Color_CompName, Strings.GH_Color_CompName, Strings.GH_Color_Description, GH_ParamAccess.item);
            // Color has no default value, so it is marked optional to let the component solve
            // without it.
            pManager[idxColor].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            outIdxGeom = pManager.AddGenericParameter(StringTable.TextValue31(), StringTable.CachedText486(), Strings.GH_PointLoad_LoadDescription, GH_ParamAccess.item);
            outIdxForce = pManager.AddVectorParameter(StringTable.TextValue97(), StringTable.TextValue265(), Strings.GH_PointLoad_ForceDescription, GH_ParamAccess.item);
            outIdxMoment = pManager.AddVectorParameter(StringTable.TextValue98(), StringTable.TextValue171(), Strings.GH_PointLoad_MomentDescription, GH_ParamAccess.item);
            // Symbols are a list output because the builder returns a collection of breps for one
            // load.
            outIdxSymbol = pManager.AddBrepParameter(StringTable.TextValue81(), Strings.GH_Symbol_Nickname, Strings.GH_Symbol_Description, GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            int id = 0; GH_Node gnode = null; Vector3d f = Vector3d.Zero, m = Vector3d.Zero;
            // A missing id stops the solve without any runtime message, unlike the node check
            // below.
            if (!da.GetData(idxId, ref id)) return;
            // The Value null check catches a wrapper that holds no node, which would otherwise
            // fail at the Position reads below.
            if (!da.GetData(idxNode, ref gnode) || gnode?.Value == null) { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Strings.GH_PointLoad_Warning); return; }

            // Return values are ignored here: an input that yields nothing leaves its local at the
            // initial value, which matches the registered defaults (zero vectors, 1.0, 0.3).
            double scale = 1.0, symSize = 0.3; da.GetData(idxForce, ref f); da.GetData(idxMoment, ref m); da.GetData(idxScale, ref scale); da.GetData(idxSymbolSize, ref symSize);
            // The same integer id, converted to a string, identifies both the load property and
            // the assignment.
            var asg = new PointAssignment(new LoadProperty(id.ToString(), StringTable.TextValue31())
            {
                Force = ModelConvert.ToVector3(f),
                Moment = ModelConvert.ToVector3(m)
            })
            {
                Id = id.ToString(),
                Name = StringTable.TextValue31(),
                Point = gnode.Value.Position,
                Color = ColorConvert.ToCore(ReadColor(da, idxColor))
            };

            da.SetData(outIdxGeom, new GH_GeometryAssignment(asg));
            da.SetData(outIdxForce, f);
            da.SetData(outIdxMoment, m);

            var p = gnode.Value.Position;
            // Symbols use the raw f and m, with scale and symSize passed separately rather than
            // applied to the vectors first.
            var breps = LoadSymbolBuilder.Build(new Point3d(p.X, p.Y, p.Z), f, m, scale, symSize);
            da.SetDataList(outIdxSymbol, breps);

            // The color is read back from the assignment, so the preview uses the same color that
            // was stored on the model object.
            var col = ColorConvert.ToRhinoOrDefault(asg.Color);
            foreach (var b in breps) AddPreview(b, col);
        }
    }

}
