/*
 * Creates a structural support at a node for a Grasshopper definition. SolveInstance reads a node,
 * an optional id and plane, per-axis restraint booleans and optional spring stiffness vectors,
 * then outputs a PointAssignment wrapping a SupportProperty and a list of symbol Breps that are
 * also drawn as preview. Restraint state lives in two three-element arrays: ToggleDof flips them,
 * and wired boolean inputs overwrite them on each solve. Three context-menu flags hide or show
 * groups of inputs by unregistering or registering parameters at run time. Write and Read persist
 * the flags and both arrays, and Read rebuilds the matching input layout.
 */
using System.Drawing;
using System.Collections.Generic;
using System;
using System.Linq;

using Grasshopper.Kernel;

using Valdelio.Core.StructuralModels;
using Valdelio.Core.Properties;
using Valdelio.Grasshopper.Types;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Valdelio.Core.Geometry;
using Rhino.Display;
using Rhino.Geometry;

using Localization;

namespace Valdelio.Grasshopper.Components.Loads;

/// <summary>
/// Component to create Support nodes
/// </summary>
public sealed class GH_Support : GH_ValdelioComponent
{
    /// <summary>
    /// Index of the support output parameter
    /// </summary>
    private int OutputSupportIndex;

    /// <summary>
    /// Index of the symbol output parameter
    /// </summary>
    private int OutputSymbolIndex;

    /// <summary>
    /// True when the DoF inputs are hidden
    /// </summary>
    private bool m_hideDofInputs;

    /// <summary>
    /// True when the symbol size inputs are hidden
    /// </summary>
    private bool m_hideSymbolInputs;

    /// <summary>
    /// Array to store translation DoF state
    /// </summary>
    private readonly bool[] m_translation = [true, true, true];

    /// <summary>
    /// Array to store rotation DoF state
    /// </summary>
    private readonly bool[] m_rotation = new bool[3];

    /// <summary>
    /// True when the spring vector inputs are hidden
    /// </summary>
    private bool m_hideSpringVectorInputs = true;

    /// <summary>
    /// Name and nickname get the same text. At construction all three translations are restrained
    /// and all three rotations are free, because m_translation starts true and m_rotation starts
    /// false.
    /// </summary>
    public GH_Support()
      : base(StringTable.TextValue44(), StringTable.TextValue44(), StringTable.LookupString1146(), StringTable.LookupString996())
    {
    }

    /// <inheritdoc />
    public override Guid ComponentGuid => new(StringTable.LookupString1147());

