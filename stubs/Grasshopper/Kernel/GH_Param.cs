// Stand-in for Grasshopper's parameters (IGH_Param, GH_Param<T>, the Param_* types): persistent data, wired sources, and volatile data cast into the parameter's type.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Models parameters that hold goo in a GH_Structure: persistent data set by SetPersistentData,
    /// wired sources whose source and recipient lists AddSource and RemoveSource keep in step on
    /// both sides, and volatile data that CollectData rebuilds from the sources' volatile data or,
    /// with no sources, from persistent data. Each incoming value goes through Convert, which casts
    /// it into the parameter's goo type; a failed cast is reported as a runtime error and the item
    /// is dropped. Expiry spreads to the owning component for inputs and to every recipient.
    /// </summary>
    public enum GH_ParamAccess
    {
        item,
        list,
        tree
    }

    public enum GH_ParameterSide
    {
        Input,
        Output
    }

    public interface IGH_Param : IGH_ActiveObject
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        GH_ParameterSide Kind { get; }
        GH_Component OwnerComponent { get; }
        string TypeName { get; }
        int SourceCount { get; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        IGH_Structure VolatileData { get; }
        void AddSource(IGH_Param source);
        void RemoveSource(IGH_Param source);
        void RemoveAllSources();
        void SetPersistentData(params object[] values);
        void AttachTo(GH_Component owner, GH_ParameterSide side);
        void CollectData();
        void ClearVolatile();
        void AddVolatile(GH_Path path, object data);
        void ExpireDownstream();
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param where T : class, IGH_Goo
    {
        private readonly List<IGH_Param> _sources = new List<IGH_Param>();
        private readonly List<IGH_Param> _recipients = new List<IGH_Param>();

        protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subCategory)
        {
            Access = access;
        }

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        /// <summary>
        /// Until AttachTo sets a side, a free-standing parameter reports Input here, whereas
        /// Grasshopper's own parameters report a separate floating kind.
        /// </summary>
        public GH_ParameterSide Kind { get; private set; } = GH_ParameterSide.Input;
        public GH_Component OwnerComponent { get; private set; }

        public virtual string TypeName => typeof(T).Name.StartsWith("GH_") ? typeof(T).Name.Substring(3) : typeof(T).Name;

        /// <summary>
        /// Every parameter holds persistent data in this stub, whereas in Grasshopper only
        /// persistent parameters (GH_PersistentParam) carry it and SetPersistentData.
        /// </summary>
        public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();
        public GH_Structure<T> VolatileData { get; } = new GH_Structure<T>();
        IGH_Structure IGH_Param.VolatileData => VolatileData;

        public int SourceCount => _sources.Count;
        public IList<IGH_Param> Sources => _sources;
        public IList<IGH_Param> Recipients => _recipients;

        public override void CreateAttributes()
        {
            m_attributes = new GH_FloatingParamAttributes(this);
        }

        public void AttachTo(GH_Component owner, GH_ParameterSide side)
        {
            OwnerComponent = owner;
            Kind = side;
            m_attributes = new GH_LinkedParamAttributes(this, owner);
        }

        public void AddSource(IGH_Param source)
        {
            if (source == null || source == this || _sources.Contains(source)) return;
            _sources.Add(source);
            if (!source.Recipients.Contains(this)) source.Recipients.Add(this);
            ExpireDownstream();
        }

        public void RemoveSource(IGH_Param source)
        {
            if (_sources.Remove(source))
            {
                source.Recipients.Remove(this);
                ExpireDownstream();
            }
        }

        public void RemoveAllSources()
        {
            foreach (var source in _sources.ToList())
                RemoveSource(source);
        }

        public void SetPersistentData(params object[] values)
        {
            PersistentData.Clear();
            var path = new GH_Path(0);
            foreach (var value in values ?? new object[] { null })
            {
                var item = Convert(value, out _);
                if (item != null) PersistentData.Append(item, path);
            }
        }

        /// <summary>Gathers the data this parameter holds for a solution: its sources' data, or else its persistent data.</summary>
        public void CollectData()
        {
            VolatileData.Clear();
            if (_sources.Count == 0)
            {
                foreach (var path in PersistentData.Paths)
                    foreach (var item in PersistentData.get_Branch(path))
                        VolatileData.Append(item, path);
                return;
            }

            foreach (var source in _sources)
            {
                var data = source.VolatileData;
                foreach (var path in data.Paths)
                {
                    VolatileData.EnsurePath(path);
                    foreach (var goo in data.Branch(path))
                    {
                        if (goo == null) { VolatileData.Append(null, path); continue; }
                        var item = Convert(goo, out string error);
                        if (item == null)
                        {
                            ReportConversion(error);
                            continue;
                        }
                        VolatileData.Append(item, path);
                    }
                }
            }
        }

        public void ClearVolatile() => VolatileData.Clear();

        public void AddVolatile(GH_Path path, object data)
        {
            if (data == null)
            {
                VolatileData.Append(null, path);
                return;
            }
            var item = Convert(data, out string error);
            if (item == null)
            {
                ReportConversion(error);
                return;
            }
            VolatileData.Append(item, path);
        }

        private void ReportConversion(string error)
        {
            if (OwnerComponent != null)
                OwnerComponent.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
            else
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
        }

        /// <summary>Casts any value into this parameter's goo type; null when it cannot.</summary>
        protected virtual T Convert(object data, out string error)
        {
            error = null;
            if (data is T same) return same;
            var goo = data as IGH_Goo ?? GH_Convert.ToGoo(data);
            if (goo is T wrapped) return wrapped;
            if (!typeof(T).IsAbstract && !typeof(T).IsInterface && typeof(T).GetConstructor(Type.EmptyTypes) != null)
            {
                var target = (T)Activator.CreateInstance(typeof(T));
                if (target.CastFrom(goo) || (goo != null && target.CastFrom(goo.ScriptVariable())))
                    return target;
            }
            error = "Data conversion failed from " + (goo?.TypeName ?? "Null") + " to " + TypeName;
            return null;
        }

        public override void ExpireDownstream()
        {
            base.ExpireDownstream();
            if (OwnerComponent != null && Kind == GH_ParameterSide.Input)
                OwnerComponent.ExpireDownstream();
            foreach (var recipient in _recipients)
                recipient.ExpireDownstream();
        }

        internal override void ComputeData()
        {
            ClearRuntimeMessages();
            CollectData();
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_GenericObject : GH_Param<IGH_Goo>
    {
        public Param_GenericObject() : base("Generic Data", "Generic", "Contains a collection of generic data", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("8ec86459-bf01-4409-baee-174d0d2b13d0");
        public override string TypeName => "Generic Data";
    }

    public class Param_Geometry : GH_Param<IGH_GeometricGoo>
    {
        public Param_Geometry() : base("Geometry", "Geo", "Contains a collection of generic geometry", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("ac2bc2cb-70fb-4dd5-9c78-7e1ea97fe278");
        public override string TypeName => "Geometry";

        protected override IGH_GeometricGoo Convert(object data, out string error)
        {
            error = null;
            var goo = data as IGH_Goo;
            if (goo is IGH_GeometricGoo geometric) return geometric;
            var converted = GH_Convert.ToGoo(goo != null ? goo.ScriptVariable() : data) as IGH_GeometricGoo;
            if (converted == null) error = "Data conversion failed from " + (goo?.TypeName ?? data?.GetType().Name ?? "Null") + " to Geometry";
            return converted;
        }
    }

    public class Param_Number : GH_Param<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312");
    }

    public class Param_Integer : GH_Param<GH_Integer>
    {
        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("2e3ab970-8545-46bb-836c-1c11e5610bce");
    }

    public class Param_Boolean : GH_Param<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("cb95db89-6165-43b6-9c41-5702bc5bf137");
    }

    public class Param_String : GH_Param<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("3ede854e-c753-40eb-84cb-b48008f14fd4");
        public override string TypeName => "Text";
    }

    public class Param_Colour : GH_Param<GH_Colour>
    {
        public Param_Colour() : base("Colour", "Col", "Contains a collection of colours", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("203a91c3-287a-43b6-a9c5-ebb96240a650");
    }

    public class Param_Point : GH_Param<GH_Point>
    {
        public Param_Point() : base("Point", "Pt", "Contains a collection of three-dimensional points", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("fbac3e32-f100-4292-8692-77240a42fd1a");
    }

    public class Param_Vector : GH_Param<GH_Vector>
    {
        public Param_Vector() : base("Vector", "Vec", "Contains a collection of three-dimensional vectors", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("16ef3e75-e315-4899-b531-d3166b42dac9");
    }

    public class Param_Plane : GH_Param<GH_Plane>
    {
        public Param_Plane() : base("Plane", "Pln", "Contains a collection of three-dimensional axis-systems", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("4f8984c4-7c7a-4d69-b0a2-183cbb330d20");
    }

    public class Param_Curve : GH_Param<GH_Curve>
    {
        public Param_Curve() : base("Curve", "Crv", "Contains a collection of generic curves", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("d5967b9f-e8ee-436b-a8ad-29fdcecf32d5");
    }

    public class Param_Brep : GH_Param<GH_Brep>
    {
        public Param_Brep() : base("Brep", "Brep", "Contains a collection of Breps (Boundary REPresentations)", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("919e146f-30ae-4aae-be34-4d72f555e7da");
    }

    public class Param_Mesh : GH_Param<GH_Mesh>
    {
        public Param_Mesh() : base("Mesh", "Mesh", "Contains a collection of polygon meshes", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("1e936df3-0eea-4246-8549-514cb8862b7a");
    }
}
