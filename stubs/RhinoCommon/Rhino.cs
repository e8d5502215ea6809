// Stand-in for RhinoCommon: document, application, math, UI and display members Valdelio calls (no Rhino, no viewport);
// Rhino.UI.Dialogs shows plain WinForms windows: a number or text box with OK/Cancel answering what was typed, and a message box.
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public enum UnitSystem { None = 0, Microns = 1, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5, Microinches = 6, Mils = 7, Inches = 8, Feet = 9, Miles = 10 }

    public static class RhinoMath
    {
        public const double ZeroTolerance = 2.3283064365386963e-10;
        public const double UnsetValue = -1.23432101234321e+308;

        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        /// <summary>Factor that turns a length in <paramref name="from"/> units into <paramref name="to"/> units.</summary>
        public static double UnitScale(UnitSystem from, UnitSystem to) => Metres(from) / Metres(to);

        private static double Metres(UnitSystem u) => u switch
        {
            UnitSystem.Microns => 1e-6,
            UnitSystem.Millimeters => 1e-3,
            UnitSystem.Centimeters => 1e-2,
            UnitSystem.Kilometers => 1e3,
            UnitSystem.Microinches => 2.54e-8,
            UnitSystem.Mils => 2.54e-5,
            UnitSystem.Inches => 0.0254,
            UnitSystem.Feet => 0.3048,
            UnitSystem.Miles => 1609.344,
            _ => 1.0,
        };
    }

    public struct IndexPair
    {
        public IndexPair(int i, int j) { I = i; J = j; }
        public int I { get; set; }
        public int J { get; set; }
    }

    /// <summary>A model document: units, tolerances, objects, layers and dimension styles.</summary>
    public sealed class RhinoDoc
    {
        private RhinoDoc()
        {
            Objects = new ObjectTable();
            Layers = new LayerTable();
            DimStyles = new DimStyleTable();
        }

        /// <summary>The open document (one per process here, in millimetres).</summary>
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180.0;
        public ObjectTable Objects { get; }
        public LayerTable Layers { get; }
        public DimStyleTable DimStyles { get; }
    }

    public static class RhinoApp
    {
        /// <summary>There is no separate UI thread here: the delegate runs at once.</summary>
        public static void InvokeOnUiThread(Delegate method, params object[] args) => method?.DynamicInvoke(args);
    }
}

namespace Rhino.Runtime
{
    public abstract class CommonObject
    {
        /// <summary>
        /// Every object answers true here unless a subclass overrides this, whereas RhinoCommon
        /// asks the underlying native object; in this stub, ObjectTable.Add therefore turns away
        /// only null geometry or geometry whose own class overrides this check.
        /// </summary>
        public virtual bool IsValid => true;
    }
}

namespace Rhino.Collections
{
    public class RhinoList<T> : IList<T>, IReadOnlyList<T>
    {
        protected readonly List<T> items;

        public RhinoList() { items = new List<T>(); }
        public RhinoList(int capacity) { items = new List<T>(Math.Max(0, capacity)); }
        public RhinoList(IEnumerable<T> collection) { items = new List<T>(collection ?? Enumerable.Empty<T>()); }

        public int Count => items.Count;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public T First => items[0];
        public T Last => items[items.Count - 1];
        public bool IsReadOnly => false;
        public void Add(T item) => items.Add(item);
        public void AddRange(IEnumerable<T> collection) => items.AddRange(collection);
        public void Insert(int index, T item) => items.Insert(index, item);
        public void RemoveAt(int index) => items.RemoveAt(index);
        public bool Remove(T item) => items.Remove(item);
        public void Clear() => items.Clear();
        public bool Contains(T item) => items.Contains(item);
        public int IndexOf(T item) => items.IndexOf(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public T[] ToArray() => items.ToArray();
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class Point3dList : RhinoList<Point3d>
    {
        public Point3dList() { }
        public Point3dList(int capacity) : base(capacity) { }
        public Point3dList(IEnumerable<Point3d> points) : base(points) { }

        public void Transform(Transform xform)
        {
            for (int i = 0; i < items.Count; i++) items[i] = xform * items[i];
        }
    }
}

namespace Rhino.DocObjects
{
    public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }

    public sealed class ObjectAttributes
    {
        private readonly NameValueCollection userStrings = new NameValueCollection();

        public string Name { get; set; } = string.Empty;
        public int LayerIndex { get; set; }
        public Color ObjectColor { get; set; } = Color.Black;
        public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;

        public bool SetUserString(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) return false;
            if (value == null) userStrings.Remove(key); else userStrings[key] = value;
            return true;
        }

        public string GetUserString(string key) => userStrings[key];

        public NameValueCollection GetUserStrings() => new NameValueCollection(userStrings);

        public ObjectAttributes Duplicate()
        {
            var copy = new ObjectAttributes { Name = Name, LayerIndex = LayerIndex, ObjectColor = ObjectColor, ColorSource = ColorSource };
            foreach (string key in userStrings.AllKeys) copy.userStrings[key] = userStrings[key];
            return copy;
        }
    }

    public sealed class Layer
    {
        internal LayerTable Table;

        public string Name { get; set; } = string.Empty;
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid ParentLayerId { get; set; } = Guid.Empty;
        public Color Color { get; set; } = Color.Black;
        public int Index { get; internal set; } = -1;

        /// <summary>Names from the root down, joined by "::".</summary>
        public string FullPath
        {
            get
            {
                Layer parent = ParentLayerId == Guid.Empty ? null : Table?.FindId(ParentLayerId);
                return parent == null ? Name : parent.FullPath + "::" + Name;
            }
        }
    }

    public sealed class RhinoObject
    {
        internal RhinoObject(Guid id, GeometryBase geometry, ObjectAttributes attributes)
        {
            Id = id;
            Geometry = geometry;
            Attributes = attributes;
        }

        public Guid Id { get; }
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
    }

    public sealed class DimensionStyle
    {
        public string Name { get; set; } = "Default";
        public double TextHeight { get; set; } = 2.5;
    }
}

namespace Rhino.DocObjects.Tables
{
    public sealed class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        public int Count => objects.Count;

        /// <summary>Adds a copy of the geometry with a copy of the attributes; Guid.Empty when nothing is added.</summary>
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null || !geometry.IsValid) return Guid.Empty;
            var obj = new RhinoObject(Guid.NewGuid(), geometry.Duplicate(), (attributes ?? new ObjectAttributes()).Duplicate());
            objects.Add(obj);
            return obj.Id;
        }

        public RhinoObject FindId(Guid id) => objects.FirstOrDefault(o => o.Id == id);

        public RhinoObject Find(Guid id) => FindId(id);

        public IEnumerator<RhinoObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => objects.GetEnumerator();
    }

    public sealed class LayerTable : IEnumerable<Layer>
    {
        private readonly List<Layer> layers = new List<Layer>();

        public int Count => layers.Count;
        public Layer this[int index] => layers[index];

        /// <summary>Adds the layer and returns its index, or -1 when the name is empty or taken under the same parent.</summary>
        public int Add(Layer layer)
        {
            if (layer == null || string.IsNullOrEmpty(layer.Name)) return -1;
            if (layers.Any(l => l.ParentLayerId == layer.ParentLayerId && string.Equals(l.Name, layer.Name, StringComparison.OrdinalIgnoreCase)))
                return -1;
            layer.Table = this;
            layer.Index = layers.Count;
            layers.Add(layer);
            return layer.Index;
        }

        public int FindByFullPath(string layerPath, int notFoundReturnValue)
        {
            Layer found = layers.FirstOrDefault(l => string.Equals(l.FullPath, layerPath, StringComparison.OrdinalIgnoreCase));
            return found?.Index ?? notFoundReturnValue;
        }

        internal Layer FindId(Guid id) => layers.FirstOrDefault(l => l.Id == id);

        public IEnumerator<Layer> GetEnumerator() => layers.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => layers.GetEnumerator();
    }

    public sealed class DimStyleTable
    {
        /// <summary>
        /// The same style object comes back on every read, with the defaults set in DimensionStyle,
        /// whereas in Rhino the current style follows whatever style the model has made current.
        /// </summary>
        public DimensionStyle Current { get; } = new DimensionStyle();
    }
}

