using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;
using Rhino.Geometry;
using Rhino.Display;

namespace Valdelio.Grasshopper.Components.ComponentUI
{
    /// <summary>
    /// Base class for Valdelio components. Provides a uniform preview surface:
    /// the component can register any Rhino geometry to be drawn as a
    /// translucent fill, overriding Grasshopper's default previews.
    /// </summary>
    public abstract class GH_ValdelioComponent : GH_Component
    {
        /// <summary>
        /// Holds only what the current solve registered: BeforeSolveInstance empties it before
        /// every solve.
        /// </summary>
        private readonly List<(GeometryBase geometry, Color color)> _previewGeometry = new();

        // --- Progress reporting (see ReportProgress / ClearProgress) ---------------------

        // Negative means "no bar".
        private float _progressFraction = -1f;
        private string _progressLabel = string.Empty;

        /// <summary>
        /// Selected previews are blended halfway towards this tint.
        /// </summary>
        private static readonly Color _previewTint = Color.FromArgb(0, 200, 80);

        /// <summary>Sub-category of the utility-property components.</summary>
        protected static string GROUP_UTILITY_PROPERTIES => StringTable.TextValue287();

        protected GH_ValdelioComponent(string name, string nickname, string description, string subCategory)
            : base(name, nickname, description, StringTable.TextValue1(), subCategory)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Registers a Rhino geometry object to be drawn in the viewport.
        /// The base class then renders the geometry with the given color
        /// instead of Grasshopper's default preview.
        /// </summary>
        protected void AddPreview(GeometryBase geometry, Color color)
        {
            // Null geometry is dropped here, so the draw passes and ClippingBox never meet a null
            // entry.
            if (geometry is not null)
            {
                _previewGeometry.Add((geometry, color));
            }
        }

        /// <summary>
        /// Reads an optional color off a Colour input. Returns <c>null</c> when
        /// the index is negative (meaning "use the component's own default") or
        /// when the input is genuinely unwired, letting callers supply their own
        /// stage-typical fallback.
        /// </summary>
        protected static Color? ReadColor(IGH_DataAccess da, int index)
        {
            // A negative index returns null without touching the data access at all.
            if (index < 0)
            {
                return null;
            }

            GH_Colour color = null;
            // A failed read and a null colour goo both come back as null, never as a default
            // colour.
            return da.GetData(index, ref color) && color is not null ? color.Value : null;
        }

        /// <summary>
        /// Like <see cref="ReadColor"/>, but resolves <paramref name="name"/> against the
        /// component's live parameter list at call time rather than taking a
        /// precomputed index. Returns <c>null</c> when no parameter by that
        /// name exists on the component at all, or when nothing is read.
        /// </summary>
        protected Color? ReadColorByName(IGH_DataAccess da, string name)
        {
            // Returns null without calling GetData when no input carries exactly this name.
            if (Params.Input.All(param => param.Name != name))
            {
                return null;
            }

            GH_Colour color = null;
            return da.GetData(name, ref color) && color is not null ? color.Value : null;
        }

        protected override void BeforeSolveInstance()
        {
            // Clears before the base call so a solve that registers nothing also stops drawing the
            // previous solve's geometry.
            _previewGeometry.Clear();
            base.BeforeSolveInstance();
        }

        public override bool IsPreviewCapable => true;

