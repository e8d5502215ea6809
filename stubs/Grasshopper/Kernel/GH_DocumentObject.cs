// Stand-in for Grasshopper's document objects (IGH_DocumentObject, GH_DocumentObject, GH_ActiveObject) with runtime messages, expiry and menus.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
    public enum GH_RuntimeMessageLevel
    {
        Blank = 0,
        Remark = 1,
        Warning = 10,
        Error = 20
    }

    [Flags]
    public enum GH_Exposure
    {
        hidden = -1,
        primary = 2,
        secondary = 4,
        tertiary = 8,
        quarternary = 16,
        quinary = 32,
        senary = 64,
        septenary = 128,
        octonary = 256,
        obscure = 65536
    }

    public interface IGH_DocumentObject
    {
        Guid InstanceGuid { get; }
        Guid ComponentGuid { get; }
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
        IGH_Attributes Attributes { get; set; }
        void CreateAttributes();
        GH_Document OnPingDocument();
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        void ExpireSolution(bool recompute);
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        private GH_Document _document;

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public Guid InstanceGuid { get; internal set; } = Guid.NewGuid();
        public abstract Guid ComponentGuid { get; }
        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }

        public virtual GH_Exposure Exposure => GH_Exposure.primary;

        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;

        public IGH_Attributes Attributes
        {
            get => m_attributes;
            set => m_attributes = value;
        }

        public abstract void CreateAttributes();

        public GH_Document OnPingDocument() => _document;

        internal void SetDocument(GH_Document document) => _document = document;

        public virtual void AddedToDocument(GH_Document document)
        {
        }

        public virtual void RemovedFromDocument(GH_Document document)
        {
        }

        /// <summary>Records an undo point in the owning document; returns the record id.</summary>
        public Guid RecordUndoEvent(string undoName)
        {
            var document = OnPingDocument();
            if (document == null) return Guid.Empty;
            return document.UndoUtil.Record(undoName);
        }

        public virtual void OnDisplayExpired(bool redraw)
        {
            if (redraw) Instances.RedrawCanvas();
        }

        /// <summary>
        /// Writes only Name and NickName in this stub, unlike Grasshopper, which also stores the
        /// object's InstanceGuid.
        /// </summary>
        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetString("Name", Name ?? string.Empty);
            writer.SetString("NickName", NickName ?? string.Empty);
            return true;
        }

        /// <summary>
        /// Restores only NickName and leaves Name and InstanceGuid untouched, unlike Grasshopper,
        /// which reads the stored instance id back.
        /// </summary>
        public virtual bool Read(GH_IReader reader)
        {
            string nickName = NickName;
            if (reader.TryGetString("NickName", ref nickName)) NickName = nickName;
            return true;
        }

        /// <summary>Fills the object's context menu: its name, then the object's own items.</summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            // This stub adds only the NickName header and the object's own items, unlike
            // Grasshopper, which also adds standard items such as enabling and preview.
            Menu_AppendItem(menu, NickName).Enabled = false;
            Menu_AppendSeparator(menu);
            AppendAdditionalMenuItems(menu);
            return true;
        }

        /// <summary>
        /// includeHeader is ignored in this stub, so the header is always added.
        /// </summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu, bool includeHeader) => AppendMenuItems(menu);

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
        }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) =>
            Menu_AppendItem(menu, text, null, true, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) =>
            Menu_AppendItem(menu, text, click, true, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) =>
            Menu_AppendItem(menu, text, click, enabled, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu?.Items.Add(item);
            return item;
        }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var separator = new ToolStripSeparator();
            menu?.Items.Add(separator);
            return separator;
        }
    }

    /// <summary>A document object that takes part in solutions: messages, expiry and a solve step.</summary>
    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<(GH_RuntimeMessageLevel Level, string Text)> _messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }

        public bool Locked { get; set; }

        /// <summary>True when the object must be solved again in the next solution.</summary>
        public bool Expired { get; internal set; } = true;

        public GH_RuntimeMessageLevel RuntimeMessageLevel
        {
            get
            {
                lock (_messages)
                    return _messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : _messages.Max(m => m.Level);
            }
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            lock (_messages)
                return _messages.Where(m => m.Level == level).Select(m => m.Text).ToList();
        }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            lock (_messages)
            {
                if (!_messages.Contains((level, text)))
                    _messages.Add((level, text));
            }
        }

        public void ClearRuntimeMessages()
        {
            lock (_messages) _messages.Clear();
        }

        /// <summary>Marks this object and everything downstream as expired; with recompute, solves the document again.</summary>
        public virtual void ExpireSolution(bool recompute)
        {
            var document = OnPingDocument();
            if (document == null)
            {
                ExpireDownstream();
                return;
            }
            document.ExpireObject(this);
            if (recompute)
                document.NewSolution(false);
        }

        /// <summary>
        /// In this stub the base only flags this object itself, unlike Grasshopper, where expiring
        /// an object also expires every recipient downstream.
        /// </summary>
        public virtual void ExpireDownstream()
        {
            Expired = true;
        }

        /// <summary>Computes this object's output data from its inputs.</summary>
        internal abstract void ComputeData();
    }
}
