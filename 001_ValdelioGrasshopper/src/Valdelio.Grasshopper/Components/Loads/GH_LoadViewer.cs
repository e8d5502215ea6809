/*
 * Draws the loads of a structural model in the viewport, colouring each by its magnitude through a
 * selectable palette, and outputs a text report of value ranges and per-case load counts.
 * SolveInstance collects beam line loads and shell area loads into one list, groups them by case
 * name, drops hidden cases and switched-off kinds, then computes a colour range per kind before
 * drawing line polygons, shell meshes and node point-load arrows. The toggle methods and the
 * palette menu record an undo step, change state and expire the solution so the next solve
 * redraws. CaseRows, LegendRows and MapColor expose each solve's results to the custom attributes,
 * and Write/Read persist the palette, toggles and hidden cases.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;
using Color = System.Drawing.Color;

namespace Valdelio.Grasshopper.Components.Loads
{
    public sealed class GH_LoadViewer : GH_ValdelioComponent
    {
        /// <summary>
        /// Parameter indices are assigned in RegisterInputParams and RegisterOutputParams and are
        /// then used for every data access.
        /// </summary>
        private int modelParameter;
        private int lowerParameter;
        private int upperParameter;
        private int scaleParameter;
        private int reportParameter;
        /// <summary>
        /// Index into ColorMaps presets; it starts at 0 and changes through the context menu or
        /// Read.
        /// </summary>
        private int paletteIndex;

        private bool showLine = true;
        private bool showArea = true;

        /// <summary>
        /// Pseudo-case for node point loads in model.Loads, which share hiddenCases with element
        /// cases; an element case with this name, in any casing, shares its visibility.
        /// </summary>
        private const string PointCaseName = "(point loads)";
        /// <summary>
        /// Case-insensitive, so hiding "Dead" also hides "DEAD".
        /// </summary>
        private readonly HashSet<string> hiddenCases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Rebuilt from scratch on every solve, so it stays empty when no model is supplied.
        /// </summary>
        private readonly List<(string Name, bool Visible, int Count)> caseRows = new List<(string, bool, int)>();
        private readonly List<(string Name, double Low, double High)> legendRows = new List<(string, double, double)>();

        public GH_LoadViewer() : base(Valdelio.Resources.GH.Loads.Loads.ViewerName, Valdelio.Resources.GH.Loads.Loads.ViewerNickName, Valdelio.Resources.GH.Loads.Loads.ViewerDescription, Valdelio.Resources.GH.Loads.Loads.LoadsCategoryName)
        {
        }

        public override Guid ComponentGuid => new Guid(Valdelio.Resources.GH.Loads.Loads.ViewerGuid);
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(Valdelio.Resources.GH.Loads.Loads.ViewerIcon);
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public IReadOnlyList<(string Name, bool Visible, int Count)> CaseRows => caseRows;
        public IReadOnlyList<(string Name, double Low, double High)> LegendRows => legendRows;
        /// <summary>
        /// t is expected in 0..1, as NormalizeToRange produces.
        /// </summary>
        public Color MapColor(double t) => ColorMaps.ColorFromPreset(paletteIndex, t);
        public bool ShowLine => showLine;
        public bool ShowArea => showArea;

        public void ToggleCase(string name)
        {
            RecordUndoEvent(Valdelio.Resources.GH.Loads.Loads.ToggleCaseUndoName);
            // Add returns false when the name is already hidden, so the second branch un-hides it,
            // making each call a toggle.
            if (!hiddenCases.Add(name))
                hiddenCases.Remove(name);
            ExpireSolution(true);
        }

        public void ToggleLine()
        {
            RecordUndoEvent(Valdelio.Resources.GH.Loads.Loads.ToggleLineUndoName);
            showLine = !showLine;
            ExpireSolution(true);
        }

        public void ToggleArea()
        {
            RecordUndoEvent(Valdelio.Resources.GH.Loads.Loads.ToggleAreaUndoName);
            showArea = !showArea;
            ExpireSolution(true);
        }

        public override void CreateAttributes()
        {
            m_attributes = new LoadViewerAttributes(this);
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            for (int i = 0; i < ColorMaps.PresetNames.Length; i++)
            {
                // Copies the loop variable so each menu handler keeps its own index instead of the
                // value i has after the loop ends.
                var localIndex = i;
                // The item is enabled and shows a check mark only for the palette in use.
                Menu_AppendItem(menu, ColorMaps.PresetNames[i], (s, a) =>
                {
                    RecordUndoEvent(Valdelio.Resources.GH.Loads.Loads.ChangePaletteUndoName);
                    paletteIndex = localIndex;
                    ExpireSolution(true);
                }, true, paletteIndex == i);
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            modelParameter = pManager.AddGenericParameter(Valdelio.Resources.GH.Model.Model.ModelName, Valdelio.Resources.GH.Model.Model.ModelNickName, Valdelio.Resources.GH.Loads.Loads.ViewerModelDescription, GH_ParamAccess.item);
            lowerParameter = pManager.AddNumberParameter(Valdelio.Resources.GH.Loads.Loads.ViewerLowerName, Valdelio.Resources.GH.Loads.Loads.ViewerLowerNickName, Valdelio.Resources.GH.Loads.Loads.ViewerLowerDescription, GH_ParamAccess.item);
            upperParameter = pManager.AddNumberParameter(Valdelio.Resources.GH.Loads.Loads.ViewerUpperName, Valdelio.Resources.GH.Loads.Loads.ViewerUpperNickName, Valdelio.Resources.GH.Loads.Loads.ViewerUpperDescription, GH_ParamAccess.item);
            // Scale defaults to 1.0, so arrows and line offsets reach full length at the range
            // maximum.
            scaleParameter = pManager.AddNumberParameter(Valdelio.Resources.GH.Loads.Loads.ViewerScaleName, Valdelio.Resources.GH.Loads.Loads.ViewerScaleNickName, Valdelio.Resources.GH.Loads.Loads.ViewerScaleDescription, GH_ParamAccess.item, 1.0);
            pManager[lowerParameter].Optional = true;
            pManager[upperParameter].Optional = true;
            pManager[scaleParameter].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            reportParameter = pManager.AddTextParameter(Valdelio.Resources.GH.Loads.Loads.ViewerReportName, Valdelio.Resources.GH.Loads.Loads.ViewerReportNickName, Valdelio.Resources.GH.Loads.Loads.ViewerReportDescription, GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // Cleared before the model check so that a missing model leaves no stale rows for the
            // attributes.
            caseRows.Clear();
            legendRows.Clear();
            IGH_Goo modelGoo = null;
            da.GetData(modelParameter, ref modelGoo);
            // Any input that is not a GH_Model gives null, and the method returns without previews
            // or report output.
            StructuralModel model = (modelGoo as GH_Model)?.Value;
            if (model == null)
                return;

            double? lower = null, upper = null;
            double lowerValue = 0.0, upperValue = 0.0;
            // GetData returns false for an unconnected optional input, which leaves the bound null
            // so Range falls back to the data.
            if (da.GetData(lowerParameter, ref lowerValue))
                lower = lowerValue;
            if (da.GetData(upperParameter, ref upperValue))
                upper = upperValue;
            double scale = 1.0;
            da.GetData(scaleParameter, ref scale);

            (double Low, double High) Range(IEnumerable<double> values)
            {
                var list = values.ToList();
                if (list.Count == 0)
                    return (0.0, 0.0);
                // Example: values 2, 5, 8 with no bounds give (2, 8), and with lower = 0 they give
                // (0, 8). All-zero values give a high of 1e-12 rather than 0.
                return (lower ?? list.Min(), upper ?? System.Math.Max(list.Max(), 1e-12));
            }

            // Kind 0 marks line loads and Kind 1 marks area loads, and later filters and drawing
            // branch on it.
            var loadEntries = new List<(int Kind, string Case, double Magnitude, Element Element, Load Load)>();
            foreach (var element in model.Elements)
            foreach (var load in element.Loads)
            {
                switch (load)
                {
                    // Line loads count only on beam elements, and their magnitude is the larger of
                    // the two end intensities.
                    case LineLoad line when element is BeamElement:
                        loadEntries.Add((0, line.CaseName, System.Math.Max(Magnitude(line.ForcePerLengthStart), Magnitude(line.ForcePerLengthEnd)), element, line));
                        break;
                    case AreaVectorLoad area:
                        loadEntries.Add((1, area.CaseName, Magnitude(area.ForcePerArea), element, area));
                        break;
                    case LoadPatch patch:
                        loadEntries.Add((1, patch.CaseName, Magnitude(patch.ForcePerArea), element, patch));
                        break;
                    case AreaPressureLoad pressure:
                        // Pressure loses its sign and is multiplied by 1000 before it enters the
                        // area range.
                        loadEntries.Add((1, pressure.CaseName, System.Math.Abs(pressure.Pressure) * 1000.0, element, pressure));
                        break;
                }
            }

            // Group keys keep the first spelling encountered, and rows are sorted alphabetically
            // ignoring case.
            foreach (var group in loadEntries.GroupBy(x => x.Case, StringComparer.OrdinalIgnoreCase).OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase))
                caseRows.Add((group.Key, !hiddenCases.Contains(group.Key), group.Count()));
            // The point-load row always comes after the sorted element cases.
            if (model.Loads.Count > 0)
                caseRows.Add((PointCaseName, !hiddenCases.Contains(PointCaseName), model.Loads.Count));

            // Case visibility and the line/area toggles are applied together, so the ranges below
            // cover only what is drawn.
            var visibleLoads = loadEntries.Where(x => !hiddenCases.Contains(x.Case)).Where(x => x.Kind == 0 ? showLine : x.Kind == 1 ? showArea : true).ToList();
            bool showPoints = model.Loads.Count > 0 && !hiddenCases.Contains(PointCaseName);
            (double Low, double High) lineRange = Range(visibleLoads.Where(x => x.Kind == 0).Select(x => x.Magnitude));
            (double Low, double High) areaRange = Range(visibleLoads.Where(x => x.Kind == 1).Select(x => x.Magnitude));
            (double Low, double High) pointRange = showPoints ? Range(model.Loads.Select(a => Magnitude(a.Force))) : (0.0, 0.0);
            // A legend row is added only when its kind has at least one visible entry.
            if (visibleLoads.Any(x => x.Kind == 0))
                legendRows.Add(("line loads", lineRange.Low, lineRange.High));
            if (visibleLoads.Any(x => x.Kind == 1))
                legendRows.Add(("area loads", areaRange.Low, areaRange.High));
            if (showPoints)
                legendRows.Add(("point loads", pointRange.Low, pointRange.High));

            foreach (var row in visibleLoads)
            {
                // The pattern checks repeat the kind test so the beam and line-load members can be
                // read without casts.
                if (row.Kind == 0 && row.Element is BeamElement beam && row.Load is LineLoad line)
                {
                    double t = NormalizeToRange(row.Magnitude, lineRange);
                    Color color = MapColor(t);
                    Point3d a = ToPoint(beam.Start.Position), b = ToPoint(beam.End.Position);
                    // Offset length scales with each end's intensity; for example scale 1, start 4
                    // and range high 8 give 0.5.
                    double scaleA = lineRange.High > 1e-12 ? scale * Magnitude(line.ForcePerLengthStart) / lineRange.High : 0.0;
                    double scaleB = lineRange.High > 1e-12 ? scale * Magnitude(line.ForcePerLengthEnd) / lineRange.High : 0.0;
                    // Both ends use one direction, taken from the start force unless it is near
                    // zero; ToVector falls back to -Z for a zero vector.
                    var direction = ToVector(Magnitude(line.ForcePerLengthStart) > 1e-12 ? line.ForcePerLengthStart : line.ForcePerLengthEnd);
                    // Subtracting places the polygon on the side the force comes from, so the
                    // force points toward the beam.
                    Point3d aTip = a - direction * scaleA, bTip = b - direction * scaleB;
                    AddPreview(new LineCurve(a, aTip), color);
                    AddPreview(new LineCurve(b, bTip), color);
                    AddPreview(new LineCurve(aTip, bTip), color);
                }
                else if (row.Kind == 1 && row.Element is ShellElement shell)
                {
                    double t = NormalizeToRange(row.Magnitude, areaRange);
                    Color color = MapColor(t);
                    var mesh = new Mesh();
                    foreach (var node in shell.Nodes)
                        mesh.Vertices.Add(ToPoint(node.Position));
                    // Triangles and quads become one face each; any other node count is fanned
                    // from vertex 0.
                    if (shell.Nodes.Count == 3)
                        mesh.Faces.AddFace(0, 1, 2);
                    else if (shell.Nodes.Count == 4)
                        mesh.Faces.AddFace(0, 1, 2, 3);
                    else
                        for (int i = 1; i + 1 < shell.Nodes.Count; i++)
                            mesh.Faces.AddFace(0, i, i + 1);
                    mesh.Normals.ComputeNormals();
                    // Alpha 170 keeps the shell geometry partly visible through the load colour.
                    AddPreview(mesh, Color.FromArgb(170, color));
                }
            }

            if (showPoints)
            {
                foreach (var load in model.Loads)
                {
                    double magnitude = Magnitude(load.Force);
                    // Zero-force loads are skipped because they have no direction to draw.
                    if (magnitude < 1e-12) continue;
                    Color color = MapColor(NormalizeToRange(magnitude, pointRange));
                    Point3d tip = ToPoint(load.Node.Position);
                    // When the range high is not above 1e-12, for example because all forces are
                    // tiny or a small manual upper is set, the raw scale is used.
                    double arrowScale = pointRange.High > 1e-12 ? scale * magnitude / pointRange.High : scale;
                    // The tail is set back from the node so the arrow ends on the loaded node.
                    Point3d tail = tip - ToVector(load.Force) * arrowScale;
                    AddPreview(new LineCurve(tail, tip), color);
                }
            }

            var report = new System.Collections.Generic.List<string>();
            foreach ((string Name, double Low, double High) row in legendRows)
            {
                // The tag says "manual scale" when either bound was supplied, even if the other
                // came from the data.
                report.Add($"{row.Name}: {row.Low:0.###} to {row.High:0.###} N{(lower.HasValue || upper.HasValue ? " (manual scale)" : " (model scale)")}");
            }
            foreach ((string Name, bool Visible, int Count) row in caseRows)
            {
                report.Add($"{(row.Visible ? "visible" : "hidden")}: {row.Name} ({row.Count} loads)");
            }
            da.SetDataList(reportParameter, report);
            // Expires the layout so the attributes resize for the new rows.
            Attributes?.ExpireLayout();
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("PaletteIndex", paletteIndex);
            writer.SetBoolean("ShowLine", showLine);
            writer.SetBoolean("ShowArea", showArea);
            writer.SetString("HiddenCases", string.Join("\u0001", hiddenCases));
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            reader.TryGetInt32("PaletteIndex", ref paletteIndex);
            reader.TryGetBoolean("ShowLine", ref showLine);
            reader.TryGetBoolean("ShowArea", ref showArea);
            string hidden = string.Empty;
            // An absent or empty entry leaves the current hidden set unchanged instead of clearing
            // it.
            if (reader.TryGetString("HiddenCases", ref hidden) && hidden.Length > 0)
            {
                hiddenCases.Clear();
                foreach (string item in hidden.Split('\u0001'))
                    hiddenCases.Add(item);
            }
            return base.Read(reader);
        }

        /// <summary>
        /// Euclidean length of the vector.
        /// </summary>
        private static double Magnitude(Vector3 a) => System.Math.Sqrt(a.X * a.X + a.Y * a.Y + a.Z * a.Z);
        private static Point3d ToPoint(Vector3 a) => new Point3d(a.X, a.Y, a.Z);
        private static Vector3d ToVector(Vector3 a)
        {
            double magnitude = Magnitude(a);
            return magnitude > 1e-12 ? new Vector3d(a.X / magnitude, a.Y / magnitude, a.Z / magnitude) : new Vector3d(0.0, 0.0, -1.0);
        }

        private static double Clamp(double a) => System.Math.Max(0.0, System.Math.Min(1.0, a));

        /// <summary>
        /// Example: 5 in (2, 8) gives 0.5, and values outside the range clamp to 0 or 1. A
        /// zero-width or inverted range, for example manual lower above upper, returns 1.0.
        /// </summary>
        internal static double NormalizeToRange(double a, (double Low, double High) r)
            => r.High - r.Low < 1e-12 ? 1.0 : Clamp((a - r.Low) / (r.High - r.Low));
    }
}