        public override BoundingBox ClippingBox
        {
            get
            {
                var box = BoundingBox.Empty;
                foreach (var (geometry, _) in _previewGeometry)
                {
                    // Starts from Empty and grows with each item. If nothing gives a valid box,
                    // the base box is used instead.
                    box.Union(geometry.GetBoundingBox(false));
                }

                return box.IsValid ? box : base.ClippingBox;
            }
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // With nothing registered, Grasshopper's own previews are drawn, so a component that
            // never calls AddPreview behaves as usual.
            if (_previewGeometry.Count == 0)
            {
                base.DrawViewportMeshes(args);
                return;
            }

            var selected = Attributes.Selected;
            foreach (var (geometry, color) in _previewGeometry)
            {
                var material = CreateSoftMaterial(color, selected);
                // Only meshes, Breps and extrusions are shaded. Curves and points appear only in
                // the wire pass. An extrusion is converted to a Brep on every redraw.
                switch (geometry)
                {
                    case Mesh mesh:
                        args.Display.DrawMeshShaded(mesh, material);
                        break;
                    case Brep brep:
                        args.Display.DrawBrepShaded(brep, material);
                        break;
                    case Extrusion extrusion:
                        args.Display.DrawBrepShaded(extrusion.ToBrep(), material);
                        break;
                }
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (_previewGeometry.Count == 0)
            {
                base.DrawViewportWires(args);
                return;
            }

            var selected = Attributes.Selected;
            foreach (var (geometry, color) in _previewGeometry)
            {
                // The blend keeps the original alpha. Example: red (255,0,0) becomes (128,100,40).
                var wireColor = selected ? BlendTowards(color, _previewTint, 0.5) : color;
                switch (geometry)
                {
                    // Only these four types get wires; any other geometry is skipped in this pass.
                    case Curve curve:
                        args.Display.DrawCurve(curve, wireColor, thickness: 2);
                        break;
                    case Mesh mesh:
                        args.Display.DrawMeshWires(mesh, wireColor);
                        break;
                    case Brep brep:
                        args.Display.DrawBrepWires(brep, wireColor, -1);
                        break;
                    case Rhino.Geometry.Point ptLocation:
                        args.Display.DrawPoint(ptLocation.Location, PointStyle.Simple, 5, wireColor);
                        break;
                }
            }
        }

        private static DisplayMaterial CreateSoftMaterial(Color color, bool selected)
        {
            // Opaque colours draw with no transparency. A colour with alpha 128 gives 1 - 128/255,
            // about 0.5.
            var transparency = color.A < 255 ? 1.0 - (color.A / 255.0) : 0.0;
            if (selected)
            {
                // A selected fill is at least 0.4 transparent, so a fully opaque colour draws at
                // 0.4 while selected.
                return new DisplayMaterial(BlendTowards(color, _previewTint, 0.5)) {Transparency = Math.Max(transparency, 0.4)};
            }

            return new DisplayMaterial(color) {Transparency = transparency};
        }

        private static Color BlendTowards(Color a, Color b, double t)
        {
            // Math.Round uses banker's rounding here, so 127.5 becomes 128.
            static int Lerp(int x, int y, double t) => (int) Math.Round(x + ((y - x) * t));
            return Color.FromArgb(a.A, Lerp(a.R, b.R, t), Lerp(a.G, b.G, t), Lerp(a.B, b.B, t));
        }

        /// <summary>
        /// Opens a folder-browse dialog and, on confirmation, writes the
        /// selected folder into the given input as a constant text panel.
        /// </summary>
        protected void ConnectFolderToInput(int inputIndex)
        {
            using var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = StringTable.TextValue260()
            };

            // On cancel, nothing is created or wired.
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            ConnectPathToInput(inputIndex, dialog.SelectedPath);
        }

        /// <summary>
        /// Opens a file-open dialog and, on confirmation, writes the selected
        /// file into the given input as a constant text panel; see
        /// <see cref="ConnectFolderToInput"/> for the same flow applied to
        /// folder inputs.
        /// </summary>
        protected void ConnectFileToInput(int inputIndex, string filter = "All files (*.*)|*.*")
        {
            using var dialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = filter,
                CheckFileExists = true
            };

            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            ConnectPathToInput(inputIndex, dialog.FileName);
        }

        /// <summary>
        /// Like <see cref="ConnectFileToInput"/>, but a save dialog — for when
        /// the path names a file the component is about to write, rather than
        /// one it is about to read.
        /// </summary>
        protected void ConnectSaveFileToInput(int inputIndex, string filter, string defaultName)
        {
            using var dialog = new System.Windows.Forms.SaveFileDialog
            {
                Filter = filter,
                FileName = defaultName ?? string.Empty
            };

            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            ConnectPathToInput(inputIndex, dialog.FileName);
        }

