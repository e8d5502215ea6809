/*
 * Runs a single form-finding solve on a structural model and publishes the solver result, a copy
 * of the model with its nodes moved, and several sorted lists of node, support and member data.
 * SolveInstance first reads and clamps the inputs. It then takes the length scale from the input,
 * or from the active Rhino document when none is given, and calls FormFinding.SolveCase. Its last
 * step passes the result to WriteOutputs, which builds the lists. The index fields are assigned
 * during parameter registration, and both methods rely on them to address the right slots.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Valdelio.Core.Analysis;
using Valdelio.Core.Geometry;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Components.Analysis;

public sealed class GH_FormFinding : GH_ValdelioComponent
{
    /// <summary>
    /// Slot indices returned by the parameter managers; they are only valid after the Register
    /// methods have run.
    /// </summary>
    private int inputModel;
    private int inputLabel;
    private int inputUnitScale;
    private int inputLoadSteps;
    private int inputMaxIterations;
    private int inputTolerance;

    private int outputResult;
    private int outputModel;
    private int outputNodeXyz;
    private int outputNodeDisplacements;
    private int outputSupportPositions;
    private int outputSupportReactions;
    private int outputMemberEndForces;
    private int outputWarnings;

    public GH_FormFinding()
        : base(
            Strings.GH_FormFinding_Name,
            Strings.GH_FormFinding_Nickname,
            Strings.GH_FormFinding_Description,
            Strings.Category_Analysis)
    {
    }

    public override Guid ComponentGuid => new(Strings.GH_FormFinding_Guid);

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap("FormFinding")
        ?? ResourceBitmaps.LoadBitmap("ComponentOrigin");

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        inputModel = pManager.AddGenericParameter(Strings.Param_Model, Strings.Param_Model_Nickname, Strings.Param_Model_Description, GH_ParamAccess.item);
        inputLabel = pManager.AddTextParameter(Strings.Param_Label, Strings.Param_Label_Nickname, "Optional case label.", GH_ParamAccess.item);
        inputUnitScale = pManager.AddNumberParameter("UnitScale", "Scale", "Model-to-solver length unit scale. Defaults to the active document's units.", GH_ParamAccess.item);
        // The trailing 8 is the value used when nothing is connected; MaxIterations and Tolerance
        // follow the same pattern.
        inputLoadSteps = pManager.AddIntegerParameter("LoadSteps", "Steps", "Number of internal trim steps. Form finding always starts from the unloaded shape.", GH_ParamAccess.item, 8);
        inputMaxIterations = pManager.AddIntegerParameter("MaxIterations", "MaxIter", "Maximum iterations per trim step.", GH_ParamAccess.item, 30);
        inputTolerance = pManager.AddNumberParameter("Tolerance", "Tol", "Net-force convergence tolerance.", GH_ParamAccess.item, 1e-5);
        pManager.Param(inputLabel).Optional = true;
        pManager.Param(inputUnitScale).Optional = true;
        pManager.Param(inputLoadSteps).Optional = true;
        pManager.Param(inputMaxIterations).Optional = true;
        pManager.Param(inputTolerance).Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        outputResult = pManager.AddGenericParameter(Strings.Param_Result, Strings.Param_Result_Nickname, Strings.Param_Result_Description, GH_ParamAccess.item);
        outputModel = pManager.AddGenericParameter(Strings.Param_Model, Strings.Param_Model_Nickname, "Model with node positions moved to form-found coordinates.", GH_ParamAccess.item);
        outputNodeXyz = pManager.AddPointParameter(Strings.Param_NodeXYZ, Strings.Param_NodeXYZ_Nickname, Strings.Param_NodeXYZ_Description, GH_ParamAccess.list);
        outputNodeDisplacements = pManager.AddVectorParameter(Strings.Param_NodeDisplacements, Strings.Param_NodeDisplacements_Nickname, Strings.Param_NodeDisplacements_Description, GH_ParamAccess.list);
        outputSupportPositions = pManager.AddPointParameter(Strings.Param_SupportPosition, Strings.Param_SupportPosition_Nickname, Strings.Param_SupportPosition_Description, GH_ParamAccess.list);
        outputSupportReactions = pManager.AddVectorParameter(Strings.Param_SupportReaction, Strings.Param_SupportReaction_Nickname, Strings.Param_SupportReaction_Description, GH_ParamAccess.list);
        outputMemberEndForces = pManager.AddTextParameter(Strings.Param_MemberEndForces, Strings.Param_MemberEndForces_Nickname, Strings.Param_MemberEndForces_Description, GH_ParamAccess.list);
        outputWarnings = pManager.AddTextParameter(Strings.Param_Warnings, Strings.Param_Warnings_Nickname, Strings.Param_Warnings_Description, GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        GH_Model modelGoo = null;
        // GetData returns false when the input is empty, and a wrapper holding a null model is
        // rejected too, so the solve never runs without a model.
        if (!da.GetData(inputModel, ref modelGoo) || modelGoo?.Value is null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Strings.Msg_ModelRequired);
            return;
        }

        StructuralModel model = modelGoo.Value;

        string label = null;
        da.GetData(inputLabel, ref label);
        // Blank or whitespace-only labels become null, so the result carries no label rather than
        // an empty one.
        if (string.IsNullOrWhiteSpace(label))
        {
            label = null;
        }

        double unitScale = 0.0;
        // A missing, zero or negative scale falls back to the document-derived scale, so -1 and 0
        // behave the same as no input.
        SolverUnits solverUnits = da.GetData(inputUnitScale, ref unitScale) && unitScale > 0.0
            ? new SolverUnits(unitScale)
            : new SolverUnits(ResolveSolverLengthUnitScale());

        FormFindingOptions options = new();
        // Each local starts at the option's default, so an empty optional input leaves that
        // default in place.
        int loadSteps = options.LoadSteps;
        if (da.GetData(inputLoadSteps, ref loadSteps))
        {
            // Counts below one are clamped, so 0 or -5 load steps become 1.
            options.LoadSteps = Math.Max(1, loadSteps);
        }
        int maximumIterations = options.MaxIterations;
        if (da.GetData(inputMaxIterations, ref maximumIterations))
        {
            options.MaxIterations = Math.Max(1, maximumIterations);
        }
        double tol = options.Tolerance;
        // A tolerance of zero or below is ignored and the default is kept.
        if (da.GetData(inputTolerance, ref tol) && tol > 0.0)
        {
            options.Tolerance = tol;
        }

        AnalysisResult result;
        try
        {
            // Only AnalysisException is caught and shown as a warning; any other exception thrown
            // by the solve is not handled here.
            result = new FormFinding(options).SolveCase(model, solverUnits, label, 1);
        }
        catch (AnalysisException error)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, error.Message);
            return;
        }

        da.SetData(outputResult, new GH_AnalysisResult(new AnalysisData(model, result, solverUnits, label)));
        // The moved model is built from the displacements with a factor of 1.0, while WriteOutputs
        // receives the unmoved model.
        da.SetData(outputModel, new GH_Model(model.WithMovedNodes(result.Displacements, 1.0)));
        WriteOutputs(da, model, result);
    }

    private void WriteOutputs(IGH_DataAccess da, StructuralModel model, AnalysisResult result)
    {
        List<Point3d> nodeXyz = [];
        List<Vector3d> nodeDisplacements = [];
        // Sorting by node id gives a stable order and keeps nodeXyz and nodeDisplacements
        // index-aligned. Positions come from the input model, so NodeXYZ shows the coordinates
        // before the displacement is applied. Only the first three entries of each displacement
        // array are used.
        foreach (int nodeId in result.Displacements.Keys.OrderBy(id => id))
        {
            Vector3 position = model.GetNode(nodeId).Position;
            double[] d = result.Displacements[nodeId];
            nodeXyz.Add(ToRhino(position));
            nodeDisplacements.Add(new Vector3d(d[0], d[1], d[2]));
        }

        List<Point3d> supportPositions = [];
        List<Vector3d> supportReactions = [];
        // Reactions are sorted by node id in the same way, and support positions are looked up
        // from the input model so each point lines up with its reaction vector.
        foreach (KeyValuePair<int, double[]> pair in result.Reactions.OrderBy(p => p.Key))
        {
            supportPositions.Add(ToRhino(model.GetNode(pair.Key).Position));
            supportReactions.Add(new Vector3d(pair.Value[0], pair.Value[1], pair.Value[2]));
        }

        // Each member's twelve values are printed as four groups of three in E3 notation, so 1500
        // appears as 1.500E+003; the value array must hold at least twelve entries.
        List<string> memberEndForces = result.MemberEndForces
            .OrderBy(p => p.Key)
            .Select(p => $"Member {p.Key}: ({p.Value[0]:E3}, {p.Value[1]:E3}, {p.Value[2]:E3} | {p.Value[3]:E3}, {p.Value[4]:E3}, {p.Value[5]:E3} | {p.Value[6]:E3}, {p.Value[7]:E3}, {p.Value[8]:E3} | {p.Value[9]:E3}, {p.Value[10]:E3}, {p.Value[11]:E3})")
            .ToList();

        da.SetDataList(outputNodeXyz, nodeXyz);
        da.SetDataList(outputNodeDisplacements, nodeDisplacements);
        da.SetDataList(outputSupportPositions, supportPositions);
        da.SetDataList(outputSupportReactions, supportReactions);
        da.SetDataList(outputMemberEndForces, memberEndForces);
        da.SetDataList(outputWarnings, result.Warnings);

        // Warnings are written to the output list and also raised as remarks on the component.
        foreach (string warning in result.Warnings)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, warning);
        }
    }

    private static double ResolveSolverLengthUnitScale()
    {
        RhinoDoc document = RhinoDoc.ActiveDoc;
        if (document is null)
        {
            // With no open document the scale defaults to 1000.
            return 1000.0;
        }

        // UnitScale gives the number of model units in one metre. Millimetres give 1000, so the
        // scale is 1000/1000 = 1; metres give 1, so the scale is 1000; feet give about 3.2808, so
        // the scale is about 304.8.
        double modelUnitsPerMeter = RhinoMath.UnitScale(UnitSystem.Meters, document.ModelUnitSystem);
        return modelUnitsPerMeter > 0.0 ? 1000.0 / modelUnitsPerMeter : 1000.0;
    }

    /// <summary>
    /// Copies the three components into a Rhino point for the point outputs.
    /// </summary>
    private static Point3d ToRhino(Vector3 v) => new(v.X, v.Y, v.Z);
}
