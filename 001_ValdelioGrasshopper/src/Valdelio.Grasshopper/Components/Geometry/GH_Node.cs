/*
 * Builds a CGeometry.Node from an optional source node, an optional property id and an optional
 * point, and outputs the node, its id and its position, plus optional text dot and text outputs.
 * SolveInstance lets the id and point inputs override the source node's own values. Three flags
 * set from the context menu and saved by Write and Read drive parameter rebuilding: the hide flag
 * adds or removes the three shared inputs and outputs by connection state, and the two text flags
 * add or remove two geometry outputs. AddedToDocument replays that rebuilding for flags restored
 * from a file.
 */
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Drawing;
using CGeometry = Valdelio.Core.Geometry;
using l10n = Localization.StringTable;

namespace Valdelio.Grasshopper.Components.Geometry;

public sealed class GH_Node : GH_ValdelioComponent
{
    /// <summary>
    /// Names shared by the first three inputs and the first three outputs; their order here sets
    /// where a re-created parameter is inserted, as counted by GetRegularOutputIndex.
    /// </summary>
    private static readonly string[] DependentOutputParamNames = new[]
    {
        l10n.TextValue45(),
        l10n.TextValue96(),
        l10n.TextValue86(),
    };

    /// <summary>
    /// Flags toggled from the context menu; each change rebuilds parameters, and Write and Read
    /// persist all three.
    /// </summary>
    private bool _textEnabled;
    private bool _hideUnconnected;
    private bool _textDotEnabled;

    public GH_Node() : base(l10n.TextValue45(), l10n.TextValue45(), l10n.NodeDescription(), l10n.GEOMETRY())
    {
    }

    public override Guid ComponentGuid => new Guid(l10n.NodeGUID());

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(l10n.IconNode());

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddGenericParameter(l10n.TextValue45(), l10n.TextValue45(), l10n.NodeInputDescription(), GH_ParamAccess.item);
        pManager.AddIntegerParameter(l10n.TextValue96(), l10n.TextValue96(), l10n.PropertyIdInputDescription(), GH_ParamAccess.item);
        pManager.AddPointParameter(l10n.TextValue86(), l10n.LookupString1029(), l10n.PositionInputDescription(), GH_ParamAccess.item);