        /// <summary>
        /// Real-world scale for a unit of Rhino's current document: how many
        /// millimetres one model unit represents.
        /// </summary>
        protected static double MillimetresPerModelUnit()
        {
            var doc = Rhino.RhinoDoc.ActiveDoc;
            if (doc is null)
            {
                // With no active document the scale assumes metres: 1000 mm per unit.
                return 1000.0;
            }

            // The factor converts metres into model units. For millimetres it is 1000, giving 1;
            // for centimetres it is 100, giving 10. A non-positive factor falls back to metres.
            var scaleFactor = Rhino.RhinoMath.UnitScale(Rhino.UnitSystem.Meters, doc.ModelUnitSystem);
            return scaleFactor > 0 ? 1000.0 / scaleFactor : 1000.0;
        }

        /// <summary>
        /// Creates a Panel holding the picked value, places it left of the
        /// component, wires it into the given input and requests a re-solve.
        /// </summary>
        private void ConnectPathToInput(int inputIndex, string path)
        {
            try
            {
                var document = OnPingDocument();
                // No document, or an index outside the inputs, makes this a no-op with no message.
                if (document is null || inputIndex < 0 || inputIndex >= Params.Input.Count)
                {
                    return;
                }

                var sink = Params.Input[inputIndex];

                var panel = new global::Grasshopper.Kernel.Special.GH_Panel();
                panel.CreateAttributes();
                panel.SetUserText(path);

                // The panel sits 270 units left of the component's left edge. Its vertical centre
                // lines up with the top edge of the target input.
                const float offsetX = 270f;
                var x = Attributes.Bounds.Left - offsetX;
                var y = sink.Attributes.Bounds.Y - (panel.Attributes.Bounds.Height / 2f);
                panel.Attributes.Pivot = new PointF(x, y);

                // The panel joins the document before it becomes a source of the input.
                document.AddObject(panel, false, int.MaxValue);
                sink.AddSource(panel);

                // Expires this component so it re-solves with the new source.
                ExpireSolution(true);
            }
            catch (System.Exception ex)
            {
                // Any failure becomes an error message on the component instead of leaving this
                // method.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.TextValue261() + ex.Message);
            }
        }

        /// <summary>
        /// Progress (0-1) for a component whose work outlasts a single solve.
        /// Negative, the default, means no bar.
        /// </summary>
        public float ProgressFraction => _progressFraction;

        /// <summary>
        /// Short phase label shown with the progress bar, for example
        /// "Step 3 of 10". Empty when there's no progress to report.
        /// </summary>
        public string ProgressLabel => _progressLabel;

        /// <summary>
        /// Reports progress from inside a long-running step. The fraction is
        /// clamped to 0-1 and the canvas is repainted.
        /// </summary>
        protected void ReportProgress(double fraction, string label)
        {
            // The layout is redone only when the bar first appears. Later ticks just repaint.
            var wasVisible = _progressFraction >= 0;
            // Clamped, e.g. 1.7 becomes 1 and -0.2 becomes 0. A negative value therefore cannot
            // hide the bar; ClearProgress does that.
            _progressFraction = (float) Math.Max(0.0, Math.Min(1.0, fraction));
            _progressLabel = label ?? string.Empty;
            RepaintProgress(layoutChanged: !wasVisible);
        }

        /// <summary>
        /// Hides the bar, so a finished or abandoned component never strands
        /// a filled bar on the canvas.
        /// </summary>
        protected void ClearProgress()
        {
            // Already hidden: skip the relayout and repaint.
            if (_progressFraction < 0)
            {
                return;
            }

            _progressFraction = -1f;
            _progressLabel = string.Empty;
            RepaintProgress(layoutChanged: true);
        }

        private void RepaintProgress(bool layoutChanged)
        {
            // The bounds are re-laid-out only when the bar's own visibility
            // changes, not on every intermediate step tick.
            if (layoutChanged && Attributes is not null)
            {
                Attributes.ExpireLayout();
                Attributes.PerformLayout();
            }

            // Update paints at once instead of waiting for the next paint message.
            if (Instances.ActiveCanvas is { } canvas)
            {
                canvas.Invalidate();
                canvas.Update();
            }
        }
    }
}