    /// <inheritdoc />
    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.LookupString1148());

    /// <inheritdoc />
    public override GH_Exposure Exposure => GH_Exposure.primary;

    /// <summary>Per-axis translation DoF state (X, Y, Z). True = restrained.</summary>
    public IReadOnlyList<bool> Translation => m_translation;

    /// <summary>Per-axis rotation DoF state (X, Y, Z). True = restrained.</summary>
    public IReadOnlyList<bool> Rotation => m_rotation;

    /// <summary>Toggle a translation or rotation restraint and refresh the canvas.</summary>
    /// <param name="rotation">True for rotational DoF, false for translational.</param>
    /// <param name="axis">0=X, 1=Y, 2=Z.</param>
    public void ToggleDof(bool rotation, int axis)
    {
        // An axis outside 0–2 returns at once, so no undo record is written and the solution is
        // not expired.
        if (axis < 0 || axis > 2) return;
        // The undo event is recorded before the flip, so undoing it restores the previous state.
        // One of two texts is picked by DoF kind.
        RecordUndoEvent(rotation ? StringTable.LookupString1150() : StringTable.LookupString1149());
        // The flip writes the shared array that SolveInstance reads. A wired boolean input for the
        // same axis overwrites it again on the next solve.
        if (rotation) m_rotation[axis] = !m_rotation[axis];
        else          m_translation[axis] = !m_translation[axis];
        // ExpireSolution(true) reruns SolveInstance, so the SupportProperty and the symbol Breps
        // pick up the new state.
        ExpireSolution(true);
    }

    /// <inheritdoc />
    public override void CreateAttributes()
    {
        // Replaces the default attributes with SupportComponentAttributes, built around this
        // component.
        m_attributes = new SupportComponentAttributes(this);
    }

    /// <summary>
    /// Six DoF inputs in fixed order: three translations, then three rotations, each carrying its
    /// index into m_translation or m_rotation. The same table drives registration, re-insertion,
    /// removal and reading. Every lookup matches on Name, so these names must not clash with other
    /// inputs.
    /// </summary>
    private static readonly (string name, bool rotation, int axis)[] s_dofParams =
        [
            (StringTable.TextValue87(), false, 0), (StringTable.TextValue88(), false, 1), (StringTable.TextValue89(), false, 2),
            (StringTable.TextValue90(), true,  0), (StringTable.TextValue91(), true,  1), (StringTable.TextValue92(), true, 2)
        ];

    /// <summary>
    /// Symbol size inputs with default values 1.0 and 0.6. These equal the starting values
    /// SolveInstance uses before it reads them.
    /// </summary>
    private static readonly (string name, string nick, string desc, double fallback)[] s_symbolParams =
        [
            (StringTable.LookupString1167(), StringTable.LookupString1172(), StringTable.LookupString1173(), 1.0),
            (StringTable.LookupString1168(), StringTable.LookupString1174(), StringTable.LookupString1175(), 0.6)
        ];

    /// <inheritdoc />
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // Input 0 is the integer id. It is optional, so when it is empty SolveInstance keeps its
        // default of 0.
        pManager.AddIntegerParameter(StringTable.TextValue96(), StringTable.TextValue96(), StringTable.LookupString1151(), GH_ParamAccess.item);
        pManager[0].Optional = true;
        // The node input is generic and required. SolveInstance expects a GH_Node carrying a
        // Value.
        pManager.AddGenericParameter(StringTable.TextValue45(), StringTable.TextValue45(), StringTable.LookupString1152(), GH_ParamAccess.item);
        foreach (var (name, rotation, axis) in s_dofParams)
        {
            // The description is joined from fixed texts. One text is chosen by DoF kind and one
            // element of LookupString731() is picked by the axis index 0–2. UpdateDofInputs builds
            // the same text when it re-creates these inputs.
            int idx = pManager.AddBooleanParameter(
                name, name,
                $"{StringTable.LookupString1153()}{(rotation ? StringTable.LookupString1155() : StringTable.LookupString1154())}{StringTable.TextValue142()}{StringTable.LookupString731()[axis]}{StringTable.LookupString1156()}",
                GH_ParamAccess.item);
            pManager[idx].Optional = true;
        }
        // The plane defaults to WorldXY and is passed to the symbol builder.
        pManager.AddPlaneParameter(StringTable.CachedText672(), StringTable.LookupString1157(), StringTable.LookupString1158(), GH_ParamAccess.item, Plane.WorldXY);
        foreach (var (name, nick, desc, fallback) in s_symbolParams)
        {
            // Each symbol input gets its table fallback as default data, so an unwired input still
            // yields 1.0 or 0.6.
            int idx = pManager.AddNumberParameter(name, nick, desc, GH_ParamAccess.item, fallback);
            pManager[idx].Optional = true;
        }
        // The colour is optional. SolveInstance reads it by name through ReadColorByName.
        int colorIdx = pManager.AddColourParameter(StringTable.LookupString743(), StringTable.LookupString744(), StringTable.LookupString745(), GH_ParamAccess.item);
        pManager[colorIdx].Optional = true;
    }
    /// <summary>
    /// The spring stiffness inputs are never registered in RegisterInputParams. They exist only
    /// while m_hideSpringVectorInputs is false, and UpdateSpringVectorInputs adds them.
    /// </summary>
    private static readonly (string name, string nick, string desc)[] s_springVectorParams =
        [
            (StringTable.LookupString1165(), StringTable.LookupString1176(), StringTable.LookupString1177()),
            (StringTable.LookupString1166(), StringTable.LookupString1178(), StringTable.LookupString1179())
        ];

    /// <inheritdoc />
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        // The indices are stored so SolveInstance can set outputs by position. The support is one
        // item and the symbols are a list.
        OutputSupportIndex = pManager.AddGenericParameter(StringTable.TextValue44(), StringTable.LookupString1159(), StringTable.LookupString1160(), GH_ParamAccess.item);
        OutputSymbolIndex = pManager.AddBrepParameter(StringTable.TextValue81(), StringTable.LookupString1143(), StringTable.LookupString1161(), GH_ParamAccess.list);
    }

    /// <inheritdoc />
    protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {
        base.AppendAdditionalComponentMenuItems(menu);
        // Each menu item shows a check mark while its group is hidden. Clicking it runs the
        // matching toggle handler.
        Menu_AppendItem(menu, StringTable.LookupString1162(), Menu_ToggleDofInputs, true, m_hideDofInputs);
        Menu_AppendItem(menu, StringTable.LookupString1163(), Menu_ToggleSymbolInputs, true, m_hideSymbolInputs);

        // This flag starts true, so a new component shows this item checked and has no spring
        // inputs.
        Menu_AppendItem(menu, StringTable.LookupString1164(), Menu_ToggleSpringVectorInputs, true, m_hideSpringVectorInputs);
    }

    /// <summary>
    /// Every toggle handler follows the same order: record undo, flip the flag, rebuild the inputs,
    /// then expire so the solve sees the new layout.
    /// </summary>
    private void Menu_ToggleSpringVectorInputs(object sender, System.EventArgs e)
    {
        RecordUndoEvent(StringTable.LookupString1164());
        m_hideSpringVectorInputs = !m_hideSpringVectorInputs;
        UpdateSpringVectorInputs();
        ExpireSolution(true);
    }

    private void UpdateSpringVectorInputs()
    {
        // Presence of the whole group is judged by its first parameter's name alone.
        bool params_already_exists = Params.Input.Any(a => a.Name == s_springVectorParams[0].name);

        // The method acts only when the flag and the current layout disagree, so a repeated call
        // changes nothing.
        if (m_hideSpringVectorInputs && params_already_exists)
        {
            foreach (var vp in s_springVectorParams)
            {
                // Each parameter is looked up separately and skipped when already gone.
                var existing = Params.Input.FirstOrDefault(a => a.Name == vp.name);
                if (existing is not null)
                    Params.UnregisterInputParameter(existing);
            }
            // OnParametersChanged is raised once after the whole group has been removed.
            Params.OnParametersChanged();
        }
        else if (!m_hideSpringVectorInputs && !params_already_exists)
        {
            // The vectors are appended at the end of the input list, after any inputs already
            // there.
            foreach (var vp in s_springVectorParams)
            {
                var parameter = new Param_Vector
                {
                    Name = vp.name,
                    NickName = vp.nick,
                    Description = vp.desc,
                    Access = GH_ParamAccess.item,
                    Optional = true,
                };
                Params.RegisterInputParam(parameter);
            }
            Params.OnParametersChanged();
        }
    }