        pManager[0].Optional = true;
        pManager[1].Optional = true;
        pManager[2].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter(l10n.TextValue45(), l10n.TextValue45(), l10n.NodeResultDescription(), GH_ParamAccess.item);
        pManager.AddIntegerParameter(l10n.TextValue96(), l10n.TextValue96(), l10n.PropertyIdResultDescription(), GH_ParamAccess.item);
        pManager.AddPointParameter(l10n.TextValue86(), l10n.LookupString1029(), l10n.PositionInputDescription(), GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        // Indices are looked up by name because UpdateOutputs can remove any of these inputs; a
        // removed one yields -1 and is skipped below.
        var nodeIndex = Params.IndexOfInputParam(l10n.TextValue45());
        var propertyIdIndex = Params.IndexOfInputParam(l10n.TextValue96());
        var positionIndex = Params.IndexOfInputParam(l10n.TextValue86());

        CGeometry.Node? sourceNode = null;

        if (nodeIndex >= 0)
        {
            Types.GH_Node? ghSourceNode = null;
            // A wrapper whose Value is null is treated the same as no source node.
            if (da.GetData(nodeIndex, ref ghSourceNode) && ghSourceNode?.Value is not null)
            {
                sourceNode = ghSourceNode.Value;
            }
        }

        // Get position
        var position = Point3d.Unset;
        // Point3d.Unset is not valid, so an unconnected or unset point leaves hasPosition false.
        var hasPosition = positionIndex >= 0 && da.GetData(positionIndex, ref position) && position.IsValid;

        // Get propertyId
        var propertyIdInput = 0;
        var hasPropertyIdInput = propertyIdIndex >= 0 && da.GetData(propertyIdIndex, ref propertyIdInput);

        // Determine result node
        if (sourceNode is null && !hasPosition)
        {
            // With neither a source node nor a valid point there is nothing to build, so every
            // output is left without data.
            return;
        }

        // An explicit point wins over the source node's position, e.g. a source at (1,2,3) with a
        // point input of (5,0,0) gives (5,0,0).
        var resultPosition = hasPosition
            ? RhinoShared.ModelConvert.ToVector3(position)
            : (sourceNode?.Position ?? new CGeometry.Vector3(0, 0, 0));

        // The id input wins over the source node's id and -1 marks a node without one, e.g. source
        // id 7 with no id input gives 7, while an id input of 12 gives 12.
        var resultNode = new CGeometry.Node(
            hasPropertyIdInput ? propertyIdInput : (sourceNode?.Id ?? -1),
            resultPosition);

        // Set outputs
        var resultIndex = Params.IndexOfOutputParam(l10n.TextValue45());
        var propertyIdOutputIndex = Params.IndexOfOutputParam(l10n.TextValue96());
        var positionOutputIndex = Params.IndexOfOutputParam(l10n.TextValue86());

        var outPosition = new Point3d(resultPosition.X, resultPosition.Y, resultPosition.Z);

        if (resultIndex >= 0)
        {
            da.SetData(resultIndex, new Types.GH_Node(resultNode));
        }
        // A node with id -1 writes nothing to the id output.
        if (propertyIdOutputIndex >= 0 && resultNode.Id != -1)
        {
            da.SetData(propertyIdOutputIndex, resultNode.Id);
        }
        if (positionOutputIndex >= 0)
        {
            da.SetData(positionOutputIndex, outPosition);
        }

        // Label for the optional text outputs; id -1 shows the localized unknown-id string instead
        // of a number.
        var nodeText = resultNode.Id == -1 ? l10n.UnknownPropertyId() : resultNode.Id.ToString();

        // Text dot
        var pointDotIndex = Params.IndexOfOutputParam(l10n.NodeDotOutputName());
        // These outputs only exist while their flags are on, so this index check is where the
        // flags take effect during a solve.
        if (pointDotIndex >= 0)
        {
            da.SetData(pointDotIndex, new TextDot(nodeText, outPosition));
        }

        // Text
        var textIndex = Params.IndexOfOutputParam(l10n.NodeTextOutputName());
        if (textIndex >= 0)
        {
            var textEntity = CreateTextEntity(nodeText, outPosition);
            // With no active document or dimension style the text output stays empty.
            if (textEntity is not null)
            {
                da.SetData(textIndex, textEntity);
            }
        }
    }

    /// <summary>
    /// Builds a text entity with the active document's current dimension style on a plane parallel
    /// to world XY, offset from the point by 0.4 times the text height in X and Y. Example: text
    /// height 2.5 moves the origin by (1, 1, 0); a height of 0 or less uses 1, giving (0.4, 0.4,
    /// 0).
    /// </summary>
    private static TextEntity? CreateTextEntity(string text, Point3d position)
    {
        var ds = Rhino.RhinoDoc.ActiveDoc?.DimStyles?.Current;
        if (ds is null)
        {
            return null;
        }

        var scale = ds.TextHeight > 0 ? ds.TextHeight : 1.0;
        var plane = new Plane(position + new Vector3d(scale * 0.4, scale * 0.4, 0), Vector3d.XAxis, Vector3d.YAxis);

        return TextEntity.Create(text, plane, ds, false, 0, 0);
    }

    /// <summary>
    /// Adds three checkable items whose checked state mirrors the current flags.
    /// </summary>
    protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {
        base.AppendAdditionalComponentMenuItems(menu);

        Menu_AppendItem(menu, l10n.ShowAlldataAttributes(), HideUnconnectedToggle, true, _hideUnconnected);
        Menu_AppendSeparator(menu);
        Menu_AppendItem(menu, l10n.EnableTextDot(), ShowTextDotToggle, true, _textDotEnabled);
        Menu_AppendItem(menu, l10n.EnableText(), ShowTextToggle, true, _textEnabled);
    }

