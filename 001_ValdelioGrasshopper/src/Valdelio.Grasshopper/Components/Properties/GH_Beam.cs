/*
 * Turns a curve and a set of beam inputs into a curve assignment with a beam property, and outputs
 * it along with an optional cross-section Brep, release symbol geometry, line-load arrow meshes
 * and a section diagnostic message. Two dropdowns (type and justification) and two six-entry
 * release arrays hold state between solves; wired inputs can override them during a solve. The
 * context menu changes display scales, the cross-section flag and which unwired inputs are hidden,
 * and each change records an undo event before it triggers a new solve. Hidden inputs are tracked
 * by name, so SolveInstance looks up every input position by name on each run instead of trusting
 * the registered indices. Write and Read persist the releases, display settings and hidden names,
 * and Read applies the hidden set before the base class restores the parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Components.Properties
{
    /// <summary>
    /// Grasshopper component for managing Beam assignments.
    /// </summary>
    public sealed class GH_Beam : GH_ValdelioDropDownComponent
    {
        #region Input Index Fields

        /// <summary>
        /// Positions of each input in Params.Input. They are set at registration and looked up
        /// again at the start of every solve, and -1 means the input is currently hidden.
        /// </summary>
        private int id_index;
        private int index_index;
        private int name_index;
        private int curve_index;
        private int section_index;
        private int type_index;
        private int justification_index;
        private int material_index;
        private int orientation_index;
        private int rotation_index;
        private int offset_index;
        private int start_release_index;
        private int end_release_index;
        private int load_index;
        private int property_index;
        private int color_index;

        #endregion

        #region Dropdown Indices

        /// <summary>
        /// Positions of the two dropdowns in DropDownItems and SelectedItems; the order must match
        /// the lists built in InitialiseDropdowns.
        /// </summary>
        private const int typeIndex = 0;
        private const int justificationIndex = 1;

        #endregion

        #region Dropdowns

        /// <summary>
        /// Type labels. ReadDropdownIndex turns the selected label back into its position, and that
        /// position is cast to BeamType, so the order here must follow the enum.
        /// </summary>
        private readonly static string[] types =
        {
            StringTable.TextValue43(),
            StringTable.BeamTypeLabel1(),
            StringTable.BeamTypeLabel2(),
            StringTable.CachedText535(),
            StringTable.LookupString716(),
            StringTable.BeamTypeLabel5()
        };

        /// <summary>
        /// Justification labels. The selected position is cast to BeamJustification, and the last
        /// entry (position 9) is the default selection.
        /// </summary>
        private readonly static string[] justifications =
        {
            StringTable.JustificationLabel0(),
            StringTable.JustificationLabel1(),
            StringTable.JustificationLabel2(),
            StringTable.JustificationLabel3(),
            StringTable.JustificationLabel4(),
            StringTable.JustificationLabel5(),
            StringTable.JustificationLabel6(),
            StringTable.JustificationLabel7(),
            StringTable.JustificationLabel8(),
            StringTable.JustificationLabel9()
        };

        #endregion

        #region Release State

        /// <summary>
        /// Release flags per degree of freedom, indexed 0 to 5. They persist across solves and in
        /// the file, and a wired release input overwrites entries during a solve.
        /// </summary>
        private readonly bool[] start_release = new bool[6];
        private readonly bool[] end_release = new bool[6];

        /// <summary>
        /// The current start release state (indexed by DOF).
        /// </summary>
        public IReadOnlyList<bool> StartReleaseState => start_release;

        /// <summary>
        /// The current end release state (indexed by DOF).
        /// </summary>
        public IReadOnlyList<bool> EndReleaseState => end_release;

        /// <summary>
        /// Toggles a release constraint for the given end (start/end) and DOF.
        /// </summary>
        public void ToggleRelease(bool end, int dof)
        {
            // Out-of-range DOF values are ignored before any undo record is made, so a bad call
            // leaves nothing on the undo stack.
            if (dof < 0 || dof > 5) return;
            // The undo event is recorded before the flag flips, so undo restores the earlier
            // state.
            RecordUndoEvent(StringTable.ToggleReleaseUndoLabel());
            // A true value for end selects the end-of-beam array, and false selects the start.
            bool[] state = end ? end_release : start_release;
            state[dof] = !state[dof];
            ExpireSolution(true);
        }

        #endregion

        #region Rendering & Extras

        /// <summary>
        /// Decides whether TryBuildBrep builds the full cross-section solid; it is passed through
        /// unchanged.
        /// </summary>
        private bool render_cross_section = true;
        // Default to 0.5 so loads and release symbols appear on a fresh drop.
        private double load_arrow_scale = 0.5;
        /// <summary>
        /// A scale of 0 is passed to the release symbol builder as is, while for load arrows a
        /// scale of 0 skips them entirely.
        /// </summary>
        private double release_symbol_scale = 0.5;

        /// <summary>
        /// Choices shown in the Load Arrow Scale submenu; 0 is listed under a text label instead of
        /// a number.
        /// </summary>
        private static readonly double[] load_arrow_scales =
        {
            0.0, 0.1, 0.25, 0.5, 1.0, 2.0, 5.0
        };

        /// <summary>
        /// Choices shown in the Release Symbol Scale submenu, handled the same way as the arrow
        /// scales.
        /// </summary>
        private static readonly double[] release_symbol_scales =
        {
            0.0, 0.1, 0.25, 0.5, 1.0, 2.5, 5.0, 10.0
        };

        /// <summary>
        /// Fixed preview colour for release symbols, separate from the beam's own colour.
        /// </summary>
        private static readonly Color release_symbol_color = Color.FromArgb(230, 90, 30);

        #endregion

        public GH_Beam()
            : base(
                StringTable.TextValue43(),
                StringTable.TextValue43(),
                StringTable.BeamDescription(),
                StringTable.CachedText456())
        {
        }

        public override Guid ComponentGuid => new Guid(StringTable.BeamComponentGuid());

        protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.BeamIconName());

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Dropdowns are filled in first because the attributes receive the item and selection
        /// lists when they are constructed.
        /// </summary>
        public override void CreateAttributes()
        {
            if (!IsInitialised)
                InitialiseDropdowns();

            m_attributes = new BeamComponentAttributes(
                this,
                SetSelected,
                DropDownItems,
                SelectedItems,
                SpacerDescriptions);
        }

        #region Parameters

        /// <summary>
        /// Sets up both dropdowns and their spacer captions. The first type and the last
        /// justification start out selected.
        /// </summary>
        protected override void InitialiseDropdowns()
        {
            SpacerDescriptions = new List<string>
            {
                StringTable.TextValue78(),
                StringTable.CachedText476()
            };

            DropDownItems = new List<List<string>>
            {
                types.ToList(),
                justifications.ToList()
            };

            SelectedItems = new List<string>
            {
                types[0],
                justifications[justifications.Length - 1]
            };

            IsInitialised = true;
        }
        #endregion Parameters

        /// <summary>
        /// Stores the label text rather than the position. ReadDropdownIndex later maps the label
        /// back with IndexOf.
        /// </summary>
        public override void SetSelected(int dropdownIndex, int itemIndex)
        {
            SelectedItems[dropdownIndex] = DropDownItems[dropdownIndex][itemIndex];
        }

        #region UI

        /// <summary>
        /// Names of unwired inputs that are currently hidden from the component.
        /// Stored by input name (not by index) so hiding one input does not shift
        /// the cached indices of the others.
        /// </summary>
        private readonly HashSet<string> _hidden_inputs = new HashSet<string>();

        /// <summary>
        /// All input param names in registration order, used to restore hidden inputs
        /// at their original positions. Captured at registration; not persisted.
        /// </summary>
        private List<string> _input_names;
        /// <summary>
        /// Keeps the original parameter instances so a re-shown input is the same object that was
        /// unregistered. Input names must be distinct, because ToDictionary throws on a duplicate
        /// key.
        /// </summary>
        private Dictionary<string, IGH_Param> _input_name_to_param;

        /// <summary>
        /// Adds Beam-specific items to the component context menu: the hide/show
        /// unused inputs toggle, Render Cross Section, Load Arrow Scale and
        /// Release Symbol Scale.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            // The toggle is shown ticked while any input is hidden.
            Menu_AppendItem(
                menu,
                StringTable.ToggleUnusedInputsLabel(),
                ToggleHiddenInputs,
                true,
                _hidden_inputs.Count > 0);

            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, StringTable.RenderCrossSectionLabel(), ToggleRenderCrossSection, true, render_cross_section);

            var arrowScaleRoot = Menu_AppendItem(menu, StringTable.LoadArrowScaleLabel());
            foreach (var s in load_arrow_scales)
            {
                // Each lambda captures its own copy of the loop value, so every submenu item sets
                // its own scale.
                double captured = s;
                string label = captured <= 0 ? StringTable.CachedText474() : captured.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // An item is ticked when it matches the current scale within 1e-9. A loaded scale
                // that is not in the list ticks no item.
                Menu_AppendItem(arrowScaleRoot.DropDown, label, (_, __) => SetLoadArrowScale(captured), true, Math.Abs(load_arrow_scale - captured) < 1e-9);
            }

            var releaseScaleRoot = Menu_AppendItem(menu, StringTable.ReleaseSymbolScaleLabel());
            foreach (var s in release_symbol_scales)
            {
                double captured = s;
                // Scales of zero or less show a text label, and the rest use invariant-culture
                // numbers, so the decimal separator never depends on the locale.
                string label = captured <= 0 ? StringTable.CachedText474() : captured.ToString(System.Globalization.CultureInfo.InvariantCulture);
                Menu_AppendItem(releaseScaleRoot.DropDown, label, (_, __) => SetReleaseSymbolScale(captured), true, Math.Abs(release_symbol_scale - captured) < 1e-9);
            }
        }

        /// <summary>
        /// Hides every unwired input except the curve, or shows all hidden inputs
        /// again when some are currently hidden.
        /// </summary>
        private void ToggleHiddenInputs(object s, EventArgs a)
        {
            // The toggle works both ways: if any input is hidden, all of them are shown again.
            // Otherwise every unwired input except the curve is hidden. If all inputs are wired,
            // nothing is hidden and the menu item stays unticked.
            RecordUndoEvent(StringTable.ToggleUnusedInputsLabel());
            if (_hidden_inputs.Count > 0)
            {
                _hidden_inputs.Clear();
            }
            else
            {
                foreach (var param in Params.Input)
                {
                    // The curve input (same name as the one registered at curve_index) is never
                    // hidden, because a solve cannot run without it.
                    if (param.Name != StringTable.TextValue79() && param.SourceCount == 0)
                        _hidden_inputs.Add(param.Name);
                }
            }

            // Parameters are changed first and the solution is expired second, so the next solve
            // finds indices by name on the new layout.
            ApplyHiddenInputs();
            ExpireSolution(true);
        }

        /// <summary>
        /// Unregisters the hidden inputs and re-registers every other input that is
        /// missing at its original position.
        /// </summary>
        private void ApplyHiddenInputs()
        {
            // Does nothing until RegisterInputParams has captured the full name list.
            if (_input_names == null)
                return;

            // The list is copied first because unregistering changes Params.Input while the loop
            // walks it.
            foreach (var param in Params.Input.ToList())
            {
                if (_hidden_inputs.Contains(param.Name))
                    Params.UnregisterInputParameter(param, false);
            }

            // The position counts only visible names in registration order, so a returning input
            // goes back to its original slot among them. For example, with inputs A, B, C, D and B
            // hidden, a missing C is registered at position 1 and D at 2.
            int position = 0;
            foreach (var inputName in _input_names)
            {
                if (_hidden_inputs.Contains(inputName))
                    continue;

                if (!Params.Input.Any(p => p.Name == inputName) && _input_name_to_param.TryGetValue(inputName, out var stored))
                    Params.RegisterInputParam(stored, position);
                position++;
            }

            // Tells Grasshopper the parameter layout changed so the component redraws.
            Params.OnParametersChanged();
        }

        /// <summary>
        /// Each of these handlers records undo, changes one display setting and expires the
        /// solution so outputs and previews are rebuilt.
        /// </summary>
        private void ToggleRenderCrossSection(object s, EventArgs a)
        {
            RecordUndoEvent(StringTable.RenderCrossSectionLabel());
            render_cross_section = !render_cross_section;
            ExpireSolution(true);
        }

        private void SetLoadArrowScale(double value)
        {
            RecordUndoEvent(StringTable.LoadArrowScaleLabel());
            load_arrow_scale = value;
            ExpireSolution(true);
        }

        private void SetReleaseSymbolScale(double value)
        {
            RecordUndoEvent(StringTable.ReleaseSymbolScaleLabel());
            release_symbol_scale = value;
            ExpireSolution(true);
        }

        #endregion

        #region Register Parameters

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Inputs with default values (id, index, name, orientation, rotation, offset) always
            // have data. The curve has no default and is not optional, so it is the one input a
            // solve cannot go without.
            id_index        = pManager.AddTextParameter(StringTable.TextValue96(),   StringTable.TextValue96(),       StringTable.IdInputDescription(),       GH_ParamAccess.item, string.Empty);
            index_index     = pManager.AddIntegerParameter(StringTable.CachedText529(), StringTable.IndexInputNickname(), StringTable.IndexInputDescription(), GH_ParamAccess.item, 0);
            name_index      = pManager.AddTextParameter(StringTable.LookupString740(), StringTable.TextValue237(),    StringTable.CachedText462(),            GH_ParamAccess.item, StringTable.TextValue43());
            curve_index     = pManager.AddCurveParameter(StringTable.TextValue79(),  StringTable.CachedText353(),     StringTable.CurveInputDescription(),    GH_ParamAccess.item);
            section_index   = pManager.AddGenericParameter(StringTable.TextValue51(), StringTable.CachedText432(),    StringTable.CrossSectionInputDescription(), GH_ParamAccess.item);
            type_index      = pManager.AddIntegerParameter(StringTable.TextValue80(), StringTable.CachedText401(),    StringTable.TypeInputDescription(),     GH_ParamAccess.item);
            justification_index = pManager.AddIntegerParameter(StringTable.CachedText476(), StringTable.CachedText477(), StringTable.JustificationInputDescription(), GH_ParamAccess.item);
            material_index  = pManager.AddGenericParameter(StringTable.TextValue48(), StringTable.CachedText466(),    StringTable.LookupString742(),          GH_ParamAccess.item);

            orientation_index    = pManager.AddVectorParameter(StringTable.OrientationInputName(), StringTable.CachedText468(), StringTable.OrientationInputDescription(), GH_ParamAccess.item, Vector3d.ZAxis);
            rotation_index       = pManager.AddNumberParameter(StringTable.RotationInputName(),    StringTable.CachedText471(), StringTable.CachedText472(),               GH_ParamAccess.item, 0.0);
            offset_index         = pManager.AddVectorParameter(StringTable.CachedText473(),        StringTable.CachedText474(), StringTable.OffsetInputDescription(),      GH_ParamAccess.item, Vector3d.Zero);
            start_release_index  = pManager.AddGenericParameter(StringTable.CachedText478(), StringTable.CachedText479(), StringTable.StartReleaseInputDescription(), GH_ParamAccess.item);
            end_release_index    = pManager.AddGenericParameter(StringTable.CachedText481(), StringTable.CachedText482(), StringTable.EndReleaseInputDescription(),   GH_ParamAccess.item);
            // Loads and properties are read as lists; the other inputs are read as single items.
            load_index           = pManager.AddGenericParameter(StringTable.TextValue112(),  StringTable.CachedText486(), StringTable.LoadsInputDescription(),        GH_ParamAccess.list);
            property_index       = pManager.AddGenericParameter(StringTable.TextValue290(),  StringTable.TextValue291(),  StringTable.CachedText485(),                GH_ParamAccess.list);
            color_index          = pManager.AddColourParameter(StringTable.LookupString743(), StringTable.LookupString744(), StringTable.LookupString745(),          GH_ParamAccess.item);

            // Marking these optional lets the component solve while they are unwired.
            Params.Input[color_index].Optional = true;
            Params.Input[type_index].Optional = true;
            Params.Input[justification_index].Optional = true;
            Params.Input[section_index].Optional = true;
            Params.Input[material_index].Optional = true;
            Params.Input[start_release_index].Optional = true;
            Params.Input[end_release_index].Optional = true;
            Params.Input[property_index].Optional = true;
            Params.Input[load_index].Optional = true;

            // Capture the full input list so hidden inputs can be restored later.
            _input_names = Params.Input.Select(p => p.Name).ToList();
            // This capture happens only at registration, and ApplyHiddenInputs depends on it to
            // put inputs back in order.
            _input_name_to_param = Params.Input.ToDictionary(p => p.Name, p => p);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // SolveInstance writes to outputs by fixed position: 0 assignment, 1 Brep, 2 release
            // symbols, 3 load arrows, 4 message. Reordering these breaks the SetData calls.
            pManager.AddGenericParameter(StringTable.TextValue43(), StringTable.TextValue43(), StringTable.BeamOutputDescription(), GH_ParamAccess.item);
            pManager.AddBrepParameter(StringTable.TextValue81(), StringTable.GeometryOutputNickname(), StringTable.GeometryOutputDescription(), GH_ParamAccess.item);
            pManager.AddGeometryParameter(StringTable.ReleaseSymbolsOutputName(), StringTable.ReleaseSymbolsOutputNickname(), StringTable.ReleaseSymbolsOutputDescription(), GH_ParamAccess.list);
            pManager.AddMeshParameter(StringTable.LoadArrowsOutputName(), StringTable.LoadArrowsOutputNickname(), StringTable.LoadArrowsOutputDescription(), GH_ParamAccess.list);
            pManager.AddTextParameter(StringTable.MessageOutputName(), StringTable.TextValue75(), StringTable.MessageOutputDescription(), GH_ParamAccess.item);
        }

        #endregion

        #region Solve

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // Re-resolve input positions by name; hidden inputs shift the indices.
            id_index = FindInputIndex(StringTable.TextValue96());
            // Any of these lookups can return -1 when the input is hidden, and each read below is
            // guarded against that.
            index_index = FindInputIndex(StringTable.CachedText529());
            name_index = FindInputIndex(StringTable.LookupString740());
            curve_index = FindInputIndex(StringTable.TextValue79());
            section_index = FindInputIndex(StringTable.TextValue51());
            type_index = FindInputIndex(StringTable.TextValue80());
            justification_index = FindInputIndex(StringTable.CachedText476());
            material_index = FindInputIndex(StringTable.TextValue48());
            orientation_index = FindInputIndex(StringTable.OrientationInputName());
            rotation_index = FindInputIndex(StringTable.RotationInputName());
            offset_index = FindInputIndex(StringTable.CachedText473());
            start_release_index = FindInputIndex(StringTable.CachedText478());
            end_release_index = FindInputIndex(StringTable.CachedText481());
            load_index = FindInputIndex(StringTable.TextValue112());
            property_index = FindInputIndex(StringTable.TextValue290());
            color_index = FindInputIndex(StringTable.LookupString743());

            #region Required

            string id = string.Empty;
            string name = StringTable.TextValue43();
            int index = 0;
            Curve curve = null;

            // Only read inputs that are currently present on the component.
            if (id_index >= 0)   da.GetData(id_index, ref id);
            if (name_index >= 0) da.GetData(name_index, ref name);
            if (index_index >= 0) da.GetData(index_index, ref index);

            // Without a curve, the component warns and returns before setting any output or
            // preview.
            if (!da.GetData(curve_index, ref curve) || curve is null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.CurveMissingMessage());
                return;
            }

            // These reads run before ReadDropdownIndex is used in building the assignment, so a
            // wired type or justification value takes part in this solve.
            ReadDropdownOverride(da, type_index, typeIndex);
            ReadDropdownOverride(da, justification_index, justificationIndex);

            GH_CrossSection? section = null;
            string? sectionMessage = null;
            // A failed read leaves the section null. Any diagnostic text is kept in sectionMessage
            // and reported at the end of the solve.
            if (section_index >= 0)
                GH_CrossSection.TryRead(da, section_index, out section, out sectionMessage);

            GH_Material? material = null;
            if (material_index >= 0)
                da.GetData(material_index, ref material);

            #endregion

            #region Optional

            Vector3d orientation = Vector3d.ZAxis;
            double rotation = 0.0;
            Vector3d offset = Vector3d.Zero;

            if (orientation_index >= 0) da.GetData(orientation_index, ref orientation);
            if (rotation_index >= 0) da.GetData(rotation_index, ref rotation);
            if (offset_index >= 0) da.GetData(offset_index, ref offset);

            // Wired release values are written into the persistent arrays, so they stay in effect
            // after the wire is removed.
            if (start_release_index >= 0) ReadReleaseState(da, start_release_index, start_release);
            if (end_release_index >= 0) ReadReleaseState(da, end_release_index, end_release);

            var properties = new List<GH_AssignmentProperties>();
            if (property_index >= 0)
                da.GetDataList(property_index, properties);
            // Null goo items and items with null values are dropped instead of being passed on.
            var propertySet = properties.Where(p => p?.Value != null).Select(p => p.Value).ToList();

            var loadGoos = new List<GH_Load>();
            if (load_index >= 0)
                da.GetDataList(load_index, loadGoos);
            // Added-mass loads are resolved with MassDistribution.None before they are assigned;
            // all other loads pass through unchanged.
            var assignedLoads = loadGoos.Where(p => p?.Value != null).Select(p =>
                p.Value is AddedMassLoad added
                    ? added.ResolveDistribution(MassDistribution.None)
                    : p.Value
            ).ToList();

            #endregion

            // Build the assignment using the current dropdown selections.
            string nm = string.IsNullOrWhiteSpace(name) ? StringTable.TextValue43() : name;
            // A blank or whitespace name falls back to the default label, and the property and the
            // assignment both receive that same name.
            var assignment = new CurveAssignment(
                new BeamProperty(id ?? string.Empty, nm)
                {
                    Section = section?.Value,
                    Material = material?.Value,
                    Type = (BeamType)ReadDropdownIndex(typeIndex)
                })
            {
                Id = id ?? string.Empty,
                Name = nm,
                Index = index,
                Points = ExtractPoints(curve),
                Orientation = new Vector3(orientation.X, orientation.Y, orientation.Z),
                RotationDegrees = rotation,
                Offset = new Vector3(offset.X, offset.Y, offset.Z),
                Justification = (BeamJustification)ReadDropdownIndex(justificationIndex),
                StartRelease = MakeRelease(start_release),
                EndRelease = MakeRelease(end_release),
                Properties = propertySet,
                Loads = assignedLoads,
                Color = ColorConvert.ToCore(ReadColor(da, color_index))
            };

            var geometry = new GH_GeometryAssignment(assignment);
            da.SetData(0, geometry);

            // Only build the cross-section Brep when the component is previewed or
            // something downstream is wired to the Brep output.
            bool wantBrep = !Hidden || (Params.Output.Count > 1 && Params.Output[1].Recipients.Count > 0);
            // beamBrep stays null when building is skipped or fails, and in that case output 1 is
            // left unset.
            Brep? beamBrep = null;
            if (wantBrep && geometry.TryBuildBrep(render_cross_section, out beamBrep))
            {
                da.SetData(1, beamBrep);
            }

            // Preview the Brep when there is one, else fall back to the curve.
            GeometryBase previewGeom = (GeometryBase?)beamBrep ?? curve;
            AddPreview(previewGeom, ColorConvert.ToRhinoOrDefault(assignment.Color));

            // GH-only rendering extras: release symbols + load arrows
            var releaseGeom = ReleaseSymbolBuilder.Build(assignment.Points, assignment.Orientation, assignment.RotationDegrees, start_release, end_release, release_symbol_scale);
            da.SetDataList(2, releaseGeom);
            foreach (var g in releaseGeom)
                AddPreview(g, release_symbol_color);

            // A zero arrow scale skips arrow building, and output 3 is then left unset.
            if (load_arrow_scale > 0)
            {
                var arrows = new List<Mesh>();
                // Only line loads get arrows. A null result from the extruder is skipped, so the
                // arrow count can be smaller than the number of line loads.
                foreach (var load in assignedLoads.OfType<LineLoad>())
                {
                    var arrow = LineLoadExtruder.Build(assignment.Points, assignment.Orientation, assignment.RotationDegrees, load, load_arrow_scale);
                    if (arrow is not null)
                        arrows.Add(arrow);
                }
                da.SetDataList(3, arrows);
            }

            // Surface any cross-section diagnostics on the Message output, alongside a runtime warning.
            if (!string.IsNullOrEmpty(sectionMessage))
            {
                da.SetData(4, sectionMessage);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, sectionMessage);
            }
        }

        /// <summary>
        /// Converts the curve into analysis points: polyline vertices when possible,
        /// the end points for linear curves, otherwise 16 equal divisions.
        /// </summary>
        private static List<Vector3> ExtractPoints(Curve curve)
        {
            // A polyline curve yields its own vertices, which keeps corners exactly where they
            // are.
            var result = new List<Vector3>();
            if (curve.TryGetPolyline(out Polyline polyline))
            {
                foreach (var p in polyline)
                    result.Add(new Vector3(p.X, p.Y, p.Z));
            }
            else
            {
                const int fallback_samples = 16;

                // For linear curves the end points are exactly the curve.
                if (curve.IsLinear())
                {
                    var line_start = curve.PointAtStart;
                    var line_end = curve.PointAtEnd;
                    result.Add(new Vector3(line_start.X, line_start.Y, line_start.Z));
                    result.Add(new Vector3(line_end.X, line_end.Y, line_end.Z));
                }
                else
                {
                    // DivideByCount with ends included gives 17 parameters for 16 segments on an
                    // open curve.
                    var parameters = curve.DivideByCount(fallback_samples, includeEnds: true);
                    if (parameters is not null && parameters.Length > 0)
                    {
                        foreach (var t in parameters)
                        {
                            var p = curve.PointAt(t);
                            result.Add(new Vector3(p.X, p.Y, p.Z));
                        }
                        // On a closed curve the first point is added again at the end so the point
                        // list forms a closed loop.
                        if (curve.IsClosed)
                            result.Add(result[0]);
                    }
                    else
                    {
                        // Last-resort chord fallback for curves that refuse DivideByCount.
                        var start = curve.PointAtStart;
                        var end = curve.PointAtEnd;
                        result.Add(new Vector3(start.X, start.Y, start.Z));
                        result.Add(new Vector3(end.X, end.Y, end.Z));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps the stored label back to its position. If the label is not found, it returns 0
        /// instead of -1, so the enum casts always get a value that exists.
        /// </summary>
        private int ReadDropdownIndex(int dropdownIndex)
        {
            int idx = DropDownItems[dropdownIndex].IndexOf(SelectedItems[dropdownIndex]);
            return idx >= 0 ? idx : 0;
        }

        /// <summary>
        /// Reads a comma-separated release text (one entry per DOF) into the given
        /// state. Empty entries keep their current value.
        /// </summary>
        private void ReadReleaseState(IGH_DataAccess da, int paramIndex, bool[] state)
        {
            // An unwired release input leaves the stored flags untouched, so menu or toggle
            // settings stay in effect.
            if (Params.Input[paramIndex].SourceCount == 0) return;

            IGH_Goo? goo = null;
            if (!da.GetData(paramIndex, ref goo) || goo is null) return;

            // Any value Grasshopper can convert to text is accepted. Text that is empty or only
            // whitespace changes nothing.
            if (!GH_Convert.ToString(goo, out string? text, GH_Conversion.Both) || string.IsNullOrWhiteSpace(text))
                return;

            var parts = text!.Split(',');
            // Only the first six comma-separated entries are used. With three entries, DOFs 3 to 5
            // keep their current values.
            for (int i = 0; i < 6 && i < parts.Length; i++)
            {
                string v = parts[i].Trim();
                // An empty entry such as the middle one in "x,,y" leaves that DOF unchanged.
                if (v.Length == 0) continue;
                // A non-empty entry sets the flag to true when it starts with the prefix string,
                // ignoring case; any other text sets it to false.
                state[i] = v.StartsWith(StringTable.CachedText471(), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The array must hold six entries, and their order gives the six DOF arguments in
        /// sequence.
        /// </summary>
        private static BeamRelease MakeRelease(bool[] state) =>
            new(state[0], state[1], state[2], state[3], state[4], state[5]);

        /// <summary>
        /// Returns the first input with an exactly matching name, or -1 when no input has that
        /// name, for example when it is hidden.
        /// </summary>
        private int FindInputIndex(string name)
        {
            var inputs = Params.Input;
            for (int i = 0; i < inputs.Count; i++)
            {
                if (inputs[i].Name == name)
                    return i;
            }
            return -1;
        }

        #endregion

        #region Persistence

        public override bool Write(GH_IWriter writer)
        {
            // Each release flag is stored under its key followed by the DOF number 0 to 5.
            for (int i = 0; i < 6; i++)
            {
                writer.SetBoolean(StringTable.StartReleaseKey() + i, start_release[i]);
                writer.SetBoolean(StringTable.EndReleaseKey() + i, end_release[i]);
            }
            writer.SetBoolean(StringTable.RenderCrossSectionKey(), render_cross_section);
            writer.SetDouble(StringTable.LoadArrowScaleKey(), load_arrow_scale);
            writer.SetDouble(StringTable.ReleaseSymbolScaleKey(), release_symbol_scale);
            // The count is written before the names so Read knows how many indexed entries to
            // fetch.
            writer.SetInt32(StringTable.HiddenInputCountKey(), _hidden_inputs.Count);
            int k = 0;
            foreach (var name in _hidden_inputs)
                writer.SetString(StringTable.HiddenInputKey(), k++, name);
            // Component state is written before the base class writes parameters and dropdown
            // data.
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            for (int i = 0; i < 6; i++)
            {
                // For every setting, the current value stays as it is when its key is missing from
                // the file.
                bool s = start_release[i];
                if (reader.TryGetBoolean(StringTable.StartReleaseKey() + i, ref s))
                    start_release[i] = s;
                bool e = end_release[i];
                if (reader.TryGetBoolean(StringTable.EndReleaseKey() + i, ref e))
                    end_release[i] = e;
            }
            bool rcs = render_cross_section;
            if (reader.TryGetBoolean(StringTable.RenderCrossSectionKey(), ref rcs))
                render_cross_section = rcs;
            double las = load_arrow_scale;
            if (reader.TryGetDouble(StringTable.LoadArrowScaleKey(), ref las))
                load_arrow_scale = las;
            double res = release_symbol_scale;
            if (reader.TryGetDouble(StringTable.ReleaseSymbolScaleKey(), ref res))
                release_symbol_scale = res;

            // The hidden set is cleared first so a file without hidden names shows every input.
            _hidden_inputs.Clear();
            int hidden_count = 0;
            if (reader.TryGetInt32(StringTable.HiddenInputCountKey(), ref hidden_count))
            {
                for (int k = 0; k < hidden_count; k++)
                {
                    string name = string.Empty;
                    // Empty or missing names are skipped, so a short or damaged list never adds a
                    // blank entry.
                    if (reader.TryGetString(StringTable.HiddenInputKey(), k, ref name) && !string.IsNullOrEmpty(name))
                        _hidden_inputs.Add(name);
                }
            }

            // Apply the saved (input-name-keyed) hide state before the inputs are read by position.
            if (_hidden_inputs.Count > 0)
                ApplyHiddenInputs();
            // The base class restores parameters after the hidden inputs have already been
            // removed, so the saved layout matches the current inputs.
            return base.Read(reader);
        }

        #endregion
    }
}
