// Stand-in for Grasshopper's GH_Document (objects, wiring, solutions in dependency order, scheduled solutions, undo records) and IGH_DataAccess.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo;

namespace Grasshopper.Kernel
{
    public class GH_Document
    {
        public delegate void GH_ScheduleDelegate(GH_Document document);

        private readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();
        private readonly object _solveLock = new object();
        private readonly List<Timer> _timers = new List<Timer>();

        public GH_Document()
        {
            UndoUtil = new GH_UndoUtil(this);
        }

        public IList<IGH_DocumentObject> Objects => _objects.AsReadOnly();
        public int ObjectCount => _objects.Count;
        public GH_UndoUtil UndoUtil { get; }
        public bool IsSolving { get; private set; }

        /// <summary>Raised after each solution.</summary>
        public event EventHandler SolutionEnd;

        public bool AddObject(IGH_DocumentObject obj, bool update) => AddObject(obj, update, -1);

        public bool AddObject(IGH_DocumentObject obj, bool update, int index)
        {
            if (obj == null || _objects.Contains(obj)) return false;
            if (obj.Attributes == null) obj.CreateAttributes();
            if (index < 0 || index > _objects.Count) _objects.Add(obj);
            else _objects.Insert(index, obj);
            if (obj is GH_DocumentObject documentObject)
            {
                documentObject.SetDocument(this);
                documentObject.AddedToDocument(this);
            }
            if (obj is GH_Component component)
                foreach (var param in component.Params.Input.Concat(component.Params.Output).OfType<GH_DocumentObject>())
                    param.SetDocument(this);
            if (obj is GH_ActiveObject active) active.ExpireDownstream();
            if (update) NewSolution(false);
            return true;
        }

        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (!_objects.Remove(obj)) return false;
            if (obj is GH_Component component)
            {
                foreach (var input in component.Params.Input) input.RemoveAllSources();
                foreach (var output in component.Params.Output)
                    foreach (var recipient in output.Recipients.ToList()) recipient.RemoveSource(output);
            }
            else if (obj is IGH_Param param)
            {
                param.RemoveAllSources();
                foreach (var recipient in param.Recipients.ToList()) recipient.RemoveSource(param);
            }
            if (obj is GH_DocumentObject documentObject)
            {
                documentObject.RemovedFromDocument(this);
                documentObject.SetDocument(null);
            }
            if (update) NewSolution(false);
            return true;
        }

        internal void ExpireObject(GH_ActiveObject obj) => obj.ExpireDownstream();

