// Stand-in for Grasshopper's GH_Component with its parameter managers, parameter server and solve loop (longest-list matching over item, list and tree access).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_PreviewArgs
    {
        Rhino.Display.DisplayPipeline Display { get; }
    }

    public interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
        string Message { get; set; }
        Bitmap Icon_24x24 { get; }
    }

    public abstract class GH_Component : GH_ActiveObject, IGH_Component
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
            CreateAttributes();
        }

        public GH_ComponentParamServer Params { get; }

        public string Message { get; set; }

        /// <summary>Whether the component's geometry preview is switched off.</summary>
        public bool Hidden { get; set; }

        /// <summary>
        /// In this stub, preview capability is always false, the clipping box is empty and both
        /// draw methods do nothing. In Grasshopper the base class derives these from its output
        /// parameters and draws their geometry.
        /// </summary>
        public virtual bool IsPreviewCapable => false;

        public virtual BoundingBox ClippingBox => BoundingBox.Empty;

        public virtual void DrawViewportWires(IGH_PreviewArgs args)
        {
        }

        public virtual void DrawViewportMeshes(IGH_PreviewArgs args)
        {
        }

        public override void CreateAttributes()
        {
            m_attributes = new GH_ComponentAttributes(this);
        }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);

        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);

        protected abstract void SolveInstance(IGH_DataAccess DA);

        protected virtual void BeforeSolveInstance()
        {
        }

        protected virtual void AfterSolveInstance()
        {
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            AppendAdditionalComponentMenuItems(menu);
        }

        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
        }

        public override void ExpireDownstream()
        {
            base.ExpireDownstream();
            foreach (var output in Params.Output)
                output.ExpireDownstream();
        }

        internal override void ComputeData()
        {
            ClearRuntimeMessages();
            foreach (var output in Params.Output)
                output.ClearVolatile();

            foreach (var input in Params.Input)
                input.CollectData();

            bool missing = false;
            foreach (var input in Params.Input)
            {
                if (!input.Optional && input.VolatileData.DataCount == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + input.NickName + " failed to collect data");
                    missing = true;
                }
            }
            if (missing)
                return;

            BeforeSolveInstance();
            var matched = Params.Input.Where(p => p.Access != GH_ParamAccess.tree).ToList();
            int branchCount = Math.Max(1, matched.Count == 0 ? 1 : matched.Max(p => p.VolatileData.PathCount));
            int iteration = 0;
            for (int b = 0; b < branchCount; b++)
            {
                var master = matched.Where(p => p.VolatileData.PathCount > 0)
                                    .OrderByDescending(p => p.VolatileData.PathCount)
                                    .FirstOrDefault();
                GH_Path basePath = master == null
                    ? new GH_Path(0)
                    : master.VolatileData.Paths[Math.Min(b, master.VolatileData.PathCount - 1)];

                var branches = Params.Input.Select(p =>
                {
                    var data = p.VolatileData;
                    return data.PathCount == 0 ? new List<IGH_Goo>() : data.Branch(Math.Min(b, data.PathCount - 1));
                }).ToList();

                int count = 1;
                for (int i = 0; i < Params.Input.Count; i++)
                    if (Params.Input[i].Access == GH_ParamAccess.item)
                        count = Math.Max(count, branches[i].Count);

                for (int k = 0; k < count; k++)
                {
                    var access = new GH_DataAccess(this, branches, k, count > 1 ? basePath.AppendElement(k) : basePath, basePath, iteration++);
                    try
                    {
                        SolveInstance(access);
                    }
                    catch (Exception ex)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
                    }
                }
            }
            AfterSolveInstance();
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("Hidden", Hidden);
            writer.SetBoolean("Locked", Locked);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            bool hidden = Hidden, locked = Locked;
            if (reader.TryGetBoolean("Hidden", ref hidden)) Hidden = hidden;
            if (reader.TryGetBoolean("Locked", ref locked)) Locked = locked;
            return base.Read(reader);
        }

        /// <summary>Registers the component's inputs.</summary>
        public class GH_InputParamManager
        {
            private readonly GH_Component _owner;

            internal GH_InputParamManager(GH_Component owner)
            {
                _owner = owner;
            }

            public int ParamCount => _owner.Params.Input.Count;

            public IGH_Param this[int index] => _owner.Params.Input[index];

            public IGH_Param Param(int index) => _owner.Params.Input[index];

            /// <summary>
            /// This is private here, so only the typed methods below register inputs; the real
            /// manager also has a public AddParameter that takes any IGH_Param.
            /// </summary>
            private int Add<T>(T param, string name, string nickname, string description, GH_ParamAccess access) where T : IGH_Param
            {
                param.Name = name;
                param.NickName = nickname;
                param.Description = description;
                param.Access = access;
                _owner.Params.RegisterInputParam(param);
                return _owner.Params.Input.Count - 1;
            }

            private int Add<T>(T param, string name, string nickname, string description, GH_ParamAccess access, object defaultValue) where T : IGH_Param
            {
                int index = Add(param, name, nickname, description, access);
                param.SetPersistentData(defaultValue);
                return index;
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_GenericObject(), name, nickname, description, access);

            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Geometry(), name, nickname, description, access);

            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Colour(), name, nickname, description, access);

            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, Color @default) =>
                Add(new Param_Colour(), name, nickname, description, access, @default);

            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Curve(), name, nickname, description, access);

            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Point(), name, nickname, description, access);

            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Brep(), name, nickname, description, access);

            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Mesh(), name, nickname, description, access);

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Number(), name, nickname, description, access);

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) =>
                Add(new Param_Number(), name, nickname, description, access, @default);

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_String(), name, nickname, description, access);

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) =>
                Add(new Param_String(), name, nickname, description, access, @default);

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Boolean(), name, nickname, description, access);

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) =>
                Add(new Param_Boolean(), name, nickname, description, access, @default);

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Integer(), name, nickname, description, access);

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) =>
                Add(new Param_Integer(), name, nickname, description, access, @default);

            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Vector(), name, nickname, description, access);

            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access, Vector3d @default) =>
                Add(new Param_Vector(), name, nickname, description, access, @default);

            /// <summary>
            /// Plane inputs exist here only with a default value. The real manager also offers
            /// AddPlaneParameter without a default, as well as line, circle, arc and surface
            /// parameters that this stub does not have.
            /// </summary>
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane @default) =>
                Add(new Param_Plane(), name, nickname, description, access, @default);
        }

        /// <summary>Registers the component's outputs.</summary>
        public class GH_OutputParamManager
        {
            private readonly GH_Component _owner;

            internal GH_OutputParamManager(GH_Component owner)
            {
                _owner = owner;
            }

            public int ParamCount => _owner.Params.Output.Count;

            public IGH_Param this[int index] => _owner.Params.Output[index];

            /// <summary>
            /// The output manager here covers only the types below; the real one also adds plane
            /// and line parameters and has a general AddParameter.
            /// </summary>
            private int Add(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name;
                param.NickName = nickname;
                param.Description = description;
                param.Access = access;
                _owner.Params.RegisterOutputParam(param);
                return _owner.Params.Output.Count - 1;
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_GenericObject(), name, nickname, description, access);

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_String(), name, nickname, description, access);

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Number(), name, nickname, description, access);

            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Point(), name, nickname, description, access);

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Boolean(), name, nickname, description, access);

            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Curve(), name, nickname, description, access);

            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Brep(), name, nickname, description, access);

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Integer(), name, nickname, description, access);

            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Geometry(), name, nickname, description, access);

            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Mesh(), name, nickname, description, access);

            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Vector(), name, nickname, description, access);

            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Colour(), name, nickname, description, access);
        }
    }

    /// <summary>The inputs and outputs of one component.</summary>
    public class GH_ComponentParamServer
    {
        private readonly GH_Component _owner;

        internal GH_ComponentParamServer(GH_Component owner)
        {
            _owner = owner;
        }

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();

        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public bool RegisterInputParam(IGH_Param param) => RegisterInputParam(param, Input.Count);

        public bool RegisterInputParam(IGH_Param param, int index)
        {
            if (param == null || Input.Contains(param)) return false;
            param.AttachTo(_owner, GH_ParameterSide.Input);
            Input.Insert(Math.Max(0, Math.Min(index, Input.Count)), param);
            return true;
        }

        public bool RegisterOutputParam(IGH_Param param) => RegisterOutputParam(param, Output.Count);

        public bool RegisterOutputParam(IGH_Param param, int index)
        {
            if (param == null || Output.Contains(param)) return false;
            param.AttachTo(_owner, GH_ParameterSide.Output);
            Output.Insert(Math.Max(0, Math.Min(index, Output.Count)), param);
            return true;
        }

        public bool UnregisterInputParameter(IGH_Param param) => UnregisterInputParameter(param, true);

        public bool UnregisterInputParameter(IGH_Param param, bool isolate)
        {
            if (!Input.Remove(param)) return false;
            if (isolate) param.RemoveAllSources();
            return true;
        }

        public bool UnregisterOutputParameter(IGH_Param param) => UnregisterOutputParameter(param, true);

        public bool UnregisterOutputParameter(IGH_Param param, bool isolate)
        {
            if (!Output.Remove(param)) return false;
            if (isolate)
                foreach (var recipient in param.Recipients.ToList())
                    recipient.RemoveSource(param);
            return true;
        }

        public int IndexOfInputParam(string name) => Input.FindIndex(p => p.Name == name);

        public int IndexOfOutputParam(string name) => Output.FindIndex(p => p.Name == name);

        /// <summary>Tells the host the parameter layout changed: the component is laid out again.</summary>
        public void OnParametersChanged()
        {
            _owner.Attributes?.ExpireLayout();
        }
    }
}