    /// <summary>
    /// Each toggle records undo before flipping its flag, rebuilds the affected parameters, then
    /// expires the solution so outputs are recomputed with the new layout.
    /// </summary>
    private void HideUnconnectedToggle(object sender, EventArgs e)
    {
        RecordUndoEvent(l10n.ShowAlldataAttributes());
        _hideUnconnected = !_hideUnconnected;
        UpdateOutputs();
        ExpireSolution(true);
    }

    private void ShowTextDotToggle(object sender, EventArgs e)
    {
        RecordUndoEvent(l10n.ToggleTextDotUndo());
        _textDotEnabled = !_textDotEnabled;
        UpdateTextOutputs();
        ExpireSolution(true);
    }

    private void ShowTextToggle(object sender, EventArgs e)
    {
        RecordUndoEvent(l10n.ToggleTextUndo());
        _textEnabled = !_textEnabled;
        UpdateTextOutputs();
        ExpireSolution(true);
    }

    /// <summary>
    /// Brings both geometry outputs in line with their flags, then signals that parameters changed
    /// and expires the attribute layout so the component is redrawn.
    /// </summary>
    private void UpdateTextOutputs()
    {
        EnsureTextOutput(l10n.NodeDotOutputName(), _textDotEnabled, l10n.TextDotOutputDescription());
        EnsureTextOutput(l10n.NodeTextOutputName(), _textEnabled, l10n.TextOutputDescription());

        Params.OnParametersChanged();
        Attributes?.ExpireLayout();
    }

    /// <summary>
    /// Registers a geometry output when enabled and absent, removes it when disabled and present,
    /// and otherwise does nothing, so calling it again with the same flag changes nothing.
    /// </summary>
    private void EnsureTextOutput(string paramName, bool enable, string description)
    {
        var index = Params.IndexOfOutputParam(paramName);
        if (enable && index < 0)
        {
            var output = new Param_Geometry
            {
                Name = paramName,
                NickName = paramName,
                Description = description,
                Access = GH_ParamAccess.item
            };
            Params.RegisterOutputParam(output);
        }
        else if (!enable && index >= 0)
        {
            Params.UnregisterOutputParameter(Params.Output[index]);
        }
    }

    /// <summary>
    /// Flags restored by Read are applied to the parameters in the callback ScheduleSolution runs
    /// 20 ms later; with every flag off the registered layout already matches and nothing is
    /// scheduled.
    /// </summary>
    public override void AddedToDocument(GH_Document document)
    {
        base.AddedToDocument(document);
        if (document is not null && (_hideUnconnected || _textEnabled || _textDotEnabled))
        {
            document.ScheduleSolution(20, sender =>
            {
                if (_hideUnconnected)
                {
                    UpdateOutputs();
                }
                UpdateTextOutputs();
            });
        }
    }

    /// <summary>
    /// Syncs the shared parameters on the input side ('m') and the output side ('w'), then
    /// refreshes the layout.
    /// </summary>
    private void UpdateOutputs()
    {
        UpdateParamSet('m');
        UpdateParamSet('w');

        Params.OnParametersChanged();
        Attributes?.ExpireLayout();
    }

    /// <summary>
    /// 'm' selects inputs and any other char selects outputs. With the hide flag off all three
    /// names are wanted and missing ones are re-created; with it on only connected ones stay. An
    /// already removed parameter counts as unconnected, so while hiding it is never re-added.
    /// </summary>
    private void UpdateParamSet(char paramSet)
    {
        for (var i = 0; i < DependentOutputParamNames.Length; i++)
        {
            var name = DependentOutputParamNames[i];

            var index = paramSet == 'm' ? Params.IndexOfInputParam(name) : Params.IndexOfOutputParam(name);
            var exists = index >= 0;
            // Inputs count as connected when they have sources, outputs when they have recipients.
            var isConnected = exists && (paramSet == 'm' ? Params.Input[index].SourceCount > 0 : Params.Output[index].Recipients.Count > 0);

            var wantsDependentOutput = !_hideUnconnected || isConnected;

            if (wantsDependentOutput && !exists)
            {
                var position = GetRegularOutputIndex(name, paramSet);
                if (paramSet == 'm')
                {
                    Params.RegisterInputParam(CreateRegularOutput(name, true), position);
                }
                else
                {
                    Params.RegisterOutputParam(CreateRegularOutput(name, false), position);
                }
            }
            else if (!wantsDependentOutput && exists)
            {
                if (paramSet == 'm')
                {
                    Params.UnregisterInputParameter(Params.Input[index]);
                }
                else
                {
                    Params.UnregisterOutputParameter(Params.Output[index]);
                }
            }
        }
    }