        /// <summary>Solves every expired object, upstream objects first.</summary>
        public void NewSolution(bool expireAllObjects)
        {
            lock (_solveLock)
            {
                if (IsSolving) return;
                IsSolving = true;
                try
                {
                    var active = _objects.OfType<GH_ActiveObject>().ToList();
                    if (expireAllObjects)
                        foreach (var obj in active) obj.ExpireDownstream();
                    foreach (var obj in SolutionOrder(active))
                    {
                        if (!obj.Expired || obj.Locked) continue;
                        obj.Expired = false;
                        obj.ComputeData();
                        if (obj is GH_Component component)
                            foreach (var output in component.Params.Output.OfType<GH_ActiveObject>())
                                output.Expired = false;
                    }
                }
                finally
                {
                    IsSolving = false;
                }
            }
            SolutionEnd?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Runs the callback after the delay, then solves.</summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (_timers) _timers.Remove(timer);
                timer.Dispose();
                callback?.Invoke(this);
                NewSolution(false);
            }, null, Math.Max(0, delay), Timeout.Infinite);
            lock (_timers) _timers.Add(timer);
        }

        private static IEnumerable<GH_ActiveObject> SolutionOrder(List<GH_ActiveObject> objects)
        {
            var done = new HashSet<GH_ActiveObject>();
            var visiting = new HashSet<GH_ActiveObject>();
            var order = new List<GH_ActiveObject>();

            void Visit(GH_ActiveObject obj)
            {
                if (obj == null || done.Contains(obj) || !visiting.Add(obj)) return;
                foreach (var upstream in Upstream(obj))
                    if (objects.Contains(upstream)) Visit(upstream);
                visiting.Remove(obj);
                done.Add(obj);
                order.Add(obj);
            }

            foreach (var obj in objects) Visit(obj);
            return order;
        }

        private static IEnumerable<GH_ActiveObject> Upstream(GH_ActiveObject obj)
        {
            IEnumerable<IGH_Param> inputs = obj is GH_Component component ? component.Params.Input
                : obj is IGH_Param param ? new[] { param } : Enumerable.Empty<IGH_Param>();
            foreach (var input in inputs)
                foreach (var source in input.Sources)
                    yield return (GH_ActiveObject)source.OwnerComponent ?? source as GH_ActiveObject;
        }
    }

    /// <summary>What SolveInstance reads and writes for one iteration.</summary>
    public interface IGH_DataAccess
    {
        int Iteration { get; }
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataList<T>(string name, List<T> list);
        bool SetData(int paramIndex, object data);
        bool SetData(string paramName, object data);
        bool SetDataList(int paramIndex, IEnumerable data);
        bool SetDataTree(int paramIndex, IGH_Structure tree);
    }

    internal sealed class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _component;
        private readonly List<List<IGH_Goo>> _branches;
        private readonly int _item;
        private readonly GH_Path _itemPath;
        private readonly GH_Path _listPath;

        public GH_DataAccess(GH_Component component, List<List<IGH_Goo>> branches, int item, GH_Path listPath, GH_Path itemPath, int iteration)
        {
            _component = component;
            _branches = branches;
            _item = item;
            _itemPath = itemPath;
            _listPath = listPath;
            Iteration = iteration;
        }

        public int Iteration { get; }

        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= _branches.Count) return false;
            var branch = _branches[index];
            if (branch.Count == 0) return false;
            var goo = branch[Math.Min(_item, branch.Count - 1)];
            if (!TryCast(goo, out T value))
            {
                if (goo != null)
                    _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        "Invalid cast: " + goo.TypeName + " » " + typeof(T).Name);
                return false;
            }
            destination = value;
            return true;
        }

        public bool GetData<T>(string name, ref T destination) =>
            GetData(_component.Params.IndexOfInputParam(name), ref destination);

        public bool GetDataList<T>(int index, List<T> list)
        {
            if (list == null || index < 0 || index >= _branches.Count) return false;
            var branch = _branches[index];
            if (branch.Count == 0) return false;
            foreach (var goo in branch)
            {
                if (TryCast(goo, out T value)) list.Add(value);
                else if (goo != null)
                    _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        "Invalid cast: " + goo.TypeName + " » " + typeof(T).Name);
            }
            return true;
        }

        public bool GetDataList<T>(string name, List<T> list) =>
            GetDataList(_component.Params.IndexOfInputParam(name), list);

        /// <summary>Casts goo to the type SolveInstance asks for: the goo itself, its value, or a goo built from it.</summary>
        internal static bool TryCast<T>(IGH_Goo goo, out T value)
        {
            value = default;
            if (goo == null) return false;
            if (goo is T same) { value = same; return true; }
            if (goo.CastTo(out T cast)) { value = cast; return true; }
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && !typeof(T).IsInterface
                && typeof(T).GetConstructor(Type.EmptyTypes) != null)
            {
                var target = (IGH_Goo)Activator.CreateInstance(typeof(T));
                if (target.CastFrom(goo) || target.CastFrom(goo.ScriptVariable()))
                {
                    value = (T)target;
                    return true;
                }
            }
            return false;
        }

        private IGH_Param Output(int index) =>
            index >= 0 && index < _component.Params.Output.Count ? _component.Params.Output[index] : null;

        public bool SetData(int paramIndex, object data)
        {
            var param = Output(paramIndex);
            if (param == null) return false;
            param.AddVolatile(param.Access == GH_ParamAccess.item ? _itemPath : _listPath, data);
            return true;
        }

        public bool SetData(string paramName, object data) =>
            SetData(_component.Params.IndexOfOutputParam(paramName), data);

        public bool SetDataList(int paramIndex, IEnumerable data)
        {
            var param = Output(paramIndex);
            if (param == null) return false;
            var path = _listPath;
            param.VolatileData.EnsurePath(path);
            if (data != null)
                foreach (var item in data)
                    param.AddVolatile(path, item);
            return true;
        }

        public bool SetDataTree(int paramIndex, IGH_Structure tree)
        {
            var param = Output(paramIndex);
            if (param == null) return false;
            if (tree == null) return true;
            foreach (var path in tree.Paths)
            {
                param.VolatileData.EnsurePath(path);
                foreach (var item in tree.Branch(path))
                    param.AddVolatile(path, item);
            }
            return true;
        }
    }
}

namespace Grasshopper.Kernel.Undo
{
    /// <summary>Records undo points of a document by name.</summary>
    public class GH_UndoUtil
    {
        private readonly GH_Document _document;
        private readonly List<string> _records = new List<string>();

        internal GH_UndoUtil(GH_Document document)
        {
            _document = document;
        }

        public IReadOnlyList<string> Records => _records;

        /// <summary>
        /// This stub keeps only the undo name and returns a new id on each call, so nothing can be
        /// undone, unlike Grasshopper, whose undo records hold actions that can be undone and
        /// redone.
        /// </summary>
        internal Guid Record(string name)
        {
            lock (_records) _records.Add(name);
            return Guid.NewGuid();
        }

        /// <summary>
        /// Both overloads ignore the objects they are given; in Grasshopper the record keeps them
        /// so that undoing it removes them again.
        /// </summary>
        public Guid RecordAddObjectEvent(string name, IGH_DocumentObject obj) => Record(name);

        public Guid RecordAddObjectEvent(string name, IEnumerable<IGH_DocumentObject> objects) => Record(name);
    }
}
