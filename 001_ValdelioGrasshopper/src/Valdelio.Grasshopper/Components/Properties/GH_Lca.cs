/*
 * Tallies the embodied impact of Grasshopper elements into five module categories and publishes it
 * as output lists and as a bar chart with an optional donut. SolveInstance expands the input into
 * geometry assignments and measures the mass of each one. It applies the material's LCA factors or
 * category defaults plus a transport term, and collects horizontal surface areas per level as the
 * floor-area basis. Per-element results are grouped by the bar grouping into rows through
 * AppendBar, which fills both the outputs and the chart state, and by the donut grouping through
 * ComputePies. The chart attributes read that shared state through IBarChartSource, so it is only
 * meaningful after a solve; menu toggles change settings and re-solve, and Write and Read persist
 * them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Valdelio.Core.Geometry;
using Valdelio.Core.Materials;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Localization;

using System.Linq;
using Valdelio.Grasshopper.Types;

namespace Valdelio.Grasshopper.Components.Properties
{
    /// <summary>
    /// Grasshopper component that tallies the embodied impact of assigned elements per
    /// lifecycle stage and shows it as a bar chart with an optional attribution donut.
    /// </summary>
    public sealed class GH_Lca : GH_ValdelioComponent, IBarChartSource
    {
        // Transport factors per tonne and kilometre.
        const double TruckFactor = 0.1;
        /// <summary>
        /// Train, ship and plane factors work like the truck one: each multiplies tonnes by
        /// kilometres travelled by that mode, e.g. 2 t shipped 500 km adds 2 * 500 * 0.015 = 15.
        /// </summary>
        const double TrainFactor = 0.03;
        const double ShipFactor = 0.015;
        const double PlaneFactor = 0.6;

        // Tracked indices of the registered parameters so SolveInstance can find them.
        int indexElements;
        /// <summary>
        /// Each index holds the return value of the matching Add call in RegisterInputParams or
        /// RegisterOutputParams, so SolveInstance never depends on the literal registration order.
        /// </summary>
        int indexTruck;
        int indexTrain;
        int indexShip;
        int indexPlane;
        int indexNames;
        int indexValues0;
        int indexValues1;
        int indexValues2;
        int indexValues3;
        int indexValues4;
        int indexRowTotals;
        int indexTotal;
        int indexFootprints;

        // Summary chart source state.
        readonly List<BarDatum> lcaBars = new();
        /// <summary>
        /// Donut slices rebuilt by ComputePies on every solve; the bool and size settings below are
        /// saved by Write and restored by Read.
        /// </summary>
        readonly List<(string name, double value, Color color)> lcaPies = new();
        bool lcaShowPie = true;
        LcaGrouping lcaGrouping = LcaGrouping.Stage;
        LcaGrouping lcaPieGrouping = LcaGrouping.Stage;
        bool lcaPerFloorArea = false;
        bool lcaShowRefs = false;
        bool lcaShowRefsNearby = false;
        /// <summary>
        /// Chart size in user pixels; the menu handlers keep the width at least 160 and the height
        /// at least 80.
        /// </summary>
        double lcaChartMaxWidth = 600.0;
        double lcaChartHeight = 160.0;
        /// <summary>
        /// Both bounds are reset to zero before each solve builds its bars, so the axis range
        /// always includes zero; AppendBar widens them bar by bar.
        /// </summary>
        double lcaBarMax = 0.0;
        double lcaBarMin = 0.0;

        // Standard module colors.
        static readonly Color[] lcaModuleColors = new[]
        {
            Color.FromArgb(33, 99, 175),
            Color.FromArgb(0, 151, 167),
            Color.FromArgb(76, 175, 80),
            Color.FromArgb(245, 140, 30),
            Color.FromArgb(120, 144, 156)
        };

        /// <summary>
        /// Names of the five module categories, in the same order as lcaModuleColors and as the
        /// index returned by ModuleIndex; used as stage-bar labels and stage donut slice names.
        /// </summary>
        static readonly string[] lcaModuleNames = new[]
        {
            StringTable.CachedText677(),
            StringTable.CachedText680(),
            StringTable.CachedText459(),
            StringTable.CachedText353(),
            StringTable.CachedText685()
        };

        /// <summary>
        /// Reference lines drawn in gray when lcaShowRefs is on; References returns them only while
        /// the per-floor-area setting is on.
        /// </summary>
        static readonly (string name, double value)[] lcaRefs = new[]
        {
            (StringTable.LookupString707(), 1000.0),
            (StringTable.LookupString708(), 750.0),
            (StringTable.LookupString709(), 625.0),
            (StringTable.LookupString710(), 350.0)
        };

        /// <summary>
        /// Second reference set, drawn in lcaRefColor when lcaShowRefsNearby is on, after the gray
        /// set.
        /// </summary>
        static readonly (string name, double value)[] lcaRefsNearby = new[]
        {
            (StringTable.LookupString711(), 300.0),
            (StringTable.LookupString712(), 100.0)
        };

        static readonly Color lcaRefGrayColor = Color.FromArgb(110, 110, 120);
        static readonly Color lcaRefColor = Color.FromArgb(211, 47, 47);

        /// <summary>
        /// Donut palette for non-stage groupings, cycled by rank: the group at sorted position i
        /// takes pieColors[i % 10].
        /// </summary>
        static readonly Color[] pieColors = new[]
        {
            Color.FromArgb(33, 99, 175),
            Color.FromArgb(0, 151, 167),
            Color.FromArgb(76, 175, 80),
            Color.FromArgb(245, 140, 30),
            Color.FromArgb(171, 71, 188),
            Color.FromArgb(0, 137, 123),
            Color.FromArgb(239, 83, 80),
            Color.FromArgb(120, 144, 156),
            Color.FromArgb(124, 179, 66),
            Color.FromArgb(255, 179, 0)
        };

        /// <summary>
        /// Constructor.
        /// </summary>
        public GH_Lca()
          : base(StringTable.TextValue27(), StringTable.TextValue27(), StringTable.CachedText624(), StringTable.CachedText625())
        {
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid(StringTable.CachedText626());

        /// <summary>
        /// Gets the icon for this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.CachedText627());

        /// <summary>
        /// Gets the exposure level for this component.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// The bar chart attributes draw everything from the IBarChartSource members below;
        /// SaveChart also needs the attributes to be of this type to export.
        /// </summary>
        public override void CreateAttributes() => m_attributes = new BarChartComponentAttributes(this);

        // ---- IBarChartSource ----

        /// <summary>
        /// The most recently computed per-row bars (stages, or one bar per material /
        /// property / level depending on the grouping).
        /// </summary>
        public IReadOnlyList<BarDatum> Bars => lcaBars;

        /// <summary>
        /// Upper axis bound of the most recently computed chart: the largest sum of
        /// positive segments across all bars.
        /// </summary>
        public double BarMax => lcaBarMax;

        /// <summary>
        /// Lower axis bound of the most recently computed chart: the most negative sum
        /// of negative segments across all bars.
        /// </summary>
        public double BarMin => lcaBarMin;

        /// <summary>
        /// Header text drawn at the top of the chart; reports the grouping and whether
        /// the total is a net or gross figure.
        /// </summary>
        public string ChartTitle => $"{StringTable.CachedText628()}{GroupingLabel(lcaGrouping).ToLowerInvariant()}{StringTable.CachedText629()}{(lcaPerFloorArea ? StringTable.CachedText630() : StringTable.TextValue62())}{StringTable.TextValue278()}";

        /// <summary>
        /// Fixed module color legend.
        /// </summary>
        public IReadOnlyList<(string Name, Color Colour)> Legend => new[]
        {
            (StringTable.CachedText631(), lcaModuleColors[0]),
            (StringTable.CachedText632(), lcaModuleColors[1]),
            (StringTable.CachedText633(), lcaModuleColors[2]),
            (StringTable.CachedText634(), lcaModuleColors[3]),
            (StringTable.CachedText635(), lcaModuleColors[4])
        };

        /// <summary>
        /// Width of the bar area in user pixels.
        /// </summary>
        public double ChartMaxWidth => lcaChartMaxWidth;

        /// <summary>
        /// Full drawn height of the chart, in user pixels.
        /// </summary>
        public double ChartHeight => lcaChartHeight;

        /// <summary>
        /// Whether the attribution donut is shown. Toggled from the
        /// component's context menu.
        /// </summary>
        public bool ShowPie => lcaShowPie;

        /// <summary>
        /// The attribution the donut currently breaks the embodied impact down along.
        /// </summary>
        public IReadOnlyList<(string Name, double Value, Color Colour)> PieSlices => lcaPies;

        /// <summary>
        /// Header text of the attribution donut: the name of its grouping attribute.
        /// </summary>
        public string PieTitle => GroupingLabel(lcaPieGrouping);

        /// <summary>
        /// Reference values drawn as lines across the chart; only shown while the net
        /// tally is enabled.
        /// </summary>
        public IReadOnlyList<(string Name, double Value, Color Colour)> References
        {
            get
            {
                var refs = new List<(string name, double value, Color color)>();
                // With per-floor-area off the list is empty even if a reference toggle is on;
                // SolveInstance posts a remark for that case.
                if (!lcaPerFloorArea) return refs;

                if (lcaShowRefs)
                {
                    foreach (var r in lcaRefs)
                        refs.Add((r.name, r.value, lcaRefGrayColor));
                }
                if (lcaShowRefsNearby)
                {
                    foreach (var r in lcaRefsNearby)
                        refs.Add((r.name, r.value, lcaRefColor));
                }
                return refs;
            }
        }

        /// <summary>
        /// Label for a grouping in the chart title, donut header and menu; any value other than
        /// Material, Property or Level, including Stage, gets the default text.
        /// </summary>
        static string GroupingLabel(LcaGrouping g)
        {
            switch (g) { case LcaGrouping.Material: return StringTable.TextValue48(); case LcaGrouping.Property: return StringTable.CachedText636(); case LcaGrouping.Level: return StringTable.CachedText410(); default: return StringTable.CachedText637(); }
        }

        /// <summary>
        /// Folds a module into one of five categories by the enum's ordering: up to A3 gives 0,
        /// then up to A5 gives 1, up to B7 gives 2, up to C4 gives 3, and anything later gives 4.
        /// This relies on LcaModule members being declared in that order.
        /// </summary>
        static int ModuleIndex(LcaModule module)
        {
            if (module <= LcaModule.A3) return 0;
            if (module <= LcaModule.A5) return 1;
            if (module <= LcaModule.B7) return 2;
            if (module <= LcaModule.C4) return 3;
            return 4;
        }

        /// <summary>
        /// The menu is rebuilt each time it opens, so every check mark and the size values in the
        /// item texts reflect the current fields.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            var groupItem = GH_DocumentObject.Menu_AppendItem(menu, StringTable.CachedText638());
            AppendGroupingItems(groupItem.DropDown, StringTable.CachedText639(), LcaGrouping.Stage);
            AppendGroupingItems(groupItem.DropDown, StringTable.TextValue48(), LcaGrouping.Material);
            AppendGroupingItems(groupItem.DropDown, StringTable.CachedText636(), LcaGrouping.Property);
            AppendGroupingItems(groupItem.DropDown, StringTable.CachedText410(), LcaGrouping.Level);

            // Per-floor-area and both reference toggles are checkable items whose check state
            // mirrors the fields they flip.
            GH_DocumentObject.Menu_AppendItem(menu, StringTable.CachedText640(), OnTogglePerFloorArea, true, lcaPerFloorArea);
            GH_DocumentObject.Menu_AppendItem(menu, StringTable.CachedText641(), OnToggleShowRefs, true, lcaShowRefs);
            GH_DocumentObject.Menu_AppendItem(menu, StringTable.CachedText642(), OnToggleShowRefsNearby, true, lcaShowRefsNearby);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, StringTable.CachedText643(), OnTogglePie, true, lcaShowPie);
            var pieGroupItem = GH_DocumentObject.Menu_AppendItem(menu, StringTable.CachedText644());
            AppendPieGroupingItems(pieGroupItem.DropDown, StringTable.CachedText639(), LcaGrouping.Stage);
            AppendPieGroupingItems(pieGroupItem.DropDown, StringTable.TextValue48(), LcaGrouping.Material);
            AppendPieGroupingItems(pieGroupItem.DropDown, StringTable.CachedText636(), LcaGrouping.Property);
            AppendPieGroupingItems(pieGroupItem.DropDown, StringTable.CachedText410(), LcaGrouping.Level);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, $"{StringTable.CachedText645()}{lcaChartMaxWidth.ToString(StringTable.TextValue137())}{StringTable.CachedText646()}", OnSetChartMaxWidth);
            GH_DocumentObject.Menu_AppendItem(menu, $"{StringTable.CachedText647()}{lcaChartHeight.ToString(StringTable.TextValue137())}{StringTable.CachedText646()}", OnSetChartHeight);
            GH_DocumentObject.Menu_AppendItem(menu, StringTable.CachedText648(), OnSavePng);
            GH_DocumentObject.Menu_AppendItem(menu, StringTable.CachedText649(), OnSaveSvg);
        }

        /// <summary>
        /// Each item's handler captures its own grouping value; choosing it records undo, stores
        /// the grouping and re-solves so bars, outputs and title are rebuilt. The item is checked
        /// when it matches the current grouping.
        /// </summary>
        void AppendGroupingItems(ToolStripDropDown dropDown, string label, LcaGrouping g)
        {
            GH_DocumentObject.Menu_AppendItem(dropDown, label, (sender, e) =>
            {
                RecordUndoEvent("Change LCA groupping");
                lcaGrouping = g;
                ExpireSolution(true);
            }, true, lcaGrouping == g);
        }

        /// <summary>
        /// Works like AppendGroupingItems but changes only the donut grouping; the re-solve still
        /// recomputes bars and outputs with the unchanged bar grouping.
        /// </summary>
        void AppendPieGroupingItems(ToolStripDropDown dropDown, string label, LcaGrouping g)
        {
            GH_DocumentObject.Menu_AppendItem(dropDown, label, (sender, e) =>
            {
                RecordUndoEvent("Change attribution donut groupping");
                lcaPieGrouping = g;
                ExpireSolution(true);
            }, true, lcaPieGrouping == g);
        }

        /// <summary>
        /// Size changes only expire the layout and redraw; the computed bars do not depend on chart
        /// size, so no re-solve is needed.
        /// </summary>
        void OnSetChartHeight(object sender, System.EventArgs e)
        {
            double height = lcaChartHeight;
            if (Rhino.UI.Dialogs.ShowNumberBox(StringTable.CachedText650(), StringTable.CachedText651(), ref height))
            {
                RecordUndoEvent(StringTable.CachedText652());
                // Heights below 80 are raised to 80, e.g. entering 30 stores 80; cancelling the
                // number box changes nothing.
                lcaChartHeight = System.Math.Max(80.0, height);
                Attributes?.ExpireLayout();
                Instances.RedrawCanvas();
            }
        }

        /// <summary>
        /// Shared body of the toggles: records undo under the given text, flips the field passed by
        /// reference, then re-solves because each toggle affects computed values, titles, slices or
        /// reference lines.
        /// </summary>
        void ApplyBoolChange(string undoText, ref bool field)
        {
            RecordUndoEvent(undoText);
            field = !field;
            ExpireSolution(true);
        }

        void OnSetChartMaxWidth(object sender, System.EventArgs e)
        {
            double width = lcaChartMaxWidth;
            if (Rhino.UI.Dialogs.ShowNumberBox(StringTable.CachedText650(), StringTable.CachedText653(), ref width))
            {
                RecordUndoEvent(StringTable.CachedText654());
                // Widths below 160 are raised to 160.
                lcaChartMaxWidth = System.Math.Max(160.0, width);
                Attributes?.ExpireLayout();
                Instances.RedrawCanvas();
            }
        }

        void OnToggleShowRefs(object sender, System.EventArgs e) => ApplyBoolChange(StringTable.LookupString714(), ref lcaShowRefs);

        void OnToggleShowRefsNearby(object sender, System.EventArgs e) => ApplyBoolChange(StringTable.LookupString715(), ref lcaShowRefsNearby);

        void OnTogglePerFloorArea(object sender, System.EventArgs e) => ApplyBoolChange(StringTable.LookupString713(), ref lcaPerFloorArea);

        void OnTogglePie(object sender, System.EventArgs e) => ApplyBoolChange(StringTable.CachedText643(), ref lcaShowPie);

        void OnSavePng(object sender, System.EventArgs e)
        {
            SaveChart(StringTable.CachedText655(), StringTable.CachedText656(),
                (source, path) => source.SavePng(path));
        }

        void OnSaveSvg(object sender, System.EventArgs e)
        {
            SaveChart(StringTable.CachedText657(), StringTable.CachedText658(),
                (source, path) => source.SaveSvg(path));
        }

        /// <summary>
        /// Writes the chart through the attributes' own export, so the file matches what is drawn.
        /// A cancelled dialog or attributes of another type return quietly; an export exception
        /// becomes an error message on the component instead of propagating.
        /// </summary>
        void SaveChart(string filter, string extension, System.Action<BarChartComponentAttributes, string> save)
        {
            if (!(m_attributes is BarChartComponentAttributes attributes)) return;

            using var dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = filter;
            dialog.FileName = StringTable.CachedText659() + extension;
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            try { save(attributes, dialog.FileName); }
            catch (System.Exception ex) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.CachedText660() + ex.Message); }
        }

        /// <summary>
        /// The element list is the only required input; the four distances are single numbers that
        /// default to 0.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            indexElements = pManager.AddGenericParameter(StringTable.TextValue100(), StringTable.TextValue171(),
                StringTable.CachedText661(), GH_ParamAccess.list);

            indexTruck = pManager.AddNumberParameter(StringTable.CachedText662(), StringTable.CachedText663(),
                StringTable.CachedText664(), GH_ParamAccess.item, 0.0);

            indexTrain = pManager.AddNumberParameter(StringTable.CachedText665(), StringTable.CachedText666(),
                StringTable.CachedText667(), GH_ParamAccess.item, 0.0);

            indexShip = pManager.AddNumberParameter(StringTable.CachedText668(), StringTable.CachedText669(),
                StringTable.CachedText670(), GH_ParamAccess.item, 0.0);

            indexPlane = pManager.AddNumberParameter(StringTable.CachedText671(), StringTable.CachedText672(),
                StringTable.CachedText673(), GH_ParamAccess.item, 0.0);

            // Transport distances are optional so they may be left unconnected.
            pManager[indexTruck].Optional = true;
            pManager[indexTrain].Optional = true;
            pManager[indexShip].Optional = true;
            pManager[indexPlane].Optional = true;
        }

        /// <summary>
        /// The outputs are parallel lists: entry i of names, the five category lists, row totals
        /// and footprints all describe the same bar, while the total is a single number.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            indexNames = pManager.AddTextParameter(StringTable.CachedText674(), StringTable.CachedText675(),
                StringTable.CachedText676(), GH_ParamAccess.list);

            indexValues0 = pManager.AddNumberParameter(StringTable.CachedText677(), StringTable.CachedText678(),
                StringTable.CachedText679(), GH_ParamAccess.list);

            indexValues1 = pManager.AddNumberParameter(StringTable.CachedText680(), StringTable.CachedText681(),
                StringTable.CachedText682(), GH_ParamAccess.list);

            indexValues2 = pManager.AddNumberParameter(StringTable.CachedText459(), StringTable.CachedText459(),
                StringTable.CachedText683(), GH_ParamAccess.list);

            indexValues3 = pManager.AddNumberParameter(StringTable.CachedText353(), StringTable.CachedText353(),
                StringTable.CachedText684(), GH_ParamAccess.list);

            indexValues4 = pManager.AddNumberParameter(StringTable.CachedText685(), StringTable.CachedText685(),
                StringTable.CachedText686(), GH_ParamAccess.list);

            indexRowTotals = pManager.AddNumberParameter(StringTable.CachedText687(), StringTable.CachedText688(),
                StringTable.CachedText689(), GH_ParamAccess.list);

            indexTotal = pManager.AddNumberParameter(StringTable.CachedText690(), StringTable.CachedText496(),
                StringTable.CachedText691(), GH_ParamAccess.item);

            indexFootprints = pManager.AddNumberParameter(StringTable.CachedText692(), StringTable.CachedText693(),
                StringTable.CachedText694(), GH_ParamAccess.list);
        }

        /// <summary>
        /// Runs once per solve: reads inputs, computes per-element impacts and floor areas, builds
        /// bars and outputs for the current grouping, then donut slices and the component message.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess da)
        {
            List<IGH_Goo> geometry = new();
            da.GetDataList(indexElements, geometry);

            double truck = 0.0;
            double train = 0.0;
            double ship = 0.0;
            double plane = 0.0;
            // Unconnected optional inputs leave these at 0.0, so a missing distance contributes
            // nothing.
            da.GetData(indexTruck, ref truck);
            da.GetData(indexTrain, ref train);
            da.GetData(indexShip, ref ship);
            da.GetData(indexPlane, ref plane);

            // Scale from the model unit to millimetres, or 1 when no document is open. For a model
            // in metres this is 1000, so areaToM2 is (1000/1000)^2 = 1; for millimetres it is 1
            // and areaToM2 is 1e-6.
            double docToMillimetres = Rhino.RhinoDoc.ActiveDoc != null
                ? Rhino.RhinoMath.UnitScale(Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem, Rhino.UnitSystem.Millimeters)
                : 1.0;
            // The zero guard keeps the inverse finite; millimetresToDoc goes to
            // ModelAssignments.Expand and docToMillimetres to Quantities.TryMeasure.
            double millimetresToDoc = docToMillimetres == 0.0 ? 1.0 : 1.0 / docToMillimetres;
            double areaToM2 = (docToMillimetres / 1000.0) * (docToMillimetres / 1000.0);
            List<GeometryAssignment> expanded = ModelAssignments.Expand(geometry, millimetresToDoc);

            var elements = new List<AssignmentImpact>();
            var levelAreaM2 = new Dictionary<string, double>();
            double baseAreaM2 = 0.0;

            // Floor area and impact are collected independently: a horizontal surface adds to the
            // areas even if it is then skipped for lacking a measurable volume or material.
            foreach (GeometryAssignment g in expanded)
            {
                // Only horizontal surface boundaries count toward floor area. They are summed both
                // per level key and in total, so baseAreaM2 equals the sum of all per-level
                // entries.
                if (g is SurfaceAssignment s && IsHorizontal(s.BoundaryPoints))
                {
                    double area = Quantities.PolygonArea(s.BoundaryPoints) * areaToM2;
                    var level = LevelKey(g);
                    // TryGetValue leaves a at 0 for a new level, so the first surface on a level
                    // simply sets its entry.
                    levelAreaM2.TryGetValue(level, out double a);
                    levelAreaM2[level] = a + area;
                    baseAreaM2 += area;
                }

                // Assignments that cannot be measured, or that have no material, produce no
                // element and add nothing to bars, totals or slices.
                if (!Quantities.TryMeasure(g, docToMillimetres, out double volume, out Material material) || material == null) continue;

                // Volume is divided by 1e9, the number of cubic millimetres in a cubic metre, then
                // multiplied by density; e.g. a volume of 2e9 with density 2400 gives 4800.
                double kg = volume / 1e9 * material.Density;
                var profile = material.Lca;
                // Empty material names fall back to the material type, and missing property or
                // level names fall back to fixed labels, so every element has a grouping key. The
                // level fallback matches LevelKey, so level rows and level areas share keys.
                var impact = new AssignmentImpact
                {
                    materialName = string.IsNullOrEmpty(material.Name) ? material.Type.ToString() : material.Name,
                    propertyName = string.IsNullOrEmpty(g.Property?.Name) ? StringTable.CachedText695() : g.Property.Name,
                    levelName = g.Properties.OfType<LevelProperties>().FirstOrDefault()?.Level is string l && l.Length > 0 ? l : StringTable.CachedText696()
                };
                // A profile with any factor set supplies its own factor for every module except
                // A4; otherwise the material type's default table applies, with whatever modules
                // it lists.
                if (profile != null && profile.HasAnyFactor)
                {
                    foreach (var module in LcaModules.All)
                    {
                        // A4 is skipped here; the transport term below is added to category 1
                        // instead.
                        if (module == LcaModule.A4) continue;
                        double factor = profile.Factor(module);
                        if (factor != 0.0)
                            impact.impacts[ModuleIndex(module)] += kg * factor;
                    }
                }
                else
                {
                    // Without a material profile the category default applies.
                    foreach (var kv in LcaDefaults.Profile(material.Type))
                        impact.impacts[ModuleIndex(kv.Key)] += kg * kv.Value;
                }

                // Distances come from the profile whenever one exists, even one without factors,
                // and fall back to the component inputs only when the material has no profile.
                double truckKm = profile != null ? profile.TruckKm : truck;
                double trainKm = profile != null ? profile.TrainKm : train;
                double shipKm = profile != null ? profile.ShipKm : ship;
                double planeKm = profile != null ? profile.PlaneKm : plane;
                // kg / 1000 gives tonnes; e.g. 4800 kg moved 100 km by truck and 500 km by ship
                // adds 4.8 * (100 * 0.1 + 500 * 0.015) = 4.8 * 17.5 = 84 to category 1.
                impact.impacts[1] += kg / 1000.0 * (truckKm * TruckFactor + trainKm * TrainFactor + shipKm * ShipFactor + planeKm * PlaneFactor);
                elements.Add(impact);
            }

            // Assemble the bars, driven by the bar grouping setting.
            var names = new List<string>();
            var values0 = new List<double>();
            var values1 = new List<double>();
            var values2 = new List<double>();
            var values3 = new List<double>();
            var values4 = new List<double>();
            var rowTotals = new List<double>();
            var footprints = new List<double>();
            // Chart state is reset here so AppendBar accumulates only this solve's bars and axis
            // range.
            lcaBars.Clear();
            lcaBarMax = 0.0;
            lcaBarMin = 0.0;

            if (lcaGrouping == LcaGrouping.Stage)
            {
                // Stage grouping: one bar per stage.
                var overall = new double[5];
                foreach (var el in elements)
                    for (int i = 0; i < 5; i++) overall[i] += el.impacts[i];

                // In per-floor-area mode the values are divided by the total horizontal area. With
                // the setting off, or when the floor area is at most 1e-9, the divisor is 1 and
                // raw totals are shown.
                double footprint0 = lcaPerFloorArea && baseAreaM2 > 1e-9 ? baseAreaM2 : 1.0;
                for (int i = 0; i < 5; i++)
                {
                    // Each stage bar holds one nonzero category in its own slot, so the five
                    // category outputs form a diagonal across the five rows.
                    var s = new double[5];
                    s[i] = overall[i] / footprint0;
                    AppendBar(lcaModuleNames[i], s, baseAreaM2, names, values0, values1, values2, values3, values4, rowTotals, footprints);
                }
            }
            else
            {
                // Rows are sorted by the sum of the first four categories, largest first;
                // OrderByDescending is stable, so ties keep the first-seen order from
                // GroupElements.
                var grouped = GroupElements(elements, lcaGrouping)
                    .OrderByDescending(group => group.Value[0] + group.Value[1] + group.Value[2] + group.Value[3]);
                foreach (var kv in grouped)
                {
                    // Under level grouping a row uses its own level's floor area; levels without
                    // horizontal surfaces, and every other grouping, use the total area. The
                    // footprint output reports this area whether or not it was used as divisor.
                    double groupBase = lcaGrouping == LcaGrouping.Level && levelAreaM2.TryGetValue(kv.Key, out double levelArea)
                        ? levelArea
                        : baseAreaM2;
                    double footprint = lcaPerFloorArea && groupBase > 1e-9 ? groupBase : 1.0;

                    var s = kv.Value.Select(v => v / footprint).ToArray();
                    AppendBar(kv.Key, s, groupBase, names, values0, values1, values2, values3, values4, rowTotals, footprints);
                }
            }

            // The total is the sum of the row totals, so it carries the same per-floor-area
            // division as the rows and, like them, covers the first four categories.
            double netTotal = rowTotals.Sum();

            da.SetDataList(indexNames, names);
            da.SetDataList(indexValues0, values0);
            da.SetDataList(indexValues1, values1);
            da.SetDataList(indexValues2, values2);
            da.SetDataList(indexValues3, values3);
            da.SetDataList(indexValues4, values4);
            da.SetDataList(indexRowTotals, rowTotals);
            da.SetData(indexTotal, netTotal);
            da.SetDataList(indexFootprints, footprints);

            ComputePies(elements);

            // Reference lines are returned only in per-floor-area mode, so this remark tells the
            // user when enabled references are not drawn.
            if (lcaShowRefs || lcaShowRefsNearby)
            {
                if (!lcaPerFloorArea)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, StringTable.CachedText697());
            }

            // A zero total clears the message under the component; otherwise it shows the
            // formatted total with a suffix that depends on per-floor-area mode.
            Message = netTotal != 0.0 ? netTotal.ToString(StringTable.TextValue137()) + StringTable.CachedText698() + (lcaPerFloorArea ? StringTable.CachedText630() : StringTable.TextValue62()) : null;
            // Layout is expired because the number of bars and donut slices can change from one
            // solve to the next.
            Attributes?.ExpireLayout();
            Instances.RedrawCanvas();
        }

        /// <summary>
        /// Adds one row to every output list and one bar to the chart, keeping the lists
        /// index-aligned. Zero categories are left out of the bar's segments, and positive and
        /// negative segments are summed separately to widen the axis. E.g. s = {10, -3, 0, 2, 0}
        /// gives segments {10, -3, 2}, max 12, min -3 and a row total of 9.
        /// </summary>
        void AppendBar(
            string label, double[] s, double footprint,
            List<string> names, List<double> values0, List<double> values1, List<double> values2, List<double> values3, List<double> values4, List<double> rowTotals, List<double> footprints)
        {
            names.Add(label);
            values0.Add(s[0]); values1.Add(s[1]); values2.Add(s[2]); values3.Add(s[3]); values4.Add(s[4]);
            // The row total adds categories 0 to 3; category 4 is output and drawn but not
            // included in it.
            rowTotals.Add(s[0] + s[1] + s[2] + s[3]); footprints.Add(footprint);

            var segs = new List<double>();
            var cols = new List<Color>();
            for (int i = 0; i < 5; i++)
                if (s[i] != 0.0) { segs.Add(s[i]); cols.Add(lcaModuleColors[i]); }

            double max = 0.0, min = 0.0;
            foreach (var v in segs)
                if (v > 0.0) max += v; else min += v;
            // Within one solve the axis bounds only grow, so they end at the largest positive
            // stack and the most negative stack over all bars.
            lcaBarMax = System.Math.Max(lcaBarMax, max);
            lcaBarMin = System.Math.Min(lcaBarMin, min);
            lcaBars.Add(new BarDatum { Label = label, Segments = segs.ToArray(), Colors = cols.ToArray() });
        }

        // The attribute an element is grouped by for a chart row.
        static string AttributeOf(AssignmentImpact e, LcaGrouping grouping)
        {
            // The default branch covers Stage, but both callers handle Stage before grouping, so
            // that fixed text does not become a row label there.
            switch (grouping)
            {
                case LcaGrouping.Property: return e.propertyName;
                case LcaGrouping.Level: return e.levelName;
                case LcaGrouping.Material: return e.materialName;
                default: return StringTable.TextValue100();
            }
        }

        /// <summary>
        /// Same key expression as levelName in SolveInstance, so per-level areas can be looked up
        /// by row label.
        /// </summary>
        static string LevelKey(GeometryAssignment g)
            => g.Properties.OfType<LevelProperties>().FirstOrDefault()?.Level is string l && l.Length > 0 ? l : StringTable.CachedText696();

        // True for a polygon whose own plane is near-horizontal, i.e. a floor or ceiling.
        static bool IsHorizontal(IReadOnlyList<Vector3> p)
        {
            // Fewer than three points cannot span a plane.
            if (p == null || p.Count < 3) return false;

            // Summing the cross products of consecutive vertices gives a normal whose length is
            // twice the polygon's area, wherever it sits. E.g. the unit square
            // (0,0,0),(1,0,0),(1,1,0),(0,1,0) sums to (0,0,2), ratio 1, so it is horizontal; a
            // square in the XZ plane has nz = 0 and is not.
            double nx = 0.0, ny = 0.0, nz = 0.0;
            int n = p.Count;
            for (int i = 0; i < n; i++)
            {
                Vector3 a = p[i];
                Vector3 b = p[(i + 1) % n];
                nx += a.Y * b.Z - a.Z * b.Y;
                ny += a.Z * b.X - a.X * b.Z;
                nz += a.X * b.Y - a.Y * b.X;
            }

            double len = System.Math.Sqrt(nx * nx + ny * ny + nz * nz);
            // A zero-length normal is rejected. The 0.85 cutoff on the normal's vertical share
            // accepts tilts of up to about 32 degrees from flat, with the normal facing up or
            // down.
            return len > 1e-9 && (System.Math.Abs(nz) / len) > 0.85;
        }

        // Groups elements per chart row, preserving first-seen order.
        static List<KeyValuePair<string, double[]>> GroupElements(List<AssignmentImpact> elements, LcaGrouping grouping)
        {
            // The dictionary accumulates sums per key while the list keeps keys in first-seen
            // order, which the caller's stable sort keeps for ties; the returned arrays are the
            // same ones summed here.
            var groups = new Dictionary<string, double[]>();
            var order = new List<string>();
            foreach (var e in elements)
            {
                string key = AttributeOf(e, grouping);
                if (!groups.TryGetValue(key, out var sums))
                {
                    sums = new double[5];
                    groups[key] = sums;
                    order.Add(key);
                }
                // All five categories are summed, even though sorting and pie values use only the
                // first four.
                for (int i = 0; i < 5; i++)
                    sums[i] += e.impacts[i];
            }
            return order.Select(k => new KeyValuePair<string, double[]>(k, groups[k])).ToList();
        }

        /// <summary>
        /// Rebuilds the donut from unscaled element totals, so per-floor-area mode does not affect
        /// slice values. Only positive values become slices, so zero or negative groups drop out.
        /// </summary>
        void ComputePies(List<AssignmentImpact> elements)
        {
            lcaPies.Clear();

            if (lcaPieGrouping == LcaGrouping.Stage)
            {
                // Breakdown along the five module categories.
                var overall = new double[5];
                foreach (var e in elements)
                    for (int i = 0; i < 5; i++) overall[i] += e.impacts[i];

                for (int i = 0; i < 5; i++)
                {
                    // All five categories are eligible here, including the last, as long as their
                    // total is positive.
                    if (overall[i] > 0.0)
                        lcaPies.Add((lcaModuleNames[i], overall[i], lcaModuleColors[i]));
                }
                return;
            }

            var groups = GroupElements(elements, lcaPieGrouping)
                .OrderByDescending(kv => kv.Value[0] + kv.Value[1] + kv.Value[2] + kv.Value[3])
                .ToList();

            // Colors follow rank among all groups, so a skipped non-positive group still takes its
            // palette slot, and the eleventh group reuses the first color.
            for (int i = 0; i < groups.Count; i++)
            {
                double v = groups[i].Value[0] + groups[i].Value[1] + groups[i].Value[2] + groups[i].Value[3];
                if (v > 0.0)
                    lcaPies.Add((groups[i].Key, v, pieColors[i % pieColors.Length]));
            }
        }

        /// <summary>
        /// Stores the chart settings before the base data; every key here must match the one Read
        /// looks up.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32(StringTable.CachedText699(), (int)lcaGrouping);
            writer.SetInt32(StringTable.CachedText700(), (int)lcaPieGrouping);
            writer.SetBoolean(StringTable.LookupString701(), lcaShowPie);
            writer.SetBoolean(StringTable.LookupString702(), lcaPerFloorArea);
            writer.SetBoolean(StringTable.LookupString703(), lcaShowRefs);
            writer.SetBoolean(StringTable.LookupString704(), lcaShowRefsNearby);
            writer.SetDouble(StringTable.LookupString705(), lcaChartMaxWidth);
            writer.SetDouble(StringTable.LookupString706(), lcaChartHeight);
            return base.Write(writer);
        }

        /// <summary>
        /// Each setting is replaced only if its key is present, so a file without these entries
        /// keeps the field initial values.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            int g = (int)lcaGrouping;
            if (reader.TryGetInt32(StringTable.CachedText699(), ref g)) lcaGrouping = (LcaGrouping)g;
            int pg = (int)lcaPieGrouping;
            if (reader.TryGetInt32(StringTable.CachedText700(), ref pg)) lcaPieGrouping = (LcaGrouping)pg;
            bool pie = lcaShowPie;
            if (reader.TryGetBoolean(StringTable.LookupString701(), ref pie)) lcaShowPie = pie;
            bool perFloorArea = lcaPerFloorArea;
            if (reader.TryGetBoolean(StringTable.LookupString702(), ref perFloorArea)) lcaPerFloorArea = perFloorArea;
            bool showRefs = lcaShowRefs;
            if (reader.TryGetBoolean(StringTable.LookupString703(), ref showRefs)) lcaShowRefs = showRefs;
            bool showRefsNearby = lcaShowRefsNearby;
            if (reader.TryGetBoolean(StringTable.LookupString704(), ref showRefsNearby)) lcaShowRefsNearby = showRefsNearby;
            double w = lcaChartMaxWidth;
            if (reader.TryGetDouble(StringTable.LookupString705(), ref w)) lcaChartMaxWidth = w;
            double h = lcaChartHeight;
            if (reader.TryGetDouble(StringTable.LookupString706(), ref h)) lcaChartHeight = h;
            return base.Read(reader);
        }

        // Per-assignment impact, one entry per module category.
        sealed class AssignmentImpact
        {
            /// <summary>
            /// Indexed by the category from ModuleIndex; SolveInstance fills these and all three
            /// names before adding the instance to its list.
            /// </summary>
            public readonly double[] impacts = new double[5];
            public string materialName = string.Empty;
            public string propertyName = string.Empty;
            public string levelName = string.Empty;
        }
    }
}