namespace Rhino.UI
{
    using System.Globalization;
    using System.Windows.Forms;

    /// <summary>Dialogs as plain WinForms windows: a number or text box with OK and Cancel, and a message box.</summary>
    public static class Dialogs
    {
        public static bool ShowNumberBox(string title, string message, ref double number)
        {
            if (!ShowBox(title, message, number.ToString(CultureInfo.CurrentCulture), false, out string text)
                || !double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double typed)) return false;
            number = typed;
            return true;
        }

        public static bool ShowEditBox(string title, string message, string defaultText, bool multiline, out string text) =>
            ShowBox(title, message, defaultText, multiline, out text);

        public static void ShowMessage(string message, string title) => MessageBox.Show(message, title);

        // The message above a text box, OK and Cancel below; Enter presses OK unless the box takes several lines.
        private static bool ShowBox(string title, string message, string value, bool multiline, out string text)
        {
            int boxHeight = multiline ? 100 : 20;
            using var form = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
                StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(320, boxHeight + 75) };
            var box = new TextBox { Text = value, Multiline = multiline, AcceptsReturn = multiline, Bounds = new Rectangle(10, 30, 300, boxHeight) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(150, boxHeight + 40, 75, 25) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(235, boxHeight + 40, 75, 25) };
            form.Controls.AddRange(new Control[] { new Label { Text = message, Bounds = new Rectangle(10, 8, 300, 20) }, box, ok, cancel });
            form.AcceptButton = multiline ? null : ok;
            form.CancelButton = cancel;
            bool accepted = form.ShowDialog() == DialogResult.OK;
            text = accepted ? box.Text : value;
            return accepted;
        }
    }
}

namespace Rhino.Display
{
    public enum PointStyle { Simple = 0, ControlPoint = 1, RoundControlPoint = 2, X = 5, RoundSimple = 6 }

    public sealed class DisplayMaterial
    {
        public DisplayMaterial() { }
        public DisplayMaterial(Color diffuse) { Diffuse = diffuse; }
        public Color Diffuse { get; set; } = Color.White;
        public double Transparency { get; set; }
    }

    public sealed class DrawEventArgs : EventArgs
    {
        public DrawEventArgs(DisplayPipeline display) { Display = display; }
        public DisplayPipeline Display { get; }
    }

    /// <summary>A viewport pipeline with no viewport: the draw calls have nothing to draw on.</summary>
    public class DisplayPipeline
    {
#pragma warning disable CS0067 // no viewport here raises it
        public static event EventHandler<DrawEventArgs> PreDrawObjects;
#pragma warning restore CS0067

        public void DrawLine(Line line, Color color, int thickness) { }
        public void DrawCurve(Curve curve, Color color, int thickness) { }
        public void DrawPoint(Point3d point, PointStyle style, int radius, Color color) { }
        public void DrawBrepWires(Brep brep, Color color, int wireDensity) { }
        public void DrawBrepShaded(Brep brep, DisplayMaterial material) { }
        public void DrawMeshWires(Mesh mesh, Color color) { }
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
        public void DrawMeshFalseColors(Mesh mesh) { }
        public void Draw2dLine(System.Drawing.Point from, System.Drawing.Point to, Color color, float thickness) { }
        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height) { }
    }
}

namespace Rhino.PlugIns { internal static class NamespaceAnchor { } }
namespace Rhino.Input.Custom { internal static class NamespaceAnchor { } }
namespace Rhino.Render { internal static class NamespaceAnchor { } }