    /// <summary>
    /// Counts how many names before paramName in DependentOutputParamNames currently exist on the
    /// chosen side, which is its insertion index when the shared parameters hold the leading slots
    /// in array order. Example: with the first name absent and the second present, the third is
    /// inserted at 1.
    /// </summary>
    private int GetRegularOutputIndex(string paramName, char paramSet)
    {
        var outputIndex = 0;

        for (var i = 0; i < DependentOutputParamNames.Length; i++)
        {
            var name = DependentOutputParamNames[i];
            if (name == paramName)
            {
                break;
            }

            var currentIndex = paramSet == 'm' ? Params.IndexOfInputParam(name) : Params.IndexOfOutputParam(name);
            if (currentIndex >= 0)
            {
                outputIndex++;
            }
        }

        return outputIndex;
    }

    /// <summary>
    /// Re-creates one shared parameter with the same names and access as registration; as an input
    /// it is optional, as an output not. A name outside DependentOutputParamNames yields null,
    /// which UpdateParamSet cannot pass since it only iterates that array.
    /// </summary>
    private static IGH_Param CreateRegularOutput(string paramName, bool isInput)
    {
        if (paramName == l10n.TextValue45())
        {
            return new Param_GenericObject
            {
                Name = l10n.TextValue45(),
                NickName = l10n.TextValue45(),
                Description = isInput ? l10n.NodeInputDescription() : l10n.NodeResultDescription(),
                Access = GH_ParamAccess.item,
                Optional = isInput
            };
        }

        if (paramName == l10n.TextValue96())
        {
            return new Param_Integer
            {
                Name = l10n.TextValue96(),
                NickName = l10n.TextValue96(),
                Description = isInput ? l10n.PropertyIdInputDescription() : l10n.PropertyIdResultDescription(),
                Access = GH_ParamAccess.item,
                Optional = isInput
            };
        }

        if (paramName == l10n.TextValue86())
        {
            return new Param_Point
            {
                Name = l10n.TextValue86(),
                NickName = l10n.LookupString1029(),
                Description = l10n.PositionInputDescription(),
                Access = GH_ParamAccess.item,
                Optional = isInput
            };
        }

        return null!;
    }

    /// <summary>
    /// The hide flag and the two text flags are written under their own keys ahead of the base
    /// data.
    /// </summary>
    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        writer.SetBoolean(l10n.NodeGhDotEnabled(), _hideUnconnected);
        writer.SetBoolean(l10n.NodeGhTextDotEnabled(), _textDotEnabled);
        writer.SetBoolean(l10n.NodeGhTextDotText(), _textEnabled);
        return base.Write(writer);
    }

    /// <summary>
    /// Any key not present leaves its flag false, so a file without these keys loads with every
    /// extra off.
    /// </summary>
    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        _hideUnconnected = false;

        if (reader.ItemExists(l10n.NodeGhDotEnabled()))
        {
            _hideUnconnected = reader.GetBoolean(l10n.NodeGhDotEnabled());
        }

        _textDotEnabled = reader.ItemExists(l10n.NodeGhTextDotEnabled()) && reader.GetBoolean(l10n.NodeGhTextDotEnabled());
        _textEnabled = reader.ItemExists(l10n.NodeGhTextDotText()) && reader.GetBoolean(l10n.NodeGhTextDotText());

        return base.Read(reader);
    }
}