/// <summary>
/// Same sequence as the spring toggle, applied to the six DoF inputs.
/// </summary>
private void Menu_ToggleDofInputs(object sender, System.EventArgs e)
    {
        RecordUndoEvent(StringTable.LookupString1162());
        m_hideDofInputs = !m_hideDofInputs;
        UpdateDofInputs();
        ExpireSolution(true);
    }

    private void UpdateDofInputs()
    {
        // Presence is judged by the first DoF name in s_dofParams.
        bool params_already_exists = Params.Input.Any(a => a.Name == s_dofParams[0].name);

        if (m_hideDofInputs && params_already_exists)
        {
            // Removing these inputs does not reset m_translation or m_rotation, so the last stored
            // restraints stay in force while the inputs are hidden.
            foreach (var (name, _, _) in s_dofParams)
            {
                var existing = Params.Input.FirstOrDefault(a => a.Name == name);
                if (existing != null)
                    Params.UnregisterInputParameter(existing);
            }

            Params.OnParametersChanged();
        }
        else if (!m_hideDofInputs && !params_already_exists)
        {
            // The booleans are re-inserted right after the node input. With the node at index 1,
            // key starts at 2 and the six inputs take indices 2–7 in table order. If no node input
            // is found, FindIndex returns -1 and they go first.
            int key = Params.Input.FindIndex(a => a.Name == StringTable.TextValue45()) + 1;
            foreach (var (name, rotation, axis) in s_dofParams)
            {
                var parameter = new Param_Boolean
                {
                    Name = name,
                    NickName = name,
                    Description = $"{StringTable.LookupString1153()}{(rotation ? StringTable.LookupString1155() : StringTable.LookupString1154())}{StringTable.TextValue142()}{StringTable.LookupString731()[axis]}{StringTable.LookupString1156()}",
                    Access = GH_ParamAccess.item,
                    Optional = true,
                };
                // The post-increment puts each new input one slot after the previous one, so their
                // table order is kept.
                Params.RegisterInputParam(parameter, key++);
            }

            Params.OnParametersChanged();
        }
    }

    private void Menu_ToggleSymbolInputs(object sender, System.EventArgs e)
    {
        RecordUndoEvent(StringTable.LookupString1163());
        m_hideSymbolInputs = !m_hideSymbolInputs;
        UpdateSymbolInputs();
        ExpireSolution(true);
    }

    private void UpdateSymbolInputs()
    {
        // Presence is judged by the first symbol size name.
        bool params_already_exists = Params.Input.Any(a => a.Name == s_symbolParams[0].name);

        if (m_hideSymbolInputs && params_already_exists)
        {
            foreach (var sp in s_symbolParams)
            {
                var existing = Params.Input.FirstOrDefault(a => a.Name == sp.name);
                if (existing != null)
                    Params.UnregisterInputParameter(existing);
            }

            Params.OnParametersChanged();
        }
        else if (!m_hideSymbolInputs && !params_already_exists)
        {
            // Re-created symbol inputs are appended at the end, not at their registration
            // position. They may therefore follow the colour or spring inputs.
            foreach (var (name, nick, desc, fallback) in s_symbolParams)
            {
                var parameter = new Param_Number
                {
                    Name = name,
                    NickName = nick,
                    Description = desc,
                    Access = GH_ParamAccess.item,
                    Optional = true,
                };
                // Setting persistent data makes a re-shown input start at 1.0 or 0.6 instead of
                // empty.
                parameter.SetPersistentData(fallback);
                Params.RegisterInputParam(parameter);
            }

            Params.OnParametersChanged();
        }
    }

    /// <inheritdoc />
    protected override void SolveInstance(IGH_DataAccess da)
    {
        // The id stays 0 when its input is empty. It is formatted into both the support id and the
        // assignment id.
        int id = 0;
        GH_Node? node = null;
        da.GetData(StringTable.TextValue96(), ref id);

        // A missing node, or a node without a Value, gives a warning and returns before any output
        // is set.
        if (!da.GetData(StringTable.TextValue45(), ref node) || node?.Value == null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.LookupString1145());
            return;
        }

        // The plane stays WorldXY when the input is empty.
        var plane = Plane.WorldXY;
        da.GetData(StringTable.CachedText672(), ref plane);

        // Extract boolean values for each DoF restraint

        for (int i = 0; i < s_dofParams.Length; ++i)
        {
            var (name, rotation, axis) = s_dofParams[i];

            var parameter = Params.Input.FirstOrDefault(a => a.Name == name);
            // Only inputs that exist and have a source are read. Hidden or unwired ones leave the
            // stored state, set by ToggleDof or by Read, untouched.
            if (parameter is null || parameter.SourceCount == 0) continue;

            bool value = false;
            // A successful read writes into the shared arrays. The wired value is therefore saved
            // by Write and stays after the wire is removed.
            if (da.GetData(name, ref value))
            {
                if (rotation) m_rotation[axis] = value;
                else          m_translation[axis] = value;
            }
        }
        // Both id strings come from the integer, so id 7 gives "7". The six restraints are copied
        // from the arrays as they stand after the loop.
        var support = new SupportProperty($"{id}", StringTable.TextValue44())
        {
            Tx = m_translation[0], Ty = m_translation[1], Tz = m_translation[2],
            Rx = m_rotation[0],    Ry = m_rotation[1],    Rz = m_rotation[2],
        };

        // Stiffnesses are read only while the spring inputs are shown. Each read also checks that
        // the input exists, because the flag and the layout are changed in separate steps.
        if (!m_hideSpringVectorInputs)
        {
            // The vector components map one to one. For example, (1000, 0, 500) gives Kx = 1000,
            // Ky = 0, Kz = 500. When nothing is read, the K values are not set here.
            var translationStiffness = Vector3d.Zero;
            if (Params.Input.Any(a => a.Name == StringTable.LookupString1165()) && da.GetData(StringTable.LookupString1165(), ref translationStiffness))
            {
                support.Kx = translationStiffness.X;
                support.Ky = translationStiffness.Y;
                support.Kz = translationStiffness.Z;
            }

            var rotationStiffness = Vector3d.Zero;
            if (Params.Input.Any(a => a.Name == StringTable.LookupString1166()) && da.GetData(StringTable.LookupString1166(), ref rotationStiffness))
            {
                support.Krx = rotationStiffness.X;
                support.Kry = rotationStiffness.Y;
                support.Krz = rotationStiffness.Z;
            }
        }

        // The assignment takes the same id, the node position and the input colour, converted to
        // the core colour type.
        var support_point = new PointAssignment(support)
        {
            Id = $"{id}",
            Name = StringTable.TextValue44(),
            Point = node.Value.Position,
            Color = ColorConvert.ToCore(ReadColorByName(da, StringTable.LookupString743()))
        };

        // Set outputs
        da.SetData(OutputSupportIndex, new GH_GeometryAssignment(support_point));

        // Draw symbol
        var colorRhino = ColorConvert.ToRhinoOrDefault(support_point.Color);

        // Hidden symbol inputs give an empty symbol list rather than leaving the output unset.
        if (m_hideSymbolInputs)
        {
            da.SetDataList(OutputSymbolIndex, new List<Brep>());
        }
        else
        {
            // These starting values match the s_symbolParams fallbacks. They stay in place if a
            // size input is missing.
            double size = 1;
            double boxSize = 0.6;
            da.GetData(StringTable.LookupString1167(), ref size);
            da.GetData(StringTable.LookupString1168(), ref boxSize);

            // The node position is copied component-wise into a Rhino Point3d for the builder.
            var position = node.Value.Position;
            // The builder receives the arrays themselves, already updated by this solve's wired
            // inputs.
            var symbols = SupportSymbolBuilder.Build(
                new Point3d(position.X, position.Y, position.Z), plane,
                m_translation, m_rotation, size, boxSize);
            da.SetDataList(OutputSymbolIndex, symbols);
            // Each Brep is previewed in the assignment colour, or in a default colour when
            // ToRhinoOrDefault falls back.
            foreach (var brep in symbols)
                AddPreview(brep, colorRhino);
        }
    }

    /// <summary>
    /// Writes the component to a GH_IWriter.
    /// </summary>
    /// <param name="writer">The GH_IWriter that represents the storage archive.</param>
    /// <returns>True on success; false on failure.</returns>
    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        // The component's own values are written before base.Write. The per-axis keys are a prefix
        // plus the index; axis 2 gives CachedText401() + "2".
        writer.SetBoolean(StringTable.LookupString1169(), m_hideDofInputs);
        writer.SetBoolean(StringTable.LookupString1170(), m_hideSymbolInputs);
        writer.SetBoolean(StringTable.LookupString1171(), m_hideSpringVectorInputs);
        for (int i = 0; i < 3; ++i)
        {
            writer.SetBoolean(StringTable.CachedText401() + $"{i}", m_translation[i]);
            writer.SetBoolean(StringTable.CachedText471() + $"{i}", m_rotation[i]);
        }
        return base.Write(writer);
    }

    /// <summary>
    /// Reads the component from a GH_IReader.
    /// </summary>
    /// <param name="reader">The GH_IReader that represents the storage archive.</param>
    /// <returns>True on success; false on failure.</returns>
    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        // Each flag is reset to the layout RegisterInputParams builds before the stored value is
        // read. A file without a key therefore gets DoF and symbol inputs shown and spring inputs
        // hidden.
        m_hideDofInputs = false;
        if (reader.ItemExists(StringTable.LookupString1169()))
            m_hideDofInputs = reader.GetBoolean(StringTable.LookupString1169());

        m_hideSymbolInputs = false;
        if (reader.ItemExists(StringTable.LookupString1170()))
            m_hideSymbolInputs = reader.GetBoolean(StringTable.LookupString1170());
        m_hideSpringVectorInputs = true;
        if (reader.ItemExists(StringTable.LookupString1171()))
            m_hideSpringVectorInputs = reader.GetBoolean(StringTable.LookupString1171());

        // TryGetBoolean leaves the current value when a key is absent. A file without these keys
        // keeps the constructor state: translations restrained, rotations free.
        for (int i = 0; i < 3; ++i)
        {
            bool t = m_translation[i];
            if (reader.TryGetBoolean(StringTable.CachedText401() + $"{i}", ref t)) m_translation[i] = t;

            bool r = m_rotation[i];
            if (reader.TryGetBoolean(StringTable.CachedText471() + $"{i}", ref r))  m_rotation[i]    = r;
        }

        // Only departures from the default layout need a rebuild: hiding the DoF or symbol inputs,
        // or showing the spring inputs. Each Update call checks presence itself, so nothing
        // happens if the layout already matches.
        if (m_hideDofInputs) UpdateDofInputs();
        if (m_hideSymbolInputs) UpdateSymbolInputs();
        if (!m_hideSpringVectorInputs) UpdateSpringVectorInputs();

        // base.Read runs after the layout has been adjusted to the stored flags.
        return base.Read(reader);
    }
}
