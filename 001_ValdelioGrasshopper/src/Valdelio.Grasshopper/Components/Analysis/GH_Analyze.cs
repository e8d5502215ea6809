/*
 * Grasshopper component that runs a structural analysis on a model and spreads the result over
 * several output lists. SolveInstance reads the model, any loads or combinations and an optional
 * length scale. If load combinations are collected, all of them are solved together; otherwise a
 * single self-weight case is solved, either linear or form finding. The parameter indices saved
 * during registration are used later by SolveInstance and WriteOutputGeometry to address inputs
 * and outputs. Analysis exceptions become error messages on the component instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Valdelio.Core.Analysis;
using Valdelio.Core.Loads;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;

namespace Valdelio.Grasshopper.Components.Analysis;

public sealed class GH_Analyze : GH_ValdelioComponent
{
    /// <summary>
    /// Indices returned by the parameter managers at registration. Fields starting with _h address
    /// inputs and fields starting with _o address outputs.
    /// </summary>
    private int _hModel;
    private int _hLoads;
    private int _hScale;
    private int _hFormFinding;
    private int _oResult;
    private int _oNodeLocations;
    private int _oNodalDisp;
    private int _oReactionLocations;
    private int _oReactions;
    private int _oMemberForces;
    private int _oWarnings;

    public GH_Analyze()
        : base(LocalizationHelper.GetComponentName("Analyze"), LocalizationHelper.GetComponentName("Analyze"), LocalizationHelper.GetComponentDescription("Analyze"), LocalizationHelper.GetCategoryName())
    {
    }

    public override Guid ComponentGuid => new(LocalizationHelper.GetComponentGuid());

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(LocalizationHelper.GetIconPath());

    /// <summary>
    /// Hidden exposure keeps the component off the toolbar panels.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        _hModel = pManager.AddGenericParameter("Model", "M", "The structural model to analyze.", GH_ParamAccess.item);
        _hLoads = pManager.AddGenericParameter("Loads / Combinations", "L", "Optional loads or load combinations. If omitted, a 1.0 DL load combination with the self weight is generated.", GH_ParamAccess.list);
        _hScale = pManager.AddNumberParameter("Length scale", "S", "Optional factor converting one model length unit to millimetres.", GH_ParamAccess.item);
        // Defaults to false and is read only when no load combinations were collected.
        _hFormFinding = pManager.AddBooleanParameter("Form Finding", "FF", "Optional Form Finding setting.", GH_ParamAccess.item, false);
        pManager[_hLoads].Optional = true;
        pManager[_hScale].Optional = true;
        pManager[_hFormFinding].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        _oResult = pManager.AddGenericParameter("Analysis", "A", "The completed analysis results for use with other components.", GH_ParamAccess.list);
        _oNodeLocations = pManager.AddPointParameter("Node locations", "No", "Location of the nodes of the untransformed model.", GH_ParamAccess.list);
        _oNodalDisp = pManager.AddVectorParameter("Nodal displacements", "Nd", "Displacements of the nodes. Each line is the translation vector of that node.", GH_ParamAccess.list);
        _oReactionLocations = pManager.AddPointParameter("Reaction locations", "Rl", "Point of application of nodal reactions.", GH_ParamAccess.list);
        _oReactions = pManager.AddVectorParameter("Nodal reactions", "Rn", "Forces and moments supporting nodes. For each node, the first three numbers are the force vector applied to the node by the support; the second three numbers are the moment vector similarly applied.", GH_ParamAccess.list);
        _oMemberForces = pManager.AddTextParameter("Element forces", "Ef", "Forces on the local axes of an element.", GH_ParamAccess.list);
        _oWarnings = pManager.AddTextParameter("Warnings", "W", "Warnings from the analysis.", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        GH_Model model = null;
        if (!da.GetData(_hModel, ref model) || model?.Value is null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "A structural model must be provided.");
            return;
        }

        StructuralModel structuralModel = model.Value;
        List<IGH_Goo> loadGoos = new();
        da.GetDataList(_hLoads, loadGoos);
        List<LoadCombination> combinations = LoadConverters.CollectLoadCombinations(loadGoos);
        double scale = 0.0;
        // A scale counts only when one is supplied and it is positive. A missing, zero or negative
        // value falls back to MillimetresPerModelUnit.
        bool hasScale = da.GetData(_hScale, ref scale) && scale > 0;
        SolverUnits units = hasScale
            ? new SolverUnits(scale)
            : new SolverUnits(MillimetresPerModelUnit());
        if (!hasScale)
        {
            // Size check in millimetres, made only when no explicit scale is given. For example, a
            // span of 3000 model units at 1000 mm per unit gives 3e6 mm, which is above 2e6 and
            // raises the first warning. These are warnings only, and the analysis still runs.
            double maxDimensionMm = BoundingBoxMaxDimension(structuralModel) * units.LengthToMillimetres;
            // A zero span skips both checks. This covers a model with no nodes, or one whose nodes
            // all share a position.
            if (maxDimensionMm > 0)
            {
                if (maxDimensionMm > 2e6)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The model geometry is more than 2000 m from origin. Enter the proper 'Length scale' to continue with the analysis.");
                }
                else if (maxDimensionMm < 100)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The model geometry is less than 100 mm from origin. Enter the proper 'Length scale' to continue with the analysis.");
                }
            }
        }

        try
        {
            if (combinations.Count > 0)
            {
                // Each result pairs a label (Item1) with its AnalysisResult (Item2), and each pair
                // is wrapped in its own GH_AnalysisResult.
                var results = CombinationSolver.Solve(structuralModel, units, combinations);
                da.SetDataList(_oResult, results.Select(item => new GH_AnalysisResult(new AnalysisData(structuralModel, item.Item2, units, item.Item1))).ToList());
                if (results.Count > 0)
                {
                    // The geometry outputs show only the first combination. If the solver returns
                    // no results, those outputs are left unset.
                    WriteOutputGeometry(da, structuralModel, results[0].Item2);
                }

                // The message shows the number of results returned, not the number of combinations
                // passed in.
                Message = $"{results.Count} analyses performed";
            }
            else
            {
                bool formFinding = false;
                da.GetData(_hFormFinding, ref formFinding);
                // The full name is needed because the enclosing namespace also ends in Analysis,
                // so the bare type name would not resolve to the class.
                Valdelio.Core.Analysis.Analysis analysis = formFinding ? new FormFinding() : new LinearAnalysis();
                AnalysisResult result = analysis.SolveCase(structuralModel, units);
                da.SetDataList(_oResult, new[] { new GH_AnalysisResult(new AnalysisData(structuralModel, result, units, "Self weight load only")) });
                WriteOutputGeometry(da, structuralModel, result);
                // Clears any count left in the message by an earlier combination run.
                Message = null;
            }
        }
        catch (AnalysisException exception)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, exception.Message);
        }
    }

    /// <summary>
    /// Fills every output except the analysis list from one result. Displacements and reactions are
    /// sorted by node id so that each location lines up index by index with its vector. Only the
    /// first three numbers of each entry, translation or force, go into the vectors. Element forces
    /// become one text line per element.
    /// </summary>
    private void WriteOutputGeometry(IGH_DataAccess da, StructuralModel model, AnalysisResult result)
    {
        var nodeLocations = new List<Point3d>();
        var nodalDisplacements = new List<Vector3d>();
        // Entries are processed in ascending node id order so the two lists stay aligned.
        foreach (int nodeId in result.Displacements.Keys.OrderBy(id => id).ToList())
        {
            var node = model.GetNode(nodeId);
            double[] displacement = result.Displacements[nodeId];
            nodeLocations.Add(ToPoint(node.Position));
            nodalDisplacements.Add(new Vector3d(displacement[0], displacement[1], displacement[2]));
        }

        var reactionLocations = new List<Point3d>();
        var nodalReactions = new List<Vector3d>();
        // Reaction entries are sorted by key so each location matches its vector at the same
        // index.
        foreach (var pair in result.Reactions.OrderBy(item => item.Key).ToList())
        {
            reactionLocations.Add(ToPoint(model.GetNode(pair.Key).Position));
            nodalReactions.Add(new Vector3d(pair.Value[0], pair.Value[1], pair.Value[2]));
        }

        // Each element entry is read as twelve values: force and moment at the start, then force
        // and moment at the end.
        var memberForces = result.MemberEndForces.OrderBy(item => item.Key).ToList().Select(pair =>
        {
            var values = pair.Value;
            // The format keeps three decimals in the mantissa. For example, 12345.6 prints as
            // 1.235E+4.
            return $"Element {pair.Key}: F=[{values[0]:0.###E+0},{values[1]:0.###E+0},{values[2]:0.###E+0}], M=[{values[3]:0.###E+0},{values[4]:0.###E+0},{values[5]:0.###E+0}], Fend=[{values[6]:0.###E+0},{values[7]:0.###E+0},{values[8]:0.###E+0}], Mend=[{values[9]:0.###E+0},{values[10]:0.###E+0},{values[11]:0.###E+0}]";
        }).ToList();

        da.SetDataList(_oNodeLocations, nodeLocations);
        da.SetDataList(_oNodalDisp, nodalDisplacements);
        da.SetDataList(_oReactionLocations, reactionLocations);
        da.SetDataList(_oReactions, nodalReactions);
        da.SetDataList(_oMemberForces, memberForces);
        // Warnings are written to the output and also raised as remarks, so they appear on the
        // canvas as well.
        da.SetDataList(_oWarnings, result.Warnings);
        foreach (string warning in result.Warnings)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, warning);
        }
    }

    /// <summary>
    /// Returns the largest extent of the node positions along the X, Y and Z axes. For nodes at
    /// (0,0,0) and (4,2,1) the extents are 4, 2 and 1, so the result is 4.
    /// </summary>
    private static double BoundingBoxMaxDimension(StructuralModel model)
    {
        double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
        double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
        bool any = false;
        foreach (var node in model.Nodes)
        {
            any = true;
            var p = node.Position;
            if (p.X < minX) minX = p.X;
            if (p.X > maxX) maxX = p.X;
            if (p.Y < minY) minY = p.Y;
            if (p.Y > maxY) maxY = p.Y;
            if (p.Z < minZ) minZ = p.Z;
            if (p.Z > maxZ) maxZ = p.Z;
        }
        // With no nodes the min and max sentinels were never replaced, so 0 is returned explicitly
        // instead of a meaningless span.
        if (!any) return 0;
        return Math.Max(maxX - minX, Math.Max(maxY - minY, maxZ - minZ));
    }

    /// <summary>
    /// Copies the core vector's X, Y and Z into a Rhino point for the point outputs.
    /// </summary>
    private static Point3d ToPoint(Valdelio.Core.Geometry.Vector3 value) => new(value.X, value.Y, value.Z);
}
